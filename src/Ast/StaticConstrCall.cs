/*
 * Constructor call node that differs from ConstrCall only in its type; it also visits as a general
 * Expr.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class StaticConstrCall: ConstrCall
	{
		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if (visitor == null) 
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit((Expr)this);
		}


		public StaticConstrCall(Expr left, ConstructorDescriptor ctor) : base(left, ctor)
		{
		}
	}
}
