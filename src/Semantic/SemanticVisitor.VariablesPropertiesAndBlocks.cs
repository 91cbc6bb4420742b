using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.CodeGen;

namespace Dorlalix.Fore.Semantic
{
    public partial class SemanticVisitor : AbstractAstVisitor, IContextCloning
    {
        #region context sensitive states

        #region variable declarations

        /// <summary>
        /// Rank bounds are resolved first, so that the length calculations below can read them as
        /// constant ints. The built-up initializer ends up in node.InitAssgn as an already resolved
        /// assignment statement, while node.Init keeps the raw expression.
        /// </summary>
        public override void Visit(VarDecl node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Visiting the RankSpecifier replaces each bound with its constant-resolved form and
            // rejects non-int or empty dimensions. The ConstantValue reads further down depend on
            // this.
            if (node.VarType.ArrayRank != null)
            {
                node.VarType.ArrayRank.Accept(this);
            }

            // A string array declared with explicit bounds but no initializer gets one made up
            // here, with an empty string literal in every element. Other element types are left
            // without an initializer.
            if (node.VarType.IsArray() && 
                node.VarType.ArrayType != null &&
                node.VarType.ArrayRank != null && 
                node.VarType.ArrayInit == null)
            {
                if (node.VarType.ArrayType.ClrType != null)
                    if (node.VarType.ArrayType.ClrType == TypeManager.StringType)
                    {
                        IList<ArrayInitializerExpr> masSubs = new List<ArrayInitializerExpr>();
                        IList<Expr> masItems = new List<Expr>();
                        // The last dimension's element count is upper minus lower, plus one unless
                        // IsSimple is set for it. For example, bounds 0 and 3 give 4 elements
                        // normally and 3 when IsSimple is set.
                        int length = (int)node.VarType.ArrayRank.UpperBounds[node.VarType.ArrayRank.Rank - 1].ConstantValue
                                   - (int)node.VarType.ArrayRank.LowerBounds[node.VarType.ArrayRank.Rank - 1].ConstantValue
                                   + (node.VarType.ArrayRank.IsSimple[node.VarType.ArrayRank.Rank - 1] ? 0 : 1);
                        for (int i = 0; i < length; i++)
                        {
                            masItems.Add(new StringLiter(""));
                        }
                        // For more than one dimension, the initializer is built from the inside
                        // out. Each row of the second-to-last dimension wraps the same masItems
                        // list of empty strings.
                        if (node.VarType.ArrayRank.Rank > 1)
                        {
                            length = (int)node.VarType.ArrayRank.UpperBounds[node.VarType.ArrayRank.Rank - 2].ConstantValue
                                     - (int)node.VarType.ArrayRank.LowerBounds[node.VarType.ArrayRank.Rank - 2].ConstantValue
                                     + (node.VarType.ArrayRank.IsSimple[node.VarType.ArrayRank.Rank - 2] ? 0 : 1);
                            for (int i = 0; i < length; i++)
                            {
                                masSubs.Add(new ArrayInitializerExpr(masItems, node.Location));
                            }
                            if (node.VarType.ArrayRank.Rank > 2)
                            {
                                // Any dimensions left, from Rank-3 down to 0, each wrap the level
                                // built so far. For sizes 2, 3 and 4, masItems holds 4 strings,
                                // masSubs gets 3 rows, and the i=0 pass makes 2 entries that each
                                // wrap those 3 rows.
                                for (int i = node.VarType.ArrayRank.Rank - 3; i >= 0; i--)
                                {
                                    IList<ArrayInitializerExpr> tmpSubs = new List<ArrayInitializerExpr>();
                                    length = (int)node.VarType.ArrayRank.UpperBounds[i].ConstantValue
                                     - (int)node.VarType.ArrayRank.LowerBounds[i].ConstantValue
                                     + (node.VarType.ArrayRank.IsSimple[i] ? 0 : 1);
                                    for (int j = 0; j < length; j++)
                                    {
                                        tmpSubs.Add(new ArrayInitializerExpr(masSubs, node.Location));
                                    }
                                    masSubs = tmpSubs;
                                }
                            }
                            // The outermost wrapper becomes the declaration's initializer, so the
                            // block below lays it out like one the user wrote.
                            node.VarType.ArrayInit = new ArrayInitializerExpr(masSubs, node.Location);
                        }
                        else
                        {
                            node.VarType.ArrayInit = new ArrayInitializerExpr(masItems, node.Location);
                        }
                    }
            }

            // Any initializer, whether written or made up above, is laid out into an Expr array
            // shaped by its FullSize. FillArray fills the array starting from an empty index path.
            if (node.VarType.ArrayInit != null && 
                node.VarType.ArrayType != null)
            {
                int[] newSizes = node.VarType.ArrayInit.FullSize;
                Array mas = Array.CreateInstance(typeof(Expr), newSizes);
                FillArray(node.VarType.ArrayType, mas, newSizes, node.VarType.ArrayInit, new int[0]);
                node.VarType.ArrayInit.Expressions = mas;
                // The rank implied by the initializer's shape is used directly when the
                // declaration gave no bounds. Otherwise it is checked against the declared bounds.
                RankSpecifier newRanks = node.VarType.ArrayInit.GenerateArrayRank();
                if (node.VarType.ArrayRank == null)
                {
                    node.VarType.ArrayRank = newRanks;
                }
                else
                {
                    // The declared bounds go into a new specifier, so that open dimensions can be
                    // filled from the initializer before the declared and actual ranks are
                    // compared. The declared type stays open; the initializer's own type carries
                    // the filled bounds that the array is created with.
                    RankSpecifier tmpRanks = new RankSpecifier(node.VarType.ArrayRank.LowerBounds, node.VarType.ArrayRank.UpperBounds,
                      node.VarType.ArrayRank.IsSimple, node.VarType.ArrayRank.IsOpen);
                    SetOpenRanks(tmpRanks, newRanks);
                    // Differences between the filled declared bounds and the initializer's shape
                    // are reported as WrongRankArrayInitialization, with bound expressions
                    // resolved as constants.
                    CheckArrayRanks(tmpRanks, newRanks, ResolveAsConstant, node, "WrongRankArrayInitialization");
                    node.VarType.ArrayInit.Descriptor = (TypeDescriptor)node.VarType.ShallowClone();
                    node.VarType.ArrayInit.Descriptor.ArrayRank = tmpRanks;
                }
            }

            // A numeric variable without an initializer gets an int literal 0. It then goes
            // through the same assignment path as an explicit initializer, and the assignment
            // resolution handles any conversion to the variable's type.
            if (node.Init == null && node.VarType.IsNumericType)
            {
                node.Init = new IntLiter(0);
            }

            // The initializer is rewritten as an assignment to the variable itself, so it is
            // type-checked and converted like any assignment statement. Its location runs from the
            // start of the declaration to the end of the initializer expression.
            if (node.Init != null)
            {
                FileRange fileRange = node.Location;
                AssignStmt assign = new AssignStmt(new LocalAccessExpr(
                    new LocalDescriptor(node)), node.Init, Expr.AssignOP.Assign);
                assign.Location = new FileRange(fileRange.FileName, node.Location.Begin, node.Init.Location.End);
                node.InitAssgn = ResolveSatement(assign);
            }
        }

        /// <summary>
        /// Checks rank bounds that must be known at compile time. Each bound is folded to a
        /// constant in place, and it must unbox as an int.
        /// </summary>
        public override void Visit(RankSpecifier node)
        {
            for (int i = 0; i < node.LowerBounds.Count; i++)
            {
                if (node.LowerBounds[i] == null || node.UpperBounds[i] == null)
                {
                    // An empty bound on either side of a dimension is rejected before any
                    // resolution.
                    throw new ErrorMessageException("WrongRank", node.Location, node);
                }

                node.LowerBounds[i] = ResolveAsConstant(node.LowerBounds[i]);
                node.UpperBounds[i] = ResolveAsConstant(node.UpperBounds[i]);
                object lowBound, upBound;
                // Unboxing a constant of any type other than int throws InvalidCastException. That
                // exception is reported as ArrayDimensionShouldBeInt at the upper bound's
                // location.
                try
                {
                    lowBound = (int)node.LowerBounds[i].ConstantValue;
                    upBound = (int)node.UpperBounds[i].ConstantValue;
                }
                catch (InvalidCastException)
                {
                    throw new ErrorMessageException("ArrayDimensionShouldBeInt", node.UpperBounds[i].Location, node);
                }

                // Open dimensions skip the range check. A closed dimension needs lower <= upper -
                // 1 when IsSimple is set, and lower <= upper otherwise. For example, 0 and 0
                // passes as a one-element dimension but fails when IsSimple is set, which matches
                // the element count used in Visit(VarDecl).
                if (!node.IsOpen[i])
                {
                    if ((int)lowBound > ((int)upBound - (node.IsSimple[i] ? 1 : 0)))
                    {
                        throw new ErrorMessageException("ArrayDimensionShouldPositive", node.UpperBounds[i].Location, node);
                    }
                }
            }
        }


        /// <summary>
        /// Resolves rank bounds that may be run-time expressions, unlike Visit(RankSpecifier),
        /// which needs constants. Errors are reported against currentExprStmt, so that field must
        /// point at the enclosing statement.
        /// </summary>
        private void ResolveArrayRank(RankSpecifier node)
        {
            for (int i = 0; i < node.LowerBounds.Count; i++)
            {
                if (node.LowerBounds[i] == null || node.UpperBounds[i] == null)
                {
                    throw new ErrorMessageException("RValueRequired", node.Location, currentExprStmt);
                }


                // Open dimensions are rejected here. They are accepted only by the constant-rank
                // path used in declarations.
                if (node.IsOpen[i])
                {
                    throw new ErrorMessageException("ArrayOpenDimensionIsAllowedOnlyInTypesDeclaration", node.Location, currentExprStmt);
                }

                // Each bound is resolved as an r-value. A conversion to int is inserted whenever
                // CheckCastAvailable allows one.
                node.LowerBounds[i] = ResolveExprAsRight(node.LowerBounds[i]);
                node.UpperBounds[i] = ResolveExprAsRight(node.UpperBounds[i]);
                if (CheckCastAvailable(node.LowerBounds[i], TypeDescriptorManager.IntType, true, node.UpperBounds[i].Location, true))
                {
                    node.LowerBounds[i] = CastUtil.TryGetCast(TypeDescriptorManager.GetTypeDescriptor(typeof(int)), true, node.LowerBounds[i]);
                }
                if (CheckCastAvailable(node.UpperBounds[i], TypeDescriptorManager.IntType, true, node.UpperBounds[i].Location, true))
                {
                    node.UpperBounds[i] = CastUtil.TryGetCast(TypeDescriptorManager.IntType, true, node.UpperBounds[i]);
                }
            }
        }

        /// <summary>
        /// Finds the base accessor that matches one of the property's accessors: the getter when
        /// _get is true, otherwise the setter. For a CLR property, reflection looks it up including
        /// non-public accessors. For a Fore property, the accessor comes from the PropertyDecl. If
        /// the accessor and the base method are both virtual and the accessor carries Override, it
        /// is recorded as an override, and its access modifiers then decide the result. Any other
        /// case records it as hidden and returns true. A null accessor also returns true.
        /// </summary>
        private static bool SetOverloadHiddenMethod(MethodDecl method, PropertyDescriptor pd, bool _get)
        {
            bool res = true;
            if (method != null)
            {
                MethodDescriptor mdDescriptor = null;
                if (pd.IsSystem)
                {
                    PropertyInfo prInfo = pd.ClrProperty;
                    MethodInfo hidden;
                    if (_get)
                        hidden = prInfo.GetGetMethod(true);
                    else hidden = prInfo.GetSetMethod(true);
                    if (hidden != null)
                        mdDescriptor = new MethodDescriptor(hidden, pd.DeclaringType);
                }
                if (pd.IsInternal)
                {
                    PropertyDecl prDecl = pd.ForeProperty;
                    MethodDecl hidden;
                    if (_get)
                        hidden = prDecl.GetMethod;
                    else hidden = prDecl.SetMethod;

                    if (hidden != null)
                        mdDescriptor = new MethodDescriptor(hidden);
                }

                // When neither branch found a base accessor, mdDescriptor stays null and neither
                // OverrideMethod nor HiddenMethod is assigned here.
                if (mdDescriptor != null)
                    if (method.IsVirtual && mdDescriptor.IsVirtual() &&
                        (method.TotalModificators & Modifers.Override) ==
                        Modifers.Override)
                        method.OverrideMethod = mdDescriptor;
                    else method.HiddenMethod = mdDescriptor;

                if (method.OverrideMethod != null)
                    res = CheckOverloadModificators(method, mdDescriptor);
            }
            return res;
        }

        /// <summary>
        /// Both accessors are processed. The setter call comes first in the second expression, so
        /// its override or hidden link is recorded even after the getter check failed.
        /// </summary>
        private static bool CheckOverloadModificators(PropertyDecl node, PropertyDescriptor pd)
        {
            bool res = SetOverloadHiddenMethod(node.GetMethod, pd, true);
            res = SetOverloadHiddenMethod(node.SetMethod, pd, false) && res;
            return res;
        }

        /// <summary>
        /// Decides whether an overriding method's access matches the base method. A null base
        /// passes. A sealed CLR method or a Fore method marked Final never passes. For a CLR base,
        /// the override must carry the modifier that matches the base's access. For a Fore base,
        /// both methods must share one of the access modifier flags, checked from Public down to
        /// Private. Any other combination returns false.
        /// </summary>
        private static bool CheckOverloadModificators(MethodDecl method, MethodDescriptor md)
        {
            if (md == null)
                return true;
            if (md.IsSystem)
            {
                MethodInfo mInfo = md.ClrMethod;
                if (mInfo.IsFinal)
                    return false;
                if (mInfo.IsPublic && ((method.TotalModificators & Modifers.Public) == Modifers.Public))
                    return true;
                if (mInfo.IsFamilyOrAssembly && ((method.TotalModificators & Modifers.ProtectedFrend) == Modifers.ProtectedFrend))
                    return true;
                if (mInfo.IsAssembly && ((method.TotalModificators & Modifers.Friend) == Modifers.Friend))
                    return true;
                if (mInfo.IsFamily && ((method.TotalModificators & Modifers.Protected) == Modifers.Protected))
                    return true;
                if (mInfo.IsPrivate && ((method.TotalModificators & Modifers.Private) == Modifers.Private))
                    return true;
            }

            if (md.IsInternal)
            {
                MethodDecl infMethod = md.ForeMethod;
                if ((infMethod.TotalModificators & Modifers.Final) == Modifers.Final)
                    return false;
                if (((method.TotalModificators & Modifers.Public) == Modifers.Public) && ((infMethod.TotalModificators & Modifers.Public) == Modifers.Public))
                    return true;
                if (((method.TotalModificators & Modifers.ProtectedFrend) == Modifers.ProtectedFrend) && ((infMethod.TotalModificators & Modifers.ProtectedFrend) == Modifers.ProtectedFrend))
                    return true;
                if (((method.TotalModificators & Modifers.Friend) == Modifers.Friend) && ((infMethod.TotalModificators & Modifers.Friend) == Modifers.Friend))
                    return true;
                if (((method.TotalModificators & Modifers.Protected) == Modifers.Protected) && ((infMethod.TotalModificators & Modifers.Protected) == Modifers.Protected))
                    return true;
                if (((method.TotalModificators & Modifers.Private) == Modifers.Private) && ((infMethod.TotalModificators & Modifers.Private) == Modifers.Private))
                    return true;
            }
            return false;
        }


        #endregion

        #region constructors & props

        /// <summary>
        /// Sets methodSymbolTable and currentMethod before anything else, because attributes,
        /// locals, parameters and the body are all resolved against them. Attributes with no
        /// explicit target default to Method.
        /// </summary>
        public override void Visit(ConstructorDecl node)
        {
            methodSymbolTable = node.SymbolTable;
            this.currentMethod = node;
            if (HasNoDuplicates(node.Attributes))
                foreach (AttribDecl att in node.Attributes)
                {
                    if (att.Target == 0)
                    {
                        att.Target = Targets.Method;
                    }
                    att.Accept(this);
                }
            // The inconstructor flag is cleared in the finally block, so an exception thrown from
            // the body cannot leave it set for later members.
            try
            {
                this.inconstructor = true;
                foreach (VarDecl locVar in node.LocalVariables)
                {
                    locVar.Accept(this);
                }

                // ParamInitialized gets one entry per parameter, with out parameters starting as
                // false. A constructor that is not Shared gets one extra leading true entry, so
                // for such constructors an entry's position is one past the parameter's index.
                CurrentContext.ParamInitialized = new List<bool>();
                if ((node.TotalModificators & Modifers.Shared) != Modifers.Shared)
                {
                    CurrentContext.ParamInitialized.Add(true);
                }
                this.currentMethod = node;
                foreach (Param p in node.Parameters)
                {
                    p.Accept(this);
                    CurrentContext.ParamInitialized.Add(p.Modifier != ParamModifier.Out);
                }
                if (node.FullBody.Body != null)
                    node.FullBody.Body.Accept(this);

                // Unless the constructor is marked SpecialName, a class with a base looks up the
                // base's parameterless constructor. An error is added when the base type itself is
                // undefined or unresolved.
                if (this.visitClass.BaseList.Count > 0 &&
                    (node.TotalModificators & Modifers.SpecialName) != Modifers.SpecialName)
                {
                    visitClass.BaseList[0].GetConstructor(new TypeDescriptor[0], (node.TotalModificators & Modifers.Shared) == Modifers.Shared);
                    if (this.visitClass.BaseList[0].DescriptorType == DescriptorType.Undefined || this.visitClass.BaseList[0].DescriptorType == DescriptorType.Unresolved)
                    {
                        compilationInfo.AddErrorMessage("ErrorDefaultConstructor", visitClass.Location);
                    }
                }
            }
            finally
            {
                this.inconstructor = false;
            }
            this.currentMethod = null;
            ConstructorDescriptor cd = null;
            // The parameterless base constructor is looked up only when both the visited and the
            // current class have a defined first base. Otherwise cd stays null.
            if (this.currentClass.BaseList.Count > 0 &&
                this.visitClass.BaseList[0].DescriptorType != DescriptorType.Undefined &&
                this.currentClass.BaseList[0].DescriptorType != DescriptorType.Undefined)
            {
                cd = this.currentClass.BaseList[0].GetConstructor(new TypeDescriptor[0], (node.TotalModificators & Modifers.Shared) == Modifers.Shared);
            }
            // A missing parameterless base constructor is an error when one is needed and no
            // Inherited constructor is called, except when the base is System.MultiCastDelegate,
            // compared without regard to case.
            if (cd == null && node.NeedCtor && !node.HaveInherited && string.Compare(currentClass.BaseList[0].Name.ToString(), "System.MultiCastDelegate", true) != 0)
            {
                compilationInfo.AddErrorMessage("ErrorDefaultConstructor", visitClass.Location);
            }
        }




        /// <summary>
        /// Any ErrorMessageException thrown while checking the property is caught at the end and
        /// added as an error, so checking goes on with the next member. Early returns after an
        /// added error skip the accessor checks.
        /// </summary>
        public override void Visit(PropertyDecl node)
        {
        
            try
            {
                if (!node.RetType.IsErrorNode)
                {
                    if (node.RetType.IsInternal)
                    {
                        if (!MemberResolveVisitor.TestModifiersConstriction(node.TotalModificators, node.RetType.ForeType.TotalModifers, visitClass, visitInterface))
                        {
                            compilationInfo.AddErrorMessage("WrongVisibilityField", node.Location, node.RetType.Name.ToString());
                        }
                    }
                    else
                    {
                        // A CLR return type counts as Public when its type attributes carry the
                        // Public flag, and as Protected otherwise. The property's own modifiers
                        // are then checked against that level.
                        Modifers modif = Modifers.Protected;
                        if ((node.RetType.ClrType.Attributes & TypeAttributes.Public) == TypeAttributes.Public)
                        {
                            modif = Modifers.Public;
                        }
                        if (!MemberResolveVisitor.TestModifiersConstriction(node.TotalModificators, modif, visitClass, visitInterface))
                        {
                            compilationInfo.AddErrorMessage("WrongVisibilityField", node.Location, node.RetType.ClrType.Name.ToString());
                        }
                    }
                }

                // Attributes are visited only when HasNoDuplicates passes. Attributes without an
                // explicit target default to Property.
                if (HasNoDuplicates(node.Attributes))
                    foreach (AttribDecl att in node.Attributes)
                    {
                        if (att.Target == 0)
                        {
                            att.Target = Targets.Property;
                        }
                        att.Accept(this);
                    }

                bool isProperty = false;
                MethodDescriptor getPropDMeth = null;
                MethodDescriptor setPropDMeth = null;
                // For an interface property, the base interfaces are searched in order for a
                // property with the same name, index parameter types and return type, and the
                // first match is used. Hiding a match without New gives a warning, and so does New
                // when nothing is hidden.
                if (node.DeclaringType.IsInterfaceType())
                {
                    PropertyDescriptor propDsc = null;
                    List<TypeDescriptor> args = new List<TypeDescriptor>();
                    foreach (VarDecl par in node.Indexers)
                    {
                        args.Add(par.VarType);
                    }
                    for (int i = 0; i < this.visitInterface.BaseList.Count; i++)
                    {
                        propDsc = this.visitInterface.BaseList[i].GetExactSigInterfaceProperty(node.Name.Text,
                          args.ToArray(), node.RetType);
                        if (propDsc != null)
                            break;
                    }

                    if (propDsc != null && (node.TotalModificators & Modifers.New) != Modifers.New)
                    {
                        compilationInfo.AddWarningMessage("HideInterfaceProperty", node.Location,
                                                          node.Name.OriginalValue,
                                                          visitInterface.Name.OriginalValue,
                                                          propDsc.DeclaringType.Name.OriginalValue);
                    }
                    if (propDsc == null && (node.TotalModificators & Modifers.New) == Modifers.New)
                    {
                        List<string> fileNames = new List<string>();
                        fileNames.Add(node.Name.OriginalValue);
                        compilationInfo.AddWarningMessage("NewNotOverridedInterface", fileNames, node.Location);
                    }
                }
                else
                {
                    // An abstract property in a class that is not abstract is reported, and
                    // nothing more is checked for it.
                    if ((currentClass.TotalModifers & Modifers.Abstract) != Modifers.Abstract &&
                        (node.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
                    {
                        compilationInfo.AddErrorMessage("AbstractUsing", node.Location, node.Name.OriginalValue);
                        return;
                    }
                    else
                        if ((node.TotalModificators & Modifers.Override) == Modifers.Override)
                        {
                            // An override is looked up only in the first base type, among members
                            // visible through these modifiers. For a CLR base, Override is added
                            // to the search mask. A missing property or a different return type
                            // gives PropertyNotFound.
                            Modifers searchModifs = Modifers.Public | Modifers.Protected | Modifers.Friend | Modifers.ProtectedFrend;
                            TypeDescriptor baseType = currentClass.BaseList[0];
                            if (baseType.IsSystem)
                            {
                                searchModifs |= Modifers.Override;
                            }
                            PropertyDescriptor baseProp = baseType.GetProperty(node.Name.Text, searchModifs);
                            if (baseProp == null || node.RetType != baseProp.ReturnType())
                            {
                                compilationInfo.AddErrorMessage("PropertyNotFound", node.Location);
                                return;
                            }
                            if (!CheckOverloadModificators(node, baseProp))
                            {
                                compilationInfo.AddErrorMessage("CantOverridePropertyModif", node.Location, node.Name.OriginalValue);
                                return;
                            }
                        }
                        else
                        {
                            // A property without Override is matched by exact signature against
                            // every base type, class and interface alike. All matches are
                            // collected so that each can be checked below.
                            List<TypeDescriptor> args = new List<TypeDescriptor>();
                            foreach (VarDecl par in node.Indexers)
                            {
                                args.Add(par.VarType);
                            }
                            List<PropertyDescriptor> propDsc = new List<PropertyDescriptor>();
                            for (int i = 0; i < currentClass.BaseList.Count; i++)
                            {
                                propDsc.AddRange(currentClass.BaseList[i].GetExactSigInterfaceProperties(node.Name.Text,
                                                                            args.ToArray(), node.RetType));
                            }
                            if (propDsc.Count > 0)
                            {
                                //Check interface implementation and them overload
                                bool setPropRes = true;
                                bool getPropRes = true;
                                // The first match declared by an interface records its accessors
                                // for the direct-implementation name check and ends the loop, so
                                // later matches are not inspected here. A match declared by a
                                // class requires the property to declare every accessor that the
                                // base property has.
                                foreach (PropertyDescriptor pd in propDsc)
                                {
                                    if (pd.DeclaringType.IsInterfaceType())
                                    {
                                        isProperty = true;
                                        if (pd.GetMethod != null)
                                            getPropDMeth = pd.GetMethod;
                                        if (pd.SetMethod != null)
                                        {
                                            setPropDMeth = pd.SetMethod;
                                            break;
                                        }
                                        else break;//because we have only get not set accessor.
                                    }
                                    else if (pd != null)
                                    {
                                        if (pd.SetMethod != null)
                                        {
                                            setPropRes = node.SetMethod != null;
                                            if (!setPropRes)
                                                break;
                                        }
                                        if (pd.GetMethod != null)
                                        {
                                            getPropRes = node.GetMethod != null;
                                            if (!getPropRes)
                                                break;
                                        }
                                    }
                                }

                                if (!setPropRes || !getPropRes) //we have no required accessor in inherited class
                                {
                                    compilationInfo.AddErrorMessage("WrongPropertyOverload", node.Location,
                                                                    node.Name.OriginalValue);
                                    return;
                                }

                                // Access modifiers are compared only with base properties that
                                // have every accessor this property declares. Any failure gives
                                // CantOverridePropertyModif.
                                foreach (PropertyDescriptor pd in propDsc)
                                {
                                    if (pd != null)
                                    {
                                        if (node.SetMethod != null && pd.SetMethod == null)
                                            continue;

                                        if (node.GetMethod != null && pd.GetMethod == null)
                                            continue;

                                        if (!CheckOverloadModificators(node, pd))
                                        {
                                            compilationInfo.AddErrorMessage("CantOverridePropertyModif", node.Location, node.Name.OriginalValue);
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                }

                if (node.GetBody != null)
                {
                    if (!node.GetMethod.IsPropertyInside)
                    {
                        MethodDescriptor getDescriptor = new MethodDescriptor(node.GetMethod);

                        Expr ret = new NullExpr();
                        ret.Descriptor = getDescriptor.ReturnType();

                        CheckCastAvailable(ret, node.RetType, true, node.GetMethod.Location, true);

                        if (isProperty && getPropDMeth != null)
                            if (!getDescriptor.Name.Names[getDescriptor.Name.Names.Count - 1].Equals(getPropDMeth.Name.Names[getPropDMeth.Name.Names.Count - 1]))
                            {
                                throw new ErrorMessageException("WrongPropertyMethodDirectImplementation", node.GetBody.Location, node);
                            }

                    }

                    // A getter written inside the property is visited like a method, and its
                    // return type is then set to the property's type.
                    if (node.GetMethod.IsPropertyInside)
                    {
                        node.GetMethod.Accept(this);
                        node.GetMethod.RetType = node.RetType;
                    }

                    // A getter that overrides a base accessor is marked Virtual, which the
                    // recorded override requires.
                    if (node.GetMethod.OverrideMethod != null)
                    {
                        node.GetMethod.TotalModificators |= Modifers.Virtual;
                    }

                }
                if (node.SetBody != null)
                {
                    // A setter implemented outside the property must, when it implements an
                    // interface property, end in the same name segment as the interface setter. No
                    // return type check is made for it.
                    if (!node.SetMethod.IsPropertyInside)
                    {
                        MethodDescriptor setDescriptor = new MethodDescriptor(node.SetMethod);

                        if (isProperty && setPropDMeth != null)
                            if (!setDescriptor.Name.Names[setDescriptor.Name.Names.Count - 1].Equals(setPropDMeth.Name.Names[setPropDMeth.Name.Names.Count - 1]))
                            {
                                throw new ErrorMessageException("WrongPropertyMethodDirectImplementation", node.SetBody.Location, node);
                            }
                    }

                    // Unlike the getter, the setter is marked Virtual before its body is visited.
                    if (node.SetMethod.OverrideMethod != null)
                    {
                        node.SetMethod.TotalModificators |= Modifers.Virtual;
                    }

                    if (node.SetMethod.IsPropertyInside)
                    {
                        node.SetMethod.Accept(this);
                    }
                }
            }
            catch (ErrorMessageException ex)
            {
                compilationInfo.AddErrorMessage(ex.Message, ex.Location, ex.Node, ex.MessageParams);
            }

        }
        #endregion

        #region class fields

        /// <summary>
        /// Checks a field's visibility against its type the same way Visit(PropertyDecl) does, and
        /// rejects abstract fields in classes that are not abstract. It then resolves the rank and
        /// initializer.
        /// </summary>
        public override void Visit(FieldDecl node)
        {
            if (node.FieldVar.VarType.IsInternal)
            {
                if (!MemberResolveVisitor.TestModifiersConstriction(node.TotalModificators, node.FieldVar.VarType.ForeType.TotalModifers, visitClass, visitInterface))
                {
                    compilationInfo.AddErrorMessage("WrongVisibilityField", node.Location, node.FieldVar.VarType.ForeType.Name.ToString());
                }
            }
            else
            {
                Modifers modif = Modifers.Protected;
                if ((node.FieldVar.VarType.ClrType.Attributes & TypeAttributes.Public) == TypeAttributes.Public)
                {
                    modif = Modifers.Public;
                }
                if (!MemberResolveVisitor.TestModifiersConstriction(node.TotalModificators, modif, visitClass, visitInterface))
                {
                    compilationInfo.AddErrorMessage("WrongVisibilityField", node.Location, node.FieldVar.VarType.ClrType.Name.ToString());
                }
            }

            if ((currentClass.TotalModifers & Modifers.Abstract) != Modifers.Abstract &&
                (node.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
            {
                compilationInfo.AddErrorMessage("AbstractUsing", node.Location, node.FieldVar.Name.OriginalValue);
                // For an abstract event, the upper-cased name, in invariant culture, is recorded
                // in errorDelegates. The ContainsKey guard keeps a repeated name from adding a
                // duplicate key.
                string tmpName = node.FieldVar.Name.ToString().ToUpper(CultureInfo.InvariantCulture);
                if (node.IsEvent && !errorDelegates.ContainsKey(tmpName))
                    errorDelegates.Add(tmpName, new object());
            }

            if (HasNoDuplicates(node.Attributes))
                foreach (AttribDecl att in node.Attributes)
                {
                    if (att.Target == 0)
                    {
                        att.Target = Targets.Field;
                    }
                    att.Accept(this);
                }

            // The field's array bounds must be compile-time constants, so they go through
            // Visit(RankSpecifier).
            if (node.FieldVar.VarType.ArrayRank != null)
                node.FieldVar.VarType.ArrayRank.Accept(this);

      
            // The initializer is resolved as an r-value, with currentExprStmt set to the field so
            // that errors point at it. isFieldResolve is true only for the duration of that call.
            // A conversion to the field type is inserted when CheckCastAvailable allows one.
            if (node.FieldVar.Init != null)
            {
                this.currentExprStmt = node;
                this.isFieldResolve = true;
                node.FieldVar.Init = ResolveExprAsRight(node.FieldVar.Init);
                this.isFieldResolve = false;
                if (CheckCastAvailable(node.FieldVar.Init, node.FieldVar.VarType, true, node.FieldVar.Init.Location, true))
                {
                    node.FieldVar.Init = CastUtil.TryGetCast(node.FieldVar.VarType, true, node.FieldVar.Init);
                }
            }
        }



        #endregion

        #region method bodies and properties

        /// <summary>
        /// Resolves each statement in place, replacing it with the result of ResolveSatement.
        /// leftExpr is cleared before each statement so that no left-hand context carries over from
        /// the one before.
        /// </summary>
        public override void Visit(BlockStmt node)
        {
            for (int i = 0; i < node.Opers.Count; i++)
            {
                try
                {
                    leftExpr = null;
                    node.Opers[i] = ResolveSatement(node.Opers[i]);

                    AssignStmt tmp1 = node.Opers[i] as AssignStmt;
                    // An assignment or expression statement flagged NeedAdditionalCheck is
                    // replaced by a statement that raises System.InvalidCastException. That
                    // statement always throws when it runs.
                    if (tmp1 != null && tmp1.NeedAdditionalCheck)
                    {
                        node.Opers[i] = new RaiseStmt(new DotExpr(new SimpleObjExpr(new Identifier("System", node.Location)), new Identifier("InvalidCastException", node.Location)));
                    }

                    ExprStmt ex = node.Opers[i] as ExprStmt;
                    if (ex != null)
                    {
                        if (ex.NeedAdditionalCheck)
                        {
                            node.Opers[i] = new RaiseStmt(new DotExpr(new SimpleObjExpr(new Identifier("System", node.Location)), new Identifier("InvalidCastException", node.Location)));
                        }

                        // An expression statement whose value resolved to a namespace name is
                        // reported as UnexistentMember. LastResolvedExpr becomes a void NullExpr
                        // so that later steps see a value of type void.
                        NamespacesExpr tmp = ex.LValue as NamespacesExpr;
                        if (tmp != null)
                        {
                            compilationInfo.AddErrorMessage("UnexistentMember", node.Opers[i].Location, node.Opers[i], tmp.Name.OriginalValue);
                            LastResolvedExpr = new NullExpr();
                            LastResolvedExpr.Descriptor = TypeDescriptorManager.GetTypeDescriptor(typeof(void));
                        }
                    }
                }
                catch (ErrorMessageException ex)
                {
                    if (!String.IsNullOrEmpty(ex.Message))
                    {
                        compilationInfo.AddErrorMessage(ex.Message, ex.Location, ex.Node, ex.MessageParams);
                    }
                }
            }
        }

        /// <summary>
        /// The inloop flag is only read in this file. A break outside a loop is reported without
        /// stopping the visit.
        /// </summary>
        public override void Visit(BreakStmt node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (!inloop)
                compilationInfo.AddErrorMessage("BreakContinueNotInLoop", node.Location, node, "break");
        }

        /// <summary>
        /// Uses the same rule as Visit(BreakStmt), with "continue" as the message argument.
        /// </summary>
        public override void Visit(ContinueStmt node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (!inloop)
                compilationInfo.AddErrorMessage("BreakContinueNotInLoop", node.Location, node, "continue");
        }

        #endregion

        #endregion
    }
}
