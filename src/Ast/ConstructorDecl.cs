using System;
using System.Reflection;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Constructor declaration, including ones the generator adds itself.
	/// </summary>
	public class ConstructorDecl : MethodBase
	{
		TypeDescriptor declaringType;
		/// <summary>
		/// NeedCtor starts true, while the other flags start false. A caller has to clear it
		/// explicitly.
		/// </summary>
		bool needCtor = true;
		bool isCreteNamed = false;
		bool haveInherited = false;
		bool isAutoGenered = false;
		/// <summary>
		/// Null until code generation defines the constructor.
		/// </summary>
		ConstructorBuilder constructorBuilder;

		/// <summary>
		/// Declaring type (in which class is field located)
		/// </summary>
		public TypeDescriptor DeclaringType
		{
			get { return this.declaringType; }
			set { this.declaringType = value; }
		}

		public bool NeedCtor
		{
			get { return this.needCtor; }
			set { this.needCtor = value; }
		}

		public bool IsCreteNamed
		{
			get { return isCreteNamed; }
			set { isCreteNamed = value; }
		}

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}

		/// <summary>
		/// Гинерератор создал этот конструктор. Это конструктор struct или класс без явного
		/// конструктора.
		/// </summary>
		public bool IsAutoGenered
		{
			get { return this.isAutoGenered; }
			set { this.isAutoGenered = value; }
		}

		/// <summary>
		/// Associated constructor builder
		/// </summary>
		public ConstructorBuilder ConstructorBuilder
		{
			get { return this.constructorBuilder; }
			set { this.constructorBuilder = value; }
		}

		public bool HaveInherited
		{
			get { return haveInherited; }
			set { haveInherited = value; }
		}
	}
}
