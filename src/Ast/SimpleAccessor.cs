/*
 * An accessor given only by a name, held as an Identifier.
 */
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class SimpleAccessor : Accessor
	{
		Identifier name;

		public Identifier Name
		{
			get { return this.name; }
			set { this.name = value; }
		}
	}
}
