/*
 * Defines the output assembly and its types with Reflection.Emit, then finishes, saves and moves
 * the result. TypeCreateVisitor walks the AST from Program down through namespaces to each
 * interface, class, struct and enum. It creates a TypeBuilder or enum builder for each one and
 * stores it in the shared GenerationContext, visiting referenced internal types first so that
 * bases exist before the types that use them. CodeGenerator drives the work in order: BeginOutput
 * creates the assembly and module that the visitor defines types on, GenerateTypes and Generate
 * run visitors over the same context, and EndOutput creates every type, sets the entry point,
 * saves the image and moves it out of the temporary directory.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Diagnostics;
using System.Diagnostics.SymbolStore;

using System.IO;
using System.Collections.Generic;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.Semantic;

namespace Dorlalix.Fore.CodeGen
{
	/// <summary>
	/// Defines types only, depth-first. Visiting a member does not emit it; it visits the internal
	/// types that the member mentions, so those types are defined before the type that uses them.
	/// </summary>
	internal class TypeCreateVisitor : AbstractAstVisitor
	{
        private GenerationContext context;
        /// <summary>
        /// Builder of the class whose nested enums are being defined. It is null outside that step,
        /// and a null value makes Visit(EnumDecl) define module-level enums.
        /// </summary>
        private TypeBuilder tb;
        private Type currentEnumBuilder;
        /// <summary>
        /// Outermost interface whose definition is in progress. If resolving a base list leads back
        /// to it, that visit stops instead of recursing forever. Only the outermost interface is
        /// tracked, and it is cleared when its definition ends.
        /// </summary>
        public InterfaceDecl visitInterface;
        /// <summary>
        /// Classes whose definition is in progress, used as a set; the values are placeholders. A
        /// class reached again through its own bases or members is skipped, which breaks cycles
        /// between classes that refer to each other.
        /// </summary>
        private Dictionary<ClassDecl, object> visitClass = new Dictionary<ClassDecl, object>();
        /// <summary>
        /// True only while enum lists are being visited. Visit(EnumDecl) does nothing when it is
        /// false, so enums reached through type descriptors or member types are not defined at that
        /// point.
        /// </summary>
        private bool isClass = false;


        public TypeCreateVisitor(GenerationContext context) : base()
        {
            this.context = context;
        }

        public override void Visit(Program node)
        {
            foreach (CompileUnit cu in node.CompileUnits)
            {
                cu.Accept(this);
            }
        }

        public override void Visit(CompileUnit node)
        {
            foreach (NamespacesDecl no in node.NamespacesList)
            {
                no.Accept(this);
            }
        }

        public override void Visit(NamespacesDecl node)
        {
            // Interfaces are defined first, then classes and structs through the same ClassDecl
            // visit, so class base lists can find interfaces already in TypeMap.
            foreach (InterfaceDecl id in node.InterfaceList)
            {
                id.Accept(this);
            }
            foreach (ClassDecl cd in node.ClassList)
            {
                cd.Accept(this);
            }
            foreach (ClassDecl cd in node.StructList)
            {
                cd.Accept(this);
            }

            // Enums come after the namespace's classes and structs, with isClass raised so that
            // Visit(EnumDecl) acts. tb is null here, so these become module-level enums.
            isClass = true;
            foreach (EnumDecl ed in node.EnumList)
            {
                ed.Accept(this);
            }
            isClass = false;

            foreach (DelegateDecl dd in node.DelegateList)
            {
                dd.Accept(this);
            }
            foreach (NamespacesDecl nd in node.ChildNamespaces)
            {
                nd.Accept(this);
            }
        }

        public override void Visit(InterfaceDecl node)
        {
            // This interface is being reached again while its own base list is resolved, directly
            // or through other interfaces; returning ends the recursion.
            if (node == visitInterface)
            {
                return;
            }

            // TypeMap is keyed by the name text, so an interface that is already defined is
            // skipped and each name is defined once.
            if (!context.TypeMap.ContainsKey(node.Name.ToString()))
            {
                bool needReset = false;
                if (visitInterface == null)
                {
                    visitInterface = node;
                    needReset = true;
                }
                TypeAttributes ca = EnumConverter.GenTypeAttributes(node.TotalModifers);
                // ClassSemanticsMask has the same value as TypeAttributes.Interface, so together
                // with Abstract this marks the type as an interface.
                ca |= TypeAttributes.ClassSemanticsMask | TypeAttributes.Abstract;

                // Base interfaces are visited first so that they are in TypeMap before
                // GetTypeFromObjSig looks them up below.
                foreach (TypeDescriptor bi in node.BaseList)
                {
                    bi.Accept(this);
                }

                List<Type> intName = new List<Type>();
                if (node.BaseList != null)
                {
                    foreach (TypeDescriptor tDesc in node.BaseList)
                    {
                        intName.Add(context.GetTypeFromObjSig(tDesc, node));
                    }
                }

                // Member types are visited before the interface itself is defined, so any internal
                // type that a method, property or event names is defined first.
                foreach (MethodDecl md in node.MethodList)
                {
                    md.Accept(this);
                }
                foreach (PropertyDecl pd in node.PropertyList)
                {
                    pd.Accept(this);
                }

                foreach (EventDecl ed in node.EventList)
                {
                    ed.Accept(this);
                }


                // The interface is defined only now, after its bases and member types, and stored
                // under the same name key that the check above used.
                context.TypeMap[node.Name.ToString()] = context.BldModule.DefineType(node.Name.ToString(), ca, null, intName.ToArray());



                if (needReset)
                {
                    visitInterface = null;
                }
            }
        }

        /// <summary>
        /// Defines the type that a descriptor points at: the internal type itself, or for a system
        /// generic with HasForeGenericParam set, each generic argument in turn. Every other
        /// descriptor needs nothing here.
        /// </summary>
        public override void Visit(TypeDescriptor node)
        {
            if (node == null)
            {
                throw new System.ArgumentNullException("node");
            }

            if (node.IsInternal)
            {
                node.ForeType.Accept(this);
            }
            else if (node.IsSystem && node.HasGenericParams() && node.HasForeGenericParam)
            {
                foreach (TypeDescriptor gp in node.GenericParams)
                {
                    gp.Accept(this);
                }
            }
        }

        public override void Visit(EnumDecl node)
        {
            var Attr = EnumConverter.GenTypeAttributes(node.TotalModifers);

            // Inside an enum list each EnumDecl is defined once: the first visit clears FirstPass
            // and every later visit returns.
            if (isClass)
            {
                if (node.FirstPass)
                {
                    node.FirstPass = false;
                }
                else
                {
                    return;
                }
            }

            if (isClass)
            {
                // At namespace level tb is null, and the enum is a module enum whose underlying
                // type is the CLR type of its base class. Inside a class it becomes a public
                // sealed nested type of that class, derived from TypeManager.EnumType.
                if (tb == null)
                {
                    currentEnumBuilder = context.BldModule.DefineEnum(node.Name.ToString(), Attr, node.BaseClass.ClrType);
                }
                else
                {
                    currentEnumBuilder = tb.DefineNestedType(node.Name.ToString(), TypeAttributes.NestedPublic | TypeAttributes.Sealed, TypeManager.EnumType);
                }
                // Both properties are set so that later passes can reach the builder from the AST
                // node.
                node.EnumBuilder = currentEnumBuilder;
                node.TypeOrTB = currentEnumBuilder;
            }
        }

        public override void Visit(ClassDecl node)
        {
            object ret = null;
            // A class found in the in-progress set is being reached again through its own bases or
            // members; returning here breaks the cycle.
            if (visitClass.TryGetValue(node, out ret))
            {
                return;
            }
            if (!context.TypeMap.ContainsKey(node.Name.ToString()))
            {
                if (!visitClass.TryGetValue(node, out ret))
                {
                    visitClass.Add(node, new object());
                }

                TypeAttributes ca = EnumConverter.GenTypeAttributes(node.TotalModifers);
                // BeforeFieldInit is added only when the static constructor is marked as
                // user-generated; otherwise the attributes come only from the modifiers.
                if (node.IsUserGeneratedStaticCtor)
                {
                    ca |= TypeAttributes.BeforeFieldInit;
                }
                // The builder is defined before the bases are resolved and becomes the context's
                // current builder. The class is entered in TypeMap right after its base
                // descriptors are visited.
                TypeBuilder bld_type = context.BldModule.DefineType(node.Name.ToString(), ca);
                context.BldType = bld_type;

                // resolve base types
                foreach (TypeDescriptor bi in node.BaseList)
                {
                    bi.Accept(this);
                }
                // put into map
                context.TypeMap[node.Name.ToString()] = bld_type;
                // find parent
                Type baseTypeParent = context.GetTypeFromObjSig(node.BaseList[0], node);
                // install parent
                bld_type.SetParent(baseTypeParent);

                // add interfaces
                List<Type> interfaces = new List<Type>();
                // BaseList[0] is always taken as the parent, so the list must hold at least one
                // entry. Every later entry is added as an implemented interface; for example, a
                // list of [Object, IA, IB] gives parent Object and interfaces IA and IB.
                for (int i = 1; i < node.BaseList.Count; i++)
                {
                    Type intf = context.GetTypeFromObjSig(node.BaseList[i], node);
                    bld_type.AddInterfaceImplementation(intf);
                    interfaces.Add(intf);
                }

                // resolve constructors
                foreach (ConstructorDecl cd in node.ConstructorList)
                {
                    // Constructors, fields, constants, methods, properties and events are visited
                    // only to define the internal types they mention, before the nested enums.
                    cd.Accept(this);
                }
                // resolve fields
                foreach (FieldDecl fd in node.FieldList)
                {
                    fd.Accept(this);
                }

                // constant resolve
                foreach (ConstDecl cons in node.ConstantList)
                {
                    cons.Accept(this);
                }

                // resolve methods
                foreach (MethodDecl md in node.MethodList)
                {
                    md.Accept(this);
                }

                // resolve properties
                foreach (PropertyDecl pd in node.PropertyList)
                {
                    pd.Accept(this);
                }
                // resolve events
                foreach (EventDecl ed in node.EventList)
                {
                    ed.Accept(this);
                }

                // tb is set only after the members are resolved, and only for the nested enum
                // step. It is cleared below so that enums outside this class are defined at module
                // level.
                tb = context.TypeMap[node.Name.ToString()];

                isClass = true;
                foreach (EnumDecl ed in node.EnumList)
                {
                    ed.Accept(this);
                }
                isClass = false;

                // The builder is recorded on the node for later passes.
                node.TypeOrTB = tb;
                tb = null;
                // Once the class leaves the in-progress set, the TypeMap check above is what skips
                // later visits of it.
                visitClass.Remove(node);
            }
        }

        public override void Visit(ConstructorDecl node)
        {
            // Only the types of parameters and locals are visited, and only internal ones, so the
            // types they use are defined before code generation needs them; the body itself is not
            // walked.
            List<Type> paramTypes = new List<Type>();
            foreach (Param p in node.Parameters)
            {
                if (p.Type.IsInternal)
                {
                    p.Type.ForeType.Accept(this);
                }
            }
            foreach (VarDecl vd in node.LocalVariables) 
            {
                if (vd.VarType.IsInternal) 
                {
                    vd.VarType.ForeType.Accept(this);
                }
            }
        }

        public override void Visit(MethodDecl node)
        {
            // Works the same way as the constructor visit: internal parameter and local types are
            // defined, and nothing else.
            List<Type> paramTypes = new List<Type>();
            foreach (Param p in node.Parameters)
            {
                if (p.Type.IsInternal)
                {
                    p.Type.ForeType.Accept(this);
                }
            }
            foreach (VarDecl vd in node.LocalVariables) 
            {
                if (vd.VarType.IsInternal) 
                {
                    vd.VarType.ForeType.Accept(this);
                }
            }
        }

        public override void Visit(FieldDecl node)
        {
            // Defines the field's type only if that type is internal.
            if (node.FieldVar.VarType.IsInternal)
            {
                node.FieldVar.VarType.ForeType.Accept(this);
            }
        }

        public override void Visit(ConstDecl node)
        {
            // Defines the constant's type only if that type is internal.
            if (node.VarType.IsInternal) 
            {
                node.VarType.ForeType.Accept(this);
            }
        }

        public override void Visit(PropertyDecl node)
        {
            // An accessor counts only when IsPropertyInside is set. Its parameter and local types
            // are then defined through Visit(MethodDecl).
            if (node.GetMethod != null && node.GetMethod.IsPropertyInside)
            {
                node.GetMethod.Accept(this);
            }
            if (node.SetMethod != null && node.SetMethod.IsPropertyInside)
            {
                node.SetMethod.Accept(this);
            }
        }

        public override void Visit(EventDecl node)
        {
            // Only events backed by an EventField are examined, through the type of that field.
            if (node.EventField != null && node.EventField.FieldVar.VarType.IsInternal)
            {
                node.EventField.FieldVar.VarType.ForeType.Accept(this);
            }
        }
    }

    /// <summary>
    /// Used to generate dynamic assemblys
    /// </summary>
    public class CodeGenerator
	{
        /// <summary>
        /// Shared with every visitor created below. It holds the assembly, the module and the
        /// TypeMap of builders.
        /// </summary>
        private GenerationContext context;
        /// <summary>
        /// Output path set by BeginOutput. EndOutput reuses it for the module name, the output
        /// directory and the versioned-file cleanup.
        /// </summary>
        private string outName;
        private CompilationInfo info;
        /// <summary>
        /// An empty value means no version is applied to the assembly name.
        /// </summary>
        private string versionInfo = "";
        private Dictionary<string, TypeBuilder> typeMap = new Dictionary<string, TypeBuilder>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
        /// CodeGenerator constructor
        /// </summary>
        public CodeGenerator(CompilationInfo info)
        {
            this.info = info;
            context = new GenerationContext(info);
        }

        public string VersionInfo
        {
            get { return versionInfo; }
            set { versionInfo = value; }
        }

        public GenerationContext Context
        {
            get { return context; }
            set { context = value; }
        }

        /// <summary>
        /// Reads straight through to the compilation info, so it reflects the current value there.
        /// </summary>
        public int Category
        {
            get { return info.Category; }
        }

        /// <summary>
        /// Create assembly, module
        /// </summary>
        public void BeginOutput()
        {
            // Thread.GetDomain returns the domain of the running thread, and the dynamic assembly
            // is defined in that domain.
            AppDomain builderDomain = System.Threading.Thread.GetDomain();
            if (builderDomain == null)
            {
                throw new AppDomainUnloadedException("Unable to retrieve AppDomain");
            }

            outName = info.CompilationConfig.Outfile;

            AssemblyName aName = new AssemblyName();
            aName.Name = Path.GetFileNameWithoutExtension(outName);
            if (versionInfo != null && versionInfo != "")
            {
                aName.Version = new System.Version(versionInfo);
            }

            // The assembly is written to TempDir when it is set. Otherwise it goes beside the
            // output file, or to the current directory when the output path has no directory part.
            // For example, an Outfile of "bin/app.exe" with no TempDir writes into "bin".
            string tempDir = info.CompilationConfig.TempDir;
            if (string.IsNullOrEmpty(tempDir))
            {
                tempDir = Path.GetDirectoryName(outName);
                if (string.IsNullOrEmpty(tempDir))
                {
                    tempDir = ".";
                }
            }

            // With Save-only access the assembly is built to be written to disk by EndOutput, not
            // run in this process.
            context.BldAssembly = builderDomain.DefineDynamicAssembly(aName, AssemblyBuilderAccess.Save, tempDir);

            if (info.CompilationConfig.Debug)
            {
                // Debug builds mark the assembly with DebuggableAttribute, using the Default mode
                // plus DisableOptimizations, so the JIT keeps the code as it was emitted.
                Type debugAttribType = typeof(System.Diagnostics.DebuggableAttribute);
                ConstructorInfo cWithAttrib = debugAttribType.GetConstructor(new Type[] { typeof(DebuggableAttribute.DebuggingModes) });
                var cb = new CustomAttributeBuilder(cWithAttrib,
                                                     new object[] { System.Diagnostics.DebuggableAttribute.DebuggingModes.Default
                                                                  | System.Diagnostics.DebuggableAttribute.DebuggingModes.DisableOptimizations });
                context.BldAssembly.SetCustomAttribute(cb);
            }

            var bldModuleName = Path.GetFileName(outName);
            // The module is named after the output file, extension included. A name without an
            // extension is reported as an error, and compilation stops with an exception before
            // any module exists.
            if (string.IsNullOrEmpty(Path.GetExtension(bldModuleName)))
            {
				info.AddErrorMessage("ModuleShouldHaveExtension", new FileRange("", new FileLocation(), new FileLocation()));
                throw new Exception("ModuleShouldHaveExtension");
            }

            // The third argument turns on symbol emission in debug builds, and the symbol writer
            // obtained below relies on it.
            context.BldModule = context.BldAssembly.DefineDynamicModule(bldModuleName, bldModuleName, info.CompilationConfig.Debug);

            if (context.Info.CompilationConfig.Resources != null)
            {
                foreach (var item in context.Info.CompilationConfig.Resources)
                {
                    // Each configured resource is embedded as a public manifest resource, read
                    // from its Reader.
                    context.BldModule.DefineManifestResource(item.Name, item.Reader, ResourceAttributes.Public);
                }
            }
            // The debug flag is always copied to the PDB writer, so a release build resets it.
            info.PdbWriter.Debug = info.CompilationConfig.Debug;
            if (info.CompilationConfig.Debug)
            {
                info.PdbWriter.SymbolWriter = context.BldModule.GetSymWriter();
                foreach (var item in info.CompilationConfig.CodeSources)
                {
                    // Debug builds define one symbol document per code source, in the order of
                    // CodeSources, with empty language, vendor and document-type GUIDs.
                    info.PdbWriter.Docs.Add(info.PdbWriter.SymbolWriter.DefineDocument(item.Name, System.Guid.Empty, System.Guid.Empty, System.Guid.Empty));
                }
            }
        }

        /// <summary>
        /// Ends module defenition
        /// </summary>
        public void EndOutput()
        {
            // Every TypeBuilder must be finished with CreateType before Save; attribute classes
            // first, since Mono needs their constructors when it creates a type that uses them.
            foreach (TypeBuilder tb in context.TypeMap.Values.OrderBy(type => !type.IsSubclassOf(typeof(Attribute))))
            {
                // The key is false for attribute classes, and false sorts before true, so
                // attribute types are created first.
                tb.CreateType();
            }

            // The target is compared without regard to case, so "EXE" counts as "exe".
            string target = context.Info.CompilationConfig.Target.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            string entrypoint = context.Info.CompilationConfig.EntryPoint;
            string modName = Path.GetFileName(outName);

            if (target == "exe" || target == "winexe")
            {
                // With an entry point option, only the Main of the class it names (namespace
                // included, compared without case) is a candidate.
                List<MethodDescriptor> entryPoints = new List<MethodDescriptor>(context.EntryPoints);
                if (!string.IsNullOrEmpty(entrypoint))
                    entryPoints.RemoveAll(md => string.Compare(md.DeclaringType.FullName, entrypoint, true, System.Globalization.CultureInfo.InvariantCulture) != 0);
                if (entryPoints.Count == 1)
                {
                    // "exe" gives a console application and "winexe" a windowed one.
                    PEFileKinds kind = (PEFileKinds)(target == "exe" ? PEFileKinds.ConsoleApplication : PEFileKinds.WindowApplication);
                    context.BldAssembly.SetEntryPoint(entryPoints[0].MethodInfo, kind);
                    if (info.CompilationConfig.Debug)
                    {
                        // The symbol writer learns the entry point only when the entry method was
                        // defined by this module as a MethodBuilder.
                        MethodBuilder mb = entryPoints[0].MethodInfo as MethodBuilder;
                        if (mb != null)
                        {
                            info.PdbWriter.SymbolWriter.SetUserEntryPoint(new SymbolToken(mb.GetToken().Token));
                        }
                    }
                }
                else if (entryPoints.Count == 0)
                {
                    // With no candidate an executable is still saved, with a warning instead of an
                    // error.
                    context.Info.AddWarningMessage("WarnNoEntryPoint", new List<string>(), FileRange.Empty());
                }
                else
                {
                    // Several candidates are an error. Returning here skips saving and every copy
                    // step, so no module file is written.
                    context.Info.AddErrorMessage("AmbiciousEntryPoints", FileRange.Empty());
                    return;
                }
            }
            // Targets the bitness of the current process: an 8-byte pointer gives an IL-only
            // image that runs as 64-bit (Mono cannot write PE32+), otherwise 32-bit for I386.
            if (System.IntPtr.Size == 8)//64 bit machine
            {
                context.BldAssembly.Save(modName, PortableExecutableKinds.ILOnly, ImageFileMachine.I386);
            }
            else
            {
                context.BldAssembly.Save(modName, PortableExecutableKinds.Required32Bit, ImageFileMachine.I386);
            }

            string outPath = Path.GetDirectoryName(outName);
            string outNameNoExt = Path.GetFileNameWithoutExtension(outName);

            string fileNameNoVersion = "";
            int version = 0;
            // An output name that ends in "v" plus a number marks a versioned build: for "appv3"
            // the prefix is "app" and the version is 3. The last "v" is used and the match is
            // case-sensitive; a suffix that is not a number leaves the version at 0, which skips
            // the cleanup.
            int separatorIndex = outNameNoExt.LastIndexOf('v');
            if (separatorIndex >= 0)
            {
                fileNameNoVersion = outNameNoExt.Substring(0, separatorIndex);
                int.TryParse(outNameNoExt.Substring(separatorIndex + 1), out version);
            }
            if (version > 0 && fileNameNoVersion.Length > 0)
            {
                // The cleanup deletes every file in the output directory that starts with the
                // prefix, unless its name starts with the current name followed by a dot. For
                // "appv3" it removes "appv2.exe" and keeps "appv3.exe" and "appv3.pdb". Files that
                // cannot be deleted are left without an error.
                var oldFiles = Directory.GetFiles(string.IsNullOrEmpty(outPath) ? "." : outPath, fileNameNoVersion + "*.*");
                foreach (var item in oldFiles)
                {
                    if (File.Exists(item) && !Path.GetFileName(item).StartsWith(outNameNoExt + ".", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            File.Delete(item);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            if (string.IsNullOrEmpty(outPath))
            {
                outPath = ".";
            }

            var tmp = context.Info.CompilationConfig.TempDir;
            // When TempDir is empty, the module was saved straight into the output directory and
            // nothing moves. Otherwise the module is copied over any existing file, and the
            // temporary copy is removed with failures ignored. Paths are joined with a backslash.
            if (!string.IsNullOrEmpty(tmp) && tmp != outPath)
            {
                File.Copy(tmp + "\\" + modName, outPath + "\\" + modName, true);
                try
                {
                    File.Delete(tmp + "\\" + modName);
                }
                catch (Exception)
                {
                }
                if (info.CompilationConfig.Debug)
                {
                    // The symbol file is the one the runtime wrote: <name>.pdb, or under Mono
                    // <module>.mdb, which Mono looks for beside the module.
                    string pdbName = outNameNoExt + ".pdb";
                    if (!File.Exists(tmp + "\\" + pdbName))
                        pdbName = modName + ".mdb";
                    var pdb = info.CompilationConfig.Pdb;
                    // A configured Pdb path names the target file; without one, the symbol file
                    // goes beside the module.
                    if (string.IsNullOrEmpty(pdb))
                    {
                        pdb = outPath + "\\" + pdbName;
                    }
                    File.Copy(tmp + "\\" + pdbName, pdb, true);
                    try
                    {
                        File.Delete(tmp + "\\" + pdbName);
                        // Directory.Delete fails on a directory that is not empty; that failure,
                        // like a failed file delete, is ignored.
                        Directory.Delete(tmp);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Defines the types of the program
        /// </summary>
        /// <param name="node"></param>
        public void GenerateTypes(Program node)
        {
            // BeginOutput must have run first, because the visitor defines types on
            // context.BldModule. Afterwards TypeMap holds a builder for every class and interface
            // that was visited.
            TypeCreateVisitor ve = new TypeCreateVisitor(context);
            ve.Visit(node);
        }

        public void Generate(Program node)
        {
            // The two visitors run in this order. Each walks the whole program before the next
            // starts, and both share the same context, so the second one sees what the first
            // recorded there.
            AbstractAstVisitor[] visitors = new AbstractAstVisitor[]
                        {
                            new MemberCreateVisitor(context),
                            new CodeVisitor(context)
                        };

            foreach (AbstractAstVisitor ve in visitors)
            {
                ve.Visit(node);
            }
        }

        public void RewriteCode(Program node)
        {
            // Works from the compilation info alone and does not touch the generation context.
            CodeRewriteVisitor crv = new CodeRewriteVisitor((info));
            crv.Visit(node);
        }
    }
}
