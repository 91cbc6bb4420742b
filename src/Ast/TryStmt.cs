/*
 * Tree node for a try statement that holds a try block, an except part and a finally block. It
 * dispatches to the visitor's Visit overload for TryStmt after rejecting a null visitor.
 */
using System;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class TryStmt : Statement
	{
		private BlockStmt tryBlock;
		
		private BlockStmt finallyBlock;
		
		private ExceptPart exceptBlock;

		public override void AcceptVisitor(IAstVisitor visitor)
		{
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
			visitor.Visit(this);
		}

		/// <summary>
		/// The parts are stored as passed, with no null checks, in the order try, except, finally.
		/// </summary>
		public TryStmt(BlockStmt tryBlock, ExceptPart exceptBlock, BlockStmt finallyBlock)
		{
			this.tryBlock = tryBlock;
			this.exceptBlock = exceptBlock;
			this.finallyBlock = finallyBlock;
		}

		public ExceptPart ExceptBlock
		{
			get { return exceptBlock; }
			set { exceptBlock = value; }
		}

		public BlockStmt FinallyBlock
		{
			get { return finallyBlock; }
			set { finallyBlock = value; }
		}

		public BlockStmt TryBlock
		{
			get { return tryBlock; }
			set { tryBlock = value; }
		}

	}
}
