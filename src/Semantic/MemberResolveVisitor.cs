/*
 * Resolves the types used in member signatures and checks their accessibility. It walks from the
 * program through each compile unit and namespace down to every class, interface, struct, delegate
 * and enum, and into method bodies. Types are resolved against the current namespace's imports. A
 * parameter, return or event type that is less accessible than the member using it is reported as
 * an error. The pass also creates members: a delegate's Invoke, BeginInvoke, EndInvoke and
 * constructor, an event's add_/remove_ accessors and backing field, and the accessors of simple
 * properties that name a field or method. The outer visits set the current namespace, class,
 * interface and type before the member visits read them, so members must be visited from inside
 * their enclosing declarations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.CodeGen;

namespace Dorlalix.Fore.Semantic
{
	public class MemberResolveVisitor : AbstractAstVisitor
	{
		/// <summary>
		/// Holds the resolver, which turns type names into descriptors, and the list that collects
		/// every error message this pass reports.
		/// </summary>
		private CompilationInfo compilationInfo;

		/// <summary>
		/// Set by Visit(NamespacesDecl) and never restored afterwards; every member visit reads its
		/// ImportNames and Name to resolve types, so it must be set before any member is visited.
		/// </summary>
		private NamespacesDecl currentNamespace;

		/// <summary>
		/// Set by Visit(ClassDecl), which also handles structs, and never cleared. Event visits add
		/// fields and methods to it, constructor visits search its constructors, and it is passed
		/// to every accessibility check.
		/// </summary>
		private ClassDecl visitClass;

		private List<ImportDecl> imports = new List<ImportDecl>();

		/// <summary>
		/// Non-null only while Visit(InterfaceDecl) is running, because it is reset to null at the
		/// end. TestModifiersConstriction looks at it before visitClass.
		/// </summary>
		private InterfaceDecl visitInterface;

		/// <summary>
		/// The class or interface being visited. Its descriptor becomes the DeclaringType of each
		/// member and is the type searched for simple property targets.
		/// </summary>
		private TypeDeclObj currentType;

		/// <summary>
		/// True while a property's accessors are being visited. In that state Visit(MethodDecl)
		/// reports at most one scope error per property, located at the property.
		/// </summary>
		private bool isInProperty;

		/// <summary>
		/// Once set inside a property, it suppresses any further WrongParamOrreturnTypeScope errors
		/// until the property visit resets it.
		/// </summary>
		private bool hasPropertyTypeScopeError;

		/// <summary>
		/// Supplies the location for a return-type scope error raised inside one of this property's
		/// accessors.
		/// </summary>
		private PropertyDecl currentProp;

		public MemberResolveVisitor(CompilationInfo compilationInfo)
		{
			this.compilationInfo = compilationInfo;
		}

		/// <summary>
		/// The program's symbol table is handed to the resolver before any compile unit is visited,
		/// so every lookup below can see it.
		/// </summary>
		public override void Visit(Program node)
		{
			compilationInfo.Resolver.UpdateSymbolTable(node.SymbolTable);
			foreach (CompileUnit compileUnit in node.CompileUnits)
			{
				compileUnit.Accept(this);
			}
		}

		public override void Visit(CompileUnit node)
		{
			foreach (NamespacesDecl namespaces in node.NamespacesList)
			{
				namespaces.Accept(this);
			}
		}

		/// <summary>
		/// Child namespaces are visited last. Each child visit overwrites currentNamespace, so
		/// nothing in this namespace runs after that overwrite.
		/// </summary>
		public override void Visit(NamespacesDecl node)
		{
			currentNamespace = node;
			compilationInfo.Resolver.SetNameSpace(node);
			foreach (ClassDecl @class in node.ClassList)
			{
				@class.Accept(this);
			}
			foreach (InterfaceDecl interfaceDecl in node.InterfaceList)
			{
				interfaceDecl.Accept(this);
			}
			foreach (ClassDecl structDecl in node.StructList)
			{
				structDecl.Accept(this);
			}
			foreach (DelegateDecl @delegate in node.DelegateList)
			{
				@delegate.Accept(this);
			}
			foreach (EnumDecl enumDecl in node.EnumList)
			{
				enumDecl.Accept(this);
			}
			foreach (NamespacesDecl childNamespace in node.ChildNamespaces)
			{
				childNamespace.Accept(this);
			}
		}

		/// <summary>
		/// Returns false when the tested accessibility is narrower than what the member declares in
		/// normal. The rules are tried in order: Public, then ProtectedFrend, then Protected, then
		/// Friend. Example: normal is Public and tested is Protected; with no interface and an
		/// enclosing class that is not Public, the result is true. A normal value with none of
		/// these bits set always passes.
		/// </summary>
		public static bool TestModifiersConstriction(Modifers normal, Modifers tested, ClassDecl visitClass, InterfaceDecl visitInterface)
		{
			if ((normal & Modifers.Public) == Modifers.Public)
			{
				if ((tested & Modifers.Public) != Modifers.Public)
				{
					// If an interface is being visited, only its accessibility can excuse the
					// mismatch; the class is consulted only when visitInterface is null.
					if (visitInterface != null)
					{
						if ((visitInterface.TotalModifers & Modifers.Public) != Modifers.Public)
						{
							return true;
						}
					}
					else if (visitClass != null && (visitClass.TotalModifers & Modifers.Public) != Modifers.Public)
					{
						return true;
					}
					return false;
				}
				return true;
			}
			// ProtectedFrend accepts a Public or ProtectedFrend type. Any other type passes only
			// inside a non-Public class, and the interface is ignored here.
			if ((normal & Modifers.ProtectedFrend) == Modifers.ProtectedFrend)
			{
				if ((tested & Modifers.Public) != Modifers.Public && (tested & Modifers.ProtectedFrend) != Modifers.ProtectedFrend)
				{
					if (visitClass != null && (visitClass.TotalModifers & Modifers.Public) != Modifers.Public)
					{
						return true;
					}
					return false;
				}
				return true;
			}
			// Protected and Friend accept the same four accessibility bits, so only a tested value
			// carrying none of them fails.
			if ((normal & Modifers.Protected) == Modifers.Protected)
			{
				if ((tested & Modifers.Public) != Modifers.Public && (tested & Modifers.ProtectedFrend) != Modifers.ProtectedFrend && (tested & Modifers.Friend) != Modifers.Friend && (tested & Modifers.Protected) != Modifers.Protected)
				{
					return false;
				}
				return true;
			}
			if ((normal & Modifers.Friend) == Modifers.Friend)
			{
				if ((tested & Modifers.Public) != Modifers.Public && (tested & Modifers.ProtectedFrend) != Modifers.ProtectedFrend && (tested & Modifers.Protected) != Modifers.Protected && (tested & Modifers.Friend) != Modifers.Friend)
				{
					return false;
				}
				return true;
			}
			return true;
		}

		/// <summary>
		/// Resolves the delegate's signature and then creates its runtime members. The first
		/// parameter that fails to resolve ends the visit, so no Invoke, BeginInvoke, EndInvoke or
		/// constructor is created for that delegate.
		/// </summary>
		public override void Visit(DelegateDecl node)
		{
			foreach (Param paramList in node.ParamsList)
			{
				paramList.Accept(this);
				if (paramList.IsErrorNode)
				{
					return;
				}
				// A type declared in this program is checked against its own declared modifiers.
				if (paramList.Type.IsInternal)
				{
					if (!TestModifiersConstriction(node.TotalModifers, paramList.Type.ForeType.TotalModifers, visitClass, visitInterface))
					{
						compilationInfo.AddErrorMessage("WrongParamOrreturnTypeScope", node.Location);
					}
					continue;
				}
				// A CLR type only reveals whether it is public, so any non-public CLR type is
				// treated as Protected.
				Modifers tested = Modifers.Protected;
				if ((paramList.Type.ClrType.Attributes & TypeAttributes.Public) == TypeAttributes.Public)
				{
					tested = Modifers.Public;
				}
				if (!TestModifiersConstriction(node.TotalModifers, tested, visitClass, visitInterface))
				{
					compilationInfo.AddErrorMessage("WrongParamOrreturnTypeScope", node.Location);
				}
			}
			// An empty return-type name means the delegate returns nothing, and the else branch
			// gives it the void type.
			if (!string.IsNullOrEmpty(node.RetType.Name.ToString()))
			{
				// The import list begins with one empty-named import for each enclosing level
				// beyond the first. Example: a delegate named A.B.C gives parts [A,B,C], which
				// become [A,B] after dropping the last part, so outerLevels is 1 and one empty
				// import is added. The current namespace's imports follow.
				List<string> nameParts = new List<string>(node.Name.ToString().Split(new char[1] { '.' }));
				IList<ImportDecl> imports = new List<ImportDecl>();
				nameParts.Remove(nameParts[nameParts.Count - 1]);
				// If the type name has no dot, nameParts is empty here and outerLevels is -1, so no
				// extra imports are added.
				int outerLevels = nameParts.Count - 1;
				for (int i = 0; i < outerLevels; i++)
				{
					imports.Add(new ImportDecl(new LongName()));
					nameParts.Remove(nameParts[nameParts.Count - 1]);
				}
				((List<ImportDecl>)imports).AddRange(currentNamespace.ImportNames);
				// If the return type does not resolve, the visit returns before the delegate's
				// members are created. In a utility call, object is used instead so later stages
				// still have a type to work with.
				if (!compilationInfo.Resolver.ResolveType(imports, node.RetType, currentNamespace.Name))
				{
					node.IsErrorNode = true;
					if (CompilationInfo.isUtilCall)
					{
						node.RetType.ClrType = typeof(object);
					}
					return;
				}
				if (node.RetType.IsInternal)
				{
					if (!TestModifiersConstriction(node.TotalModifers, node.RetType.ForeType.TotalModifers, visitClass, visitInterface))
					{
						compilationInfo.AddErrorMessage("WrongParamOrreturnTypeScope", node.Location);
					}
				}
				else
				{
					Modifers tested2 = Modifers.Protected;
					if ((node.RetType.ClrType.Attributes & TypeAttributes.Public) == TypeAttributes.Public)
					{
						tested2 = Modifers.Public;
					}
					if (!TestModifiersConstriction(node.TotalModifers, tested2, visitClass, visitInterface))
					{
						compilationInfo.AddErrorMessage("WrongParamOrreturnTypeScope", node.Location);
					}
				}
			}
			else
			{
				node.RetType = TypeDescriptorManager.VoidType;
			}
			// The three methods are added before the loop below, which registers every method in
			// MethodList by name in the delegate class's symbol table.
			node.DelegateClass.MethodList.Add(CreateInvokeMethod(node));
			node.DelegateClass.MethodList.Add(CreateBeginInvokeMethod(node));
			node.DelegateClass.MethodList.Add(CreateEndInvokeMethod(node));
			foreach (MethodDecl method in node.DelegateClass.MethodList)
			{
				node.DelegateClass.SymbolTable.AddSymbol(method.Name.Text, new MethodDescriptor(method));
			}
			// The constructor's return type is the delegate class's own descriptor.
			ConstructorDecl constructorDecl = CreateDelegateConstructor(node);
			constructorDecl.RetType = TypeDescriptorManager.GetTypeDescriptor(node.DelegateClass);
			node.DelegateClass.ConstructorList.Add(constructorDecl);
			node.DelegateClass.SymbolTable.AddSymbol(constructorDecl.Name.Text, new ConstructorDescriptor(constructorDecl));
		}

		/// <summary>
		/// Takes its name from the last segment of the delegate's name and has the usual delegate
		/// constructor shape: a target object and a method pointer. CodeTypeMask has the same value
		/// as MethodImplAttributes.Runtime, so these members have no IL body.
		/// </summary>
		private static ConstructorDecl CreateDelegateConstructor(DelegateDecl node)
		{
			ConstructorDecl constructorDecl = new ConstructorDecl();
			constructorDecl.Name = new Identifier(node.Name.Names[node.Name.Names.Count - 1].ToString(), node.Location);
			constructorDecl.TotalModificators = Modifers.Public | Modifers.SpecialName | Modifers.HideBySig | Modifers.RTSpecialName;
			constructorDecl.Parameters = new Param[2]
			{
				new Param(new Identifier("objet", node.Location), TypeDescriptorManager.GetTypeDescriptor(typeof(object)), ParamModifier.None),
				new Param(new Identifier("method", node.Location), TypeDescriptorManager.GetTypeDescriptor(typeof(IntPtr)), ParamModifier.None)
			};
			constructorDecl.ImplementationFlags = MethodImplAttributes.CodeTypeMask;
			return constructorDecl;
		}

		/// <summary>
		/// Invoke uses the delegate's own parameter list and return type.
		/// </summary>
		private static MethodDecl CreateInvokeMethod(DelegateDecl node)
		{
			return new MethodDecl
			{
				Name = new Identifier("Invoke", node.Location),
				RetType = node.RetType,
				Parameters = node.ParamsList,
				TotalModificators = (Modifers.Public | Modifers.Virtual | Modifers.NewSlot | Modifers.HideBySig),
				ImplementationFlags = MethodImplAttributes.CodeTypeMask
			};
		}

		/// <summary>
		/// BeginInvoke takes the delegate's parameters followed by an AsyncCallback and an object
		/// state, and returns IAsyncResult.
		/// </summary>
		private static MethodDecl CreateBeginInvokeMethod(DelegateDecl node)
		{
			MethodDecl methodDecl = new MethodDecl();
			methodDecl.Name = new Identifier("BeginInvoke", node.Location);
			List<Param> list = new List<Param>();
			list.AddRange(node.ParamsList);
			list.Add(new Param(new Identifier("p1", node.Location), TypeDescriptorManager.AsyncCallbackType, ParamModifier.None));
			list.Add(new Param(new Identifier("p2", node.Location), TypeDescriptorManager.ObjectType, ParamModifier.None));
			methodDecl.RetType = TypeDescriptorManager.IAsyncResultType;
			methodDecl.Parameters = list;
			methodDecl.TotalModificators = (Modifers.Public | Modifers.Virtual | Modifers.NewSlot | Modifers.HideBySig);
			methodDecl.ImplementationFlags = MethodImplAttributes.CodeTypeMask;
			return methodDecl;
		}

		/// <summary>
		/// EndInvoke takes the IAsyncResult and returns the delegate's return type.
		/// </summary>
		private static MethodDecl CreateEndInvokeMethod(DelegateDecl node)
		{
			MethodDecl methodDecl = new MethodDecl();
			methodDecl.Name = new Identifier("EndInvoke", node.Location);
			methodDecl.RetType = node.RetType;
			List<Param> list = new List<Param>();
			list.Add(new Param(new Identifier("p", node.Location), TypeDescriptorManager.IAsyncResultType, ParamModifier.None));
			methodDecl.Parameters = list;
			methodDecl.TotalModificators = (Modifers.Public | Modifers.Virtual | Modifers.NewSlot | Modifers.HideBySig);
			methodDecl.ImplementationFlags = MethodImplAttributes.CodeTypeMask;
			return methodDecl;
		}

		/// <summary>
		/// Builds one event accessor, named add_ or remove_ followed by the event's name. It copies
		/// the event's modifiers and adds SpecialName. The body is a single statement that assigns
		/// the backing field the result of Delegate.Combine (for add) or Delegate.Remove (for
		/// remove), called on the field and the parameter.
		/// </summary>
		private MethodDecl CreateEventMethod(EventDecl node, bool isadd)
		{
			MethodDecl methodDecl = new MethodDecl();
			methodDecl.Name = new Identifier((isadd ? "add_" : "remove_") + node.Name, node.Location);
			methodDecl.DeclaringType = node.DeclaringType;
			methodDecl.RetType = TypeDescriptorManager.VoidType;
			methodDecl.Location = node.Location;
			List<Param> list = new List<Param>();
			list.Add(new Param(new Identifier("p", node.Location), node.BaseType, ParamModifier.None));
			methodDecl.Parameters = list;
			methodDecl.BaseEvent = node;
			methodDecl.TotalModificators = node.TotalModificators | Modifers.SpecialName;
			// An interface event's accessors are abstract: they have no body.
			if (node.EventField == null)
			{
				methodDecl.FullBody.Body = null;
				return methodDecl;
			}
			methodDecl.FullBody.Body = new BlockStmt();
			Expr expr;
			// A Shared event reads its backing field as a static field of visitClass; otherwise
			// the field is read through the instance.
			if ((node.TotalModificators & Modifers.Shared) == Modifers.Shared)
			{
				expr = new StaticFieldAccessExpr(new SelfExpr(TypeDescriptorManager.GetTypeDescriptor(visitClass)), new FieldDescriptor(node.EventField));
			}
			else
			{
				expr = new FieldAccessExpr(new SelfExpr(TypeDescriptorManager.GetTypeDescriptor(visitClass)), new FieldDescriptor(node.EventField));
			}
			expr.Descriptor = node.BaseType;
			// Slot 0 holds the instance for non-Shared methods, so the only parameter sits in slot
			// 1. A Shared accessor uses slot 0.
			list[0].ParamSlot = (short)(((node.TotalModificators & Modifers.Shared) == Modifers.Shared) ? 0 : 1);
			ParamAccessExpr paramAccessExpr = new ParamAccessExpr(new ParamDescriptor(list[0]));
			paramAccessExpr.Descriptor = node.BaseType;
			MethodInfo method = (isadd ? TypeManager.DelegateType.GetMethod("Combine", new Type[2]
			{
				TypeManager.DelegateType,
				TypeManager.DelegateType
			}) : TypeManager.DelegateType.GetMethod("Remove", new Type[2]
			{
				TypeManager.DelegateType,
				TypeManager.DelegateType
			}));
			StaticCallExpr staticCallExpr = new StaticCallExpr(new TypeAccessExpr(TypeDescriptorManager.DelegateType), new MethodDescriptor(method, TypeDescriptorManager.DelegateType), new ExprCommaList(new List<Expr> { expr, paramAccessExpr }));
			staticCallExpr.IsEventHandler = true;
			staticCallExpr.Location = expr.Location;
			// Combine and Remove return Delegate, so the result is cast back to the event's type
			// before it is assigned to the field.
			Expr right = CastUtil.TryGetCast(expr.Descriptor, false, staticCallExpr);
			Statement item = new AssignStmt(expr, right, Expr.AssignOP.Assign);
			methodDecl.FullBody.Body.Opers.Add(item);
			return methodDecl;
		}

		/// <summary>
		/// Members are visited in a fixed order: constants, methods, constructors, events, fields,
		/// properties, enums. Event visits add backing fields to FieldList, and the field loop
		/// after them visits those too. The accessor methods events add land in MethodList after
		/// the method loop has finished. Properties come after fields and methods so that simple
		/// accessors find targets whose types are already resolved.
		/// </summary>
		public override void Visit(ClassDecl node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			visitClass = node;
			currentType = node;
			foreach (ConstDecl constant in node.ConstantList)
			{
				constant.Accept(this);
			}
			foreach (MethodDecl method in node.MethodList)
			{
				// An ErrorMessageException from one method becomes a reported error, and the loop
				// moves on to the next method. The other member loops do not catch it.
				try
				{
					method.Accept(this);
				}
				catch (ErrorMessageException e)
				{
					compilationInfo.AddErrorMessage(e.Message, e.Location, e.Node, e.MessageParams);
				}
			}
			foreach (ConstructorDecl constructor in node.ConstructorList)
			{
				constructor.Accept(this);
			}
			foreach (EventDecl @event in node.EventList)
			{
				@event.Accept(this);
			}
			foreach (FieldDecl field in node.FieldList)
			{
				field.Accept(this);
			}
			foreach (PropertyDecl property in node.PropertyList)
			{
				property.Accept(this);
			}
			foreach (EnumDecl @enum in node.EnumList)
			{
				@enum.Accept(this);
			}
		}

		/// <summary>
		/// Resolves the property type and then sets up each accessor. A SimpleAccessor names a
		/// field or method of the current type. A field is read or written directly by rewriting
		/// the generated body; a method becomes the accessor itself. Inline accessor bodies are
		/// visited as methods. If the property type fails to resolve, the visit returns at once.
		/// </summary>
		public override void Visit(PropertyDecl node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			node.DeclaringType = TypeDescriptorManager.GetTypeDescriptor(currentType);
			isInProperty = true;
			currentProp = node;
			if (!compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, node.RetType, currentNamespace.Name))
			{
				if (node.RetType.IsErrorNode)
				{
					node.IsErrorNode = true;
				}
				return;
			}
			if (node.GetBody != null)
			{
				if (node.GetBody is SimpleAccessor simpleAccessor)
				{
					bool getterFound = false;
					TypeDescriptor typeDescriptor = TypeDescriptorManager.GetTypeDescriptor(currentType);
					Descriptor member = typeDescriptor.GetMember(simpleAccessor.Name.Text, (BindAttr)0);
					// For a field target, the first statement of the generated getter becomes a
					// return of that field. The field must then match the property in staticness,
					// type, array rank and array element type.
					if (member is FieldDescriptor fieldDescriptor)
					{
						if ((node.TotalModificators & Modifers.Shared) == Modifers.Shared && !fieldDescriptor.IsShared())
						{
							compilationInfo.AddErrorMessage("DontMatchStaticProperty", node.GetBody.Location, node.GetBody);
						}
						getterFound = true;
						node.GetMethod.FullBody.Body.Opers[0] = new ReturnStmt(new SimpleObjExpr(new Identifier(simpleAccessor.Name.Text, simpleAccessor.OriginalValue, simpleAccessor.Location)));
						node.GetMethod.FullBody.Body.Opers[0].Location = node.Location;
						if (!fieldDescriptor.ForeField.FieldVar.VarType.Equals(node.RetType))
						{
							compilationInfo.AddErrorMessage("TypePropertyField", node.GetMethod.Location, node);
						}
						TypeDescriptor fieldElementType = null;
						TypeDescriptor propertyElementType = null;
						// The element types are taken only when both sides are arrays with a known
						// element type. The element-type check runs only if both are known.
						if (fieldDescriptor.ForeField.FieldVar.VarType.IsArray() && fieldDescriptor.ForeField.FieldVar.VarType.ArrayType != null)
						{
							fieldElementType = fieldDescriptor.ForeField.FieldVar.VarType.ArrayType;
						}
						if (node.RetType != null && node.RetType.IsArray() && node.RetType.ArrayType != null)
						{
							propertyElementType = node.RetType.ArrayType;
						}
						if (!CastUtil.CheckArrayRanks(fieldDescriptor.ForeField.FieldVar.VarType.ArrayRank, node.RetType.ArrayRank))
						{
							compilationInfo.AddErrorMessage("TypePropertyField", node.Location, node);
						}
						if (fieldElementType != null && propertyElementType != null && fieldElementType != propertyElementType)
						{
							compilationInfo.AddErrorMessage("TypePropertyField", node.Location, node);
						}
					}
					// A method target is tried only when the name did not match a field. It must
					// be Shared if the property is, and it must return a value.
					if (member is MethodDescriptor methodDescriptor && !getterFound)
					{
						if ((node.TotalModificators & Modifers.Shared) == Modifers.Shared && !methodDescriptor.IsShared())
						{
							compilationInfo.AddErrorMessage("DontMatchStaticProperty", node.GetBody.Location, node.GetBody);
						}
						if (methodDescriptor.ReturnType() == TypeDescriptorManager.VoidType)
						{
							compilationInfo.AddErrorMessage("PropertyProc", node.GetBody.Location, node);
						}
						// The named method itself becomes the getter. It is flagged as a simple
						// property method, and IsPropertyInside is set to false, so the check
						// below does not visit it again; the class's method loop has already
						// visited it.
						MethodDecl foreMethod = methodDescriptor.ForeMethod;
						foreMethod.BaseProperty = node.GetMethod.BaseProperty;
						foreMethod.IsProperty = true;
						foreMethod.IsPropertyInside = false;
						foreMethod.IsSimpleProp = true;
						node.GetMethod = foreMethod;
						getterFound = true;
					}
					if (!getterFound)
					{
						compilationInfo.AddErrorMessage("NotFoundSimpleProperty", node.GetBody.Location, node);
					}
				}
				// An inline getter body is visited as a method, and it then takes the property's
				// type as its return type.
				if (node.GetMethod.IsPropertyInside)
				{
					node.GetMethod.Accept(this);
					node.GetMethod.RetType = node.RetType;
				}
				// The property's modifiers are merged into the accessor. For an adopted method,
				// this changes that method's own modifiers.
				node.GetMethod.TotalModificators |= node.TotalModificators;
			}
			if (node.SetBody != null)
			{
				if (node.SetBody is SimpleAccessor simpleAccessor2)
				{
					bool setterFound = false;
					Descriptor member2 = TypeDescriptorManager.GetTypeDescriptor(currentType).GetMember(simpleAccessor2.Name.Text, (BindAttr)0);
					if (member2 is FieldDescriptor fieldDescriptor2)
					{
						if ((node.TotalModificators & Modifers.Shared) == Modifers.Shared && !fieldDescriptor2.IsShared())
						{
							compilationInfo.AddErrorMessage("DontMatchStaticProperty", node.SetBody.Location, node.SetBody);
						}
						setterFound = true;
						// For a field target, the first statement of the generated setter becomes
						// an assignment of VALUE to the field.
						node.SetMethod.FullBody.Body.Opers[0] = new AssignStmt(new SimpleObjExpr(new Identifier(simpleAccessor2.Name.Text, simpleAccessor2.Location)), new SimpleObjExpr(new Identifier("VALUE", simpleAccessor2.Location)), Expr.AssignOP.Assign);
						if (!fieldDescriptor2.ForeField.FieldVar.VarType.Equals(node.RetType))
						{
							compilationInfo.AddErrorMessage("TypePropertyField", node.SetMethod.Location, node);
						}
					}
					if (member2 is MethodDescriptor methodDescriptor2 && !setterFound)
					{
						if ((node.TotalModificators & Modifers.Shared) == Modifers.Shared && !methodDescriptor2.IsShared())
						{
							compilationInfo.AddErrorMessage("DontMatchStaticProperty", node.SetBody.Location, node.SetBody);
						}
						// A setter method must be declared in this program. It must have as many
						// parameters as the generated setter, and its last parameter must be named
						// VALUE, compared case-insensitively. Example: a method whose only
						// parameter is named v gets SetMethodNotFound.
						if (!methodDescriptor2.IsInternal || methodDescriptor2.ForeMethod.Parameters == null || methodDescriptor2.ForeMethod.Parameters.Count != node.SetMethod.Parameters.Count || methodDescriptor2.ForeMethod.Parameters[methodDescriptor2.ForeMethod.Parameters.Count - 1].ParamName.Text.ToUpper(CultureInfo.InvariantCulture) != "VALUE")
						{
							compilationInfo.AddErrorMessage("SetMethodNotFound", node.SetMethod.Location, node);
						}
						// The last parameter's type must equal the property type, and the setter
						// method must return void.
						if (methodDescriptor2.ForeMethod.Parameters != null && methodDescriptor2.ForeMethod.Parameters.Count > 0 && !methodDescriptor2.ForeMethod.Parameters[methodDescriptor2.ForeMethod.Parameters.Count - 1].Type.Equals(node.RetType))
						{
							compilationInfo.AddErrorMessage("TypePropertyMethod", node.SetMethod.Location, node, methodDescriptor2.ForeMethod.Parameters[methodDescriptor2.ForeMethod.Parameters.Count - 1].ParamName.OriginalValue, methodDescriptor2.Name.OriginalValue, node.Name.OriginalValue);
						}
						if (methodDescriptor2.ReturnType() != TypeDescriptorManager.VoidType)
						{
							compilationInfo.AddErrorMessage("PropertyFunc", node.SetBody.Location, node);
						}
						MethodDecl foreMethod2 = methodDescriptor2.ForeMethod;
						foreMethod2.BaseProperty = node.SetMethod.BaseProperty;
						foreMethod2.IsProperty = true;
						foreMethod2.IsPropertyInside = false;
						foreMethod2.IsSimpleProp = true;
						node.SetMethod = foreMethod2;
						setterFound = true;
					}
					if (!setterFound)
					{
						compilationInfo.AddErrorMessage("NotFoundSimpleProperty", node.SetBody.Location, node);
					}
				}
				// An inline setter body is visited like the getter, but its return type is left
				// unchanged.
				if (node.SetMethod.IsPropertyInside)
				{
					node.SetMethod.Accept(this);
				}
				node.SetMethod.TotalModificators |= node.TotalModificators;
			}
			// The property flags are reset before the indexers are resolved, so a later property
			// starts from a clean state.
			isInProperty = false;
			currentProp = null;
			hasPropertyTypeScopeError = false;
			foreach (VarDecl indexer in node.Indexers)
			{
				indexer.Accept(this);
			}
		}

		/// <summary>
		/// Each method, property and event is made Public and Virtual before it is visited, so the
		/// accessibility checks treat interface members as public.
		/// </summary>
		public override void Visit(InterfaceDecl node)
		{
			visitInterface = node;
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			currentType = node;
			foreach (MethodDecl method in node.MethodList)
			{
				try
				{
					method.TotalModificators |= Modifers.Public | Modifers.Virtual;
					method.Accept(this);
				}
				catch (ErrorMessageException e)
				{
					compilationInfo.AddErrorMessage(e.Message, e.Location, e.Node, e.MessageParams);
				}
			}
			foreach (PropertyDecl property in node.PropertyList)
			{
				property.TotalModificators |= Modifers.Public | Modifers.Virtual;
				property.Accept(this);
			}
			// Event visits append accessor methods to this interface's MethodList. The method loop
			// has already run by then, so those accessors are not visited here.
			foreach (EventDecl @event in node.EventList)
			{
				@event.TotalModificators |= Modifers.Public | Modifers.Virtual;
				@event.Accept(this);
			}
			visitInterface = null;
		}

		/// <summary>
		/// Resolves the constructor's type and parameters, checks their accessibility and assigns
		/// parameter slots. It then looks for other constructors of visitClass with the same
		/// signature.
		/// </summary>
		public override void Visit(ConstructorDecl node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			node.DeclaringType = TypeDescriptorManager.GetTypeDescriptor(currentType);
			if (!compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, node.RetType, currentNamespace.Name))
			{
				node.IsErrorNode = true;
			}
			if (node.RetType.IsErrorNode)
			{
				node.IsErrorNode = true;
				if (CompilationInfo.isUtilCall)
				{
					node.RetType.ClrType = typeof(object);
				}
			}
			// The scope check runs even when resolution failed. In a utility call the failed type
			// has been set to object, so the check still has a type to examine.
			if (node.RetType.IsInternal)
			{
				if (!TestModifiersConstriction(node.TotalModificators, node.RetType.ForeType.TotalModifers, visitClass, visitInterface))
				{
					compilationInfo.AddErrorMessage("WrongParamOrreturnTypeScope", node.Location);
				}
			}
			else
			{
				Modifers tested = Modifers.Protected;
				if ((node.RetType.ClrType.Attributes & TypeAttributes.Public) == TypeAttributes.Public)
				{
					tested = Modifers.Public;
				}
				if (!TestModifiersConstriction(node.TotalModificators, tested, visitClass, visitInterface))
				{
					compilationInfo.AddErrorMessage("WrongParamOrreturnTypeScope", node.Location);
				}
			}
			// Slots are numbered from 1 for instance constructors, because slot 0 holds the
			// instance, and from 0 for Shared ones. Example: with two parameters they get slots 1
			// and 2.
			short firstSlot = (short)(((node.TotalModificators & Modifers.Shared) == Modifers.Shared) ? 0 : 1);
			for (short i = 0; i < node.Parameters.Count; i++)
			{
				node.Parameters[i].Accept(this);
				// Parameters that are neither IsInternal nor IsSystem are not checked for
				// accessibility.
				if (node.Parameters[i].Type.IsInternal)
				{
					if (!TestModifiersConstriction(node.TotalModificators, node.Parameters[i].Type.ForeType.TotalModifers, visitClass, visitInterface))
					{
						compilationInfo.AddErrorMessage("WrongParamOrreturnTypeScope", node.Location);
					}
				}
				else if (node.Parameters[i].Type.IsSystem)
				{
					Modifers tested2 = Modifers.Protected;
					if ((node.Parameters[i].Type.ClrType.Attributes & TypeAttributes.Public) == TypeAttributes.Public)
					{
						tested2 = Modifers.Public;
					}
					if (!TestModifiersConstriction(node.TotalModificators, tested2, visitClass, visitInterface))
					{
						compilationInfo.AddErrorMessage("WrongParamOrreturnTypeScope", node.Location);
					}
				}
				node.Parameters[i].ParamSlot = (short)(firstSlot + i);
			}
			TypeDescriptor[] paramTypes = new TypeDescriptor[node.Parameters.Count];
			for (int i = 0; i < node.Parameters.Count; i++)
			{
				paramTypes[i] = node.Parameters[i].Type;
			}
			IList<ConstructorDescriptor> allConstructors = TypeDescriptorManager.GetTypeDescriptor(visitClass).GetAllConstructors;
			List<ConstructorDescriptor> list = new List<ConstructorDescriptor>();
			foreach (ConstructorDescriptor item in allConstructors)
			{
				int count = item.ParametersCount;
				// A candidate must be Shared exactly when this constructor is, and it must have no
				// more parameters than this one. A parameterless candidate only matches a
				// parameterless constructor.
				if ((item.IsShared() || (node.TotalModificators & Modifers.Shared) != Modifers.Shared) && (!item.IsShared() || (node.TotalModificators & Modifers.Shared) == Modifers.Shared) && count <= paramTypes.Length && (count != 0 || paramTypes.Length <= 0))
				{
					if (paramTypes.Length == 0 && count == 0)
					{
						list.Add(item);
						continue;
					}
					bool typesMatch = true;
					// The parameter types must be identical, position by position, compared with
					// !=. A null from ParamType(i) counts as a mismatch.
					for (int i = 0; i < paramTypes.Length; i++)
					{
						TypeDescriptor typeDescriptor = item.ParamType(i);
						if (typeDescriptor == null || paramTypes[i] != typeDescriptor)
						{
							typesMatch = false;
							break;
						}
					}
					if (typesMatch)
					{
						list.Add(item);
					}
				}
			}
			// The error is raised if more than one constructor matches, or if the single match's
			// name differs from this constructor's name, ignoring case.
			if (list.Count > 1 || (list.Count > 0 && string.Compare(list[0].Name.ToString(), node.Name.ToString(), ignoreCase: true, CultureInfo.InvariantCulture) != 0))
			{
				compilationInfo.AddErrorMessage("ConstructorAlreadyDefined", node.FullLocation, node, list[0].Name.ToString());
			}
			foreach (VarDecl localVariable in node.LocalVariables)
			{
				localVariable.Accept(this);
			}
		}

		/// <summary>
		/// Resolves the event's delegate type and creates its accessors. Inside an interface,
		/// abstract add_/remove_ methods are added to the interface. Inside a class, the event also
		/// gets a backing field, and both accessors are added to the class and its symbol table.
		/// </summary>
		public override void Visit(EventDecl node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			node.DeclaringType = TypeDescriptorManager.GetTypeDescriptor(currentType);
			if (!compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, node.BaseType, currentNamespace.Name))
			{
				node.IsErrorNode = true;
				return;
			}
			// If the type resolved but is marked as an error, the visit continues. In a utility
			// call the type falls back to object, which then fails the Delegate check below.
			if (node.BaseType.IsErrorNode)
			{
				node.IsErrorNode = true;
				if (CompilationInfo.isUtilCall)
				{
					node.BaseType.ClrType = typeof(object);
				}
			}
			if (!node.BaseType.IsDerivedFrom(TypeDescriptorManager.DelegateType, false))
			{
				compilationInfo.AddErrorMessage("WrongEventType", node.Location, node.BaseType);
			}
			// Undefined types get no backing field or accessor methods; an interface event gets
			// abstract accessors on the interface and no backing field.
			if (!node.BaseType.IsUndefined && node.DeclaringType.IsInterfaceType())
			{
				node.AddMethod = CreateEventMethod(node, isadd: true);
				node.RemoveMethod = CreateEventMethod(node, isadd: false);
				foreach (MethodDecl accessor in new[] { node.AddMethod, node.RemoveMethod })
				{
					visitInterface.MethodList.Add(accessor);
					visitInterface.SymbolTable.AddSymbol(accessor.Name.Text ?? "", new MethodDescriptor(accessor));
				}
			}
			else if (!node.BaseType.IsUndefined)
			{
				// A private backing field, named after the event and Shared if the event is, is
				// created unless EventField already refers to a field marked IsEvent. In that case
				// the existing field is reused.
				FieldDecl fieldDecl = new FieldDecl();
				if (node.EventField == null || !node.EventField.IsEvent)
				{
					fieldDecl.Location = node.Location;
					fieldDecl.IsEvent = true;
					fieldDecl.FieldVar = new VarDecl();
					fieldDecl.FieldVar.Name = node.Name;
					fieldDecl.FieldVar.VarType = node.BaseType;
					fieldDecl.TotalModificators = Modifers.Private;
					if ((node.TotalModificators & Modifers.Shared) == Modifers.Shared)
					{
						fieldDecl.TotalModificators |= Modifers.Shared;
					}
					visitClass.FieldList.Add(fieldDecl);
					visitClass.SymbolTable.AddSymbol(fieldDecl.FieldVar.Name.Text ?? "", new FieldDescriptor(fieldDecl));
				}
				else if (node.EventField != null)
				{
					fieldDecl = node.EventField;
				}
				// EventField must be set before the accessors are built, because CreateEventMethod
				// reads it to generate their bodies.
				node.EventField = fieldDecl;
				node.AddMethod = CreateEventMethod(node, isadd: true);
				fieldDecl.AddMethod = node.AddMethod;
				visitClass.MethodList.Add(node.AddMethod);
				visitClass.SymbolTable.AddSymbol(node.AddMethod.Name.Text ?? "", new MethodDescriptor(node.AddMethod));
				node.RemoveMethod = CreateEventMethod(node, isadd: false);
				fieldDecl.RemoveMethod = node.RemoveMethod;
				visitClass.MethodList.Add(node.RemoveMethod);
				visitClass.SymbolTable.AddSymbol(node.RemoveMethod.Name.Text ?? "", new MethodDescriptor(node.RemoveMethod));
			}
		}

		/// <summary>
		/// Resolves the return type and parameters, checks their accessibility against the method's
		/// modifiers and assigns parameter slots. It then visits the locals and the body.
		/// IsResolved is set before anything can fail.
		/// </summary>
		public override void Visit(MethodDecl node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			node.DeclaringType = TypeDescriptorManager.GetTypeDescriptor(currentType);
			node.IsResolved = true;
			// In a utility call a missing return type is replaced by an error-marked type, so the
			// method is not resolved by name. Otherwise, a resolution failure ends the visit.
			if (CompilationInfo.isUtilCall && node.RetType == null)
			{
				node.RetType = new TypeDescriptor();
				node.RetType.IsErrorNode = true;
			}
			else if (!compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, node.RetType, currentNamespace.Name))
			{
				node.IsErrorNode = true;
				if (CompilationInfo.isUtilCall)
				{
					node.RetType.ClrType = typeof(object);
				}
				return;
			}
			if (node.RetType.IsErrorNode)
			{
				node.IsErrorNode = true;
			}
			if (!node.RetType.IsErrorNode)
			{
				if (node.RetType.IsInternal)
				{
					// Inside a property, the first return-type scope error is reported at the
					// property's location, and later scope errors are suppressed.
					if (!TestModifiersConstriction(node.TotalModificators, node.RetType.ForeType.TotalModifers, visitClass, visitInterface) && !hasPropertyTypeScopeError)
					{
						FileRange fileRange = node.Location;
						if (isInProperty)
						{
							hasPropertyTypeScopeError = true;
							fileRange = currentProp.Location;
						}
						compilationInfo.AddErrorMessage("WrongParamOrreturnTypeScope", fileRange);
					}
				}
				else
				{
					Modifers tested = Modifers.Protected;
					if ((node.RetType.ClrType.Attributes & TypeAttributes.Public) == TypeAttributes.Public)
					{
						tested = Modifers.Public;
					}
					if (!TestModifiersConstriction(node.TotalModificators, tested, visitClass, visitInterface) && !hasPropertyTypeScopeError)
					{
						compilationInfo.AddErrorMessage("WrongParamOrreturnTypeScope", node.Location);
						if (isInProperty)
						{
							hasPropertyTypeScopeError = true;
						}
					}
				}
			}
			short firstSlot = (short)(((node.TotalModificators & Modifers.Shared) == Modifers.Shared) ? 0 : 1);
			for (short i = 0; i < node.Parameters.Count; i++)
			{
				node.Parameters[i].Accept(this);
				// A parameter with an unresolved or undefined type ends the visit. The remaining
				// parameters get no slots, and the locals and body are not visited.
				if (node.Parameters[i].Type.IsUnresolved || node.Parameters[i].Type.IsUndefined)
				{
					return;
				}
				if (node.Parameters[i].Type.IsInternal)
				{
					if (!TestModifiersConstriction(node.TotalModificators, node.Parameters[i].Type.ForeType.TotalModifers, visitClass, visitInterface) && !hasPropertyTypeScopeError)
					{
						compilationInfo.AddErrorMessage("WrongParamOrreturnTypeScope", node.Location);
						if (isInProperty)
						{
							hasPropertyTypeScopeError = true;
						}
					}
				}
				else
				{
					Modifers tested2 = Modifers.Protected;
					if ((node.Parameters[i].Type.ClrType.Attributes & TypeAttributes.Public) == TypeAttributes.Public)
					{
						tested2 = Modifers.Public;
					}
					if (!TestModifiersConstriction(node.TotalModificators, tested2, visitClass, visitInterface) && !hasPropertyTypeScopeError)
					{
						compilationInfo.AddErrorMessage("WrongParamOrreturnTypeScope", node.Location);
						if (isInProperty)
						{
							hasPropertyTypeScopeError = true;
						}
					}
				}
				node.Parameters[i].ParamSlot = (short)(firstSlot + i);
			}
			// A ParamArray parameter must be last and must be an Array type. Otherwise an
			// ErrorMessageException is thrown, which the class or interface loop turns into an
			// error message.
			if (node.Parameters != null && node.Parameters.Count > 0 && node.Parameters[node.Parameters.Count - 1].Modifier == ParamModifier.ParamArray && !node.Parameters[node.Parameters.Count - 1].Type.IsClrType(typeof(Array)))
			{
				throw new ErrorMessageException("ParamArrayIncorrect", node.Parameters[node.Parameters.Count - 1].Location, node);
			}
			foreach (VarDecl localVariable in node.LocalVariables)
			{
				localVariable.Accept(this);
			}
			// A body that is null, as for interface or abstract members, is skipped.
			if (node.FullBody.Body != null)
			{
				node.FullBody.Body.Accept(this);
			}
		}

		/// <summary>
		/// The statement visitors below only descend into nested statements, so that local
		/// declarations inside them, such as exception variables, get their types resolved.
		/// </summary>
		public override void Visit(TryStmt node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			node.TryBlock.Accept(this);
			if (node.ExceptBlock != null)
			{
				node.ExceptBlock.Accept(this);
			}
			if (node.FinallyBlock != null)
			{
				node.FinallyBlock.Accept(this);
			}
		}

		public override void Visit(WhileStmt node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			node.Body.Accept(this);
		}

		public override void Visit(RepeatStmt node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			node.Body.Accept(this);
		}

		public override void Visit(ForStmt node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			node.Body.Accept(this);
		}

		public override void Visit(IfStmt node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			if (node.ThenStmt != null)
			{
				node.ThenStmt.Accept(this);
			}
			if (node.ElseStmt != null)
			{
				node.ElseStmt.Accept(this);
			}
		}

		public override void Visit(ExceptSpecific node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			foreach (ExceptOnClause exceptOn in node.ExceptOnList)
			{
				exceptOn.Accept(this);
			}
			if (node.ElseStmt != null)
			{
				node.ElseStmt.Accept(this);
			}
		}

		/// <summary>
		/// An exception handler's variable is a VarDecl, and its type is resolved like any other
		/// local.
		/// </summary>
		public override void Visit(ExceptOnClause node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			if (node.Var != null)
			{
				node.Var.Accept(this);
			}
		}

		/// <summary>
		/// A failed resolution marks the parameter as an error. In a utility call its type falls
		/// back to object.
		/// </summary>
		public override void Visit(Param node)
		{
			if (!compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, node.Type, currentNamespace.Name))
			{
				node.IsErrorNode = true;
				if (CompilationInfo.isUtilCall)
				{
					node.Type.ClrType = typeof(object);
				}
			}
			if (node.Type.IsErrorNode)
			{
				node.IsErrorNode = true;
			}
		}

		/// <summary>
		/// The result of ResolveType is not used directly; failure is detected through the type's
		/// IsErrorNode flag instead.
		/// </summary>
		public override void Visit(FieldDecl node)
		{
			node.DeclaringType = TypeDescriptorManager.GetTypeDescriptor(currentType);
			compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, node.FieldVar.VarType, currentNamespace.Name);
			// A struct field whose type is the struct itself is reported as CycleStruct.
			if (node.FieldVar.VarType == node.DeclaringType && visitClass.IsStruct)
			{
				compilationInfo.AddErrorMessage("CycleStruct", node.Location, node);
			}
			if (node.FieldVar.VarType.IsErrorNode)
			{
				node.IsErrorNode = true;
				if (CompilationInfo.isUtilCall)
				{
					node.FieldVar.VarType.ClrType = typeof(object);
				}
			}
		}

		public override void Visit(VarDecl node)
		{
			// The declaration's type is replaced by a shallow clone before it is resolved, so
			// resolution writes into the clone rather than into the descriptor object the
			// declaration started with.
			node.VarType = node.VarType.ShallowClone() as TypeDescriptor;
			compilationInfo.Resolver.ResolveType(currentNamespace.ImportNames, node.VarType, currentNamespace.Name);
			if (node.VarType.IsErrorNode)
			{
				node.IsErrorNode = true;
				if (CompilationInfo.isUtilCall)
				{
					node.VarType.ClrType = typeof(object);
				}
			}
		}
	}
}
