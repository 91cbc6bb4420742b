/*
 * AST expression node that wraps one non-null expression, takes that expression's Descriptor, and
 * accepts a visitor by passing itself to Visit.
 */
#region Using directives
using System;
using Dorlalix.Fore.Ast.Visitors;
#endregion

namespace Dorlalix.Fore.Ast
{
	public class EmptyCast : Expr
	{
		private Expr expression;

        public override void AcceptVisitor(IAstVisitor visitor)
		{
            if (visitor == null)
                throw new ArgumentNullException("visitor");

		    visitor.Visit(this);
        }

        #region Properties
        public Expr Expression
		{
			get { return expression; }
            set { this.expression = value; }
		}
		#endregion

        public EmptyCast(Expr expression)
		{
			if (expression == null)
				throw new ArgumentNullException("expression");

			this.expression = expression;

			// The Descriptor is copied once here; assigning Expression later leaves Descriptor
			// unchanged.
			Descriptor = expression.Descriptor;
		}

	}
}
