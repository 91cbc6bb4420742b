/*
 * Resolves type names written in Fore source to TypeDescriptors, searching built-in keywords, the
 * symbol table and the loaded CLR types through the current imports, then nested types, then the
 * enclosing namespaces of the current name. SetNameSpace must be called before any lookup, since
 * every ResolveType reads and writes the caches held by that NamespacesDecl: FindType for names
 * already resolved and NotType for names already reported missing. UpdateSymbolTable must be
 * called before a lookup reaches the import search. ResolveAsNamespace reuses the type lookup and
 * then falls back to a prefix scan of the CLR type table.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast;
using System.Collections;

namespace Dorlalix.Fore.Semantic
{
    public class Resolver
    {
        private SymbolTable symbolTable;
        private CompilationInfo compilationInfo;

        /// <summary>
        /// Set only while the enclosing-namespace retry runs, which limits that retry to one level
        /// of recursion.
        /// </summary>
        private bool innerResolve;

        /// <summary>
        /// Holds the caches of the current namespace declaration; replaced by SetNameSpace, so
        /// results are cached per declaration.
        /// </summary>
        NamespacesDecl nameSp;            

        /// <summary>
        /// Keyword type names compared ignoring case, so integer, Integer and INTEGER all map to
        /// TypeManager.IntType.
        /// </summary>
        private IDictionary<string, Type> defaultTypes = InitDefaultTypes();
        private IDictionary<string, Type> clrTypes = new Dictionary<string, Type>(StringComparer.InvariantCultureIgnoreCase);
        public Resolver(CompilationInfo currentInfo)
        {
            compilationInfo = currentInfo;
        }

        private static IDictionary<string, Type> InitDefaultTypes()
        {
            IDictionary<string, Type> result = new Dictionary<string, Type>(StringComparer.InvariantCultureIgnoreCase);

            result["SHORT"] = TypeManager.ShortType;
            result["USHORT"] = TypeManager.UshortType;
            result["BYTE"] = TypeManager.ByteType;
            result["SBYTE"] = TypeManager.SByteType;
            result["INTEGER"] = TypeManager.IntType;
            result["LONG"] = TypeManager.LongType;
            result["DOUBLE"] = TypeManager.DoubleType;
            result["FLOAT"] = TypeManager.FloatType;
            result["ULONG"] = TypeManager.UlongType;
            result["UINTEGER"] = TypeManager.UintType;
            result["CHAR"] = TypeManager.CharType;
            result["BOOLEAN"] = TypeManager.BoolType;
            result["STRING"] = TypeManager.StringType;
            result["OBJECT"] = TypeManager.ObjectType;
            result["DECIMAL"] = TypeManager.DecimalType;

            return result;
        }

        /// <summary>
        /// Resolves with mustExist set, so a miss is reported and cached; a name already cached as
        /// missing is only marked as an error node, with no new message.
        /// </summary>
        public bool ResolveType(IList<ImportDecl> currentImports, TypeDescriptor typeSig, LongName name)
        {
           
            if (nameSp.NotType.ContainsKey(typeSig.Name.ToString()))
            {
                typeSig.IsErrorNode = true;
                return false;
            }
            return this.ResolveType(currentImports, typeSig, true, name);
        }

        /// <summary>Получить <seealso cref="TypeDescriptor">описатель типа,</seealso> который задан с помощью простого имени, или null, если тип не найден.
        /// </summary>
        public TypeDescriptor ResolveType(IList<ImportDecl> currentImports, Identifier name, LongName nsName)
        {
            // Checks the caches first: a hit returns the descriptor cached on its first success,
            // and a cached miss returns null. Otherwise a fresh single-part descriptor is resolved
            // with mustExist false, so a miss here is neither reported nor cached.
            TypeDescriptor result;
            if (nameSp.FindType.TryGetValue(name.Text, out result)) return result;
            if (nameSp.NotType.ContainsKey(name.Text)) return null;

            LongName ln = new LongName(new string[] { name.Text });
            TypeDescriptor td = new TypeDescriptor(ln);
            if (this.ResolveType(currentImports, td, false, nsName)) return td;
            return null;
        }
        
        public void SetNameSpace(NamespacesDecl currentNamespace)
        {
            nameSp = currentNamespace;
        }

        /// <summary>
        /// Only the key matters in NotType; the first entry for a name is kept and later calls do
        /// nothing, as with AddFindType.
        /// </summary>
        private void AddNotType(string name)
        {
            if (!nameSp.NotType.ContainsKey(name))
                nameSp.NotType.Add(name, new object());
        }
        private void AddFindType(string name, TypeDescriptor type)
        {
            if (!nameSp.FindType.ContainsKey(name))
                nameSp.FindType.Add(name, type);
        }

        /// <summary>
        /// Resolution order: built-in keyword, then each import as a declared symbol or CLR type,
        /// then a nested type of an imported type or its bases, then one retry against the
        /// enclosing namespaces of currentName. Exactly one candidate succeeds; two or more is an
        /// ambiguity error. Every reported failure is cached as not found.
        /// </summary>
        public bool ResolveType(IList<ImportDecl> currentImports, TypeDescriptor typeSig, bool mustExist, LongName currentName)
        {
            // A name cached as missing fails at once, without a second error message.
            if (nameSp.NotType.ContainsKey(typeSig.Name.ToString()))
            {
                typeSig.IsErrorNode = true;
                return false;
            }
           
            // Only unresolved or undefined descriptors are processed; any other is taken as
            // already resolved.
            if (!typeSig.IsUnresolved && !typeSig.IsUndefined) return true;
            // Generic arguments are resolved first, silently; each one that fails is reported as
            // UnexistentMember and cached as missing, and resolution of the outer name still
            // continues.
            foreach (TypeDescriptor peram in typeSig.GenericParams)
            {
                if (!this.ResolveType(currentImports, peram, false, currentName))
                {
                    AddNotType(peram.Name.ToString());
                    compilationInfo.AddErrorMessage("UnexistentMember", peram.Location, peram, new string[] { peram.Name.ToString() });
                }
            }
            List<TypeDescriptor> symbols = new List<TypeDescriptor>();
            {
                System.Type ty;
                // Keywords are checked before any import, so an imported type cannot shadow a
                // built-in name.
                if (defaultTypes.TryGetValue(typeSig.Name.ToString(), out ty))
                {
                    typeSig.ClrType = ty;
                    AddFindType(typeSig.Name.ToString(), typeSig);
                    return true;
                }

                // The element type of an array is resolved with the same mustExist; its result
                // does not stop the search for the array name itself.
                if (typeSig.ArrayType != null) ResolveType(currentImports, typeSig.ArrayType, mustExist, currentName);


                foreach (ImportDecl id in currentImports)
                {
                    // With import System.IO and name File this gives System.IO.File; an import
                    // with an empty name gives just File.
                    string name2 = id.Name + (string.IsNullOrEmpty(id.Name.ToString()) ? "" : ".") + typeSig.Name.ToString();
                    IList<IdentifierItem> items = this.symbolTable.LookUp(name2);
                    System.Type ty2 = null;

                    // Declared symbols take precedence: the CLR table is consulted for an import
                    // only when the symbol table has no items for the name. Only internal type
                    // descriptors that are not delegate declarations become candidates.
                    if (items != null && items.Count > 0)
                    {
                        for (int i = 0; i < items.Count; i++)
                        {
                            if (items[i].Type != null && items[i].Type is TypeDescriptor && items[i].Type.IsInternal && !(((TypeDescriptor)items[i].Type).ForeType is DelegateDecl))
                            {
                                symbols.Add((TypeDescriptor)items[i].Type);
                            }
                        }
                    }
                    else
                    {
                        if (typeSig.HasGenericParams())
                        {
                            // CLR names generic types with a backtick and the arity, so List with
                            // one argument is looked up as List`1 under the import.
                            name2 = name2 + "`" + typeSig.GenericParams.Count;
                        }
                        // A non-generic CLR type becomes a candidate here, with void excluded; a
                        // generic one is added below after its arguments are applied.
                        if (compilationInfo.Types.TryGetValue(id, name2, out ty2) && !ty2.Equals(TypeManager.VoidType) && !typeSig.HasGenericParams())
                        {
                            symbols.Add(TypeDescriptorManager.GetTypeDescriptor(ty2));
                        }
                    }

                    if (ty2 != null && !ty2.Equals(TypeManager.VoidType))
                    {
                        try
                        {
                            // MakeGenericType is called only when no argument is an error node and
                            // every argument has a ClrType without a Fore generic parameter;
                            // otherwise ty2 stays the generic definition, and that is what is
                            // added as the candidate.
                            if (typeSig.HasGenericParams())
                            {
                                List<System.Type> genericParams = new List<System.Type>();
                                bool hasError = false;
                                foreach (TypeDescriptor peram in typeSig.GenericParams)
                                {
                                    if (peram.IsErrorNode) hasError = true;

                                    if (peram.ClrType != null && !peram.HasForeGenericParam)
                                        genericParams.Add(peram.ClrType);

                                }
                                if (!hasError && genericParams.Count == typeSig.GenericParams.Count)
                                    ty2 = ty2.MakeGenericType(genericParams.ToArray());
                            }

                            if (typeSig.HasGenericParams())
                            {
                                symbols.Add(TypeDescriptorManager.GetTypeDescriptor(ty2));
                            }
                        }
                        catch (ErrorMessageException ex)
                        {
                            // An error raised while building the type is recorded as a message,
                            // and no candidate is added for this import.
                            compilationInfo.AddErrorMessage(ex.Message, ex.Location, ex.Node, ex.MessageParams);
                        }
                        catch (ArgumentException)
                        {
                            // Arguments that break the generic constraints give no candidate, so
                            // the name is reported as not found below.
                        }
                    }
                    // When the first candidate is a __Globals type, the remaining imports are not
                    // searched, so they cannot make that name ambiguous.
                    if (symbols.Count > 0 && symbols[0].Name.Names[symbols[0].Name.Names.Count - 1] == "__Globals") break;
                }

                // Nested-type fallback for non-generic names: with import System.Environment and
                // name SpecialFolder, the combined name is split into System.Environment and
                // SpecialFolder, the outer type is looked up, and the nested type is sought on it
                // and then on each base type in turn.
                if (symbols.Count == 0)
                {
                    System.Type ty2 = null;
                    foreach (ImportDecl id in currentImports)
                    {
                        string name3 = id.Name + (string.IsNullOrEmpty(id.Name.ToString()) ? "" : ".") + typeSig.Name.ToString();
                        int lastDot = name3.LastIndexOf('.');
                        if (lastDot > -1)
                        {
                            string lastName = name3.Substring(lastDot + 1);
                            name3 = name3.Remove(lastDot);
                            if (compilationInfo.Types.TryGetValue(id, name3, out ty2))
                            {
                                System.Type foundType = null;
                                if (!ty2.Equals(TypeManager.VoidType) && !typeSig.HasGenericParams())
                                {
                                    foundType = ty2;
                                    while (foundType != null)
                                    {
                                        System.Type nested = foundType.GetNestedType(lastName);
                                        if (nested != null)
                                        {
                                            symbols.Add(TypeDescriptorManager.GetTypeDescriptor(nested));
                                            break;
                                        }
                                        foundType = foundType.BaseType;
                                    }
                                }

                            }
                        }
                    }
                }



                // With exactly one candidate, its ClrType and ForeType are copied onto typeSig,
                // which is then cached, so later simple-name lookups return this descriptor.
                if (symbols.Count == 1)
                {
                    typeSig.IsErrorNode = false;
                    typeSig.ClrType = symbols[0].ClrType;
                    typeSig.ForeType = symbols[0].ForeType;
                    AddFindType(typeSig.Name.ToString(), typeSig);
                    return true;
                }
                else if (symbols.Count > 1)
                {
                    // The message names the written spelling and only the first two candidates,
                    // and the name is then cached as missing.
                    List<string> parameters = new List<string>();
                    parameters.Add(typeSig.Name.OriginalValue);
                    parameters.Add(symbols[0].Name.ToString());
                    parameters.Add(symbols[1].Name.ToString());
                    compilationInfo.AddErrorMessage("TypeUsingAmbigous", parameters, typeSig.Name.Location, typeSig);
                    AddNotType(typeSig.Name.ToString());
                    return false;
                }
                else
                {

                    bool result = false;
                    if (!this.innerResolve)
                    {
                        try
                        {
                            this.innerResolve = true;
                            // Copies currentName so removing parts leaves it unchanged; the cast
                            // needs Names to be a List<string>. For A.B.C the retry imports are
                            // A.B.C, A.B and A, innermost first.
                            LongName name = new LongName(((List<string>)currentName.Names).ToArray());     //если не нашли то выходим на один уровень вверх
                            List<ImportDecl> innerImports = new List<ImportDecl>();
                            for (int i = 0, n = name.Names.Count; i < n; i++)
                            {
                                innerImports.Add(new ImportDecl(new LongName(((List<string>)name.Names).ToArray())));
                                name.Names.Remove(name.Names[name.Names.Count - 1]);
                            }
                            // With innerResolve set, a miss inside this call starts no further
                            // retry, and mustExist false keeps it from reporting TypeNotFound; the
                            // finally clears the flag even if the call throws.
                            result = ResolveType(innerImports, typeSig, false, currentName);
                        }
                        finally
                        {
                            this.innerResolve = false;
                        }
                    }
                    if (result) //если нашлось
                    {
                        AddFindType(typeSig.Name.ToString(), typeSig);
                        return true;
                    }
                    else
                    {
                        // Only a lookup that must succeed reports the miss, using
                        // GenericTypeNotFound when the name has generic arguments.
                        if (mustExist)
                        {
                            List<string> parameters = new List<string>();
                            parameters.Add(typeSig.Name.ToString());

                            string id;
                            if (typeSig.HasGenericParams())
                                id = "GenericTypeNotFound";
                            else
                                id = "TypeNotFound";

                            compilationInfo.AddErrorMessage(id, parameters, typeSig.Name.Location, typeSig);
                            // Only a reported miss is cached, so a name first looked up silently
                            // is still reported where it must exist.
                            AddNotType(typeSig.Name.ToString());
                        }

                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Must be called before any lookup that reaches the import search, since that search reads
        /// symbolTable.
        /// </summary>
        public void UpdateSymbolTable(SymbolTable currentTable)
        {
            this.symbolTable = currentTable;
        }

        /// <summary>
        /// Treats a name as a namespace when a __Globals type resolves under it, or when any CLR
        /// type's full name starts with an import, the name and a dot, compared ignoring case.
        /// </summary>
        public bool ResolveAsNamespace(IList<ImportDecl> currentImports, Identifier name, LongName currentName)
        {
            bool result = false;
            if (this.ResolveType(currentImports, new Identifier(name.Text + ".__Globals", name.Location), currentName) != null) return true;

            IEnumerable<KeyValuePair<string, System.Type>> types = compilationInfo.Types.GetAll(true);

            foreach (ImportDecl id in currentImports)
            {
                // The trailing dot keeps prefixes whole: with an empty import, Sys gives Sys.,
                // which does not match System.String, while System gives System., which does.
                string name2 = id.Name + (string.IsNullOrEmpty(id.Name.ToString()) ? "" : ".") + name.Text + ".";

                bool found = false;
                foreach (KeyValuePair<string, System.Type> de in types)
                {
                    if (de.Key.StartsWith(name2, true, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        found = true;
                        break;
                    }
                }

                // The first import with a matching type ends the search; with no imports the
                // result is false unless the __Globals lookup succeeded.
                if (found)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }
}
