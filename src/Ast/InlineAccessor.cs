/*
 * An accessor with its own body and local variables, linked to the member that owns it.
 */
using System.Collections.Generic;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class InlineAccessor : Accessor
	{
		IList<VarDecl> localVariables = new List<VarDecl>();
		/// <summary>
		/// Body and LocalVariables start non-null; MethodOwner is null until set.
		/// </summary>
		FunctionBody body = new FunctionBody();
		MemberDecl methodOwner;

		public IList<VarDecl> LocalVariables
		{
			get { return this.localVariables; }
			set { this.localVariables = value; }
		}

		public FunctionBody Body
		{
			get { return this.body; }
			set { this.body = value; }
		}

		/// <summary>
		/// Method owner for this accessor
		/// </summary>
		public MemberDecl MethodOwner
		{
			get { return this.methodOwner; }
			set { this.methodOwner = value; }
		}
	}
}
