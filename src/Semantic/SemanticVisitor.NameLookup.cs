/*
 * Resolves identifiers met while visiting expressions: as the self reference, as a method group or
 * a parameterless method call, as a local, parameter or member from a symbol table, as a
 * base-class constructor, or as a member of a resolved type; it also rejects constant division by
 * zero. Each TryResolve method picks a target type from the left expression: the current class for
 * self, or the namespace's __Globals class for a namespace prefix. It then filters candidates by
 * access and calls Accept on the found descriptor, whose visit sets LastResolvedExpr. The methods
 * share and update leftExpr, LastResolvedExpr and isSelfContext, and read resolveExprMode,
 * nextCall and insideDotExpr. When nothing is found, method and symbol lookups retry through each
 * imported namespace, guarded by the cyclyc flags.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Semantic
{
	/// <summary>
	/// Контекст.
	/// </summary>
	public partial class SemanticVisitor : AbstractAstVisitor, IContextCloning
	{
		#region CheckOperations

		/// <summary>
		/// Throws ConstDivByZero when a constant divisor is zero of a built-in numeric type.
		/// Constants of any other type, and non-constant expressions, pass unchecked. Each cast
		/// unboxes, so it relies on ConstantType naming the exact boxed CLR type; for example, a
		/// boxed long whose ConstantType is long is tested as (long)0 == 0.
		/// </summary>
		private void IsZero(Expr expr)
		{
			if (expr.ConstantValue != null)
			{
				if ((expr.ConstantType == TypeDescriptorManager.IntType && (int)expr.ConstantValue == 0)
					|| (expr.ConstantType == TypeDescriptorManager.GetTypeDescriptor(typeof(uint)) && (uint)expr.ConstantValue == 0)
					|| (expr.ConstantType == TypeDescriptorManager.GetTypeDescriptor(typeof(sbyte)) && (sbyte)expr.ConstantValue == 0)
					|| (expr.ConstantType == TypeDescriptorManager.GetTypeDescriptor(typeof(byte)) && (byte)expr.ConstantValue == 0)
					|| (expr.ConstantType == TypeDescriptorManager.GetTypeDescriptor(typeof(short)) && (short)expr.ConstantValue == 0)
					|| (expr.ConstantType == TypeDescriptorManager.GetTypeDescriptor(typeof(ushort)) && (ushort)expr.ConstantValue == 0)
					|| (expr.ConstantType == TypeDescriptorManager.GetTypeDescriptor(typeof(long)) && (long)expr.ConstantValue == 0)
					|| (expr.ConstantType == TypeDescriptorManager.GetTypeDescriptor(typeof(ulong)) && (ulong)expr.ConstantValue == 0)
					|| (expr.ConstantType == TypeDescriptorManager.GetTypeDescriptor(typeof(double)) && (double)expr.ConstantValue == 0)
					|| (expr.ConstantType == TypeDescriptorManager.GetTypeDescriptor(typeof(float)) && (float)expr.ConstantValue == 0)
					|| (expr.ConstantType == TypeDescriptorManager.GetTypeDescriptor(typeof(decimal)) && (decimal)expr.ConstantValue == 0)
					)
				{
					throw new ErrorMessageException("ConstDivByZero", expr.Location, currentExprStmt);
				}
			}
		}

		/// <summary>
		/// True only when the left type is uint and the right is one of the signed types sbyte,
		/// short or int. For example, (uint, short) gives true, while (uint, ushort) and (int,
		/// uint) give false.
		/// </summary>
		private static bool IsUintToLong(TypeDescriptor leftType, TypeDescriptor rigthtType)
		{
			return leftType.IsClrType(typeof(uint)) && (rigthtType.IsClrType(typeof(sbyte)) || rigthtType.IsClrType(typeof(short)) || rigthtType.IsClrType(typeof(int)));
		}

		#endregion

		#region simple rules
		
		public override void Visit(TypeAccessExpr node)
		{
			// Throws UnknownId when the resolver cannot resolve the node's type against the
			// current namespace and its imports.
			if (!compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, node.Descriptor, currentNamespace.Name))
			{
				throw new ErrorMessageException("UnknownId", node.Location, currentExprStmt);
			}
		}

		#endregion

		#region Semantic

		#region TryResolve

		private bool TryResolveAsSelfExpr(string nodeId)
		{
			// The comparison ignores case under the invariant culture, so any casing of SelfId
			// matches.
			if (String.Compare(nodeId, SelfId, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				LastResolvedExpr = new SelfExpr(TypeDescriptorManager.GetTypeDescriptor(currentClass));

				// LastResolvedExpr is already set before this check, so a thrown StaticSelfUsing
				// leaves it holding the new SelfExpr; utility calls skip the Shared-method check.
				if (!CompilationInfo.isUtilCall && (currentMethod.TotalModificators & Modifers.Shared) == Modifers.Shared)
				{
					throw new ErrorMessageException("StaticSelfUsing", currentLocation, currentExprStmt);
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Поиск метода без параметров
		/// </summary>
		/// <param name="mds"></param>
		/// <returns></returns>
		private static MethodDescriptor FindMethodWithoutParams(IList<MethodDescriptor> mds)
		{
			// Returns the first overload with no parameters in list order, or null when the list
			// is empty or no overload has zero parameters.
			foreach (MethodDescriptor m in mds)
			{
				if (m.ParametersCount == 0)
				{
					return m;
				}
			}
			return null;
		}

		/// <summary>
		/// Попытка разрешить как метод
		/// </summary>
		/// <param name="node">Параметр</param>
		/// <param name="Id">Идентификатор</param>
		/// <returns></returns>
		private bool TryResolveAsMethod(Expr node, Identifier Id)
		{
			// Returns true once LastResolvedExpr holds a result, including a NullExpr placeholder
			// after an error is reported, so callers stop searching; false lets them try other
			// kinds of name. The target type and access set come from the node and leftExpr.
			// Candidates are merged with the current namespace's __Globals methods and filtered.
			// They are then either returned as a MethodGroup (call or address context) or the
			// parameterless overload is visited as a call. When nothing is found, the name is
			// retried through each import.
			string name = Id.Text;

			// Falls back to the first class of the first namespace of the compilation unit when no
			// class is being visited.
			if (currentClass == null)
				currentClass = currentCU.NamespacesList[0].ClassList[0];
			if (visitClass == null)
				visitClass = currentCU.NamespacesList[0].ClassList[0];
			if (node.IsErrorNode)
			{
				return false;
			}

			NamespacesExpr nsne = node as NamespacesExpr;
			Modifers searchModifiers = (Modifers)0;
			bool isInherited = false;
			
			TypeDescriptor typeDescriptor = null;
			bool globalClassRef = false;

			// A namespace prefix means the name must be a member of that namespace's __Globals
			// class; for example, "Ns.F" searches "Ns.__Globals".
			if (nsne != null)
			{
				globalClassRef = true;
				isSelfContext = false;
				
				typeDescriptor = compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, 
					new Identifier(nsne.Name.ToString() + ".__Globals", node.Location), currentNamespace.Name);
				if (typeDescriptor == null)
					return false;
				if (typeDescriptor.IsErrorNode)
					currentExprStmt.IsErrorNode = true;
				searchModifiers = GetUseModifiers(typeDescriptor.IsInternal, 
					TypeDescriptorManager.GetTypeDescriptor(currentClass).IsDerivedFrom(typeDescriptor));
				// Utility calls widen the access set to every modifier, Private included.
				if (CompilationInfo.isUtilCall)
				{
					searchModifiers = Modifers.Public | Modifers.Protected | Modifers.Private
						| Modifers.Friend | Modifers.ProtectedFrend;
				} 
			}
			else if (leftExpr == null || null == leftExpr.Descriptor || leftExpr is SelfExpr)
			{
				isSelfContext = true;
				typeDescriptor = TypeDescriptorManager.GetTypeDescriptor(currentClass);
			}
			else
			{
				isSelfContext = false;

				typeDescriptor = leftExpr.Descriptor;

				bool bSReference = false;

				// Walks the internal base chain of the visited class, starting at its first base
				// entry, to see whether the left expression's type is one of its ancestors; the
				// loop stops at the first non-internal base.
				TypeDescriptor defType = visitClass.BaseList[0];
				while (defType.IsInternal)
				{
					if (defType.ForeType == typeDescriptor.ForeType)
					{
						bSReference = true;
						break;
					}
					defType = defType.ForeType.BaseList[0];
				}

				// The modifier set 0 is used here, as in the self context, for the visited class
				// itself, for an ancestor found above, or for a utility call; any other type gets
				// its set from GetUseModifiers.
				if ((typeDescriptor.IsInternal && typeDescriptor.ForeType == visitClass)||bSReference||CompilationInfo.isUtilCall)
				{
					searchModifiers = (Modifers)0;
				}
				else
				{
					searchModifiers = GetUseModifiers(typeDescriptor.IsInternal, 
						TypeDescriptorManager.GetTypeDescriptor(currentClass).IsDerivedFrom(typeDescriptor));
				}
			}

			SimpleObjExpr soNode = node as SimpleObjExpr;

			// An inherited reference searches the base type with every access level except
			// Private; a missing base type means no match.
			if (soNode != null && soNode.IsInherited)
			{
				typeDescriptor = typeDescriptor.BaseType;
				if (typeDescriptor == null)
					return false;
				isInherited = true;
				searchModifiers = Modifers.Public | Modifers.Protected | Modifers.Friend | Modifers.ProtectedFrend;
			}

			// Enum types are searched as the object type.
			if (typeDescriptor.IsEnumType())
				typeDescriptor = TypeDescriptorManager.GetTypeDescriptor(TypeManager.ObjectType);

			IList<MethodDescriptor> methodDescrs = typeDescriptor.GetAllMethods(name, false, searchModifiers);

			//Поиск .Net-метода пользователя.
			if (!insideDotExpr)
			{
				// Outside a dot expression, methods of the current namespace's __Globals class
				// ("__Globals" alone for an unnamed namespace) are appended after the type's own
				// methods. If the type had none, the globals class becomes the target type and the
				// context is no longer self.
				Identifier gl_ident = null;

				gl_ident = new Identifier(currentNamespace.Name.ToString() 
					+ (String.IsNullOrEmpty(currentNamespace.Name.ToString()) ? "" : ".") + "__Globals", node.Location);

				//Разрешаем слушай как глобальный класс
				TypeDescriptor myDesr = compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, gl_ident, currentNamespace.Name);

				if (myDesr != null)
				{
					if (methodDescrs != null && methodDescrs.Count == 0)
					{
						isSelfContext = false;
						typeDescriptor = myDesr;
					}

					IList<MethodDescriptor> methods = myDesr.GetAllMethods(name, false, searchModifiers);
					List<MethodDescriptor> res = new List<MethodDescriptor>();
					res.AddRange(methodDescrs);
					res.AddRange(methods);
					methodDescrs = res;
				}

			}

			if (methodDescrs != null && methodDescrs.Count > 0)
			{
				List<MethodDescriptor> methods = new List<MethodDescriptor>();
				for(int i = 0; i< methodDescrs.Count; i++)
				{
					MethodDescriptor methodDesc = methodDescrs[i];

					// Names containing a dot are dropped. Interface methods are kept only when the
					// node has no descriptor or an interface descriptor. With a namespace prefix,
					// only methods declared in that exact __Globals type survive. Every remaining
					// method must pass the protected instance access check.
					if (methodDesc == null || (!methodDesc.Name.ToString().Contains(".") &&
							(!methodDesc.IsInInterface || node.Descriptor == null || node.Descriptor.IsInterfaceType())))
					{
						if (!globalClassRef || (globalClassRef && methodDesc.DeclaringType.FullName == typeDescriptor.FullName))
						{
							if(CheckProtectedInstanceAccess(methodDesc, methodDesc.DeclaringType,
								TypeDescriptorManager.GetTypeDescriptor(currentClass),
								node.Location, node, false))
								methods.Add(methodDesc);
						}
					}
				}

				methodDescrs = methods;

				if (methodDescrs != null && methodDescrs.Count > 0)
				{
					// A namespace prefix, or a shared first overload taken by address, replaces
					// leftExpr with a type access so the group is reached statically.
					if (globalClassRef || (methodDescrs[0].IsShared() && resolveExprMode == ExprResolveMode.Addr))
						leftExpr = new TypeAccessExpr(typeDescriptor);

					// In call or address context the whole filtered list is returned as a
					// MethodGroup. With no left expression, its receiver is a SelfExpr of the
					// first overload's declaring type for inherited names, or of the target type
					// otherwise.
					if (nextCall || resolveExprMode == ExprResolveMode.Addr)
					{
						Expr tmpExpr = leftExpr;
						if (tmpExpr == null)
						{
							if (isInherited)
							{
								if (methodDescrs[0].DeclaringType != null) tmpExpr = new SelfExpr(methodDescrs[0].DeclaringType);
								else tmpExpr = new SelfExpr(typeDescriptor.BaseType);
							}
							else
							{
								tmpExpr = new SelfExpr(typeDescriptor);
							}
						}
						LastResolvedExpr = new MethodGroup(tmpExpr, methodDescrs, isInherited);
						return true;
					}
					
					// Otherwise the bare name is treated as a call to its parameterless overload.
					// The group built here is fetched again with GetMethods rather than taken from
					// the filtered list, and its Left becomes leftExpr, which defaults to self.
					MethodDescriptor md = FindMethodWithoutParams(methodDescrs);

					MethodGroup mg = new MethodGroup(leftExpr is TypeAccessExpr ? null : leftExpr, 
							typeDescriptor.GetMethods(name, isInherited, searchModifiers));
					if (leftExpr == null)
					{
						leftExpr = new SelfExpr(typeDescriptor);
					}
					mg.Left = leftExpr;

					if (md != null)
					{
						// An internal parameterless method that is an interface method is reported
						// as UnexistentMember with a void NullExpr result, and it is still visited
						// below.
						leftExpr = mg;
						//Адаптация для .Net
						if (md.IsInternal && md.ForeMethod.IsInterfaceMethod)
						{
							compilationInfo.AddErrorMessage("UnexistentMember", currentLocation, currentExprStmt, name);
							LastResolvedExpr = new NullExpr(TypeManager.VoidType);
						}

						md.IsInherited = isInherited;
						md.Location = Id.Location;
						md.OriginalValue = Id.OriginalValue;
						// Visiting the descriptor sets LastResolvedExpr; if it stays null, the
						// search falls through to the import retry.
						md.Accept(this);
						if (LastResolvedExpr != null)
						{
							return true;


						}
					}
					else
					{
						// With no parameterless overload, an error is reported:
						// HaveNoOverloadedMethod when the name has overloads, or UnexistentMember
						// when it has none. True is returned with a void NullExpr so that no other
						// resolution is tried.
						if (resolveExprMode != ExprResolveMode.Addr)
						{
							if (mg.Methods.Count > 0)
							{
								compilationInfo.AddErrorMessage("HaveNoOverloadedMethod", node.Location, currentExprStmt);
								LastResolvedExpr = new NullExpr(TypeManager.VoidType);
								return true; 
							}
							compilationInfo.AddErrorMessage("UnexistentMember", currentLocation, currentExprStmt, name);
							LastResolvedExpr = new NullExpr(TypeManager.VoidType);
							return true; 
						}

						if (mg.Methods.Count > 0)
						{
							LastResolvedExpr = mg;
							return true;
						}
					}
				}
			}

			// Retries the name through each import of the current namespace, used as a namespace
			// prefix. The flag is set before each nested call and is not reset here; the nested
			// node is a NamespacesExpr, so it never reaches this retry itself.
			if (!globalClassRef && node is SimpleObjExpr && !cyclycResolveMethod)
			{
				foreach (ImportDecl ie in currentNamespace.ImportNames)
				{
					NamespacesExpr nsExpr = new NamespacesExpr();
					nsExpr.Name = ie.Name;
					cyclycResolveMethod = true;
					if (TryResolveAsMethod(nsExpr, Id))
						return true;
				}
			}

			return false;
		}

		///<summary>
		///Пытаемся разрешить имя как переменную, поле класса, св-во класса или параметр класса.
		///</summary>
		///<param name="node">Параметр</param>
		///<param name="ne">Ссылка на namespace</param>
		public bool TryResolveAsSymbol(SimpleObjExpr node, NamespacesExpr ne)
		{

			// Looks the name up in one symbol table: the prefixed namespace's __Globals class
			// table, the current type's table outside methods, or the method table inside one. A
			// single hit that passes the access checks is visited, returning true. A method group
			// found in address context returns at once. False sends the caller on to other
			// strategies.
			if (currentType == null)
				currentType = currentCU.NamespacesList[0].ClassList[0];
			if (currentNamespace == null)
				currentNamespace = currentCU.NamespacesList[0];

			if (node.IsErrorNode)
			{
				return false;
			}

			// leftExpr is cleared because a plain symbol has no left side; it stays null
			// afterwards unless a visit sets it.
			leftExpr = null;
			bool isInherited = false;

			bool inMethod;
			SymbolTable table = null;

			bool globalClassRef = false;
			if (ne != null)
			{
				globalClassRef = true;
				Identifier ii = null;
				
				if (ne.Name.ToString() != "")
				{
					ii= new Identifier(ne.Name.ToString() + ".__Globals", node.Location);
				}
				else
				{
					ii= new Identifier("__Globals", node.Location);
				}

				TypeDescriptor typeDescriptor = compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, 
					ii, currentNamespace.Name);
				if (typeDescriptor == null)
					return false;
				if (typeDescriptor.IsErrorNode)
					currentExprStmt.IsErrorNode = true;
				// A non-internal __Globals type leaves the table null, so nothing is looked up in
				// it.
				if(typeDescriptor.IsInternal)
				{
					table = typeDescriptor.ForeType.SymbolTable;
				}
				inMethod = false;
			}
			else if (currentMethod == null)
			{
				table = currentType.SymbolTable;
				inMethod = false;
			}
			else
			{
				table = methodSymbolTable;
				inMethod = true;
			}

			IList<IdentifierItem> items = null;

			// An inherited name is looked up only in an internal base type's table; otherwise
			// items stays null.
			if (node.IsInherited)
			{				
				isInherited = true;
				
				TypeDescriptor baseTypeDesc = TypeDescriptorManager.GetTypeDescriptor(currentType).BaseType;
				if (baseTypeDesc != null && baseTypeDesc.IsInternal)
				{
					items = baseTypeDesc.ForeType.SymbolTable.LookUp(node.Ident.Text);
				}
				//Невозможно резолвить, потому как тип для SELF неизвестен на момент разрешения имени членов объекта.
				//Отдамим отложенному резолве после разрешения левого выражения.
			}
			else if(table != null)
			{
				// LookUp can set isInherited when the hit comes from a base type, which later
				// turns on the access checks.
				items = table.LookUp(node.Ident.Text, globalClassRef, ref isInherited, inMethod, true);
			}

			// A method group is stored with no receiver. Only a non-call address context returns
			// it right away; otherwise a single item is still resolved below and may replace it.
			if (items != null && items.Count >= 1 && isMethodGroup(items))
			{
				isSelfContext = true;
				if (isMethodGroup(items))
				{
					LastResolvedExpr = new MethodGroup(null, IdentToMethodDecl(items));
					LastResolvedExpr.Location = node.Location;
					if (!nextCall && resolveExprMode == ExprResolveMode.Addr)
						return true;
				}
			}

			if (items != null && items.Count == 1)
			{
				// Locals and parameters are not self context; every other single hit is.
				isSelfContext = true;
				Descriptor descriptor = items[0].Type;
				if (descriptor is LocalDescriptor || descriptor is ParamDescriptor)
					isSelfContext = false;
				MethodDescriptor md = descriptor as MethodDescriptor;
				if (md != null)
				{
					md.IsInherited = node.IsInherited;
					// Abstract methods are reported as AbstractInhereted, but resolution
					// continues.
					if (md.IsAbstract())
					{
						compilationInfo.AddErrorMessage("AbstractInhereted", node.Location, currentExprStmt);
					}
				}
				if (!(items[0].Type is ConstructorDescriptor))
				{
					IdentifierItem tempII = items[0];

					Modifers tempMod = (Modifers)0;
					bool CANCEL = false;
					TypeDescriptor tdb = null;

					// Collects the access attributes and declaring type for methods, fields,
					// constants and properties. Constants carry no declaring type, so the
					// derivation test is false for them.
					if (tempII.Type is MethodDescriptor)
					{
						tempMod = (tempII.Type as MethodDescriptor).Attributes;
						tdb = (tempII.Type as MethodDescriptor).DeclaringType;
						CANCEL = true;
					}
					else if (tempII.Type is FieldDescriptor)
					{
						tempMod = (tempII.Type as FieldDescriptor).Attributes;
						tdb = (tempII.Type as FieldDescriptor).DeclaringType;
						CANCEL = true;
					}
					else if (tempII.Type is ConstantDescriptor)
					{
						tempMod = (tempII.Type as ConstantDescriptor).Attributes;
						CANCEL = true;
					}
					else if (tempII.Type is PropertyDescriptor)
					{
						tempMod = (tempII.Type as PropertyDescriptor).Attributes;
						tdb = (tempII.Type as PropertyDescriptor).DeclaringType;
						CANCEL = true;
					}

					if (CANCEL)
					{
						Modifers useMod = (Modifers)0;
						// The checks run only for names found through inheritance, outside utility
						// calls. A failed check returns false without trying the imports.
						if (isInherited && !CompilationInfo.isUtilCall)
						{
							useMod = GetUseModifiers(true, tdb != null ?
								TypeDescriptorManager.GetTypeDescriptor(currentType).IsDerivedFrom(tdb) : false);

							if (!CheckProtectedInstanceAccess(tempII.Type, tdb,
									TypeDescriptorManager.GetTypeDescriptor(currentType),
									node.Location, node, false))
								tempII = null;
						}
						if (useMod != 0 && !CheckFlags(tempMod, useMod))
						{
							tempII = null;
						}
					}

					if (tempII == null)
					{
						return false;
					}

					// Namespace descriptors and constructors are not visited and fall through to
					// the import retry.
					if (!(items[0].Type is NameSpaceDescriptor))
					{
						items[0].Type.Location = node.Location;
						items[0].Type.Accept(this);
						return true;
					}
				}
			}

			// Retries the name once through each import, used as a namespace prefix, with the flag
			// set before each nested call.
			if (ne == null && !cyclycResolveSymbol)
			{
				foreach (ImportDecl ie in currentNamespace.ImportNames)
				{
					NamespacesExpr nsExpr = new NamespacesExpr();
					nsExpr.Name = ie.Name;
					cyclycResolveSymbol = true;
					if (TryResolveAsSymbol(node, nsExpr))
						return true;
				}
			}

			return false;
		}

		///<summary>
		///Пытаемся разрешить имя как конструктор.
		///</summary>
		///<param name="expr">Выражение слева</param>
		///<param name="id">Идентификатор для разрешения</param>
		public bool TryResolveAsConstructor(Expr expr, Identifier id)
		{
			// Resolves a constructor call on the current class's first base type. A namespace
			// prefix gives false, and a class with no base list throws WrongInhereted. On success,
			// LastResolvedExpr's Descriptor is set to the base type.
			if (expr.IsErrorNode)
			{
				return false;
			}

			NamespacesExpr ne = expr as NamespacesExpr;

			if (ne != null)
				return false;

			if (currentClass.BaseList == null || currentClass.BaseList.Count == 0)
				throw new ErrorMessageException("WrongInhereted", expr.Location, currentExprStmt);

			TypeDescriptor baseTypeDescr = currentClass.BaseList[0];

			// CREATE in any casing is rewritten to the last segment of the base type's name; for
			// example, base "Ns.Base" turns CREATE into "Base". This changes the caller's
			// Identifier in place.
			if(id.Text.Equals("CREATE", System.StringComparison.InvariantCultureIgnoreCase))
			{
				id.Text = baseTypeDescr.Name.Names[baseTypeDescr.Name.Names.Count - 1];
			}

			// For a system base type, the name must match the full base name ignoring case;
			// otherwise the result is false.
			if (baseTypeDescr.IsSystem && 0 != String.Compare(id.Text, baseTypeDescr.Name.ToString(), true, System.Globalization.CultureInfo.InvariantCulture))
			{
				return false;
			}

			IList<ConstructorDescriptor> constructors = baseTypeDescr.GetConstructorsClass(id.Text, (Modifers)0);

			if (constructors == null || constructors.Count == 0)
				return false;

			// Only the first constructor returned is visited; choosing among overloads is left to
			// that visit.
			Descriptor d = constructors[0];
			if (d != null)
			{
				d.Location = id.Location;
				d.Accept(this);
				if (LastResolvedExpr != null)
				{
					LastResolvedExpr.Descriptor = baseTypeDescr;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Обработка метода\члена глобального класса,
		/// если разрешение отдано синтаксического разбору,
		/// а не резолверу.
		/// </summary>
		/// <param name="d">Метод\член для резолвинга.</param>
		/// <param name="leftExpr">Выражение слева.</param>
		private void CheckMemberForGlobalClass(ref Descriptor d, Expr leftExpr)
		{
			// Clears d when the left side is neither self nor a namespace prefix and d is an
			// internal method or field whose declaring class's last name segment is __Globals,
			// ignoring case. An object expression therefore cannot reach such members.
			if (d != null)
			{
				if (!(leftExpr is SelfExpr) && !(leftExpr is NamespacesExpr))
				{
					MethodDescriptor md = d as MethodDescriptor;

					if (md != null && md.IsInternal && string.Compare(
						md.ForeMethod.DeclaringType.Name.Names[md.ForeMethod.DeclaringType.Name.Names.Count - 1],
							"__Globals", true) == 0)
						d = null;
					else
					{
						FieldDescriptor fd = d as FieldDescriptor;

						if (fd != null && fd.IsInternal && string.Compare(
							fd.ForeField.DeclaringType.Name.Names[fd.ForeField.DeclaringType.Name.Names.Count - 1], 
							"__Globals", true) == 0)
							d = null;
					}
				}
			}
		}

		///<summary>
		///Пытаемся разрешить имя как член класса.
		///</summary>
		///<param name="expr">Выражение</param>
		///<param name="id">Члчен класса для разрешения</param>
		public bool TryResolveAsSystemMember(Expr expr, Identifier id)
		{
			// Resolves id as a member of the type of expr, for both self and qualified access. On
			// success it sets leftExpr and visits the member, returning true when LastResolvedExpr
			// is set. The choice of target type and access mirrors TryResolveAsMethod, with
			// BindAttr in place of Modifers.
			if (expr.IsErrorNode)
			{
				return false;
			}

			if (expr == null)
				throw new ArgumentNullException("expr");

			if (id == null)
				throw new ArgumentNullException("id");

			SimpleObjExpr soe = expr as SimpleObjExpr;
			// An inherited CREATE becomes the full name of the first base type, such as "Ns.Base",
			// unless that base is an interface.
			if (soe != null && id.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "CREATE" && soe.IsInherited)
			{
				if (!(currentClass.BaseList[0].IsInterfaceType()))
				{
					id = new Identifier(currentClass.BaseList[0].Name.ToString(), expr.Location);
				}
			}

			TypeDescriptor typeDescriptor = null;
			BindAttr searchBindAttr = (BindAttr)0;

			NamespacesExpr ne = expr as NamespacesExpr;
			if (ne != null)
			{
				isSelfContext = false;
				typeDescriptor = compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames,
					 new Identifier(ne.Name.ToString() + ".__Globals", expr.Location), currentNamespace.Name);
				if (typeDescriptor == null)
					return false;
				if (typeDescriptor.IsErrorNode)
					currentExprStmt.IsErrorNode = true;
				searchBindAttr = BindAttr.Public | BindAttr.Protected | BindAttr.Friend | BindAttr.ProtectedFrend;
				if (CompilationInfo.isUtilCall)
				{
					searchBindAttr |= BindAttr.Private;
				} 
			}
			else if (expr == null || expr is SelfExpr || null == expr.Descriptor) 
			{
				isSelfContext = true;
				typeDescriptor = TypeDescriptorManager.GetTypeDescriptor(currentClass);
			}
			else
			{
				isSelfContext = false;

				typeDescriptor = expr.Descriptor;

				if (typeDescriptor.IsInternal && typeDescriptor.ForeType == visitClass || CompilationInfo.isUtilCall )
				{
					searchBindAttr = 0;
				}
				else
				{
					searchBindAttr = GetUseBindAttr(typeDescriptor.IsInternal, 
						TypeDescriptorManager.GetTypeDescriptor(currentClass).IsDerivedFrom(typeDescriptor));
				}
			}

			Descriptor d = null;
			SimpleObjExpr soNode = expr as SimpleObjExpr;

			int mod;

			// isArrayAccess selects the last argument of GetMember, 3 instead of 1.
			if (isArrayAccess)
			{
				mod = 3;
			}
			else
				mod = 1;
			
			if(soNode != null)
			{
				d = typeDescriptor.GetMember(id.Text, soNode.IsInherited, searchBindAttr, mod);
			}
			else
			{
				// Without a SimpleObjExpr, the member is searched on the type first and then among
				// inherited members. A method inherited from an interface is ignored there unless
				// the target itself is an interface.
				d = typeDescriptor.GetMember(id.Text, false, searchBindAttr, mod);
				if(d == null)
				{
					d = typeDescriptor.GetMember(id.Text, true, searchBindAttr, mod);

					if (d is MethodDescriptor
                        && (d as MethodDescriptor).IsInInterface && typeDescriptor != null && !typeDescriptor.IsInterfaceType())
						d = null;//Если он наследуется из интерфейса,т то игнор.
				}
			}

			// Constructors are never returned as members. The friend and protected instance access
			// checks and the __Globals rule can also discard the hit.
			if (d is ConstructorDescriptor)
				d = null;

			//Проверка доступа:
			if (!CheckFriendAccess(d))
				d = null;
			if (!CheckProtectedInstanceAccess(d, typeDescriptor,
				TypeDescriptorManager.GetTypeDescriptor(currentClass),
				expr.Location, expr, false))
				d = null;

			CheckMemberForGlobalClass(ref d, leftExpr);

			// Failing that, the interface bases of an internal type are searched, and only an
			// internal field that is an event is kept; the first such event ends the loop.
			if (d == null && typeDescriptor.IsInternal)
			{
				foreach (TypeDescriptor typeDef in typeDescriptor.ForeType.BaseList)
				{
					if (typeDef.IsInterfaceType())
					{
						BindAttr searchIntBindAttr = BindAttr.Public | BindAttr.Friend | BindAttr.ProtectedFrend;
						if (CompilationInfo.isUtilCall)
							searchIntBindAttr |= BindAttr.Protected | BindAttr.Private;
						d = typeDef.GetMember(id.Text, false, searchIntBindAttr, mod);
						FieldDescriptor fdm = d as FieldDescriptor;
						if (fdm != null && fdm.IsInternal && fdm.ForeField.IsEvent)
							break;
						d = null;
					}
				}
			}

			if (d != null)
			{
				if (d is ConstructorDescriptor)
				{
					BindAttr searchConstructorBindAttr = searchBindAttr | BindAttr.Public | BindAttr.Protected | BindAttr.Friend;
					
					if (CompilationInfo.isUtilCall)
					{
						searchConstructorBindAttr |= BindAttr.Private;
					} 
					d = typeDescriptor.BaseType.GetMember(id.Text, false, searchConstructorBindAttr, mod);
				}

				if (d != null) // Если найден еще вариант.
				{
					// A qualified member takes expr as its receiver. An inherited simple name with
					// no receiver gets a SelfExpr of the method's or property's declaring type.
					if (soNode == null)
					{
						leftExpr = expr;

					}
					else
					{
						if (leftExpr == null && soNode.IsInherited)
						{
							if(d is MethodDescriptor && (d as MethodDescriptor).DeclaringType != null)
								leftExpr = new SelfExpr((d as MethodDescriptor).DeclaringType);
							if(d is PropertyDescriptor && (d as PropertyDescriptor).DeclaringType != null)
								leftExpr = new SelfExpr((d as PropertyDescriptor).DeclaringType);
						}
					}
				
					d.Location = id.Location;
					d.OriginalValue = id.OriginalValue;
					d.Accept(this);
					if (LastResolvedExpr != null)
					{
						return true;
					}
				}
			}
			return false;
		}

		#endregion

		#endregion
	}
}
