/*
 * Describes a method after resolution. On top of the MethodBase signature data, it records the
 * property or event it is an accessor for, the MethodDescriptors it overrides, hides or
 * implements, and the MethodBuilder it is emitted into. It also carries flags for interface
 * methods, properties and resolution state, and IsVirtual derives virtual dispatch from
 * TotalModificators.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.Semantic;

namespace Dorlalix.Fore.Ast
{
	public class MethodDecl : MethodBase
	{
		/// <summary>
		/// Has only a getter, so callers add entries to this list instead of replacing it.
		/// </summary>
		IList<MethodDescriptor> implementMethods = new List<MethodDescriptor>();
		PropertyDecl baseProperty;
		EventDecl baseEvent;
		/// <summary>
		/// All flags default to false until set.
		/// </summary>
		bool isProperty, isSimpleProp;
		TypeDescriptor declaringType;
		bool isResolved;
		bool isInterfaceMethod;
		/// <summary>
		/// Both null unless resolution finds a method this one overrides or hides.
		/// </summary>
		MethodDescriptor overrideMethod, hiddenMethod;
		MethodBuilder methodBuilder;
		bool isPropertyInside;

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			// Passes this typed as MethodDecl, unlike MethodBase, which dispatches as MemberDecl.
			visitor.Visit(this);
		}

		/// <summary>
		/// Заполняем это свойство ссылкой на MethodDecl аксессоров, если это MethodDecl имеет атрибуты доступа
		/// </summary>
		public PropertyDecl BaseProperty
		{
			get { return this.baseProperty; }
			set { this.baseProperty = value; }
		}

		public EventDecl BaseEvent
		{
			get { return this.baseEvent; }
			set { this.baseEvent = value; }
		}

		public bool IsInterfaceMethod
		{
			get { return this.isInterfaceMethod; }
			set { this.isInterfaceMethod = value; }
		}


		public bool IsResolved
		{
			get { return this.isResolved; } 
			set { this.isResolved = value; }
		}


		public IList<MethodDescriptor> ImplementMethods
		{
			get { return this.implementMethods; }
		}
		public MethodDescriptor OverrideMethod
		{
			get { return this.overrideMethod; }
			set { this.overrideMethod = value; }
		}


		public MethodDescriptor HiddenMethod
		{
			get { return this.hiddenMethod; }
			set { this.hiddenMethod = value; }
		}

		public MethodBuilder MethodBuilder
		{
			get { return this.methodBuilder; }
			set { this.methodBuilder = value; }
		}

		/// <summary>
		/// Property Inside class (A) for property in base class is method decl in a derive class (B)
		/// </summary>
		public bool IsPropertyInside
		{
			get { return this.isPropertyInside; }
			set { this.isPropertyInside = value; }
		}

		/// <summary>
		/// Declaring type (in which class is method located)
		/// </summary>
		public TypeDescriptor DeclaringType
		{
			get { return this.declaringType; }
			set { this.declaringType = value; }
		}

		public bool IsProperty
		{
			get { return this.isProperty; }
			set { this.isProperty = value; }
		}

		public bool IsSimpleProp
		{
			get { return this.isSimpleProp; }
			set { this.isSimpleProp = value; }
		}
		
		public bool IsVirtual
		{
			get{
				// True when any of the Virtual, Abstract or Override bits is set. Each test masks
				// a single flag, so combined values work: Override together with other bits yields
				// true, and a value with none of these three bits yields false.
				return (TotalModificators & Modifers.Virtual) == Modifers.Virtual ||
					(TotalModificators & Modifers.Abstract) == Modifers.Abstract ||
					(TotalModificators & Modifers.Override) == Modifers.Override;
			}
		}
	}
}
