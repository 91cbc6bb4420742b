using Dorlalix.Fore.Ast;
using System.Collections.Generic;

namespace Dorlalix.Fore.Semantic
{
	internal class ResolveContextItem
	{
		public Node visitNode;
		public bool isArrayAccess;
		public List<TypeDescriptor> indexerTypes = new List<TypeDescriptor>();
		public ResolveContextItem(Node nd)
		{
			visitNode = nd;
		}
	}

	/// <summary>
	/// The stack of nodes being visited while names are resolved.
	/// </summary>
	internal class ResolveContext : List<ResolveContextItem>
	{
		/// <summary>
		/// Pushes an item for the node onto this list and returns it.
		/// </summary>
		public ResolveContextItem Add(Node nd)
		{
			ResolveContextItem item = new ResolveContextItem(nd);
			base.Add(item);
			return item;
		}
	}
}
