/*
 * Resolves the base types of the program's classes, structs, interfaces and enums, and links each
 * class's symbol table to its script class base. Visit(Program) hands the root symbol table to the
 * resolver and visits each compile unit. A compile unit resets the shared import list, checks its
 * imports, visits its namespaces and then makes sibling namespaces import each other. Each
 * namespace merges the unit's imports into its own, becomes currentNamespace, and visits its
 * classes, interfaces, structs, enums, delegates and child namespaces in that order. Delegates
 * become final classes deriving from MulticastDelegate. Interfaces get cycle, scope and member
 * checks after their bases resolve.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Semantic.Rules;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Semantic
{
	public class TypeResolverVisitor : AbstractAstVisitor
	{
         #region Fields (5)

         private CompilationInfo compilationInfo;
         /// <summary>
         /// Imports of the compile unit being visited; it is cleared per unit and copied into the
         /// front of each namespace's import list.
         /// </summary>
         private List<ImportDecl> imports = new List<ImportDecl>();
        /// <summary>
        /// Namespace being visited; base-type and enum resolution read its import list, and
        /// delegate classes are added to its class list.
        /// </summary>
        private NamespacesDecl currentNamespace;
        /// <summary>
        /// Class being visited; its symbol table parent is set from the resolved class base.
        /// </summary>
        private ClassDecl visitClass;
         /// <summary>
         /// Root program, kept so that delegate classes can be registered in its symbol table.
         /// </summary>
         private Program rootNode;

         #endregion Fields

		#region Constructors (1)

        public TypeResolverVisitor(CompilationInfo compilationInfo)
		{
			this.compilationInfo = compilationInfo;
		}

		#endregion Constructors

		#region Methods (11)

         // Public Methods (10) 

        /// <summary>
        /// Обработчик узла, представляющего корневой элемент
        /// </summary>
        /// <param name="node">Узел, представляющий корневой элемент</param>
		public override void Visit(Program node)
		{
            rootNode = node;
            // Gives the resolver the root symbol table before any compile unit is visited.
            compilationInfo.Resolver.UpdateSymbolTable(node.SymbolTable);

            foreach (CompileUnit compileUnit in node.CompileUnits)
                compileUnit.Accept( this );
        }

        /// <summary>
        /// Обработчик узла, представляющего модуль компиляции
        /// </summary>
        /// <param name="node">Узел, представляющий модуль компиляции</param>
		public override void Visit(CompileUnit node)
		{
            // The list is shared across units, so it is cleared to keep one unit's imports out of
            // the next.
            imports.Clear();

            imports.Add(new ImportDecl(new LongName(String.Empty)));

            // FORE.COMPILER goes into the unit's own import list, so it is checked below and
            // reaches every namespace of the unit.
            node.ImportNames.Add(new ImportDecl(new LongName("FORE.COMPILER")));
            imports.AddRange(node.ImportNames);

            //ErrorCode: NameSpaceNotFound
            foreach (ImportDecl import in node.ImportNames)
            {
                // An import is reported only when neither namespace table contains its name.
                if (!compilationInfo.Namespaces.ContainsKey(import.Name.ToString()))
                    if (!compilationInfo.ForeNamespaces.ContainsKey(import.Name.ToString()))
                    {
                        compilationInfo.AddErrorMessage("NameSpaceNotFound", import.Location, node);

                        // With isUtilCall set, the unit's error flag is cleared right after the
                        // error is added.
                        if (CompilationInfo.isUtilCall)
                            node.IsErrorNode = false;
                    }
            }

            foreach (NamespacesDecl namespaceDecl in node.NamespacesList)
            {
                // Namespaces are visited before the sibling imports below are added, so those
                // imports are absent during this pass's resolution.
                namespaceDecl.Accept(this);
            }

            //вставка элементов import в namespace
            foreach (NamespacesDecl namespaceDecl in node.NamespacesList)
            {
                // Every pair of distinct sibling namespaces in the unit is compared; a sibling's
                // name is appended unless an import already names it.
                foreach (NamespacesDecl namespaceDecl2 in node.NamespacesList)
                {
                    // Import built from the sibling's name. With namespaces A and B in one unit, A
                    // gains an import of B and B gains one of A.
                    ImportDecl import = new ImportDecl(namespaceDecl2.Name);
                    if ((namespaceDecl2 != namespaceDecl) && !namespaceDecl.ImportNames.Any(i => i.Name.Equals(import.Name)))
                        namespaceDecl.ImportNames.Add(import);
                }
            }
        }

        /// <summary>
        /// Обработчик узла, представляющего пространство имен
        /// </summary>
        /// <param name="node">Узел, представляющий пространство имен</param>
		public override void Visit(NamespacesDecl node)
		{
            // Tells the resolver which namespace is current before its imports and types are
            // processed.
            compilationInfo.Resolver.SetNameSpace(node);
            //ErrorCode: NameSpaceNotFound
            foreach (ImportDecl import in node.ImportNames)
            {
                if (!compilationInfo.Namespaces.ContainsKey(import.Name.ToString()))
                    if (!compilationInfo.ForeNamespaces.ContainsKey(import.Name.ToString()))
                    {
                        compilationInfo.AddErrorMessage("NameSpaceNotFound", import.Location, node);
                    }
            }

            // Rebuilds the list with the unit imports first and the namespace's own imports after
            // them, then stores it on the node.
            List<ImportDecl> list = new List<ImportDecl>();
            list.AddRange(imports);
            list.AddRange(node.ImportNames);
            node.ImportNames = list;

            // Removes every import that names this namespace itself. Stepping i back after
            // RemoveAt keeps the shifted next entry from being skipped.
            for (int i = 0; i < node.ImportNames.Count; i++)
            {
                if (node.ImportNames[i].Name.Equals(node.Name))
                {
                    node.ImportNames.RemoveAt(i);
                    i--;
                }
            }

            // The namespace's own name is then added once at the end unless it is empty. For
            // namespace N with imports [X, N], the result is [unit imports, X, N].
            if (!string.IsNullOrEmpty(string.Concat(node.Name)))
                node.ImportNames.Add(new ImportDecl(node.Name));

            // Set after the import list is final, since class and enum resolution read
            // currentNamespace.ImportNames.
            currentNamespace = node;

            foreach (ClassDecl classNode in node.ClassList)
                classNode.Accept(this);

            foreach (InterfaceDecl interfaceNode in node.InterfaceList)
                interfaceNode.Accept(this);

            foreach (ClassDecl structNode in node.StructList)
            {
                // Struct member rules run before the struct's bases are resolved.
                new StructMembersRule().ApplyRule(compilationInfo, structNode);
                structNode.Accept(this);
            }

            foreach (EnumDecl enumNode in node.EnumList)
                enumNode.Accept(this);

            foreach (DelegateDecl delegateNode in node.DelegateList)
                delegateNode.Accept(this);

            // Child namespaces come last, as each of them replaces currentNamespace.
            foreach (NamespacesDecl namespaceNode in node.ChildNamespaces)
                namespaceNode.Accept(this);
		}

        /// <summary>
        /// Обработчик узла, представляющего объявление делегата
        /// </summary>
        /// <param name="node">Узел, представляющий объявление делегата</param>
        public override void Visit(DelegateDecl node)
        {
            // A delegate is represented by a synthesized class of the same name, added to the
            // enclosing namespace's class list.
            ClassDecl delegateClass = new ClassDecl();
            delegateClass.Name = node.Name;
            
            // The class is always final, and it is also friend unless the delegate is public.
            delegateClass.TotalModifers = node.TotalModifers | Modifers.Final;
            if ((delegateClass.TotalModifers & Modifers.Public) != Modifers.Public)
                delegateClass.TotalModifers |= Modifers.Friend;

            delegateClass.BaseList.Add(TypeDescriptorManager.MulticastDelegateType);
            node.DelegateClass = delegateClass;
            currentNamespace.ClassList.Add(delegateClass);

            // Registered in the root symbol table under the delegate's name.
            rootNode.SymbolTable.AddSymbol(node.Name.ToString(), TypeDescriptorManager.GetTypeDescriptor(delegateClass));
        }

        /// <summary>
        /// Обработчик узла, представляющего объявление класса или структуры
        /// </summary>
        /// <param name="node">Узел, представляющий объявление класса или структуры</param>
        public override void Visit(ClassDecl node)
        {
            visitClass = node;
            // If the node itself is neither abstract nor final, each part is scanned for either
            // modifier, and each resulting flag is then set on every part. For example, a plain
            // node with one abstract part makes every part abstract.
            if (node.PartialTypes != null)
            {
                bool isAbstract = (node.TotalModifers & Modifers.Abstract) == Modifers.Abstract;
                bool isFinal = (node.TotalModifers & Modifers.Final) == Modifers.Final;

                if (!(isAbstract || isFinal))
                {
                    foreach (TypeDeclObj type in node.PartialTypes)
                    {
                        if ((type.TotalModifers & Modifers.Abstract) == Modifers.Abstract)
                            isAbstract = true;
                        if ((type.TotalModifers & Modifers.Final) == Modifers.Final)
                            isFinal = true;
                    }
                }

                if (isAbstract)
                {
                    foreach (TypeDeclObj type in node.PartialTypes)
                        type.TotalModifers |= Modifers.Abstract;
                }

                if (isFinal)
                {
                    foreach (TypeDeclObj type in node.PartialTypes)
                        type.TotalModifers |= Modifers.Final;
                }
            }

            // A class with no bases gets Object and a struct gets ValueType, so the list starts
            // non-empty.
            if (node.BaseList.Count == 0)
            {
                TypeDescriptor objectType =
                    TypeDescriptorManager
                    .GetTypeDescriptor(node.IsClass
                                       ? TypeManager.ObjectType
                                       : TypeManager.ValueTypeType);

                node.BaseList.Add(objectType);
            }

            foreach (TypeDescriptor inheritanceClassRef in node.BaseList.ToList())
            {
                // Only entries not yet bound to a script or .NET type are resolved.
                if ((inheritanceClassRef.ForeType == null) && (inheritanceClassRef.ClrType == null))
                {
                    // Resolution uses the current namespace's imports; a failure ends the visit of
                    // this class.
                    if (compilationInfo.Resolver
                            .ResolveType(currentNamespace.ImportNames, inheritanceClassRef, true, currentNamespace.Name))
                    {
                        if (inheritanceClassRef.IsErrorNode)
                        {
                            // The loop enumerates a copy of BaseList, so removing the entry here
                            // does not disturb the enumeration.
                            node.BaseList.Remove(inheritanceClassRef);
                            continue;
                        }
                        // An enum base is reported but stays in the list.
                        if (inheritanceClassRef.IsEnumType())
                            compilationInfo
                                .AddErrorMessage("EnumInheritance", node.Location, node);

                        var rule = new FinalInheritableRule();
                        // The entry takes the class's location, so FinalInheritableRule reports
                        // its error at the class declaration.
                        inheritanceClassRef.Location = node.Location;
                        rule.ApplyRule(compilationInfo, inheritanceClassRef);

                        // Cycle and struct/class checks apply only to resolved script types.
                        if (inheritanceClassRef.IsInternal && inheritanceClassRef.DescriptorType != DescriptorType.Undefined)
                        {
                            var cycleRule = new CycleInheritanceRule();

                            // The struct/class checks and the symbol-table link below run only
                            // when CycleInheritanceRule returns true.
                            if (cycleRule.ApplyRule(compilationInfo, node))
                            {
                                ClassDecl classDecl = inheritanceClassRef.ForeType as ClassDecl;
                                if (classDecl != null)
                                {
                                    if (classDecl.IsStruct)
                                        compilationInfo
                                            .AddErrorMessage("StructInheritance", inheritanceClassRef.Location, node);
                                    if (node.IsStruct && classDecl.IsClass)
                                        compilationInfo
                                            .AddErrorMessage("ClassInheritance", inheritanceClassRef.Location, node);
                                }

                                if (!inheritanceClassRef.IsInterfaceType())
                                    visitClass.SymbolTable.Parent = inheritanceClassRef.ForeType.SymbolTable;
                            }
                        }

                        // A struct may list .NET interfaces but not a .NET class.
                        if (inheritanceClassRef.IsSystem && node.IsStruct && !inheritanceClassRef.ClrType.IsInterface)
                            compilationInfo
                                .AddErrorMessage("ClassInheritance", inheritanceClassRef.Location, node);
                    }
                    else
                    {
                        // On failure, a utility call drops every base marked as an error node
                        // before returning; otherwise the list is left as it is.
                        if (CompilationInfo.isUtilCall)
                        {
                            List<TypeDescriptor> inter = new List<TypeDescriptor>();
                            foreach (var item in node.BaseList)
                            {
                                if (!item.IsErrorNode)
                                {
                                    inter.Add(item);
                                }
                                
                            }
                            node.BaseList = inter;
                        }

                        // Later bases stay unresolved, and the class-base steps below are skipped
                        // for this class, including its nested enums.
                        return;
                    }
                }
            }

            // If the first base is an interface, Object or ValueType is put in front, so index 0
            // is the class base that CheckEvents reads.
            if (node.BaseList[0].IsInterfaceType())
                node.BaseList.Insert(0,
                    TypeDescriptorManager
                        .GetTypeDescriptor(node.IsClass
                                            ? TypeManager.ObjectType
                                            : TypeManager.ValueTypeType));

            // The parent symbol table comes from a script class base; for a .NET base it is set to
            // null.
            if (node.BaseList[0].IsInternal && !node.BaseList[0].IsInterfaceType())
                visitClass.SymbolTable.Parent = node.BaseList[0].ForeType.SymbolTable;
            else
                visitClass.SymbolTable.Parent = null;

            // Nested enums are resolved last, against the enclosing namespace's imports.
            foreach (EnumDecl enumNode in node.EnumList)
                enumNode.Accept(this);
        }

        /// <summary>
        /// Обработчик узла, представляющего объявление перечисления
        /// </summary>
        /// <param name="node">Узел, представляющий объявление перечисления</param>
        public override void Visit(EnumDecl node)
        {
            // The modifier rule runs even when no underlying type is given.
            ISemanticRule<TypeDeclObj> rule = new NamespaceTypeModifierRule();
            rule.ApplyRule(compilationInfo, node);

            // An enum with no underlying type named gets Int and returns before EnumBaseRule, so
            // the default is never checked by that rule.
            if (node.BaseClass.IsUndefined && String.IsNullOrEmpty(node.BaseClass.Name.ToString()))
            {
                node.BaseClass = TypeDescriptorManager.IntType;
                return;
            }
            else
                compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, node.BaseClass, true, currentNamespace.Name);

            ISemanticRule<TypeDescriptor> baseRule = new EnumBaseRule();
            baseRule.ApplyRule(compilationInfo, node.BaseClass);
        }

        #endregion Methods

        /// <summary>
        /// Maps access modifiers to 0 for private, 1 for friend and 2 for public, taking the first
        /// one set in that order. Private|Public gives 0, and no modifier set also gives 0.
        /// </summary>
        private int GetInterfaceVisiblityLevel(Modifers TotalModifiers)
        {
            var accessOrder = new Modifers[] { Modifers.Private, Modifers.Friend, Modifers.Public };

            int level = 0;

            for (int i = 0; i < accessOrder.Length; i++)
            {
                if ((TotalModifiers & accessOrder[i]) == accessOrder[i])
                {
                    level = i;
                    break;
                }
            }
            return level;
        }

        /// <summary>
        /// For .NET types only Public counts: 2 if it is set, otherwise 0, so every non-public .NET
        /// interface ranks like a private one.
        /// </summary>
        private int GetInterfaceVisiblityLevel(TypeAttributes TotalModifiers)
        {
            int level = 0;

            if ((TotalModifiers & TypeAttributes.Public) == TypeAttributes.Public)
                level = 2;

            return level;
        }

        /// <summary>
        /// Returns false at the first base interface less visible than this one. A public interface
        /// (level 2) deriving a friend script interface (level 1) gets WrongChildScopeInterface. A
        /// base that is not an interface is reported, and the scan continues.
        /// </summary>
        private bool CheckScopeReducing(InterfaceDecl interfaceDecl)
        {
            int level = GetInterfaceVisiblityLevel(interfaceDecl.TotalModifers);

            foreach (var baseType in interfaceDecl.BaseList)
            {
                if (!baseType.IsInterfaceType())
                    compilationInfo.AddErrorMessage("InterfaceDeriveClass", (IList<string>)null, interfaceDecl.Location, baseType);

                if (baseType.IsInternal)
                {
                    if (baseType.ForeType is InterfaceDecl && level > GetInterfaceVisiblityLevel(((InterfaceDecl)baseType.ForeType).TotalModifers))
                    {
                        compilationInfo.AddErrorMessage("WrongChildScopeInterface", (IList<string>)null, interfaceDecl.Location, baseType);
                        return false;
                    }
                }
                else if (baseType.IsSystem && baseType.ClrType.IsInterface)
                {
                    if (level > GetInterfaceVisiblityLevel(baseType.ClrType.Attributes))
                    {
                        compilationInfo.AddErrorMessage("WrongChildScopeInterface", (IList<string>)null, interfaceDecl.Location, baseType);
                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Обработчик узла, представляющего объявление интерфейса
        /// </summary>
        /// <param name="node">Узел, представляющий объявление интерфейса</param>
        /// 
        public override void Visit(InterfaceDecl node)
        {
            // Unresolved bases are resolved in list order; the first failure ends the visit,
            // skipping the cycle, scope and member checks.
            foreach (TypeDescriptor inheritanceClassRef in node.BaseList)
            {
                if ((inheritanceClassRef.ForeType == null) && (inheritanceClassRef.ClrType == null))
                {
                    if (compilationInfo.Resolver
                            .ResolveType(currentNamespace.ImportNames, inheritanceClassRef, true, currentNamespace.Name))
                    {
                        FinalInheritableRule rule = new FinalInheritableRule();
                        rule.ApplyRule(compilationInfo, inheritanceClassRef);

                        // A .NET base that is not an interface is reported here; a script class
                        // base is reported by CheckScopeReducing instead.
                        if (inheritanceClassRef.IsSystem && !inheritanceClassRef.ClrType.IsInterface)
                            compilationInfo
                                .AddErrorMessage("InterfaceInheritance", inheritanceClassRef.Location, inheritanceClassRef);
                    }
                    else
                    {
                        return;
                    }
                }
            }

            CycleInheritanceRule cycleRule = new CycleInheritanceRule();
            cycleRule.ApplyRule(compilationInfo, node);

            if (node.BaseList.Count > 0)
                CheckScopeReducing(node);

            // Member rules run last, whether or not a cycle or scope error was reported.
            ISemanticRule<InterfaceDecl> interfaceMembersRule = new InterfaceMembersRule();
            interfaceMembersRule.ApplyRule(compilationInfo, node);
        }
	}
}
