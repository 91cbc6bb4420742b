/*
 * Represents a field read, either on an instance expression or, through the derived static form,
 * on a type. The static form passes a null Left and records the owning type instead. Neither
 * constructor sets Descriptor.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class FieldAccessExpr: Expr
	{
		FieldDescriptor fieldDescriptor;
		Expr left;

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}

			visitor.Visit(this);
		}

		public Expr Left
		{
			get { return left; }
			set { left = value; }
		}

		public FieldDescriptor FieldDescriptor
		{
			get { return fieldDescriptor; }
			set { fieldDescriptor = value; }
		}

		public FieldAccessExpr(Expr left, FieldDescriptor localDescriptor)
		{
			if ( localDescriptor == null )
			{
				throw new ArgumentNullException("localDescriptor");
			}
			this.left = left;
			this.FieldDescriptor = localDescriptor; 
		}
	}


	public class StaticFieldAccessExpr: FieldAccessExpr
	{
		TypeDescriptor parentClass;

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}

			visitor.Visit(this);
		}

		public TypeDescriptor ParentClass
		{
			get { return parentClass; }
			set { parentClass = value; }
		}

		/// <summary>
		/// Left is used only for its Descriptor, which becomes ParentClass. The base receives null
		/// as Left, and left itself must not be null or reading its Descriptor throws.
		/// </summary>
		public StaticFieldAccessExpr(Expr left, FieldDescriptor localDescriptor): 
			base( null, localDescriptor )
		{
			this.parentClass = left.Descriptor;
		}
	}
}
