/*
 * A decimal literal node: the constructor stores the decimal and sets its descriptor from
 * ConstantType, and AcceptVisitor dispatches to the visitor's decimal overload, rejecting a null
 * visitor.
 */
using System;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Decimal literal.
	/// </summary>
	public class DecimalLiter: LiteralExpr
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
		public DecimalLiter(decimal val) : base()
		{
			this.ConstantValue = val;
			this.Descriptor = this.ConstantType;
		}
	}
}
