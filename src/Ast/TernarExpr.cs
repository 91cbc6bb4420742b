/*
 * Represents a conditional expression with a condition and two branch values. It also holds an
 * optional statement for each branch, which stays null until set.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class TernarExpr: Expr
	{
		Expr boolOper;
		Statement preThenStatement;
		Expr thenOper;
		Statement preElseStatement;
		Expr elseOper;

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
		public TernarExpr(Expr eCondition, Expr thenOper, Expr elseOper )
		{
			// Only the condition and the two branch expressions are stored here; PreThenStatement
			// and PreElseStatement must be assigned through their setters.
			this.boolOper			= eCondition;
			this.thenOper			= thenOper;
			this.elseOper			= elseOper;
		}


		public Expr BoolOper
		{
			get { return boolOper; }
			set { boolOper = value; }
		}


		public Statement PreThenStatement
		{
			get { return preThenStatement; }
			set { preThenStatement = value; }
		}


		public Expr ThenOper
		{
			get { return thenOper; }
			set { thenOper = value; }
		}


		public Statement PreElseStatement
		{
			get { return preElseStatement; }
			set { preElseStatement = value; }
		}


		public Expr ElseOper
		{
			get { return elseOper; }
			set { elseOper = value; }
		}

	
	}
}
