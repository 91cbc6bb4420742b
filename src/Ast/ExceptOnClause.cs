/*
 * Holds one on-clause of an except section: an identifier, a type descriptor and a statement given
 * at construction, plus a VarDecl and a SymbolTable filled in later through their setters.
 * ExceptionHeaders is a plain holder of a string and a block with no visitor support.
 */
using System;

using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.Semantic;

namespace Dorlalix.Fore.Ast
{
	public class ExceptOnClause : Node
	{
        /// <summary>
        /// The constructor does not set this field, so it is null until Var is assigned.
        /// </summary>
        private VarDecl var;
		private TypeDescriptor type;
		private Identifier id;
		private Statement stmt;

		public override void AcceptVisitor(IAstVisitor visitor)
		{
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
			visitor.Visit(this);
		}

		public Dorlalix.Fore.Semantic.SymbolTable SymbolTable
		{
            get { return symbolTable; }
            set { symbolTable = value; }
		}


		/// <summary>
		/// Each clause starts with its own empty SymbolTable, and clauses share one only if the
		/// setter assigns the same instance.
		/// </summary>
		private SymbolTable symbolTable = new SymbolTable();

        public ExceptOnClause(Identifier id, TypeDescriptor type, Statement stmt)
        {
            this.id = id;
            this.type = type;
            this.stmt = stmt;
        }

        public TypeDescriptor Type
		{
			get { return type;}
			set { type = value; }
		}

		public Identifier Id
		{
			get { return id; }
			set { id = value; }
		}

		public Statement Stmt
		{
			get { return stmt; }
			set { stmt = value; }
		}

        public VarDecl Var
        {
            get { return var; }
            set { var = value; }
        }

	}

	public class ExceptionHeaders
	{
		private string indefener;
		private BlockStmt exeptBlock;
		
		public string Indefener
		{
			get { return indefener; }
			set { indefener = value; }
		}
		
		public BlockStmt ExeptBlock
		{
			get { return exeptBlock; }
			set { exeptBlock = value; }
		}
		public ExceptionHeaders()
		{
		}
	}
}
