/*
 * Registers every declaration of a parsed program into symbol tables, reporting clashes to
 * CompilationInfo. Namespaces, types and delegates go into the program's root table under full
 * dotted names, members into their type's table, and parameters and locals into their method's
 * table. Visit(Program) must be the entry point, because it sets the root node and the modifier
 * merger that all later visits use. Each namespace gets a synthetic partial class named __Globals
 * that holds its global variables, constants and methods. The fields currentNamespace,
 * currentGlobal, currentType, currentMethod and isInterface are set by an outer visit and read by
 * its children's visits, so visit order matters; once all compile units are walked, Visit(Program)
 * generates missing constructors for partial classes and merges partial interfaces' base lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;


namespace Dorlalix.Fore.Semantic
{
    /// <summary>
    /// Визитор, который заносит все определения типов, переменных, процедур, функций в соответствующие таблицы символов.
    /// Также он заносит все пространства имен в специальную таблицу символов.
    /// </summary>
    public class SemanticInitVisitor : AbstractAstVisitor
    {
        private List<ImportDecl> imports = new List<ImportDecl>();
        /// <summary>
        /// First declarations of partial classes, in the order they were met. Each later part is
        /// attached to the first declaration's PartialTypes, and Visit(Program) generates
        /// constructors for these classes after every compile unit has been visited.
        /// </summary>
        IList<ClassDecl> parialClasses = new List<ClassDecl>();
        /// <summary>
        /// First declarations of partial interfaces. Visit(Program) merges the base list of each
        /// one with the base lists of its parts.
        /// </summary>
        IList<InterfaceDecl> parialInterfaces = new List<InterfaceDecl>();
        /// <summary>
        /// True only while an interface's members are visited. Visit(PropertyDecl) and
        /// Visit(EventDecl) pass it to the merger, and while it is set the accessor generators make
        /// every accessor abstract and virtual.
        /// </summary>
        bool isInterface = false;

        /// <summary>
        /// The program being visited. Its symbol table is keyed by the full dotted names of
        /// namespaces, types and delegates, and Visit(ClassDecl) makes it the parent table of each
        /// __Globals class.
        /// </summary>
        private Program rootNode;
        /// <summary>
        /// Set on entry to each namespace. MakeGlobalClass reads its global members, type names are
        /// qualified with it, and global fields and methods are looked up in the root table under
        /// its name plus a dot.
        /// </summary>
        private NamespacesDecl currentNamespace;

        /// <summary>
        /// Set by the class, interface and enum visits and by the partial-class pass in
        /// Visit(Program). Member and local visits register into its table and compare names
        /// against the last segment of its name.
        /// </summary>
        private TypeDeclObj currentType; //текущий просматриваемый тип
        /// <summary>
        /// Set by the method and constructor visits. Param, VarDecl, ArrayDecl and ExceptOnClause
        /// register into its table or chain under it, so it must be set before they run.
        /// </summary>
        private MethodBase currentMethod;//текущий просматриваемый метод

        /// <summary>
        /// Receives the error messages, the namespace registry and the resolver's current
        /// namespace.
        /// </summary>
        CompilationInfo compilationInfo;

        /// <summary>
        /// The __Globals class of the namespace being visited. MakeGlobalClass uses its previous
        /// value as the new class's base, and Visit(NamespacesDecl) restores it after each child
        /// namespace.
        /// </summary>
        private ClassDecl currentGlobal;
        /// <summary>
        /// Built in Visit(Program), not in the constructor, so any visit that merges modifiers
        /// needs Visit(Program) to have started.
        /// </summary>
        private ModificatorMerger mergeModificator;

        /// <param name="compilationInfo">Информация о компиляции</param>
        public SemanticInitVisitor(CompilationInfo compilationInfo)
        {
            this.compilationInfo = compilationInfo;
        }

        /// <summary>
        /// Visit program
        /// </summary>
        /// <param name="node">Node</param>
        public override void Visit(Program node)
        {
            // The root node is stored before any unit is visited, because every type and namespace
            // registration goes into its symbol table.
            rootNode = node;
            mergeModificator = new ModificatorMerger(compilationInfo);

            // First pass: registers all declarations of every unit and queues the first
            // declarations of partial classes and interfaces.
            foreach (CompileUnit unit in node.CompileUnits)
                unit.Accept(this);

            // Visit(ClassDecl) generates no constructors for partial types. Once all parts are
            // known, each queued class is therefore checked here across its parts and its own
            // constructor list.
            foreach (ClassDecl decl in parialClasses)
            {
                // These flags span all parts of one class. An instance constructor in any part is
                // enough, and a second shared constructor anywhere is an error.
                bool hasInstanceConstructor = false;
                bool hasSharedConstructor = false;
                currentType = decl;
                // The parts in PartialTypes are scanned first and the first declaration's own
                // constructors after them. currentType follows the part being scanned.
                foreach (TypeDeclObj type in decl.PartialTypes)
                {
                    ClassDecl cdecl = type as ClassDecl;
                    currentType = cdecl;
                    foreach (ConstructorDecl ctor in cdecl.ConstructorList)
                    {
                        bool isShared = false;
                        for (int i = 0; i < ctor.Modificators.Count; i++)
                        {
                            // A constructor counts as shared when any one of its modifier
                            // declarations has the Shared bit set.
                            if ((ctor.Modificators[i].Modifiers & Modifers.Shared) == Modifers.Shared)
                            {
                                isShared = true;
                                break;
                            }
                        }
                        if (isShared)
                        {
                            // The shared constructor met second is the one reported. With one in a
                            // part and another in the first declaration, the error points at the
                            // one in the first declaration.
                            if (hasSharedConstructor)
                                compilationInfo.AddErrorMessage("MoreThenOneSharedConstructor", ctor.Location, ctor);
                            hasSharedConstructor = true;
                        }
                        else
                        {
                            hasInstanceConstructor = true;
                        }
                    }
                    
                }
                // The same count, this time over the first declaration's own constructors.
                if (decl.ConstructorList != null && decl.ConstructorList.Count > 0)
                {
                    foreach (ConstructorDecl ctor in decl.ConstructorList)
                    {
                        bool isShared = false;
                        for (int i = 0; i < ctor.Modificators.Count; i++)
                        {
                            if ((ctor.Modificators[i].Modifiers & Modifers.Shared) == Modifers.Shared)
                            {
                                isShared = true;
                                break;
                            }
                        }
                        if (isShared)
                        {
                            if (hasSharedConstructor)
                                compilationInfo.AddErrorMessage("MoreThenOneSharedConstructor", ctor.Location, ctor);
                            hasSharedConstructor = true;
                        }
                        else
                        {
                            hasInstanceConstructor = true;
                        }
                    }
                }

                // When no part has an instance constructor, a public parameterless constructor
                // with an empty body is added to the first declaration's list.
                if (!hasInstanceConstructor)
                {
                    ConstructorDecl generatedConstructor = new ConstructorDecl();

                    generatedConstructor.RetType = TypeDescriptorManager.VoidType;
                    generatedConstructor.FullBody = new FunctionBody();
                    generatedConstructor.FullBody.Body = new BlockStmt();
                    ModifierDecl modificatorDecl = new ModifierDecl();

                    modificatorDecl.Modifiers = Modifers.Public;
                    modificatorDecl.Location = new FileRange();
                    generatedConstructor.Modificators.Add(modificatorDecl);

                    // The constructor takes the last segment of the class name. For a class named
                    // A.B.Point after namespace qualification, that segment is Point.
                    generatedConstructor.Name = new Identifier(decl.Name.Names[decl.Name.Names.Count - 1], decl.Name.Location);
                    decl.ConstructorList.Add(generatedConstructor);

                    // Applies the naming rule from Visit(ClassDecl): a constructor named CREATE
                    // takes the class name, and one whose name differs from the class name gets a
                    // ConstructorName attribute carrying its name.
                    string namemass = decl.Name.Names[decl.Name.Names.Count - 1];
                    string ctorname = generatedConstructor.Name.Text;
                    if (ctorname.Equals("CREATE", StringComparison.InvariantCultureIgnoreCase))
                        generatedConstructor.Name.Text = namemass;

                    if (!generatedConstructor.Name.Text.Equals(namemass, StringComparison.InvariantCultureIgnoreCase))
                    {
                        AttribDecl
                            attribDecl = new AttribDecl();
                            attribDecl.Name = new LongName("ConstructorName");
                        AttribParams
                            attribParams = new AttribParams();
                            attribParams.ParamValue = new StringLiter(generatedConstructor.Name.Text);
                            attribDecl.Parameters.Add(attribParams);
                        generatedConstructor.Attributes.Add(attribDecl);
                    }

                    // Visiting the new constructor sets its return type and registers it in the
                    // type's symbol table. All parts share one table with the first declaration,
                    // so the entry lands there whichever part currentType points at.
                    generatedConstructor.Accept(this);
                }

                // Without a shared constructor, one is generated only if some part or the first
                // declaration has a shared field with an initializer. This test depends on
                // Visit(FieldDecl) having already merged each field's TotalModificators.
                if (!hasSharedConstructor)
                {
                    bool hasSharedField = false;
                    foreach (FieldDecl field in decl.FieldList)
                    {

                        // Example: a shared field X initialized to 5 in any part makes
                        // hasSharedField true. A shared field without an initializer does not.
                        if (field.FieldVar.Init != null && (field.TotalModificators & Modifers.Shared) == Modifers.Shared)
                        {
                            hasSharedField = true;
                        }
                    }

                    foreach (var type in decl.PartialTypes)
                    {
                        ClassDecl cdecl = type as ClassDecl;
                        if (cdecl != null)
                        {
                            foreach (FieldDecl field in cdecl.FieldList)
                            {
                                if (field.FieldVar.Init != null && (field.TotalModificators & Modifers.Shared) == Modifers.Shared)
                                {
                                    hasSharedField = true;
                                }
                            }
                        }
                    }
                    if (hasSharedField)
                    {
                        // The generated shared constructor is empty and parameterless. It is added
                        // to the first declaration and then visited so it gets registered, like
                        // the instance one.
                        ConstructorDecl generatedConstructor = new ConstructorDecl();

                        generatedConstructor.RetType = TypeDescriptorManager.VoidType;
                        generatedConstructor.FullBody = new FunctionBody();
                        generatedConstructor.FullBody.Body = new BlockStmt();
                        ModifierDecl modificatorDecl = new ModifierDecl();
                        modificatorDecl = new ModifierDecl();
                        modificatorDecl.Modifiers = Modifers.Shared;
                        modificatorDecl.Location = new FileRange();
                        generatedConstructor.Modificators.Add(modificatorDecl);

                        generatedConstructor.Name = new Identifier(decl.Name.Names[decl.Name.Names.Count - 1], decl.Name.Location);
                        decl.ConstructorList.Add(generatedConstructor);

                        generatedConstructor.Accept(this);
                    }
                }
            }

            // Merges the base lists of all parts of each partial interface into one list without
            // duplicates, keeping the first declaration's bases first. With I1, I2 in the first
            // declaration and I2, I3 in a part, the result is I1, I2, I3.
            foreach (InterfaceDecl decl in parialInterfaces)
            {
                List<TypeDescriptor> accumulatedInterfaces = new List<TypeDescriptor>(decl.BaseList);
                foreach (TypeDeclObj type in decl.PartialTypes)
                {
                    foreach (TypeDescriptor newInterface in type.BaseList)
                    {
                        bool hasThis = false;
                        foreach (TypeDescriptor baseInterface in accumulatedInterfaces)
                        {
                            // Duplicates are detected with TypeDescriptor.Equals against the list
                            // built so far.
                            if (baseInterface.Equals(newInterface))
                            {
                                hasThis = true;
                                break;
                            }
                        }
                        if (!hasThis)
                            accumulatedInterfaces.Add(newInterface);
                    }

                }

                // The first declaration and every part get the same list object, so a later change
                // to one part's BaseList is seen by all of them.
                decl.BaseList = accumulatedInterfaces;
                foreach (TypeDeclObj type in decl.PartialTypes)
                {
                    type.BaseList = accumulatedInterfaces;
                }
            }
        }

        public override void Visit(CompileUnit node)
        {
            // The __Globals class of the first namespace in a unit becomes the base of every later
            // namespace's __Globals in that unit. With namespaces N1 and N2, N1's globals class
            // has no base and N2's inherits from N1's; MakeGlobalClass reads that base from
            // currentGlobal, which is null for the first namespace.
            bool generatedClass = false;
            ClassDecl globalClass = null;
            foreach (NamespacesDecl nsdecl in node.NamespacesList)
            {

                currentGlobal = globalClass;
                
                nsdecl.Accept(this);

                if (!generatedClass)
                {
                    generatedClass = true;

                    // On return, Visit(NamespacesDecl) leaves currentGlobal at its own __Globals
                    // class, and that class is what is captured here.
                    globalClass = currentGlobal;
                }
            }
        }

        /// <summary>
        /// Builds the __Globals class for currentNamespace and makes it currentGlobal. If
        /// currentGlobal was already set, the new class inherits from that class and links its
        /// table as Global. Global variables become shared fields, and global constants and methods
        /// are moved in by list reference.
        /// </summary>
        void MakeGlobalClass(FileRange range)
        {
            SymbolTable globalParent = null;

            List<TypeDescriptor> bases = new List<TypeDescriptor>();

            if (currentGlobal != null)
            {
                globalParent = currentGlobal.SymbolTable;
                LongName nm = currentGlobal.Name;

                bases.Add(new TypeDescriptor(nm));
            }

            // Every namespace's globals class gets the same simple name, which Visit(ClassDecl)
            // later qualifies with the namespace. A namespace opened in two units therefore yields
            // two partial __Globals declarations that merge into one type.
            currentGlobal = new ClassDecl();
            currentGlobal.BaseList = bases;
            currentGlobal.SymbolTable.Global = globalParent;

            currentGlobal.Location = range;
            currentGlobal.Name = new LongName();
            currentGlobal.Name.Names.Add("__Globals");

            // Partial is set both as a bit and as a modifier declaration. Visit(ClassDecl)
            // overwrites TotalModifers with the merge of the declarations, and the class must stay
            // partial so that repeated __Globals declarations can merge.
            currentGlobal.TotalModifers |= Modifers.Partial;
            currentGlobal.TotalModifers |= Modifers.Public;
            currentGlobal.Modificators.Add(new ModifierDecl(Modifers.Partial));
            currentGlobal.Modificators.Add(new ModifierDecl(Modifers.Public));
            currentGlobal.IsClass = true;

            currentGlobal.FieldList = new List<FieldDecl>();
            // Each global variable is wrapped in a new FieldDecl that gets copies of its modifier
            // declarations.
            foreach (var variable in currentNamespace.GlobalVars)
            {
                FieldDecl decl = new FieldDecl();

                decl.FieldVar = variable;
                foreach (var modifs in variable.Modificators)
                {
                    ModifierDecl modif = new ModifierDecl(modifs.Modifiers);
                    decl.Modificators.Add(modif);
                }
                decl.Location = variable.Location;
                decl.Name = variable.Name;
                // MergeGlobal sees only the user's modifiers. Shared is appended afterwards, so
                // every global variable becomes a shared field whatever it declared.
                decl.TotalModificators = mergeModificator.MergeGlobal(decl.Modificators);
                decl.Modificators.Add(new ModifierDecl(Modifers.Shared));
                decl.TotalModificators |= Modifers.Shared;
                currentGlobal.FieldList.Add(decl);
            }

            // The constants and methods lists are assigned, not copied, so the globals class and
            // the namespace hold the same lists.
            currentGlobal.ConstantList = currentNamespace.GlobalConstants;
            foreach (var constant in currentGlobal.ConstantList)
            {
                constant.TotalModificators = mergeModificator.MergeGlobal(constant.Modificators);
            }

            currentGlobal.MethodList = currentNamespace.GlobalMethods;
            foreach (var method in currentGlobal.MethodList)
            {
                // When a global method merges to no modifiers at all, its declaration list is
                // replaced with an empty one before Shared is added.
                method.TotalModificators = mergeModificator.MergeGlobal(method.Modificators);
                if (method.TotalModificators == Modifers.None)
                {
                    method.Modificators = new List<ModifierDecl>();
                }
                bool hasSharedModifier = false;
                foreach (ModifierDecl modifier in method.Modificators)
                {
                    if ((modifier.Modifiers & Modifers.Shared) == Modifers.Shared)
                    {
                        hasSharedModifier = true;
                        break;
                    }
                }
                // Shared is added as a declaration, not only as a bit, because Visit(MethodDecl)
                // recomputes TotalModificators from the declarations. Example: a global procedure
                // with no modifiers ends with one Shared declaration and TotalModificators equal
                // to Shared.
                if (!hasSharedModifier)
                {
                    method.TotalModificators |= Modifers.Shared;

                    method.Modificators.Add(new ModifierDecl(Modifers.Shared));
                }
            }
        }

        public override void Visit(NamespacesDecl node)
        {
            // currentNamespace must be set before MakeGlobalClass runs, because that method reads
            // the namespace's global members.
            this.currentNamespace = node;
            compilationInfo.Resolver.SetNameSpace(node);

            // The globals class is appended to the class list, so the class loop below visits it
            // together with the declared classes.
            MakeGlobalClass(node.Location);
            // Kept so that each child namespace starts from this namespace's globals class. The
            // child's globals then inherit from this class rather than from a sibling's.
            ClassDecl globalParent = currentGlobal;
            node.ClassList.Add(currentGlobal);


            //добавляем неймспейс в лист
            if (node.Name != null && !compilationInfo.ForeNamespaces.ContainsKey(node.Name.ToString()))
            {
                // Adds every dotted prefix of the namespace name to ForeNamespaces; for A.B.C
                // these are A, A.B and A.B.C. The whole block is skipped when the full name is
                // already known, as when a second unit reopens the same namespace.
                string tempNs = "";
                foreach (string str in node.Name.Names)
                {
                    tempNs += str;
                    if (!string.IsNullOrEmpty(tempNs) && !compilationInfo.ForeNamespaces.ContainsKey(tempNs))
                        compilationInfo.ForeNamespaces.Add(false, tempNs);
                    tempNs += '.';
                }
                // Drops the trailing dot left by the loop, so tempNs holds the full name.
                tempNs = tempNs.Remove(tempNs.Length - 1);
                //проверка на добавление неймспейса в таблицу символов
                {
                    {
                        if (!string.IsNullOrEmpty(tempNs))
                        {
                            // Checks the last segment of the namespace name against the globals
                            // class's table and reports a hit as MemberAlreadyDefine.
                            IList<IdentifierItem> unitItems = currentGlobal.SymbolTable.LookUp(node.Name.Names[node.Name.Names.Count - 1], false);
                            if (unitItems != null && unitItems.Count > 0)
                            {
                                List<string> list = new List<string>(); list.Add(node.Name.Names[node.Name.Names.Count - 1]);
                                compilationInfo.AddErrorMessage("MemberAlreadyDefine", list, node.Name.Location, node);
                            }
                            // A root entry under the full name is reported as TypeAlreadyDefined.
                            // Otherwise the namespace is registered with a NameSpaceDescriptor.
                            IList<IdentifierItem> symbol = rootNode.SymbolTable.LookUp(tempNs ?? "");
                            if ((symbol != null) && (symbol.Count > 0))
                            {
                                // error 
                                compilationInfo.AddErrorMessage("TypeAlreadyDefined", node.Location, node, tempNs);
                            }
                            else
                            {
                                rootNode.SymbolTable.AddSymbol(tempNs ?? "", new NameSpaceDescriptor(node.Name));
                            }
                        }
                    }
                }
            }

            // Classes, the globals class among them, are visited before interfaces, enums and
            // delegates. The globals table is therefore filled when those later visits check for
            // clashes against it.
            foreach (ClassDecl cls in node.ClassList)
                cls.Accept(this);

            foreach (InterfaceDecl intf in node.InterfaceList)
                intf.Accept(this);

            foreach (EnumDecl enm in node.EnumList)
                enm.Accept(this);

            foreach (DelegateDecl del in node.DelegateList)
                del.Accept(this);

            // Child namespaces come last. Before each one, currentGlobal is reset to this
            // namespace's globals class and the child's name is prefixed with this namespace's
            // name.
            foreach (NamespacesDecl nsdecl in node.ChildNamespaces)
            {
                this.currentGlobal = globalParent;
                nsdecl.Name.AppendNamespace(node);
                nsdecl.Accept(this);
            }

            // Restored for the caller, so Visit(CompileUnit) reads this namespace's globals class.
            this.currentGlobal = globalParent;
        }

        public override void Visit(ClassDecl node)
        {
            this.currentType = node;
            // The name is qualified first, so the root lookup and the registration both use the
            // full dotted name.
            node.Name.AppendNamespace(currentNamespace);

            // An ordinary class links the namespace globals table as Global unless it is already
            // linked. The globals class instead gets the root table as its parent.
            if (node != currentGlobal && node.SymbolTable.Global == null)
                node.SymbolTable.Global = currentGlobal.SymbolTable;

            if (node.SymbolTable.Parent == null && node == currentGlobal)
                node.SymbolTable.Parent = rootNode.SymbolTable;

            // Looked up before registering, to tell a new type apart from a repeated declaration.
            IList<IdentifierItem> symbol = rootNode.SymbolTable.LookUp(node.Name.ToString() ?? "");
            if (node.IsClass)
                node.TotalModifers = mergeModificator.MergeClass(node.Modificators, node.Name);
            if (node.IsStruct)
                node.TotalModifers = mergeModificator.MergeStruct(node.Modificators);
           

            bool ignoreErrors = false;

            // A repeated name is allowed only when both this declaration and the first one are
            // partial. For example, partial class A followed by class A is reported as
            // TypeAlreadyDefined.
            if ((symbol != null) && (symbol.Count > 0))
            {
                if ((node.TotalModifers & Modifers.Partial) != Modifers.Partial ||
                    (((TypeDescriptor)symbol[0].Type).ForeType.TotalModifers & Modifers.Partial) !=
                    Modifers.Partial)
                {
                    // error 
                    List<string> list = new List<string>(); list.Add(node.Name.ToString() ?? "");
                    compilationInfo.AddErrorMessage("TypeAlreadyDefined", list, node.Name.Location, node);
                }
                else
                {
                    // A later part joins the first declaration: it is appended to PartialTypes,
                    // shares the first declaration's symbol table, receives its attributes and
                    // points to it through BaseType. ignoreErrors then blocks constructor
                    // generation for this part.
                    TypeDeclObj baseTypeDecl = ((TypeDescriptor)symbol[0].Type).ForeType;
                    ignoreErrors = true;
                    baseTypeDecl.PartialTypes.Add(node);

                    node.SymbolTable = baseTypeDecl.SymbolTable;
                    ((List<AttribDecl>)node.Attributes).AddRange(baseTypeDecl.Attributes);
                    node.IsPart = true;
                    node.BaseType = baseTypeDecl;

                }
            }
            else
            {
                // Only the first declaration is registered in the root table, and it is queued for
                // the post-pass only when it is partial.
                rootNode.SymbolTable.AddSymbol(node.Name.ToString() ?? "", TypeDescriptorManager.GetTypeDescriptor(node));
                if ((node.TotalModifers & Modifers.Partial) == Modifers.Partial)
                    parialClasses.Add(node);
            }

            // Constants, properties, events and fields are registered before constructors and
            // methods. Field modifiers are therefore merged by the time the shared-field test
            // below reads them.
            foreach (ConstDecl constant in node.ConstantList)
                constant.Accept(this);

            foreach (PropertyDecl property in node.PropertyList)
                property.Accept(this);

            foreach (EventDecl evt in node.EventList)
                evt.Accept(this);

            foreach (FieldDecl field in node.FieldList)
                field.Accept(this);
            {
                // The nested blocks only scope the flags.
                bool hasSharedConstructor = false;
                
                {
                    bool hasInstanceConstructor = false;

                    {
                        bool hasDefaultConstructor = false;

                        {
                            FileRange defaultConstructorRange = new FileRange();
                            // Scans this declaration's constructors and reports any second shared
                            // constructor. A parameterless instance constructor is remembered
                            // together with its location for the struct check.
                            foreach (ConstructorDecl ctor in node.ConstructorList)
                            {
                                bool isShared = false;
                                for (int i = 0; i < ctor.Modificators.Count; i++)
                                {
                                    if ((ctor.Modificators[i].Modifiers & Modifers.Shared) == Modifers.Shared)
                                    {
                                        if (hasSharedConstructor)
                                            compilationInfo.AddErrorMessage("MoreThenOneSharedConstructor", ctor.Location, ctor);
                                        else
                                            hasSharedConstructor = true;

                                        isShared = true;
                                    }
                                }
                                if (!isShared)
                                {
                                    if (ctor.Parameters == null || ctor.Parameters.Count == 0)
                                    {
                                        hasDefaultConstructor = true;
                                        defaultConstructorRange = ctor.Location;
                                    }
                                    hasInstanceConstructor = true;
                                }
                            }

                            // A part also scans the constructors of the parts listed so far in the
                            // first declaration's PartialTypes, skipping itself.
                            if (node.IsPart)
                            {
                                foreach (var type in node.BaseType.PartialTypes)
                                {

                                    ClassDecl partType = type as ClassDecl;
                                    if (partType != null && node != partType)
                                    {
                                        foreach (ConstructorDecl ctor in partType.ConstructorList)
                                        {
                                            bool isShared = false;
                                            for (int i = 0; i < ctor.Modificators.Count; i++)
                                            {
                                                if ((ctor.Modificators[i].Modifiers & Modifers.Shared) == Modifers.Shared)
                                                {
                                                    if (hasSharedConstructor)
                                                        compilationInfo.AddErrorMessage("MoreThenOneSharedConstructor", ctor.Location, ctor);
                                                    else
                                                        hasSharedConstructor = true;

                                                    isShared = true;
                                                }
                                            }
                                            if (!isShared)
                                            {
                                                if (ctor.Parameters == null || ctor.Parameters.Count == 0)
                                                {
                                                    hasDefaultConstructor = true;
                                                    defaultConstructorRange = ctor.Location;
                                                }
                                                hasInstanceConstructor = true;
                                            }
                                        }
                                    }
                                }
                            }

                            // A struct may not declare an explicit parameterless instance
                            // constructor. The error points at the last one found.
                            if (node.IsStruct)
                            {
                                if (hasDefaultConstructor)
                                    compilationInfo.AddErrorMessage("ExampleCTORinStruct",defaultConstructorRange);
                            }

                            // A default public parameterless constructor is generated only for a
                            // class that is neither partial nor a struct and has no instance
                            // constructor; partial classes are handled in Visit(Program). It is
                            // appended before the loop below, so it is named and visited like a
                            // declared one.
                            if ((node.ConstructorList.Count == 0 && !ignoreErrors) || (!hasInstanceConstructor && !ignoreErrors))
                            {
                                if ((node.TotalModifers & Modifers.Partial) != Modifers.Partial && !node.IsStruct)
                                {

                                    ConstructorDecl generatedConstructor = new ConstructorDecl();
                                    generatedConstructor.IsAutoGenered = true;

                                    generatedConstructor.RetType = TypeDescriptorManager.VoidType;
                                    generatedConstructor.FullBody = new FunctionBody();
                                    generatedConstructor.FullBody.Body = new BlockStmt();
                                    ModifierDecl modificatorDecl = new ModifierDecl();

                                    modificatorDecl.Modifiers = Modifers.Public;
                                    modificatorDecl.Location = new FileRange();
                                    generatedConstructor.Modificators.Add(modificatorDecl);

                                    generatedConstructor.Name = new Identifier(node.Name.Names[node.Name.Names.Count - 1], node.Name.Location);
                                    node.ConstructorList.Add(generatedConstructor);
                                }
                            }
                            // In the same way, a non-partial class gets a generated shared
                            // constructor only when one of its shared fields has an initializer.
                            if (!hasSharedConstructor && !ignoreErrors)
                            {
                                if ((node.TotalModifers & Modifers.Partial) != Modifers.Partial && !node.IsStruct)
                                {
                                    bool hasSharedField = false;
                                    foreach (FieldDecl field in node.FieldList)
                                    {
                                        
                                        if (field.FieldVar.Init != null && (field.TotalModificators & Modifers.Shared) == Modifers.Shared)
                                        {
                                            hasSharedField = true;
                                        }
                                    }
                                    if (hasSharedField)
                                    {
                                        ConstructorDecl generatedConstructor = new ConstructorDecl();

                                        generatedConstructor.RetType = TypeDescriptorManager.VoidType;
                                        generatedConstructor.FullBody = new FunctionBody();
                                        generatedConstructor.FullBody.Body = new BlockStmt();
                                        ModifierDecl modificatorDecl = new ModifierDecl();
                                        modificatorDecl.Modifiers = Modifers.Shared;
                                        modificatorDecl.Location = new FileRange();
                                        generatedConstructor.Modificators.Add(modificatorDecl);

                                        generatedConstructor.Name = new Identifier(node.Name.Names[node.Name.Names.Count - 1], node.Name.Location);
                                        node.ConstructorList.Add(generatedConstructor);
                                    }
                                }
                            }

                            // Set whenever the scan found no shared constructor, including the
                            // case where one was just generated above.
                            if (!hasSharedConstructor)
                                node.IsUserGeneratedStaticCtor = true;

                            // Each constructor, declared or generated, is checked, named and then
                            // visited so it gets registered. A shared constructor with parameters
                            // is reported.
                            foreach (ConstructorDecl ctor in node.ConstructorList)
                            {
                                bool isShared = false;
                                for (int i = 0; i < ctor.Modificators.Count; i++)
                                {
                                    if ((ctor.Modificators[i].Modifiers & Modifers.Shared) == Modifers.Shared)
                                    {
                                        isShared = true;
                                        break;
                                    }
                                }
                                if (isShared && ctor.Parameters.Count != 0)
                                    compilationInfo.AddErrorMessage("SharedConstructorHaveParams", ctor.Location);



                                string namemass = node.Name.Names[currentType.Name.Names.Count - 1];
                                string ctorname = ctor.Name.Text;
                                // Naming example for class Point: a constructor named Create is
                                // renamed Point and flagged. One named FromXY keeps its name and
                                // gets a ConstructorName attribute with the string FromXY.
                                if (ctorname.Equals("CREATE", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    ctor.Name.Text = namemass;
                                    ctor.IsCreteNamed = true;
                                }

                                if (!ctor.Name.Text.Equals(namemass, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    AttribDecl
                                        attribDecl = new AttribDecl();
                                    attribDecl.Name = new LongName("ConstructorName");
                                    AttribParams
                                        attribParams = new AttribParams();
                                    attribParams.ParamValue = new StringLiter(ctor.Name.Text);
                                    attribDecl.Parameters.Add(attribParams);
                                    ctor.Attributes.Add(attribDecl);
                                }

                                ctor.Accept(this);
                            }
                            // Methods are visited last, after every constructor is registered.
                            foreach (MethodDecl method in node.MethodList)
                                method.Accept(this);
                        }
                    }
                }
            }
        }

        public override void Visit(InterfaceDecl node)
        {
            // Stays true until the end of this visit, so the properties and events below are
            // merged and generated as interface members.
            this.isInterface = true;
            this.currentType = node;
            node.Name.AppendNamespace(currentNamespace);


            // The simple name is first checked against the members of the namespace's globals
            // class.
            IList<IdentifierItem> symbol = currentGlobal.SymbolTable.LookUp(node.Name.Names[node.Name.Names.Count - 1], false);
            if (symbol != null && symbol.Count > 0)
            {
                List<string> list = new List<string>(); list.Add(node.Name.Names[node.Name.Names.Count - 1]);
                compilationInfo.AddErrorMessage("MemberAlreadyDefine", list, node.Name.Location, node);
            }


            IList<IdentifierItem> symbol2 = rootNode.SymbolTable.LookUp(node.Name.ToString() ?? "");
            node.TotalModifers = mergeModificator.MergeInterface(node.Modificators);

            // The partial rule is the same as for classes: both declarations must be partial. A
            // later part then shares the first declaration's table and attributes and is linked to
            // it through BaseType.
            if ((symbol2 != null) && (symbol2.Count > 0))
            {
                //добавление в partialInterface 
                if ((node.TotalModifers & Modifers.Partial) != Modifers.Partial ||
                     (((TypeDescriptor)symbol2[0].Type).ForeType.TotalModifers & Modifers.Partial) !=
                                                                                                    Modifers.Partial)
                {
                    // error 
                    List<string> list = new List<string>(); list.Add(node.Name.OriginalValue ?? "");
                    compilationInfo.AddErrorMessage("TypeAlreadyDefined", list, node.Name.Location, node);
                }
                else
                {
                    TypeDeclObj Partial = ((TypeDescriptor)symbol2[0].Type).ForeType;
                    Partial.PartialTypes.Add(node);

                    node.SymbolTable = Partial.SymbolTable;
                    ((List<AttribDecl>)node.Attributes).AddRange(Partial.Attributes);
                    node.IsPart = true;
                    node.BaseType = Partial;

                }
            }
            else
            {
                // The first declaration is registered in the root table and queued when partial,
                // so Visit(Program) can merge the parts' base lists.
                rootNode.SymbolTable.AddSymbol(node.Name.ToString() ?? "", TypeDescriptorManager.GetTypeDescriptor(node));
                if ((node.TotalModifers & Modifers.Partial) == Modifers.Partial)
                    parialInterfaces.Add(node);
            }

            // Unlike in classes, interface methods are visited before properties and events.
            foreach (MethodDecl method in node.MethodList)
                method.Accept(this);

            foreach (PropertyDecl property in node.PropertyList)
                property.Accept(this);

            foreach (EventDecl evt in node.EventList)
                evt.Accept(this);

            isInterface = false;
        }

        /// <summary>
        /// Statement visits here only walk into nested blocks, so ExceptOnClause nodes are reached
        /// at any depth. Expressions are not visited.
        /// </summary>
        public override void Visit(BlockStmt node)
        {
            foreach (Statement st in node.Opers)
                st.Accept(this);
        }

        /// <summary>
        /// The try block is always visited; the except and finally blocks only when present.
        /// </summary>
        public override void Visit(TryStmt node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            node.TryBlock.Accept(this);
            if (node.ExceptBlock != null)
                node.ExceptBlock.Accept(this);
            if (node.FinallyBlock != null)
                node.FinallyBlock.Accept(this);
        }

        /// <summary>
        /// Only the loop body is walked.
        /// </summary>
        public override void Visit(WhileStmt node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            node.Body.Accept(this);
        }

        public override void Visit(RepeatStmt node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            node.Body.Accept(this);
        }

        public override void Visit(ForStmt node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            node.Body.Accept(this);
        }

        public override void Visit(ForEachStmt node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            node.Body.Accept(this);
        }

        public override void Visit(IfStmt node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node.ThenStmt != null)
                node.ThenStmt.Accept(this);
            if (node.ElseStmt != null)
                node.ElseStmt.Accept(this);
        }

        /// <summary>
        /// A case block or the else block is visited only when it has an operator list.
        /// </summary>
        public override void Visit(SwitchStmt node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node.CaseStatements != null)
            {
                for (int i = 0; i < node.CaseStatements.Count; i++)
                {
                    if (node.CaseStatements[i].CaseBlock != null)
                        if (node.CaseStatements[i].CaseBlock.Opers != null)
                            node.CaseStatements[i].CaseBlock.Accept(this);
                }
                if (node.ElseBlock != null)
                    if (node.ElseBlock.Opers != null)
                        node.ElseBlock.Accept(this);
            }
        }

        public override void Visit(ExceptSimple node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node.Body != null)
                node.Body.Accept(this);
        }

        /// <summary>
        /// Each on-clause is visited, then the else branch when present.
        /// </summary>
        public override void Visit(ExceptSpecific node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            foreach (var exceptOn in node.ExceptOnList)
                exceptOn.Accept(this);
            if (node.ElseStmt != null)
                node.ElseStmt.Accept(this);
        }

        public override void Visit(UsingStmt node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node.Body != null)
                node.Body.Accept(this);
        }

        /// <summary>
        /// Chains the clause's own table under the current method's table and registers the
        /// caught-exception variable there, not in the method's table. A name already in the
        /// method's table is reported as VarAlredyDefined but still added.
        /// </summary>
        public override void Visit(ExceptOnClause node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            node.SymbolTable.Parent = currentMethod.SymbolTable;

            //Добавляем символ переменной в таблицу символов функции/процедуры
            if (node.Id != null)
            {
                IList<IdentifierItem> symbol = currentMethod.SymbolTable.LookUp(node.Id.Text ?? "", true);
                if ((symbol != null) && (symbol.Count > 0))
                {
                    List<string> list = new List<string>(); list.Add(node.Id.OriginalValue ?? "");
                    compilationInfo.AddErrorMessage("VarAlredyDefined", list, node.Location, node);
                }

                // A VarDecl is built from the clause's identifier and type, so the variable is
                // described by a LocalDescriptor like an ordinary local.
                node.Var = new VarDecl();
                node.Var.Name = node.Id;
                node.Var.VarType = node.Type;
                node.SymbolTable.AddSymbol(node.Var.Name.Text, new LocalDescriptor(node.Var));
            }
        }

        public override void Visit(MethodDecl node)
        {
            // The method's table chains to its type's table, with the namespace globals table as
            // Global.
            node.SymbolTable.Parent = currentType.SymbolTable;
            node.SymbolTable.Global = currentGlobal.SymbolTable;
            this.currentMethod = node;
            
            // A dotted name may not carry modifiers, so they are reported and removed, and Public
            // is always added. The message is WrongUsingMogifiersInInterface when the name starts
            // with the current type's full name, and WrongMethodModifier otherwise. Example:
            // Virtual on a method named IFoo.Bar gives WrongMethodModifier listing Virtual and
            // leaves only Public.
            if (node.Name.ToString().Contains("."))
            {
                if (node.Modificators.Count > 0)
                {
                    if (node.Name.ToString().StartsWith(currentType.Name.ToString()))
                    {
                        compilationInfo.AddErrorMessage("WrongUsingMogifiersInInterface", node.Location);
                        node.Modificators = new List<ModifierDecl>();
                    }
                    else
                    {


                        IList<string> matrix = new List<string>();
                        foreach (ModifierDecl md in node.Modificators)
                        {
                            matrix.Add(md.Modifiers.ToString());
                        }
                        compilationInfo.AddErrorMessage("WrongMethodModifier", matrix, node.Location);
                        node.Modificators = new List<ModifierDecl>();
                    }
                }
                node.Modificators.Add(new ModifierDecl(Modifers.Public));
            }


            // Parameters go into the method's table first, so locals registered later are checked
            // against them.
            foreach (Param par in node.Parameters)
                par.Accept(this);

            MethodDescriptor tmpDecl = new MethodDescriptor(node);
            // Property accessors skip this merge and keep the TotalModificators copied from their
            // property.
            if (!node.IsProperty)
                node.TotalModificators = mergeModificator.MergeMethod(node.Modificators);
            if (((node.TotalModificators & Modifers.Final) == Modifers.Final) && (node.TotalModificators & Modifers.Override) != Modifers.Override)
                compilationInfo.AddErrorMessage("CantUseFinal", node.Location);



            IList<IdentifierItem> symbol4ph2 = null;

            // A global method is also checked against the globals table by its simple name, and
            // against the root table by its namespace-qualified name.
            if (currentType == currentGlobal)
            {
                symbol4ph2 = currentType.SymbolTable.LookUp(node.Name.Text);
                IList<IdentifierItem> symbol2ph2 = rootNode.SymbolTable.LookUp(currentNamespace.Name.ToString() + "." + node.Name.ToString());
                if (symbol4ph2 != null || symbol2ph2 != null)
                {
                    List<IdentifierItem> l = new List<IdentifierItem>();
                    l.AddRange(symbol4ph2);
                    l.AddRange(symbol2ph2);
                    symbol4ph2 = l;
                }
            }

            // The type's table is also searched for a method with the same signature.
            MethodDescriptor symbol = currentType.SymbolTable.LookUp(tmpDecl, true);


            // True only when a same-signature method was found and its name is not empty.
            bool isNotEmptyNameMethod = !String.IsNullOrEmpty(symbol != null ? symbol.Name.ToString() : null);

            // On a clash, a method named like its class gets MemberNamedAsClassError and the visit
            // carries on. Any other clash is reported as DoubleNamedMethod for a same-signature
            // match or MethodAlreadyDefined for a name match, and the visit stops before the body
            // and locals. Without a clash, the method is added to the type's table unless it is a
            // property accessor.
            if (symbol != null || (symbol4ph2 != null && symbol4ph2.Count > 0))
            {
                if (string.Compare(currentType.Name.Names[currentType.Name.Names.Count - 1], node.Name.Text, true, CultureInfo.InvariantCulture) == 0)
                {
                    compilationInfo.AddErrorMessage("MemberNamedAsClassError", null, node.Location, node);
                }
                else
                {
                    if (isNotEmptyNameMethod)
                    {
                        compilationInfo.AddErrorMessage("DoubleNamedMethod", node.Location, node, node.Name.OriginalValue);
                        return;
                    }
                    else
                    {
                        List<string> list = new List<string>(); list.Add(node.Name.OriginalValue ?? "");
                        compilationInfo.AddErrorMessage("MethodAlreadyDefined", list, node.Location, node);
                        return;
                    }

                }
            }
            else if (!node.IsPropertyInside)
            {
                //Добавление метода в таблицу символов типа
                currentType.SymbolTable.AddSymbol(node.Name.Text ?? "", tmpDecl);
            }



            // The body is walked for except clauses first, then local variables are registered.
            if (node.FullBody.Body != null)
                node.FullBody.Body.Accept(this);

            //Заносим объявления переменных в таблицу символов
            foreach (VarDecl var in node.LocalVariables)
                var.Accept(this);

            // In a struct, protected, protected friend, virtual and abstract members are each
            // reported under WrongStructConstructor with the modifier's text, so a protected
            // virtual method gets two messages. Accessors are skipped here because
            // Visit(PropertyDecl) checks the property itself.
            if (currentType is ClassDecl && ((ClassDecl)currentType).IsStruct && !node.IsProperty)
            {
                if ((node.TotalModificators & Modifers.Protected) == Modifers.Protected)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "protected", node.Name.ToString());
                }
                if ((node.TotalModificators & Modifers.ProtectedFrend) == Modifers.ProtectedFrend)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "protected friend", node.Name.ToString());
                }
                if ((node.TotalModificators & Modifers.Virtual) == Modifers.Virtual)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "virtual", node.Name.ToString());
                }
                if ((node.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "abstract", node.Name.ToString());
                }
            }

        }

        public override void Visit(ConstructorDecl node)
        {

            // The return type becomes the declaring type, replacing the void type that generated
            // constructors start with.
            node.RetType = TypeDescriptorManager.GetTypeDescriptor(currentType);
            node.SymbolTable.Parent = currentType.SymbolTable;
            currentMethod = node;

            ConstructorDescriptor tmpDecl = new ConstructorDescriptor(node);

            node.TotalModificators = mergeModificator.MergeConstructor(node.Modificators);

            // A clash needs a same-signature constructor with the same Shared bit. A shared and an
            // instance constructor of equal signature are therefore both registered.
            ConstructorDescriptor symbol = currentType.SymbolTable.LookUp(tmpDecl);
            if (symbol != null && ((int)(node.TotalModificators & Modifers.Shared)) == ((int)(symbol.ForeConstructor.TotalModificators & Modifers.Shared)))
            {
                List<string> list = new List<string>(); list.Add(node.Name.OriginalValue ?? "");
                compilationInfo.AddErrorMessage("ConstructorAlreadyDefined", list, node.Location, node);
                return;
            }

            //Добавление конструктора в таблицу символов типа
            currentType.SymbolTable.AddSymbol(node.Name.Text ?? "", tmpDecl);

            // After registration, the parameters, body and locals are handled as for methods.
            foreach (Param par in node.Parameters)
                par.Accept(this);

            if (node.FullBody.Body != null)
                node.FullBody.Body.Accept(this);

            //Заносим объявления переменных в таблицу символов
            foreach (VarDecl var in node.LocalVariables)
                var.Accept(this);
        }

        public override void Visit(Param node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // A parameter whose name is already in the method's table is reported but still added.
            // The message is DoublingIdentValue when the parameter's text is exactly VALUE, as for
            // the value parameter GenerateSetMethod appends after the indexers, and
            // VarAlredyDefined otherwise.
            IList<IdentifierItem> symbol = currentMethod.SymbolTable.LookUp(node.ParamName.ToString() ?? "", true);
            if ((symbol != null) && (symbol.Count > 0))
            {
                if (node.ParamName.Text != "VALUE")
                {
                    List<string> list = new List<string>(); list.Add(node.OriginalValue ?? "");
                    compilationInfo.AddErrorMessage("VarAlredyDefined", list, node.ParamName.Location, node);
                }
                else
                {
                    compilationInfo.AddErrorMessage("DoublingIdentValue", node.ParamName.Location, node);
                }
            }

            ParamDescriptor decl = new ParamDescriptor(node);
            currentMethod.SymbolTable.AddSymbol(node.ParamName.Text ?? "", decl);
        }

        public override void Visit(VarDecl node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // A duplicate local is reported but still added.
            IList<IdentifierItem> symbol = currentMethod.SymbolTable.LookUp(node.Name.ToString() ?? "", true);
            if ((symbol != null) && (symbol.Count > 0))
            {
                List<string> list = new List<string>(); list.Add(node.OriginalValue ?? "");
                compilationInfo.AddErrorMessage("VarAlredyDefined", list, node.Name.Location, node);
            }

            // Names are compared with the type's simple name ignoring case, using the invariant
            // culture. In class Point, a local named point is reported as MemberNamedAsClassError.
            if (string.Compare(currentType.Name.Names[currentType.Name.Names.Count - 1], node.Name.Text, true, CultureInfo.InvariantCulture) == 0)
            {
                compilationInfo.AddErrorMessage("MemberNamedAsClassError", null, node.Name.Location, node);
            }
            LocalDescriptor decl = new LocalDescriptor(node);
            currentMethod.SymbolTable.AddSymbol(node.Name.Text ?? "", decl);
        }

        public override void Visit(ArrayDecl node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Registered as a local without the duplicate and class-name checks that VarDecl gets.
            LocalDescriptor decl = new LocalDescriptor((VarDecl)node);
            currentMethod.SymbolTable.AddSymbol(node.Name.Text ?? "", decl);
        }

        public override void Visit(DelegateDecl node)
        {
            // The declared name is checked against the globals table before it is qualified with
            // the namespace.
            IList<IdentifierItem> symbol = currentGlobal.SymbolTable.LookUp(node.Name.ToString(), false);
            if (symbol != null && symbol.Count > 0)
            {
                List<string> list = new List<string>(); list.Add(node.Name.Names[node.Name.Names.Count - 1]);
                compilationInfo.AddErrorMessage("MemberAlreadyDefine", list, node.Name.Location, node);
            }
            node.Name.AppendNamespace(currentNamespace);

            node.TotalModifers = mergeModificator.MergeDelegate(node.Modificators);

            // A full-name clash in the root table is reported as MethodAlreadyDefined, and the
            // delegate is not registered. Otherwise it is added as a type.
            IList<IdentifierItem> symbol2 = rootNode.SymbolTable.LookUp(node.Name.ToString() ?? "");
            if ((symbol2 != null) && (symbol2.Count > 0))
            {
                List<string> list = new List<string>(); list.Add(node.Name.OriginalValue ?? "");
                compilationInfo.AddErrorMessage("MethodAlreadyDefined", list, node.Location, node);
            }
            else
            {
                rootNode.SymbolTable.AddSymbol(node.Name.ToString() ?? "", TypeDescriptorManager.GetTypeDescriptor(node));
            }
        }

        public override void Visit(EnumDecl node)
        {
            // currentType becomes the enum, so its members register into the enum's table.
            this.currentType = node;

            IList<IdentifierItem> symbol = currentGlobal.SymbolTable.LookUp(node.Name.ToString(), false);
            if (symbol != null && symbol.Count > 0)
            {
                List<string> list = new List<string>(); list.Add(node.Name.Names[node.Name.Names.Count - 1]);
                compilationInfo.AddErrorMessage("MemberAlreadyDefine", list, node.Name.Location, node);
            }


            node.Name.AppendNamespace(currentNamespace);
            // Hits in the root table and in the globals table under the qualified name are
            // combined. Either one is reported as TypeAlreadyDefined, yet the enum is registered
            // in every case.
            IList<IdentifierItem> symbol2 = rootNode.SymbolTable.LookUp(node.Name.ToString() ?? "");
            ((List<IdentifierItem>)symbol2).AddRange(currentGlobal.SymbolTable.LookUp(node.Name.ToString() ?? ""));
            if ((symbol2 != null) && (symbol2.Count > 0))
            {
                List<string> list = new List<string>(); list.Add(node.Name.OriginalValue ?? "");
                compilationInfo.AddErrorMessage("TypeAlreadyDefined", list, node.Name.Location, node);
            }
            rootNode.SymbolTable.AddSymbol(node.Name.ToString() ?? "", TypeDescriptorManager.GetTypeDescriptor(node));
            node.TotalModifers = mergeModificator.MergeEnum(node.Modificators);

            // Each member is registered first and then given the enum's type descriptor.
            foreach (EnumMembersDecl member in node.Members)
            {
                member.Accept(this);
                member.TypeDescriptor = TypeDescriptorManager.GetTypeDescriptor(node);

            }
        }

        public override void Visit(EnumMembersDecl node)
        {
            // Members are checked for duplicates within the enum and against the enum's simple
            // name. They are registered as field descriptors even when an error was reported.
            IList<IdentifierItem> symbol = currentType.SymbolTable.LookUp(node.Name.Text ?? "");
            if ((symbol != null) && (symbol.Count > 0))
            {
                List<string> list = new List<string>(); list.Add(node.Name.OriginalValue ?? "");
                compilationInfo.AddErrorMessage("MemberAlreadyDefine", list, node.Location, node);
            }
            if (string.Compare(currentType.Name.Names[currentType.Name.Names.Count - 1], node.Name.Text, true, CultureInfo.InvariantCulture) == 0)
            {
                compilationInfo.AddErrorMessage("MemberNamedAsClassError", null, node.Location, node);
            }
            currentType.SymbolTable.AddSymbol(node.Name.Text ?? "", new FieldDescriptor(node));
        }

        public override void Visit(ConstDecl node)
        {
            IList<IdentifierItem> symbol = null;

            // Only a constant of the globals class is also checked against the root table, and
            // then by its own unqualified name.
            if (currentType == currentGlobal)
            {
                symbol = rootNode.SymbolTable.LookUp(node.Name.ToString() ?? "");
            }


            IList<IdentifierItem> symbol2 = currentType.SymbolTable.LookUp(node.Name.ToString() ?? "");
            if ((symbol2 != null && symbol2.Count > 0) || symbol != null && symbol.Count > 0)
            {
                List<string> list = new List<string>(); list.Add(node.Name.OriginalValue ?? "");
                compilationInfo.AddErrorMessage("MemberAlreadyDefine", list, node.Location, node);
            }
            // A constant named like its type is reported and left out of the table. Any other
            // constant is added, even after a duplicate report.
            if (string.Compare(currentType.Name.Names[currentType.Name.Names.Count - 1], node.Name.Text, true, CultureInfo.InvariantCulture) == 0)
            {
                compilationInfo.AddErrorMessage("MemberNamedAsClassError", null, node.Location, node);
            }
            else
                currentType.SymbolTable.AddSymbol(node.Name.Text ?? "", new ConstantDescriptor(node));

            // Modifiers are merged after registration in both cases, so the struct checks below
            // can read them.
            node.TotalModificators = mergeModificator.MergeConst(node.Modificators);

            if (currentType is ClassDecl && ((ClassDecl)currentType).IsStruct)
            {
                if ((node.TotalModificators & Modifers.Protected) == Modifers.Protected)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "protected", node.Name.ToString());
                }
                if ((node.TotalModificators & Modifers.ProtectedFrend) == Modifers.ProtectedFrend)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "protected friend", node.Name.ToString());
                }
                if ((node.TotalModificators & Modifers.Virtual) == Modifers.Virtual)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "virtual", node.Name.ToString());
                }
                if ((node.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "abstract", node.Name.ToString());
                }
            }
        }

        /// <summary>
        /// Returns true when some declaration's Modifiers equals modif exactly. A declaration that
        /// combines Abstract with another flag therefore does not match, and an empty list gives
        /// false.
        /// </summary>
        private static bool CheckModifier(Modifers modif, IList<ModifierDecl> list)
        {
            bool retVal = false;
            foreach (ModifierDecl md in list)
            {
                if (md.Modifiers == modif)
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Builds the set_ accessor method of a property. It returns void, takes the property's
        /// indexers as leading parameters and a VALUE parameter of the property's type last.
        /// Example: property Item with indexer i gives set_Item(i, VALUE).
        /// </summary>
        private MethodDecl GenerateSetMethod(PropertyDecl node)
        {

            MethodDecl method = new MethodDecl();
            method.Attributes = new List<AttribDecl>();
            method.IsProperty = true;
            method.BaseProperty = node;


            // Inside an interface, or for an abstract property, the accessor is abstract and
            // virtual, and the property's set body is replaced with an empty InlineAccessor.
            if (CheckModifier(Modifers.Abstract, node.Modificators) || isInterface)
            {
                method.Modificators.Add(new ModifierDecl(Modifers.Abstract));
                method.Modificators.Add(new ModifierDecl(Modifers.Virtual));
                node.SetBody = new InlineAccessor();
            }
            else
            {
                // An inline accessor lends its body and attributes to the method.
                if (node.SetBody is InlineAccessor)
                {
                    method.Attributes = ((InlineAccessor)node.SetBody).Body.Attributes;
                    method.FullBody = ((InlineAccessor)node.SetBody).Body;
                    method.Location = node.Location;
                }

                // A simple accessor becomes a body holding one expression statement that names the
                // accessor's target, and the method is marked IsSimpleProp.
                SimpleAccessor simple = node.SetBody as SimpleAccessor;
                if (simple != null)
                {
                    var fullBody = new FunctionBody();
                    fullBody.Body = new BlockStmt();
                    method.IsSimpleProp = true;

                    SimpleObjExpr expr = new SimpleObjExpr(simple.Name);
                    expr.Location = node.Location;
                    fullBody.Body.Opers.Add(new ExprStmt(expr));
                    method.Location = node.SetBody.Location;
                    method.FullBody = fullBody;
                }
            }

            method.Name = new Identifier("set_" + node.Name.Text, node.Location);
            // The accessor takes the property's merged modifiers plus SpecialName, so
            // Visit(PropertyDecl) must merge the property's modifiers before calling this.
            method.TotalModificators = node.TotalModificators | Modifers.SpecialName;
            method.RetType = TypeDescriptorManager.VoidType;

            if (node.Indexers.Count > 0)
            {
                foreach (VarDecl declaration in node.Indexers)
                {
                    method.Parameters.Add(new Param(declaration.Name, declaration.VarType, ParamModifier.None));
                }
            }

            Param value = new Param(new Identifier("VALUE", node.Location), node.RetType, ParamModifier.None);

            method.Parameters.Add(value);
            // node.SetMethod must already be set, because its locals are reused here.
            // Visit(PropertyDecl) assigns an empty MethodDecl before the call for abstract
            // accessors.
            method.LocalVariables = node.SetMethod.LocalVariables;
            // IsPropertyInside keeps Visit(MethodDecl) from adding the accessor to the type's
            // table. IsProperty keeps it from re-merging the modifiers.
            method.IsPropertyInside = true;
            method.OriginalValue = node.Name.OriginalValue;
            if ((node.TotalModificators & Modifers.Shared) == Modifers.Shared)
                method.TotalModificators |= Modifers.Shared;

            return method;
        }

        /// <summary>
        /// Mirrors GenerateSetMethod for the get_ accessor. It returns the property's type and
        /// takes only the indexers as parameters; for Item with indexer i that gives get_Item(i).
        /// </summary>
        private MethodDecl GenerateGetMethod(PropertyDecl node)
        {
            MethodDecl method = new MethodDecl();
            method.Attributes = new List<AttribDecl>();
            method.IsProperty = true;
            method.BaseProperty = node;

            if (CheckModifier(Modifers.Abstract, node.Modificators) || isInterface)
            {
                method.Modificators.Add(new ModifierDecl(Modifers.Abstract));
                method.Modificators.Add(new ModifierDecl(Modifers.Virtual));
                node.GetBody = new InlineAccessor();
            }
            else
            {
                if (node.GetBody is InlineAccessor)
                {
                    method.Attributes = ((InlineAccessor)node.GetBody).Body.Attributes;
                    method.FullBody = ((InlineAccessor)node.GetBody).Body;
                    method.Location = node.Location;
                }

                SimpleAccessor simple = node.GetBody as SimpleAccessor;
                if (simple != null)
                {
                    method.IsSimpleProp = true;
                    var fullBody = new FunctionBody();
                    fullBody.Body = new BlockStmt();

                    SimpleObjExpr expr = new SimpleObjExpr(simple.Name);
                    expr.Location = node.Location;
                    fullBody.Body.Opers.Add(new ExprStmt(expr));
                    method.FullBody = fullBody;
                    method.Location = node.GetBody.Location;
                }
            }
            method.TotalModificators = node.TotalModificators | Modifers.SpecialName;

            method.Name = new Identifier("get_" + node.Name.Text, node.Location);
            method.RetType = node.RetType;

            if (node.Indexers.Count > 0)
            {
                foreach (VarDecl declaration in node.Indexers)
                {
                    method.Parameters.Add(new Param(declaration.Name, declaration.VarType, ParamModifier.None));
                }
            }

            // Like the setter, this needs node.GetMethod to be set already, because its locals are
            // reused.
            method.LocalVariables = node.GetMethod.LocalVariables;
            method.IsPropertyInside = true;

            method.OriginalValue = node.Name.OriginalValue;
            if ((node.TotalModificators & Modifers.Shared) == Modifers.Shared)
                method.TotalModificators |= Modifers.Shared;

            return method;
        }

        public override void Visit(PropertyDecl node)
        {
            // If the type's table already holds a matching property descriptor, the property is
            // reported and the visit stops, so no accessors are built for it.
            PropertyDescriptor symbol = currentType.SymbolTable.LookUp(new PropertyDescriptor(node));
            if (symbol != null)
            {
                List<string> list = new List<string>(); list.Add(node.Name.OriginalValue ?? "");
                compilationInfo.AddErrorMessage("MemberAlreadyDefine", list, node.Location, node);
                return;
            }

            // A property named like its type is reported and skipped in the same way.
            if (string.Compare(currentType.Name.Names[currentType.Name.Names.Count - 1], node.Name.Text, true, CultureInfo.InvariantCulture) == 0)
            {
                compilationInfo.AddErrorMessage("MemberNamedAsClassError", null, node.Location, node);
                return;
            }

            currentType.SymbolTable.AddSymbol(node.Name.Text ?? "", new PropertyDescriptor(node));
            // The merged modifiers must exist before the accessor generators copy them.
            node.TotalModificators = mergeModificator.MergeProperty(node.Modificators, isInterface);


            // An abstract accessor gets a generated method that is never visited, so its
            // parameters and body are not registered. Any other getter is generated and visited. A
            // property without a getter is marked write-only.
            if (node.GetBody != null)
            {
                if (node.GetBody is AbstractAccessor)
                {
                    node.GetMethod = new MethodDecl();
                    node.GetMethod = GenerateGetMethod(node);
                }
                else
                {
                    node.GetMethod = GenerateGetMethod(node);
                    node.GetMethod.Accept(this);

                    MethodBase curMethod = currentMethod;
                    currentMethod = node.GetMethod;

                    currentMethod = curMethod;
                }
            }
            else
            {
                node.IsWriteOnly = true;
            }

            // The setter is handled the same way. When there is no setter, a property that is
            // neither abstract nor virtual is marked read-only.
            if (node.SetBody != null)
            {
                if (node.SetBody is AbstractAccessor)
                {
                    node.SetMethod = new MethodDecl();
                    node.SetMethod = GenerateSetMethod(node);
                }
                else
                {
                    node.SetMethod = GenerateSetMethod(node);
                    node.SetMethod.Accept(this);

                    MethodBase curMethod = currentMethod;
                    currentMethod = node.SetMethod;

                    currentMethod = curMethod;
                }
            }
            else if ((node.TotalModificators & Modifers.Abstract) != Modifers.Abstract && (node.TotalModificators & Modifers.Virtual) != Modifers.Virtual)
            {
                node.IsReadOnly = true;
            }

            // The struct and Final checks use the property's merged modifiers, as in
            // Visit(MethodDecl).
            if (currentType is ClassDecl && ((ClassDecl)currentType).IsStruct)
            {
                if ((node.TotalModificators & Modifers.Protected) == Modifers.Protected)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "protected", node.Name.ToString());
                }
                if ((node.TotalModificators & Modifers.ProtectedFrend) == Modifers.ProtectedFrend)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "protected friend", node.Name.ToString());
                }
                if ((node.TotalModificators & Modifers.Virtual) == Modifers.Virtual)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "virtual", node.Name.ToString());
                }
                if ((node.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "abstract", node.Name.ToString());
                }
            }

            if ((node.TotalModificators & Modifers.Final) == Modifers.Final && (node.TotalModificators & Modifers.Override) != Modifers.Override)
                compilationInfo.AddErrorMessage("CantUseFinal", node.Location);

        }

        public override void Visit(EventDecl node)
        {
            // A duplicate or class-named event is reported but still registered, and its modifiers
            // are merged with the interface flag.
            IList<IdentifierItem> symbol = currentType.SymbolTable.LookUp(node.Name.ToString() ?? "");
            if ((symbol != null) && (symbol.Count > 0))
            {
                List<string> list = new List<string>(); list.Add(node.Name.OriginalValue ?? "");
                compilationInfo.AddErrorMessage("MemberAlreadyDefine", list, node.Location, node);
            }
            if (string.Compare(currentType.Name.Names[currentType.Name.Names.Count - 1], node.Name.Text, true, CultureInfo.InvariantCulture) == 0)
            {
                compilationInfo.AddErrorMessage("MemberNamedAsClassError", null, node.Location, node);
            }

            currentType.SymbolTable.AddSymbol(node.Name.Text ?? "", new EventDescriptor(node));
            node.TotalModificators = mergeModificator.MergeEvent(node.Modificators, isInterface);
        }

        public override void Visit(FieldDecl node)
        {
            IList<IdentifierItem> symbol = null;


            // A field of the globals class, that is, a global variable, is also looked up in the
            // root table under its namespace-qualified name.
            if (currentType == currentGlobal)
            {
                symbol = rootNode.SymbolTable.LookUp(currentNamespace.Name.ToString() + "." + node.FieldVar.Name.ToString());
            }

            IList<IdentifierItem> symbol2 = currentType.SymbolTable.LookUp(node.FieldVar.Name.ToString() ?? "");
            // Duplicates are reported, but the field is still added.
            if ((symbol2 != null && symbol2.Count > 0) || (symbol != null && symbol.Count > 0))
            {
                List<string> list = new List<string>(); list.Add(node.FieldVar.Name.OriginalValue ?? "");
                compilationInfo.AddErrorMessage("MemberAlreadyDefine", list, node.Location, node);
            }

            // A field named like its type is reported and is neither registered nor merged, so its
            // TotalModificators stays unchanged. For a global variable that is the value
            // MakeGlobalClass set, Shared included.
            if (string.Compare(currentType.Name.Names[currentType.Name.Names.Count - 1], node.FieldVar.Name.Text, true, CultureInfo.InvariantCulture) == 0)
            {
                compilationInfo.AddErrorMessage("MemberNamedAsClassError", null, node.Location, node);
            }
            else
            {
                currentType.SymbolTable.AddSymbol(node.FieldVar.Name.Text ?? "", new FieldDescriptor(node));
                // For a global variable, the merge includes the Shared declaration MakeGlobalClass
                // appended, so the field stays shared.
                node.TotalModificators = mergeModificator.MergeField(node.Modificators);
            }
            // Struct members get the same modifier checks as in Visit(MethodDecl).
            if (currentType is ClassDecl && ((ClassDecl)currentType).IsStruct)
            {
                if ((node.TotalModificators & Modifers.Protected) == Modifers.Protected)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "protected", node.Name.ToString());
                }
                if ((node.TotalModificators & Modifers.ProtectedFrend) == Modifers.ProtectedFrend)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "protected friend", node.Name.ToString());
                }
                if ((node.TotalModificators & Modifers.Virtual) == Modifers.Virtual)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "virtual", node.Name.ToString());
                }
                if ((node.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
                {
                    compilationInfo.AddErrorMessage("WrongStructConstructor", node.Location, "abstract", node.Name.ToString());
                }
            }
        }

        /// <summary>
        /// This pass registers nothing for these statements and expressions. The overrides do
        /// nothing and walk no children.
        /// </summary>
        public override void Visit(AssignStmt node)
        {
        }

        public override void Visit(ExprStmt node)
        {
        }

        public override void Visit(RaiseStmt node)
        {
        }

        public override void Visit(ReturnStmt node)
        {
        }

        public override void Visit(ArrayAccessExpr node)
        {

        }

        public override void Visit(AsIsExpr node)
        {

        }

        public override void Visit(BinarExpr node)
        {

        }

        public override void Visit(CallExpr node)
        {

        }

        public override void Visit(DotExpr node)
        {

        }

        public override void Visit(FieldAccessExpr node)
        {

        }

        public override void Visit(NewExpr node)
        {

        }

        public override void Visit(TernarExpr node)
        {

        }

        public override void Visit(UnarExpr node)
        {

        }
    }
}
