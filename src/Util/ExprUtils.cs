/*
 * Compiles a short source fragment against an already analysed program so that editor features can
 * evaluate it, find the type it yields, find the descriptor it names or find where that was
 * declared. Each entry point builds a new in-memory compilation info whose only code source is the
 * fragment and copies in the program's registered types. It then locates the scope at a file
 * position (method, class, namespace and symbol table) and hands the parsed expression statement
 * to SymantecAnalysisExpr, which runs the semantic visitor in evaluator mode.
 * CompilationInfo.isUtilCall is raised around these analyses and lowered afterwards. The static
 * visitDescr and visitMethodIsStatic fields carry results of the latest FindObjectDescriptor,
 * GetExpr or GetDescriptor call out through the VisitDescr and VisitMethodIsStatic properties. The
 * two FindMethodBase overloads pick a method or constructor either by line span or by exact
 * parameter types.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Reflection;
using System.Globalization;

using Dorlalix.Fore;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Lexer;
using Dorlalix.Fore.Semantic;
using Dorlalix.Fore.Message;
using Dorlalix.Fore.SyntaxAnalysis;
using MethodBase = Dorlalix.Fore.Ast.MethodBase;

namespace Dorlalix.Fore.Util
{
    /// <summary>
    /// All members are static and the results exposed by the properties live in static fields, so
    /// they describe whichever call ran last.
    /// </summary>
    public class ExprUtils
    {
        // "Описатель" типа анализируемого метода
        private static TypeDescriptor visitDescr;

        /// <summary>
        /// Reset to false at the start of every FindObjectDescriptor call; set only there, when the
        /// scope found is a MethodDecl carrying the Shared modifier.
        /// </summary>
        private static bool visitMethodIsStatic = false;

        /// <summary>
        /// Compiles analysedExpr in the scope of the className member that encloses position, runs
        /// EvalExprVistor over the resolved tree with the supplied evaluator, and returns the root
        /// expression's ConstantValue cast to IValEvaluable.
        /// </summary>
        public static IValEvaluable EvalExp(string analysedExpr, Program context, FileLocation position,
            string className, string moduleName, IValEvaluate eval)
        {
            // A new compilation info per call keeps the fragment apart from the program's own
            // compilation; its single code source is the fragment text.
            CompilationInfo compilInfo = new CompilationInfoMem();

            compilInfo.CompilationConfig.CodeSources.Add(new ExprSourceCode(analysedExpr));

            // The fragment sees the program's types, as in GetExpr.
            AddProgramTypes(context, compilInfo);

            MethodBase methodBase = FindMethodBase(position, moduleName, className, context);

            FindLocationVisitor vis = new FindLocationVisitor();

            // The symbol table found for the position is used instead of methodBase.SymbolTable,
            // and methodBase may be null here when no method or constructor of className spans the
            // position.
            SymbolTable table = vis.FindSymbolTable(position, moduleName, context);

            Expr expr = CompileExpr(analysedExpr, context, methodBase, table, className, compilInfo);

            EvalExprVistor vist = new EvalExprVistor(eval);

            // The evaluator writes results into the tree, and the root's ConstantValue is read
            // back as the value of the whole fragment.
            vist.Eval(expr);

            return (IValEvaluable)expr.ConstantValue;
        }

        /// <summary>
        /// Registers the program's types in two passes, s == 0 meaning true and s == 1 meaning
        /// false. This keeps the flag that each type was registered under.
        /// </summary>
        private static void AddProgramTypes(Program context, CompilationInfo compilInfo)
        {
            for (short s = 0; s <= 1; s++)
            {
                foreach (KeyValuePair<string, Type> pair in context.configInfo.Types.GetAll(s == 0 ? true : false))
                {
                    compilInfo.Types.Add((s == 0 ? true : false), pair.Value);
                }
            }
        }

        /// <summary>
        /// Meaningful only after FindObjectDescriptor; it keeps that call's value until the next
        /// one.
        /// </summary>
        public static bool VisitMethodIsStatic
        {
            get
            {
                return visitMethodIsStatic;
            }
        }

        /// <summary>
        /// Filled by FindObjectDescriptor and, through FindDescriptor's out parameter, by GetExpr
        /// and GetDescriptor; FindDefinition uses its own local and leaves it unchanged.
        /// </summary>
        public static TypeDescriptor VisitDescr
        {
            get
            {
                return visitDescr;
            }
        }

        /// <summary>
        /// Finds the type whose members should be offered for analysedName at the position, and
        /// reports through needStatic whether only static members (a type name), only instance
        /// members (Self) or all members apply. Scope comes from the module's IntelliChain nodes.
        /// The fragment is then compiled in that scope and the resulting expression kind is mapped
        /// to the type of value it yields.
        /// </summary>
        public static TypeDescriptor FindObjectDescriptor(string analysedName, Program context, FileLocation position,
            string moduleName, out NeedMembers needStatic, out NamespacesDecl ns, out SymbolTable st,
            out IList<Node> IChain)
        {
            // Shared state and out values are reset first, because each early return leaves them
            // exactly as set up to that point.
            ns = null;
 
            visitDescr = null;

            visitMethodIsStatic = false;
            
            needStatic = NeedMembers.needAll;

            IChain = new List<Node>();

            // IntelliChain can hold nodes of several files; only those whose file name equals
            // moduleName, ignoring case, take part.
            foreach (Node node in context.configInfo.IntelliChain)
            {
                if (string.Compare(node.Location.FileName, moduleName, true, CultureInfo.InvariantCulture) == 0)
                {
                    IChain.Add(node);
                }
            }

            ClassDecl visitClass = null;
            MethodBase methodBase = null;
            st = null;

            // The walk runs from the last node to the first and each match overwrites the earlier
            // one, so for every variable the value left is from the matching node nearest the
            // start of the list.
            for (int i = IChain.Count - 1; i >= 0; i--)
            {
                Node node = IChain[i];

                if (node is MethodBase)
                {
                    methodBase = node as MethodBase;
                    st = methodBase.SymbolTable;
                }

                // An inline property accessor stands for the property's get or set method. The
                // accessor is compared by reference with GetBody, so any accessor that is not the
                // get body is taken as the setter; accessors whose owner is not a PropertyDecl
                // skip the remaining checks for that node.
                if (node is InlineAccessor)
                {
                    PropertyDecl pr = (node as InlineAccessor).MethodOwner as PropertyDecl;

                    if (pr == null)
                        continue;

                    if (pr.GetBody == node)
                    {
                        methodBase = pr.GetMethod;
                    }
                    else
                    {
                        methodBase = pr.SetMethod;
                    }

                    // When the chosen accessor method is null, st keeps the table set by an
                    // earlier node.
                    if (methodBase != null)
                        st = methodBase.SymbolTable;
                }

                if (node is ClassDecl)
                {
                    visitClass = node as ClassDecl;
                    visitDescr = TypeDescriptorManager.GetTypeDescriptor(visitClass);
                }

                if (node is InterfaceDecl)
                {
                    visitDescr = TypeDescriptorManager.GetTypeDescriptor(node as InterfaceDecl);
                }

                // Type declarations and except-on clauses have their own symbol tables, so names
                // declared there resolve at the position.
                if (node is TypeDeclObj)
                {
                    st = (node as TypeDeclObj).SymbolTable;
                }

                if (node is ExceptOnClause)
                {
                    st = (node as ExceptOnClause).SymbolTable;
                }

                if (node is NamespacesDecl)
                {
                    ns = node as NamespacesDecl;
                }
            }

            // With no class or interface in the chain, the class named __Globals, matched ignoring
            // case, in the compile unit named moduleName becomes the scope.
            if (visitDescr == null)
            {
                foreach (CompileUnit cu in context.CompileUnits)
                {
                    if (string.Compare(cu.Name, moduleName, true, CultureInfo.InvariantCulture) == 0)
                    {
                        foreach (NamespacesDecl nsd in cu.NamespacesList)
                        {
                            foreach (ClassDecl cd in nsd.ClassList)
                            {
                                if (string.Compare(cd.Name.ToString(), "__Globals", true, CultureInfo.InvariantCulture) == 0)
                                {
                                    visitClass = cd;
            
                                    visitDescr = TypeDescriptorManager.GetTypeDescriptor(cd);
            
                                    st = cd.SymbolTable;

                                    if (ns == null)
                                    {
                                        ns = nsd;
                                    }

                                    // In this case the result is reported only through VisitDescr
                                    // and the out parameters; the return value is null and no
                                    // fragment is compiled.
                                    return null;
                                }
                            }
                        }

                        // Only the first compile unit whose name matches is searched.
                        break;
                    }
                }
            }

            // A class, a symbol table and a namespace are all needed to place the analysis; for
            // example a position inside a namespace but outside any class leaves visitClass null
            // and yields null.
            if (visitClass == null || st == null || ns == null)
            {
                return null;
            }

            Expr expr = null;

            // As in EvalExp, the fragment gets its own compilation info holding only its text and
            // the program's types.
            CompilationInfo compilInfo = new CompilationInfoMem();

            compilInfo.CompilationConfig.CodeSources.Add(new ExprSourceCode(analysedName));

            AddProgramTypes(context, compilInfo);

            // needMethodGroup is false, so a bare method name comes back as a call and the mapping
            // below reports its return type.
            expr = CompileExpr(analysedName, context, st, visitClass.Name.ToString(), compilInfo, methodBase, false);

            MethodDecl meth = methodBase as MethodDecl;

            if (meth != null)
            {
                // Only a MethodDecl is checked; a constructor or any other method base leaves the
                // flag false.
                visitMethodIsStatic = ((meth.TotalModificators & Modifers.Shared) == Modifers.Shared); 
            }

            // Cleared here whatever path CompileExpr took, including a parse failure that never
            // reaches the semantic pass.
            CompilationInfo.isUtilCall = false;

            FileRange fr = new FileRange(moduleName, position, position);

            // Checks run in this order and the first match returns: casts give their target type,
            // constructor calls the created type, calls and property reads the return type, and
            // fields, constants, locals and parameters their declared type. Static forms are
            // tested before their instance forms.
            if (expr == null)
            {
                return null;
            }

            if (expr is TypeCast)
            {
                return (expr as TypeCast).To;
            }

            if (expr is OPCodeCast)
            {
                return (expr as OPCodeCast).Descriptor;
            }

            if (expr is StaticConstrCall)
            {
                return (expr as StaticConstrCall).Ctor.ObjectType;
            }

            if (expr is ConstrCall)
            {
                return (expr as ConstrCall).Ctor.ObjectType;
            }

            if (expr is StaticCallExpr)
            {
                return (expr as StaticCallExpr).Method.ReturnType();
            }

            if (expr is CallExpr)
            {
                return (expr as CallExpr).Method.ReturnType();
            }

            if (expr is StaticFieldAccessExpr)
            {
                return (expr as StaticFieldAccessExpr).FieldDescriptor.FieldType;
            }

            if (expr is FieldAccessExpr)
            {
                return (expr as FieldAccessExpr).FieldDescriptor.FieldType;
            }

            // A bare type name yields that type with static members only.
            if (expr is TypeAccessExpr)
            {
                needStatic = NeedMembers.needStaticOnly;

                return (expr as TypeAccessExpr).Descriptor;
            }

            if (expr is ConstAccessExpr)
            {
                return (expr as ConstAccessExpr).ConstDescriptor.Type;
            }

            if (expr is LocalAccessExpr)
            {
                return (expr as LocalAccessExpr).LocalDescriptor.Type;
            }

            if (expr is PropertyAccessExpr)
            {
                return (expr as PropertyAccessExpr).PropDesc.ReturnType();
            }

            if (expr is ParamAccessExpr)
            {
                return (expr as ParamAccessExpr).ParamDescriptor.Param.Type;
            }

            // Self yields the enclosing class with instance members only.
            if (expr is SelfExpr)
            {
                needStatic = NeedMembers.needNonStaicOnly;
                
                return TypeDescriptorManager.GetTypeDescriptor(visitClass);
            }

            if (expr is ArrayAccessExpr)
            {
                return (expr as ArrayAccessExpr).Descriptor;
            }

            if (expr is AttrExpr)
            {
                return (expr as AttrExpr).Attrib.AttributeType;
            }

            return null;
        }


        /// <summary>
        /// Resolves analysedName at the position through FindDescriptor with its flag set to true.
        /// Constructor calls are replaced by a CtorList from GetConstructors for the constructor's
        /// name, and property reads by a PropertyList from the getter's declaring type, so the
        /// caller receives those lists instead of the single resolved member.
        /// </summary>
        public static Expr GetExpr(string analysedName, Program context, FileLocation position, string moduleName)
        {
            visitDescr = null;

            FindLocationVisitor vis = new FindLocationVisitor();

            CompilationInfo.isUtilCall = true;

            NamespacesDecl ns;
            SymbolTable st;

            // FindDescriptor fills visitDescr directly through the out parameter.
            Expr expr = vis.FindDescriptor(analysedName, context, position, moduleName, out visitDescr, true, out ns, out st);

            CompilationInfo.isUtilCall = false;

            if (expr is ConstrCall)
            {
                expr = new CtorList() { Ctors = (expr as ConstrCall).Descriptor.GetConstructors(
                    (expr as ConstrCall).Ctor.Name.ToString(), true, 0) };
            }
            

            if (expr is StaticConstrCall)
            {
                expr = new CtorList() { Ctors = (expr as StaticConstrCall).Descriptor.GetConstructors(
                    (expr as StaticConstrCall).Ctor.Name.ToString(), true, 0) };
            }

            if (expr is PropertyAccessExpr)
            {
                // The property list is fetched by name from the type that declares the property's
                // get method.
                expr = new PropertyList() { Prop = (expr as PropertyAccessExpr).PropDesc.
                    GetMethod.DeclaringType.GetPropertys(
                    (expr as PropertyAccessExpr).PropDesc.Name.ToString(), BindingFlags.Default) };
            }

            return expr;
        }

        /// <summary>
        /// Performs the same lookup as GetExpr with the FindDescriptor flag set to false, and
        /// returns the descriptor the expression refers to: the constructor, method, field, type,
        /// constant, local, property or parameter. Self maps to the class the visitor recorded and
        /// an attribute to its attribute type; other kinds, or no expression, give null.
        /// </summary>
        public static Descriptor GetDescriptor(string analysedName, Program context, FileLocation position, string moduleName)
        {
            visitDescr = null;

            FindLocationVisitor vis = new FindLocationVisitor();

            CompilationInfo.isUtilCall = true;

            NamespacesDecl ns;
            SymbolTable st;

            Expr expr = vis.FindDescriptor(analysedName, context, position, moduleName, out visitDescr, false, out ns, out st);

            CompilationInfo.isUtilCall = false;

            FileRange fr = new FileRange(moduleName, position, position);

            if (expr == null)
            {
                return null;
            }

            if (expr is StaticConstrCall)
            {
                return (expr as StaticConstrCall).Ctor;
            }

            if (expr is ConstrCall)
            {
                return (expr as ConstrCall).Ctor;
            }

            if (expr is StaticCallExpr)
            {
                return (expr as StaticCallExpr).Method;
            }

            if (expr is CallExpr)
            {
                return (expr as CallExpr).Method;
            }

            if (expr is StaticFieldAccessExpr)
            {
                return (expr as StaticFieldAccessExpr).FieldDescriptor;
            }

            if (expr is FieldAccessExpr)
            {
                return (expr as FieldAccessExpr).FieldDescriptor;
            }

            if (expr is TypeAccessExpr)
            {
                return (expr as TypeAccessExpr).Descriptor;
            }

            if (expr is ConstAccessExpr)
            {
                return (expr as ConstAccessExpr).ConstDescriptor;
            }

            if (expr is LocalAccessExpr)
            {
                return (expr as LocalAccessExpr).LocalDescriptor;
            }

            if (expr is PropertyAccessExpr)
            {
                return (expr as PropertyAccessExpr).PropDesc;
            }

            if (expr is ParamAccessExpr)
            {
                return (expr as ParamAccessExpr).ParamDescriptor;
            }

            // vis.VisitClass is the class the visitor recorded while resolving, so it must be read
            // from the same visitor instance.
            if (expr is SelfExpr)
            {
                return TypeDescriptorManager.GetTypeDescriptor(vis.VisitClass);
            }
            
            if (expr is AttrExpr)
            {
                return (expr as AttrExpr).Attrib.AttributeType;
            }
            
            return null;
        }

        /// <summary>
        /// Returns the declaration location of whatever analysedName refers to at the position.
        /// Only descriptors with IsInternal set carry a source declaration whose name location is
        /// returned. For other descriptors, for unhandled kinds and when nothing resolves, the
        /// result is the zero-length range at the position itself.
        /// </summary>
        public static FileRange FindDefinition(string analysedName, Program context, FileLocation position, string moduleName)
        {
            FindLocationVisitor vis = new FindLocationVisitor();

            CompilationInfo.isUtilCall = true;

            TypeDescriptor typeDescr;

            NamespacesDecl ns;
            SymbolTable st;

            Expr expr = vis.FindDescriptor(analysedName, context, position, moduleName, out typeDescr, false, out ns, out st);

            CompilationInfo.isUtilCall = false;

            // The fallback range starts and ends at the query position, so a caller can tell that
            // no declaration was found by comparing against the position.
            FileRange fr = new FileRange(moduleName, position, position);

            if (expr == null)
            {
                return fr;
            }

            if (expr is StaticConstrCall)
            {
                if ((expr as StaticConstrCall).Ctor.IsInternal)
                {
                    return ((expr as StaticConstrCall).Ctor.ForeConstructor.Name.Location);
                }
                else
                {
                    return fr;
                }
            }

            if (expr is ConstrCall)
            {
                if ((expr as ConstrCall).Ctor.IsInternal)
                {
                    return ((expr as ConstrCall).Ctor.ForeConstructor.Name.Location);
                }
                else
                {
                    return fr;
                }
            }

            // A namespace is matched by name, ignoring case under the current culture, across the
            // top-level namespace lists of all compile units; the first match wins. With no match,
            // control goes on to the remaining checks and ends at the fallback range.
            if (expr is NamespacesExpr)
            {
                foreach (CompileUnit cu in context.CompileUnits)
                {
                    foreach(NamespacesDecl nsd in cu.NamespacesList)
                    {
                        if (string.Compare(nsd.Name.ToString(), (expr as NamespacesExpr).Name.ToString(), true,
                            CultureInfo.CurrentCulture) == 0)
                        {
                            return nsd.Name.Location;
                        }
                    }
                }
            }

            if (expr is StaticCallExpr)
            {
                if ((expr as StaticCallExpr).Method.IsInternal)
                {
                    return ((expr as StaticCallExpr).Method.ForeMethod.Name.Location);
                }
                else
                {
                    return fr;
                }
            }

            if (expr is CallExpr)
            {
                if ((expr as CallExpr).Method.IsInternal)
                {
                    return ((expr as CallExpr).Method.ForeMethod.Name.Location);
                }
                else
                {
                    return fr;
                }
            }

            if (expr is StaticFieldAccessExpr)
            {
                if ((expr as StaticFieldAccessExpr).FieldDescriptor.IsInternal)
                {
                    return ((expr as StaticFieldAccessExpr).FieldDescriptor.ForeField.Name.Location);
                }
                else
                {
                    return fr;
                }
            }

            if (expr is FieldAccessExpr)
            {
                if ((expr as FieldAccessExpr).FieldDescriptor.IsInternal)
                {
                    return ((expr as FieldAccessExpr).FieldDescriptor.ForeField.Name.Location);
                }
                else
                {
                    return fr;
                }
            }

            // The location of a type is the name of its declaration.
            if (expr is TypeAccessExpr)
            {
                if ((expr as TypeAccessExpr).Descriptor.IsInternal)
                {
                    return ((expr as TypeAccessExpr).Descriptor.ForeType.Name.Location);
                }
                else
                {
                    return fr;
                }
            }

            if (expr is ConstAccessExpr)
            {
                if ((expr as ConstAccessExpr).ConstDescriptor.IsInternal)
                {
                    return ((expr as ConstAccessExpr).ConstDescriptor.ForeLocal.Name.Location);
                }
                else
                {
                    return fr;
                }
            }

            if (expr is LocalAccessExpr)
            {
                if ((expr as LocalAccessExpr).LocalDescriptor.IsInternal)
                {
                    return ((expr as LocalAccessExpr).LocalDescriptor.ForeLocal.Name.Location);
                }
                else
                {
                    return fr;
                }
            }

            if (expr is PropertyAccessExpr)
            {
                if ((expr as PropertyAccessExpr).PropDesc.IsInternal)
                {
                    return ((expr as PropertyAccessExpr).PropDesc.ForeProperty.Name.Location);
                }
                else
                {
                    return fr;
                }
            }

            if (expr is ParamAccessExpr)
            {
                if ((expr as ParamAccessExpr).ParamDescriptor.IsInternal)
                {
                    // A parameter's location is that of its declared name.
                    return ((expr as ParamAccessExpr).ParamDescriptor.Param.ParamName.Location);
                }
                else
                {
                    return fr;
                }
            }

            return fr;
        }

        /// <summary>
        /// Runs the semantic visitor over a parsed expression statement and returns the resolved
        /// left value. className is looked up in the program's symbol table, and the text before
        /// its last dot names the namespace to find in the compile unit that declares the class.
        /// When that namespace is found, the visitor is placed in the class, method and namespace
        /// scope with the given method symbol table before it runs. Semantic errors come back as an
        /// ErrorExpr holding the localized message.
        /// </summary>
        private static Expr SymantecAnalysisExpr(ExprStmt stmt, Program context, SymbolTable table, string className, CompilationInfo compilInfo, bool resolveAsConst, MethodBase method, bool needMethodGroup)
        {
            SemanticVisitor vis = new SemanticVisitor(compilInfo);

            Expr expr;

            compilInfo.CompilationResult.ProgramAst = context;

            string name = (string) className.Clone();

            // For "A.B.C", dot is 3, and below name becomes "A.B"; with no dot the namespace name
            // is empty.
            int dot = name.LastIndexOf('.');

            // The full class name is looked up before trimming; with no match the analysis is
            // abandoned and null is returned.
            IList<IdentifierItem> list = context.SymbolTable.LookUp(name);

            if (list == null || list.Count == 0)
            {
                return null;
            }

            // The first entry is taken as the class; the cast gives null when its declaration is
            // not a ClassDecl.
            ClassDecl cd = (list[0].Type as TypeDescriptor).ForeType as ClassDecl;

            NamespacesDecl nsd = null;

            if (dot != -1)
            {
                name = name.Remove(dot);
            }
            else
            {
                name = "";
            }

            // Only the compile unit whose name equals the class's file name is searched. A direct
            // name match ends the scan of that unit's namespaces. A child match records the parent
            // namespace and ends only the scan of that namespace's children, so a later namespace
            // in the list can still replace it.
            foreach (CompileUnit cu in context.CompileUnits)
            {
                if (string.Compare(cu.Name.ToString(), cd.Location.FileName, true, CultureInfo.InvariantCulture) == 0)
                {
                    foreach (NamespacesDecl tnsd in cu.NamespacesList)
                    {
                        if (string.Compare(tnsd.Name.ToString(), name, true, CultureInfo.InvariantCulture) == 0)
                        {
                            nsd = tnsd;
                            break;
                        }

                        foreach (NamespacesDecl chaild in tnsd.ChildNamespaces)
                        {
                            if (string.Compare(chaild.Name.ToString(), name, true, CultureInfo.InvariantCulture) == 0)
                            {
                                nsd = tnsd;
                                break;
                            }
                        }
                    }
                }
            }

            // Without a matching namespace the visitor runs with none of this scope set.
            if (nsd != null)
            {
                vis.CurrentNamespace = nsd;

                vis.currentMethod = method;

                vis.VisitClass = cd;

                vis.CurrentClass = cd;

                vis.CurrentType = cd;

                vis.MethodSymbolTable = table;

                vis.SymbolTable = cd.SymbolTable;

                compilInfo.Resolver.SetNameSpace(nsd);

                // The resolver is refreshed with the program's whole symbol table so names from
                // the analysed program are visible to the fragment.
                CompilationInfo.isUtilCall = true;

                compilInfo.Resolver.UpdateSymbolTable(context.SymbolTable);

                vis.isEvaluator = true;

                if (resolveAsConst)
                {
                    vis.constResolve = true;
                }
                else
                {
                    vis.constResolve = false;
                }
            }

            try
            {
                CompilationInfo.isUtilCall = true;

                vis.nextCall = true;

                stmt.Accept(vis);

                CompilationInfo.isUtilCall = false;

                // The visitor stores the resolved expression back into the statement's LValue.
                expr = stmt.LValue;

                // When no method group is wanted, the group's first method becomes a call: an
                // instance call if it is not shared, otherwise a static call on the group's left
                // side with an empty argument list. Other overloads in the group are ignored.
                if ((expr is MethodGroup) && !needMethodGroup)
                {
                    MethodGroup gr = expr as MethodGroup;

                    if (!gr.Methods[0].IsShared())
                        expr = new CallExpr(gr.Methods[0]);
                    else
                        expr = new StaticCallExpr( gr.Left, gr.Methods[0], 
                            new ExprCommaList( new List<Expr>() ) );
                }
            }
            catch (Semantic.ErrorMessageException e)
            {
                // The flag is lowered here too because the exception skips the reset inside the
                // try block.
                CompilationInfo.isUtilCall = false;

                System.Resources.ResourceManager rm = new System.Resources.ResourceManager("Dorlalix.Fore.Message.Messages", typeof(Dorlalix.Fore.Message.Messages).Assembly);

                string message = rm.GetString("ErrorInExpr") + " " + rm.GetString(e.Message);

                string formatted;

                // The exception's message is a resource key prefixed with the ErrorInExpr text.
                // Without parameters an empty argument array is passed, so placeholders in that
                // text would make string.Format throw a FormatException.
                if (e.MessageParams != null)
                {
                    formatted = string.Format(CultureInfo.CurrentCulture, message, e.MessageParams);
                }
                else
                {
                    formatted = string.Format(CultureInfo.CurrentCulture, message, new object[] { });
                }

                // The error text travels as a string literal whose constant value is the same
                // text.
                StringLiter str = new StringLiter(formatted);

                str.ConstantValue = formatted;

                ErrorExpr err = new ErrorExpr();

                err.StrLiter = str;

                expr = err;

                // A null descriptor marks the error result as having no type.
                expr.Descriptor = null;
            }

            return expr;
        }

        /// <summary>
        /// Uses the method's own symbol table, so method must not be null.
        /// </summary>
        public static Expr CompileExpr(string analysedExpr, Program context, MethodBase method, string className, CompilationInfo compilInfo)
        {
            return CompileExpr(analysedExpr, context, method, method.SymbolTable, className, compilInfo);
        }

        /// <summary>
        /// Reads exactly one statement from the compilation info's sources and analyses it with
        /// method-group collapsing on. Parse exceptions propagate to the caller, and the text is
        /// expected to parse as an expression statement.
        /// </summary>
        public static Expr CompileExpr(string analysedExpr, Program context, MethodBase method, SymbolTable sTable, string className, CompilationInfo compilInfo)
        {
            Parser parser = new Parser(compilInfo);

            parser.ParseInit();

            ExprStmt stmt = parser.ReadStatement() as ExprStmt;

            stmt.LValue = SymantecAnalysisExpr(stmt, context, sTable, className, compilInfo, false, method, false);

            return stmt.LValue;
        }

        /// <summary>
        /// Tolerant variant used by FindObjectDescriptor: any parse exception, or a statement that
        /// is not an expression statement, yields null instead of throwing. needMethodGroup is
        /// passed on so that a bare method name can stay a group.
        /// </summary>
        public static Expr CompileExpr(string analysedExpr, Program context, SymbolTable table, string className, 
            CompilationInfo compilInfo, MethodBase method, bool needMethodGroup)
        {
            Parser parser = new Parser(compilInfo);

            parser.ParseInit();

            ExprStmt stmt;

            try
            {
                stmt = parser.ReadStatement() as ExprStmt;
            }
            catch (Exception)
            {
                stmt = null;
            }

            if (stmt == null)
            {
                return null;
            }

            stmt.LValue = SymantecAnalysisExpr(stmt, context, table, className, compilInfo, false, method, needMethodGroup);

            return stmt.LValue;
        }

        /// <summary>
        /// Chooses a member of className by exact parameter types. Each name in types is resolved
        /// to a TypeDescriptor, or null when the name is null or unknown. Methods are looked up
        /// under analysedMethodName, which holds className, and constructors under methodName.
        /// className must resolve in the program's symbol table because its first entry is indexed
        /// directly.
        /// </summary>
        public static MethodBase FindMethodBase(string methodName, Program context, IList<string> types, string className)
        {
            string analysedMethodName = (string)className.Clone();

            IList<IdentifierItem> list = context.SymbolTable.LookUp(analysedMethodName);

            ClassDecl classDecl = (list[0].Type as TypeDescriptor).ForeType as ClassDecl;

            // Positions in paramTypes follow types, so a null keeps its place and is compared like
            // any other entry.
            TypeDescriptor[] paramTypes = new TypeDescriptor[types.Count];

            for (int i = 0; i < types.Count; i++)
            {
                IList<IdentifierItem> list1 = types[i] != null ? context.SymbolTable.LookUp(types[i]) : null;

                paramTypes[i] = (list1 != null && list1.Count > 0) ? list1[0].Type as TypeDescriptor : null;
            }
            
            TypeDescriptor classDescr = new TypeDescriptor(classDecl);

            IList<MethodDescriptor> methods = classDescr.GetMethods(analysedMethodName, false, Modifers.None);

            MethodDescriptor[] accMeth = null;

            accMeth = AcceptableMethods(paramTypes, methods);

            // Exactly one method match is required; none or several fall through to the
            // constructor search.
            if (accMeth.Length == 1)
            {
                return accMeth[0].ForeMethod;
            }

            IList<ConstructorDescriptor> ctors = classDescr.GetConstructors(methodName, false, Modifers.None);

            ConstructorDescriptor[] accCtors = AcceptableConstructors(paramTypes, ctors);

            // When no named constructor matches and className equals methodName in upper case,
            // every constructor is tried; for example className "MYCLASS" with methodName
            // "MyClass" triggers the retry. accCtors is never null here because
            // AcceptableConstructors returns an array.
            if (accCtors == null || ((accCtors.Length == 0) && analysedMethodName.Equals(
                methodName.ToString().ToUpper(CultureInfo.InvariantCulture))))
            {
                ctors = classDescr.GetAllConstructors;

                accCtors = AcceptableConstructors(paramTypes, ctors);
            }

            // Zero or several constructor matches both give null, so an ambiguous call selects
            // nothing.
            if (accCtors == null || accCtors.Length == 0)
            {
                return null;
            }

            if (accCtors.Length == 1)
            {
                return accCtors[0].ForeConstructor;
            }

            return null;
        }

        /// <summary>
        /// Keeps methods with no more parameters than given types whose parameter types equal the
        /// given ones, compared with != at each position. Every position of types is checked
        /// through ParamType, including positions past the method's own parameter count, and a null
        /// from ParamType rejects the method. With no types given, only parameterless methods are
        /// kept.
        /// </summary>
        private static MethodDescriptor[] AcceptableMethods(TypeDescriptor[] types, IList<MethodDescriptor> methods)
        {
            List<MethodDescriptor> meths = new List<MethodDescriptor>();

            foreach (MethodDescriptor md in methods)
            {
                if (md.ParametersCount <= types.Length)
                {
                    if ((types.Length == 0) && (md.ParametersCount == 0))
                    {
                        meths.Add(md);
                    }
                    else
                    {
                        bool added = true;

                        for (int i = 0; i < types.Length; i++ )
                        {
                            TypeDescriptor td = md.ParamType(i);

                            if (td == null || td != types[i])
                            {
                                added = false;
                                break;
                            }
                        }

                        if (added)
                        {
                            meths.Add(md);
                        }
                    }
                }
            }
            return meths.ToArray();
        }

        /// <summary>
        /// Applies the same matching as AcceptableMethods after skipping private constructors, and
        /// additionally skips parameterless constructors when types are given.
        /// </summary>
        private static ConstructorDescriptor[] AcceptableConstructors(TypeDescriptor[] types, IList<ConstructorDescriptor> ctors)
        {
            List<ConstructorDescriptor> accCtors = new List<ConstructorDescriptor>();

            foreach (ConstructorDescriptor cd in ctors)
            {
                // CLR constructors are judged by their reflection attributes and source-declared
                // ones by their modifiers.
                if (cd.IsSystem)
                {
                    // Access values in MethodAttributes share bits, so this mask test also matches
                    // Assembly (3) and FamORAssem (5), not only Private (1).
                    if ((cd.ClrConstructor.Attributes & MethodAttributes.Private) == MethodAttributes.Private)
                    {
                        continue;
                    }
                }
                else
                {
                    if ((cd.ForeConstructor.TotalModificators & Modifers.Private) == Modifers.Private)
                    {
                        continue;
                    }
                }

                int ncd = cd.ParametersCount;
                if (ncd <= types.Length)
                {
                    // Without this check a parameterless constructor would be tested against every
                    // given type through ParamType.
                    if ((ncd == 0 && types.Length > 0))
                    {
                        continue;
                    }

                    if (types.Length == 0 && ncd == 0)
                    {
                        accCtors.Add(cd);
                    }
                    else
                    {
                        bool added = true;

                        for (int i = 0; i < types.Length; i++)
                        {
                            TypeDescriptor td = cd.ParamType(i);

                            if (td == null || td != types[i])
                            {
                                added = false;
                                break;
                            }
                        }

                        if (added)
                        {
                            accCtors.Add(cd);
                        }
                    }
                }
            }
            return accCtors.ToArray();
        }

        /// <summary>
        /// Finds the member of className whose line span contains position.Line in the file
        /// moduleName. Methods of the class come first, then methods of its partial types, then
        /// constructors, and the first hit wins. Only lines are compared, so the column is ignored
        /// and the first member whose span covers the line is returned.
        /// </summary>
        public static MethodBase FindMethodBase(FileLocation position, string moduleName, string className, Program context)
        {
            IList<IdentifierItem> list = context.SymbolTable.LookUp(className);

            if (list == null || list.Count == 0)
            {
                return null;
            }

            ClassDecl cd = (list[0].Type as TypeDescriptor).ForeType as ClassDecl;

            foreach (MethodDecl method in cd.MethodList)
            {
                if (method.MethodStartLocation.Begin.Line <= position.Line && method.MethodEndLocation.Begin.Line >= position.Line)
                {
                    // The file name is compared with ==, which is ordinal and case-sensitive,
                    // unlike the case-insensitive name comparisons elsewhere in this class.
                    if (method.MethodStartLocation.FileName == moduleName)
                    {
                        return method;
                    }
                }
            }

            // Methods declared in other parts of a partial class are searched next, and entries
            // that are not ClassDecl are skipped.
            foreach (TypeDeclObj tdo in cd.PartialTypes)
            {
                ClassDecl pcd = tdo as ClassDecl;

                if (pcd != null)
                {
                    foreach (MethodDecl method in pcd.MethodList)
                    {
                        if (method.MethodStartLocation.Begin.Line <= position.Line && method.MethodEndLocation.Begin.Line >= position.Line)
                        {
                            if (method.MethodStartLocation.FileName == moduleName)
                            {
                                return method;
                            }
                        }
                    }
                }
            }

            // Constructors are searched only in the class itself, not in its partial types.
            foreach (ConstructorDecl ctor in cd.ConstructorList)
            {
                if (ctor.MethodStartLocation.Begin.Line <= position.Line && ctor.MethodEndLocation.Begin.Line >= position.Line)
                {
                    if (ctor.MethodStartLocation.FileName == moduleName)
                    {
                        return ctor;
                    }
                }
            }

            return null;
        }
    }
}
