/*
 * Resolves and checks expressions and statements in the syntax tree as a visitor. ResolveExprAs
 * and ResolveSatement call Accept on a node; a visit that wants to replace its node stores the
 * replacement in LastResolvedExpr or LastResolvedStatement, and the caller substitutes it.
 * resolveExprMode carries the current mode (Left, Right, Addr or Constant) into the visits, and
 * each visit reads it to decide, for example, whether to fold constants or insert cast nodes.
 * Helpers check whether a result may be assigned or have its address taken, and choose which
 * access levels are visible from the assembly and family context. initOperatorMap fills the static
 * unaryOperatorMap, so it must have run before Visit(UnarExpr) looks up an operator method for a
 * system type.
 */
#region

using System;
using System.Collections.Generic;
using System.Reflection;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.CodeGen;
using Dorlalix.Fore.Util;

#endregion

namespace Dorlalix.Fore.Semantic
{
    public partial class SemanticVisitor : AbstractAstVisitor, IContextCloning
    {
        private const string SelfId = "SELF";
        /// <summary>
        /// Mode of the expression being resolved; ResolveExprAs sets it for the duration of one
        /// resolution and then restores the caller's mode.
        /// </summary>
        private ExprResolveMode resolveExprMode = ExprResolveMode.Left;
        private bool isSelfContext;
        private Expr leftExpr;

        /// <summary>
        /// When set, ResolveExprAsRight resolves every right-hand expression in Constant mode, so
        /// each one must fold to a constant value.
        /// </summary>
        internal bool constResolve = false;
        internal bool isEvaluator;

        /// <summary>
        /// Replacement statement left by a statement visit; ResolveSatement substitutes it and then
        /// clears it.
        /// </summary>
        private Statement LastResolvedStatement;
        private bool insideDotExpr = false;

        private bool cyclycResolveMethod = false;
        private bool cyclycResolveSymbol = false;

        private bool isSimpleobj = false;

        private bool inexcept = false;

        private FileRange currentLocation;
        private bool isFirst;
        private Program rootNode;
        private InterfaceDecl visitInterface;
        private ClassDecl visitClass;
        private SymbolTable symbolTable = new SymbolTable();
        private SymbolTable methodSymbolTable = new SymbolTable();

        internal NamespacesDecl currentNamespace;
        private TypeDeclObj currentType;
        private ClassDecl currentClass;
        protected Node currentExprStmt;
        internal Ast.MethodBase currentMethod;
        private bool isFieldResolve;
        private CompilationInfo compilationInfo;
        public bool nextCall;
        private SemanticContext lastContext;
        private bool isCloning;
        private CompileUnit currentCU;
        private bool outParamsSet;
        private bool infinally;
        private bool inloop;
        private bool inconstructor;
        private bool needAdditionalCheck;
        /// <summary>
        /// Replacement expression left by an expression visit, such as a folded constant or a
        /// static operator call; ResolveExprAs substitutes it for the visited node.
        /// </summary>
        private Expr LastResolvedExpr;
        private bool isArrayAccess;
        private bool isLeftAssign;
        private object currentEnumLiteral;
        /// <summary>
        /// Maps unary operators to the CLR special method names searched on system types; it is
        /// null until initOperatorMap runs.
        /// </summary>
        private static Dictionary<Expr.UnaryOP, string> unaryOperatorMap;


        

        /// <summary>
        /// Returns true when checkedFlags is None, or when at least one single non-None flag is set
        /// in both arguments. For example, methodFlags Public|Static with checkedFlags Static gives
        /// true, and with checkedFlags Protected it gives false.
        /// </summary>
        public static bool CheckFlags(Modifers methodFlags, Modifers checkedFlags)
        {
            if (checkedFlags == Modifers.None)
                return true;

            foreach (Modifers item in Enum.GetValues(TypeManager.ModifersType))
                if (item != Modifers.None && ((methodFlags & item) == item) && ((checkedFlags & item) == item))
                    return true;

            return false;

        }

        #region resolvers

        /// <summary>
        /// Clears LastResolvedExpr before Accept, and every nested ResolveExprAs clears it again on
        /// exit. After Accept it therefore holds only the replacement set by this node's own visit.
        /// Null or already resolved expressions are returned as they are.
        /// </summary>
        private Expr ResolveExprAs(Expr e, ExprResolveMode mode)
        {
            ExprResolveMode oldMode = resolveExprMode;
            resolveExprMode = mode;

            if (e == null)
                return e;
            if (e.isResolved)
                return e;

            LastResolvedExpr = null;
            leftExpr = null;

            e.Accept(this);

            

            // A visit that rewrote the node, such as a folded unary minus, left the new node here;
            // otherwise the original node is kept.
            if (LastResolvedExpr != null)
                e = this.LastResolvedExpr;

            // Constant mode requires that the resolved node carries a folded ConstantValue.
            if (mode == ExprResolveMode.Constant && e.ConstantValue == null)
                throw new ErrorMessageException("ErrorInConstant", e.Location, currentExprStmt);

            if (mode == ExprResolveMode.Addr && CheckCantBeAddr(e))
                throw new ErrorMessageException("CantGetRef", e.Location, currentExprStmt);

            // Restores the enclosing mode so the caller's own visit continues in the mode it
            // expects.
            resolveExprMode = oldMode;

            // Cleared so the enclosing visit does not take this node's replacement as its own.
            LastResolvedExpr = null;
            
            // Marks the node resolved so a later call returns it immediately without visiting it
            // again.
            e.isResolved = true;
            return e;
        }

        private Expr ResolveExprAsRight(Expr e)
        {
            if (!constResolve)
                return ResolveExprAs(e, ExprResolveMode.Right);
            else
                return ResolveExprAs(e, ExprResolveMode.Constant);
        }

        /// <summary>
        /// Resolves in Left mode and then rejects results that cannot be assigned. A result with a
        /// constant value gets its own message, so assigning to a constant reports differently from
        /// assigning to an expression.
        /// </summary>
        private Expr ResolveExprAsLeft(Expr e)
        {
             Expr result = ResolveExprAs(e, ExprResolveMode.Left);

             if (CheckCantBeLeft(result))
             {
                 if(result.ConstantValue != null)
                    throw new ErrorMessageException("WrongConstLValue", e.Location, currentExprStmt);
                 else
                    throw new ErrorMessageException("WrongLValue", e.Location, currentExprStmt);
             }
             
             return result;
        }

        private Expr ResolveExprAsAddrOf(Expr e)
        {
            return ResolveExprAs(e, ExprResolveMode.Addr);
        }

        private Expr ResolveAsConstant(Expr e)
        {
            return ResolveExprAs(e, ExprResolveMode.Constant);
        }

        /// <summary>
        /// Uses the same replacement pattern as ResolveExprAs, but statements get no resolved flag,
        /// so each call visits them again.
        /// </summary>
        private Statement ResolveSatement(Statement s)
        {
            if (s == null)
                return s;
            
            LastResolvedStatement = null;

            s.Accept(this);

            if (LastResolvedStatement != null)
                s = LastResolvedStatement;    
            
            LastResolvedStatement = null;
            
            return s;
        }

        #endregion


        #region check

        /// <summary>
        /// A bare type reference may not stand where a value is expected, except while
        /// CompilationInfo.isUtilCall is set.
        /// </summary>
        private void CheckIsType(Expr e)
        {
            if(e is TypeAccessExpr && !CompilationInfo.isUtilCall)
                throw new ErrorMessageException("TypeUsedAsVar", e.Location, currentExprStmt);
        }

        /// <summary>
        /// A call can be assigned to only when it is a property accessor. Literals, constants,
        /// types, operator expressions, new and null can never be targets.
        /// </summary>
        private static bool CheckCantBeLeft(Expr expr)
        {
            if (expr is LiteralExpr || expr is ConstAccessExpr || expr is TypeAccessExpr || expr is BinarExpr || expr is UnarExpr || expr is NewExpr || expr is NullExpr ||
                (expr is CallExpr && !((CallExpr)expr).IsPropertyAccessor))
                return true;

            return false;
        }


        /// <summary>
        /// Narrower than CheckCantBeLeft: new, null and any call expression may have their address
        /// taken, but literals, constants, types and operator expressions may not.
        /// </summary>
        private static bool CheckCantBeAddr(Expr expr)
        {
            if (expr is LiteralExpr || expr is ConstAccessExpr || expr is BinarExpr || expr is UnarExpr || expr is TypeAccessExpr)
                return true;

            return false;
        }
        #endregion

        #region helper

        /// <summary>
        /// Builds the visible access set: Public always; Friend when in the same assembly;
        /// Protected when in the family; ProtectedFrend when either holds. For example, MyAssembly
        /// false and MyFamily true give Public|Protected|ProtectedFrend.
        /// </summary>
        private static BindAttr GetUseBindAttr(bool MyAssembly, bool MyFamily)
        {
            BindAttr use = 0;

            if (MyAssembly && MyFamily != false)
                use = BindAttr.Public | BindAttr.Protected | BindAttr.Friend | BindAttr.ProtectedFrend;
            else if (MyAssembly && (MyFamily == false))
                use = BindAttr.Public | BindAttr.Friend | BindAttr.ProtectedFrend;
            else if (!MyAssembly && (MyFamily != false))
                use = BindAttr.Public | BindAttr.Protected | BindAttr.ProtectedFrend;
            else
                use = BindAttr.Public;

            return use;
        }

        /// <summary>
        /// Mirrors GetUseBindAttr, but produces the Modifers flags instead of BindAttr.
        /// </summary>
        private static Modifers GetUseModifiers(bool MyAssembly, bool MyFamily)
        {
            Modifers use = 0;

            if (MyAssembly && MyFamily != false)
                use = Modifers.Public | Modifers.Protected | Modifers.Friend | Modifers.ProtectedFrend;
            else if (MyAssembly && (MyFamily == false))
                use = Modifers.Public | Modifers.Friend | Modifers.ProtectedFrend;
            else if (!MyAssembly && (MyFamily != false))
                use = Modifers.Public | Modifers.Protected | Modifers.ProtectedFrend;
            else
                use = Modifers.Public;

            return use;
        }



        #endregion

        #region literals

        /// <summary>
        /// Literals need no resolution here: the visit only rejects a null node, and ResolveExprAs
        /// then marks the literal resolved without changing it.
        /// </summary>
        public override void Visit(DecimalLiter node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

        }

        public override void Visit(DoubleLiter node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
        }

        public override void Visit(IntLiter node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
        }

        public override void Visit(BoolLiter node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
        }

        public override void Visit(CharLiter node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
        }

        public override void Visit(StringLiter node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
        }

        #endregion

        #region binary expressions

        #region helpers

        /// <summary>
        /// Tries to bring both operands of a binary expression to the given type. In Constant mode
        /// it converts each constant value with Convert.ChangeType and replaces its descriptor;
        /// otherwise it wraps the operand in a cast from CastUtil.TryGetCast. It returns true only
        /// when both operands could be cast. A side that succeeded stays rewritten even when the
        /// result is false.
        /// </summary>
        private bool TryNumericCast(BinarExpr e, TypeDescriptor type)
        {
            if (e.Left.Descriptor.Equals(e.Right.Descriptor) && e.Left.Descriptor.Equals(type))
                return true;

            // l records the right operand's cast and r records the left operand's cast.
            bool l = false; 
            bool r = false;
            if (CheckCastAvailable(e.Right, type, true, e.Right.Location, false))
            {
                if (resolveExprMode == ExprResolveMode.Constant)
                {
                    e.Right.ConstantValue = Convert.ChangeType(e.Right.ConstantValue, type.ClrType, null);
                    e.Right.Descriptor = type;
                    l = true;
                }
                else
                {
                    e.Right = CastUtil.TryGetCast(type, true, e.Right);
                    l = true;
                }
            }

            if (CheckCastAvailable(e.Left, type, true, e.Left.Location, false))
            {
                if (resolveExprMode == ExprResolveMode.Constant)
                {
                    e.Left.ConstantValue = Convert.ChangeType(e.Left.ConstantValue, type.ClrType, null);
                    e.Left.Descriptor = type;
                    r = true;
                }
                else
                {
                    e.Left = CastUtil.TryGetCast(type, true, e.Left);
                    r = true;
                }
            }

            // Both operands were castable, so no further check is needed.
            if(l)
                if (r)
                    return true;

            // The checks run again with the last argument true when at least one side failed; both
            // calls pass the left operand's location.
            CheckCastAvailable(e.Right, type, true, e.Left.Location, true);
            CheckCastAvailable(e.Left, type, true, e.Left.Location, true);

            // When l is set here, r is false, so this branch also yields false.
            if (l)
                return r; 
            
            return false;
        }

        #endregion

        public override void Visit(UnarExpr node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            if (node.Left == null)
                throw new ErrorMessageException("RValueRequired", node.Location, currentExprStmt);

            // The operand is resolved in the same mode as the unary expression, so Constant mode
            // also applies to the operand.
            ExprResolveMode mode = resolveExprMode;
            node.Left = ResolveExprAs(node.Left, mode);

            // A call to a method returning void has no value to apply an operator to.
            if (IsSubCall(node.Left))
                throw new ErrorMessageException("SubUsedAsFunction", node.Location, currentExprStmt);

            CheckIsType(node.Left);
           
            // Logical not accepts only a bool operand; the numeric check below skips Not for this
            // reason.
            if (node.OP == Expr.UnaryOP.Not && !node.Left.Descriptor.IsClrType(TypeManager.BoolType))
                throw new ErrorMessageException("unaryOperationNotLegal", node.Location, currentExprStmt, new string[] { Expr.UnaryOperName(node.OP), node.Left.Descriptor.ToString() });

            // For system types, a public method with the CLR operator name and a single parameter
            // of exactly the operand's type is looked up with GetMethods. If one is found, the
            // node is replaced by a static call to it and no folding or widening is done.
            if (node.Left.Descriptor.IsSystem)
            {
                string clrName;

                if (unaryOperatorMap.TryGetValue(node.OP, out clrName))
                {
                    MethodInfo overloaded = null;
                    var methods = node.Left.Descriptor.ClrType.GetMethods();
                    foreach (var m in methods)
                    {
                        if (m.Name == clrName)
                        {
                            var pms = m.GetParameters();
                            if (pms.Length == 1 && pms[0].ParameterType == node.Left.Descriptor.ClrType)
                            {
                                overloaded = m;
                                break;
                            }
                        }
                    }

                    if (overloaded != null)
                    {
                        node.Descriptor = node.Left.Descriptor;

                        LastResolvedExpr =
                            new StaticCallExpr(new TypeAccessExpr(TypeDescriptorManager.DecimalType),
                                new MethodDescriptor(overloaded, TypeDescriptorManager.DecimalType),
                                new ExprCommaList(new Expr[] { node.Left }))
                            {Location =  node.Location};

                        return;
                    }
                }
            }


            // Negate and Plus need a numeric operand.
            if (node.OP != Expr.UnaryOP.Not && !node.Left.Descriptor.IsNumericType)
                throw new ErrorMessageException("unaryOperationNotLegal", node.Location, currentExprStmt, new string[] { Expr.UnaryOperName(node.OP), node.Left.Descriptor.ToString() });

            // Folds when in Constant mode or when the operand already carries a constant. For
            // example, Negate applied to a constant 5 is replaced by whatever
            // ConstantUtil.DoUnaryOp returns; a null result becomes an error.
            if (mode == ExprResolveMode.Constant || node.Left.ConstantValue != null)
            {
                LastResolvedExpr = ConstantUtil.DoUnaryOp(node.OP, node.Left.ConstantValue);

                if (LastResolvedExpr == null)
                    throw new ErrorMessageException("ErrorInConstant", node.Location, node);

                LastResolvedExpr.Location = node.Location;

            }
            else if (node.OP == Expr.UnaryOP.Negate)
            {
                // Non-float operands widen to int, and uint to long so that negation keeps the
                // full range, e.g. -4000000000 fits in long; long and float types keep their own
                // type.
                if (!node.Left.Descriptor.IsFloatType)
                    if (node.Left.Descriptor == TypeDescriptorManager.GetTypeDescriptor(TypeManager.UintType))
                    {
                        node.Descriptor = TypeDescriptorManager.GetTypeDescriptor(TypeManager.LongType);
                        // The operand is cast to long before negation, so the negation itself
                        // works on the widened value.
                        node.Left = CastUtil.TryGetCast(node.Descriptor, true, node.Left);
                    }
                    else if (node.Left.Descriptor.IsClrType(TypeManager.LongType))
                        node.Descriptor = node.Left.Descriptor;
                    else
                        node.Descriptor = TypeDescriptorManager.IntType;
                else
                    node.Descriptor = node.Left.Descriptor;
            }
            else
            {
                // Plus and Not keep the operand's type.
                node.Descriptor = node.Left.Descriptor;
            }

        }
        

        /// <summary>
        /// Returns the map from binary operators to CLR operator method names. As a side effect it
        /// also creates a new unaryOperatorMap on each call, replacing any earlier one.
        /// </summary>
        private static Dictionary<Expr.BinaryOper, string> initOperatorMap()
        {
            var map = new Dictionary<Expr.BinaryOper, string>();
            map[Expr.BinaryOper.Mul] = "op_Multiply";
            map[Expr.BinaryOper.Div] = "op_Division";
            map[Expr.BinaryOper.Plus] = "op_Addition";
            map[Expr.BinaryOper.Minus] = "op_Subtraction";
            map[Expr.BinaryOper.LT] = "op_LessThan";
            map[Expr.BinaryOper.GT] = "op_GreaterThan";
            map[Expr.BinaryOper.Lte] = "op_LessThanOrEqual";
            map[Expr.BinaryOper.Gte] = "op_GreaterThanOrEqual";
            map[Expr.BinaryOper.Equ] = "op_Equality";
            map[Expr.BinaryOper.Neq] = "op_Inequality";

            unaryOperatorMap = new Dictionary<Expr.UnaryOP, string>();
            unaryOperatorMap[Expr.UnaryOP.Negate] = "op_UnaryNegation";
            unaryOperatorMap[Expr.UnaryOP.Not] = "op_LogicalNot";
            unaryOperatorMap[Expr.UnaryOP.Plus] = "op_UnaryPlus";

            return map;
        }

        #endregion

        /// <summary>
        /// True only for a call whose resolved method returns void; such a call cannot be used as a
        /// value.
        /// </summary>
        private static bool IsSubCall(Expr node)
        {
            CallExpr ce = node as CallExpr;
            return ce != null && ce.Method.ReturnType().IsClrType(typeof(void));
        }
    }
}
