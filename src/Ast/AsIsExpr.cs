/*
 * Holds an as or is test. The tested expression and the target type are set through properties
 * after construction, and a single flag records which of the two operators the node is.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class AsIsExpr: Expr
	{
		Expr left;
		Expr targetType;
		bool isAsExpr; // true- as expression, false - is expression

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}

			visitor.Visit(this);
		}


		public Expr Left
		{
			get { return left; }
			set { left = value; }
		}

		public Expr TargetType
		{
			get { return targetType; }
			set { targetType = value; }
		}

		public bool IsAsExpr
		{
			get { return isAsExpr; }
			set { isAsExpr = value; }
		}
		/// <summary>
		/// This is an inverted view of the same flag, so setting IsIsExpr to true clears IsAsExpr,
		/// and a new node reads as an is test until it is changed.
		/// </summary>
		public bool IsIsExpr
		{
			get { return !isAsExpr; }
			set { isAsExpr = !value; }
		}


		public AsIsExpr() : base()
		{
		}
	}
}
