/*
 * Represents a read of a local variable, typed by the local descriptor's Type.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class LocalAccessExpr: Expr
	{
		LocalDescriptor localDescriptor;

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}

			visitor.Visit(this);
		}

		public LocalDescriptor LocalDescriptor
		{
			get { return localDescriptor; }
			set { localDescriptor = value; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public LocalAccessExpr(LocalDescriptor localDescriptor)
		{
			if ( localDescriptor == null )
			{
				throw new ArgumentNullException("localDescriptor");
			}

			this.LocalDescriptor = localDescriptor; 
			// Descriptor is copied from the local's Type at construction, so assigning a new
			// LocalDescriptor through the setter later does not update it.
			this.Descriptor = localDescriptor.Type;
		}
	}
}
