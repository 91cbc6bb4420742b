/*
 * Holds an argument or expression list as two parallel lists: one of expressions and one of
 * modifiers marking each argument as plain, var or out. AddArgument appends to both lists, so
 * their positions stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class ExprCommaList: Node
	{
		public enum ArgumentModifier { None, Var, Out }

		IList<Expr> eList = new List<Expr>();
		IList<ArgumentModifier> argumentModifiers;

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if (visitor == null) 
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit((Node)this);
		}


		/// <summary>
		/// Constructor
		/// </summary>
		public ExprCommaList(IList<Expr> eList) : base()
		{
			// Copies the input, then gives every element the None modifier, so two expressions
			// yield the modifiers None and None.
			this.eList = new List<Expr>(eList);
			argumentModifiers = new List<ArgumentModifier>();
			for (int i = 0; i < eList.Count; i++) 
				argumentModifiers.Add(ArgumentModifier.None);
		}

		/// <summary>
		/// Both lists are copied as given, and their lengths are not compared.
		/// </summary>
		public ExprCommaList(IList<Expr> eList, IList<ArgumentModifier> arguments)
		{
			this.eList = new List<Expr>(eList);
			argumentModifiers = new List<ArgumentModifier>(arguments);
		}

		public void AddArgument(Expr arg)
		{
			AddArgument(arg, ArgumentModifier.None);
		}

		public void AddArgument(Expr arg, ArgumentModifier argModif)
		{
			eList.Add(arg);
			argumentModifiers.Add(argModif);
		}

		public bool IsArgumentList 
		{ 
			// This is true whenever a modifier list exists. Both constructors create one, so only
			// assigning null through the setter makes it false.
			get { return argumentModifiers != null; }
		}

		public IList<Expr> EList
		{
			get { return eList; }
			set { eList = value; }
		}

		public IList<ArgumentModifier> ArgumentModifiers
		{
			get{ return argumentModifiers; }
			set{ argumentModifiers = value; }
		}
	}
}
