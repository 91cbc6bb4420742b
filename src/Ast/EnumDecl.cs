/*
 * Represents an enum declaration. It holds the members in list order, a base type descriptor, the
 * Type produced for the enum, and a FirstPass flag that starts true.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class EnumDecl : TypeDeclObj
	{
		bool firstPass = true;
		IList<EnumMembersDecl> members = new List<EnumMembersDecl>();
		/// <summary>
		/// Declared as Type rather than a builder type, so it can hold any Type instance; null
		/// until set.
		/// </summary>
		Type enumBuilder;
		/// <summary>
		/// Starts as a fresh TypeDescriptor, so BaseClass is never null unless it is replaced.
		/// </summary>
		TypeDescriptor baseClass = new TypeDescriptor();
		public bool FirstPass
		{
			get { return this.firstPass; }
			set { this.firstPass = value; }
		}

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}

		/// <summary>
		/// Enum builder
		/// </summary>
		public Type EnumBuilder
		{
			get { return this.enumBuilder; }
			set { this.enumBuilder = value; }
		}

		/// <summary>
		/// Members of enum
		/// </summary>
		public IList<EnumMembersDecl> Members
		{
			get { return this.members; }
			set { this.members = value; }
		}

		/// <summary>
		/// Enum base class (enum.BaseType)
		/// </summary>
		public TypeDescriptor BaseClass
		{
			get { return this.baseClass; }
			set { this.baseClass = value; }
		}
	}
}
