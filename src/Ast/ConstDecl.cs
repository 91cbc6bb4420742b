/*
 * Holds a declared constant. It is a VarDecl that adds its own modifier list and combined Modifers
 * flags, its attributes, the constant value expression, and the Reflection.Emit FieldBuilder for
 * the constant.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class ConstDecl : VarDecl
	{
		/// <summary>
		/// These two fields back properties that hide the same-named VarDecl properties. Code
		/// holding the object as a VarDecl reads VarDecl's own fields instead.
		/// </summary>
		Modifers totalModificators;
		IList<ModifierDecl> modificators = new List<ModifierDecl>();
		IList<AttribDecl> attributes = new List<AttribDecl>();
		/// <summary>
		/// Null until assigned through FieldBuilder.
		/// </summary>
		FieldBuilder fieldBuilder;
		Expr constValue;

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			// Passes this typed as ConstDecl, so overload resolution picks the most specific Visit
			// overload the visitor declares rather than a VarDecl one.
			visitor.Visit(this);
		}

		/// <summary>
		/// Total flags
		/// </summary>
		public Modifers TotalModificators
		{
			get { return this.totalModificators; }
			set { this.totalModificators = value; }
		}

		/// <summary>
		/// List of modificators
		/// </summary>
		public IList<ModifierDecl> Modificators
		{
			get { return this.modificators; }
			set { this.modificators = value; }
		}

		/// <summary>
		/// Attributes List
		/// </summary>
		public IList<AttribDecl> Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
		}

		/// <summary>
		/// Associated field info
		/// </summary>
		public FieldBuilder FieldBuilder
		{
			get { return this.fieldBuilder; }
			set { this.fieldBuilder = value; }
		}

		/// <summary>
		/// Constant expression value
		/// </summary>
		public Expr ConstValue
		{
			get { return this.constValue; }
			set { this.constValue = value; }
		}
	}
}
