/*
 * Represents an interface declaration that holds its events and methods. Properties, the base list
 * and other type data come from TypeDeclObj.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class InterfaceDecl : TypeDeclObj
	{
		IList<EventDecl> eventList = new List<EventDecl>();
		IList<MethodDecl> methodList = new List<MethodDecl>();
		/// <summary>
		/// IsPart defaults to false, and both lists start empty.
		/// </summary>
		bool isPart = false;

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}

		public IList<EventDecl> EventList
		{
			get { return this.eventList; }
			set { this.eventList = value; }
		}

		public IList<MethodDecl> MethodList
		{
			get { return this.methodList; }
			set { this.methodList = value; }
		}

		public bool IsPart
		{
			get { return this.isPart; }
			set { this.isPart = value; }
		}

	}
}
