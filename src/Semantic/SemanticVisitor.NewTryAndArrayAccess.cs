/*
 * Performs semantic checks and rewriting for `new` expressions, try/except/finally statements and
 * square-bracket access. For `new`, the qualified name is split into a type and a constructor
 * name, and the arguments are resolved and cast to the chosen constructor's parameters. Array
 * initializers are expanded into a multi-dimensional Expr array, and their derived bounds are
 * reconciled with the declared bounds. The try visitors set the shared flags infinally, inloop and
 * inexcept, and swap methodSymbolTable while nested statements are resolved. Bracket access
 * resolves its indexes before its target, then treats the target as an indexed property, a
 * default-member property or an array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.CodeGen;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Semantic
{
    public partial class SemanticVisitor : AbstractAstVisitor, IContextCloning
    {
        /// <summary>
        /// Resolves the created type and the constructor name, rewrites delegate creation, resolves
        /// the arguments and picks a constructor. It then fills or checks any array initializer. A
        /// missing constructor or abstract type is added as an error; most other problems are
        /// thrown as ErrorMessageException.
        /// </summary>
        public override void Visit(NewExpr node)
        {
            // Errors thrown below are reported against this expression.
            currentExprStmt = node;
            CheckCantBeLeft(node);
            bool isCreateAccessor = false;

            // These are captured before the name list may be trimmed below. For A.B.C,
            // constructorName1 is "C" and constructorName2 is "B"; a one-part name leaves both
            // empty.
            bool hasUnderNamespace = false;
            string constructorName1 = "";
            string constructorName2 = "";
            if (node.ObjectType.Name.Names.Count > 1)
            {
                hasUnderNamespace = true;
                constructorName1 = node.ObjectType.Name.Names[node.ObjectType.Name.Names.Count - 1];
                constructorName2 = node.ObjectType.Name.Names[node.ObjectType.Name.Names.Count - 2];
            }
            
            string constructorName;
            // When the whole name resolves as a type, its last part is the type's own name and is
            // used as the constructor name.
            if(compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, node.ObjectType, false, currentNamespace.Name))
            {
                // For an array type, the element type must resolve too; otherwise TypeNotFound
                // names the element type.
                if (node.ObjectType.IsArray() && node.ObjectType.ArrayType!=null
                    && !compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, node.ObjectType.ArrayType, false, currentNamespace.Name))
                {
                    throw new ErrorMessageException("TypeNotFound", node.ObjectType.ArrayType.Name.Location, currentExprStmt, node.ObjectType.ArrayType.Name.OriginalValue);
                }
                constructorName = node.ObjectType.Name.Names[node.ObjectType.Name.Names.Count - 1];
            }
            else
            {
                // The last part is taken as the constructor name and removed, so the rest is
                // resolved as the type. For example, Point.Make gives type Point and constructor
                // Make. A one-part name is left untouched.
                constructorName = node.ObjectType.Name.Names[node.ObjectType.Name.Names.Count - 1];
                if (node.ObjectType.Name.Names.Count > 1)
                {
                    node.ObjectType.Name.Names.RemoveAt(node.ObjectType.Name.Names.Count - 1);
                }

                // The CREATE form falls back to the type's own last name. For example,
                // Point.Create gives type Point and constructor Point, and isCreateAccessor is
                // set.
                if (constructorName.Equals("CREATE", StringComparison.InvariantCultureIgnoreCase))
                {
                    //если создаем объект с конструктором CREATE
                    isCreateAccessor = true;
                    constructorName = node.ObjectType.Name.Names[node.ObjectType.Name.Names.Count - 1];
                }
                // If the trimmed name still fails, the error is TypeNotFound when the name is a
                // namespace, and UnexistentMember otherwise.
                if (!compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, node.ObjectType, false, currentNamespace.Name))
                {
                    if (compilationInfo.Resolver.ResolveAsNamespace(currentNamespace.ImportNames, new Identifier(node.ObjectType.Name.ToString(), node.Location), currentNamespace.Name))
                    {
                        throw new ErrorMessageException("TypeNotFound", node.ObjectType.Location, currentExprStmt, constructorName);
                    }
                    else throw new ErrorMessageException("UnexistentMember", node.Location, currentExprStmt, node.ObjectType.Name.ToString());
                }
                Identifier id = new Identifier(constructorName, node.Location);
            }
            node.Descriptor = node.ObjectType;
            
            // A delegate type with one argument has that argument converted to address-of form
            // unless it is already a call, static call or method group. ConvertToDelegateCreate
            // turns it into two expressions that replace the argument list, and the first is typed
            // as Object.
            if (node.ObjectType.IsDerivedFrom(TypeDescriptorManager.DelegateType, true) &&
                node.Parameters.EList.Count == 1)
            {
                FileRange fr = node.Parameters.EList[0].Location;
                if(!(node.Parameters.EList[0] is CallExpr || node.Parameters.EList[0] is StaticCallExpr || node.Parameters.EList[0] is MethodGroup))
                {
                    node.Parameters.EList[0] = ResolveExprAsAddrOf(node.Parameters.EList[0]);
                }
                // Keeps the argument's original source range after the rewrite.
                node.Parameters.EList[0].Location = fr;
                Expr t, r;
                ConvertToDelegateCreate(node.Descriptor, node.Parameters.EList[0], out t, out r);
                t.Descriptor = TypeDescriptorManager.ObjectType;
                node.Parameters = new ExprCommaList(new Expr[]{t, r});
            }
            // Arguments must be resolved before their descriptors are read for the overload lookup
            // below.
            for (int i = 0; i < node.Parameters.EList.Count; ++i)
            {
                node.Parameters.EList[i] = ResolveExprAsRight(node.Parameters.EList[i]);
            }

            // Explicit bounds are resolved here only without an initializer; with an initializer
            // they are resolved after reconciliation.
            if (node.ObjectType.IsArray() && node.ObjectType.ArrayRank!=null && node.ArrayInit == null)
                ResolveArrayRank(node.ObjectType.ArrayRank);

            // A literal null contributes a null entry instead of its own descriptor.
            TypeDescriptor[] types = new TypeDescriptor[node.Parameters.EList.Count];
            for (int i = 0; i < node.Parameters.EList.Count; ++i)
            {
                types[i] = node.Parameters.EList[i].Descriptor;
                if (node.Parameters.EList[i] is NullExpr) types[i] = null;
            }

            // Looks the constructor up by the name chosen above and the argument types.
            node.Constructor = node.ObjectType.GetConstructor(constructorName, types, false, Modifers.None, false);

            if (node.Constructor != null)
            {
                // With the CREATE form, a constructor that has a custom name is rejected.
                if (isCreateAccessor && node.Constructor.HasCustomName)
                {
                    node.Constructor = null;
                }
                else
                {
                    //если new с обращением по умолчанию (без имени)
                    if (node.Constructor.IsInternal)
                    {
                        //при вхождении имени конструктора в имя типа
                        //обрезать имя конструктора, т.е. обращаться к конструктору по умолчанию
                        if (node.Constructor.ForeConstructor.IsAutoGenered ||
                            node.Constructor.HasCustomName)
                            if (!isCreateAccessor)
                                if (hasUnderNamespace)
                                    if (string.Compare(constructorName1, constructorName2, true, CultureInfo.InvariantCulture) == 0)
                                    {
                                        node.Constructor = null;
                                    }

                    }
                    //если нужно обращаться к конструктору с именем Create, но обращение в коде не по имени
                    if (node.Constructor != null && node.Constructor.IsInternal)
                        if (node.Constructor.ForeConstructor.IsCreteNamed)
                            if (hasUnderNamespace)
                                if (constructorName1.ToUpper(CultureInfo.InvariantCulture) != "CREATE")
                                    node.Constructor = null;
                }
            }
            // A missing constructor is an error except for arrays and for value types created with
            // no arguments. The error is recorded rather than thrown, and the rest of the checks
            // are skipped.
            if (node.Constructor == null && !node.ObjectType.IsArray())
                if (!node.ObjectType.IsValueType() || (node.ObjectType.IsValueType() && node.Parameters.EList.Count > 0))
                {
                    compilationInfo.AddErrorMessage("ConstructorNotFound", null, node.Location, node);
                    return;
                }

            // Each argument gets a cast to its parameter type, then its modifier is checked
            // against the parameter's.
            for (int i = 0; i < node.Parameters.EList.Count; ++i)
            {
                node.Parameters.EList[i] = CastUtil.TryGetCast(node.Constructor.ParamType(i), true, node.Parameters.EList[i]);
                Expr expr = node.Parameters.EList[i];
                ParamModifier modifer = node.Constructor.ParamModifer(i);

                // A var or out argument cannot be a read-only field, a local marked as used in a
                // for loop, or a call expression. Each case has its own error.
                if (modifer == ParamModifier.Var ||
                    modifer == ParamModifier.Out)
                {
                    FieldAccessExpr fExpr = expr as FieldAccessExpr;
                    if (fExpr != null &&
                        fExpr.FieldDescriptor.IsReadOnly())
                        throw new ErrorMessageException("VarReadOnly", fExpr.Location, currentExprStmt);
                    LocalAccessExpr lExpr = expr as LocalAccessExpr;
                    if (lExpr != null)
                        if (lExpr.LocalDescriptor.ForeLocal != null)
                            if (lExpr.LocalDescriptor.ForeLocal.UsingInFor)
                                throw new ErrorMessageException("ForAssignVar", lExpr.Location, currentExprStmt, new String[] { lExpr.LocalDescriptor.ForeLocal.OriginalValue });
                    CallExpr callExpr = expr as CallExpr;
                    if (callExpr != null)
                        throw new ErrorMessageException("VarCallProperty", callExpr.Location, currentExprStmt, new string[] { node.Constructor.ParamTypes[i].Name.OriginalValue });
                }
                CompareParamArgModifiers(modifer, node.Parameters.ArgumentModifiers[i],
                    expr.Location, node.Constructor.ParamType(i), expr.Descriptor);
            }

            // A string array with constant bounds and no initializer gets a synthesized
            // initializer of empty string literals.
            if (node.ObjectType.IsArray() && node.ArrayInit == null && node.ObjectType.ArrayType != null && node.ObjectType.ArrayType.ClrType != null && node.ObjectType.ArrayType.ClrType == TypeManager.StringType)
            {
                IList<ArrayInitializerExpr> internalResult = new List<ArrayInitializerExpr>();
                IList<Expr> externalResult = new List<Expr>();
                // This is the size of the last dimension: upper minus lower, plus one unless the
                // dimension is simple. For example, a simple [3] with bounds 0 and 3 gives 3, and
                // a range 1..3 gives 3 - 1 + 1 = 3.
                int count = (int)node.ObjectType.ArrayRank.UpperBounds[node.ObjectType.ArrayRank.Rank - 1].ConstantValue - (int)node.ObjectType.ArrayRank.LowerBounds[node.ObjectType.ArrayRank.Rank - 1].ConstantValue + (node.ObjectType.ArrayRank.IsSimple[node.ObjectType.ArrayRank.Rank - 1] ? 0 : 1);
                for (int i = 0; i < count; i++)
                {
                    externalResult.Add(new StringLiter("")); 
                }
                // For more dimensions, the same list of empty literals is passed to every row, and
                // each outer level wraps entries of the level below. For example, simple [2][3][4]
                // gives 4 literals, then 3 rows, then 2 outer entries from the loop at i = 0.
                if (node.ObjectType.ArrayRank.Rank > 1)
                {
                    
                    
                    count = (int)node.ObjectType.ArrayRank.UpperBounds[node.ObjectType.ArrayRank.Rank - 2].ConstantValue - (int)node.ObjectType.ArrayRank.LowerBounds[node.ObjectType.ArrayRank.Rank - 2].ConstantValue + (node.ObjectType.ArrayRank.IsSimple[node.ObjectType.ArrayRank.Rank - 2] ? 0 : 1);
                    for (int i = 0; i < count; i++)
                    {
                        internalResult.Add(new ArrayInitializerExpr(externalResult, node.Location)); 
                    }
                    if (node.ObjectType.ArrayRank.Rank > 2)
                    {
                        for (int i = node.ObjectType.ArrayRank.Rank - 3; i >= 0; i--)
                        {
                            IList<ArrayInitializerExpr> temp = new List<ArrayInitializerExpr>();
                            count = (int)node.ObjectType.ArrayRank.UpperBounds[i].ConstantValue - (int)node.ObjectType.ArrayRank.LowerBounds[i].ConstantValue + (node.ObjectType.ArrayRank.IsSimple[i] ? 0 : 1);
                            for (int j = 0; j < count; j++)
                            {
                                temp.Add(new ArrayInitializerExpr(internalResult, node.Location));
                            }
                            internalResult = temp;
                        }
                    }
                    node.ArrayInit = new ArrayInitializerExpr(internalResult, node.Location);
                }
                else
                {
                    node.ArrayInit = new ArrayInitializerExpr(externalResult, node.Location);
                }
            }

            // FullSize gives the length of each dimension of the initializer, and FillArray stores
            // one resolved element per slot of a .NET Array of Expr.
            if (node.ArrayInit != null && node.ObjectType.ArrayType != null)
            {
                int[] ranks = node.ArrayInit.FullSize;
                Array array = Array.CreateInstance(typeof(Expr), ranks);

                FillArray(node.ObjectType.ArrayType, array, ranks, node.ArrayInit, new int[0]);
                
                node.ArrayInit.Expressions = array;

                //инициализация массива - определение размерности
                RankSpecifier rank = node.ArrayInit.GenerateArrayRank();
                if (node.ObjectType.ArrayRank == null)
                {
                    node.ObjectType.ArrayRank = rank;
                }
                else
                {
                    // Open dimensions take their sizes from the initializer before the bounds are
                    // checked.
                    SetOpenRanks(node.ObjectType.ArrayRank, rank);
                    CheckArrayRanks(node.ObjectType.ArrayRank, rank, ResolveExprAsRight, node, "WrongRankArrayInitialization");
                    ResolveArrayRank(node.ObjectType.ArrayRank);
                }
            }

            if (node.ObjectType.IsAbstract() && !node.ObjectType.IsArrayDefined() && !node.ObjectType.HasCoClass)
            {
                compilationInfo.AddErrorMessage("ErrorNewAbstractClass", null, node.Location, node);
            }
        }

        /// <summary>
        /// Copies the bounds of each dimension marked open from the initializer's rank. If the
        /// dimension counts differ, nothing changes and CheckArrayRanks reports the mismatch.
        /// </summary>
        private void SetOpenRanks(RankSpecifier LRank, RankSpecifier RRank)
        {
            if (LRank.LowerBounds.Count != RRank.LowerBounds.Count)
                return;
            for (int i = 0; i < LRank.LowerBounds.Count; ++i)
            {
                if (LRank.IsOpen[i])
                {
                    LRank.LowerBounds[i] = RRank.LowerBounds[i];
                    LRank.UpperBounds[i] = RRank.UpperBounds[i];
                    LRank.IsSimple[i] = RRank.IsSimple[i];
                    LRank.IsOpen[i] = RRank.IsOpen[i];
                }
            }
        }

        /// <summary>
        /// Rebuilds the initializer's rank in the declared form and compares the two ranks. Each
        /// dimension becomes a non-simple range shifted by the declared lower bound, and simple
        /// upper bounds are first reduced by one. For example, simple 0..3 with declared lower 1
        /// becomes 1..(3 - 1 + 1) = 1..3. Mismatches are recorded as ErrorMsg, not thrown.
        /// </summary>
        private void CheckArrayRanks(RankSpecifier LRank, RankSpecifier RRank, Func<Expr, Expr> ResolveDelegate, Node node, string ErrorMsg)
        {
            if (LRank.LowerBounds.Count != RRank.LowerBounds.Count)
            {
                compilationInfo.AddErrorMessage(ErrorMsg, null, node.Location, node);
                return;
            }
            List<Expr> Lower = new List<Expr>(RRank.LowerBounds.Count);
            List<Expr> Upper = new List<Expr>(RRank.UpperBounds.Count);
            List<bool> Simple = new List<bool>(RRank.IsSimple.Count);
            for (int i = 0; i < RRank.LowerBounds.Count; ++i)
            {
                Expr lower = RRank.LowerBounds[i];
                Expr upper = RRank.UpperBounds[i];
                if (RRank.IsSimple[i])
                    upper = new BinarExpr(upper, new IntLiter(1), Expr.BinaryOper.Minus, node.Location);
                Simple.Add(false);
                // The bound expressions are built as sums and passed through ResolveDelegate,
                // which resolves them as right-hand values at the call above.
                Lower.Add(ResolveDelegate(new BinarExpr(lower, LRank.LowerBounds[i], Expr.BinaryOper.Plus, node.Location)));
                Upper.Add(ResolveDelegate(new BinarExpr(upper, LRank.LowerBounds[i], Expr.BinaryOper.Plus, node.Location)));
            }
            RRank = new  RankSpecifier(Lower, Upper, Simple, RRank.IsOpen);
            if (!LRank.Equals(RRank))
            {
                compilationInfo.AddErrorMessage(ErrorMsg, null, node.Location, node);
            }
        }
        /// <summary>
        /// Recursively walks the initializer. index holds the position in the outer dimensions
        /// already visited, and Ranks holds the required length of each dimension. A row whose size
        /// differs from Ranks throws. For example, with Ranks [2,2] the row {3} fails.
        /// </summary>
        private void FillArray(TypeDescriptor ArrayType, Array exprs, int[] Ranks, ArrayInitializerExpr node, int[] index)
        {
            int Rank = Ranks.Length;
            // A fresh array per level leaves the caller's index unchanged; the extra slot holds
            // this dimension's position.
            int[] newIndex = new int[index.Length + 1];
            for (int i = 0; i < index.Length; ++i)
                newIndex[i] = index[i];
            if (Ranks[index.Length] != node.Size)
                throw new ErrorMessageException("ArrayInitializerShouldbeRectangle", node.Location, node);

            //определение размерности массива(матрицы)
            //должно выполняться при определении массива(DescriptorCreator)
            //или при создании массива(new)

            if (index.Length + 1 == Rank)
            {
                // At the last dimension, each element is resolved, cast to the element type when a
                // cast is available, and stored at its full index.
                for (int i = 0; i < node.Size; ++i)
                {
                    newIndex[index.Length] = i;
                    Expr expr = ResolveExprAsRight(node.InnerExpressions[i]);
                    if (CheckCastAvailable(expr, ArrayType, true, expr.Location, true))
                    {
                        expr = CastUtil.TryGetCast(ArrayType, true, expr);
                    }
                    exprs.SetValue(expr, newIndex);
                }
            }
            else
            {
                for (int i = 0; i < node.Size; ++i)
                {
                    newIndex[index.Length] = i;
                    this.FillArray(ArrayType, exprs, Ranks, node.InnerArrays[i], newIndex);
                }
            }
        }

        /// <summary>
        /// The try and except blocks are visited with the current flags. The finally block is
        /// visited with inloop cleared and infinally set, and both are restored even when visiting
        /// throws.
        /// </summary>
        public override void Visit(TryStmt node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            node.TryBlock.Accept(this);
            if(node.ExceptBlock != null)
            {
                node.ExceptBlock.Accept(this);
            }

            if(node.FinallyBlock != null)
            {
                bool saveInFinally = infinally;
                bool saveInloop = inloop;
                try
                {
                    inloop = false;
                    infinally = true;
                    node.FinallyBlock.Accept(this);
                }
                finally
                {
                    infinally = saveInFinally;
                    inloop = saveInloop;
                }
            }

        }

        /// <summary>
        /// inexcept is true while the handler body is visited; afterwards it is false whatever it
        /// was before.
        /// </summary>
        public override void Visit(ExceptSimple node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            try
            {
                inexcept = true;

                node.Body.Accept(this);
            }
            finally
            {
                inexcept = false;
            }
        }

        /// <summary>
        /// Each on clause is visited, then the else statement is resolved and replaced, all with
        /// inexcept set.
        /// </summary>
        public override void Visit(ExceptSpecific node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            try
            {
                inexcept = true;
                foreach (ExceptOnClause argExceptOnClause in node.ExceptOnList)
                {
                    argExceptOnClause.Accept(this);
               }
                if (node.ElseStmt != null)
                    node.ElseStmt = ResolveSatement(node.ElseStmt);
            }
            finally
            {
                inexcept = false;
            }
        }

        /// <summary>
        /// The clause's own symbol table is linked under the method's table and made current while
        /// its statement is resolved. The method's table is restored afterwards.
        /// </summary>
        public override void Visit(ExceptOnClause node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            SymbolTable s = methodSymbolTable;
            try
            {
                if (node.SymbolTable.Parent != s)
                {
                    node.SymbolTable.Parent = s;
                }
                methodSymbolTable = node.SymbolTable;
                // An unresolved type ends the clause quietly. The enclosing statement is marked as
                // an error only when the type node itself is one.
                if (!compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, node.Type, currentNamespace.Name))
                {
                    if (node.Type.IsErrorNode)
                        currentExprStmt.IsErrorNode = true;
                    return;
                }
                // The caught type must be the exception type or derive from it.
                if (!node.Type.IsDerivedFrom(TypeDescriptorManager.ExceptionType, true))
                {
                    throw new ErrorMessageException("WrongRaiseExpression", node.Type.Name.Location, node,  node.Type.Name.ToString());
                }
                node.Stmt = ResolveSatement(node.Stmt);
            }
            finally
            {
                methodSymbolTable = s;
            }
        }

        #region Helper Methods
        //Ищет индексатор по умолчанию для типа
        private static string GetDefaultIndexer(TypeDescriptor type)
        {
            // Only system types are checked. The member name comes from a single
            // DefaultMemberAttribute, found including inherited ones, as "Item" is for a .NET
            // List; anything else yields null.
            if (!type.IsSystem)
                return null;
            System.Type clrType = type.ClrType;
            object[] attributes = clrType.GetCustomAttributes(typeof(DefaultMemberAttribute), true);
            if (attributes != null && attributes.Length == 1)
            {
                DefaultMemberAttribute attr = attributes[0] as DefaultMemberAttribute;
                return attr.MemberName;
            }

            return null;
        }

        /// <summary>
        /// Checks and binds a property used with or without brackets. A null node means no
        /// brackets, so zero indexes are expected. currentMode is the caller's mode from before the
        /// bracket access began.
        /// </summary>
        private void ResolvePropertyAccessExpr(PropertyAccessExpr property, ArrayAccessExpr node, ExprResolveMode currentMode)
        {

            property.isResolved = false;

            FileRange loc;
            int count;
            if (node == null)
            {
                count = 0;
                loc = property.Location;
            }
            else
            {
                count = node.Index.EList.Count;
                loc = node.Location;
            }
            // On an index count mismatch, other properties with the same name are looked up on the
            // left expression's type or in the symbol table. When there are several, the first
            // with the right count and castable indexes replaces the property. With one or none,
            // the count check below throws.
            if (property.PropDesc.IndexersTypes.Count != count)
            {
                //попробуем ещё раз разрешить свойство
                IList<PropertyDescriptor> props = null;
                if (property.Left != null)
                    props = property.Left.Descriptor.GetPropertys(property.PropDesc.Name.ToString(), System.Reflection.BindingFlags.Default);
                else
                {
                    props = new List<PropertyDescriptor>();
                    var lst = symbolTable.LookUp(property.PropDesc.Name.ToString());
                    if (lst != null && lst.Count > 0)
                        foreach (var item in lst)
                        {
                            PropertyDescriptor p = item.Type as PropertyDescriptor;
                            if (p != null)
                                props.Add(p);
                        }
                }
                if (props.Count > 1)
                {
                    var left = property.Left;
                    property = null;
                    bool found;
                    foreach (PropertyDescriptor item in props)
                    {
                        found = true;
                        if (item.IndexersCount != count)
                            found = false;
                        else
                            for (int i = 0, len = count; i < len; i++)
                            {
                                if (!CheckCastAvailable(node.Index.EList[i], item.IndexersTypes[i], true, node.Index.EList[i].Location, true))
                                {
                                    found = false;
                                    break;
                                }
                            }
                        if (found)
                        {
                            property = new PropertyAccessExpr(left, item);
                            break;
                        }
                    }
                }
                if (property == null || property.PropDesc == null)
                    throw new ErrorMessageException("WrongPropertyIndexCount", loc, currentExprStmt);
            }
            if (property.PropDesc.IndexersTypes.Count != count)
            throw new ErrorMessageException("WrongPropertyIndexCount", loc, currentExprStmt);

            // Index expressions are cast to the indexer types where a cast is available. With no
            // brackets the count is zero, so node is not read.
            for (int i = 0; i < property.PropDesc.IndexersTypes.Count; ++i)
                if (CheckCastAvailable(node.Index.EList[i], property.PropDesc.IndexersTypes[i], true, node.Index.EList[i].Location, true))
                    node.Index.EList[i] = CastUtil.TryGetCast(property.PropDesc.IndexersTypes[i], false, node.Index.EList[i]);

            // A read-only property cannot be assigned, and a write-only property cannot be read
            // outside a bracket access. Both checks are skipped during a util call.
            if (this.resolveExprMode == ExprResolveMode.Left && property.PropDesc.IsReadOnly()
                && !CompilationInfo.isUtilCall)
                throw new ErrorMessageException("ReadOnlyProperty", this.currentLocation, node);
            if (this.resolveExprMode == ExprResolveMode.Right && property.PropDesc.IsWriteOnly()
                && !CompilationInfo.isUtilCall)
                if (!isArrayAccess)
                    throw new ErrorMessageException("WriteOnlyProperty", this.currentLocation, node);

            if (node != null)
                property.Index = node.Index;
            else
                property.Index = null;

            // Array-typed properties and right or address modes resolve as values; otherwise the
            // property is resolved as an assignment target. The result is left in
            // LastResolvedExpr.
            if (property.Descriptor.IsArray() || currentMode == ExprResolveMode.Right
                || currentMode == ExprResolveMode.Addr)
                LastResolvedExpr = ResolveExprAsRight(property);
            else
                LastResolvedExpr = ResolveExprAsLeft(property);

            //Если произошло сворачивание свойства по умолчанию, устанавливаем диапазон так, чтобы он
            //захватывал и выражения после точки
            if (LastResolvedExpr != null && node != null)
            {
                FileLocation begin = new FileLocation
                {
                    Line = LastResolvedExpr.Location.Begin.Line,
                    Col = LastResolvedExpr.Location.Begin.Col
                };
                FileRange range = new FileRange(LastResolvedExpr.Location.FileName, begin, node.Location.End);
                LastResolvedExpr.Location = range;
            }
        }
        #endregion

        /// <summary>
        /// Resolves the indexes first, as right-hand values, and keeps their types. It then
        /// resolves the target and decides whether the brackets mean a property index or an array
        /// element.
        /// </summary>
        public override void Visit(ArrayAccessExpr node)
        {
            #region checkErrors
            if (node.ArrExpr == null)
            {
                throw new ErrorMessageException("WrongArrayExpr", node.Location, currentExprStmt);
            }
            #endregion
            ArrayAccessExpr arrayAccess = null;
            // The mode from entry is kept for ResolvePropertyAccessExpr.
            ExprResolveMode save = resolveExprMode;
            bool saveIsArrayAccess = isArrayAccess;
            // isArrayAccess stays set while the indexes and target resolve, so a write-only
            // property met there is not reported.
            isArrayAccess = true;
            arrayAccess = node.ArrExpr as ArrayAccessExpr;
            // In nested access such as a[1][2], the inner access records this outer access as its
            // Right.
            if (arrayAccess != null)
            {
                arrayAccess.Right = node;
            }

            List<TypeDescriptor> indTypes = new List<TypeDescriptor>();
            for (int i = 0; i < node.Index.EList.Count; ++i)
            {
                node.Index.EList[i] = ResolveExprAsRight(node.Index.EList[i]);
                indTypes.Add(node.Index.EList[i].Descriptor);
            }
            
            // A nested bracket access is always resolved as a value; otherwise the target follows
            // the current mode.
            if (resolveExprMode == ExprResolveMode.Right || node.ArrExpr is ArrayAccessExpr)
            {
                node.ArrExpr = ResolveExprAsRight(node.ArrExpr);
            }
            else
            {
                node.ArrExpr = ResolveExprAsLeft(node.ArrExpr);
            }
            isArrayAccess = saveIsArrayAccess;
            // A namespace or an untyped target cannot be indexed.
            if (node.ArrExpr is NamespacesExpr || node.ArrExpr.Descriptor == null)
            {
                NamespacesExpr nsExpr = node.ArrExpr as NamespacesExpr;
                throw new ErrorMessageException("UnexistentMember",
                    nsExpr != null ? nsExpr.Location : node.ArrExpr.Location, currentExprStmt,
                    nsExpr != null ? nsExpr.OriginalValue : node.ArrExpr.ToString());
            }

            // Array indexes must be of a numeric type that is not a floating-point type.
            for (int i = 0; i < indTypes.Count; ++i)
            {
                if (node.ArrExpr.Descriptor.IsArray())
                {
                    if (!indTypes[i].IsNumericType || indTypes[i].IsFloatType)
                    {
                        throw new ErrorMessageException("IndexerNotInt", node.Index.EList[i].Location, node);
                    }
                }
            }

            string indexer = null;
            PropertyDescriptor pd = null;
            // A target other than string and not already an indexed property is mapped to its
            // type's default member, chosen by the index types. For example, a .NET list with [0]
            // becomes access to its Item property.
            if (node.ArrExpr.Descriptor != TypeDescriptorManager.GetTypeDescriptor(TypeManager.StringType))
            {
                if (!(node.ArrExpr is PropertyAccessExpr && (node.ArrExpr as PropertyAccessExpr).IsIndexed))
                {
                    if ((indexer = GetDefaultIndexer(node.ArrExpr.Descriptor)) != null)
                    {
                        pd = node.ArrExpr.Descriptor.GetProperty(indexer,
                            Modifers.Public | Modifers.Shared, indTypes.ToArray());
                        node.ArrExpr = new PropertyAccessExpr(node.ArrExpr, pd);
                    }
                }
            }
            // Anything other than a property, a property accessor call or an array cannot take
            // brackets.
            if (!(node.ArrExpr is PropertyAccessExpr) &&
                !(node.ArrExpr is CallExpr && ((CallExpr)node.ArrExpr).IsPropertyAccessor) &&
                !node.ArrExpr.Descriptor.IsArray())
                throw new ErrorMessageException("WrongUsingSquare", node.Location, currentExprStmt);

            PropertyAccessExpr property = node.ArrExpr as PropertyAccessExpr;
            if (property != null)
            {//если слева свойство
                ResolvePropertyAccessExpr(property, node, save);
            }
            else
            {//если слева массив
                // For an array, indexes are cast to int where allowed. When the rank is known, the
                // index count must match it. The element type becomes the result type, or Object
                // when it is unknown.
                for (int i = 0; i < node.Index.EList.Count; ++i)
                {
                    if (CheckCastAvailable(node.Index.EList[i], TypeDescriptorManager.IntType, false, node.Index.EList[i].Location, true))
                        node.Index.EList[i] = CastUtil.TryGetCast(TypeDescriptorManager.IntType, false, node.Index.EList[i]);
                }
                if (node.ArrExpr.Descriptor.ArrayRank != null)
                    if (node.ArrExpr.Descriptor.ArrayRank.Rank != node.Index.EList.Count)
                {
                    throw new ErrorMessageException("WrongArrayIndexSize", node.Location, currentExprStmt);
                }

                node.Descriptor = node.ArrExpr.Descriptor.ArrayType ?? TypeDescriptorManager.ObjectType;
            }
        }
    }
}
