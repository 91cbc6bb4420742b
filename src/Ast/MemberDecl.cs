/*
 * Base for class members. It holds the name, the parsed modifier and attribute lists, and a
 * Modifers value that combines modifiers as flags, which MethodDecl.IsVirtual tests bit by bit.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class MemberDecl : Node
	{
		/// <summary>
		/// TotalModificators is stored apart from Modificators; nothing here derives one from the
		/// other, so both must be kept in step by whoever sets them.
		/// </summary>
		Modifers totalModificators;
		/// <summary>
		/// Name starts as an empty Identifier with a default FileRange, so it is not null unless
		/// replaced.
		/// </summary>
		Identifier name = new Identifier("", new FileRange());

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			// Dispatches to the MemberDecl overload; subclasses override this so their own
			// overload is chosen.
			visitor.Visit(this);
		}

		/// <summary>
		/// Name
		/// </summary>
		public Identifier Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// Total flags
		/// </summary>
		public Modifers TotalModificators
		{
			get { return this.totalModificators; }
			set { this.totalModificators = value; }
		}

		IList<ModifierDecl> modificators = new List<ModifierDecl>();

		/// <summary>
		/// List of modificators
		/// </summary>
		public IList<ModifierDecl> Modificators
		{
			get { return this.modificators; }
			set { this.modificators = value; }
		}

		IList<AttribDecl> attributes = new List<AttribDecl>();

		/// <summary>
		/// Attributes List
		/// </summary>
		public IList<AttribDecl> Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
		}
	}
}
