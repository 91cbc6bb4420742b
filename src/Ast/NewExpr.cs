/*
 * Represents an object or array creation, holding the type to create, the constructor arguments
 * and, for arrays, an initializer. Neither constructor sets Constructor; it is assigned later
 * through its setter.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class NewExpr: Expr
	{
		TypeDescriptor objectType;
		ExprCommaList parameters;
		ArrayInitializerExpr arrayInit;

		ConstructorDescriptor constructor;

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(this);
		}

		/// <summary>
		/// Constructor for array creation.
		/// </summary>
		/// <param name="objectType">Ast expression type.</param>
		public NewExpr(TypeDescriptor objectType, ArrayInitializerExpr arrayInit)
		{
			this.objectType = objectType;
			this.arrayInit = arrayInit;
			// Array creation gets an empty argument list, so Parameters is not null on this path.
			this.parameters = new ExprCommaList(new Expr[]{});
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public NewExpr(TypeDescriptor objectType, ExprCommaList parameters )
		{
			// On this path ArrayInit stays null, and parameters is stored as passed, even if it is
			// null.
			this.objectType = objectType;
			this.parameters = parameters;
		}

		public ExprCommaList Parameters
		{
			get { return parameters; }
			set { parameters = value; }
		}

		public TypeDescriptor ObjectType
		{
			get { return objectType; }
			set { objectType = value; }
		}

		public ConstructorDescriptor Constructor
		{
			get { return constructor; }
			set { constructor = value; }
		}

		public ArrayInitializerExpr ArrayInit
		{
			get { return arrayInit; }
			set { arrayInit = value; }
		}
	}
}
