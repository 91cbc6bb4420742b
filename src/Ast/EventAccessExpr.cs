/*
 * Represents access to an event on an optional left expression. The event descriptor is required,
 * and the constructor does not set Descriptor.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class EventAccessExpr: Expr
	{
		EventDescriptor eventDescriptor;
		Expr left;

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}
			// Casting to Expr selects the general Visit overload instead of one specific to event
			// access.
			visitor.Visit((Expr)this);
		}

		public Expr Left
		{
			get { return left; }
			set { left = value; }
		}

		public EventDescriptor EventDescriptor
		{
			get { return eventDescriptor; }
			set { eventDescriptor = value; }
		}

		public EventAccessExpr(Expr left, EventDescriptor eventDescriptor)
		{
			if ( eventDescriptor == null )
			{
				throw new ArgumentNullException("eventDescriptor");
			}

			this.left = left;
			this.eventDescriptor = eventDescriptor;
		}
	}
}
