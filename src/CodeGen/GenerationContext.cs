/*
 * Maps type descriptors from semantic analysis to CLR types while code is emitted, and holds the
 * assembly, module and current type builders plus the entry points gathered for the output.
 * GetTypeFromObjSig turns internal enums into their enum builders and system types into their CLR
 * type, building array types by recursion. Declared Fore types are looked up in TypeMap, falling
 * back to BldType when the name matches it. TypeMap and BldType must therefore be filled before
 * types are resolved, or resolution throws an ErrorMessageException. Generic arguments are
 * resolved recursively and applied last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using Dorlalix.Fore.Semantic;
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.CodeGen
{
    public class GenerationContext
    {
        /// <summary>
        /// Compilation state; its code generator's context is the one used to resolve generic
        /// arguments in GetTypeFromObjSig.
        /// </summary>
        CompilationInfo info;

        /// <summary>
        /// AssemblyBuilder for Generation
        /// </summary>
        private AssemblyBuilder bldAssembly;

        /// <summary>
        /// ModuleBuilder for Generation
        /// </summary>
        private ModuleBuilder bldModule;

        /// <summary>
        /// TypeBuilder for Generation (Namespace)
        /// </summary>
        private TypeBuilder bldType;
        
        /// <summary>
        /// Представляет собой список входных точек.
        /// </summary>
        private IList<MethodDescriptor> entryPoints = new List<MethodDescriptor>();

        public GenerationContext(CompilationInfo info)
        {
            this.info = info;
        }



        public CompilationInfo Info
        {
            get { return info; }
            set { info = value; }
        }

        /// <summary>
        /// Type builders keyed by Fore type name compared case-insensitively, so "Foo" and "FOO"
        /// reach the same entry and only one builder can exist per name regardless of case.
        /// </summary>
        private Dictionary<string, TypeBuilder> typeMap =
            new Dictionary<string, TypeBuilder>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Получает тип объекта из дескриптора (TypeDescriptor)
        /// </summary>
        /// <param name="obj">Дескриптор типа</param>
        /// <param name="node">Ссылка на AST-ноду</param>
        /// <returns>Тип CLR</returns>
        public Type GetTypeFromObjSig(TypeDescriptor obj, Node node)
        {
            EnumDecl anEnum = null;
            // Only an internal enum returns early, as its EnumBuilder; other internal types fall
            // through to the system and Fore branches below.
            if (obj.IsInternal)
            {
                if ((anEnum = obj.ForeType as EnumDecl) != null)
                {
                    return anEnum.EnumBuilder;
                }
            }
            Type value;
            if (obj.IsSystem)
            {
                if (obj.IsArray() && obj.ArrayType != null)
                {
                    // The element type is resolved first by recursion, so for int[][] the inner
                    // int[] is built before it is wrapped again.
                    value = GetTypeFromObjSig(obj.ArrayType, node);
                    // With no rank given, or a rank of 1, the result is a vector, as in int[].
                    // Any other explicit rank goes through MakeArrayType(rank).
                    if (obj.ArrayRank == null || obj.ArrayRank.Rank == 1)
                    {
                        value = value.MakeArrayType();
                    }
                    else
                    {
                        value = value.MakeArrayType(obj.ArrayRank.Rank);
                    }
                }
                else
                {
                    value = obj.ClrType;
                }
            }
            else
            {
                // A non-system descriptor without a declaration cannot be mapped and is reported
                // as UnexistentMember under the descriptor's original name.
                if (obj.ForeType == null)
                {
                    throw new Semantic.ErrorMessageException("UnexistentMember", obj.Location, node, new string[] { obj.Name.OriginalValue });
                }

                TypeBuilder builder;
                // A name missing from TypeMap is still accepted when it equals BldType's name,
                // ignoring case, so the builder currently assigned as BldType resolves without
                // being in the map.
                if (!typeMap.TryGetValue(obj.ForeType.Name.ToString(), out builder))
                {
                    if (obj.ForeType.Name.ToString().Equals(BldType.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        value = BldType;
                    }
                    else
                    {
                        throw new Semantic.ErrorMessageException("UnexistentMember", obj.Location, node, new string[] { obj.Name.OriginalValue });
                    }
                }
                else
                {
                    value = builder;
                }
            }
            // Generic arguments are applied only when both HasGenericParams and
            // HasForeGenericParam hold; otherwise the type resolved above is returned as is. With
            // arguments A and B, each is resolved in order and the pair closes the type through
            // MakeGenericType.
            if (obj.HasGenericParams() && obj.HasForeGenericParam)
            {
                List<Type> types = new List<Type>();
                foreach (TypeDescriptor item in obj.GenericParams)
                {
                    // Arguments go through the code generator's context rather than this instance,
                    // so that context must be set up before nested lookups run.
                    types.Add(info.CodeGenerator.Context.GetTypeFromObjSig(item, node));
                }

                value = value.MakeGenericType(types.ToArray());
            }

            return value;
        }

        public AssemblyBuilder BldAssembly
        {
            get { return bldAssembly; }
            set { bldAssembly = value; }
        }

        public ModuleBuilder BldModule
        {
            get { return bldModule; }
            set { bldModule = value; }
        }

        public TypeBuilder BldType
        {
            get { return bldType; }
            set { bldType = value; }
        }

        public Dictionary<string, TypeBuilder> TypeMap
        {
            get { return typeMap; }
        }

        public IList<MethodDescriptor> EntryPoints
        {
            get { return entryPoints; }
            set { entryPoints = value; }
        }
    }
}
