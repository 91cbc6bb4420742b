/*
 * Holds a binary operator node with its two operands and operator, visited through the Visit
 * overload for this type.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class BinarExpr: Expr
	{
		Expr left;
		Expr right;
		Expr.BinaryOper op;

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
		public BinarExpr(Expr left, Expr right, Expr.BinaryOper op, FileRange location)
		{
			// When both operands are present, the span is rebuilt from the left operand's start to
			// the right operand's end in the left operand's file; for example, a left beginning at
			// 10 and a right ending at 25 give 10 to 25. If either operand is missing, the passed
			// location is used instead.
			if ( right != null && left != null )
				 this.Location = new FileRange( left.Location.FileName, left.Location.Begin, right.Location.End );
			else 
				this.Location = location;

			this.left = left;
			this.right = right;
			this.op = op;
		}

		public Expr.BinaryOper OP
		{
			get { return op; }
			set { op = value; }
		}

		public Expr Right
		{
			get { return right; }
			set { right = value; }
		}

		public Expr Left
		{
			get { return left; }
			set { left = value; }
		}
	}
}
