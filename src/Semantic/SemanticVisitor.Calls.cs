/*
 * Runs semantic checks on statement expressions and call expressions, and rewrites each call node
 * into its bound form. Visit(CallExpr) resolves the callee first, then resolves each argument and
 * collects their type descriptors. It then takes one of three routes: an inherited constructor
 * call, a call through a delegate-typed value, or overload resolution on a method group. Every
 * route ends by recording the result in LastResolvedExpr, unless it throws an
 * ErrorMessageException. The nextCall flag is set to true while the callee and the argument types
 * are being resolved, and the finally block always clears it. CompareParamArgModifiers and
 * GetInvokeMethod are shared helpers that match arguments against parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.CodeGen;

namespace Dorlalix.Fore.Semantic
{
		/// <summary>
	/// Семантический анализ дерева выражений инлайнов.
	/// </summary>
	public partial class SemanticVisitor : AbstractAstVisitor, IContextCloning
	{
		#region ПEPEГРУЗКА ВИРТУАЛЬНЫХ ФУНКЦИЙ

		/// <summary>
		/// Проверка выражения вызова метода.
		/// </summary>
		/// <param name="node">Выражение вызова метода.</param>
		public override void Visit(ExprStmt node)
		{
            // The statement is stored before the null check, so currentExprStmt is already set
            // when an ArgumentNullException is thrown. Errors raised by nested calls are reported
            // against this statement.
            this.currentExprStmt = node;

			if(node == null)
				throw new ArgumentNullException("node");		

			// During utility-collection calls the nextCall flag is left unchanged. Otherwise it is
			// cleared before the statement is resolved.
			if(!CompilationInfo.isUtilCall)
				nextCall = false;

			// Проверка, может быть заложено значение.
			if(node.LValue is UnarExpr || node.LValue is BinarExpr || node.LValue is LiteralExpr)
			{
				// In evaluator mode, a bare unary, binary or literal expression is accepted as a
				// statement. Everywhere else it is reported as an error.
				if(!isEvaluator)
				{
					// The error is only added to the list, not thrown, so resolution still
					// continues and can report further errors.
					compilationInfo.AddErrorMessage("ErrorExpressionInStatement", node.Location, node);
				}
			}

			// Проверим выражение.
			node.LValue = ResolveExprAsRight(node.LValue);
			// The additional-check flag raised while the expression was resolved is moved onto
			// this statement. It is then reset so it does not leak into the next statement.
			node.NeedAdditionalCheck = this.needAdditionalCheck;
			this.needAdditionalCheck = false;
						
			// This runs after resolution. A name that resolves to a field, a local or a method
			// group that is never invoked does nothing on its own as a statement.
			if(	node.LValue is FieldAccessExpr || 
				node.LValue is StaticFieldAccessExpr ||
				node.LValue is LocalAccessExpr || 
				node.LValue is MethodGroup)
			{
				// Nodes already marked as errors are skipped, so one mistake does not produce a
				// second message here.
				if(!node.IsErrorNode)
					compilationInfo.AddErrorMessage("ErrorExpressionInStatement", node.Location, node);
			}
			// The final type check runs even when an error was recorded above.
			CheckIsType(node.LValue);
		}


		/// <summary>
		/// Получает метод делегата.
		/// </summary>
		/// <param name="delegateType">Тип-дескриптор форы, соответсвующий типу .нет - делегата.</param>
		/// <param name="callParams">Типы-дескрипторы параметров для которых нужен метод.</param>
		/// <returns>Метод делегата с нужными параметрами.</returns>
		private static MethodDescriptor GetInvokeMethod (TypeDescriptor delegateType, TypeDescriptor[] callParams)
		{
			// The delegate is matched through its public member named INVOKE. If that member is
			// missing or is not a method, result stays null, the loop is skipped and null is
			// returned.
			MethodDescriptor result = delegateType.GetMember("INVOKE", BindAttr.Public) as MethodDescriptor;
			if (result != null)
			{
				// There are fewer arguments than Invoke parameters and no param array can absorb
				// the difference. For example, two arguments against a three-parameter Invoke
				// return null.
				if(result.ParametersCount > callParams.Length
					&& result.ParamArrayType ==  null)
						return null;
				for(int i = 0 ; i < callParams.Length ; ++i)
				{
					TypeDescriptor callParameter = callParams[i];
					// A null entry stands for a nothing or null argument. Such an entry is
					// compatible with any parameter and is not checked.
					if(callParameter != null) // Если не nothing
					{
						// ParamType receives the argument type, so with a param array the element
						// type can be returned for trailing arguments. A null result means that
						// position has no parameter.
						TypeDescriptor invokeParametr = result.ParamType(i, callParameter);
						if (invokeParametr == null)
							return null;

						// If no implicit cast exists, the match can still succeed for a system
						// parameter whose CLR element type equals the argument's CLR type.
						// Internal argument types never pass this fallback.
						if (!CodeGen.CastUtil.IsCastAvailable(callParameter, invokeParametr , true))
                            if (invokeParametr.IsSystem)
                            {
                                Type elementType = invokeParametr.ClrType.GetElementType();
                                if (elementType == null || callParameter.IsInternal || !elementType.Equals(callParameter.ClrType))
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                return null;
                            }
					}
				}
			}
			return result;
		}

		//-----------------------------------------------------------------
		/// <summary>
		/// Проверяет вызов метода.
		/// </summary>
		/// <param name="node">Выражение вызова метода.</param>
		public override void Visit(CallExpr node)
		{
            // A call whose method, or whose group's first method, is named TOSTRING in any letter
            // case is always marked as needing a real call.
            if ((node.Method != null && node.Method.Name.ToString().ToUpper(CultureInfo.InvariantCulture) == "TOSTRING") || (node.MethodGroup != null && node.MethodGroup.Methods[0].Name.ToString().ToUpper(CultureInfo.InvariantCulture) == "TOSTRING"))
                node.NeedCall = true;
		    
            try
			{
                // nextCall is true while the callee is resolved, so that resolution treats the
                // left side as something being called. The finally block resets it on every exit.
                nextCall = true;
                SimpleObjExpr simpleObj = node.Left as SimpleObjExpr;
                if (simpleObj != null)
                {
                    // The written name is kept for error messages before resolution replaces Left.
                    node.OriginalValue = simpleObj.Ident.OriginalValue;
                }
                if (node.Left is DotExpr)
                {
                    // For a dotted callee, the name and the location are narrowed to the last
                    // identifier, so errors point at the member name.
                    node.OriginalValue = (node.Left as DotExpr).Id.ToString();
                    node.Location = (node.Left as DotExpr).Id.Location;
                }
				node.Left = ResolveExprAsRight(node.Left);
                // A callee that already resolved to a call of a non-delegate type cannot be called
                // again. The error range begins one column after that inner call ends.
                if (node.Left is CallExpr && (node.Left as CallExpr).Descriptor.IsDelegate() == false)
                {
                    throw new ErrorMessageException("MethodNameExpected", new FileRange(node.Location.FileName, new FileLocation { Line = (node.Left as CallExpr).Location.End.Line, Col = (node.Left as CallExpr).Location.End.Col + 1 }, node.Location.End), currentExprStmt);
                }

				// Функция вызвана как процедура.
				if(node.Left is TypeAccessExpr)
					node.NeedCall = true;

				if (node.Left is EventAccessExpr)
				{
					throw new ErrorMessageException("WrongEventAccess", node.Location, currentExprStmt);
				}
				// Arguments are resolved with the flag cleared, so that each argument is not
				// itself treated as a callee.
				nextCall = false;
				
				// Проверка типов и доступность-видимость параметров и методов.
				if(node.Parametres == null || node.Parametres.EList == null)
					return;

				// Each argument is resolved in place. Var and Out arguments are resolved as
				// addresses, and all other arguments are resolved as values.
				for(int i = 0 ; i < node.Parametres.EList.Count ; ++i)
				{
					// Если есть модификация параметра. устанавливаем рижим адреса.
					ExprResolveMode mode = node.Parametres.ArgumentModifiers[i] == ExprCommaList.ArgumentModifier.None ? ExprResolveMode.Right : ExprResolveMode.Addr;

					node.Parametres.EList[i] = ResolveExprAs (node.Parametres.EList[i], mode);
					
					CheckIsType(node.Parametres.EList[i]);

					// Используем self как параметр.
					if(node.Parametres.EList[i] is SelfExpr && mode == ExprResolveMode.Addr)
					{
						throw new ErrorMessageException("WrongParamSelf", node.Location, currentExprStmt);
					}

					// SUB как параметр
					if (IsSubCall(node.Parametres.EList[i]))
					{
						throw new ErrorMessageException("SubUsedAsFunction", node.Location, currentExprStmt);
					}
				}
				nextCall = true;
				// Описатели типов параметров.
				TypeDescriptor[] callParams = new TypeDescriptor [node.Parametres.EList.Count];
				for (int i = 0; i < node.Parametres.EList.Count; i++)
				{
					callParams [i] = node.Parametres.EList[i].Descriptor;
					// Whether the argument is passed by reference is written onto its descriptor,
					// so overload matching can see it.
					callParams [i].IsByRef = !(node.Parametres.ArgumentModifiers [i] == ExprCommaList.ArgumentModifier.None);
					CheckIsType(node.Parametres.EList[i]);
					// Literal null arguments become null entries, which GetInvokeMethod skips as
					// compatible with any parameter.
					if (node.Parametres.EList[i] is NullExpr)
						callParams[i] = null;
				}

				MethodGroup methodGroup;
				MethodDescriptor md = null;

				if (node.Left != null)
				{
					methodGroup = node.Left as MethodGroup;
					if (methodGroup == null)
					{
						// A constructor call as the callee means an inherited constructor call. It
						// is handled entirely in this block and returns from here.
						ConstrCall cc = node.Left as ConstrCall;

						// Для inherited конструкторов отдельная группа правил
						if (cc != null)
						{
							ConstructorDescriptor ctorDescriptor;

							// Utility-collection calls may reach constructors with any access
							// level. Otherwise only public, protected and protected-friend
							// constructors can be found.
							if(CompilationInfo.isUtilCall)
								ctorDescriptor = cc.Descriptor.GetConstructor ((cc.Ctor.Name).ToString(), callParams, false,  Modifers.Public | Modifers.Protected | Modifers.Private | Modifers.Friend | Modifers.ProtectedFrend);
							else
								ctorDescriptor = cc.Descriptor.GetConstructor ((cc.Ctor.Name).ToString(), callParams, false,  Modifers.Public | Modifers.Protected | Modifers.ProtectedFrend);

							if (ctorDescriptor == null)
							{
								throw new ErrorMessageException("MethodNotFound", node.Location, currentExprStmt);
							}

							// A shared constructor may only be reached through self, a type name
							// or no qualifier at all.
							if (cc.Left != null &&
								!(cc.Left is SelfExpr) &&
								!(cc.Left is TypeAccessExpr) &&
								ctorDescriptor.IsShared())
							{
								throw new ErrorMessageException("ExemplarSharedUsing", node.Location, currentExprStmt);
							}

							if (ctorDescriptor.IsShared())
							{
								// A shared constructor call is replaced by a StaticCallExpr node
								// that keeps the same arguments and location. Here methodGroup is
								// always null.
								CallExpr staticCall = new StaticCallExpr(node.Parametres);
								staticCall.Location = node.Location;
								node = staticCall;
								node.MethodGroup = methodGroup;
							}
							else if((currentMethod.TotalModificators & Modifers.Shared) == Modifers.Shared)
							{
								throw new ErrorMessageException("CallNonSharedMethod", node.Location, currentExprStmt);
							}

							node.Constructor = ctorDescriptor;

							for (int i = 0; i < node.Parametres.EList.Count; i++)
							{
								FieldAccessExpr fae = node.Parametres.EList[i] as FieldAccessExpr;
								if (fae != null)
								{
									// A read-only field cannot be bound to a Var or Out
									// constructor parameter.
									if (node.Constructor.ParamModifer (i) == ParamModifier.Var ||
										node.Constructor.ParamModifer (i) == ParamModifier.Out)
									{
										if (fae.FieldDescriptor.IsReadOnly())
										{
											throw new ErrorMessageException("VarReadOnly", node.Parametres.EList[i].Location, currentExprStmt);
										}
									}
								}
								CallExpr ce = node.Parametres.EList[i] as CallExpr;
														
								if (ce != null)
								{
									// A call or property result is not an assignable location, so
									// it cannot be passed to a Var or Out constructor parameter.
									if (node.Constructor.ParamModifer (i) == ParamModifier.Var ||
										node.Constructor.ParamModifer (i) == ParamModifier.Out)
									{
										throw new ErrorMessageException("VarCallProperty", node.Parametres.EList[i].Location, currentExprStmt, node.Constructor.ParamTypes[i].Name.OriginalValue);
									}
								}
								CompareParamArgModifiers(node.Constructor.ParamModifer(i), node.Parametres.ArgumentModifiers[i], node.Parametres.EList[i].Location, node.Constructor.ParamType(i), node.Parametres.EList[i].Descriptor);
							}
							
							for(int i = 0 ; i < node.Parametres.EList.Count; ++i)
							{
								// Each argument is wrapped in whatever cast its constructor
								// parameter type requires.
								node.Parametres.EList[i] = CodeGen.CastUtil.TryGetCast(ctorDescriptor.ParamType(i), true, node.Parametres.EList[i]);
							}
							// A constructor call produces no value, so its descriptor is cleared.
							node.Descriptor	= null;

							// Inherited constructor calls are legal only inside a constructor. The
							// enclosing declaration is marked as having one.
							ConstructorDecl ctorDecl = currentMethod as ConstructorDecl;
							if (ctorDecl == null)
							{
								throw new ErrorMessageException("WrongInhereted");
							}
							ctorDecl.HaveInherited = true;
							LastResolvedExpr = node;
							return;
						}

		                // This is the route for calling a value of delegate type. Each kind of
		                // callee selects the error text that is used if the value is not a
		                // delegate.
		                string exceptionMsg = "HaveNoOverloadedMethod";
		                Expr eventOrProperty = null;
		                if (node.Left is ParamAccessExpr || node.Left is EventAccessExpr)
		                {
		                    eventOrProperty = node.Left;
		                }
		                if (node.Left is LocalAccessExpr)
		                {
		                    eventOrProperty = node.Left;
		                    exceptionMsg = "VarUsedAsMethod";
		                }
		                if (node.Left is FieldAccessExpr)
		                {
		                    eventOrProperty = node.Left;
		                    exceptionMsg = "FieldUsedAsMethod";
		                }
		                if (node.Left is ArrayAccessExpr)
		                {
		                    eventOrProperty = node.Left;
		                    exceptionMsg = "ArrayElemUsedAsMethod";
		                }
		                if (node.Left is CallExpr)
		                {
		                    eventOrProperty = node.Left;
		                    exceptionMsg = "WrongDelegateCall";
		                }

		                if (eventOrProperty != null)
		                {
		                    // Events are let through without the delegate check. Any other value
		                    // must have a delegate type.
		                    if (eventOrProperty is EventAccessExpr == false && eventOrProperty.Descriptor.IsDelegate() == false)
		                    {
		                        throw new ErrorMessageException(exceptionMsg, node.Location, currentExprStmt, eventOrProperty.OriginalValue);
		                    }
		                    // The call is bound to the delegate's Invoke method, using the
		                    // argument types collected above.
		                    MethodDescriptor invokeMethod = GetInvokeMethod(eventOrProperty.Descriptor, callParams);
		                    if (invokeMethod == null)
		                    {
		                        throw new ErrorMessageException("WrongDelegateCall", node.Location, currentExprStmt);
		                    }
		                    // A new call node on the same arguments is returned instead of the
		                    // original node.
		                    LastResolvedExpr = new CallExpr(eventOrProperty, invokeMethod, node.Parametres);
		                    LastResolvedExpr.Location = node.Location;
		                    return;
		                }
		                // Any other callee that is not a method group reaches this point. If no
		                // error is thrown here, md stays null and the HaveNoOverloadedMethod error
		                // below is thrown.
		                ConstAccessExpr constAccess = node.Left as ConstAccessExpr;
		                if (constAccess != null && constAccess.Descriptor.IsDelegate() == false)
		                {
		                    throw new ErrorMessageException("ConstUsedAsMethod", node.Location, currentExprStmt, constAccess.OriginalValue);
		                }
		                CallExpr callAccess = node.Left as CallExpr;
		                if (callAccess != null && callAccess.Descriptor.IsDelegate() == false)
		                {
		                    throw new ErrorMessageException("PropertyUsedAsMethod", node.Location, currentExprStmt, node.OriginalValue);
		                }
					}
					else
					{
						node.MethodGroup = methodGroup;
						// The call counts as inherited if either the written name or the resolved
						// group was marked inherited.
						node.IsInherited = (simpleObj != null && simpleObj.IsInherited) || methodGroup.IsInherited;

						if(methodGroup.Left != null)
						{
							// The allowed access level depends on whether the target type is
							// internal, and on whether the current class derives from it.
							Modifers mod = GetUseModifiers (methodGroup.Left.Descriptor.IsInternal, TypeDescriptorManager.GetTypeDescriptor (currentClass).IsDerivedFrom (methodGroup.Left.Descriptor));

							if (node.IsInherited)					
								mod |= Modifers.Protected | Modifers.ProtectedFrend;

							// Calls through self, through the class's own type or one of its
							// partial parts, or inside a utility collection are looked up with a
							// zero modifier set, which gives the same access as from inside the
							// class.
							if (     methodGroup.Left is SelfExpr ||					// Если self
								TypeDescriptorManager.GetTypeDescriptor (currentClass).Equals (methodGroup.Left.Descriptor) ||		// Если выражение того же типа, как и класс
								TypeDescriptorManager.GetTypeDescriptor (currentClass).PartialsEquals(methodGroup.Left.Descriptor) ||
								CompilationInfo.isUtilCall )					// Если коллекция утилит
								mod = 0;								// Без моды. Т.е. доступ как к своему.						

							if(methodGroup.Left is MethodGroup)
							{
								throw new ErrorMessageException("MethodNotalidInContext", node.Location, currentExprStmt, (methodGroup.Left as MethodGroup).GetMethodWithoutParams.Name.OriginalValue);
							}
		                    
							// Overloads are first matched by argument expressions on the
							// qualifier's type. If that fails, each group member's declaring type
							// is searched, and the first hit is used.
							md = methodGroup.Left.Descriptor.GetMethodfromExpr(methodGroup.Methods[0].Name.ToString(), node.Parametres.EList, false, mod);
		                    if (md == null)
		                    {
		                        foreach (MethodDescriptor m in methodGroup.Methods)
		                        {
		                            if ((md = m.DeclaringType.GetMethodfromExpr(m.Name.ToString(), node.Parametres.EList, false, mod)) != null) break;
		                        }
		                    }
							if (md == null)
							{
								throw new ErrorMessageException("HaveNoOverloadedMethod", node.Location, currentExprStmt);
							}

							// A type name as qualifier allows only shared methods.
							if (methodGroup.Left is TypeAccessExpr && !md.IsShared())
							{
								throw new ErrorMessageException("CalNonSharedFromType", node.Location, currentExprStmt);
							}


						}
						else
						{
							// An unqualified group is looked up on the visited class. Only public
							// methods are visible unless this is a utility-collection call, and a
							// non-shared match is rejected.
							TypeDescriptor td = TypeDescriptorManager.GetTypeDescriptor(visitClass);
							if(CompilationInfo.isUtilCall)
								md = td.GetMethod(methodGroup.Methods[0].Name.ToString(), callParams, false, Modifers.Public | Modifers.Protected | Modifers.Private | Modifers.Friend | Modifers.ProtectedFrend);
							else
								md = td.GetMethod(methodGroup.Methods[0].Name.ToString(), callParams, false, Modifers.Public);
							if (md != null && !md.IsShared())
							{
								throw new ErrorMessageException("CalNonSharedFromType", node.Location, currentExprStmt);
							}
						}
					}
				}
				else
				{
					nextCall =false;
					return;
				}
			// Если метод не найден, то xexit.
			if(md == null)
			{
				if(node.Left is MethodGroup)
				{
					// Иначе 
					throw new ErrorMessageException("HaveNoOverloadedMethod", node.Location, currentExprStmt);
				}
				else
				{
					// Для методов выражений
					throw new ErrorMessageException("HaveNoOverloadedMethod", node.Location, currentExprStmt);
				}
			}

			// Methods with special names, such as accessors, cannot be called directly by name.
			if(md.IsSpecialName(true))
			{
				throw new ErrorMessageException("WrongUsingMethod", currentLocation, node, md.Name.ToString() );
			}

			if(node.IsInherited)
			{
				// Calling an abstract base implementation is recorded as an error, but resolution
				// continues.
				if(md.IsAbstract())
					compilationInfo.AddErrorMessage ("AbstractInhereted", node.Location, currentExprStmt);
			}

			// A shared method may not be reached through an instance expression.
			if (methodGroup.Left != null &&
				!(methodGroup.Left is SelfExpr) &&
				!(methodGroup.Left is TypeAccessExpr) &&
				md.IsShared())
			{
				throw new ErrorMessageException("ExemplarSharedUsing", node.Location, currentExprStmt);
			}

			{						
				// Конструктора создаются и присваиваются выражению.
                if (md.IsShared())
				{
					// A shared method call is replaced by a StaticCallExpr node. The group is
					// copied to it so later checks and code generation still see the qualifier.
					CallExpr staticCall = new StaticCallExpr(node.Parametres);
					staticCall.Location = node.Location;
					node = staticCall;
					node.MethodGroup = methodGroup;
				}
				else
				{
					// A field initializer outside any method cannot call an instance method.
					if(isFieldResolve && currentMethod == null)
					{
						throw new ErrorMessageException("WrongInitField", node.Location, currentExprStmt);
					}

					if((currentMethod.TotalModificators & Modifers.Shared) == Modifers.Shared)
					{
						// Inside a shared method, an instance call is rejected when there is no
						// qualifier, or when it is qualified only by a type name or by self.
						if(node.MethodGroup.Left == null || (node.MethodGroup.Left != null && node.MethodGroup.Left is TypeAccessExpr) || (node.MethodGroup.Left != null && node.MethodGroup.Left is SelfExpr) )
						{
							throw new ErrorMessageException("CallNonSharedMethod", node.Location, currentExprStmt);
						}
					}

					if(methodGroup.Left == null)
					{
						// An unqualified instance call gets an implicit self of the visited class
						// as its target.
						methodGroup.Left = new SelfExpr(TypeDescriptorManager.GetTypeDescriptor(visitClass));
					}
				}

				node.Method = md;

				for (int i = 0; i < node.Parametres.EList.Count; i++)
				{
					Expr expr = node.Parametres.EList[i];
					// Checks for Var and Out apply only to positions whose parameter is declared
					// Var or Out.
					ParamModifier pMod = node.Method.ParamModifer (i);
					if (pMod == ParamModifier.Var || pMod == ParamModifier.Out)
					{
						FieldAccessExpr fae = expr as FieldAccessExpr;
						if (fae != null)
						{
							if (fae.FieldDescriptor.IsReadOnly())
							{
								throw new ErrorMessageException("VarReadOnly", fae.Location, currentExprStmt);
							}						
						}
						LocalAccessExpr lae = expr as LocalAccessExpr;
						if (lae != null)
						{
							// A for-loop counter variable cannot be passed where the method may
							// assign to it.
							if (lae.LocalDescriptor.ForeLocal != null && lae.LocalDescriptor.ForeLocal.UsingInFor)
							{
								throw new ErrorMessageException("ForAssignVar", lae.Location, currentExprStmt, lae.LocalDescriptor.ForeLocal.OriginalValue);
							}
						}
						CallExpr ce = expr as CallExpr;
                        if (ce != null)
                        {
                            throw new ErrorMessageException("VarCallProperty", ce.Location, currentExprStmt, node.Method.ParamTypes[i].Name.OriginalValue);
                        }
					}
					CompareParamArgModifiers(pMod, node.Parametres.ArgumentModifiers[i], expr.Location, node.Method.ParamType(i), expr.Descriptor);
					// Each argument is cast to its parameter type. The argument type is passed so
					// param-array positions can resolve to the element type.
					node.Parametres.EList[i] = CodeGen.CastUtil.TryGetCast(md.ParamType(i, expr.Descriptor), true, expr);
				}

				// The call expression takes the method's return type, and the node is published as
				// the resolution result. This node may be the StaticCallExpr replacement.
				node.Descriptor	= node.Method.ReturnType();	
				LastResolvedExpr = node;
				nextCall =false;
			}
			}
			finally
			{
				nextCall =false;
			}
		}

        /// <summary>
        /// Turns a parameter modifier into localized text for the ParamArgModifiersDiffer message.
        /// Any value other than None, Var and Out falls through to the final return.
        /// </summary>
        private static string GetParamModiferString(ParamModifier param)
        {
            switch (param)
            {
                case ParamModifier.None: return resxReader.GetString("HasNoneModifier");
                case ParamModifier.Var: return resxReader.GetString("HasVarModifier");
                case ParamModifier.Out: return resxReader.GetString("HasOutModifier");
            }
            return "";
        }

        /// <summary>
        /// Turns an argument modifier into localized text, using the same resource keys as
        /// GetParamModiferString.
        /// </summary>
        private static string GetArgModiferString(ExprCommaList.ArgumentModifier arg)
        {
            switch (arg)
            {
                case ExprCommaList.ArgumentModifier.None: return resxReader.GetString("HasNoneModifier");
                case ExprCommaList.ArgumentModifier.Var: return resxReader.GetString("HasVarModifier");
                case ExprCommaList.ArgumentModifier.Out: return resxReader.GetString("HasOutModifier");
            }
            return "";
        }

        /// <summary>
        /// Checks that the call-site modifier matches the declared one. For example, a Var
        /// parameter with a None argument throws ParamArgModifiersDiffer, giving both texts. A
        /// ParamArray parameter accepts any argument modifier.
        /// </summary>
        private void CompareParamArgModifiers(ParamModifier paramModifier, ExprCommaList.ArgumentModifier argumentModifier, FileRange location, TypeDescriptor methodType, TypeDescriptor paramType)
        {
            if((paramModifier == ParamModifier.None && argumentModifier == ExprCommaList.ArgumentModifier.None) || 
                (paramModifier == ParamModifier.Var && argumentModifier == ExprCommaList.ArgumentModifier.Var) || 
                (paramModifier == ParamModifier.Out && argumentModifier == ExprCommaList.ArgumentModifier.Out) ||
                (paramModifier == ParamModifier.ParamArray))
            {
                // When the modifiers match but the types differ, a system reference or param-array
                // parameter still passes if its CLR element type equals the argument's CLR type.
                // Internal argument types never pass.
                if (paramModifier != ParamModifier.None && !methodType.Equals(paramType) && methodType.IsSystem)
                {
                    Type type = methodType.ClrType.GetElementType();
                    if (type == null || paramType.IsInternal || !(type.Equals(paramType.ClrType)))
                    {
                        throw new ErrorMessageException("RefParamTypesDiffer", location, currentExprStmt);
                    }
                }
                return;
            }
            throw new ErrorMessageException("ParamArgModifiersDiffer", location, currentExprStmt, GetParamModiferString(paramModifier), GetArgModiferString(argumentModifier));             
        }

        /// <summary>
        /// Returns true only if every identifier is typed as a method. An empty list also returns
        /// true.
        /// </summary>
        private static bool isMethodGroup(IList<IdentifierItem> identifiers)
        {
            bool b = true;
            foreach (IdentifierItem ident in identifiers)
            {
                if (!(ident.Type is MethodDescriptor))
                {
                    b = false;
                    break;
                }
            }
            return b;
        }

        /// <summary>
        /// Copies identifier types into a method list in the same order and count. Entries that are
        /// not methods become null entries.
        /// </summary>
        private static IList<MethodDescriptor> IdentToMethodDecl(IList<IdentifierItem> identifiers)
        {
            IList<MethodDescriptor> result = new List<MethodDescriptor>();
            foreach (IdentifierItem ident in identifiers)
            {
                MethodDescriptor md = ident.Type as MethodDescriptor;
                result.Add(md);
            }
            return result;
        }


		#endregion
    
    }
    
}
