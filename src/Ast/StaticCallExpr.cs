/*
 * Represents a call on a type rather than on an instance. The base receives a null left, and
 * ParentClass records the type taken from the given left expression, which therefore must not be
 * null.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class StaticCallExpr: CallExpr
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


		public StaticCallExpr(Expr left, MethodDescriptor method, ExprCommaList eParams): base( null, method, eParams )
		{
			this.parentClass = left.Descriptor;
		}

		public StaticCallExpr(Expr left, ConstructorDescriptor method, ExprCommaList eParams): base( null, method, eParams )
		{
			this.parentClass = left.Descriptor;
		}

		/// <summary>
		/// This form leaves ParentClass null, along with everything the base constructor leaves
		/// unset.
		/// </summary>
		public StaticCallExpr(ExprCommaList eParams): base( null, eParams )
		{
		}

	}
}
