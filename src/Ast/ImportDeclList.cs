/*
 * Pairs a CompilationTypes value with a list of import declarations; both are fixed at
 * construction because the setters are private, though the list's contents can still change.
 */
using System.Collections.Generic;

namespace Dorlalix.Fore.Ast
{
    public class ImportDeclList
    {
        public CompilationTypes Types { get; private set; }
        public IList<ImportDecl> Imports { get; private set; }

        public ImportDeclList(CompilationTypes types, IList<ImportDecl> imports)
        {
            Types = types;
            Imports = imports;
        }
    }
}
