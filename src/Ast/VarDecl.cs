/*
 * Describes a variable declaration: name, type descriptor, an optional initializer expression and
 * modifiers. It also holds the LocalBuilder for emitting it as a local and two statements tied to
 * its initialization. It is the base for ArrayDecl and ConstDecl, and FieldDecl wraps it.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class VarDecl : Node
	{
		Modifers totalModificators;
		Statement preInitStatement;
		/// <summary>
		/// Init is the initializer expression, while InitAssgn and PreInitStatement are statements.
		/// All start null, and nothing here builds one from another.
		/// </summary>
		Statement initAssgn;
		Identifier name;
		TypeDescriptor type;
		/// <summary>
		/// Null until a local is declared and assigned through LocalBuilder.
		/// </summary>
		LocalBuilder localBuilder;
		Expr init;
		/// <summary>
		/// Defaults to false and is only changed through UsingInFor.
		/// </summary>
		bool usingInFor;

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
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

		IList<ModifierDecl> modificators = new List<ModifierDecl>();

		/// <summary>
		/// List of modificators
		/// </summary>
		public IList<ModifierDecl> Modificators
		{
			get { return this.modificators; }
			set { this.modificators = value; }
		}

		/// <summary>
		/// Statements f.e. if (var a == null)
		/// </summary>
		public Statement PreInitStatement
		{
			get { return this.preInitStatement; }
			set { this.preInitStatement = value; }
		}

		public Identifier Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		public TypeDescriptor VarType
		{
			get { return this.type; }
			set { this.type = value; }
		}

		public LocalBuilder LocalBuilder
		{
			get { return this.localBuilder; }
			set { this.localBuilder = value; }
		}

		public Expr Init
		{
			get { return this.init; }
			set { this.init = value; }
		}

		public Statement InitAssgn
		{
			get { return this.initAssgn; }
			set { this.initAssgn = value; }
		}

		public bool UsingInFor
		{
			get { return this.usingInFor; }
			set { this.usingInFor = value; }
		}
		
		/// <summary>
		/// Auto-property with no explicit backing field; it starts false.
		/// </summary>
		public bool WillBeInitialized{ get; set; }
	}
}
