/*
 * Describes a field member. It wraps a VarDecl that carries the variable's name, type and
 * initializer, and adds the declaring type and the FieldBuilder for emission. The IsEvent flag,
 * with AddMethod and RemoveMethod, lets the same node also carry event accessor methods.
 */
using System;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class FieldDecl : MemberDecl
	{
		TypeDescriptor declaringType;
		bool isEvent;
		/// <summary>
		/// Exposed as FieldVar rather than Field; null until assigned.
		/// </summary>
		VarDecl field;
		FieldBuilder fieldBuilder;
		/// <summary>
		/// Null unless set, so read them only where IsEvent is relevant.
		/// </summary>
		MethodDecl addMethod, removeMethod;

		/// <summary>
		/// Declaring type (in which class is field located)
		/// </summary>
		public TypeDescriptor DeclaringType
		{
			get { return this.declaringType; }
			set { this.declaringType = value; }
		}

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}

		public VarDecl FieldVar
		{
			get { return this.field; }
			set { this.field = value; }
		}

		public FieldBuilder FieldBuilder
		{
			get { return this.fieldBuilder; }
			set { this.fieldBuilder = value; }
		}

		/// <summary>
		/// Determine whether this event
		/// </summary>
		public bool IsEvent
		{
			get { return this.isEvent; }
			set { this.isEvent = value; }
		}

		public MethodDecl AddMethod
		{
			get { return this.addMethod; }
			set { this.addMethod = value; }
		}

		public MethodDecl RemoveMethod
		{
			get { return this.removeMethod; }
			set { this.removeMethod = value; }
		}
	}
}
