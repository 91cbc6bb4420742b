/*
 * Groups several VarDecl nodes. Variables is a public field that starts as an empty list.
 */
using System.Collections.Generic;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class VarDeclSection : Node
	{
		public IList<VarDecl> Variables = new List<VarDecl>();
	}
}
