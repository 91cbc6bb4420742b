/*
 * Root node of a whole compilation. It holds one CompileUnit per source file, a symbol table
 * shared by all of them, and the compilation settings in configInfo. Each Program starts with a
 * new SymbolTable and an empty list of units, and the setters can replace either one.
 */
using System;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.Semantic;
using System.Collections.Generic;

namespace Dorlalix.Fore.Ast
{
    public class Program : Node
    {
        SymbolTable symbolTable = new SymbolTable();

        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.Visit(this);
        }

        public SymbolTable SymbolTable
        {
            get { return symbolTable; }
            set { symbolTable = value; }
        }

        IList<CompileUnit> compileUnits = new List<CompileUnit>();

        public IList<CompileUnit> CompileUnits
        {
            get { return compileUnits; }
            set { compileUnits = value; }
        }

        public CompilationInfo configInfo { get; set; }
    }
}
