using System;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// The current object (Self) of the given type.
	/// </summary>
	public class SelfExpr: Expr
	{
		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(this);
		}

		public SelfExpr(TypeDescriptor type)
		{
			this.Descriptor = type;
		}
	}
}
