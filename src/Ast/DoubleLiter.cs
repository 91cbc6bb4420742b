using System;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Floating-point literal; the value is a boxed float or double, and its type follows it.
	/// </summary>
	public class DoubleLiter: LiteralExpr
	{
		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(this);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public DoubleLiter(object val) : base()
		{
			this.ConstantValue = val;
			this.Descriptor = this.ConstantType;
		}
	}
}
