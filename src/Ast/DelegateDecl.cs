/*
 * Represents a delegate type declaration. Its parameter list and return type give the signature.
 * Once created, the Reflection.Emit builders for the type, its constructor and its Invoke,
 * BeginInvoke and EndInvoke methods are kept here, next to the associated ClassDecl.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class DelegateDecl : TypeDeclObj
	{
		/// <summary>
		/// Starts empty; each Param is one delegate parameter, in declaration order.
		/// </summary>
		IList<Param> paramsList = new List<Param>();

		ClassDecl delegateClass;
		/// <summary>
		/// The builder fields have no initializer and stay null until assigned through their
		/// properties.
		/// </summary>
		TypeBuilder delegateType;
		ConstructorBuilder delegateCtor;
		MethodBuilder delegateBeginInvoke, delegateEndInvoke, delegateInvoke;
		TypeDescriptor retType;

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			// Dispatches with this typed as DelegateDecl, not TypeDeclObj, so the delegate
			// overload of Visit is chosen.
			visitor.Visit(this);
		}

		public TypeBuilder DelegateType
		{
			get { return this.delegateType; }
			set { this.delegateType = value; }
		}

		public ConstructorBuilder DelegateCtor
		{
			get { return this.delegateCtor; }
			set { this.delegateCtor = value; }
		}

		public MethodBuilder DelegateBeginInvoke
		{
			get { return this.delegateBeginInvoke; }
			set { this.delegateBeginInvoke = value; }
		}

		public MethodBuilder DelegateEndInvoke
		{
			get { return this.delegateEndInvoke; }
			set { this.delegateEndInvoke = value; }
		}

		public MethodBuilder DelegateInvoke
		{
			get { return this.delegateInvoke; }
			set { this.delegateInvoke = value; }
		}

		public IList<Param> ParamsList
		{
			get { return this.paramsList; }
			set { this.paramsList = value; }
		}

		public TypeDescriptor RetType
		{
			get { return this.retType; }
			set { this.retType = value; }
		}

		/// <summary>
		/// Associated class
		/// </summary>
		public ClassDecl DelegateClass
		{
			get { return this.delegateClass; }
			set { this.delegateClass = value; }
		}
	}
}
