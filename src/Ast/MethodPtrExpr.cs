/*
 * Represents a pointer to a method, typed as IntPtr whatever the method is; the method is not
 * checked for null.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class MethodPtrExpr: Expr
	{
		MethodDescriptor method;

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}

			visitor.Visit(this);
		}

		public MethodDescriptor Method
		{
			get { return method; }
			set { method = value; }
		}

		public MethodPtrExpr(MethodDescriptor method)
		{
			this.method = method;
			this.Descriptor = TypeDescriptorManager.IntPtrType;
		}
	}
}
