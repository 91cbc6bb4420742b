/*
 * Adds no members of its own; it only marks this accessor kind apart from Accessor.
 */
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class AbstractAccessor : Accessor
	{

	}
}
