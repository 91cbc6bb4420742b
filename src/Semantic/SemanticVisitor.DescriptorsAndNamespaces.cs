/*
 * Turns each resolved name descriptor (method, property, local, field, parameter, event or type)
 * into the expression node stored in LastResolvedExpr, and walks the program down through compile
 * units, namespaces and interfaces. The descriptor visitors read the shared resolution state
 * (leftExpr, resolveExprMode, nextCall, isFirst, isArrayAccess, isSelfContext, currentClass,
 * currentMethod) to choose the node and to raise errors. Some errors are thrown as
 * ErrorMessageException, which ends the current resolution. Others go through
 * compilationInfo.AddErrorMessage, which lets resolution continue. Visit(Program) is the entry
 * point: it clears deferred work and refreshes the resolver before any compile unit is visited,
 * and namespaces then visit their member declarations in a fixed order.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.CodeGen;
using Dorlalix.Fore.Semantic.Rules;
using MethodBase = Dorlalix.Fore.Ast.MethodBase;

namespace Dorlalix.Fore.Semantic
{
	/// <summary>
	/// AstVisitor который делает семантическую проверку(разрешение имен и т.д.)
	/// </summary>
	public partial class SemanticVisitor : AbstractAstVisitor, IContextCloning
	{
		//добавленные импорты
		private List<ImportDecl> imports = new List<ImportDecl>();
		//Текущий контекст
		private SemanticContext currentContext = new SemanticContext();

		private Dictionary<string, object> errorDelegates = new Dictionary<string, object>();

		//состояние текущего контекса
		private SemanticContext CurrentContext
		{
			get { return currentContext; }
		}
		//типизированное состояние для использования в IContextCloning
		public ICloneable CurrentContextObj
		{
			// The as cast means that assigning anything other than a SemanticContext sets the
			// current context to null.
			get { return currentContext; }
			set { currentContext = value as SemanticContext; }
		}
		//типизированное состояние для использования в IContextCloning
		public ICloneable LastContextObj
		{
			get { return lastContext; }
			set { lastContext = value as SemanticContext; }
		}
		
		#region Variables Visits
		/// <summary>
		/// Определение метода
		/// </summary>
		public override void Visit(MethodDescriptor node)
		{
			// For internal descriptors, the error flag of the underlying declaration is copied to
			// the descriptor, so later checks can see it.
			if (node.IsInternal && node.ForeMethod.IsErrorNode)
				node.IsErrorNode = true;

			if (node.IsSpecialName(true))
			{
				throw new ErrorMessageException(
					"WrongUsingMethod", currentLocation, node, node.Name.ToString());
			}

			Expr left = null;

			//получаем левую часть которая должна уже быть разрешенная
			//если левой части не существует - берем сcылку на класс
			if (this.leftExpr == null)
			{
				// With no explicit left part, a method whose declaring type's last name segment is
				// "__Globals" is reached through a type access. An inherited method is reached
				// through self of its declaring type. Anything else is reached through self of the
				// current class.
				if (node.DeclaringType.Name.Names[node.DeclaringType.Name.Names.Count-1] == "__Globals")
					left = new TypeAccessExpr(node.DeclaringType);
				else if (node.IsInherited && node.DeclaringType != null)
					left = new SelfExpr(node.DeclaringType);
				else
					left = new SelfExpr(TypeDescriptorManager.GetTypeDescriptor(this.currentClass));
			}
			else
			{
				left = this.leftExpr;
			}
			if (currentMethod != null 
				&& (currentMethod.TotalModificators & Modifers.Shared) == Modifers.Shared
				&& !node.IsShared()
				&& left == null)
			{
				throw new ErrorMessageException(
					"CalNonSharedFromType", currentLocation, node);
			}
			// Calling a non-shared method on a type name, rather than on an instance, is rejected.
			if(left is TypeAccessExpr && !node.IsShared())
				throw new ErrorMessageException(
					"CalNonSharedFromType", currentLocation, node);

			// When a method group is already pending and the method is not about to be called, the
			// group receives the computed left part and becomes the left part itself.
			if (this.LastResolvedExpr is MethodGroup && !this.nextCall)
			{
				((MethodGroup)this.LastResolvedExpr).Left = left;
				left = (Expr)this.LastResolvedExpr;
			}

			// Not followed by an argument list: only properties, or methods taken in address mode,
			// may appear here, and the method is turned into a finished zero-argument call.
			if (!this.nextCall)
			{
				if (!node.IsProperty && this.resolveExprMode != ExprResolveMode.Addr)
					throw new ErrorMessageException(
						"WrongMethodUsing", node.Location, this.currentExprStmt);
				
				// A method used without a call has no argument list. It is rejected when it needs
				// arguments: exactly one parameter that is not a param array, or more than one
				// parameter. With no parameters, or only a param
				// array, it may be called with zero arguments.
				if (node.ParametersCount > 0 && ((node.ParametersCount == 1 && !node.HasParamArray) || node.ParametersCount > 1))
				{
					throw new ErrorMessageException(
						"HaveNoOverloadedMethod", node.Location, node);
				}
				if (!node.IsShared())
				{
					// Using a non-shared method through self inside a shared method is an error.
					if (currentMethod != null && isSelfContext && (currentMethod.TotalModificators & Modifers.Shared) == Modifers.Shared)
						throw new ErrorMessageException("CallNonSharedMethod", currentLocation, node);					

					LastResolvedExpr = new CallExpr(left, node, new ExprCommaList(new List<Expr>()));
					((CallExpr)LastResolvedExpr).IsInherited = node.IsInherited;
					// The check runs after the call is built, so a pending group whose own left
					// part is a type name still ends in an error for a non-shared method.
					if (left is MethodGroup && (((MethodGroup)left).Left is TypeAccessExpr))
						throw new ErrorMessageException(
						"CalNonSharedFromType", node.Location, currentExprStmt);
				}
				else
				{
					LastResolvedExpr = new StaticCallExpr(left, node, new ExprCommaList(new Expr[0]));
					LastResolvedExpr.Location = node.Location;
				}
			}
			else
			{
				// Followed by a call: only a single-element method group is left, so the call that
				// follows receives the group with its resolved left part, not a finished call.
				LastResolvedExpr = new MethodGroup(left, new MethodDescriptor[] { node });
			}
		}

		/// <summary>
		/// Определение свойства
		/// </summary>
		public override void Visit(PropertyDescriptor node)
		{
			if (node.IsInternal && node.ForeProperty.IsErrorNode)
				node.IsErrorNode = true;

            Expr left;

            // A shared property may not be reached through an instance self expression.
            if ((leftExpr is SelfExpr) && node.IsShared())
			    throw new ErrorMessageException(
				    "ExemplarSharedUsing", currentLocation, node);
            

			if (this.leftExpr == null)
            {
                // Without an explicit left part, a property declared in another type, such as a
                // base class, gets self typed as that declaring type. Otherwise self is typed as
                // the current class.
                if (node.DeclaringType != null && node.DeclaringType != TypeDescriptorManager.GetTypeDescriptor(this.currentClass))
                {
                    left = new SelfExpr(node.DeclaringType);
                }
                else
                {
                    left = new SelfExpr(TypeDescriptorManager.GetTypeDescriptor(this.currentClass));
                }
            } else 
                 left = this.leftExpr;   

            if (!CompilationInfo.isUtilCall
                    && currentMethod != null
				    && (currentMethod.TotalModificators & Modifers.Shared) == Modifers.Shared
				    && !node.IsShared()
				    && left == null)
			    throw new ErrorMessageException(
				    "CalNonSharedFromType", node.Location, node);
			
			if(left is TypeAccessExpr && !node.IsShared())
				throw new ErrorMessageException(
					"CalNonSharedFromType", node.Location, node);

			// When the left type has more than one property of this name, or this is the first
			// name and is indexed, only a PropertyAccessExpr is produced and no accessor is chosen
			// here.
			if (left.Descriptor.GetPropertys(node.Name.ToString(), BindingFlags.Default).Count > 1 || (this.isFirst && this.isArrayAccess))
			{
				this.LastResolvedExpr = new PropertyAccessExpr(left, node);
				return;
			}
			
			// An indexed property used as the first name without index access is missing its index
			// arguments.
			if (node.IndexersCount > 0 && this.isFirst && !this.isArrayAccess)
			{
				throw new ErrorMessageException(
				"WrongPropertyIndexCount", node.Location, node);
			}

			if (this.resolveExprMode == ExprResolveMode.Left && node.IsReadOnly())
				throw new ErrorMessageException(
					"ReadOnlyProperty", currentLocation, node);

			if (this.resolveExprMode == ExprResolveMode.Right && node.IsWriteOnly())
				throw new ErrorMessageException(
					"WriteOnlyProperty", currentLocation, node);

			//Set/Get
			MethodDescriptor setGet;
			// Assignment targets use the setter, address-taking of a property is an error, and
			// every other mode reads through the getter.
			if (this.resolveExprMode == ExprResolveMode.Left)
				setGet = node.SetMethod;
			else if (this.resolveExprMode == ExprResolveMode.Addr)
				throw new ErrorMessageException(
					"WrongPropertyUsing", node.Location, node);
			else setGet = node.GetMethod;

			//проверяем на static
			if (setGet.IsShared() == false)
			{
				// The accessor becomes a zero-argument call flagged as a property accessor, so it
				// can be told apart from an ordinary method call.
				this.LastResolvedExpr = new CallExpr(left, setGet,
					new ExprCommaList(new Expr[0]));
				((CallExpr)this.LastResolvedExpr).IsPropertyAccessor = true;
				
				TypeDescriptor currentTypeDescriptor = TypeDescriptorManager.GetTypeDescriptor(currentClass);
				// IsInherited is true only when the current class derives from the left type and
				// the two differ. For example, with class B deriving from A, a left part typed A
				// seen from B gives true, and one typed B gives false.
				if (currentTypeDescriptor.IsDerivedFrom(left.Descriptor))
				{
					((CallExpr)LastResolvedExpr).IsInherited =
						left.Descriptor != currentTypeDescriptor;
				}

				if (!CompilationInfo.isUtilCall
                    && this.isSelfContext
					&& currentMethod != null
					&& (currentMethod.TotalModificators & Modifers.Shared) == Modifers.Shared)
					throw new ErrorMessageException("CallNonSharedMethod", node.Location, node);
				
				// The expression type is the accessor's return type, not the property descriptor.
				this.LastResolvedExpr.Descriptor = setGet.ReturnType();
			}
			else
			{
				this.LastResolvedExpr = new StaticCallExpr(left, setGet,
					new ExprCommaList(new Expr[0]));
				this.LastResolvedExpr.Location = setGet.Location;
				((StaticCallExpr)LastResolvedExpr).IsPropertyAccessor = true;
				this.LastResolvedExpr.Descriptor = setGet.ReturnType();
			}
		}

		/// <summary>
		/// Определение локальной переменной
		/// </summary>
		public override void Visit(LocalDescriptor node)
		{
			if (node.IsInternal && node.ForeLocal.IsErrorNode)
				node.IsErrorNode = true;

			// A local access takes the declared variable type, and a declaration error is carried
			// onto the expression.
			this.LastResolvedExpr = new LocalAccessExpr(node);
			this.LastResolvedExpr.Location = node.Location;
			if (node.IsErrorNode)
				this.LastResolvedExpr.IsErrorNode = true;
			this.LastResolvedExpr.Descriptor = node.ForeLocal.VarType;
		}

		/// <summary>
		/// Определение поля класса
		/// </summary>
		public override void Visit(FieldDescriptor node)
		{
			if(node.IsInternal &&
				node.ForeField.IsErrorNode)
				node.IsErrorNode = true;

			// No left part, or a simple object left part, means the field is reached through self
			// of the current class. For internal fields the declaring type is rewritten to that
			// class.
			if(this.leftExpr == null || this.leftExpr is SimpleObjExpr)
			{
				if(node.IsShared())
				{
					StaticFieldAccessExpr exprRes = new StaticFieldAccessExpr(
						new SelfExpr(TypeDescriptorManager.GetTypeDescriptor(this.currentClass)), node);
					if (node.IsInternal)
						node.ForeField.DeclaringType = TypeDescriptorManager.GetTypeDescriptor(this.currentClass);
					this.LastResolvedExpr = exprRes;
				}
				else
				{
					FieldAccessExpr exprRes = new FieldAccessExpr(new SelfExpr(TypeDescriptorManager.GetTypeDescriptor(this.currentClass)), node);
						if (node.IsInternal)
							node.ForeField.DeclaringType = TypeDescriptorManager.GetTypeDescriptor(this.currentClass);
					this.LastResolvedExpr = exprRes;

					// An instance field used without a qualifier inside a shared method is
					// rejected.
					if (this.currentMethod != null 
						&& (this.currentMethod.TotalModificators & Modifers.Shared) == Modifers.Shared
						&& !node.IsShared())
						throw new ErrorMessageException(
						"CalNonSharedFromType", currentLocation, node);
				}
			}
			else if(node.IsShared())
			{
				StaticFieldAccessExpr exprRes = new StaticFieldAccessExpr(this.leftExpr, node);
				
					// A shared field with an explicit left part takes its declaring type from the
					// access expression's ParentClass.
					if (node.IsInternal) node.ForeField.DeclaringType = exprRes.ParentClass;
				
				this.LastResolvedExpr = exprRes;
			}
			else
			{
				// An instance field reached through a type name is reported, except on enum types,
				// and resolution still continues with a FieldAccessExpr.
				if (leftExpr is TypeAccessExpr && !leftExpr.Descriptor.IsEnumType())
				{
					compilationInfo.AddErrorMessage("CalNonSharedFromType", node.Location, node);
				}

				FieldAccessExpr exprRes = new FieldAccessExpr(this.leftExpr, node);

					if (node.IsInternal) node.ForeField.DeclaringType = exprRes.Left.Descriptor;
				this.LastResolvedExpr = exprRes;
			}
			// The constant handling below needs the field's type to be set first, because Ctype is
			// copied from it.
			this.LastResolvedExpr.Descriptor = node.GenerateDescriptor();
			//Enum memebers may have constant value calculated in semantic phase
			if (node.EnumMember != null && node.EnumMember.ConstExpr != null)
			{
				// Enum members can carry a constant computed during semantic analysis. It is
				// copied so the access can be used as a constant of the field's type.
				LastResolvedExpr.ConstantValue = node.EnumMember.ConstExpr.ConstantValue;
				LastResolvedExpr.Ctype = LastResolvedExpr.Descriptor;
			}

			// system fields with constant value
			if (node.IsSystem && node.ClrField.IsLiteral)
			{
				// For literal CLR fields, reflection's GetRawConstantValue supplies the
				// compile-time value.
				LastResolvedExpr.ConstantValue = node.ClrField.GetRawConstantValue();
				LastResolvedExpr.Ctype = LastResolvedExpr.Descriptor;
			}

			TypeDescriptor td = LastResolvedExpr.Descriptor;
			// Reading or addressing an event's field is allowed only inside the event's declaring
			// type or one of its partial parts. Anything else is reported as WrongEventAccess.
			if (this.resolveExprMode == SemanticVisitor.ExprResolveMode.Right
				|| this.resolveExprMode == SemanticVisitor.ExprResolveMode.Addr)
			{
				if (node.isEvent)
				{
					TypeDescriptor currentType = TypeDescriptorManager.GetTypeDescriptor(currentClass);
					if (!currentType.Equals(node.DeclaringType) && !currentType.PartialsEquals(node.DeclaringType))
					{
						compilationInfo.AddErrorMessage("WrongEventAccess", node.Location, node);
					}
				}
			}
		}

		/// <summary>
		/// Определение параметра метода
		/// </summary>
		public override void Visit(ParamDescriptor node)
		{
			if (node.Param.IsErrorNode)
				node.IsErrorNode = true;
			
			this.LastResolvedExpr = new ParamAccessExpr(node);
			this.LastResolvedExpr.Descriptor = node.Param.Type;

			// The parameter's slot indexes the current context's ParamInitialized flags. Because
			// contexts can be cloned, the flags belong to the branch being analysed.
			short paramIx = node.Param.ParamSlot;
			// Definite-assignment tracking is skipped for utility calls and once the context
			// already contains a return. Writes mark the slot initialized and reads of an unmarked
			// slot fail. For example, a read of slot 2 before any assignment throws
			// OutParamNotInitialized, but after one write in Left mode the same read passes.
			if (!CompilationInfo.isUtilCall && !this.CurrentContext.HasReturn)
			{
				if (this.resolveExprMode == ExprResolveMode.Left)
				{
					if (!this.CurrentContext.ParamInitialized[paramIx])
						this.CurrentContext.ParamInitialized[paramIx] = true;
				}
				else
				{
					if (!this.CurrentContext.ParamInitialized[paramIx])
						throw new ErrorMessageException(
							"OutParamNotInitialized", node.Location, node, node.Param.ParamName.OriginalValue);
				}
			}
		}

		/// <summary>
		/// Определение события
		/// </summary>
		public override void Visit(EventDescriptor node)
		{
			if (node.IsInternal && node.ForeEvent.IsErrorNode)
				node.IsErrorNode = true;

			// Reading an event without calling it, or taking its address, outside the declaring
			// type or its partial parts is reported but does not stop resolution.
			if ((this.resolveExprMode == ExprResolveMode.Right && !this.nextCall) ||
				this.resolveExprMode == ExprResolveMode.Addr)
			{
				TypeDescriptor currentType = TypeDescriptorManager.GetTypeDescriptor(currentClass);
				if (!currentType.Equals(node.DeclaringType) && !currentType.PartialsEquals(node.DeclaringType))
				{
					compilationInfo.AddErrorMessage("WrongEventAccess", node.Location, node);
				}
			}
			
			// An event access node is built only for assignment targets, for reads followed by a
			// call, and for simple object reads. Other modes leave LastResolvedExpr untouched.
			if (this.resolveExprMode == ExprResolveMode.Left
				|| (this.resolveExprMode == SemanticVisitor.ExprResolveMode.Right && this.nextCall)
				|| (this.resolveExprMode == SemanticVisitor.ExprResolveMode.Right && this.isSimpleobj))
			{
				Expr left = this.leftExpr;
				if(left == null)
					left = new SelfExpr(TypeDescriptorManager.GetTypeDescriptor(this.currentClass));
				this.LastResolvedExpr = new EventAccessExpr(left, node);
				this.LastResolvedExpr.Descriptor = node.GenerateDescriptor();

                TypeDescriptor exprDescr = this.LastResolvedExpr.Descriptor;
				// A delegate-typed event read without a following call is invoked at once with no
				// arguments through the delegate's invoke method.
				if (exprDescr.IsDelegate() && this.resolveExprMode == ExprResolveMode.Right && !this.nextCall)
				{
					MethodDescriptor invokeMethod = GetInvokeMethod(exprDescr, new TypeDescriptor[0]);
                    if (invokeMethod == null)
                    {
                        compilationInfo.AddErrorMessage("WrongDelegateCall", currentLocation, node);
                        // When no zero-argument invoke method exists, the error is recorded and
                        // the plain EventAccessExpr stays as the result.
                        return;
                    }

					this.LastResolvedExpr = new CallExpr(this.LastResolvedExpr, invokeMethod, new ExprCommaList(new Expr[0]));
					this.LastResolvedExpr.Location = node.Location;
				}
			} 
		}

		/// <summary>
		/// Определение типа
		/// </summary>
		public override void Visit(TypeDescriptor node)
		{
			// A type name resolves to a type access whose descriptor is the type itself.
			this.LastResolvedExpr = new TypeAccessExpr(node);
			this.LastResolvedExpr.Descriptor = node;
		}

		#endregion

		#region Properties
		internal ClassDecl VisitClass
		{
			set { this.visitClass = value; }
		}

		internal SymbolTable MethodSymbolTable
		{
			set { this.methodSymbolTable = value; }
		}

		internal SymbolTable SymbolTable
		{
			set { this.symbolTable = value; }
		}
		
		/// <summary>
		/// Текущий неймспейс
		/// </summary>
		public NamespacesDecl CurrentNamespace
		{
			get { return this.currentNamespace; }
			set { currentNamespace = value; }
		}

		/// <summary>
		/// Текущий тип
		/// </summary>
		internal TypeDeclObj CurrentType
		{
			set { this.currentType = value; }
		}

		/// <summary>
		/// Текущий класс
		/// </summary>
		internal ClassDecl CurrentClass
		{
			set { this.currentClass = value; }
		}

		/// <summary>
		/// Текущий метод
		/// </summary>
		public MethodBase CurrentMethod
		{
			get { return this.currentMethod; }
			set { this.currentMethod = value; }
		}

		/// <summary>
		/// Включает режим клонирования контекстов
		/// </summary>
		public bool IsCloning
		{
			get { return this.isCloning; }
			set { isCloning = value; }
		}
		#endregion

		/// <summary>
		/// Включить режим клонирования контекстов
		/// </summary>
		public void EnableCloning()
		{
			this.IsCloning = true;
		}

		/// <summary>
		/// Выключить режим клонирования контекстов
		/// </summary>
		public void DisableCloning()
		{
			this.isCloning = false;
		}

		/// <summary>
		/// Проверка приведения типа
		/// </summary>
		/// <param name="fromExpr">Тип из которого конвертируем</param>
		/// <param name="to">Тип к которому конвертируем</param>
		private bool CheckCastAvailable(Expr fromExpr, TypeDescriptor to, bool isImplicit, FileRange location, bool makeError)
		{
			// Without makeError the method only answers true or false. With it, every unavailable
			// cast either returns true through one of the exceptions below or throws.
			bool available = CastUtil.IsCastAvailable(fromExpr, to, isImplicit);
			if (!available)
			{
				if (makeError)
				{
					// If only an explicit cast would work, the error says so instead of reporting
					// a generic cast failure.
					if (isImplicit && CastUtil.IsCastAvailable(fromExpr, to, false))
					{
						throw new ErrorMessageException("ExplicitCastAvailable", location, this.currentExprStmt, fromExpr.Descriptor.ToString(), to.Name.ToString());
					}
					// A method group is accepted for any delegate target. For other targets it is
					// a specific error.
					if (fromExpr is MethodGroup)
					{
						if (to.IsDelegate())
							return true;
						throw new ErrorMessageException("CanNotConvertMGToNonDelegate", location, this.currentExprStmt, to.NameWithGenerics);
					}

					CallExpr crc = fromExpr as CallExpr;
					// Special case for a call on a generic type. If the target is one of the left
					// type's generic parameters and the CLR generic argument at that position
					// equals the source's CLR type, the cast is accepted. For example, if the
					// generic params are [T, U] and the target is U, the index is 1 and
					// GetGenericArguments()[1] is compared.
					if (fromExpr.Descriptor.ClrType != null
							&& crc != null
							&& crc.Left != null
							&& crc.Left.Descriptor != null
							&& crc.Left.Descriptor.GenericParams.Count > 0
							&& crc.Left.Descriptor.ClrType != null)
					{
						IList<TypeDescriptor> genericParams = crc.Left.Descriptor.GenericParams;
						int index = -1;
						bool found = false;
						foreach (TypeDescriptor child in genericParams)
						{
							index++;
							if (child == to)
							{
								found = true;
								break;
							}
						}
						if (found)
						{
							Type[] genericTypes = crc.Left.Descriptor.ClrType.GetGenericArguments();
							if (index < genericTypes.Length && genericTypes[index] == fromExpr.Descriptor.ClrType)
								return true;
						}
					}
					throw new ErrorMessageException("CastUnavailable", location, this.currentExprStmt, fromExpr.Descriptor.NameWithGenerics, to.NameWithGenerics);
				}
				return false;
			}
			return true;
		}

		public SemanticVisitor(CompilationInfo compilationInfo)
		{
			this.compilationInfo = compilationInfo;
		}

		#region SemanticAnalyser methods

		/// <summary>
		/// Точка входа
		/// </summary>
		public override void Visit(Program node)
		{
			// Deferred semantic work is cleared and the resolver gets the program's symbol table
			// before any compile unit is visited.
			this.rootNode = node;
			this.symbolTable = rootNode.SymbolTable;
            compilationInfo.DeferredSemantic.Clear();
			compilationInfo.Resolver.UpdateSymbolTable(symbolTable);
			foreach(CompileUnit cu in node.CompileUnits)
			{
				cu.Accept(this);				
			}
		}

		/// <summary>
		/// Проход по ассемблю(c#-"ая единица компиляции")
		/// </summary>
		public override void Visit(CompileUnit node)
		{
            currentCU = node;

            // Global attributes are checked only when the list has no duplicate names. A missing
            // target and a target without Assembly or Module are each reported.
            if(HasNoDuplicates(node.GlobalAtributes))
            {
                foreach(AttribDecl attr in node.GlobalAtributes)
                {
                    try
                    {
                        if(attr.Target == Targets.None)
                        {
                            compilationInfo.AddErrorMessage("GlbAttrTargetNotFound", null, attr.Location, attr);
                        }
                        if((attr.Target & (Targets.Assembly | Targets.Module)) == 0)
                        {
                            compilationInfo.AddErrorMessage("ExpectedAttributeTarget", null, attr.Location, attr);
                        }
                        attr.Accept(this);
                    }
                    catch (ErrorMessageException ex)
                    {
                        // Errors thrown while visiting one global attribute are recorded, so the
                        // remaining attributes are still processed.
                        compilationInfo.AddErrorMessage(ex.Message, ex.Location, ex.MessageParams);
                    }
                }
            }
			foreach(NamespacesDecl nsd in node.NamespacesList)
			{
				nsd.Accept(this);
			}     
		}

		/// <summary>
		/// Проход по неймспейсу
		/// </summary>
		public override void Visit(NamespacesDecl node)
		{
			// Child namespaces are visited before this namespace is set on the resolver and
			// becomes currentNamespace.
			foreach (NamespacesDecl ns in node.ChildNamespaces)
				ns.Accept(this);

			compilationInfo.Resolver.SetNameSpace(node);
			((List<ImportDecl>)node.ImportNames).AddRange(this.imports);
			this.currentNamespace = node;

			// Members are visited in a fixed order: enums, interfaces, "__Globals" classes, the
			// remaining classes, structs and then delegates.
			foreach (EnumDecl ed in node.EnumList)
			{
				ed.Accept(this);
			}

			foreach(InterfaceDecl id in node.InterfaceList)
			{
				id.Accept(this);
			}

			foreach(ClassDecl cd in node.ClassList)
			{
				if (cd.Name.ToString() == "__Globals")
					cd.Accept(this);
			}

			foreach (ClassDecl cd in node.ClassList)
			{
				if (cd.Name.ToString() != "__Globals")
					cd.Accept(this);
			}

			foreach (ClassDecl cd in node.StructList)
			{
				// Each struct is checked by StructMembersRule before its members are visited.
				new StructMembersRule().ApplyRule(compilationInfo, cd);
				cd.Accept(this);
			}

			foreach (DelegateDecl cd in node.DelegateList)
			{
				cd.Accept(this);
			}
		}

		private bool CheckSingleInheritance(ClassDecl classDecl, IList<TypeDescriptor> baseList)
		{
			int classCount = 0;
			foreach (TypeDescriptor type in baseList)
			{
				// Only base types that are CLR classes or ClassDecl declarations count, so
				// interfaces do not. For example, [A class, IFoo interface, B class] gives a count
				// of 2, which reports MultipleInheritance and returns false.
				if ((type.IsSystem && type.ClrType.IsClass) 
                    || (!type.IsSystem && type.ForeType is ClassDecl))
				{
					classCount++;
				}
			}

			if (classCount > 1)
			{
				compilationInfo.AddErrorMessage("MultipleInheritance", null, classDecl.Name.Location);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Проверка наследуемости при сужении области видимости(public -> internal, etc)
		/// </summary>
		private bool CheckScopeReducing(ClassDecl classDecl)
		{
			// Only the first base type is examined, and a class with no bases always passes.
			if (classDecl.BaseList.Count == 0)
				return true;
			TypeDescriptor baseType = classDecl.BaseList[0];
			if (baseType.IsInternal)
			{
				// A public class may not derive from an internal class declared Friend.
				if (baseType.ForeType is ClassDecl &&
					(classDecl.TotalModifers & Modifers.Public) == Modifers.Public &&
					(((ClassDecl)baseType.ForeType).TotalModifers & Modifers.Friend) == Modifers.Friend)
				{
					compilationInfo.AddErrorMessage("WrongChildScope", null, classDecl.Location);
					return false;
				}
			}
			else if (baseType.IsSystem && baseType.ClrType.IsClass
				&& (classDecl.TotalModifers & Modifers.Public) == Modifers.Public
				&& (baseType.ClrType.Attributes & TypeAttributes.Public) != TypeAttributes.Public)
			{
				// A public class may not derive from a CLR class whose type attributes lack
				// Public.
				compilationInfo.AddErrorMessage("WrongChildScope", null, classDecl.Location);
				return false;
			}
			return true;
		}
        /// <summary>
        /// Stops at the first repeated attribute name, reports it and returns false, and callers
        /// then skip the whole list. An empty list returns true.
        /// </summary>
        public bool HasNoDuplicates(IList<AttribDecl> attributes)
        {
            // Only the keys matter, so every entry shares one placeholder value.
            var dummy = new object();
            var names = new Dictionary<LongName, object>();
            foreach(AttribDecl attr in attributes)
            {
                if(names.ContainsKey(attr.Name))
                {
                    compilationInfo.AddErrorMessage("DuplicateAttributeUsing", attr.Location, attr, attr.OriginalValue);
                    return false;
                }
                else
                {
                    names.Add(attr.Name, dummy);
                }
            }
            return true;
        }
		/// <summary>
		/// Проход по интерфейсу
		/// </summary>
		public override void Visit(InterfaceDecl node)
		{
			this.visitInterface = node;

		    if(HasNoDuplicates(node.Attributes))
		    {
		        foreach (AttribDecl attrib in node.Attributes)
		        {
		            if (attrib.Target == Targets.None)
		            {
		                // Interface attributes with no explicit target default to the type target
		                // before they are visited.
		                attrib.Target = Targets.Type;
		            }
		            attrib.Accept(this);
		        }
		    }
			{
				// Base interface names are compared ignoring case, so for example IFoo followed by
				// ifoo reports DoublInterface on the second entry.
				Dictionary<string, object> additedBase = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
				foreach (TypeDescriptor type in node.BaseList)
				{
					if (additedBase.ContainsKey(type.Name.ToString()))
					{
						compilationInfo.AddErrorMessage("DoublInterface", type.Location, type, type.Name.ToString());
					}
					else
					{
						additedBase.Add(type.Name.ToString(), new object());
					}
				}
			}

			// Member rules, and the partial-type rule for partial interfaces, run before the
			// interface's methods, properties and events are visited.
			ISemanticRule<InterfaceDecl> intfMembersRule = new InterfaceMembersRule();
			intfMembersRule.ApplyRule(compilationInfo, node);
			if((node.TotalModifers & Modifers.Partial) == Modifers.Partial)
			{
				new PartialTypesValidityRule().ApplyRule(compilationInfo, node);
			}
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
			// visitInterface is cleared after the interface's members are visited. An exception
			// thrown earlier skips this reset.
			this.visitInterface = null;
		}

		#endregion
	}
}
