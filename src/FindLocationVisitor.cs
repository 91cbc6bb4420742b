/*
 * Finds which declaration in a parsed program encloses a given line:column position of one module,
 * and exposes the class, method, namespace and symbol table found there. FindLocationInUnit resets
 * the search state and walks the tree through the visitor overrides. Each level enters only
 * children whose range contains the position and records what it entered in shared fields, so
 * deeper hits overwrite shallower ones. The resolved flag stops further searching once a method,
 * accessor, constructor, interface method or enum is hit. FindSymbolTable and FindDescriptor run
 * this walk first and then read the fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.Lexer;
using Dorlalix.Fore.Semantic;
using Dorlalix.Fore.Util;

namespace Dorlalix.Fore
{
	public class FindLocationVisitor: AbstractAstVisitor
	{
		#region Private
			/// <summary>
			/// The position being searched; every range test below compares against it.
			/// </summary>
			FileLocation currentLocation;
			string currentModule;
			ClassDecl visitClass;
			NamespacesDecl currNS;
			NamespacesDecl visitNamespace;
			ClassDecl globalClass;
			SymbolTable currentSymbolTable;
			MethodBase visitMethod;
			/// <summary>
			/// Set once the innermost scope is found; each level returns early when it is true, so
			/// later siblings cannot overwrite the result.
			/// </summary>
			bool resolved = false;
			/// <summary>
			/// When true, FindDescriptor copies both type sets from the program's configuration
			/// into each new compilation info.
			/// </summary>
			public bool needRefillTypes = true;
		#endregion Private
		
		#region Internal and Public
			public ClassDecl VisitClass
			{
				get { return visitClass; }
			}

			public MethodBase VisitMethod
			{
				get { return visitMethod; }
			}

			/// <summary>
			/// Line is compared first and column only on the same line: with the position at 10:5,
			/// both 9:80 and 10:5 pass, while 10:6 fails.
			/// </summary>
			private bool LessOrEqualThenCurLocation(FileLocation location)
			{
				return (location.Line < currentLocation.Line) ||
					((location.Line == currentLocation.Line) && (location.Col <= currentLocation.Col));
			}

		private bool MoreOrEqualThenCurLocation(FileLocation location)
			{
				return (location.Line > currentLocation.Line) ||
					((location.Line == currentLocation.Line) && (location.Col >= currentLocation.Col));
			}

		/// <summary>
		/// Both ends are inclusive, so a position on a range's first or last character counts as
		/// inside.
		/// </summary>
		private bool CurLocationInRange(FileRange range)
		{
			return MoreOrEqualThenCurLocation(range.End) && LessOrEqualThenCurLocation(range.Begin);
		}
		#endregion Internal and Public

		#region Public
			/// <summary>
			/// Returns null unless a class was entered, so a namespace-level enum that set the
			/// table alone still yields null.
			/// </summary>
			public SymbolTable FindSymbolTable(FileLocation position, string moduleName, Program context)
			{
				FindLocationInUnit(position, moduleName, context);
				if ((currentSymbolTable == null) || (visitClass == null))
				{
					return null;
				}
				return currentSymbolTable;
			}
			/// <summary>
			/// Out values start null so every early return leaves them assigned. The name becomes
			/// the only code source of a fresh in-memory compilation. Class descriptor and
			/// namespace are set as soon as a class is found, but the table and the compiled
			/// expression only when that class also supplied a symbol table.
			/// </summary>
			public Expr FindDescriptor(String analysedName, Program context, FileLocation position, string moduleName,
									 out TypeDescriptor visitClassDescr, 
			                         bool needMethodGroup,
			                         out NamespacesDecl ns,
			                         out SymbolTable st)
		{
				st = null;
				ns = null;
				visitClassDescr = null;
				CompilationInfo compilationInfo = new CompilationInfoMem();
				compilationInfo.CompilationConfig.CodeSources.Add(new ExprSourceCode(analysedName));
			
				// Runs for true and then false, copying both type sets that GetAll and Add select
				// by that flag.
				if(needRefillTypes)
					for(short i=0; i < 2; i++)
						foreach(KeyValuePair<String, Type> type in context.configInfo.Types.GetAll(i == 0))
							compilationInfo.Types.Add(i == 0, type.Value);
				
				FindLocationInUnit(position, moduleName, context);
				if (visitClass == null)
					return null;
				
				
				// The cast requires the found ClassDecl to be a TypeDeclObj.
				visitClassDescr = TypeDescriptorManager.GetTypeDescriptor((TypeDeclObj) visitClass);
				ns = visitNamespace;
				if ((currentSymbolTable == null) || (visitClass == null))
					return null;
				
				st = currentSymbolTable;
				
				return ExprUtils.
					CompileExpr(analysedName, context, currentSymbolTable, 
					            visitClass.Name.ToString(), 
					            compilationInfo, 
					            visitMethod,
					            needMethodGroup);
			}
			
			/// <summary>
			/// Clears the result fields and the resolved flag before walking, so an earlier search
			/// does not leak into this one.
			/// </summary>
			public void FindLocationInUnit(FileLocation location, String module, Program ast)
			{
				resolved = false;
				currentLocation = location;
				currentModule = module;
				visitClass = null;
				visitMethod = null;
				currentSymbolTable = null;
				globalClass = null;
				ast.Accept(this);
			}
		#endregion Public

		#region Overrides
			/// <summary>
			/// Only the compile unit whose name matches the module, ignoring case, is searched.
			/// Namespaces containing the position are visited first. If none of them yields a
			/// class, namespaces with an empty name are visited. As a last step, the __Globals
			/// class seen during the walk becomes the current class and is entered.
			/// </summary>
			public override void Visit(Program node)
			{
				foreach (CompileUnit unit in node.CompileUnits)
				{
					if (String.Compare(unit.Name, currentModule, true, CultureInfo.InvariantCulture) == 0)
					{
						foreach (NamespacesDecl ns in unit.NamespacesList)
							if (CurLocationInRange(ns.Location))
							{
								ns.Accept(this);
								if ((visitClass == null) && (globalClass != null))
								{
									visitClass = globalClass;
									visitClass.Accept(this);
								}
							}
						if (visitClass == null)
						{
							foreach (NamespacesDecl ns in unit.NamespacesList)
								if (String.Compare(ns.Name.ToString(), "", true,	CultureInfo.InvariantCulture) == 0)
								ns.Accept(this);
						}
						if ((visitClass == null) && (globalClass != null))
						{
							visitClass = globalClass;
							visitClass.Accept(this);
						}
						
					}
				}
				
			}

			/// <summary>
			/// Stages run in this order: enums, classes, interfaces, structs, child namespaces,
			/// then classes again with their partial parts. Each stage runs only if no earlier one
			/// resolved the position.
			/// </summary>
			public override void Visit(NamespacesDecl node)
			{
				currNS = node;
				foreach (EnumDecl enumDecl in node.EnumList)
				{
					if (CurLocationInRange(enumDecl.Location))
					{
						currentSymbolTable = enumDecl.SymbolTable;
						resolved = true;
						return;
					}
				}

				if (resolved)
					return;

				foreach (ClassDecl klass in node.ClassList)
				{
					// katypi marks the class named __Globals, which is remembered in globalClass
					// as the fallback and entered here only while visitClass is still null; any
					// other enclosing class is always entered.
					bool katypi = false;
					if (String.Compare(klass.Name.ToString(), "__Globals", true, CultureInfo.InvariantCulture) == 0)
					{
						globalClass = klass;
						katypi = true;
					}
					if (CurLocationInRange(klass.Location)) 
					{
						if ((katypi && (visitClass == null)) || (!katypi))
						{
							klass.Accept(this);
							
							if (resolved)
								return;
						}
					}
				}
				
				if (resolved)
					return;

				foreach (InterfaceDecl iface in node.InterfaceList)
				{
					if (CurLocationInRange(iface.Location))
					{
						iface.Accept(this);
					}
				}
				
				if (resolved)
					return;

				foreach (ClassDecl struc in node.StructList)
				{
					if (CurLocationInRange(struc.Location))
					{
						struc.Accept(this);
					}
				}
				
				if (resolved)
					return;

				foreach (NamespacesDecl child in node.ChildNamespaces)
				{
					if (CurLocationInRange(child.Location))
					{
						child.Accept(this);
					}
				}
				
				if (resolved)
					return;

				// Second pass over classes: enters a class that contains the position, or
				// otherwise each of its partial parts that does.
				foreach (ClassDecl klass in node.ClassList)
				{
					if (CurLocationInRange(klass.Location))
					{
						klass.Accept(this);
					} 
					else
					{
						foreach (ClassDecl part in klass.PartialTypes)
							if (CurLocationInRange(part.Location))
							{
								part.Accept(this);
							}
					}
				}
			}

			/// <summary>
			/// Entering a class makes it current with its own table, so a position outside every
			/// member keeps the class table. Methods are matched from their start to the end of
			/// MethodEndLocation, accessors by their bodies and constructors by FullLocation. The
			/// first hit sets visitMethod, swaps in its table and marks the search resolved.
			/// </summary>
			public override void Visit(ClassDecl node)
			{
				visitClass = node;
				visitNamespace = currNS;
				currentSymbolTable = node.SymbolTable;
				foreach (MethodDecl method in node.MethodList)
				{
					FileRange range = new FileRange(method.Location.FileName, method.Location.Begin, method.MethodEndLocation.End);
					if (CurLocationInRange(range))
					{
						visitMethod = method;
						currentSymbolTable = method.SymbolTable;
						method.Accept(this);
						resolved = true;
						return;
					}
				}
				
				if (resolved)
					return;
				
				foreach (PropertyDecl prop in node.PropertyList)
				{
					// Accessors are tested only when their bodies exist, and the accessor method,
					// not the property, becomes visitMethod.
					if ((prop.GetBody != null) && CurLocationInRange(prop.GetBody.Location))
					{
						visitMethod = prop.GetMethod;
						currentSymbolTable = prop.GetMethod.SymbolTable;
						visitMethod.Accept(this);
						resolved = true;
						return;
					}

					if ((prop.SetBody != null) && CurLocationInRange(prop.SetBody.Location))
					{
						visitMethod = prop.SetMethod;
						currentSymbolTable = prop.SetMethod.SymbolTable;
						visitMethod.Accept(this);
						resolved = true;
						return;
					}
				}
				if (resolved)
					return;
				
				foreach (ConstructorDecl constructor in node.ConstructorList)
				{
					if (CurLocationInRange(constructor.FullLocation))
					{
						visitMethod = constructor;
						currentSymbolTable = constructor.SymbolTable;
						constructor.Accept(this);
						resolved = true;
						return;
					}
				}
				if (resolved)
					return;

				foreach (EnumDecl enumDecl in node.EnumList)
				{
					if (CurLocationInRange(enumDecl.Location))
					{
						currentSymbolTable = enumDecl.SymbolTable;
						resolved = true;
						return;
					}
				}
			}

			/// <summary>
			/// Unlike class methods, interface methods are matched by their Location alone.
			/// </summary>
			public override void Visit(InterfaceDecl node)
			{
				foreach (MethodDecl method in node.MethodList)
				{
					if (CurLocationInRange(method.Location))
					{
						currentSymbolTable = method.SymbolTable;
						visitMethod = method;
						visitMethod.Accept(this);
						resolved = true;
						return;
					}
				}
			}
			
			/// <summary>
			/// Looks only at the top-level statements of the body. For a try whose except block has
			/// on-clauses, the clause containing the position supplies the symbol table; a later
			/// matching clause overrides an earlier one.
			/// </summary>
			private void VisitMethodBase(MethodBase node)
			{
				if ((node.FullBody != null) && (node.FullBody.Body != null))
				{
					foreach (Statement st in node.FullBody.Body.Opers)
					{
						TryStmt tryStmt = st as TryStmt;
						if (tryStmt != null)
						{
							ExceptSpecific exceptSpecific = tryStmt.ExceptBlock as ExceptSpecific;
							if (exceptSpecific != null)
							{
								foreach (ExceptOnClause eoc in exceptSpecific.ExceptOnList)
									if (CurLocationInRange(eoc.Location))
									{
										currentSymbolTable = eoc.SymbolTable;
									}
							}
						}
					}
				}
			}

			public override void Visit(MethodDecl node)
			{
				VisitMethodBase(node);
			}

			public override void Visit(ConstructorDecl node)
			{
				VisitMethodBase(node);
			}
		#endregion Overrides
	}
}
