/*
 * Represents a bare identifier reference. It holds the identifier from the constructor plus
 * InParen and IsInherited flags, which start false and are set through their properties.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class SimpleObjExpr: Expr
	{
		bool inParen;
		Identifier id;
		bool isInherited;


		public bool InParen
		{
			get { return inParen; }
			set { inParen = value; }
		}

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}

			visitor.Visit(this);
		}


		public SimpleObjExpr(Identifier ident)
		{ 
			id = ident;
		}

		public Identifier Ident
		{
			get { return id; }
			set { id = value; }
		}

		public bool IsInherited
		{
			get { return isInherited; }
			set { isInherited = value; }
		}
	}
}
