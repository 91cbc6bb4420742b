using System;
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.Semantic
{
	/// <summary>
	/// Элемент имени
	/// </summary>
	public class IdentifierItem
	{
		private string name;
		private Descriptor type;
		private FileRange location;
		private RepresentationItem representation;


		public IdentifierItem(string name, FileRange location)
		{
			this.name = name;
			this.location = location;
		}

		public IdentifierItem(string name, FileRange location, Descriptor type)
			: this(name, location)
		{
			this.type = type;
		}

		public IdentifierItem(string name, FileRange location, Descriptor type, RepresentationItem item)
			: this(name, location, type)
		{
			representation = item;
		}

		/// <summary>
		/// Текст идентификатора
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Тип идентифкатора
		/// </summary>
		public Descriptor Type
		{
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// Расположение идентификатора
		/// </summary>
		public FileRange Location
		{
			get { return location; }
			set { location = value; }
		}

		/// <summary>
		/// Если тип идентификатора - пространство имен (тип - undefined), в это значение записываем представление этого элемента. 
		/// </summary>
		public RepresentationItem Representation
		{
			get { return representation; }
			set { representation = value; }
		}
	}
}
