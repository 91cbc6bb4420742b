/*
 * Builds an autocomplete list for the expression being typed. The constructor resolves the text
 * before the last dot to a type descriptor through ExprUtils. If that fails, it falls back to the
 * visited type and notes whether that is an ordinary class or the globals holder. It then fills
 * the keyword table and calls AddElement, which appends results to lstData in phases: namespaces,
 * keyword types, configured CLR types and source-declared types reachable through each import,
 * then locals and parameters, then members of the selected classes. Within each phase, duplicates
 * are suppressed by an upper-cased name dictionary.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Semantic;
using Dorlalix.Fore.Intellisense;
using Dorlalix.Fore.Util;

namespace Dorlalix.Fore.Intellisense
{
	public class IntellisenseFiller
	{
		/// <summary>
		/// Maps CLR types to language keywords. NameToShort reads it, AddElement offers its values
		/// as type names when no qualifier is typed, and it keeps those CLR types from being listed
		/// again under their CLR names.
		/// </summary>
		private Dictionary<Type, string> defaultTypes;
		/// <summary>
		/// The completion items collected so far; callers read it after the constructor returns.
		/// </summary>
		public List<IntellisenseDataItem> lstData = new List<IntellisenseDataItem>();
		/// <summary>
		/// Set when the expression did not resolve and the visited type, other than the globals
		/// holder, stands in for it.
		/// </summary>
		private bool isVisitClass = false;
		/// <summary>
		/// Set when the expression did not resolve and the fallback is null or is the __GLOBALS
		/// type.
		/// </summary>
		private bool isFoundGlobals = false;

		public IntellisenseFiller(string moduleName, FileLocation location, string searchString, Program ast, string expr)
		{
			this.ast = ast;

			NamespacesDecl currentNamespace = null;
			expr = ast.configInfo.IntelisenceReadedString;

			IList<Node> tmpIChain;
			// The resolved part is everything before the last dot, e.g. "Sys.Coll.Li" gives
			// "Sys.Coll"; without a dot the whole text is resolved.
			int lastIndexOfPoint = expr.LastIndexOf(".");

			if (lastIndexOfPoint >= 0)
			{
				searchString = expr.Substring(0, lastIndexOfPoint);
			}
			else
			{
				searchString = expr;
			}

			// Besides the descriptor, this yields the static/instance filter, the enclosing
			// namespace, the symbol table used later for locals, and the chain of context nodes
			// that AddElement inspects.
			foundDescriptor = ExprUtils.FindObjectDescriptor(searchString, ast, location, moduleName, 
				out needStatic, out currentNamespace, out currentST, out tmpIChain);
         
			if (foundDescriptor == null) 
			{
				// In a static method only shared members may be offered from the fallback type.
				if(ExprUtils.VisitMethodIsStatic)
				{ needStatic = NeedMembers.needStaticOnly; }
				foundDescriptor = ExprUtils.VisitDescr;
				if ((foundDescriptor == null) || IsGlobalName(foundDescriptor.Name))
				{ 
					this.isFoundGlobals = true; 
				}
				else
				{ 
					this.isVisitClass = true; 
				}
			}
            
			imports = new List<ImportDecl>();
			// A fresh list is used so that the fictive imports AddElement appends do not go into
			// the namespace's own import list; currentNamespace must be non-null here.
			imports.AddRange(currentNamespace.ImportNames);
			// The table must be filled before AddElement runs, since both NameToShort and the
			// keyword phase read it.
			defaultTypes = new Dictionary<Type, string>();

			defaultTypes.Add(TypeManager.Int16Type, "short");
			defaultTypes.Add(TypeManager.UInt16Type, "ushort");
			defaultTypes.Add(TypeManager.ByteType, "byte");
			defaultTypes.Add(TypeManager.SByteType, "sbyte");
			defaultTypes.Add(TypeManager.Int32Type, "integer");
			defaultTypes.Add(TypeManager.Int64Type, "long");
			defaultTypes.Add(TypeManager.DoubleType, "double");
			defaultTypes.Add(TypeManager.SingleType, "float");
			defaultTypes.Add(TypeManager.UInt64Type, "ulong");
			defaultTypes.Add(TypeManager.UInt32Type, "uinteger");
			defaultTypes.Add(TypeManager.CharType, "char");
			defaultTypes.Add(TypeManager.BoolType, "boolean");
			defaultTypes.Add(TypeManager.StringType, "string");
			defaultTypes.Add(TypeManager.ObjectType, "object");

			// AddElement receives the full text, including the partial word after the last dot,
			// plus the fallback descriptor.
			AddElement(expr, ExprUtils.VisitDescr, tmpIChain);
		}

		/// <summary>
		/// Used as a depth measure: "A.B.C" has 2 dots, so callers add one to get 3 segments.
		/// </summary>
		private int CharCount(string str, char ch)
		{
			int count = 0;
			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] == ch)
				{
					count++;
				}
			}
			return count;
		}

		private string GetGenericString(ClassDecl classDecl)
		{
			var retValue = "";
			return retValue;
		}

		/// <summary>
		/// For a generic type, strips the backtick arity and appends the shortened arguments
		/// recursively, e.g. Dictionary`2 over Int32 and String becomes
		/// "Dictionary&lt;integer,string&gt;".
		/// </summary>
		private string NameToShort(Type type)
		{
			string typeName;
			var retValue = "";
			var tail = "";

			if (type.IsGenericType)
			{
				Type[] generic = type.GetGenericArguments();
				typeName = type.Name;
				if (generic.Length > 0)
				{
					int n = typeName.IndexOf("`");
					if (n != -1)
					{
						typeName = typeName.Remove(n);
						tail += "<";

						int j = 0;
						for (int i = 0; i < generic.Length; i++)
						{
							if (j > 0)
							{
								tail += ",";
							}
							tail += NameToShort(generic[i]);
							j++;
						}
						tail += ">";
					}
				}
				retValue = typeName + tail;
			}
			else
			{

				// A non-generic type becomes its keyword if it has one, otherwise its plain CLR
				// name without namespace.
				if (defaultTypes.ContainsKey(type))
				{
					defaultTypes.TryGetValue(type, out typeName);
				}
				else
				{
					typeName = type.Name;
				}

				// By-ref types are named with a trailing "&", e.g. "Int32&". The ampersand is
				// removed, and the element type's keyword replaces it when there is one, giving
				// "integer".
				if (typeName.EndsWith("&"))
				{
					typeName = typeName.Remove(typeName.Length - 1);
					if (defaultTypes.ContainsKey(type.GetElementType()))
					{
						defaultTypes.TryGetValue(type.GetElementType(), out typeName);
					}
				}
				retValue = typeName;
			}
			return retValue;
		}

		/// <summary>
		/// A keyword is used only for system types; source-declared types keep their full declared
		/// name, and by-ref names are handled like the CLR overload.
		/// </summary>
		private string NameToShort(TypeDescriptor td)
		{
			string typeName;
			if (td.IsSystem && defaultTypes.ContainsKey(td.ClrType))
			{
				defaultTypes.TryGetValue(td.ClrType, out typeName);
			}
			else
			{
				typeName = td.Name.ToString();
			}

			if (typeName.EndsWith("&"))
			{
				typeName = typeName.Remove(typeName.Length - 1);
				if (td.IsSystem && defaultTypes.ContainsKey(td.ClrType.GetElementType()))
				{
					defaultTypes.TryGetValue(td.ClrType.GetElementType(), out typeName);
				}
			}
			return typeName;
		}

		private bool IsGlobalName(LongName name)
		{
			// Compares only the last name segment, upper-cased, so "ns.__Globals" also matches.
			return (name.Names[name.Names.Count - 1].ToUpper() == "__GLOBALS");
		}

		#region Utitlities

		/// <summary>
		/// Matches the exact runtime type, so a node of a derived class is not found. Returns null
		/// when no node matches.
		/// </summary>
		private Node FindIChainNode(IList<Node> IChain, Type aNodeType)
		{
			foreach (Node n in IChain)
			{
				if (n.GetType() == aNodeType)
				{
					return n;
				}
			}
			return null;
		}

		/// <summary>
		/// Decides whether a CLR type may be offered where the chain holds a BaseTypeDecl. For a
		/// class, interfaces are always allowed; other types only when the class is not a struct
		/// and the type is neither enum, value type nor delegate. For an interface, only interfaces
		/// are allowed.
		/// </summary>
		private bool IsAvilbleDerivedClass(TypeDescriptor visitDescr, Type type)
		{
			if (visitDescr.ForeType is ClassDecl)
			{
				if (type.IsInterface)
				{
					return true;
				}
				if (!((visitDescr.IsStruct) || (type.IsEnum) || (type.IsValueType) || (type.BaseType == typeof(MulticastDelegate))))
				{
					return true;
				}
			}
			else if ((visitDescr.ForeType is InterfaceDecl))
			{
				if (type.IsInterface)
				{
					return true;
				}
			}
			return false;
		}

		private bool IsAvilbleDerivedClass(TypeDescriptor visitDescr, TypeDeclObj classDecl)
		{
			// A type is never offered for itself; the match needs the same node kind and an equal
			// name.
			if(visitDescr.ForeType.GetType() == classDecl.GetType() && visitDescr.ForeType.Name == classDecl.Name)
			{ return false; }
			if (visitDescr.ForeType is ClassDecl)
			{
				if ((classDecl is InterfaceDecl))
				{
					return true;
				}
				if (!visitDescr.IsStruct && 
					classDecl is ClassDecl && !((classDecl as ClassDecl).IsStruct) && !classDecl.IsDelegate)
				{
					return true;
				}
			}
			else if ((visitDescr.ForeType is InterfaceDecl))
			{
				if (classDecl is InterfaceDecl)
				{
					return true;
				}
			}
			return false;
		}
		#endregion
		/// <summary>
		/// Adds configured namespaces whose upper-cased key starts with impStr and has exactly
		/// exprNS segments. It reads the system or Fore set, in both GetAll modes, and returns
		/// whether any were added.
		/// </summary>
		private bool AddNamespaces(string impStr, bool isSystem, IDictionary<string, Object> addMebers, int exprNS)
		{
			int ns = 0;
			bool added = false;
			object tmpObject = new object();
			for (short mode = 0; mode <= 1; mode++)
			{
				IEnumerable<KeyValuePair<string, string>> names = null;
				if (ast.configInfo != null)
				{
					names = isSystem ? ast.configInfo.Namespaces.GetAll(mode == 0) : ast.configInfo.ForeNamespaces.GetAll(mode == 0);
				}
				if (names != null)
				{
					foreach (KeyValuePair<string, string> ns_pair in names)
					{
						string key = ns_pair.Key;

						// Segment count, e.g. "SYSTEM.IO" has one dot and so 2 segments; only
						// namespaces exactly one level deeper than the typed prefix pass when the
						// caller passes its segment count.
						ns = CharCount(key, '.') + 1;

						// The caller upper-cases impStr, so the prefix test is case-insensitive;
						// the dictionary check stops the same namespace being listed twice across
						// modes and import passes.
						if (key.ToUpperInvariant().StartsWith(impStr) && ns == exprNS && !addMebers.TryGetValue(key.ToUpper(), out tmpObject))
						{
							added = true;
							string ns_name = ns_pair.Value;
							addMebers.Add(key.ToUpper(), tmpObject);
							string shortNSName;
							if (isSystem)
							{
								// System namespaces display their last segment, e.g. "System.IO"
								// shows "IO".
								int idx = ns_name.LastIndexOf('.');
								shortNSName = idx >= 0 ? ns_name.Substring(idx + 1) : ns_name;
							}
							else
							{
								// Fore namespaces display the value segment at the key's depth,
								// which for a key of the same depth is its last segment.
								shortNSName = ns_name.Split('.')[CharCount(key.ToString(), '.')];
							}
							// Namespace items use image index 2, and the text keeps the full name
							// between the bars.
							lstData.Add(new IntellisenseDataItem((shortNSName), "Namespace " + '|' + ns_name + '|', 2));
						}
					}
				}
			}
			return added;
		}

		private Program ast;

		/// <summary>
		/// Descriptor whose members may be listed, set by the constructor from the expression or
		/// the fallback.
		/// </summary>
		private TypeDescriptor foundDescriptor;

		/// <summary>
		/// Symbol table of the edit position; AddElement reads locals from it when no qualifier is
		/// typed.
		/// </summary>
		private SymbolTable currentST;

		/// <summary>
		/// Working import list. AddElement appends fictive entries for namespaces it reaches, and
		/// its main loop walks this list by index.
		/// </summary>
		private List<ImportDecl> imports;

		/// <summary>
		/// Filter for static-only or instance-only members, applied to each member kind in the last
		/// phase.
		/// </summary>
		private NeedMembers needStatic;
		public void AddElement(string expr, TypeDescriptor visitDescr, IList<Node> IChain)
		{
			bool isStruct = false;
			bool hasPoint = false;
			bool isFoundClasses = false;

			object tmpObject = new object();
			IList<TypeDescriptor> classes = new List<TypeDescriptor>();
			Dictionary<string, Object> addedMembers = new Dictionary<string, Object>();

			// Reduces the text to its qualifier, including the last dot: "A.B.Fo" gives "A.B.",
			// "A.B." stays as it is, and text without a dot gives "".
			string tmpStr = expr;
			int indexLastPoint = tmpStr.LastIndexOf('.');
			if (indexLastPoint > -1)
			{
				if (tmpStr[tmpStr.Length - 1] != '.')
				{
					tmpStr = tmpStr.Remove(indexLastPoint + 1);
				}
			}
			else
			{
				tmpStr = "";
			}
			hasPoint = tmpStr.Contains(".");
			// A placeholder node keeps IChain[0] valid for the isNamespaceSearch test below.
			if (IChain.Count == 0)
			{
				IChain.Add(new Node());
			}

			NamespacesDecl exprNS = FindIChainNode(IChain, typeof(NamespacesDecl)) as NamespacesDecl;
			// An ImportDecl in the chain marks an import context; a BaseTypeDecl sets isStruct,
			// and isStruct limits candidates through IsAvilbleDerivedClass.
			isFoundClasses = !(FindIChainNode(IChain, typeof(ImportDecl)) == null);
			isStruct = !(FindIChainNode(IChain, typeof(BaseTypeDecl)) == null);

			// With no qualifier outside those contexts, every keyword type is offered as a class,
			// with image 13.
			if (!hasPoint && !isFoundClasses && !isStruct)
			{
				foreach (string defTypeName in defaultTypes.Values)
				{
					if (!addedMembers.TryGetValue(defTypeName.ToUpper(), out tmpObject))
					{
						addedMembers.Add(defTypeName.ToUpper(), tmpObject);
						lstData.Add(new IntellisenseDataItem((defTypeName), "Class " + '|' + defTypeName + '|', 13));
					}
				}
			}
			else if (isStruct && !hasPoint && (visitDescr.ForeType is ClassDecl))
			{
				{
					// The dictionary is still empty here, so Add cannot collide; in this context
					// only Object is offered as a keyword-level type.
					addedMembers.Add(TypeManager.ObjectType.Name.ToUpper(), tmpObject);
					lstData.Add(new IntellisenseDataItem((TypeManager.ObjectType.Name), "Class " + '|' + TypeManager.ObjectType.Name + '|', 13));
				}
			}
			bool checkCurrent = false;
			// With no descriptor, or with the globals holder as the visited type, source types and
			// configured CLR types are skipped.
			bool isGlobalName = (visitDescr == null) || IsGlobalName(visitDescr.Name);
			// In these contexts only names of namespaces, types, locals and parameters are wanted,
			// and the method returns before listing members.
			bool isNamespaceSearch = (IChain[0] is VarDeclSection) || (IChain[0] is TypeAccessExpr) || (isFoundClasses) || isStruct;


			IEnumerable<KeyValuePair<string, string>> nsDict = (ast.configInfo == null ? null : ast.configInfo.ForeNamespaces.GetAll(false));
			var nss = new List<KeyValuePair<string, string>>();
			if ((nsDict != null) && (exprNS != null))
			{
				bool packageLinked = false;
				string shortName = "";
				// Walks the context namespace from the root, with shortName growing "", "A",
				// "A.B". Without a qualifier, it keeps every configured namespace at depth i under
				// that prefix.
				for (int i = 0; i <= exprNS.Name.Names.Count; i++)
				{
					foreach (KeyValuePair<string, string> item in nsDict)
					{
						string key = item.Key;
						int ns = CharCount(key, '.');
						if (key.ToUpperInvariant().StartsWith(shortName) && ns == i)
						{
							if (hasPoint)
							{
								// With a qualifier, it looks for a namespace whose last value
								// segment equals the qualifier's first part. E.g. in namespace
								// A.B, typing "C.x" with "A.C" configured turns tmpStr from "C."
								// into "A.C.", and the search stops.
								if (tmpStr != "")
								{
									var parts = tmpStr.Split('.');
									if (parts.Length == 0)
									{ break; }
									string tmpName = parts[0];
								
									var full = item.Value.Split('.');
									
									if (!(full.Length > 0 && full.Last().ToUpperInvariant() == (tmpName.ToUpperInvariant())))
									{ continue; }	
									packageLinked = true;
									for (int k = full.Length - 1; k > 0; k--)
									{
										tmpStr = full[k - 1] + '.' + tmpStr;
									}
									nss.Add(item);
									break;
								}
							}
							else
							{
								nss.Add(item);
							}
						}
					}
					if (packageLinked)
					{ break; }
					if (i == exprNS.Name.Names.Count)
					{ break; }
					shortName = shortName + (shortName == "" ? "" : ".") + exprNS.Name.Names[i].ToUpperInvariant();
					if (shortName == "")
					{ break; }
				}
				if (packageLinked)
				{
					// Descends the remaining qualifier segments from the linked namespace. E.g.
					// "A.C.D." with "A.C" linked tries a depth-2 key starting "A.C.D", and each
					// hit replaces nss with that one namespace.
					KeyValuePair<string, string> tmpKey = nss[0];
					shortName = tmpKey.Key.ToUpperInvariant();
					int currentNS = CharCount(shortName, '.');
					string[] parts = tmpStr.Split(new char[] { Convert.ToChar('.') }, StringSplitOptions.RemoveEmptyEntries);
					while (parts.Length > currentNS + 1)
					{
						shortName = shortName + '.' + parts[currentNS + 1].ToUpperInvariant();
						currentNS++;
						foreach (KeyValuePair<string, string> item in nsDict)
						{
							string key = item.Key;

							int ns = CharCount(key, '.');

							if (key.ToUpperInvariant().StartsWith(shortName) && ns == currentNS)
							{
								nss.Clear();
								nss.Add(item);
								break;
							}
						}
					}
				}
			}
			List<TypeDeclObj> classList = new List<TypeDeclObj>();
			if (!isGlobalName)
			{
				List<NamespacesDecl> store = new List<NamespacesDecl>();
				List<NamespacesDecl> nextLevel = new List<NamespacesDecl>();
				// Walks each compile unit's namespace tree level by level and gathers classes,
				// interfaces and enums from the unnamed namespace and from namespaces listed in
				// nss.
				foreach (CompileUnit cu in ast.CompileUnits)
				{
					store.Clear();
					store.AddRange(cu.NamespacesList);
					while (store.Count > 0)
					{
						nextLevel.Clear();
						foreach (NamespacesDecl ns in store)
						{
							nextLevel.AddRange(ns.ChildNamespaces);
							// The pair test needs an nss entry whose key and value both equal the
							// namespace name exactly.
							if (ns.Name.ToString() != "" && !nss.Contains(new KeyValuePair<string, string>(ns.Name.ToString(), ns.Name.ToString())))
							{
								continue;
							}
							bool contains = false;
							foreach (ImportDecl nsName in imports)
							{
								if (nsName.Name == ns.Name)
								{
									contains = true;
									break;
								}
							}
							// A namespace not already imported gets a fictive import, so the
							// import loop below prefixes with its name while skipping system
							// namespaces for it.
							if (!contains)
							{
								ImportDecl fict = new ImportDecl(ns.Name);
								imports.Add(fict);
								fict.isFictive = true;
							}
							foreach (TypeDeclObj classDecl in ns.ClassList)
							{
								classList.Add(classDecl);
							}
							foreach (TypeDeclObj interfaceDecl in ns.InterfaceList)
							{
								classList.Add(interfaceDecl);
							}
							foreach (TypeDeclObj enumDecl in ns.EnumList)
							{
								classList.Add(enumDecl);
							}
						}

						store.Clear();
						store.AddRange(nextLevel);
					}
				}
			}
			if (foundDescriptor != null)
			{
				// && binds before ||. The descriptor is listed either with no qualifier in the
				// visited-class case, or, outside that case, when its name differs from the
				// qualifier ignoring case. checkCurrent is then set for a real qualifier on a
				// resolved expression, which suppresses namespace suggestions.
				if (!hasPoint && isVisitClass && !isFoundGlobals || !isVisitClass
					&& string.Compare(foundDescriptor.Name.ToString(), tmpStr, true) != 0)//ignore case
				{
					classes.Add(foundDescriptor);
					checkCurrent = (tmpStr != "" && !isVisitClass && !isFoundGlobals);
				}
			}

			int c = 0;
			string currentIMPS = "";
			string s = "";
			while (true)
			{
				// The first pass uses the typed qualifier as prefix; each later pass uses the next
				// import's name, so types reachable through imports are offered by their short
				// names.
				s = (currentIMPS == "") ? tmpStr : currentIMPS;
				if (hasPoint)
				{
					// With a qualifier in the fallback contexts, namespaces come only from the
					// first pass.
					if (isVisitClass || isFoundGlobals)
					{
						if (currentIMPS != "")
						{
							checkCurrent = true;
						}
					}
				}
				s = s.ToUpper();
				// Prefix depth, e.g. "SYSTEM." gives 2 and "" gives 1.
				int nsCount = CharCount(s, '.') + 1;
				if (!checkCurrent)
				{
					// c - 1 is the import whose name is in s, and fictive imports get no system
					// namespaces.
					if ((c == 0) || (!imports[c - 1].isFictive))
					{
						AddNamespaces(s, true, addedMembers, nsCount);
					}

					AddNamespaces(s, false, addedMembers, nsCount);
				}
				if (!isGlobalName)
				{
					for (short userNSCounter = 0; userNSCounter <= 1; userNSCounter++)
					{
						IEnumerable<KeyValuePair<string, Type>> types = null;
						if (ast.configInfo != null)
						{
							types = ast.configInfo.Types.GetAll(userNSCounter == 0);
						}
						if (types != null && s != "")
						{
							foreach (KeyValuePair<string, Type> type_pair in types)
							{
								string key = type_pair.Key;
								int ns = CharCount(key, '.') + 1;
								// With a qualifier, a type needs as many segments as the prefix:
								// "SYSTEM.IO." (3) matches "System.IO.File". Without a dot, it
								// needs one more: the import "SYSTEM.IO" (2) matches 3-segment
								// keys. An empty prefix offers no configured types.
								if ((key.ToUpperInvariant().StartsWith(s) && ((hasPoint && ns == nsCount) || (!hasPoint && ns - 1 == nsCount))))
								{
									Type tmpType = type_pair.Value;

									string definedTypeName = tmpType.Name;
									// Dedup is by simple name, so the first of two same-named
									// types wins. Keyword types are left out, and base-type
									// contexts are filtered.
									if (!addedMembers.TryGetValue(definedTypeName.ToUpper(), out tmpObject)
										&& !defaultTypes.ContainsKey(tmpType) &&
											(!isStruct || IsAvilbleDerivedClass(visitDescr, tmpType)))
									{
										if (tmpType != TypeManager.VoidType)
										{
											string shortName = definedTypeName;
											string genericParams = "";
											if (tmpType.IsGenericType)
											{
												Type[] generic = tmpType.GetGenericArguments();
												if (generic.Length > 0)
												{
													int n = shortName.IndexOf("`");
													if (n != -1)
													{
														// A generic shows as e.g. "List<>", with its
														// parameters in the detail text, e.g. "<T>", and the
														// arity is cut from the key.
														shortName = shortName.Remove(n) + "<>";

														genericParams += "<";
														int j = 0;
														for (int i = 0; i < generic.Length; i++)
														{
															if (j > 0)
															{
																genericParams += ",";
															}
															genericParams += NameToShort(generic[i]);
															j++;

														}
														genericParams += ">";
														if ((n = key.IndexOf("`")) > 0)
														{
															key = key.Remove(n);
														}
													}
												}
											}


											// The image is a base per kind minus an access offset:
											// 5 for public, 4 for nested-assembly, 2 for the
											// protected forms. A public class gets 13 - 5 = 8.
											// Enum is tested before value type because enums are
											// value types too.
											int moduleKind = 5;
											string elementKind = "Class ";
											int intelisenseImageIndex = 13;

											if (tmpType.IsEnum)
											{
												elementKind = "Enum ";
												intelisenseImageIndex = 67;
											}
											else if (tmpType.IsInterface)
											{
												elementKind = "Interface ";
												intelisenseImageIndex = 19;
											}
											else if (tmpType.IsValueType)
											{
												elementKind = "Struct ";
												intelisenseImageIndex = 73;
											}
											else if (tmpType.BaseType == typeof(MulticastDelegate))
											{
												elementKind = "Delegate ";
												intelisenseImageIndex = 61;
											}
											if (tmpType.IsNestedAssembly) { moduleKind = 4; }
											else if (tmpType.IsNestedFamORAssem) { moduleKind = 2; }
											else if (tmpType.IsNestedFamily) { moduleKind = 2; }

											addedMembers.Add(definedTypeName.ToUpper(), tmpObject);
											lstData.Add(new IntellisenseDataItem((shortName), elementKind + '|' + key + '|' + genericParams, intelisenseImageIndex - moduleKind));
										}
									}
								}
							}
						}
					}
					foreach (TypeDeclObj typeDeclObj in classList)
					{
						int ns = typeDeclObj.Name.Names.Count;
						// A one-segment name passes the no-qualifier rule with an empty prefix
						// only after this bump, e.g. "Foo" goes from 1 to 2, and 2 - 1 equals
						// nsCount 1.
						if (typeDeclObj.Name.Names.Count == 1 && s == "")
						{
							ns++;
						}
						string elementName = typeDeclObj.Name.ToString();
						if ((elementName.ToUpperInvariant().StartsWith(s) && ((hasPoint && ns == nsCount) || (!hasPoint && ns - 1 == nsCount))))
						{
							string definedTypeName = typeDeclObj.Name.Names[typeDeclObj.Name.Names.Count - 1];
							if (!addedMembers.TryGetValue(definedTypeName.ToUpper(), out tmpObject)
								&& (!isStruct || IsAvilbleDerivedClass(visitDescr, typeDeclObj)))
							{

								int moduleKind = 5;
								int intelisenseImageIndex = 13;
								string elementKind = "Class ";
								string genericParams = "";
								if (typeDeclObj is ClassDecl)
								{
									// The globals holder is not offered as a name; its descriptor
									// is queued so its members are listed below.
									if (definedTypeName.ToUpper() == "__GLOBALS")
									{
										classes.Add(TypeDescriptorManager.GetTypeDescriptor(typeDeclObj));
										continue;
									}
									else
									{
										if ((typeDeclObj as ClassDecl).IsStruct)
										{
											elementKind = "Struct ";
											intelisenseImageIndex = 73;
										}
										else if (typeDeclObj.IsDelegate)
										{
											elementKind = "Delegate ";
											intelisenseImageIndex = 61;
										}
										else
										{
											if ((typeDeclObj.TotalModifers & Modifers.Friend) == Modifers.Friend)
											{
												moduleKind = 4;
											}
										}
									}
									genericParams = GetGenericString(typeDeclObj as ClassDecl);
								}
								else
								{
									if (typeDeclObj is InterfaceDecl)
									{
										elementKind = "Interface ";
										intelisenseImageIndex = 19;
									}
									else if (typeDeclObj is EnumDecl)
									{
										elementKind = "Enum ";
										intelisenseImageIndex = 67;
									}
									// In this branch private interfaces and enums are skipped, and
									// the other access flags set the same offsets as for CLR
									// types.
									if ((typeDeclObj.TotalModifers & Modifers.Private) == Modifers.Private)
									{
										continue;
									}
									else
									{
										if ((typeDeclObj.TotalModifers & Modifers.Friend) == Modifers.Friend)
										{
											moduleKind = 4;
										}
										else if ((typeDeclObj.TotalModifers & Modifers.ProtectedFrend) == Modifers.ProtectedFrend)
										{
											moduleKind = 2;
										}
										else if ((typeDeclObj.TotalModifers & Modifers.Protected) == Modifers.Protected)
										{
											moduleKind = 2;
										}
									}
								}

								addedMembers.Add(definedTypeName.ToUpper(), tmpObject);
								lstData.Add(new IntellisenseDataItem((definedTypeName), elementKind + '|' + definedTypeName + '|' + genericParams, intelisenseImageIndex - moduleKind));
							}
						}
					}
				}
				// The loop ends once every import, including fictive ones, has served as a prefix;
				// an empty import name is stepped over.
				if (c >= imports.Count)
				{ break; }
				currentIMPS = imports[c].Name.ToString();
				if (currentIMPS == "")
				{
					c++;
					if (c >= imports.Count)
					{ break; }
					currentIMPS = imports[c].Name.ToString();
				}
				c++;
			}
			// Locals and members are deduplicated separately from type names, so a local may share
			// a name with a listed type.
			addedMembers.Clear();

			{
				if (!hasPoint)
				{
					// Locals and parameters are offered only without a qualifier and show as e.g.
					// "Var |x|:integer" with image 38; currentST must be non-null here.
					IList<IdentifierItem> locals = currentST.GetLocals();

					if (locals != null)
					{
						foreach (IdentifierItem lii in locals)
						{
							string key = "";
							int intelisenseImageIndex = 38;
							string elementName = "";
							LocalDescriptor ldesc = lii.Type as LocalDescriptor;
							if (ldesc != null)
							{
								elementName = ldesc.Name.ToString();
								key = "Var " + '|' + elementName + "|:" + NameToShort(ldesc.Type);
							}
							else
							{
								ParamDescriptor pdesc = lii.Type as ParamDescriptor;
								if (pdesc != null)
								{
									elementName = pdesc.Param.ParamName.ToString();
									key = "Param " + '|' + elementName + "|:" + NameToShort(pdesc.Param.Type);
								}
							}

							if ((elementName != "") && !addedMembers.TryGetValue(elementName.ToUpper(), out tmpObject))
							{
								addedMembers.Add(elementName.ToUpper(), tmpObject);
								lstData.Add(new IntellisenseDataItem((elementName), (key), intelisenseImageIndex));

							}
						}
					}
				}

				if (isNamespaceSearch)
				{
					return;
				}
			}

			{
				// Removes repeated descriptors and keeps first-seen order.
				List<TypeDescriptor> deletingClasses = new List<TypeDescriptor>();
				foreach (TypeDescriptor td in classes)
				{
					if (!deletingClasses.Contains(td))
					{
						deletingClasses.Add(td);
					}
				}
				classes = deletingClasses;

				foreach (TypeDescriptor CTD in classes)
				{


					if (CTD == null)
					{ continue; }
					bool isVisit = false;
					bool isBase = false;
					bool isNotSystem = false;

					if (!CTD.IsSystem)
					{ isNotSystem = true; }
					// isVisit allows private members only on the visited type itself; isBase
					// allows protected members on it and on each ancestor reached through
					// BaseType.
					if ((CTD == visitDescr))
					{ isVisit = true; isBase = true; }
					else
					{
						for (TypeDescriptor baseTD = (visitDescr == null) ? null : visitDescr.BaseType; baseTD != null; baseTD = baseTD.BaseType)
						{
							if (baseTD == CTD)
							{
								isBase = true;
								break;
							}
						}
					}

					// Members are listed for the fallback contexts with no qualifier, for a class
					// whose name differs from the qualifier outside the visited-class case, and
					// for the globals holder in every case.
					if (!hasPoint && (isVisitClass || isFoundGlobals) ||
						(!isVisitClass && string.Compare(CTD.Name.ToString(), tmpStr, true) != 0) || IsGlobalName(CTD.Name))
					{
						bool isGlobal = IsGlobalName(CTD.Name);
						IList<Descriptor> members = CTD.GetAllMembers(false, isGlobal);

						for (int j = 0; j < members.Count; j++)
						{
							if (IsGlobalName(members[j].Name)) { continue; }

							// Members are deduplicated by upper-cased name, so among overloads
							// only the first is listed; unnamed members are skipped.
							if (addedMembers.TryGetValue(members[j].Name.ToString().ToUpper(), out tmpObject) || members[j].Name.ToString() == "")
							{ continue; }

							string key = "";
							int intelisenseImageIndex = 25;
							PropertyDescriptor propMember = members[j] as PropertyDescriptor;
							if (propMember != null)
							{
								// Skips members that fail the static filter, private members
								// outside the visited type, protected members outside its
								// hierarchy, and friend members when the class or the member is a
								// system one.
								if ((needStatic == NeedMembers.needStaticOnly && !propMember.IsShared())
									|| (needStatic == NeedMembers.needNonStaicOnly && propMember.IsShared())
									|| (!isVisit && propMember.IsPrivate) || (!isBase && propMember.IsProtected)
									|| ((!isNotSystem || propMember.IsSystem) && propMember.IsFrend))
								{ continue; }
								string indexers = "";
								if (propMember.IndexersCount > 0)
								{
									// Builds e.g. "[ i: integer; j: string]"; the trailing "; " is
									// cut before the bracket is closed.
									string tmp = "[ ";
									if (propMember.IsSystem)
									{
										ParameterInfo[] indeses = propMember.ClrProperty.GetIndexParameters();
										foreach (ParameterInfo indecs in indeses)
										{
											tmp += indecs.Name.ToString() + ": ";
											tmp += NameToShort(indecs.ParameterType) + "; ";
										}
									}
									else
									{
										IList<VarDecl> vdecs = propMember.ForeProperty.Indexers;
										foreach (VarDecl vdecs2 in vdecs)
										{
											tmp += vdecs2.Name.ToString() + ": ";
											tmp += NameToShort(vdecs2.VarType) + "; ";
										}
									}
									tmp = tmp.Remove(tmp.Length - 2) + "]";
									indexers = tmp;
								}

								key = "Property " + '|' + propMember.Name + '|' + indexers + ": " + NameToShort(propMember.ReturnType());
								// The access offset is 1 for private, 4 for friend, 2 for
								// protected forms and 5 otherwise, so a public property gets 55 -
								// 5 = 50.
								int modifyCount = 5;
								if (propMember.IsPrivate)
								{ modifyCount = 1; }
								else if (propMember.IsFrend)
								{ modifyCount = 4; }
								else if (propMember.IsProtectedFriend)
								{ modifyCount = 2; }
								else if (propMember.IsProtected)
								{ modifyCount = 2; }
								intelisenseImageIndex = 55 - modifyCount;
							}

							MethodDescriptor methodMember = members[j] as MethodDescriptor;
							if (methodMember != null)
							{
								// Methods with special names are never offered, and the same
								// static and access filters as for properties apply.
								if (methodMember.IsSpecialName() || needStatic == NeedMembers.needStaticOnly && !methodMember.IsShared()
									|| (needStatic == NeedMembers.needNonStaicOnly && methodMember.IsShared())
									|| (!isVisit && methodMember.IsPrivate) || (!isBase && methodMember.IsProtected)
									|| ((!isNotSystem || methodMember.IsSystem) && methodMember.IsFrend))
								{ continue; }

								string key2 = "";
								if (methodMember.FormalParametersCount > 0)
								{
									// Parameters format as "( out a: integer; var b: string)", and
									// the return type follows only when there is one.
									string tmpStr2 = "( ";
									if (methodMember.IsSystem)
									{
										IList<ParameterInfo> Dps = methodMember.ClrParameters;
										foreach (ParameterInfo Dp in Dps)
										{
											if (Dp.IsOut)
											{ tmpStr2 = tmpStr2 + "out "; }
											if (Dp.ParameterType.IsByRef) { tmpStr2 = tmpStr2 + "var "; }
											tmpStr2 = tmpStr2 + Dp.Name.ToString() + ": ";
											tmpStr2 = tmpStr2 + NameToShort(Dp.ParameterType) + "; ";
										}
									}
									else
									{
										IList<Param> Dps = methodMember.ForeMethod.Parameters;
										foreach (Param Dp in Dps)
										{
											if (Dp.Modifier == ParamModifier.Out)
											{ tmpStr2 = tmpStr2 + "out "; }
											if (Dp.Modifier == ParamModifier.Var) { tmpStr2 = tmpStr2 + "var "; }
											tmpStr2 = tmpStr2 + Dp.ParamName.ToString() + ": ";
											tmpStr2 = tmpStr2 + NameToShort(Dp.Type) + "; ";
										}
									}
									tmpStr2 = tmpStr2.Remove(tmpStr2.Length - 2) + ")";
									key2 = tmpStr2;
								}
								key = "Method " + '|' + methodMember.Name + '|' + key2;
								key += methodMember.ReturnType() != null ? ": " + NameToShort(methodMember.ReturnType()) : "";
								int modifyCount = 5;
								if (methodMember.IsPrivate)
								{ modifyCount = 1; }
								else if (methodMember.IsFrend)
								{ modifyCount = 4; }
								else if (methodMember.IsProtectedFriend)
								{ modifyCount = 2; }
								else if (methodMember.IsProtected)
								{ modifyCount = 2; }
								intelisenseImageIndex = 25 - modifyCount;
							}
							ConstructorDescriptor ctor = members[j] as ConstructorDescriptor;
							// Constructors never reach the add step below, since it sits in this
							// block.
							if (ctor == null)
							{
								FieldDescriptor fieldMember = members[j] as FieldDescriptor;
								if (fieldMember != null)
								{
									if (((needStatic == NeedMembers.needStaticOnly && !fieldMember.IsShared())
									|| (needStatic == NeedMembers.needNonStaicOnly && fieldMember.IsShared()))
									|| (!isVisit && fieldMember.IsPrivate) || (!isBase && fieldMember.IsProtected)
									|| ((!isNotSystem || fieldMember.IsSystem) && fieldMember.IsFrend))
									{ continue; }
									int modifyCount = 5;
									if (fieldMember.IsPrivate)
									{ modifyCount = 1; }
									else if (fieldMember.IsFrend)
									{ modifyCount = 4; }
									else if (fieldMember.IsProtectedFriend)
									{ modifyCount = 2; }
									else if (fieldMember.IsProtected)
									{ modifyCount = 2; }

									// CLR literal fields show as constants with their value read
									// by reflection, image 37 minus offset; other fields show
									// their type, image 43 minus offset.
									if (fieldMember.IsSystem && fieldMember.ClrField.IsLiteral)
									{
										key = "Const " + '|' + fieldMember.Name + '|' + " = " + fieldMember.ClrField.GetValue(null).ToString();
										intelisenseImageIndex = 37 - modifyCount;
									}
									else
									{
										key = "Field " + '|' + fieldMember.Name + "|:" + NameToShort(fieldMember.FieldType);
										intelisenseImageIndex = 43 - modifyCount;
									}
								}
								ConstantDescriptor constMember = members[j] as ConstantDescriptor;
								if (constMember != null)
								{
									// Constants are dropped only when instance members alone are
									// wanted, since they need no instance.
									if (needStatic == NeedMembers.needNonStaicOnly
									|| (!isVisit && constMember.IsPrivate) || (!isBase && constMember.IsProtected)
									|| ((!isNotSystem || constMember.IsSystem) && constMember.IsFrend))
									{ continue; }

									key = "Const " + '|' + constMember.Name + '|' + " = " + constMember.ConstantValue.ToString();

									int modifyCount = 5;
									if (constMember.IsPrivate)
									{ modifyCount = 1; }
									else if (constMember.IsFrend)
									{ modifyCount = 4; }
									else if (constMember.IsProtectedFriend)
									{ modifyCount = 2; }
									else if (constMember.IsProtected)
									{ modifyCount = 2; }
									intelisenseImageIndex = 37 - modifyCount;
								}

								EventDescriptor eventMember = members[j] as EventDescriptor;
								if (eventMember != null)
								{
									// Events are dropped when only static members are wanted.
									if (needStatic == NeedMembers.needStaticOnly || (!isVisit && eventMember.IsPrivate)
										|| (!isBase && eventMember.IsProtected) || ((!isNotSystem || eventMember.IsSystem) && eventMember.IsFrend))
									{ continue; }

									key = "Event " + '|' + eventMember.Name + '|';
									int modifyCount = 5;
									if (eventMember.IsPrivate)
									{ modifyCount = 1; }
									else if (eventMember.IsFrend)
									{ modifyCount = 4; }
									else if (eventMember.IsProtectedFriend)
									{ modifyCount = 2; }
									else if (eventMember.IsProtected)
									{ modifyCount = 2; }
									intelisenseImageIndex = 49 - modifyCount;
								}
								// Kinds matched by no branch above are added with empty detail
								// text and image 25; Method stays null for everything but methods.
								string ElementName = members[j].Name.ToString();
								addedMembers.Add(ElementName.ToUpper(), tmpObject);
								IntellisenseDataItem item = new IntellisenseDataItem(ElementName, key, intelisenseImageIndex);
								item.Method = members[j] as MethodDescriptor;
								lstData.Add(item);
							}
						}
					}
				}
			}
		}
	}
}
