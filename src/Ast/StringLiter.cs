/*
 * A string literal node: the constructor stores the string and sets its descriptor from
 * ConstantType, and AcceptVisitor dispatches to the visitor's string overload, rejecting a null
 * visitor.
 */
using System;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// String literal.
	/// </summary>
	public class StringLiter: LiteralExpr
	{
		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(this);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public StringLiter(string val) : base()
		{
			this.ConstantValue = val;
			this.Descriptor = this.ConstantType;
		}
	}
}
