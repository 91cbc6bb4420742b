/*
 * Describes one enum member: its name, an expression for its value, the attributes attached to it,
 * and a type descriptor.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class EnumMembersDecl : Node
	{
		/// <summary>
		/// td, name and constExpr have no initializer and are null until assigned. Attributes
		/// starts as an empty list.
		/// </summary>
		TypeDescriptor td;
		IList<AttribDecl> attributes = new List<AttribDecl>();
		Identifier name;
		Expr constExpr;

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}

		public TypeDescriptor TypeDescriptor
		{
			get { return this.td; }
			set { this.td = value; }
		}

		/// <summary>
		/// Only AttribDecl allowed in this list
		/// </summary>
		public IList<AttribDecl> Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
		}

		public Identifier Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// Null unless a value expression has been assigned.
		/// </summary>
		public Expr ConstExpr
		{
			get { return this.constExpr; }
			set { this.constExpr = value; }
		}
	}

}
