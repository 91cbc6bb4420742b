/*
 * Defines the two kinds of except section in the syntax tree. ExceptSimple holds one block, and
 * ExceptSpecific holds a list of ExceptOnClause nodes plus a separate statement. Each rejects a
 * null visitor and then calls the visitor's Visit overload for its own type.
 */
using System;
using System.Collections.Generic;

using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.Semantic;

namespace Dorlalix.Fore.Ast
{
	public class ExceptSimple : ExceptPart
	{
		private BlockStmt body;

		public override void AcceptVisitor(IAstVisitor visitor)
		{
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
			visitor.Visit(this);
		}

		public ExceptSimple(BlockStmt body)
		{
			this.body = body;
		}

		public BlockStmt Body
		{
			get { return body; }
			set { body = value; }
		}

	}

    public class ExceptSpecific : ExceptPart
    {
        private Statement elseStmt;

        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
            visitor.Visit(this);
        }

        /// <summary>
        /// The empty list made here is replaced by the constructor argument, which is stored as
        /// given and may be null.
        /// </summary>
        private IList<ExceptOnClause> exceptOnList = new List<ExceptOnClause>();

        public ExceptSpecific(IList<ExceptOnClause> exceptOnList, Statement elseStmt)
		{
			this.exceptOnList = exceptOnList;
		    this.elseStmt = elseStmt;
		}

        public IList<ExceptOnClause> ExceptOnList
		{
            get { return exceptOnList; }
			set { exceptOnList = value; }
		}

        public Statement ElseStmt
        {
            get { return elseStmt; }
            set { elseStmt = value; }
        }
    }

}
