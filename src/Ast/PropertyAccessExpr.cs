/*
 * Represents a property access on an optional left expression, with an index list for indexed
 * properties. The node's type is chosen from the kind of property descriptor.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class PropertyAccessExpr: Expr
	{
		PropertyDescriptor propDesc;
		ExprCommaList index;
		Expr left;

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(this);
		}

		public PropertyDescriptor  PropDesc
		{
			get { return propDesc; }
		}

		public ExprCommaList Index
		{
			get { return index; }
			set { index = value; }
		}


		/// <summary>
		/// Constructor
		/// </summary>
		public PropertyAccessExpr(Expr left, PropertyDescriptor propDesc)
		{
			if ( propDesc == null )
			{
				throw new ArgumentNullException("propDesc");
			}

			this.left = left;
			this.propDesc = propDesc;

			// System properties take the type descriptor of their CLR property type, and internal
			// ones take their declared return type. Undefined, unresolved and any other kind leave
			// Descriptor unset.
			switch ( propDesc.DescriptorType )
			{
				case DescriptorType.Undefined:
				case DescriptorType.Unresolved:
					return;

				case DescriptorType.System:
					this.Descriptor = TypeDescriptorManager.GetTypeDescriptor(propDesc.ClrProperty.PropertyType);
					return;
				
				case DescriptorType.Internal:
					this.Descriptor = propDesc.ForeProperty.RetType;
					return;
			}
		}

		public Expr Left
		{
			get { return left; }
			set { left = value; }
		}

		public bool IsIndexed
		{
			// True when the property has at least one indexer; a null descriptor gives false.
			get{ if ( propDesc != null && propDesc.IndexersCount > 0 ) return true; return false; }
		}
	}
}
