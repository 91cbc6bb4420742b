/*
 * A Boolean literal node: the constructor stores the value and sets its descriptor from
 * ConstantType, and AcceptVisitor dispatches to the visitor's Boolean overload, rejecting a null
 * visitor.
 */
using System;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Boolean literal.
	/// </summary>
	public class BoolLiter: LiteralExpr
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
		public BoolLiter(bool val) : base()
		{
			this.ConstantValue = val;
			this.Descriptor = this.ConstantType;
		}
	}
}
