/*
 * Runs the semantic checks for constants, classes and methods, recording problems in
 * compilationInfo as it walks the tree. Visit(ClassDecl) makes a class current through visitClass,
 * currentType and currentClass, then visits its parts in a fixed order: enums, partial-part base
 * lists, attributes, constants, fields, properties, methods, events and constructors. After that
 * it runs the class-wide rules and clears those fields. Visit(ConstDecl) and Visit(MethodDecl)
 * read those fields, so they expect to run inside a class visit. Visit(MethodDecl) links each
 * method to the base or interface methods it overrides, hides or implements, then checks its body
 * for return values and out-parameter initialization through CurrentContext.ParamInitialized,
 * which CheckParamsSet scans.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using System.Reflection;
using Dorlalix.Fore.Semantic.Rules;
using System.Globalization;

namespace Dorlalix.Fore.Semantic
{
    public partial class SemanticVisitor : AbstractAstVisitor, IContextCloning
    {
        #region Top-level declarations

        /// <summary>
        /// Checks one class constant: its modifiers and attributes, resolving its value and taking
        /// its type from the value, then checking that it is no more visible than any field or enum
        /// member it refers to. Failures thrown from here end the visit and are turned into error
        /// messages by the constant loop in Visit(ClassDecl).
        /// </summary>
        public override void Visit(ConstDecl node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // A constant belongs to the class, not to a method, so any method left current by an
            // earlier visit is cleared before the value is resolved.
            this.currentMethod = null;

            // currentClass must already be set, which Visit(ClassDecl) does before its constant
            // loop; an abstract constant is only rejected when the class itself is not abstract.
            if ((this.currentClass.TotalModifers & Modifers.Abstract) != Modifers.Abstract
                && (node.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
            {
                throw new ErrorMessageException("AbstractUsing", node.Location, node, node.Name.OriginalValue);
            }

            // Attributes are visited only when HasNoDuplicates accepts the list; an attribute
            // written without an explicit target is treated as applying to a field.
            if (HasNoDuplicates(node.Attributes))
            {
                foreach (AttribDecl attr in node.Attributes)
                {
                    if (attr.Target == Targets.None)
                    {
                        attr.Target = Targets.Field;
                    }

                    attr.Accept(this);
                }
            }

            // Without an initializer there is nothing to resolve, so the constant is rejected
            // before ResolveAsConstant is reached.
            if (node.ConstValue == null)
            {
                throw new ErrorMessageException("RValueRequired", node.Location, node);
            }

            this.isFieldResolve = true; //чтобы запрещать намеренно выявлять приватные поля с помощью полей-констант (PG123184).
            // ResolveAsConstant returns the resolved expression, which replaces the original node,
            // and the constant's type is then taken from that resolved value's descriptor.
            node.ConstValue = this.ResolveAsConstant(node.ConstValue);
            this.isFieldResolve = false;
            node.VarType = node.ConstValue.Descriptor;
            // When the value names another field or enum member, the four branches below pick the
            // visibility of the referenced item and pass the pair to TestModifiersConstriction; a
            // false result records WrongVisibilityField. For example, a constant referring to a
            // member of an external type without the Public flag is compared against Protected.
            if (node.ConstValue is FieldAccessExpr)
            {
                FieldAccessExpr a = node.ConstValue as FieldAccessExpr;
                // Protected is the assumed visibility of the referenced item unless a branch below
                // raises it to Public or replaces it with an enum type's own modifiers.
                Modifers foreType = Modifers.Protected;
                if (a.FieldDescriptor.EnumMember == null)
                {
                    // A field declared in this language is compared using its own total modifiers
                    // directly, so foreType is not used on this path.
                    if (a.ConstantType.IsInternal)
                    {
                        if (!MemberResolveVisitor.TestModifiersConstriction(node.TotalModificators, a.FieldDescriptor.ForeField.TotalModificators,
                                                                            visitClass, visitInterface))
                        {
                            compilationInfo.AddErrorMessage("WrongVisibilityField", node.Location, a.FieldDescriptor.ForeField.Name.ToString());
                        }
                    }
                    else
                    {
                        // For a field of an external CLR type, only the Public flag of the type's
                        // attributes is tested; anything else keeps the Protected default.
                        if ((a.ConstantType.ClrType.Attributes & TypeAttributes.Public) == TypeAttributes.Public)
                            foreType = Modifers.Public;
                        if (!MemberResolveVisitor.TestModifiersConstriction(node.TotalModificators, foreType, visitClass, visitInterface))
                        {
                            compilationInfo.AddErrorMessage("WrongVisibilityField", node.Location, a.ConstantType.ClrType.Name.ToString());
                        }
                    }
                }
                else
                {
                    if (a.ConstantType.IsInternal)
                    {
                        // For a member of an enum declared in this language, the enum type's
                        // modifiers replace the default only when they are not None.
                        if (a.FieldDescriptor.EnumMember.TypeDescriptor.ForeType.TotalModifers != Modifers.None)
                            foreType = a.FieldDescriptor.EnumMember.TypeDescriptor.ForeType.TotalModifers;
                        if (!MemberResolveVisitor.TestModifiersConstriction(node.TotalModificators, foreType, visitClass, visitInterface))
                        {
                            compilationInfo.AddErrorMessage("WrongVisibilityField", node.Location, a.FieldDescriptor.EnumMember.TypeDescriptor.ForeType.Name.ToString());
                        }
                    }
                    else
                    {
                        // For an external enum, the enum's CLR type attributes decide between
                        // Public and the Protected default.
                        if ((a.FieldDescriptor.EnumMember.TypeDescriptor.ClrType.Attributes & TypeAttributes.Public) == TypeAttributes.Public)
                            foreType = Modifers.Public;
                        if (!MemberResolveVisitor.TestModifiersConstriction(node.TotalModificators, foreType, visitClass, visitInterface))
                        {
                            compilationInfo.AddErrorMessage("WrongVisibilityField", node.Location, a.FieldDescriptor.EnumMember.TypeDescriptor.Name.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The order of steps matters: constants are resolved before the inheritance and
        /// member-uniqueness checks, and the class-wide rules run only after every member has been
        /// visited.
        /// </summary>
        public override void Visit(ClassDecl node)
        {
            // Nested enums are visited before this class becomes the current one.
            foreach (EnumDecl enumDecl in node.EnumList)
            {
                enumDecl.Accept(this);
            }          
            
            // These three fields tell the member visits which class they are in, and they stay set
            // until the end of this method.
            this.visitClass = node;
            this.currentType = node;
            this.currentClass = node;

            // For a partial class, entries of each part's base list from index 1 on are appended
            // to this node's list when not already present; index 0 is left alone. Example: node
            // [Base, IA] and part [Base, IB, IA] give node [Base, IA, IB]. The inner bound reads
            // the growing count, so a repeat within one part is also skipped.
            if ((node.TotalModifers & Modifers.Partial) == Modifers.Partial)
            {
                new PartialTypesValidityRule().ApplyRule(this.compilationInfo, node);

                foreach (ClassDecl partialClass in node.PartialTypes)
                {
                    for (int i = 1; i < partialClass.BaseList.Count; i++)
                    {
                        bool presentInInterace = false;

                        for (int j = 1; j < node.BaseList.Count; j++)
                        {
                            if (node.BaseList[j].Equals(partialClass.BaseList[i]))
                            {
                                presentInInterace = true;
                                break;
                            }
                        }

                        if (!presentInInterace)
                        {
                            node.BaseList.Add(partialClass.BaseList[i]);
                        }
                    }
                }

                // Every part is given the same merged list object, so all parts see one base list
                // from here on.
                foreach (ClassDecl partialClass in node.PartialTypes)
                {
                    partialClass.BaseList = node.BaseList;
                }
            }

            // Class attributes without an explicit target default to the type target.
            if (HasNoDuplicates(node.Attributes))
            {
                foreach (AttribDecl attr in node.Attributes)
                {
                    if (attr.Target == Targets.None)
                    {
                        attr.Target = Targets.Type;
                    }

                    attr.Accept(this);
                }
            }

            // Each constant is visited in its own try, so a thrown error for one constant is
            // recorded and the rest are still checked.
            foreach (Dorlalix.Fore.Ast.ConstDecl constNode in node.ConstantList)
            {
                try
                {
                    constNode.Accept(this);
                }
                catch (ErrorMessageException ex)
                {
                    this.compilationInfo.AddErrorMessage(ex.Message, ex.Location, ex.Node, ex.MessageParams);
                }
            }

            this.CheckSingleInheritance(node, node.BaseList);

            new UniqueMembersRule().ApplyRule(this.compilationInfo, node);

             this.CheckScopeReducing(node);

            // Fields use the same catch-and-record pattern; properties, methods, events and
            // constructors below are visited without a catch here.
            foreach (FieldDecl constNode in node.FieldList)
            {
                try
                {
                    constNode.Accept(this);
                }
                catch (ErrorMessageException ex)
                {
                    this.compilationInfo.AddErrorMessage(ex.Message, ex.Location, ex.Node, ex.MessageParams);
                }
            }

            foreach (PropertyDecl node2 in node.PropertyList)
            {
                node2.Accept(this);
            }

            foreach (MethodDecl node2 in node.MethodList)
            {
                node2.Accept(this);
            }

            foreach (EventDecl node2 in node.EventList)
            {
                node2.Accept(this);
            }

            foreach (ConstructorDecl node2 in node.ConstructorList)
            {
                node2.Accept(this);
            }

            // The class-wide rules run only after every member has been visited.
            var methodImplement = new MethodImplementRule();
            methodImplement.ApplyRule(this.compilationInfo, node);

            var newModifier = new NewModifierRule();
            newModifier.ApplyRule(this.compilationInfo, node);

            AbstractMethodHidingRule.ApplyRule(this.compilationInfo, node);

            // Clearing the fields keeps the next declaration visited from seeing this class as
            // current.
            this.visitClass = null;
            this.currentType = null;
            this.currentClass = null;
        }

        /// <summary>
        /// Генерирует типы параметров для метода, аксессором которого является свойство node
        /// </summary>
        /// <param name="node">Свойство, для метода аксессора которого генерируются параметры</param>
        /// <param name="isSet">Метод аксессор SetStatement?</param>
        /// <returns></returns>
        IList<Param> generatePropParams(PropertyDecl node, bool isSet)
        {
            // Builds the accessor parameter list in a fixed order: the property's indexer
            // variables first, then, for a setter only, a trailing VALUE parameter typed as the
            // property's return type. Example: an indexed property taking i of Integer and
            // returning String gives (i) for the getter and (i, VALUE of String) for the setter.
            IList<Param> result = new List<Param>();
            if (node.Indexers.Count > 0)
            {
                foreach (VarDecl indexer in node.Indexers)
                {
                    result.Add(new Param(indexer.Name, indexer.VarType, ParamModifier.None));
                }
            }
            if (isSet)
            {
                Param newValue = new Param();
                newValue.ParamName = new Identifier("VALUE", node.Location);
                newValue.Type = node.RetType;
                result.Add(newValue);
            }
            return result;
        }


        public override void Visit(MethodDecl node)
        {
            // The try covers every check up to the end of the body walk; a thrown
            // ErrorMessageException becomes an error message, and the new-keyword handling after
            // the catch still runs.
            try
            {
                string nodeName = node.Name.ToString();

                // An ordinary method named set_X or get_X, compared case-insensitively, may clash
                // with the accessor of a property X in the same type; a clash is reported when the
                // parameter types match position by position.
                if (!node.IsProperty)
                {
                    if (nodeName.StartsWith("set_", true, CultureInfo.InvariantCulture)
                        || nodeName.StartsWith("get_", true, CultureInfo.InvariantCulture))
                    {
                        // In a class the current class supplies the property list; otherwise the
                        // interface being visited does.
                        TypeDeclObj decl = this.currentClass ?? visitInterface as TypeDeclObj;

                        foreach (PropertyDecl propDeclNode in decl.PropertyList)
                        {
                            // EndsWith is only a quick filter; the exact set_ or get_ name
                            // comparison follows.
                            if (nodeName.EndsWith(propDeclNode.Name.ToString(), true, CultureInfo.InvariantCulture))
                            {
                                if (nodeName.Equals("set_" + propDeclNode.Name.ToString(), StringComparison.InvariantCultureIgnoreCase)
                                    && !node.IsProperty
                                    && propDeclNode.SetMethod != null)
                                {
                                    IList<Param> pa1 = propDeclNode.SetMethod.Parameters;
                                    IList<Param> pa2 = node.Parameters;

                                    // Different parameter counts cannot clash, so the search moves
                                    // to the next property.
                                    if (pa1.Count != pa2.Count)
                                        continue;

                                    // Two empty parameter lists always clash. Example: method
                                    // get_Size() beside a property Size whose getter takes no
                                    // parameters reports DoublingSysMethod.
                                    if (pa2.Count == 0 && pa1.Count == 0)
                                    {
                                        compilationInfo.AddErrorMessage("DoublingSysMethod", node.Location);
                                        break;
                                    }

                                    bool match = true;

                                    // The first type mismatch clears match, and the search moves
                                    // on to the next property.
                                    for (int index = 0; index < pa1.Count; index++)
                                    {
                                        TypeDescriptor t1 = pa2[index].Type;
                                        TypeDescriptor t2 = pa1[index].Type;

                                        if (!t2.Equals(t1))
                                        {
                                            match = false;
                                            break;
                                        }
                                    }

                                    if (!match)
                                        continue;

                                    // The loop stops at the first clash, so a method gets at most
                                    // one DoublingSysMethod message.
                                    compilationInfo.AddErrorMessage("DoublingSysMethod", node.Location);
                                    break;
                                }
                                else if (nodeName.Equals("get_" + propDeclNode.Name.ToString(), StringComparison.InvariantCultureIgnoreCase)
                                         && !node.IsProperty
                                         && propDeclNode.GetMethod != null)
                                {
                                    // The getter case repeats the setter check against GetMethod's
                                    // parameters.
                                    IList<Param> pa1 = propDeclNode.GetMethod.Parameters;
                                    IList<Param> pa2 = node.Parameters;

                                    if (pa1.Count != pa2.Count)
                                        continue;

                                    if (pa2.Count == 0 && pa1.Count == 0)
                                    {
                                        compilationInfo.AddErrorMessage("DoublingSysMethod", node.Location);
                                        break;
                                    }

                                    bool match = true;

                                    for (int index = 0; index < pa1.Count; index++)
                                    {
                                        TypeDescriptor t1 = pa2[index].Type;
                                        TypeDescriptor t2 = pa1[index].Type;

                                        if (!t2.Equals(t1))
                                        {
                                            match = false;
                                            break;
                                        }
                                    }

                                    if (!match)
                                        continue;

                                    compilationInfo.AddErrorMessage("DoublingSysMethod", node.Location);
                                    break;
                                }
                            }
                        }
                    }
                }

                // An abstract method in a non-abstract type is reported unless its name,
                // upper-cased and stripped of an ADD_ or REMOVE_ prefix, is a key in
                // errorDelegates. Example: add_Changed becomes CHANGED before the lookup.
                if (this.currentType != null
                    && (this.currentType.TotalModifers & Modifers.Abstract) != Modifers.Abstract
                    && (node.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
                {
                    string name = node.Name.ToString().ToUpper(CultureInfo.InvariantCulture);

                    if (name.StartsWith("ADD_"))
                    {
                        name = name.Remove(0, 4);
                    }
                    else if (name.StartsWith("REMOVE_"))
                    {
                        name = name.Remove(0, 7);
                    }

                    if (!this.errorDelegates.ContainsKey(name))
                    {
                        this.compilationInfo.AddErrorMessage("AbstractUsing", node.Location, node.Name.OriginalValue);
                    }
                }

                // Abstract always implies Virtual from here on.
                if ((node.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
                {
                    node.TotalModificators |= Modifers.Virtual;
                }

                // Method attributes without an explicit target default to the method target.
                if (HasNoDuplicates(node.Attributes))
                {
                    foreach (AttribDecl attr in node.Attributes)
                    {
                        if (attr.Target == Targets.None)
                        {
                            attr.Target = Targets.Method;
                        }

                        attr.Accept(this);
                    }
                }

                // ParamInitialized holds one flag per slot: a leading true entry only for
                // non-Shared methods, then one entry per parameter that is false only for Out
                // parameters. Example: an instance method (a, out b) starts as [true, true,
                // false]; any entry still false after the body visit makes CheckParamsSet fail.
                this.CurrentContext.ParamInitialized = new List<bool>();
                if ((node.TotalModificators & Modifers.Shared) != Modifers.Shared)
                    this.CurrentContext.ParamInitialized.Add(true);
                foreach (Param var in node.Parameters)
                {
                    var.Accept(this);
                    CurrentContext.ParamInitialized.Add(var.Modifier != ParamModifier.Out);
                }

                // The method's symbol table and currentMethod are set before its local variables
                // are visited, and each local is checked in its own try.
                this.methodSymbolTable = node.SymbolTable;
                this.currentMethod = node;

                foreach (VarDecl var in node.LocalVariables)
                {
                    try
                    {
                        var.Accept(this);
                    }
                    catch (ErrorMessageException ex)
                    {
                        this.compilationInfo.AddErrorMessage(ex.Message, ex.Location, ex.Node, ex.MessageParams);
                    }
                }
                ClassDecl cl = (ClassDecl)this.currentType;
                InterfaceDecl intf = this.visitInterface as InterfaceDecl;
                //Обработка ключевого слова overload. Если прямо заявлено о полиморфном методе, 
                //ищем метод с такими же параметрами и типом возврата в родительском классе
                //Если же явного указания о том, что метод является полиморфным, сделано не было, в случае наличия в 
                //родительском методе метода с такой же сигнатурой выписываем warning.
                List<TypeDescriptor> typeList = new List<TypeDescriptor>();

                // The parameter types, in declaration order, form the signature used by every base
                // and interface lookup below.
                foreach (Param p in node.Parameters)
                {
                    typeList.Add(p.Type);
                }

                //Если есть '.', то это метод, определенный в интерфейсе

                if (node.Name.Text.IndexOf('.') != -1)
                {
                    // A dotted name marks an explicit interface implementation.
                    node.IsInterfaceMethod = true;

                    //Разбиваем на имя интерфейса и имя метода
                    LongName intfLongName = new LongName(new string[] { node.Name.Text });
                    // Names is read from the end: the last entry is the method name, and the one
                    // before it is the interface name used in messages. Removing the last entry
                    // leaves the interface's long name for the lookup.
                    string mthdName = intfLongName.Names[intfLongName.Names.Count - 1];
                    string intfName = intfLongName.Names[intfLongName.Names.Count - 2];
                    intfLongName.Names.RemoveAt(intfLongName.Names.Count - 1);

                    List<TypeDescriptor> inList = new List<TypeDescriptor>();
                    TypeDescriptor intfRef = null;

                    // Each base list entry is searched for the named interface; more than one hit
                    // is reported as ambiguous, and no hit is reported as IdentifierNotFound.
                    foreach (TypeDescriptor intfTD in cl.BaseList)
                    {
                        intfRef = intfTD.FindInterfaceByLongName(intfLongName);

                        if (intfRef != null)
                        {
                            inList.Add(intfRef);
                        }
                    }

                    if (inList.Count > 1)
                    {
                        this.compilationInfo.AddErrorMessage(
                            "InterfaceNameAmbiguity", node.Location, node, intfLongName.ToString());
                    }
                    else if (inList.Count == 1)
                    {
                        intfRef = inList[0];
                    }
                    else
                    {
                        intfRef = null;
                    }

                    if (intfRef == null)
                    {
                        this.compilationInfo.AddErrorMessage("IdentifierNotFound", node.Location, node, intfLongName.ToString());
                    }
                    else //Ищем метод в наследнике интерфейса
                    {
                        MethodDescriptor intfMthd = null;

                        // In a util call the search also admits Private methods.
                        if (CompilationInfo.isUtilCall)
                        {
                            intfMthd = intfRef.GetMethod(mthdName, typeList.ToArray(), false, Modifers.Public | Modifers.Protected |
                                                                                          Modifers.Private | Modifers.Friend | Modifers.ProtectedFrend);
                        }
                        else
                        {
                        intfMthd = intfRef.GetMethod(mthdName, typeList.ToArray(), false, Modifers.Public | Modifers.Protected |
                                                                                          Modifers.Friend | Modifers.ProtectedFrend);
                        }
                        if (intfMthd == null)
                        {
                            this.compilationInfo.AddErrorMessage("MethodNotFoundInInterface", node.Location, node, mthdName, intfName);
                        }
                        else
                        {
                            // The interface method is recorded once, and the implementing method
                            // is made Virtual.
                            if (node.ImplementMethods.IndexOf(intfMthd) < 0)
                                node.ImplementMethods.Add(intfMthd);

                            //спец проверка на модификаторы метода реализующего метод интерфейса не нужна
                            node.TotalModificators |= Modifers.Virtual;
                        }
                    }
                }

                // Override resolution is skipped for methods inside a property and for methods
                // that already have an OverrideMethod.
                if (!node.IsPropertyInside && node.OverrideMethod == null)
                {
                    // With the Override modifier, the method is looked up by name and parameter
                    // types in base list entry 0.
                    if ((node.TotalModificators & Modifers.Override) == Modifers.Override)
                    {
                        MethodDescriptor overrMthd = cl.BaseList[0].GetMethod(node.Name.Text, typeList.ToArray(), false, Modifers.Public | Modifers.Protected |
                                                                                            Modifers.Friend | Modifers.ProtectedFrend);
                        if (overrMthd == null)
                        {
                            // For an event accessor, the event's IsErrorNode flag is set after the
                            // first EventNotFound message, so another accessor of the same event
                            // does not repeat it.
                            if (node.BaseEvent != null)
                            {
                                if (node.BaseEvent.IsErrorNode == false)
                                {
                                    this.compilationInfo.AddErrorMessage("EventNotFound", node.Location);
                                    node.BaseEvent.IsErrorNode = true;
                                }
                            }
                            else
                            {
                                compilationInfo.AddErrorMessage("NoSuitableMethodFoundToOverride", node.Location);
                            }
                        }
                        else
                        {
                            // Parameter modifiers must match the base method position by position;
                            // the first mismatch marks the node as an error and ends the loop.
                            for (int i = 0; i < node.Parameters.Count; i++)
                            {
                                if (node.Parameters[i].Modifier != overrMthd.ParamModifer(i))
                                {
                                    compilationInfo.AddErrorMessage("HasOnlyVarOutDifference", node.Location);

                                    node.IsErrorNode = true;

                                    break;
                                }
                            }

                            if (!overrMthd.IsVirtual())
                            {
                                compilationInfo.AddErrorMessage("CantOverrideVirt", node.Location, node.Name.OriginalValue);
                            }

                            if (node.RetType != overrMthd.ReturnType())
                            {
                                this.compilationInfo.AddErrorMessage("WrongReturnTyeOverride", node.Location);

                            }

                            // An abstract base method becomes OverrideMethod; any other base
                            // method is recorded as HiddenMethod instead.
                            if (overrMthd.IsAbstract())
                            {
                                node.OverrideMethod = overrMthd;
                            }
                            else
                            {
                                node.HiddenMethod = overrMthd;
                            }

                            // The modifier mismatch message names the method itself, or the event
                            // for an event accessor, and the event message is given only once per
                            // event.
                            if (!CheckOverloadModificators(node, overrMthd))
                            {
                                if (node.BaseEvent == null)
                                {
                                    this.compilationInfo.AddErrorMessage("CantOverrideModif", node.Location, node.Name.OriginalValue);
                                }
                                else if (!node.BaseEvent.IsErrorNode)
                                {
                                    this.compilationInfo.AddErrorMessage("CantOverrideEvrentModif", node.Location,
                                                                         node.BaseEvent.Name.OriginalValue);

                                    node.BaseEvent.IsErrorNode = true;
                                }
                            }
                        }
                    }

                    //Обработка ключевого слова new для метода. При отсутствии слова new вывести warning
                    //в случае, если родительский метод имеет точно такую же сигнатуру. 
                    //В случае, если указано new - если сигнатура точно такая же, 
                    //интерпретируем как полиморфный метод и ставим модификатор virtual.

                    MethodDescriptor baseMethod = null;
                    // For a class, the scan starts at base list entry 1, skipping entry 0; for an
                    // interface, every base entry is scanned.
                    int startInd = intf == null ? 1 : 0;

                    for (int i = startInd; i < (cl != null ? cl.BaseList.Count : intf.BaseList.Count); i++)
                    {
                        if (cl != null)
                        {
                            baseMethod = cl.BaseList[i].GetExactSigInterfaceMethod(node.Name.Text, typeList.ToArray(),
                                                                                   node.RetType, false);
                        }
                        else
                        {
                            baseMethod = intf.BaseList[i].GetExactSigInterfaceMethod(node.Name.Text, typeList.ToArray(),
                                                                                     node.RetType, false);
                        }

                        if (baseMethod != null)
                        {
                            // Matches that are property accessors are discarded: CLR special-name
                            // get_ methods, any method whose name starts with set_, and property
                            // methods declared in this language.
                            if((baseMethod.IsSystem && baseMethod.ClrMethod.IsSpecialName
                              && baseMethod.Name.ToString().IndexOf("get_") == 0) || 
                                (baseMethod.Name.ToString().IndexOf("set_") == 0 || 
                                (baseMethod.IsInternal && baseMethod.ForeMethod.IsProperty)))
                            {
                                baseMethod = null;
                            }
                            else if (baseMethod.DeclaringType.IsInterfaceType())
                            {
                                node.ImplementMethods.Add(baseMethod);
                            }
                            else
                            {
                                node.OverrideMethod = baseMethod;
                            }
                        }
                    }

                    int implInd = 0;
                    // The loop visits OverrideMethod first when there is one, then
                    // ImplementMethods in order. Example: no override and ImplementMethods [m1,
                    // m2] gives implInd 1, then visits m1, m2 and stops on null. With override o
                    // and [m1], it visits o, then m1.
                    baseMethod = node.OverrideMethod != null ? node.OverrideMethod :
                                 (node.ImplementMethods.Count > 0 ? node.ImplementMethods[implInd] : null);

                    if (node.OverrideMethod == null)
                        implInd = 1;
                    while(baseMethod != null)
                    {
                        // On a matching return type, a class method becomes Virtual, while an
                        // interface method declared without New gets a HideInterfaceMethod warning
                        // naming both interfaces.
                        if (node.RetType == baseMethod.ReturnType())
                        {
                            if (cl != null)
                            {
                                node.TotalModificators |= Modifers.Virtual;

                                if (!CheckOverloadModificators(node, baseMethod) && !baseMethod.ReturnType().Equals(node.RetType))
                                {
                                    this.compilationInfo.AddErrorMessage("CantOverrideVirt", node.Location, node.Name.OriginalValue);
                                }
                            }
                            else if(baseMethod != null && (node.TotalModificators & Modifers.New) != Modifers.New)
                            {
                                this.compilationInfo.AddWarningMessage("HideInterfaceMethod", node.Location, node.Name.OriginalValue,
                                                                        intf.Name.OriginalValue, baseMethod.DeclaringType.Name.OriginalValue);
                            }
                        }
                        baseMethod = node.ImplementMethods.Count > implInd ? node.ImplementMethods[implInd] : null;
                        implInd++;
                    }
                }

                // The per-method flow flags are reset before the body is walked; the body visit
                // updates them, and the checks below read them.
                this.CurrentContext.HasReturn = false;
                this.outParamsSet = true;
                this.infinally = false;
                this.inloop = false;
                this.inexcept = false;

                this.currentMethod = node;
                if (node.FullBody.Body != null)
                {
                    node.FullBody.Body.Accept(this);
                }

                // A non-void, non-abstract method with a body must have set HasReturn during the
                // walk. Methods whose code-type bits equal CodeTypeMask, the Runtime code type,
                // are exempt.
                if (((node.TotalModificators & Modifers.Abstract) != Modifers.Abstract) &&
                    !node.RetType.IsClrType(typeof(void)) && !this.currentContext.HasReturn
                    && ((node.ImplementationFlags & MethodImplAttributes.CodeTypeMask) != MethodImplAttributes.CodeTypeMask)
                    && node.FullBody.Body != null)
                {
                    compilationInfo.AddErrorMessage("NotAllCodeReturnsValues", node.Location);
                }

                // outParamsSet may already be false after the body walk; otherwise it is cleared
                // when CheckParamsSet finds a slot still false.
                if (this.outParamsSet && !this.CheckParamsSet())
                {
                    this.outParamsSet = false;
                }

                // The out-parameter error uses the same exemptions as the return check: abstract
                // methods, the Runtime code type, and methods without a body.
                if (((node.TotalModificators & Modifers.Abstract) != Modifers.Abstract) &&
                    !this.outParamsSet
                    && ((node.ImplementationFlags & MethodImplAttributes.CodeTypeMask) != MethodImplAttributes.CodeTypeMask)
                    && node.FullBody.Body != null)
                {
                    compilationInfo.AddErrorMessage("NotAllOutParamsInitialized", node.Location);
                }

                this.currentMethod = null;
            }
            catch (ErrorMessageException ex)
            {
                this.compilationInfo.AddErrorMessage(ex.Message, ex.Location, ex.Node, ex.MessageParams);
            }

            //Обработка ключевого слова new для InterfaceMethod (метода, который является реализацией метода интерфейса) Если слово new не указано - предупредить.
            //Если с явным указанием new - то ничего не делать. Возможно, в будущем достаточно будет просто разрешить метод и, если не найден метод, 
            // лежащий выше по цепочке наследования, то не разрешать. Так как на данный момент мы ничего не разрешаем, то добавлен ряд условий.
            if (node.OverrideMethod == null && (node.TotalModificators & Dorlalix.Fore.Ast.Modifers.New) == Dorlalix.Fore.Ast.Modifers.New
                && !node.IsProperty)
            {
                // This part runs only for New methods with no OverrideMethod that are not
                // properties, including after a caught error. It rebuilds the signature because
                // the earlier list is scoped to the try, and it looks only at base list entry 0 of
                // the class, or of the visited interface.
                MethodDescriptor baseMethod = null;
                ClassDecl cl = (ClassDecl)currentType;
                List<TypeDescriptor> typeList = new List<TypeDescriptor>();
                foreach (Param p in node.Parameters)
                {
                    typeList.Add(p.Type);
                }

                if (cl != null)
                {
                    baseMethod = cl.BaseList[0].GetExactSigInterfaceMethod(node.Name.Text, typeList.ToArray(),
                                                                           node.RetType, false);
                }
                else if (visitInterface != null && visitInterface.BaseList != null && visitInterface.BaseList.Count > 0)
                {
                    baseMethod = visitInterface.BaseList[0].GetExactSigInterfaceMethod(node.Name.Text, typeList.ToArray(),
                                                                                       node.RetType, false);
                }

                if (baseMethod != null)
                {
                    // The same accessor filter as in the base scan discards property accessor
                    // matches.
                    if ((baseMethod.IsSystem && baseMethod.ClrMethod.IsSpecialName
                      && baseMethod.Name.ToString().IndexOf("get_") == 0) ||
                        (baseMethod.Name.ToString().IndexOf("set_") == 0 ||
                        (baseMethod.IsInternal && baseMethod.ForeMethod.IsProperty)))
                    {
                        baseMethod = null;
                    }
                }

                // A New method whose base match has the same return type is made Virtual, and its
                // modifiers are checked against that base.
                if (baseMethod != null && node.RetType == baseMethod.ReturnType())
                {
                    node.TotalModificators |= Modifers.Virtual;

                    if (!CheckOverloadModificators(node, baseMethod) && !baseMethod.ReturnType().Equals(node.RetType))
                    {
                        this.compilationInfo.AddErrorMessage("CantOverrideVirt", node.Location, node.Name.OriginalValue);
                    }
                }
                //Handle the new keyword missing for the method in which the interface's methods are vanishing. (PG101902)
                if (baseMethod == null)
                {
                    // When no base method matched, a virtual property or event with the same name
                    // is searched for. For an interface property accessor, the search covers the
                    // interface's bases; for an event, it covers the bases of the event's
                    // declaring interface. Each entry is followed up its BaseType chain until a
                    // hit.
                    bool found = false;
                    IList<TypeDescriptor> interfaceList = null;
                    if (visitInterface != null && node.DeclaringType.IsInterfaceType() && node.BaseProperty != null)
                    {
                        interfaceList = visitInterface.BaseList;
                    }
                    else if (node.BaseEvent != null
                             && node.BaseEvent.DeclaringType.IsInterfaceType()
                             && node.BaseEvent.DeclaringType.ForeType != null)
                    {
                        interfaceList = node.BaseEvent.DeclaringType.ForeType.BaseList;
                    }
                    if (interfaceList != null)
                    {
                        foreach (TypeDescriptor foreType in interfaceList)
                        {
                            for (TypeDescriptor baseType = foreType; baseType != null; baseType = baseType.BaseType)
                            {
                                found = (node.IsProperty && node.BaseProperty != null
                                    && baseType.GetProperty(node.BaseProperty.Name.Text, Modifers.Virtual) != null)
                                    || (node.BaseEvent != null
                                    && baseType.GetMember(node.BaseEvent.Name.Text, false, BindAttr.Virtual) != null);
                                if (found)
                                {
                                    break;
                                }
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                    }
                    // If nothing is found, New hides nothing, and a warning is given; the
                    // interface form of the message is used when the declaring type is an
                    // interface.
                    if (found == false)
                    {
                        List<string> parameters = new List<string>();
                        string warningId = node.DeclaringType.IsInterfaceType() ? "NewNotOverridedInterface" : "NewNotOverrided";
                        if (node.BaseEvent == null)
                        {
                            parameters.Add(node.Name.OriginalValue);
                            this.compilationInfo.AddWarningMessage(
                                warningId, parameters, node.Location);
                        }
                        else
                        {
                            parameters.Add(node.BaseEvent.Name.OriginalValue);
                            // For an event, only the add accessor, or the remove accessor when
                            // there is no add, gives the warning, so each event is reported once.
                            MethodDecl accessorMethod = node.BaseEvent.AddMethod != null ? node.BaseEvent.AddMethod : node.BaseEvent.RemoveMethod;
                            if (ReferenceEquals(node, accessorMethod))
                            {
                                this.compilationInfo.AddWarningMessage(warningId, parameters, node.Location);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only if every ParamInitialized entry is true, stopping at the first false.
        /// An empty list, such as a Shared method with no parameters, yields true. Example: [true,
        /// false] yields false.
        /// </summary>
        private bool CheckParamsSet()
        {
            bool result = true;

            for (int i = 0; i < CurrentContext.ParamInitialized.Count; i++)
            {
                if (!CurrentContext.ParamInitialized[i])
                {
                    result = false;
                    break;
                }
            }

            return result;
        }
        #endregion
    }
}
