/*
 * Supplies a base for AST visitors. AbstractAstVisitor implements IAstVisitor with one empty
 * virtual Visit overload per node type, so a subclass overrides only the nodes it handles and
 * every other node is a no-op. Overloads are chosen by the compile-time type of the argument, so a
 * call whose argument is typed as a base class such as Expr or Node goes to that base overload,
 * which is also empty here. A static dictionary from Type to DynamicDelegateMethod is exposed for
 * use by every visitor.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast;

#endregion

namespace Dorlalix.Fore.Ast.Visitors
{
    #region class AbstractAstVisitor
    /// <summary>
    /// Abstract only so that it must be subclassed; it declares no abstract members, so a subclass
    /// compiles even if it overrides nothing. No overload here descends into child nodes. An
    /// override that needs to reach children must call Accept on them itself, as CodeRewriteVisitor
    /// does.
    /// </summary>
    public abstract class AbstractAstVisitor
		: IAstVisitor
    {
		/// <summary>
		/// Returns the same static instance on every call, so entries added through it are visible
		/// to every visitor subclass and instance in the process. The property has no setter, but
		/// the dictionary it returns can still be changed.
		/// </summary>
		public static Dictionary<Type, DynamicDelegateMethod> Methods
		{
			get { return methods; }
		}

		/// <summary>
		/// Static, and created once when the type is initialized. Dictionary is not synchronized,
		/// so writes from several threads at once need locking outside this class.
		/// </summary>
		private static Dictionary<Type, DynamicDelegateMethod> methods =
			new Dictionary<Type, DynamicDelegateMethod>();

		/// <summary>
		/// CodeRewriteVisitor overrides this as the start of its walk. A visitor that leaves it
		/// empty does nothing when handed the root.
		/// </summary>
		public virtual void Visit(Program node)
		{
		}

		public virtual void Visit(ArrayDecl node)
		{
		}

		public virtual void Visit(ArrayAccessExpr node)
		{
		}

		public virtual void Visit(AsIsExpr node)
		{
		}

		public virtual void Visit(AssignStmt node)
		{
		}

		public virtual void Visit(AttribParams node)
		{
		}

		public virtual void Visit(AttribDecl node)
		{
		}

		public virtual void Visit(BinarExpr node)
		{
		}

		public virtual void Visit(BlockStmt node)
		{
		}

		public virtual void Visit(BoolLiter node)
		{
		}
		public virtual void Visit(BreakStmt node)
		{
		}
		public virtual void Visit(CallExpr node)
		{
		}
		public virtual void Visit(ExprStmt node)
		{
		}
		public virtual void Visit(CharLiter node)
		{
		}
		public virtual void Visit(ClassDecl node)
		{
		}
		public virtual void Visit(CompileUnit node)
		{
		}
		public virtual void Visit(ConstAccessExpr node)
		{
		}
		public virtual void Visit(ConstDecl node)
		{
		}
		public virtual void Visit(ConstantDescriptor node)
		{
		}
		public virtual void Visit(ConstructorDescriptor node)
		{
		}
		public virtual void Visit(ContinueStmt node)
		{

		}
		public virtual void Visit(DecimalLiter node)
		{
		}
		public virtual void Visit(DelegateDecl node)
		{
		}
		public virtual void Visit(DotExpr node)
		{
		}
		public virtual void Visit(DoubleLiter node)
		{
		}
		public virtual void Visit(EmptyStatement node)
		{
		}
		public virtual void Visit(EnumDecl node)
		{
		}
		public virtual void Visit(EnumMembersDecl node)
		{
		}
		public virtual void Visit(EventDecl node)
		{
		}
		public virtual void Visit(EventDescriptor node)
		{
		}
		public virtual void Visit(ExceptionHeaders node)
		{
		}
		/// <summary>
		/// Reached only when the argument's static type is Expr itself. An override of this
		/// overload is not called for a NewExpr that is passed with its own static type, because
		/// the NewExpr overload is the better match.
		/// </summary>
		public virtual void Visit(Expr node)
		{
		}
		public virtual void Visit(Expr.BinaryOper node)
		{
		}
		public virtual void Visit(FieldAccessException node)
		{
		}
		public virtual void Visit(FieldAccessExpr node)
		{
		}
		public virtual void Visit(FieldDecl node)
		{
		}
		public virtual void Visit(FieldDescriptor node)
		{
		}
		public virtual void Visit(ForEachStmt node)
		{
		}
		public virtual void Visit(ForStmt node)
		{
		}
		public virtual void Visit(MethodDescriptor node)
		{
		}
		public virtual void Visit(FunctionBody node)
		{
		}
		public virtual void Visit(IfStmt node)
		{
		}
		public virtual void Visit(ImportDecl node)
		{
	
		}
		public virtual void Visit(InheritedExpr node)
		{
		}
		public virtual void Visit(InterfaceDecl node)
		{
		}
		public virtual void Visit(IntLiter node)
		{
		}
		public virtual void Visit(JumpStmt node)
		{
		}
		public virtual void Visit(LongName node)
		{
		}
		public virtual void Visit(MemberDecl node)
		{
		}
		public virtual void Visit(MethodDecl node)
		{
		}
		public virtual void Visit(ConstructorDecl node)
		{
		}
		public virtual void Visit(ModifierDecl node)
		{
		}
		public virtual void Visit(MethodGroup node)
		{
		}
		public virtual void Visit(NamespacesDecl node)
		{
		}
		public virtual void Visit(NamespacesExpr node)
		{
		}
		public virtual void Visit(NewExpr node)
		{
		}
		/// <summary>
		/// The most general overload. Like the Expr overload, it runs only when the argument is
		/// statically typed as Node.
		/// </summary>
		public virtual void Visit(Node node)
		{
		}
		public virtual void Visit(TypeDescriptor node)
		{
		}
		public virtual void Visit(ParamModifier node)
		{
		}
		public virtual void Visit(Param node)
		{
		}
		public virtual void Visit(ParamAccessExpr node)
		{
		}
		public virtual void Visit(ParamDescriptor node)
		{
		}
		public virtual void Visit(PropertyAccessExpr node)
		{
		}
		public virtual void Visit(PropertyDecl node)
		{
		}
		public virtual void Visit(PropertyDescriptor node)
		{
		}
		public virtual void Visit(RaiseStmt node)
		{
		}
		public virtual void Visit(RepeatStmt node)
		{
		}
		public virtual void Visit(ReturnStmt node)
		{
		}
		public virtual void Visit(SelectStmt node)
		{
		}
		public virtual void Visit(SelfExpr node)
		{
		}
		public virtual void Visit(SimpleName node)
		{
		}
		public virtual void Visit(SimpleObjExpr node)
		{
		}
		public virtual void Visit(Statement node)
		{
		}
		public virtual void Visit(StaticCallExpr node)
		{
		}
		public virtual void Visit(StaticFieldAccessExpr node)
		{
		}

		public virtual void Visit(StringLiter node)
		{
		}

		public virtual void Visit(SwitchStmt node)
		{
		}

		public virtual void Visit(UsingStmt node)
		{
		}

		public virtual void Visit(TernarExpr node)
		{
		}

		public virtual void Visit(TryStmt node)
		{
		}

		public virtual void Visit(TypeDeclObj node)
		{
		}

		public virtual void Visit(UnarExpr node)
		{
		}

		public virtual void Visit(VarDecl node)
		{
		}
		public virtual void Visit(LocalDescriptor node)
		{
		}
		public virtual void Visit(WhileStmt node)
		{
		}
		public virtual void Visit(OPCodeCast node)
		{
		}
		/// <summary>
		/// CodeRewriteVisitor overrides neither this nor the literal overloads (IntLiter,
		/// StringLiter, BoolLiter and the like). Literals therefore pass through its rewrite
		/// unchanged.
		/// </summary>
		public virtual void Visit(LiteralExpr node)
		{
		}
		public virtual void Visit(ToDecimalCast node)
		{
		}
		public virtual void Visit(EmptyCast node)
		{
		}
		public virtual void Visit(TypeCast node)
		{
		}
		public virtual void Visit(ArrayCast node)
		{
		}
		public virtual void Visit(UnreferenceValueTypeCast node)
		{
		}
		public virtual void Visit(ExceptSimple node)
		{
		}
		public virtual void Visit(ExceptSpecific node)
		{
		}
		public virtual void Visit(ExceptOnClause node)
		{
		}
		public virtual void Visit(LocalAccessExpr node)
		{
		}
		public virtual void Visit(InlineAccessor node)
		{
		}
		public virtual void Visit(SimpleAccessor node)
		{
		}
		public virtual void Visit(TypeAccessExpr node)
		{
		}
		public virtual void Visit(NullExpr node)
		{
		}
		public virtual void Visit(MethodPtrExpr node)
		{
		}
		public virtual void Visit(ArrayInitializerExpr node)
		{
		}
		public virtual void Visit(RankSpecifier node)
		{
		}
	}
	#endregion
}
