/*
 * Holds a call node whose shape is chosen by constructor: a resolved method call, a constructor
 * call, a parameterless method call with no target, or a call whose callee is not yet known. The
 * resolved shapes fill Descriptor from the callee. Flags such as NeedCall, IsInherited and
 * IsPropertyAccessor start false and are set later through their properties.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class CallExpr: Expr
	{
		bool needCall;

		bool isEventHandler;
		bool isInherited;

		bool isPropertyAccessor;

		ConstructorDescriptor constructor;

		MethodDescriptor method;
		Expr left;
		MethodGroup methodGroup;
			
		ConstructorDescriptor ctorDescr;
		ExprCommaList parametres;

		public bool NeedCall
		{
			get { return needCall; }
			set { needCall = value; }
		}

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(this);
		}

		public bool IsEventHandler
		{
			get { return isEventHandler; }
			set { isEventHandler = value; }
		}

		public bool IsInherited
		{
			get { return isInherited; }
			set { isInherited = value; }
		}

		public bool IsPropertyAccessor
		{
			get { return isPropertyAccessor; }
			set { isPropertyAccessor = value; }
		}

		public MethodDescriptor Method
		{
			get { return method; }
			set { method = value; }
		}

		/// <summary>
		/// Descriptor takes the method's return type, and MethodGroup is built holding just this
		/// one method; left may be null.
		/// </summary>
		public CallExpr(Expr left, MethodDescriptor method, ExprCommaList eParams) : base()
		{
			if ( method == null )
			{
				throw new ArgumentNullException("method");
			}
			this.left = left;
			this.method = method;
			this.parametres = eParams;
			this.Descriptor = method.ReturnType();

			this.methodGroup = new MethodGroup();
			this.methodGroup.Methods.Add(method);
		}

		/// <summary>
		/// Descriptor becomes the constructed object type, and Method and MethodGroup stay null on
		/// this path.
		/// </summary>
		public CallExpr(Expr left, ConstructorDescriptor ctor, ExprCommaList eParams) : base()
		{
			if ( ctor == null )
			{
				throw new ArgumentNullException("ctor");
			}
			this.left = left;
			this.constructor = ctor;
			this.parametres = eParams;
			this.Descriptor = ctor.ObjectType;

			this.constructor = ctor;
		}

		/// <summary>
		/// Chains to the method constructor with no target and an empty argument list, so
		/// Parametres is not null here.
		/// </summary>
		public CallExpr(MethodDescriptor method) : this(null, method, new ExprCommaList(new Expr[]{}))
		{
		}

		/// <summary>
		/// Leaves Method, Constructor, MethodGroup and Descriptor unset; they can be filled through
		/// the setters.
		/// </summary>
		public CallExpr(Expr left, ExprCommaList eParams) : base()
		{
			this.left = left;
			this.parametres = eParams;
		}

		public Expr Left
		{
			get { return left; }
			set { left = value; }
		}

		public ConstructorDescriptor CtorDescr
		{
			get { return ctorDescr; }
			set { ctorDescr = value; }
		}

		public ExprCommaList Parametres
		{
			get { return parametres; }
			set { parametres = value; }
		}

		public MethodGroup MethodGroup
		{
			get { return methodGroup; }
			set { methodGroup = value; }
		}

		public ConstructorDescriptor Constructor 
		{ 
			get { return constructor; }
			set { constructor = value; }
		}
	}
}
