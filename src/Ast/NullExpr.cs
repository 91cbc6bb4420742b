using System;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// The Null literal; it converts to any reference type.
	/// </summary>
	public class NullExpr: Expr
	{
		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(this);
		}

		public NullExpr() : this(TypeManager.ObjectType)
		{
		}

		/// <summary>
		/// A null expression of the given type, such as void for a member that gave no value.
		/// </summary>
		public NullExpr(Type type)
		{
			this.Descriptor = TypeDescriptorManager.GetTypeDescriptor(type);
		}
	}
}
