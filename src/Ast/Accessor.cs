/*
 * Common base for the accessor nodes that PropertyDecl stores as GetBody and SetBody.
 */
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class Accessor : Node
	{

	}
}
