/*
 * Holds an array-indexing node. The array expression and its comma-separated index list come from
 * the constructor. Right and ArrayDescriptor start null and are filled through their setters.
 * AcceptVisitor passes the node to the visitor with its own static type.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class ArrayAccessExpr: Expr
	{
		Expr right;
		Descriptor arrayDescriptor;
		Expr arrExpr;
		ExprCommaList index;

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(this);
		}

		public Expr Right
		{
			get { return right; }
			set { right = value; }
		}

		public Descriptor ArrayDescriptor
		{
			get { return arrayDescriptor; }
			set { arrayDescriptor = value; }
		}


		/// <summary>
		/// Constructor
		/// </summary>
		public ArrayAccessExpr(Expr arrExpr, ExprCommaList index)
		{
			this.arrExpr = arrExpr; 
			this.index = index; 
		}

		public ExprCommaList Index
		{
			get { return index; }
			set { index = value; }
		}

		public Expr ArrExpr
		{
			get { return arrExpr; }
			set { arrExpr = value; }
		}
	}
}
