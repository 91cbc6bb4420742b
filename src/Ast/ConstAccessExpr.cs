/*
 * Wraps a reference to a declared constant and takes the node's type from the constant's stored
 * value.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;


namespace Dorlalix.Fore.Ast
{
	public class ConstAccessExpr: Expr
	{
		ConstantDescriptor constDescriptor;

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}

			visitor.Visit(this);
		}

		public ConstantDescriptor ConstDescriptor
		{
			get { return constDescriptor; }
			set { constDescriptor = value; }
		}

		public ConstAccessExpr(ConstantDescriptor localDescriptor)
		{
			if ( localDescriptor == null )
			{
				throw new ArgumentNullException("localDescriptor");
			}
			this.ConstDescriptor = localDescriptor; 
			// The node's type is the Descriptor of the constant's stored value, read through
			// ForeLocal.ConstValue.
			this.Descriptor = localDescriptor.ForeLocal.ConstValue.Descriptor;
		}
	}
}
