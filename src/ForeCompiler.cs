/*
 * Builds the type and namespace tables a Fore compilation needs, then runs the compilation phases
 * up to a configured stop phase. The constructor fills those tables from the loaded assemblies'
 * exported types and adds an embedded Fore source to the configured code sources, so both are
 * ready before Compile is called. Compile holds a lock shared with TypeDescriptorManager while it
 * runs each phase against the same CompilationInfo, which carries sources, tables, messages and
 * the result from one phase to the next.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Lexer;
using Dorlalix.Fore.Util;
using Dorlalix.Fore.Semantic;

#endregion


namespace Dorlalix.Fore
{
    public class ForeCompiler
    {
        #region Private constants

        private static readonly IDictionary<String, IEnumerable<Type>> phases = InitPhases();

        private CompilationInfo compilationInfo;

        #endregion Private constants

        #region Constructors

        public ForeCompiler(CompilationInfo compilationInfo)
        {
            // Must be assigned before LoadTypes, which reads Category through this field and
            // registers types into the same CompilationInfo.
            this.compilationInfo = compilationInfo;

            TypeDescriptorManager.CheckFore();

            LoadTypes();

            // The embedded Fore source is added to CodeSources after the assemblies are loaded, as
            // one more source for the phases to read; each new ForeCompiler built on the same
            // config adds it again.
            Assembly asm = Assembly.GetAssembly(typeof(ForeCompiler));
            Stream stream = asm.GetManifestResourceStream("Dorlalix.Fore.ForeCompiler.ForeCompiler.fore");
            StreamReader reader = new StreamReader(stream);
            ICodeSource profoundSource = new ForeCompilerCodeSource("Internal Source", reader);
            compilationInfo.CompilationConfig.CodeSources.Add(profoundSource);
        }

        #endregion Constructors

        #region Properties

        public CompilationInfo CompilationInfo { get { return compilationInfo; } }

        public int Category
        {
            get { return this.CompilationInfo.Category; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gathers the core assemblies, System.dll and the configured references into an
        /// AssemblyManager, then records their exported types and namespaces in CompilationInfo,
        /// split by the Boolean flag each assembly carries.
        /// </summary>
        private void LoadTypes()
        {
            // формирование классов приложения
            AssemblyManager manager = new AssemblyManager();
            AssemblyFileSystemLoader fileSystemLoader = null;

            manager.Add(true, TypeManager.TypeType.Assembly);

            if (fileSystemLoader == null)
                fileSystemLoader = new AssemblyFileSystemLoader(Category);

            manager.Add(fileSystemLoader, "System.dll");

            // With no reference loader configured, the file-system loader for this Category is
            // used and stored back into the config, so later reference loading uses the same
            // loader.
            IAssemblyLoader loader = compilationInfo.CompilationConfig.ReferenceLoader;

            if (loader == null)
            {
                if (fileSystemLoader == null)
                    fileSystemLoader = new AssemblyFileSystemLoader(Category);

                loader = fileSystemLoader;
                compilationInfo.CompilationConfig.ReferenceLoader = loader;
            }

            manager.AddRange(loader, compilationInfo.CompilationConfig.References);

            // временный хак пока все базовые dll-ки не переведены на партиекласс
            for (short userLib = 0; userLib <= 1; userLib++)
            {
                foreach (KeyValuePair<Assembly, Boolean> pair in manager.Assemblies.GetAll())
                {
                    Assembly assembly = pair.Key;
                    Boolean userAssembly = pair.Value;

                    AssemblyList assemblies = compilationInfo.GetLoadedAssemblies(userAssembly);

                    // An assembly already in the matching list is skipped, so another pass over
                    // the same assemblies does not register its types twice.
                    if (!assemblies.Contains(assembly))
                    {
                        assemblies.Add(userAssembly, assembly);
                        Type[] types = assembly.GetExportedTypes();

                        foreach (Type type in types)
                        {
                            // Types without a namespace or in Fore or Fore.Compiler stay out of
                            // the type table, but a non-null namespace is still recorded below.
                            if (type.Namespace != null && type.Namespace != "Fore" && type.Namespace != "Fore.Compiler")
                            {
                                compilationInfo.Types.Add(userAssembly, type);
                            }
                            string lastNamespace = null;
                            if (type.Namespace != null)
                                lastNamespace = type.Namespace;
                            if (lastNamespace != null && !CompilationInfo.Namespaces.ContainsKey(lastNamespace))
                            {
                                CompilationInfo.Namespaces.Add(userAssembly, lastNamespace);
                                // Walks back through the dots to add each enclosing namespace: for
                                // A.B.C it adds A.B, then A, stopping at the first prefix already
                                // recorded.
                                for (int i = lastNamespace.Length - 1; i > 0; i--)
                                {
                                    if (lastNamespace[i] == '.')
                                    {
                                        lastNamespace = lastNamespace.Remove(i);
                                        if (CompilationInfo.Namespaces.ContainsKey(lastNamespace)) break;

                                        CompilationInfo.Namespaces.Add(userAssembly, lastNamespace);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public CompilationResult Compile()
        {
            // The lock is shared with TypeDescriptorManager, so compilations run one at a time,
            // and ClearFore below resets that shared state before the lock is released.
            lock (TypeDescriptorManager.tdmLock)
            {
                CompilationInfo.ForeNamespaces.Clear();
                CompilationConfig compilationConfig = compilationInfo.CompilationConfig;
                // The stop phase name is matched ignoring case; an unknown name makes Enum.Parse
                // throw before the try block, so it does not become a compiler error.
                PhaseType stopPhase = (PhaseType)Enum.Parse(typeof(PhaseType), compilationConfig.StopPhase, true);
                IEnumerable<ICompilationPhase> phasesToRun = AbstractPhaseFactory.Instance
                                                             .CreatePhases(stopPhase);
                try
                {
                    foreach (ICompilationPhase phase in phasesToRun)
                    {
                        // Once the result is BuildWithErrors, the remaining phases are skipped
                        // unless isUtilCall is set; the loop still iterates but runs nothing.
                        if (compilationInfo.CompilationResult.ResultType != ResultType.BuildWithErrors || CompilationInfo.isUtilCall)
                            phase.DoPhase(compilationInfo);
                    }
                }
                catch (Exception )
                {
                    // Any exception from a phase becomes one InternalCompilerError at the
                    // program's AST location, and no further phase runs.
                    compilationInfo.AddErrorMessage("InternalCompilerError",
                                                    compilationInfo.CompilationResult.ProgramAst.Location);
                }

                TypeDescriptorManager.ClearFore();
                return compilationInfo.CompilationResult;
            }
        }

        private static IDictionary<String, IEnumerable<Type>> InitPhases()
        {
            Type lexer = typeof(LexerPhase);
            Type parser = typeof(ParserPhase);
            Type semantic = typeof(SemanticPhase);
            Type cg = typeof(CodeGenPhase);

            IDictionary<String, IEnumerable<Type>> phases = new Dictionary<String, IEnumerable<Type>>();

            phases[PhaseType.Lexer.ToString()] = new Type[] { lexer };
            phases[PhaseType.Parser.ToString()] = new Type[] { lexer, parser };
            phases[PhaseType.Semantic.ToString()] = new Type[] { lexer, parser, semantic };
            phases[PhaseType.CodeGen.ToString()] = new Type[] { lexer, parser, semantic, cg };
            phases[PhaseType.CodeDom.ToString()] = new Type[] { lexer, parser, semantic, cg };

            return phases;
        }

        #endregion Methods
    }
}
