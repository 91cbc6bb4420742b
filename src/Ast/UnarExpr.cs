/*
 * Holds a unary operator node with one operand, stored as Left, and its operator, visited through
 * the overload for this type. Neither value is checked for null.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Summary description for UnarExpr.
	/// </summary>
	public class UnarExpr: Expr
	{
		Expr left;
		Expr.UnaryOP op;

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(this);
		}


		public UnarExpr(Expr left, Expr.UnaryOP op)
		{
			this.left = left;
			this.op = op;
		}

		public Expr Left
		{
			get { return left; }
			set { left = value; }
		}

		public Expr.UnaryOP OP
		{
			get { return op; }
			set { op = value; }
		}
	}
}
