/*
 * Describes an event member. Besides MemberDecl's name, modifiers and attributes, it links the
 * backing field declaration, the add and remove method declarations, the declaring and base types,
 * and the EventBuilder used during emission.
 */
using System;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class EventDecl : MemberDecl
	{
		TypeDescriptor declaringType;
		EventBuilder builder;
		/// <summary>
		/// Every link field is null until set; nothing here builds them.
		/// </summary>
		FieldDecl eventField;
		MethodDecl addMethod, removeMethod;
		TypeDescriptor baseType;

		/// <summary>
		/// Declaring type (in which class is event located)
		/// </summary>
		public TypeDescriptor DeclaringType
		{
			get { return this.declaringType; }
			set { this.declaringType = value; }
		}

		/// <summary>
		/// Throws ArgumentNullException before dispatch when the visitor is null.
		/// </summary>
		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}

		public TypeDescriptor BaseType
		{
			get { return this.baseType; }
			set { this.baseType = value; }
		}

		public FieldDecl EventField
		{
			get { return this.eventField; }
			set { this.eventField = value; }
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

		public EventBuilder Builder
		{
			get { return this.builder; }
			set { this.builder = value; }
		}
	}
}
