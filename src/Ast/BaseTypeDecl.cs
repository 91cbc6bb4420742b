/*
 * A Node with no members of its own and no AcceptVisitor override.
 */
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class BaseTypeDecl : Node
	{

	}
}
