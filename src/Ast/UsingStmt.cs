/*
 * Tree node for a using statement that holds an identifier, the expression it binds and the body
 * block. It dispatches to the visitor's Visit overload for UsingStmt after rejecting a null
 * visitor.
 */
using System;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class UsingStmt : Statement
	{
		private Identifier id;
		
		private Expr usingExpr;
		
		private BlockStmt body;

		public override void AcceptVisitor(IAstVisitor visitor)
		{
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
			visitor.Visit(this);
		}

		/// <summary>
		/// All three parts are stored as given, with no null checks.
		/// </summary>
		public UsingStmt(Identifier id, Expr usingExpr, BlockStmt body)
		{
			this.id = id;
			this.usingExpr = usingExpr;
			this.body = body;
		}

		public Identifier Id
		{
			get { return id; }
			set { id = value; }
		}

		public Expr UsingExpr
		{
			get { return usingExpr; }
			set { usingExpr = value; }
		}

		public BlockStmt Body
		{
			get { return body; }
			set { body = value; }
		}

	}
}
