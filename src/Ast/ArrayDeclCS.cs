/*
 * Describes an array variable. ArrayDecl is a VarDecl whose Dim list holds one ArrayDimension per
 * dimension, and each ArrayDimension keeps From and To bound expressions, a Size expression and an
 * IsSimple flag.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class ArrayDimension
	{
		Expr from, to, size;
		bool isSimple;

		public Expr From
		{
			get { return this.from; }
			set { this.from = value; }
		}

		public Expr To
		{
			get { return this.to; }
			set { this.to = value; }
		}

		public bool IsSimple
		{
			get { return this.isSimple; }
			set { this.isSimple = value; }
		}

		public Expr Size
		{
			get { return this.size; }
			set { this.size = value; }
		}

	}

	public class ArrayDecl : VarDecl
	{
		/// <summary>
		/// Starts empty, so Rank is zero until dimensions are added.
		/// </summary>
		IList<ArrayDimension> dim = new List<ArrayDimension>();

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}

		public IList<ArrayDimension> Dim
		{
			get { return this.dim; }
			set { this.dim = value; }
		}

		public int Rank
		{
			// Rank is the number of Dim entries. For example, two ArrayDimension entries give Rank
			// 2.
			get { return this.dim.Count; }
		}
	}
}
