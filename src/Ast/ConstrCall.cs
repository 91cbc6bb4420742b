/*
 * Represents a constructor invocation on an optional target, typed as the object the constructor
 * builds.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class ConstrCall: Expr
	{
		Expr left;
		ConstructorDescriptor ctor;

		public Expr Left
		{
			get { return left; }
			set { left = value; }
		}

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if (visitor == null) 
			{
				throw new ArgumentNullException("visitor");
			}
			// Casting to Expr makes overload resolution pick the Visit overload for a general
			// expression, so visitors handle this node through that overload rather than one of
			// its own.
			visitor.Visit((Expr)this);
		}


		/// <summary>
		/// Constructor
		/// </summary>
		public ConstrCall(Expr left, ConstructorDescriptor ctor)
		{
			if ( ctor == null )
			{
				throw new ArgumentNullException("ctor");
			}
			
			this.ctor = ctor; 
			this.Descriptor = ctor.ObjectType;
			this.left = left;
		}

		public ConstructorDescriptor Ctor
		{
			get { return ctor; }
			set { ctor = value; }
		}
	}
}
