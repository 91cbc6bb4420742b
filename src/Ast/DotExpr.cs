/*
 * Holds a member access. The left expression and the identifier after the dot come from the
 * constructor, while RValue and the InParen flag are set later through their properties.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class DotExpr: Expr
	{
		Expr lValue;
		Expr rValue;

		Identifier id;
		bool inParen;

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(this);
		}


		public DotExpr( Expr lValue, Identifier id)
		{
			this.lValue		= lValue;
			this.id			= id;
		}

		public Expr LValue
		{
			get { return lValue; }
			set { lValue = value; }
		}


		public Expr RValue
		{
			get { return rValue; }
			set { rValue = value; }
		}


		public Identifier Id
		{
			get { return id; }
			set { id = value; }
		}


		public bool InParen
		{
			get { return inParen; }
			set { inParen = value; }
		}


	}
}
