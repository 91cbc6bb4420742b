using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.Semantic;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Common base for methods and constructors: parameters, locals, symbol table, body and source
	/// ranges.
	/// </summary>
	public class MethodBase : MemberDecl
	{
		/// <summary>
		/// Each method gets its own table, separate from the declaring type's table.
		/// </summary>
		SymbolTable symbolTable = new SymbolTable();
		IList<VarDecl> localVariables = new List<VarDecl>();
		IList<Param> parameters = new List<Param>();
		/// <summary>
		/// Starts as an empty body, so FullBody is not null before the parser fills it.
		/// </summary>
		FunctionBody fullBody = new FunctionBody();
		/// <summary>
		/// Three ranges: the whole declaration, the first keyword, and the end of the header.
		/// </summary>
		FileRange fullLocation, methodStartLocation, methodEndLocation;
		/// <summary>
		/// Defaults to 0, which in MethodImplAttributes means IL and Managed.
		/// </summary>
		MethodImplAttributes implementationFlags;
		/// <summary>
		/// Null until the return type is set.
		/// </summary>
		TypeDescriptor retType;

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			// Cast so the MemberDecl overload is chosen. MethodDecl and ConstructorDecl override
			// this to reach their own overloads.
			visitor.Visit(this as MemberDecl);
		}

		/// <summary>
		/// Full declaration location
		/// </summary>
		public FileRange FullLocation
		{
			get { return this.fullLocation; }
			set { this.fullLocation = value; }
		}

		/// <summary>
		/// Begin of method declaration (first keyword)
		/// </summary>
		public FileRange MethodStartLocation
		{
			get { return this.methodStartLocation; }
			set { this.methodStartLocation = value; }
		}

		/// <summary>
		/// End of method declaration ({ value)
		/// </summary>
		public FileRange MethodEndLocation
		{
			get { return this.methodEndLocation; }
			set { this.methodEndLocation = value; }
		}

		/// <summary>
		/// SymbolTable used to resolve parameters in getter\setter accessor
		/// </summary> 
		public SymbolTable SymbolTable
		{
			get { return this.symbolTable; }
			set { this.symbolTable = value; }
		}

		/// <summary>
		/// List of local variables in method
		/// </summary>
		public IList<VarDecl> LocalVariables
		{
			get { return this.localVariables; }
			set { this.localVariables = value; }
		}

		/// <summary>
		/// List of params
		/// </summary>
		public IList<Param> Parameters
		{
			get { return this.parameters; }
			set { this.parameters = value; }
		}

		/// <summary>
		/// Return type
		/// </summary>
		public TypeDescriptor RetType
		{
			get { return this.retType; }
			set { this.retType = value; }
		}

		/// <summary>
		/// FunctionBody for all accessors
		/// </summary>
		public FunctionBody FullBody
		{
			get { return this.fullBody; }
			set { this.fullBody = value; }
		}

		/// <summary>
		/// Implemetation flags (like internalcall and so on)
		/// </summary>
		public MethodImplAttributes ImplementationFlags
		{
			get { return this.implementationFlags; }
			set { this.implementationFlags = value; }
		}
	}
}
