using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Declaration of a class or struct. The member lists start empty and are filled as the
	/// declaration is processed.
	/// </summary>
	public class ClassDecl : TypeDeclObj
	{
		bool isUserGeneratedStaticCtor;
		IList<EnumDecl> enumList = new List<EnumDecl>();
		IList<FieldDecl> fieldList = new List<FieldDecl>();
		IList<EventDecl> eventList = new List<EventDecl>();
		IList<ConstructorDecl> constructorList = new List<ConstructorDecl>();
		IList<MethodDecl> methodList = new List<MethodDecl>();
		IList<ConstDecl> constantList = new List<ConstDecl>();
		IList<VarDecl> varList = new List<VarDecl>();
		/// <summary>
		/// Same name as InterfaceDecl.IsPart, but a separate field; the two classes do not share
		/// it.
		/// </summary>
		bool isPart = false;

		public bool IsUserGeneratedStaticCtor
		{
			get { return isUserGeneratedStaticCtor; }
			set { isUserGeneratedStaticCtor = value; }
		}

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");

			visitor.Visit(this);
		}


		/// <summary>
		/// Static, so the count is shared by every ClassDecl and survives across compilations in
		/// the same AppDomain. Nothing here resets it.
		/// </summary>
		static int enumCount = 0;
		public static int EnumCount
		{
			get { return enumCount; }
			set { enumCount = value; }
		}

		/// <summary>
		/// List of enums in this class
		/// </summary>
		public IList<EnumDecl> EnumList
		{
			get { return this.enumList; }
			set { this.enumList = value; }
		}

		/// <summary>
		/// List of fields in this class
		/// </summary>
		public IList<FieldDecl> FieldList
		{
			get { return this.fieldList; }
			set { this.fieldList = value; }
		}

		/// <summary>
		/// List of events in this class
		/// </summary>
		public IList<EventDecl> EventList
		{
			get { return this.eventList; }
			set { this.eventList = value; }
		}

		/// <summary>
		/// List of constructors in this class
		/// </summary>
		public IList<ConstructorDecl> ConstructorList
		{
			get { return this.constructorList; }
			set { this.constructorList = value; }
		}

		/// <summary>
		/// List of methods in this class
		/// </summary>
		public IList<MethodDecl> MethodList
		{
			get { return this.methodList; }
			set { this.methodList = value; }
		}

		/// <summary>
		/// List of constants in this class
		/// </summary>
		public IList<ConstDecl> ConstantList
		{
			get { return this.constantList; }
			set { this.constantList = value; }
		}

		/// <summary>
		/// List of variables in this class
		/// </summary>
		public IList<VarDecl> VarList
		{
			get { return this.varList; }
			set { this.varList = value; }
		}

		/// <summary>
		/// A single flag backs both IsStruct and IsClass, so the two are always opposites. A new
		/// declaration is a class.
		/// </summary>
		bool isStruct = false;

		/// <summary>
		/// Determine whether this structure
		/// </summary>
		public bool IsStruct
		{
			get { return this.isStruct; }
			set { this.isStruct = value; }
		}

		/// <summary>
		/// Determine whether this class
		/// </summary>
		public bool IsClass
		{
			// Setting IsClass to false makes the declaration a struct.
			get { return !this.isStruct; }
			set { this.isStruct = !value; }
		}

		public bool IsPart
		{
			get { return this.isPart; }
			set { this.isPart = value; }
		}
	}
}
