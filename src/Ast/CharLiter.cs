/*
 * A character literal node: the constructor stores the char and sets its descriptor from
 * ConstantType, and AcceptVisitor dispatches to the visitor's character overload, rejecting a null
 * visitor.
 */
using System;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Character literal.
	/// </summary>
	public class CharLiter: LiteralExpr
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
		public CharLiter(char val) : base()
		{
			this.ConstantValue = val;
			this.Descriptor = this.ConstantType;
		}
	}
}
