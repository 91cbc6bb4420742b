/*
 * Represents a type used as an expression, taking both its Descriptor and its source Location from
 * the required type descriptor.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class TypeAccessExpr: Expr
	{
		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}

			visitor.Visit(this);
		}

		public TypeAccessExpr(TypeDescriptor type)
		{
			if ( type == null )
			{
				throw new ArgumentNullException("type");
			}
			this.Descriptor = type;
			this.Location = type.Location;
		}

	}
}
