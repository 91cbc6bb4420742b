using System.Collections.Generic;
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.Semantic
{
	/// <summary>
	/// Элемент представления
	/// </summary>
	public class RepresentationItem
	{
		private string name;
		private IList<IdentifierItem> identifiers = new List<IdentifierItem>();

		public RepresentationItem(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Casts the field to List; this works only while the field still holds its initial List.
		/// </summary>
		public RepresentationItem(string name, params IdentifierItem[] identifiers)
			: this(name)
		{
			((List<IdentifierItem>)this.identifiers).AddRange(identifiers);
		}

		/// <summary>
		/// Название элемента с полной записи имен пространст, разделенных точкой.
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Коллекция идентификаторов первого уровня, входящих в пространство имен name.
		/// </summary>
		public IList<IdentifierItem> Identifiers
		{
			get { return identifiers; }
			set { identifiers = value; }
		}
	}
}
