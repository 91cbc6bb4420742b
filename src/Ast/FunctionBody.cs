/*
 * Wraps a method or accessor body: a BlockStmt plus the attributes and modifiers attached to it.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class FunctionBody : Node
	{
		/// <summary>
		/// Body is null until set. The attribute and modifier lists below start empty, so they can
		/// be added to directly.
		/// </summary>
		BlockStmt body;
		
		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}

		public BlockStmt Body
		{
			get { return this.body; }
			set { this.body = value; }
		}

		IList<AttribDecl> attributes = new List<AttribDecl>();

		/// <summary>
		/// List of attribute
		/// </summary>
		public IList<AttribDecl> Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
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
	}
}
