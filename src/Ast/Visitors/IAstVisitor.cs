/*
 * Declares the visitor half of double dispatch over the syntax tree. It has one Visit overload for
 * each node kind, descriptor, cast and clause form, and IVisitable.Accept takes this interface so
 * a node can pass itself to the overload for its own type. Because these members have no bodies,
 * adding a node type means adding an overload here and implementing it in every visitor class.
 * Base types such as Node, Expr and Statement have overloads of their own as well.
 */
using System;

namespace Dorlalix.Fore.Ast.Visitors
{
    public interface IAstVisitor
    {
        void Visit(Program node);
        void Visit(ArrayDecl node);
        void Visit(ArrayAccessExpr node);
        void Visit(AttribParams node);
        void Visit(AsIsExpr node);
        void Visit(AssignStmt node);
        void Visit(AttribDecl node);
        void Visit(BinarExpr node);
        void Visit(BlockStmt node);
        void Visit(BoolLiter node);
        void Visit(BreakStmt node);
        void Visit(CallExpr node);
        void Visit(ExprStmt node);
        void Visit(CharLiter node);
        void Visit(ClassDecl node);
        void Visit(CompileUnit node);
        void Visit(ConstAccessExpr node);
        void Visit(ConstDecl node);
        void Visit(ConstantDescriptor node);
        void Visit(ConstructorDescriptor node);
        void Visit(ContinueStmt node);
        void Visit(DecimalLiter node);
        void Visit(DelegateDecl node);
        void Visit(DotExpr node);
        void Visit(DoubleLiter node);
        void Visit(EmptyStatement node);
        void Visit(EnumDecl node);
        void Visit(EnumMembersDecl node);
        void Visit(EventDecl node);
        void Visit(EventDescriptor node);
        void Visit(ExceptionHeaders node);
        /// <summary>
        /// C# picks among these overloads by the argument's compile-time type. A value typed as
        /// Expr is bound here even when the object's class derives from Expr.
        /// </summary>
        void Visit(Expr node);
        void Visit(Expr.BinaryOper node);
        void Visit(System.FieldAccessException node);
        void Visit(FieldAccessExpr node);
        void Visit(FieldDecl node);
        void Visit(FieldDescriptor node);
        void Visit(ForEachStmt node);
        void Visit(ForStmt node);

        /// <summary>
        /// This takes a descriptor, not a syntax node, so descriptors can
        /// be walked with the same visitor.
        /// </summary>
        void Visit(MethodDescriptor node);
        void Visit(FunctionBody node);

        void Visit(IfStmt node);
        void Visit(ImportDecl node);
        void Visit(InheritedExpr node);
        void Visit(InterfaceDecl node);
        void Visit(IntLiter node);
        void Visit(JumpStmt node);
        void Visit(LongName node);
        void Visit(MemberDecl node);
        void Visit(MethodDecl node);
        void Visit(ConstructorDecl node);
        void Visit(ModifierDecl node);
        void Visit(MethodGroup node);
        void Visit(NamespacesDecl node);
        void Visit(NamespacesExpr node);
        void Visit(NewExpr node);
        /// <summary>
        /// This is the catch-all for arguments statically typed as Node: such a call binds to this
        /// overload whatever the object's runtime class is.
        /// </summary>
        void Visit(Node node);
        void Visit(TypeDescriptor node);
        void Visit(OPCodeCast node);
        void Visit(ParamModifier node);
        void Visit(Param node);
        void Visit(ParamAccessExpr node);
        void Visit(ParamDescriptor node);
        void Visit(PropertyAccessExpr node);
        void Visit(PropertyDecl node);
        void Visit(PropertyDescriptor node);
        void Visit(RaiseStmt node);
        void Visit(RepeatStmt node);
        void Visit(ReturnStmt node);
        void Visit(SelectStmt node);
        void Visit(SelfExpr node);
        void Visit(SimpleName node);
        void Visit(SimpleAccessor node);
        void Visit(SimpleObjExpr node);
        void Visit(Statement node);
        void Visit(StaticCallExpr node);
        void Visit(StaticFieldAccessExpr node);
        void Visit(StringLiter node);
        void Visit(SwitchStmt node);
        void Visit(TernarExpr node);
        void Visit(TryStmt node);
        void Visit(TypeDeclObj node);
        void Visit(UnarExpr node);
        void Visit(UsingStmt node);
        void Visit(VarDecl node);
        void Visit(LocalDescriptor node);
        void Visit(WhileStmt node);
        void Visit(LiteralExpr node);
        /// <summary>
        /// Each cast form (ToDecimalCast, EmptyCast, TypeCast, ArrayCast, UnreferenceValueTypeCast)
        /// has its own overload, so an implementer handles every cast kind separately.
        /// </summary>
        void Visit(ToDecimalCast node);
        void Visit(EmptyCast node);
        void Visit(TypeCast node);
        void Visit(ArrayCast node);
        void Visit(UnreferenceValueTypeCast node);
        /// <summary>
        /// Each exception-clause form has its own overload. The interface does no traversal itself,
        /// so whether visiting a TryStmt reaches these clauses is left to each implementing
        /// visitor.
        /// </summary>
        void Visit(ExceptSimple node);
        void Visit(ExceptSpecific node);
        void Visit(ExceptOnClause node);
        void Visit(LocalAccessExpr node);
        void Visit(InlineAccessor node);
        void Visit(TypeAccessExpr node);
        void Visit(NullExpr node);
        void Visit(MethodPtrExpr node);
        void Visit(ArrayInitializerExpr node);
        void Visit(RankSpecifier node);
        
	}
}
