/*
 * Semantic checks and rewrites for assignments, using blocks and loop statements, run as the
 * visitor walks each statement. Each visit resolves its expressions in place, reports problems
 * either by throwing ErrorMessageException or by adding a message to compilationInfo and carrying
 * on, and sometimes swaps the whole statement for a new one through LastResolvedStatement.
 * Delegate and event compound assignments become accessor calls or Delegate.Combine/Remove calls.
 * For loops are rewritten into a start assignment, an end condition and a step assignment. The
 * loop visits share the inloop flag and the UsingInFor mark on locals, and restore both in finally
 * blocks so nested loops and errors leave them as they were.
 */
namespace Dorlalix.Fore.Semantic
{
    using Dorlalix.Fore;
    using Dorlalix.Fore.Ast;
    using Dorlalix.Fore.Ast.Visitors;
    using Dorlalix.Fore.CodeGen;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.Versioning;

    public partial class SemanticVisitor : AbstractAstVisitor, Dorlalix.Fore.Ast.Visitors.IContextCloning
    {
        /// <summary>
        /// Splits an expression used to build a delegate of type dlg into a target object and a
        /// method pointer. It either returns true or throws WrongDelegateInit, so callers never see
        /// false. The three type tests below are independent `as` checks rather than an else-if
        /// chain, so a later match can overwrite methodGroup and obj set by an earlier one.
        /// </summary>
        private bool ConvertToDelegateCreate(TypeDescriptor dlg, Expr callExpr, out Expr obj, out Expr method)
        {
            method = null;
            obj = null;
            MethodGroup methodGroup = null;
            StaticCallExpr staticCall = callExpr as StaticCallExpr;
            if (staticCall != null)
            {
                // An abstract method has no body to point at, so a static call to one cannot
                // become a delegate.
                if (staticCall.Method.IsAbstract())
                {
                    throw new ErrorMessageException("WrongDelegateInit", callExpr.Location, this.currentExprStmt, new string[0]);
                }
                methodGroup = staticCall.MethodGroup;
            }
            CallExpr call = callExpr as CallExpr;
            if (call != null)
            {
                if ((call.Method != null) && call.Method.IsAbstract())
                {
                    throw new ErrorMessageException("WrongDelegateInit", callExpr.Location, this.currentExprStmt, new string[0]);
                }
                methodGroup = call.MethodGroup;
                obj = call.Left;
            }
            MethodGroup group = callExpr as MethodGroup;
            if (group != null)
            {
                methodGroup = group;
                if (group.Left != null)
                {
                    obj = group.Left;
                }
            }
            // With no receiver found, NullExpr stands for "no target". It is changed below to a
            // self reference if the chosen method turns out to need an instance.
            if (obj == null)
            {
                obj = new NullExpr();
            }
            if (methodGroup != null)
            {
                // The delegate's INVOKE member gives the signature to match. The first candidate
                // in the method group whose signature equals it wins, and later overloads are not
                // considered.
                MethodDescriptor invokeMethod = dlg.GetMember("INVOKE", BindAttr.Public) as MethodDescriptor;
                if (invokeMethod != null)
                {
                    foreach (MethodDescriptor candidate in methodGroup.Methods)
                    {
                        if (candidate.EqualsSig(invokeMethod, true))
                        {
                            // Naming an instance method through a type, as in TypeName.Method, has
                            // no instance to bind to, so it is rejected.
                            if (!candidate.IsShared() && (obj is TypeAccessExpr))
                            {
                                throw new ErrorMessageException("UsingSharedMethodAsUnshared", callExpr.Location, this.currentExprStmt, new string[0]);
                            }
                            // For a shared method reached through its type, the type expression is
                            // dropped and the delegate gets a null target.
                            if (obj is TypeAccessExpr)
                            {
                                obj = new NullExpr();
                            }
                            // An instance method named without a receiver binds to the current
                            // object, typed as the method's declaring type.
                            if (!candidate.IsShared() && (obj is NullExpr))
                            {
                                obj = new SelfExpr(candidate.DeclaringType);
                            }
                            method = new MethodPtrExpr(candidate);
                            return true;
                        }
                    }
                }
            }
            // Handles a local that already holds a compatible delegate: the new delegate points at
            // that delegate's own INVOKE method, with the existing delegate value as its target.
            LocalAccessExpr localAccess = callExpr as LocalAccessExpr;
            if (((localAccess != null) && localAccess.Descriptor.IsDelegate()) && localAccess.Descriptor.IsDerivedFrom(dlg))
            {
                MethodDescriptor localInvoke = localAccess.LocalDescriptor.Type.GetMember("INVOKE", BindAttr.Public) as MethodDescriptor;
                method = new MethodPtrExpr(localInvoke);
                obj = callExpr;
                return true;
            }
            // Same as the local case, but for a field holding a compatible delegate.
            FieldAccessExpr fieldAccess = callExpr as FieldAccessExpr;
            if (((fieldAccess != null) && fieldAccess.Descriptor.IsDelegate()) && fieldAccess.Descriptor.IsDerivedFrom(dlg))
            {
                MethodDescriptor fieldInvoke = fieldAccess.FieldDescriptor.FieldType.GetMember("INVOKE", BindAttr.Public) as MethodDescriptor;
                method = new MethodPtrExpr(fieldInvoke);
                obj = callExpr;
                return true;
            }
            throw new ErrorMessageException("WrongDelegateInit", callExpr.Location, this.currentExprStmt, new string[0]);
        }

        /// <summary>
        /// Checks an assignment, resolving the left side as an assignable target and the right side
        /// as a value. Depending on the shape of the target, the statement may be replaced through
        /// LastResolvedStatement (event accessor call, property setter call) or kept with a
        /// rewritten RValue (Delegate.Combine/Remove, implicit cast).
        /// </summary>
        public override void Visit(AssignStmt node)
        {
            this.currentExprStmt = node;
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // Recorded before resolution, because ResolveExprAsLeft replaces LValue and the
            // original bracket syntax would be lost.
            bool isArrayAccess = false;
            try
            {
                // isLeftAssign works as a signal. It is set before resolving the left side, and if
                // resolution clears it, the expression was not something that can be assigned to.
                this.isLeftAssign = true;
                if (node.LValue is ArrayAccessExpr)
                {
                    isArrayAccess = true;
                }
                node.LValue = this.ResolveExprAsLeft(node.LValue);
                LocalAccessExpr localLeft = node.LValue as LocalAccessExpr;
                // A local marked UsingInFor is a running For or For Each variable, so the loop
                // body may not assign to it.
                if (((localLeft != null) && (localLeft.LocalDescriptor.ForeLocal != null)) && localLeft.LocalDescriptor.ForeLocal.UsingInFor)
                {
                    throw new ErrorMessageException("ForAssignVar", localLeft.Location, this.currentExprStmt, new string[] { localLeft.LocalDescriptor.ForeLocal.OriginalValue });
                }
                if (!this.isLeftAssign)
                {
                    throw new ErrorMessageException("WrongLeftPartOfAssignmetn", node.LValue.Location, node, new string[0]);
                }
                this.isLeftAssign = false;
                PropertyAccessExpr propertyLeft = node.LValue as PropertyAccessExpr;
                if (propertyLeft != null)
                {
                    // A property on the left is resolved again in Left mode so it becomes its
                    // setter form. The result comes back through LastResolvedExpr, not a return
                    // value.
                    this.ResolvePropertyAccessExpr(propertyLeft, null, ExprResolveMode.Left);
                    node.LValue = this.LastResolvedExpr;
                }
                if (node.LValue is Dorlalix.Fore.Ast.TypeCast)
                {
                    throw new ErrorMessageException("WrongLeftPartOfAssignmetn", node.Location, node, new string[0]);
                }
                bool isWrongStructTarget = false;
                // For a struct-typed target, a plain static call that is not a property accessor
                // yields a temporary value, so assigning to it is rejected.
                if (node.LValue.Descriptor.IsStruct)
                {
                    StaticCallExpr structStaticCall = node.LValue as StaticCallExpr;
                    isWrongStructTarget = (structStaticCall != null) && !structStaticCall.IsPropertyAccessor;
                    if (!isWrongStructTarget)
                    {
                        CallExpr structCall = node.LValue as CallExpr;
                        isWrongStructTarget = (this.isLeftAssign && (structCall != null)) && !structCall.Method.IsSpecialName();
                    }
                }
                if ((node.LValue is Dorlalix.Fore.Ast.SelfExpr) || isWrongStructTarget)
                {
                    throw new ErrorMessageException("WrongLeftPartOfAssignmetn", node.LValue.Location, node, new string[0]);
                }
                FieldAccessExpr fieldLeft = node.LValue as FieldAccessExpr;
                // Readonly fields may be written only inside a constructor. This is reported
                // without throwing, so the rest of the checks still run.
                if ((fieldLeft != null) && fieldLeft.FieldDescriptor.IsReadOnly() && !this.inconstructor)
                {
                    this.compilationInfo.AddErrorMessage("AssignToReadOnly", fieldLeft.Location, node, new string[0]);
                }
                PropertyAccessExpr indexedProperty = node.LValue as PropertyAccessExpr;
                // Bracket syntax that resolved to a property with no index means the indices were
                // not all supplied.
                if (((indexedProperty != null) && isArrayAccess) && (indexedProperty.Index == null))
                {
                    this.compilationInfo.AddErrorMessage("DontAllIndexesDefine", indexedProperty.Location, node, new string[] { indexedProperty.PropDesc.Name.ToString() });
                }
            }
            catch (ErrorMessageException exception)
            {
                // These messages already describe the real problem and are rethrown with their own
                // location, node and parameters. Any other failure on the left side is replaced by
                // the generic WrongLeftPartOfAssignmetn error, carrying the operator name.
                if ((((((exception.Message == "UnexistentMember") || (exception.Message == "ReadOnlyProperty")) || ((exception.Message == "CastUnavailable") || (exception.Message == "ExplicitCastAvailable"))) || ((exception.Message == "CalNonSharedFromType") || (exception.Message == "WrongPropertyIndexCount"))) || (((exception.Message == "WrongUsingSquare") || (exception.Message == "ForAssignVar")) || (exception.Message == "CannotAccessProtectedInstanceMember"))))
                {
                    throw new ErrorMessageException(exception.Message, exception.Location, exception.Node, exception.MessageParams);
                }
                throw new ErrorMessageException("WrongLeftPartOfAssignmetn", exception.Location, node, new string[] { AssignStmt.AssignOPName(node.OP) });
            }
            // When the target is a delegate, the right side is resolved in Addr mode so that a
            // bare method name yields a method reference instead of being called.
            bool isDelegate = node.LValue.Descriptor.IsDerivedFrom(TypeDescriptorManager.DelegateType, true);
            this.nextCall = false;
            node.RValue = this.ResolveExprAs(node.RValue, isDelegate ? ExprResolveMode.Addr : ExprResolveMode.Right);
            // needAdditionalCheck is moved onto this statement and then cleared, so it does not
            // carry over to the next statement the visitor resolves.
            node.NeedAdditionalCheck = this.needAdditionalCheck;
            this.needAdditionalCheck = false;
            this.CheckIsType(node.RValue);
            // Array to array assignment, when both element types are known: ranks must agree,
            // reference element types may differ if a cast exists, and value element types must be
            // identical. For example, object[] = string[] passes if string casts to object, while
            // long[] = int[] is rejected.
            if ((((node.LValue.Descriptor.IsArray() && (node.RValue.Descriptor != null)) && (node.RValue.Descriptor.IsArray() && (node.LValue.Descriptor.ArrayType != null))) && (node.RValue.Descriptor.ArrayType != null)))
            {
                TypeDescriptor leftElementType = node.LValue.Descriptor.ArrayType;
                TypeDescriptor rightElementType = node.RValue.Descriptor.ArrayType;
                if (!CastUtil.CheckArrayRanks(node.LValue.Descriptor.ArrayRank, node.RValue.Descriptor.ArrayRank))
                {
                    throw new ErrorMessageException("WrongRankArrayAssigment", node.Location, node, new string[0]);
                }
                if (!leftElementType.IsValueType() && !rightElementType.IsValueType())
                {
                    if (!CastUtil.IsCastAvailable(rightElementType, leftElementType, true))
                    {
                        throw new ErrorMessageException("WrongTypeArrayAssigment", node.Location, node, new string[0]);
                    }
                }
                else if (leftElementType != rightElementType)
                {
                    throw new ErrorMessageException("WrongTypeArrayAssigment", node.Location, node, new string[0]);
                }
            }
            // A bare type name is not a value and cannot be assigned.
            if (node.RValue is TypeAccessExpr)
            {
                throw new ErrorMessageException("WrongAssigmentOP", node.Location, node, new string[0]);
            }
            // A call to a procedure with no result cannot supply a value, unless the target is a
            // delegate, where the name refers to the method itself.
            if (IsSubCall(node.RValue) && !isDelegate)
            {
                throw new ErrorMessageException("SubUsedAsFunction", node.Location, node, new string[0]);
            }
            // A method group assigned to a delegate is turned into a construction of the target
            // delegate type, with the group as its single argument.
            if (isDelegate && (node.RValue is MethodGroup))
            {
                node.RValue = this.ResolveExprAsRight(new NewExpr(node.LValue.Descriptor, new ExprCommaList(new Expr[] { node.RValue })));
            }
            // Any operator other than plain assignment (for example += or -=) is allowed only when
            // the target is a delegate and the value is a delegate or null.
            if ((node.OP != Dorlalix.Fore.Ast.Expr.AssignOP.Assign) && (!node.LValue.Descriptor.IsDelegate() || !(node.RValue.Descriptor.IsDelegate() || (node.RValue is NullExpr))))
            {
                throw new ErrorMessageException("WrongAssigmentOP", node.Location, node, new string[0]);
            }
            // An event may only be subscribed or unsubscribed with += and -=. Assigning it
            // directly with = is rejected.
            if ((isDelegate && (node.OP == Dorlalix.Fore.Ast.Expr.AssignOP.Assign)) && (node.LValue is EventAccessExpr))
            {
                throw new ErrorMessageException("WrongEventAccess", node.Location, node, new string[0]);
            }
            if (isDelegate && ((node.OP == Dorlalix.Fore.Ast.Expr.AssignOP.PlusEqu) || (node.OP == Dorlalix.Fore.Ast.Expr.AssignOP.MinusEqu)))
            {
                Expr eventCall;
                // An event target turns += into a call to its add accessor and -= into a call to
                // its remove accessor. The value becomes the single argument, and the assignment
                // statement is replaced by that call.
                if (node.LValue is EventAccessExpr)
                {
                    EventAccessExpr eventAccess = node.LValue as EventAccessExpr;
                    MethodDescriptor accessor = null;
                    if (eventAccess.EventDescriptor.IsSystem)
                    {
                        // For a CLR event, the accessor is taken by reflection, including
                        // non-public accessors because of the true argument.
                        MethodInfo clrAccessor = (node.OP == Dorlalix.Fore.Ast.Expr.AssignOP.PlusEqu) ? eventAccess.EventDescriptor.ClrEvent.GetAddMethod(true) : eventAccess.EventDescriptor.ClrEvent.GetRemoveMethod(true);
                        accessor = new MethodDescriptor(clrAccessor, eventAccess.EventDescriptor.DeclaringType);
                    }
                    else
                    {
                        Dorlalix.Fore.Ast.MethodDecl foreAccessor = (node.OP == Dorlalix.Fore.Ast.Expr.AssignOP.PlusEqu) ? eventAccess.EventDescriptor.ForeEvent.AddMethod : eventAccess.EventDescriptor.ForeEvent.RemoveMethod;
                        accessor = new MethodDescriptor(foreAccessor);
                    }
                    eventCall = new CallExpr(eventAccess.Left, accessor, new ExprCommaList(new Expr[] { node.RValue }));
                    ((CallExpr)eventCall).IsEventHandler = true;
                    eventCall.Location = node.LValue.Location;
                    this.LastResolvedStatement = new ExprStmt(eventCall);
                    // Returns early, so the cast checks at the end of this method do not run for
                    // event subscriptions.
                    return;
                }
                Expr fieldEventCall = null;
                FieldAccessExpr fieldAccess = node.LValue as FieldAccessExpr;
                if (fieldAccess != null)
                {
                    // A field flagged as an event is handled like an event, using the add or
                    // remove method from its Fore declaration.
                    if (fieldAccess.FieldDescriptor.isEvent)
                    {
                        Dorlalix.Fore.Ast.MethodDecl eventAccessor = (node.OP == Dorlalix.Fore.Ast.Expr.AssignOP.PlusEqu) ? fieldAccess.FieldDescriptor.ForeField.AddMethod : fieldAccess.FieldDescriptor.ForeField.RemoveMethod;
                        StaticFieldAccessExpr staticField = fieldAccess as StaticFieldAccessExpr;
                        if (staticField == null)
                        {
                            fieldEventCall = new CallExpr(fieldAccess.Left, new MethodDescriptor(eventAccessor), new ExprCommaList(new Expr[] { node.RValue }));
                        }
                        else
                        {
                            // A static event field has no instance receiver, so the accessor is
                            // called through a static call whose method group is bound to the
                            // declaring class.
                            StaticCallExpr staticEventCall = new StaticCallExpr(new ExprCommaList(new Expr[] { node.RValue }));
                            MethodDescriptor accessorDescriptor = new MethodDescriptor(eventAccessor);
                            staticEventCall.MethodGroup = new MethodGroup(new TypeAccessExpr(staticField.ParentClass), new MethodDescriptor[] { accessorDescriptor });
                            staticEventCall.Method = accessorDescriptor;
                            fieldEventCall = staticEventCall;
                        }
                        ((CallExpr)fieldEventCall).IsEventHandler = true;
                        fieldEventCall.Location = node.LValue.Location;
                        this.LastResolvedStatement = new ExprStmt(fieldEventCall);
                        return;
                    }
                    // A plain delegate field keeps its assignment, but the value becomes
                    // Delegate.Combine(field, value) for += or Delegate.Remove(field, value) for
                    // -=. The result is cast back to the field's delegate type because both
                    // methods return Delegate.
                    MethodInfo delegateMethod = (node.OP == Dorlalix.Fore.Ast.Expr.AssignOP.PlusEqu) ? TypeManager.DelegateType.GetMethod("Combine", new Type[] { TypeManager.DelegateType, TypeManager.DelegateType }) : TypeManager.DelegateType.GetMethod("Remove", new Type[] { TypeManager.DelegateType, TypeManager.DelegateType });
                    StaticCallExpr combineCall = new StaticCallExpr(new TypeAccessExpr(TypeDescriptorManager.DelegateType), new MethodDescriptor(delegateMethod, TypeDescriptorManager.DelegateType), new ExprCommaList(new Expr[] { node.LValue, node.RValue }));
                    combineCall.IsEventHandler = true;
                    combineCall.Location = node.LValue.Location;
                    node.RValue = CastUtil.TryGetCast(node.LValue.Descriptor, false, combineCall);
                    return;
                }
                // A delegate local gets the same Combine/Remove rewrite as a plain delegate field.
                LocalAccessExpr localAccess = node.LValue as LocalAccessExpr;
                if (localAccess != null)
                {
                    MethodInfo localDelegateMethod = (node.OP == Dorlalix.Fore.Ast.Expr.AssignOP.PlusEqu) ? TypeManager.DelegateType.GetMethod("Combine", new Type[] { TypeManager.DelegateType, TypeManager.DelegateType }) : TypeManager.DelegateType.GetMethod("Remove", new Type[] { TypeManager.DelegateType, TypeManager.DelegateType });
                    StaticCallExpr localCombineCall = new StaticCallExpr(new TypeAccessExpr(TypeDescriptorManager.DelegateType), new MethodDescriptor(localDelegateMethod, TypeDescriptorManager.DelegateType), new ExprCommaList(new Expr[] { node.LValue, node.RValue }));
                    localCombineCall.IsEventHandler = true;
                    localCombineCall.Location = node.LValue.Location;
                    node.RValue = CastUtil.TryGetCast(node.LValue.Descriptor, false, localCombineCall);
                    return;
                }
            }
            CallExpr callExpr = node.LValue as CallExpr;
            // A property accessor on the left is a setter call. Its parameters are the indices
            // followed by the value, so ParamTypes.Length - 1 indices are expected. For example, a
            // setter taking (i, j, value) needs two index arguments.
            if ((callExpr != null) && callExpr.IsPropertyAccessor)
            {
                int length = callExpr.Method.ParamTypes.Length;
                if ((length - 1) != callExpr.Parametres.EList.Count)
                {
                    this.compilationInfo.AddErrorMessage("DontAllIndexesDefine", node.LValue.Location, node, new string[] { callExpr.Method.BaseProperty.Name.ToString() });
                }
                // The setter's last parameter type is the value type. The value is cast to it,
                // appended as the final argument, and the assignment is replaced by the setter
                // call.
                TypeDescriptor valueType = callExpr.Method.ParamTypes[callExpr.Method.ParamTypes.Length - 1];
                if (this.CheckCastAvailable(node.RValue, valueType, true, node.Location, true))
                {
                    node.RValue = CastUtil.TryGetCast(valueType, true, node.RValue);
                }
                callExpr.Parametres.AddArgument(node.RValue);
                this.LastResolvedStatement = new ExprStmt(callExpr);
                this.LastResolvedStatement.Location = node.Location;
            }
            else
            {
                CallExpr rightCall = node.RValue as CallExpr;
                if (rightCall != null)
                {
                    // Counts the arguments a call on the right side must have. For a Fore method,
                    // every parameter except a ParamArray counts; for a CLR method, every
                    // parameter type counts. For example, (a, b, ParamArray c) needs at least two
                    // arguments, so a call with one is reported.
                    int requiredCount = 0;
                    if (rightCall.Method.ForeMethod != null)
                    {
                        foreach (Param param in rightCall.Method.ForeMethod.Parameters)
                        {
                            if (param.Modifier != ParamModifier.ParamArray)
                            {
                                requiredCount++;
                            }
                        }
                    }
                    else
                    {
                        requiredCount = rightCall.Method.ParamTypes.Length;
                    }
                    if (requiredCount > rightCall.Parametres.EList.Count)
                    {
                        this.compilationInfo.AddErrorMessage("DontAllIndexesDefine", node.RValue.Location, node, new string[] { rightCall.Method.ReturnType().Name.ToString() });
                    }
                }
                // The value is wrapped in an implicit cast to the target type only when
                // CheckCastAvailable reports that the cast is possible.
                if (this.CheckCastAvailable(node.RValue, node.LValue.Descriptor, true, node.Location, true))
                {
                    node.RValue = CastUtil.TryGetCast(node.LValue.Descriptor, true, node.RValue);
                }
            }
        }

        /// <summary>
        /// Checks a using statement whose resource variable is named by Id. The variable must
        /// resolve to exactly one local or field, and both the variable's type and the expression's
        /// type must implement IDisposable. The body is visited only when the name is found.
        /// </summary>
        public override void Visit(UsingStmt node)
        {
            this.currentExprStmt = node;
            node.UsingExpr = this.ResolveExprAsRight(node.UsingExpr);
            if (node.UsingExpr is TypeAccessExpr)
            {
                this.compilationInfo.AddErrorMessage("WrongExpr", node.Id.Location, node, new string[0]);
            }
            // The name is looked up in the current method's symbol table. No match is reported and
            // skips the body. More than one match is reported, but checking continues with the
            // first entry.
            IList<IdentifierItem> items = this.currentMethod.SymbolTable.LookUp(node.Id.Text);
            if ((items == null) || (items.Count <= 0))
            {
                this.compilationInfo.AddErrorMessage("UnexistentMember", node.Id.Location, node, new string[] { node.Id.OriginalValue });
            }
            else
            {
                if (items.Count > 1)
                {
                    this.compilationInfo.AddErrorMessage("AmbigiousUsage", node.Id.Location, node, new string[0]);
                }
                TypeDescriptor targetType = null;
                // A method name cannot receive the resource, so checking stops here without
                // visiting the body.
                if (items[0].Type is MethodDescriptor)
                {
                    this.compilationInfo.AddErrorMessage("WrongAssigmentOP", node.Id.Location, node, new string[0]);
                    return;
                }
                LocalDescriptor local = items[0].Type as LocalDescriptor;
                if (local != null)
                {
                    targetType = local.Type;
                }
                FieldDescriptor field = items[0].Type as FieldDescriptor;
                if (field != null)
                {
                    // An internal field takes its type from its Fore declaration, and any other
                    // field from its CLR field type.
                    if (field.IsInternal)
                    {
                        targetType = field.ForeField.FieldVar.VarType;
                    }
                    else
                    {
                        targetType = TypeDescriptorManager.GetTypeDescriptor(field.ClrField.FieldType);
                    }
                }
                // Only a local or a field can hold the resource; any other symbol, such as a
                // parameter, leaves no target type.
                if (targetType == null)
                {
                    throw new ErrorMessageException("WrongExpr", node.Id.Location, node, new string[0]);
                }
                if (!CastUtil.IsCastAvailable(node.UsingExpr, targetType, true))
                {
                    throw new ErrorMessageException("CastUnavailable", node.Location, node, new string[] { node.UsingExpr.Descriptor.Name.ToString(), targetType.Name.ToString() });
                }
                TypeDescriptor disposableType = TypeDescriptorManager.GetTypeDescriptor(typeof(IDisposable));
                if (!targetType.ImplementsInterface(disposableType))
                {
                    throw new ErrorMessageException("ExpectIDisposible", node.Id.Location, node, new string[0]);
                }
                // The expression's own type is checked separately from the variable's, and the
                // error points at the expression.
                if (!node.UsingExpr.Descriptor.ImplementsInterface(disposableType))
                {
                    throw new ErrorMessageException("ExpectIDisposible", node.UsingExpr.Location, node, new string[0]);
                }
                node.Body.Accept(this);
            }
        }

        /// <summary>
        /// Checks a for-each loop. The loop variable must already be declared, the source
        /// expression must implement ICollection or IEnumerable, and the body is visited with
        /// inloop set. Both inloop and the variable's loop mark are restored in the finally block,
        /// even when the body throws.
        /// </summary>
        public override void Visit(ForEachStmt node)
        {
            this.currentExprStmt = node;
            if (this.symbolTable.LookUp(node.Id.Text) == null)
            {
                this.compilationInfo.AddErrorMessage("UnexistentMember", node.Id.Location, node, new string[] { node.Id.OriginalValue });
            }
            // The identifier is wrapped as a plain name expression so it resolves the same way as
            // any other use of the name.
            node.IdExpr = new SimpleObjExpr(node.Id);
            node.IdExpr = this.ResolveExprAsRight(node.IdExpr);
            LocalAccessExpr idExpr = node.IdExpr as LocalAccessExpr;
            if (idExpr != null)
            {
                // The for-each variable is marked as a loop variable, so the body cannot assign to
                // it. The mark is cleared after the body, as For does.
                idExpr.LocalDescriptor.ForeLocal.UsingInFor = true;
            }
            node.InExpr = this.ResolveExprAsRight(node.InExpr);
            TypeDescriptor collectionType = TypeDescriptorManager.GetTypeDescriptor(typeof(ICollection));
            TypeDescriptor enumerableType = TypeDescriptorManager.GetTypeDescriptor(typeof(IEnumerable));
            // A source that is neither a collection nor an enumerable is reported without
            // throwing, so the body is still checked.
            if (!node.InExpr.Descriptor.ImplementsInterface(collectionType) && !node.InExpr.Descriptor.ImplementsInterface(enumerableType))
            {
                this.compilationInfo.AddErrorMessage("IsNotEnumirableOrCollection", node.InExpr.Location, node, new string[0]);
            }
            // The outer inloop value is saved so a nested loop does not clear the flag for the
            // loop that contains it.
            bool inloop = this.inloop;
            try
            {
                this.inloop = true;
                node.Body.Accept(this);
            }
            finally
            {
                this.inloop = inloop;
                if (idExpr != null)
                    idExpr.LocalDescriptor.ForeLocal.UsingInFor = false;
            }
        }

        /// <summary>
        /// Checks an If statement with context cloning enabled, so each branch is analysed from its
        /// own copy of the semantic context. The context left by each visited branch is collected
        /// from lastContext.
        /// </summary>
        public override void Visit(IfStmt node)
        {
            this.currentExprStmt = node;
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            List<SemanticContext> list = new List<SemanticContext>();
            try
            {
                this.EnableCloning();
                if (node.Expr == null)
                {
                    this.compilationInfo.AddErrorMessage("MissCondition", node.Location, node, new string[0]);
                }
                else
                {
                    node.Expr = this.ResolveExprAsRight(node.Expr);
                    // The condition must resolve to exactly bool. Any other type, or a missing
                    // condition, is reported as MissCondition without stopping the visit.
                    if (!node.Expr.Descriptor.Equals(TypeDescriptorManager.GetTypeDescriptor(typeof(bool))))
                    {
                        this.compilationInfo.AddErrorMessage("MissCondition", node.Location, node, new string[0]);
                    }
                }
                node.ThenStmt.Accept(this);
                list.Add(this.lastContext);
                if (node.ElseStmt != null)
                {
                    node.ElseStmt.Accept(this);
                    list.Add(this.lastContext);
                }
            }
            finally
            {
                this.DisableCloning();
                // The branch contexts are merged as alternatives only when both a Then and an Else
                // branch were visited. Without an Else, no alternatives are added to the current
                // context.
                if (list.Count == 2)
                {
                    this.CurrentContext.AddAlternativeContexts(list.ToArray());
                }
            }
        }

        /// <summary>
        /// Checks a For loop and rewrites it into three parts: StartStmt (id = start), an EndExpr
        /// condition and StepStmt (id = id + step). Each part is resolved through the normal
        /// visitor, so the usual assignment and type checks apply to them.
        /// </summary>
        public override void Visit(ForStmt node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (node.IdExpr == null)
            {
                this.compilationInfo.AddErrorMessage("MissCondition", node.Location, node, new string[0]);
            }
            LocalAccessExpr local = null;
            try
            {
                if (node.StartExpr == null)
                {
                    this.compilationInfo.AddErrorMessage("MissCondition", node.Location, node, new string[0]);
                }
                // The start value is checked as an ordinary assignment. Its resolved left side
                // then replaces IdExpr, so the condition and step statement refer to the resolved
                // variable.
                AssignStmt startStmt = new AssignStmt(node.IdExpr, node.StartExpr, Dorlalix.Fore.Ast.Expr.AssignOP.Assign);
                startStmt.Location = node.Location;
                startStmt.Accept(this);
                node.StartStmt = startStmt;
                node.IdExpr = startStmt.LValue;
                local = node.IdExpr as LocalAccessExpr;
                // Only a local variable can drive the loop.
                if (local == null)
                {
                    throw new ErrorMessageException("UsedLocalVar", node.IdExpr.Location, node, new string[0]);
                }
                if (node.EndExpr == null)
                {
                    throw new ErrorMessageException("MissCondition", node.Location, node, new string[0]);
                }
                // With no Step clause, the step defaults to the integer literal 1.
                node.Step = (node.Step == null) ? new IntLiter(1) : this.ResolveExprAsRight(node.Step);
                FileRange location = node.EndExpr.Location;
                ConstantUtil.ExprState exprState = ConstantUtil.GetExprState(node.Step);
                bool isConstantStep = false;
                bool isPositiveStep = true;
                // A constant step fixes the loop direction at compile time. ExprState tells
                // whether the step is a positive constant, a negative constant, or neither.
                if ((exprState == ConstantUtil.ExprState.PosConstant) || (exprState == ConstantUtil.ExprState.NegConstant))
                {
                    isConstantStep = true;
                    isPositiveStep = exprState == ConstantUtil.ExprState.PosConstant;
                }
                if (exprState == ConstantUtil.ExprState.WrongConstant)
                {
                    throw new ErrorMessageException("WrongStepConstant", node.Location, node, new string[0]);
                }
                if (isConstantStep)
                {
                    // A constant step needs one comparison: id <= end when counting up, id >= end
                    // when counting down. For example, For i = 10 To 1 Step -2 gives the condition
                    // i >= 1.
                    node.EndExpr = new BinarExpr(node.IdExpr, node.EndExpr, isPositiveStep ? Dorlalix.Fore.Ast.Expr.BinaryOper.Lte : Dorlalix.Fore.Ast.Expr.BinaryOper.Gte, node.Location);
                    node.EndExpr.Location = node.Location;
                }
                else
                {
                    // A non-constant step picks the direction at run time: (step >= 0 And id <=
                    // end) Or (step <= 0 And id >= end).
                    node.EndExpr = new BinarExpr(new BinarExpr(new BinarExpr(node.Step, new IntLiter(0), Dorlalix.Fore.Ast.Expr.BinaryOper.Gte, node.Location), new BinarExpr(node.IdExpr, node.EndExpr, Dorlalix.Fore.Ast.Expr.BinaryOper.Lte, node.Location), Dorlalix.Fore.Ast.Expr.BinaryOper.And, node.Location), new BinarExpr(new BinarExpr(node.Step, new IntLiter(0), Dorlalix.Fore.Ast.Expr.BinaryOper.Lte, node.Location), new BinarExpr(node.IdExpr, node.EndExpr, Dorlalix.Fore.Ast.Expr.BinaryOper.Gte, node.Location), Dorlalix.Fore.Ast.Expr.BinaryOper.And, node.Location), Dorlalix.Fore.Ast.Expr.BinaryOper.Or, node.Location);
                    node.EndExpr.Location = node.Location;
                }
                node.EndExpr = this.ResolveExprAsRight(node.EndExpr);
                // After resolution, the condition's location is set back to the original end
                // expression, so later messages point at the user's end value and not at the whole
                // statement.
                node.EndExpr.Location = location;
                this.CheckIsType(node.EndExpr);
                node.StepStmt = new AssignStmt(node.IdExpr, new BinarExpr(node.IdExpr, node.Step, Dorlalix.Fore.Ast.Expr.BinaryOper.Plus, node.Location), Dorlalix.Fore.Ast.Expr.AssignOP.Assign);
                node.StepStmt.Location = node.Location;
                // The step assignment is visited before the variable is marked UsingInFor, so the
                // generated id = id + step does not trigger ForAssignVar. Assignments to the
                // variable written in the body do.
                node.StepStmt.Accept(this);
                local.LocalDescriptor.ForeLocal.UsingInFor = true;
                bool inloop = this.inloop;
                try
                {
                    this.inloop = true;
                    node.Body.Accept(this);
                }
                finally
                {
                    this.inloop = inloop;
                }
            }
            finally
            {
                // The loop mark is cleared even when checking fails part way, so the variable can
                // be assigned normally after the loop.
                if ((local != null) && local.LocalDescriptor.ForeLocal.UsingInFor)
                {
                    local.LocalDescriptor.ForeLocal.UsingInFor = false;
                }
            }
        }

        /// <summary>
        /// Checks a While loop. A missing condition is thrown as MissCondition, while a condition
        /// that is not bool is only reported. The body is visited with inloop set, and the outer
        /// value is restored afterwards.
        /// </summary>
        public override void Visit(WhileStmt node)
        {
            this.currentExprStmt = node;
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (node.BoolExpr == null)
            {
                throw new ErrorMessageException("MissCondition", node.Location, node, new string[0]);
            }
            node.BoolExpr = this.ResolveExprAsRight(node.BoolExpr);
            if (!node.BoolExpr.Descriptor.Equals(TypeDescriptorManager.BoolType))
            {
                this.compilationInfo.AddErrorMessage("MissCondition", node.Location, node, new string[0]);
            }
            bool inloop = this.inloop;
            try
            {
                this.inloop = true;
                node.Body.Accept(this);
            }
            finally
            {
                this.inloop = inloop;
            }
        }
    }
}
