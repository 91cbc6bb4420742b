/*
 * Represents a set of candidate methods with an optional left expression, typed as a multicast
 * delegate. Every constructor sets that Descriptor. The constructors that take methods append them
 * in the given order, and GetMethodWithoutParams scans them in that same order.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.Generic;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class MethodGroup: Expr
	{
		Expr left;

		bool isInherited;
		
		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(this);
		}

		public MethodDescriptor GetMethodWithoutParams
		{
			get
			{
				// Returns the first method in list order whose ParametersCount is zero, or null
				// when there is none, including for an empty group.
				foreach (MethodDescriptor mDecs in methods)
				{
					if (mDecs.ParametersCount == 0)
					{
						return mDecs;
					}
				}
				return null;
			}
		}

		IList<MethodDescriptor> methods = new List<MethodDescriptor>();

		public MethodGroup() : base()
		{
			this.Descriptor = new TypeDescriptor(TypeManager.MulticastDelegateType);
		}

		public MethodGroup(Expr left, params MethodDescriptor[] methods)
		{
			// The field is created as a List, so the cast to List for AddRange succeeds unless
			// Methods has been replaced with another IList type.
			this.left = left;
			((List<MethodDescriptor>)this.methods).AddRange(methods);
			this.Descriptor = new TypeDescriptor(TypeManager.MulticastDelegateType);
		}

		public MethodGroup(Expr left, IList<MethodDescriptor> methods)
		{
			this.left = left;
			((List<MethodDescriptor>)this.methods).AddRange(methods);
			this.Descriptor = new TypeDescriptor(TypeManager.MulticastDelegateType);
		}

		public MethodGroup(Expr left, IList<MethodDescriptor> methods, bool isInherited) : this( left, methods )
		{
			this.isInherited = isInherited;
			this.Descriptor = new TypeDescriptor(TypeManager.MulticastDelegateType);
		}

		public Expr Left
		{
			get { return left; }
			set { left = value; }
		}

		public IList<MethodDescriptor> Methods
		{
			get { return methods; }
			set { methods = value; }
		}

		public bool IsInherited
		{
			get { return isInherited; }
			set{ isInherited = value; }
		}
	}
}
