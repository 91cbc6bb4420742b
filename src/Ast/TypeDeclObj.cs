using System;
using System.Collections.Generic;
using Dorlalix.Fore.Semantic;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Base node for class, interface, delegate and enum declarations. It holds what they share,
	/// plus the type being emitted during code generation.
	/// </summary>
	public class TypeDeclObj : Node
	{
		IList<PropertyDecl> propertyList = new List<PropertyDecl>();
		IList<TypeDescriptor> baseList = new List<TypeDescriptor>();
		SymbolTable symbolTable = new SymbolTable();
		IList<TypeDeclObj> partialTypes = new List<TypeDeclObj>();
		TypeDeclObj baseType;
		bool isExternalType = false;
		/// <summary>
		/// Declared as Type, which TypeBuilder derives from, so one field can hold either a builder
		/// or a finished type.
		/// </summary>
		Type typeOrTB;
		LongName name = new LongName();
		IList<AttribDecl> attributes = new List<AttribDecl>();
		IList<ModifierDecl> modificators = new List<ModifierDecl>();
		Modifers totalModifers;

		/// <summary>
		/// Each subclass repeats this override so that `this` has the subclass's static type and
		/// the matching Visit overload is chosen.
		/// </summary>
		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}

		/// <summary>
		/// Property list in class
		/// </summary>
		public IList<PropertyDecl> PropertyList
		{
			get { return this.propertyList; }
			set { this.propertyList = value; }
		}

		/// <summary>
		/// Class base list
		/// </summary>
		public IList<TypeDescriptor> BaseList
		{
			get { return this.baseList; }
			set { this.baseList = value; }
		}

		/// <summary>
		/// Symbol table
		/// </summary>
		public SymbolTable SymbolTable
		{
			get { return this.symbolTable; }
			set { this.symbolTable = value; }
		}

		/// <summary>
		/// Member partial types
		/// </summary>
		public IList<TypeDeclObj> PartialTypes
		{
			get { return this.partialTypes; }
			set { this.partialTypes = value; }
		}

		public bool IsExternalType
		{
			get { return this.isExternalType; }
			set { this.isExternalType = value; }
		}

		/// <summary>
		/// CLR type builder
		/// </summary>
		public Type TypeOrTB
		{
			get { return this.typeOrTB; }
			set { this.typeOrTB = value; }
		}

		/// <summary>
		/// Class name
		/// </summary>
		public LongName Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// List if type attributes
		/// </summary>
		public IList<AttribDecl> Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
		}

		/// <summary>
		/// Declaration modificators
		/// </summary>
		public IList<ModifierDecl> Modificators
		{
			get { return this.modificators; }
			set { this.modificators = value; }
		}

		/// <summary>
		/// Total modificators
		/// </summary>
		public Modifers TotalModifers
		{
			get { return this.totalModifers; }
			set { this.totalModifers = value; }
		}

		/// <summary>
		/// Base type of this type (if this class, then BaseClass else BaseInterface)
		/// </summary>
		public TypeDeclObj BaseType
		{
			get { return this.baseType; }
			set { this.baseType = value; }
		}

		/// <summary>
		/// Determine whether type is a <see cref="MulticastDelegate"/>.
		/// </summary>
		public bool IsDelegate
		{
			// Only the first base list entry is checked. It must be a system descriptor whose
			// ClrType is exactly MulticastDelegate. A null or empty BaseList gives false.
			get { return this.BaseList != null && this.BaseList.Count > 0 && this.BaseList[0].IsSystem && this.BaseList[0].ClrType == typeof(MulticastDelegate); }
		}
	}
}
