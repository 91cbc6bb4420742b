/*
 * Resolves identifiers and dotted names in expressions to self references, methods, members,
 * constants, constructors, types or partial namespace paths, and checks conditional expressions,
 * raise statements and property accesses. Each visitor leaves its result in LastResolvedExpr and
 * usually in leftExpr, so the next member lookup can start from it. Visit(DotExpr) resolves the
 * left side first, then looks up the right identifier against that result's type or namespace. The
 * flags insideDotExpr, isFirst and nextCall are shared across nested visits and decide whether an
 * unresolved name becomes an error or a longer namespace path. Visit(DotExpr) clears the first two
 * when it exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.CodeGen;

using MethodDescriptor = Dorlalix.Fore.Ast.MethodDescriptor;
using PropertyDescriptor = Dorlalix.Fore.Ast.PropertyDescriptor;
using FieldDescriptor = Dorlalix.Fore.Ast.FieldDescriptor;
using EventDescriptor = Dorlalix.Fore.Ast.EventDescriptor;

namespace Dorlalix.Fore.Semantic
{
	public partial class SemanticVisitor : AbstractAstVisitor, IContextCloning
	{
		/// <summary>
		/// Do the Try Resolve expr as a type and return the result
		/// </summary>
		/// <param name="expr">The Qualified Name</param>
		/// <param name="id">The Main Identifier</param>
		public bool TryResolveAsType(Expr expr, Identifier id, bool isFirstSearch)
		{
			// Nodes already marked as errors are not resolved again, so an earlier failure is not
			// reported twice.
			if (expr.IsErrorNode)
				return false;
			var resolver = compilationInfo.Resolver;
			// Works on a copy of the identifier, because its Text may be prefixed below and the
			// caller's Identifier must stay unchanged.
			var identifier = new Identifier(id.Text, id.Location);
			// When the left side is a namespace path, the type is looked up by its full dotted
			// name. The prefix is the namespace expression's string form followed by a dot.
			var namespExpr = expr as NamespacesExpr;
			if (namespExpr != null)
			{
				identifier.Text = namespExpr + "." + identifier.Text;
			}

			// Lookup uses the current namespace's imports and the current namespace name.
			expr.Descriptor = resolver.ResolveType(
				this.currentNamespace.ImportNames, identifier, this.currentNamespace.Name);
			if (expr.Descriptor == null)
			{
				// An unresolved name is an error only when it cannot be the start of a longer
				// dotted name: it is the first part, or it is not inside a dot expression.
				// Otherwise it is kept as a namespace path further down.
				if (isFirst || !insideDotExpr)
				{
					FileRange location = currentLocation;
					string incorrectNamePart = "";
					// Picks the name part the error message reports.
					if (namespExpr != null)
					{
						//если существует модуль, то в неймспейсе это неверное имя,
						//а если нет, то верное.
						if (this.compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames,
							new Identifier(namespExpr.Name.ToString() + ".__Globals", expr.Location),
							currentNamespace.Name) != null)
						{
							// A type named "__Globals" exists under the namespace path, so the
							// path itself is valid and only the final identifier is wrong.
							incorrectNamePart = id.ToString();
						}
						else
						{
							// The namespace path does not exist, so the first segment of the path
							// as written is reported.
							incorrectNamePart = namespExpr.OriginalValue.Split(new char[]{'.'})[0];
						}
					}
					else
					{
						incorrectNamePart = id.OriginalValue;
					}

					// A first search only probes. The caller gets false and can try other
					// resolutions before any error is raised.
					if (isFirstSearch)
						return false;

					// In this mode the name may instead be an attribute. It succeeds only when the
					// resolved attribute type derives from System.Attribute.
					if (CompilationInfo.isUtilCall)
					{
						var attrDecl = new AttribDecl();
						attrDecl.Name = new LongName(new string[] { id.ToString() });
						this.Resolve(attrDecl, currentNamespace.ImportNames);
						LastResolvedExpr = new AttrExpr(attrDecl);
						var attrType = TypeDescriptorManager.GetTypeDescriptor(typeof(Attribute));
						if (!attrDecl.AttributeType.IsDerivedFrom(attrType, true))
							throw new ErrorMessageException("UnexistentMember",
								location, currentExprStmt, incorrectNamePart);
						return true;
					}
					else
						throw new ErrorMessageException("UnexistentMember",
						location, currentExprStmt, incorrectNamePart);
				}
				// Not first and inside a dot expression: the unresolved name is appended to the
				// namespace path so that the next dot can go on resolving. For example, path "A"
				// plus identifier "B" gives OriginalValue "A.B" with B added to the names.
				var namesp = new NamespacesExpr();
				if (namespExpr != null)
				{
					namesp.Name = namespExpr.Name;
					namesp.Locations = namespExpr.Locations;
					namesp.OriginalValue = namespExpr.OriginalValue + ".";
				}
                namesp.OriginalValue += id.OriginalValue;
				namesp.Add(id.Text, id.Location);
                
				// A namespace or type name in parentheses cannot be used as a value, so
				// parenthesized forms are rejected even after a successful lookup.
				var dotExpr = expr as DotExpr;
				if (dotExpr != null && dotExpr.InParen)
					throw new ErrorMessageException("TypeInParen", expr.Location, currentExprStmt);

				var simpleObjExpr = expr as SimpleObjExpr;
				if (simpleObjExpr != null && simpleObjExpr.InParen)
					throw new ErrorMessageException("TypeInParen", expr.Location, currentExprStmt);

                LastResolvedExpr = namesp;
				return true;
			}
			else if (expr.Descriptor.IsErrorNode)
			{

				// A resolved descriptor flagged as an error marks the whole statement as an error,
				// but resolution still goes on so that later checks can run.
				this.currentExprStmt.IsErrorNode = true;
			}
			// A found type becomes a TypeAccessExpr carrying the same descriptor.
			LastResolvedExpr = new TypeAccessExpr(expr.Descriptor);
			LastResolvedExpr.Descriptor = expr.Descriptor;

			var dotExp = expr as DotExpr;
			if (dotExp != null && dotExp.InParen)
				throw new ErrorMessageException("TypeInParen", expr.Location, currentExprStmt);

			var simpleobjExp = expr as SimpleObjExpr;
			if (simpleobjExp != null && simpleobjExp.InParen)
				throw new ErrorMessageException("TypeInParen", expr.Location, currentExprStmt);

			return true;
		}

		public override void Visit(SimpleObjExpr node)
		{
			// Marks that a simple name is being resolved. It is cleared again once the resolution
			// attempts are done.
			isSimpleobj = true;

			currentLocation = node.Location;
			string symbol = node.Ident.Text;


			
			// A simple name outside a dot expression is always the first part of a name.
			if (this.insideDotExpr)
				isFirst = false;
			else
				isFirst = true;

			this.cyclycResolveSymbol = false;
			SemanticVisitor.ExprResolveMode resolveMode = resolveExprMode;

			// When the name is about to be called (nextCall) or its address is taken, method
			// lookup runs before symbol lookup. Otherwise symbols win. This decides which one
			// applies when a method and a variable share a name.
			bool tryAssTextAccessor = this.nextCall ||
				resolveMode == ExprResolveMode.Addr;



			
			// Tries each kind in turn, and the first success sets leftExpr: self, then method or
			// symbol in the order chosen above, then system member, then an inherited constructor,
			// and finally a type. The type attempt is not a first search, so an unresolved name
			// there either throws or becomes a namespace path.
			if (this.TryResolveAsSelfExpr(symbol))
			{
				// The inherited form combined with self is reported but not thrown, so resolution
				// continues.
				if(node.IsInherited)
					compilationInfo.AddErrorMessage("WrongInheritedSelf",
						node.Location, this.currentExprStmt);
				leftExpr = LastResolvedExpr;
			}
			else if (tryAssTextAccessor && this.TryResolveAsMethod(node, node.Ident))
			{
				leftExpr = LastResolvedExpr;
			}
            else if(tryAssTextAccessor &&
				this.TryResolveAsSymbol(node, null))
			{
				// A symbol that resolved to a real method call rather than a property getter is
				// reported as misuse, but the result is still kept.
				if (this.LastResolvedExpr is CallExpr &&
					!((this.LastResolvedExpr as CallExpr).IsPropertyAccessor))
				{
					compilationInfo.AddErrorMessage("WrongMethodUsing",
						node.Location, this.currentExprStmt);
				}
				leftExpr = LastResolvedExpr;
			}
			else if (!tryAssTextAccessor && this.TryResolveAsSymbol(node, null))
			{
				if (this.LastResolvedExpr is CallExpr &&
					!((this.LastResolvedExpr as CallExpr).IsPropertyAccessor))
				{
					compilationInfo.AddErrorMessage("WrongMethodUsing",
						node.Location, this.currentExprStmt);

				}

				leftExpr = LastResolvedExpr;
			}
			else if(!tryAssTextAccessor && this.TryResolveAsMethod(node, node.Ident))
			{
				leftExpr = LastResolvedExpr;
			}
			else if (TryResolveAsSystemMember(node, node.Ident))
			{
				leftExpr = LastResolvedExpr;
			}
			else if (node.IsInherited && this.TryResolveAsConstructor(node, node.Ident))
			{
				leftExpr = LastResolvedExpr;
			}
			else if (this.TryResolveAsType(node, node.Ident, false))
			{
				leftExpr = LastResolvedExpr;
			}

			this.isSimpleobj = false;
			MethodGroup group = null;
			if (LastResolvedExpr != null)
				group = LastResolvedExpr as MethodGroup;
			// A bare method group that is neither called nor taken by address is reported. It is
			// then turned into a call of its parameterless overload so that checking can go on.
			if (group != null && 
				resolveMode != ExprResolveMode.Addr &&
				!this.nextCall)
			{
				this.compilationInfo.AddErrorMessage("WrongMethodUsing", node.Location, currentExprStmt);

				var method = group.GetMethodWithoutParams;
				if (method != null)
				{
					if (method.IsShared())
					{
						// Shared methods become static calls on the visited class. Instance
						// methods get a call on self. Both use an empty argument list.
						LastResolvedExpr = new StaticCallExpr(new SelfExpr(TypeDescriptorManager.GetTypeDescriptor(visitClass)), method, new ExprCommaList(new Expr[] { }));
						LastResolvedExpr.Location = method.Location;
					}
					else
					{
						LastResolvedExpr = new CallExpr(new SelfExpr(TypeDescriptorManager.GetTypeDescriptor(visitClass)), method, new ExprCommaList(new Expr[] { }));
					}
				}
				else
					LastResolvedExpr = null;
			}

			if (LastResolvedExpr != null)
				LastResolvedExpr.Location = node.Location;


			// Nothing resolved. The only fallback is an attribute name in the util-call mode; in
			// every other case "IdentifierNotFound" is thrown.
			if (LastResolvedExpr == null)
			{
				if (CompilationInfo.isUtilCall)
				{
					var attrDecl = new AttribDecl();
					attrDecl.Name = new LongName(new string[] { node.Ident.ToString() });
					this.Resolve(attrDecl, currentNamespace.ImportNames);
					LastResolvedExpr = new AttrExpr(attrDecl);
					var attrType = TypeDescriptorManager.GetTypeDescriptor(typeof(Attribute));
					if (!attrDecl.AttributeType.IsDerivedFrom(attrType, true))
						throw new ErrorMessageException("IdentifierNotFound",
							node.Location, this.currentExprStmt, symbol);
				}
				else
				{
					throw new ErrorMessageException("IdentifierNotFound",
						node.Location, this.currentExprStmt, symbol);
				}
			}
		}

		public override void Visit(DotExpr node)
		{
			try
			{
				if (node == null)
					throw new ArgumentNullException("node");
				// Tells nested resolution that this name is part of a dotted expression, so a name
				// it cannot find can become a namespace path instead of an error.
				this.insideDotExpr = true;
				this.cyclycResolveSymbol = false;
				string symbol = node.Id.Text;



				SemanticVisitor.ExprResolveMode resolveMode = this.resolveExprMode;
				if (node.LValue == null)
					throw new ErrorMessageException("WrongExpr", node.Location, currentExprStmt);

				// The left side is resolved as a value, not as the thing being called, so nextCall
				// is turned off for it and restored afterwards.
				bool tmpnextCall = nextCall;

				nextCall = false;
				node.LValue = this.ResolveExprAsRight(node.LValue);
				nextCall = tmpnextCall;

                StaticCallExpr sCallExpr = node.LValue as StaticCallExpr;
                // On the left of an assignment, a struct returned by a static call is rejected as
                // the target.
                if (isLeftAssign && sCallExpr != null && sCallExpr.Descriptor.IsStruct)                
                {
                    throw new ErrorMessageException("WrongLeftPartOfAssignmetn", node.LValue.Location, node, AssignStmt.AssignOPName(Expr.AssignOP.Assign));
                }

                CallExpr iCallExpr = node.LValue as CallExpr;
                // Same rule for instance calls, except property accessors (special-name methods).
                if (isLeftAssign && iCallExpr != null && !iCallExpr.Method.IsSpecialName() && iCallExpr.Descriptor.IsStruct)
                {
                    throw new ErrorMessageException("WrongLeftPartOfAssignmetn", node.LValue.Location, node, AssignStmt.AssignOPName(Expr.AssignOP.Assign));
                }

                // An indexed property accessor with fewer arguments than its formal parameters is
                // rejected. For example, a property with 2 index parameters used with 1 argument.
                if (iCallExpr != null && iCallExpr.Method.IsSpecialName() &&
                    iCallExpr.Method.FormalParametersCount > 0 &&
                    iCallExpr.Parametres.EList.Count < iCallExpr.Method.FormalParametersCount)
                {
                    throw new ErrorMessageException("WrongParamCountForProperty", node.LValue.Location, node);
                }

				this.leftExpr = node.LValue;

				// An erroneous left side has already been reported. leftExpr is set, but no member
				// lookup is done.
				if (node.LValue.IsErrorNode)
					return;



				// A call to a procedure, or a method group, has no value whose member could be
				// accessed.
				if (IsSubCall(node.LValue))
				{
					throw new ErrorMessageException("WrongMethodUsing",
						node.Location, this.currentExprStmt);
				}
				if (node.LValue is MethodGroup)
				{
					throw new ErrorMessageException("WrongMethodUsing",
						node.LValue.Location, this.currentExprStmt);
				}
				// The mode is reset to the one read on entry, so the right identifier resolves in
				// the caller's mode and not in the mode used for the left side.
				this.resolveExprMode = resolveMode;
				// Set again because a nested Visit(DotExpr) on the left clears insideDotExpr in
				// its finally block.
				this.insideDotExpr = true;
				NamespacesExpr namesExpr = node.LValue as NamespacesExpr;
				// The member is the final part only when the right side is not itself another dot
				// expression.
				if (node.RValue is DotExpr)
				{
					isFirst = false;
				}
				else
				{
					isFirst = true;
				}

				// The left side is a value or type: the identifier is looked up as one of its
				// members.
				if (namesExpr == null)
				{
					//если left-выражение имеет тип (не namespace),
					//то попробуем разрешить его как member с именем node.Id
					if (TryResolveAsMethod(node.LValue, node.Id) ||
						TryResolveAsSystemMember(node.LValue, node.Id))
					{
						// A plain method call here is allowed only when it is called next. If the
						// call wraps a method group, the group is returned instead. Any other call
						// is a stray expression.
						if (!nextCall &&
							this.LastResolvedExpr is CallExpr &&
							!(this.LastResolvedExpr as CallExpr).IsPropertyAccessor)
						{
							if (!((this.LastResolvedExpr as CallExpr).Left is MethodGroup))
								throw new ErrorMessageException("ErrorExpressionInStatement",
							node.Location, this.currentExprStmt);
							else
								this.LastResolvedExpr = (this.LastResolvedExpr as CallExpr).Left;
						}
						leftExpr = LastResolvedExpr;
						leftExpr.Location = node.Id.Location;
                        leftExpr.OriginalValue = node.Id.OriginalValue;
						return;
					}

					if (node.LValue.Descriptor != null)
					{
                        BindAttr BindMemberAttr;
						// Util-call mode sees every member. Otherwise visibility depends on
						// whether the target type is internal and whether the current class
						// derives from it.
						if (CompilationInfo.isUtilCall)
						{
							BindMemberAttr = BindAttr.Public |
							BindAttr.Protected |
							BindAttr.Private |
							BindAttr.Friend |
							BindAttr.ProtectedFrend;
						}
						else
						{
                            BindMemberAttr =
							GetUseBindAttr(node.LValue.Descriptor.IsInternal,
							TypeDescriptorManager.GetTypeDescriptor(this.currentClass).IsDerivedFrom(node.LValue.Descriptor));
						}
						Descriptor memberDescr = node.LValue.Descriptor.GetMember(symbol, BindMemberAttr);
						// Friend members of non-internal types are dropped. The protected-instance
						// check that follows throws when the access is not allowed.
						if (!CheckFriendAccess(memberDescr))
						{
							memberDescr = null;
						}
						//накладываем ограничения на обращение к protected элементам(нестатическим): можно обращаться только к членам своего класса и своих родительских классов
						CheckProtectedInstanceAccess(memberDescr, node.LValue.Descriptor,
							TypeDescriptorManager.GetTypeDescriptor(this.currentClass),
							node.Id.Location, node, true);
						this.CheckMemberForGlobalClass(ref memberDescr, this.leftExpr);
						if (memberDescr != null)
						{
							// A constructor cannot be named as a member, except in util-call mode.
							if (memberDescr is ConstructorDescriptor &&
								!CompilationInfo.isUtilCall)
							{
								throw new ErrorMessageException(
									"WrongUsageCtor", node.Location, currentExprStmt);
							}

							this.leftExpr = node.LValue;
							// The member descriptor's own Visit builds the access expression,
							// reading leftExpr as the object that owns the member.
							memberDescr.Accept(this);
							if (LastResolvedExpr != null)
							{
								leftExpr.Location = node.Location;
								return;
							}
						}
					}
					FileRange incorrectExprLocation = this.currentLocation;
					string incorrectNamePart = "";
					// Nothing matched. Since insideDotExpr is set, this reports an error only for
					// the final name.
					if (isFirst || !insideDotExpr)
					{
						if (namesExpr != null)
						{
							incorrectNamePart = namesExpr.OriginalValue.Split(new char[] { '.' })[0];
						}
						else
						{
							incorrectNamePart = node.Id.OriginalValue;
							incorrectExprLocation = node.Id.Location;
						}
						throw new ErrorMessageException("UnexistentMember",
							incorrectExprLocation, this.currentExprStmt, incorrectNamePart);
					}

					// A non-final name that did not resolve is carried forward as a namespace path
					// for the next dot.
					var namesp = new NamespacesExpr();
					if (namesExpr != null)
					{
						namesp.Name = namesExpr.Name;
						namesp.OriginalValue = namesExpr.OriginalValue + "."; 
					}
					namesp.OriginalValue += node.Id.OriginalValue;
					namesp.Add(node.Id.Text, node.Id.Location);
					LastResolvedExpr = namesp;
				}
				else
				{
					//если левое выражение умеет разрешаться в неймспейс,
					//то попробуем разрешить выражение как тип
					ErrorMessageException incorrectNsException = null;

					// The left side is a namespace path: first probe whether path plus identifier
					// names a type.
					if (isFirst || insideDotExpr)
					{
						try
						{
							// A probe: with isFirstSearch true, a missing final type returns false
							// instead of throwing.
							if (TryResolveAsType(node.LValue, node.Id, true))
							{
								if (node.InParen)
									throw new ErrorMessageException("TypeInParen", node.Location, currentExprStmt);
								leftExpr = LastResolvedExpr;
								leftExpr.Location = node.Location;
								return;
							}
						}
						catch (ErrorMessageException ex)
						{
							//incorrectNsException выводим только в том случае, если все варианты
							//в таком случае разрешения дотнет-выражения не увенчались успехом
							//(в частности необходимо для разрешения конструкций enumType.item, 
							//где enumType - namespace). Иначе на macrostatement на аля:
							//DorlalixExec.RA.Functions.Complect.Function.Regress
							//показывает ошибку по условно последнему слову Regress (неймспейс с схожим именем),
							//а на самом деле пространство имен есть, но namesp имеет тип не null/
							if (ex.Message != "UnexistentMember")
								throw new ErrorMessageException(ex.Message, ex.Location,
									currentExprStmt,
									ex.MessageParams);
							// "UnexistentMember" is held back and thrown only after the method,
							// system-member and member lookups below have all failed.
							incorrectNsException = ex;
						}
					}

					if (TryResolveAsMethod(node.LValue, node.Id))
					{
						leftExpr = LastResolvedExpr;
						leftExpr.Location = node.Location;
						return;
					}

					if (TryResolveAsSystemMember(node.LValue, node.Id))
					{
						leftExpr = LastResolvedExpr;
						leftExpr.Location = node.Location;
						return;
					}

                    // Member lookup on a namespace-typed expression binds only public, friend and
                    // protected-friend members, unless in util-call mode.
                    BindAttr BindMemberAttr;
                    if (node.LValue.Descriptor != null)
                    {
                        if (CompilationInfo.isUtilCall)
                        {
                            BindMemberAttr = BindAttr.Public |
                                BindAttr.Protected |
                                BindAttr.Private |
                                BindAttr.Friend |
                                BindAttr.ProtectedFrend;
                        }
                        else
                        {
                            BindMemberAttr = BindAttr.Public |
                                BindAttr.Friend |
                                BindAttr.ProtectedFrend;
                        }
                        Descriptor memberDescr = node.LValue.Descriptor.GetMember(symbol, BindMemberAttr);
                        if (memberDescr != null)
                        {
                            if (memberDescr is ConstructorDescriptor &&
                                    !CompilationInfo.isUtilCall)
                            {
                                throw new ErrorMessageException(
                                    "WrongUsageCtor", node.Location, currentExprStmt);
                            }

                            leftExpr = node.LValue;
                            memberDescr.Accept(this);
                            if (LastResolvedExpr != null)
                            {

                                leftExpr.Location = node.Location;
                                return;

                            }
                        }
                    }

					NamespacesExpr namesExpr2 = node.LValue as NamespacesExpr;
					// For the final name, the error points at the first segment of the path that
					// is not a namespace. For names [A, B, C], where A resolves and A.B does not,
					// "B" is reported at Locations[1]. If every prefix resolves, the member
					// identifier itself is reported.
					if (isFirst && namesExpr2 != null)
					{
						var errLocation = node.Id.Location;
						var errIncorrectName = symbol;
						Identifier tmpId = new Identifier("", node.Location);
						//символ перед nameExpr.Nmes[i] возможно является типом
						for (int i = 0; i < namesExpr2.Name.Names.Count; i++)
						{
							tmpId = new Identifier(tmpId.Text + (string.IsNullOrEmpty(tmpId.Text) ? "" : ".") +
								namesExpr2.Name.Names[i], node.Location);
							if (!compilationInfo.Resolver.ResolveAsNamespace(this.currentNamespace.ImportNames, tmpId, currentNamespace.Name))
							{
								errIncorrectName = namesExpr2.Name.Names[i];
								errLocation = namesExpr2.Locations[i];
								break;
							}
						}
						throw new ErrorMessageException("UnexistentMember", errLocation, currentExprStmt, errIncorrectName);
					}

					// Reached only when the name was not final. The held-back exception, if any,
					// is thrown now.
					if (incorrectNsException != null)
						throw incorrectNsException;
				}
			}
			finally
			{
				// Clears both flags even when an exception is thrown, so the next expression
				// starts outside any dot context.
				this.isFirst = false;
				this.insideDotExpr = false;
			}
			
		}
		
		
		/// <summary>
		/// Проверить доступность члена из того же модуля,
		/// что и тип, в котором определяется этот член
		/// </summary>
		/// <param name="Member">Член, который проверяется</param>
		/// <returns>Возвращает true, если при доступе к Member в текущих
		/// обстоятельствах не возникает проблема, что однотипный член в
		/// других обстоятельствах мог бы быть недоступен.</returns>
		static bool CheckFriendAccess(Descriptor Member)
		{
			// A descriptor that is none of the four member kinds leaves memberType null and
			// passes.
			TypeDescriptor memberType = null;
            Modifers memberMod = 0;
			PropertyDescriptor pdMember = Member as PropertyDescriptor;
			MethodDescriptor mdMember = Member as MethodDescriptor;
			FieldDescriptor fdMember = Member as FieldDescriptor;
			EventDescriptor edMember = Member as EventDescriptor;
			// The declaring type and modifiers come from whichever of the four casts matched.
			if (edMember != null)
			{
				memberType = edMember.DeclaringType;
				memberMod = edMember.Attributes;
			}
			if (pdMember != null)
			{
				memberType = pdMember.DeclaringType;
				memberMod = pdMember.Attributes;
			}
			if (mdMember != null)
			{
				memberType = mdMember.DeclaringType;
				memberMod = mdMember.Attributes;
			}
			if (fdMember != null)
			{
				memberType = fdMember.DeclaringType;
				memberMod = fdMember.Attributes;
			}

			// Rejects only friend members whose declaring type is not internal. A null Member
			// passes, because all four casts fail.
			return memberType == null || memberType.IsInternal || ((memberMod & Modifers.Friend) != Modifers.Friend);
		}

		/// <summary>
		/// Проверяет дуступность protected-членов при обращении к объекту (нестатическим членам), если она не разрешена - генерирует сообщение об ошибке.
		/// Правила разрешения чтения из protected-членов таковы: доступ осуществляется своего класса и объектов, порожденных от данного класса, т.е. ситуация, когда
		/// два класса (c1 и c2) порождены от одного и в одном из них определено свойство как protected, в другом as protected при каждом обращении из каждого из этих классов к 
		/// свойству другого класса возникает ошибка компиляции
		/// </summary>
		static bool CheckProtectedInstanceAccess(Descriptor Member, TypeDescriptor CurrentDescriptor,
			TypeDescriptor CurrentClass, FileRange Location, Node nnode, bool ReportError)
		{
			// A null Member counts as available.
			bool IsAvailable = true;
			if (Member != null)
			{
				bool IsNotStatic = false;
				bool IsProtectedMember = false;
				bool IsProtectedFriend = false;
				PropertyDescriptor currentPropertyDescriptor = Member as PropertyDescriptor;
				MethodDescriptor currentMethodDescriptor = Member as MethodDescriptor;
				FieldDescriptor currentFieldDescriptor = Member as FieldDescriptor;
				EventDescriptor currentEventDescriptor = Member as EventDescriptor;
				if ((currentPropertyDescriptor != null && !currentPropertyDescriptor.IsShared()) ||
					(currentMethodDescriptor != null && !currentMethodDescriptor.IsShared()) ||
					(currentFieldDescriptor != null && !currentFieldDescriptor.IsShared()) ||
					(currentEventDescriptor != null && !currentEventDescriptor.IsShared()))
				{
					IsNotStatic = true;
				}
				if ((currentPropertyDescriptor != null && currentPropertyDescriptor.IsProtected) ||
					(currentMethodDescriptor != null && currentMethodDescriptor.IsProtected) ||
					(currentFieldDescriptor != null && currentFieldDescriptor.IsProtected) ||
					(currentEventDescriptor != null && currentEventDescriptor.IsProtected))
				{
					IsProtectedMember = true;
				}
				if ((currentPropertyDescriptor != null && (currentPropertyDescriptor.Attributes & Modifers.ProtectedFrend) == Modifers.ProtectedFrend) ||
					(currentMethodDescriptor != null && (currentMethodDescriptor.Attributes & Modifers.ProtectedFrend) == Modifers.ProtectedFrend) ||
					(currentFieldDescriptor != null && (currentFieldDescriptor.Attributes & Modifers.ProtectedFrend) == Modifers.ProtectedFrend) ||
					(currentEventDescriptor != null && (currentEventDescriptor.Attributes & Modifers.ProtectedFrend) == Modifers.ProtectedFrend))
				{
					IsProtectedFriend = true;
				}
				// A protected-friend member counts as protected when the type of the accessed
				// expression is not internal.
				if (IsProtectedFriend && !CurrentDescriptor.IsInternal)
				{
					IsProtectedMember = true;
				}
				if (IsNotStatic)
				{
					// A protected instance member is reachable only through an expression whose
					// type derives from the current class. For example, from class C1 it cannot be
					// reached through a sibling class C2 that does not derive from C1.
					if (IsProtectedMember && !(CurrentDescriptor.IsDerivedFrom(CurrentClass)))
					{
						IsAvailable = false;
						// With ReportError set, the method throws instead of returning false.
						if (ReportError)
						{
							List<string> messageParams = new List<string>();
							messageParams.Add(Member.Name.ToString());
							messageParams.Add(CurrentDescriptor.FullName);
							messageParams.Add(CurrentClass.FullName);
							throw new ErrorMessageException("CannotAccessProtectedInstanceMember", Location, nnode, messageParams.ToArray());
						}
					}
				}
			}
			return IsAvailable;
		}

		public override void Visit(TernarExpr node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			// A conditional expression can only be evaluated: it is invalid as an assignment
			// target or address.
			if (resolveExprMode != ExprResolveMode.Right)
				throw new ErrorMessageException("mayCalculateOnly", node.Location, currentExprStmt);

			// A missing or non-boolean condition is only recorded, so both branches are still
			// resolved and checked.
			if (node.BoolOper == null)
			{
				compilationInfo.AddErrorMessage("MissCondition", node.Location, currentExprStmt);
			}
			else
			{
				node.BoolOper = ResolveExprAsRight(node.BoolOper);
				if (!node.BoolOper.Descriptor.Equals(TypeDescriptorManager.BoolType))
					compilationInfo.AddErrorMessage("MissCondition", node.Location, currentExprStmt);
			}

			node.ThenOper = ResolveExprAsRight(node.ThenOper);
			node.ElseOper = ResolveExprAsRight(node.ElseOper);

			// The branch types are unified by implicit cast, and a null literal takes the other
			// branch's type. For "c ? null : s", the first test passes and the result has s's
			// type. When both directions cast, the else type wins.
			if (CastUtil.IsCastAvailable(node.ThenOper, node.ElseOper.Descriptor, true) &&
				!(node.ElseOper is NullExpr))
			{
				node.Descriptor = node.ElseOper.Descriptor;
				node.ThenOper = CastUtil.TryGetCast(node.Descriptor, true, node.ThenOper);
				return;
			}
			// The symmetric case: the else branch is cast to the then type. For "c ? s : null" the
			// first test fails because else is null, and this one succeeds.
			if (CastUtil.IsCastAvailable(node.ElseOper, node.ThenOper.Descriptor, true) &&
				!(node.ThenOper is NullExpr))
			{
				node.Descriptor = node.ThenOper.Descriptor;
				node.ElseOper = CastUtil.TryGetCast(node.Descriptor, true, node.ElseOper);
				return;
			}
			// Reached when neither branch converts to the other, or when both branches are null
			// literals.
			throw new ErrorMessageException("ExpectedImplicit", node.Location, currentExprStmt,
				node.ThenOper.Descriptor.FullName, node.ElseOper.Descriptor.FullName);
		}

		public override void Visit(RaiseStmt node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			// A raise without an expression rethrows, which is valid only inside an except block.
			if (!inexcept && node.RaiseExpr == null)
				throw new ErrorMessageException("WrongRaiseWithoutExpression", node.Location, node);

			if (node.RaiseExpr != null)
			{
				node.RaiseExpr = ResolveExprAsRight(node.RaiseExpr);
				// The raised value must derive from the exception type.
				if (!node.RaiseExpr.Descriptor.IsDerivedFrom(TypeDescriptorManager.ExceptionType, true))
					throw new ErrorMessageException("WrongRaiseExpression", node.Location, node,
						node.RaiseExpr.Descriptor.ToString());
				// Naming an exception type itself, rather than an instance of it, is rejected even
				// when the type derives from the exception type.
				if (node.RaiseExpr is TypeAccessExpr)
					throw new ErrorMessageException("WrongRaise", node.Location, node);
			}
		}

		public override void Visit(PropertyAccessExpr node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			// An assignment target uses the setter. Every other mode uses the getter.
			MethodDescriptor accessor = resolveExprMode == ExprResolveMode.Left ?
				node.PropDesc.SetMethod : node.PropDesc.GetMethod;
			if (accessor == null && resolveExprMode == ExprResolveMode.Left)
				throw new ErrorMessageException("ReadOnlyProperty", node.Location, node);
			if (accessor == null && resolveExprMode == ExprResolveMode.Right)
				throw new ErrorMessageException("WriteOnlyProperty", node.Location, node);

			ExprCommaList index = node.Index;
			// Instance properties become a CallExpr on the owning object, using the index
			// arguments or an empty list. The IsPropertyAccessor flag lets callers tell them apart
			// from method calls.
			if (!node.PropDesc.IsShared())
			{
				CallExpr callExpr;
				if (index != null)
					callExpr = new CallExpr(node.Left, accessor, index);
				else
					callExpr = new CallExpr(node.Left, accessor, new ExprCommaList(new Expr[] { }));
				LastResolvedExpr = callExpr;
				callExpr.IsPropertyAccessor = true;

				// Inside a shared method, an unqualified (self) access to an instance property is
				// rejected.
				if (isSelfContext &&
					(currentMethod.TotalModificators & Modifers.Shared) == Modifers.Shared &&
					!node.PropDesc.IsShared())
				{
					throw new ErrorMessageException("CallNonSharedMethod", node.Location, node);
				}
				LastResolvedExpr.Descriptor = accessor.ReturnType();
				LastResolvedExpr.Location = node.Location;
				LastResolvedExpr.OriginalValue = node.OriginalValue;
				return;
			}

			// Shared properties become a static call that takes the index directly. Its location
			// comes from the accessor rather than from the node.
			var staticCallExpr = new StaticCallExpr(node.Left, accessor, index);
			LastResolvedExpr = staticCallExpr;
			LastResolvedExpr.Location = accessor.Location;
			staticCallExpr.IsPropertyAccessor = true;
			LastResolvedExpr.Descriptor = accessor.ReturnType();
		}

		public override void Visit(ConstantDescriptor node)
		{
			// A constant declared in this program inherits the error state of its local
			// declaration.
			if (node.IsInternal && node.ForeLocal.IsErrorNode)
				node.IsErrorNode = true;
			if (node == null)
				throw new ArgumentNullException("node");

			LastResolvedExpr = new ConstAccessExpr(node);
			LastResolvedExpr.ConstantValue = node.ConstantValue;
			// Ctype takes the descriptor set when the ConstAccessExpr was built. Descriptor is
			// then replaced by the one the constant generates.
			LastResolvedExpr.Ctype = LastResolvedExpr.Descriptor;
			LastResolvedExpr.Descriptor = node.GenerateDescriptor();
		}

		public override void Visit(ConstructorDescriptor node)
		{
			// A constructor declared in this program inherits the error state of its declaration.
			if (node.IsInternal && node.ForeConstructor.IsErrorNode)
				node.IsErrorNode = true;
			// The constructor descriptor becomes the statement context for errors raised below.
			currentExprStmt = node;
			if (node == null)
				throw new ArgumentNullException("node");

			// Without a preceding left expression, the constructor is called on self of the
			// current class.
			Expr left = leftExpr != null ?
				leftExpr : new SelfExpr(TypeDescriptorManager.GetTypeDescriptor(currentClass));
			// A constructor may only appear as the target of a call.
			if (!nextCall)
				throw new ErrorMessageException("WrongUsageCtor", node.Location, currentExprStmt);

			LastResolvedExpr = new ConstrCall(left, node);
		}
	}
}
