/*
 * Turns the analysed Fore program into a CodeDom compile unit, which the CodeDom phase then
 * compiles with the C# provider exposed here. Visit(Program) walks each namespace, and AddType
 * creates or reuses a type declaration keyed by full name and sets currentType before that type's
 * Visit method adds its members. Bodies are built through Gen: an expression visit leaves its
 * output in result, and a statement visit appends to the statements collection that Gen swaps in
 * and restores. Constructs CodeDom has no node for become C# snippets, with their parts rendered
 * to text by the same provider, so the unit can only be compiled as C#.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using Microsoft.CSharp;

namespace Dorlalix.Fore.CodeGen
{
	/// <summary>
	/// Builds a CodeDom compile unit from the analysed program, for the CodeDom phase. Names,
	/// calls and types come from the descriptors the semantic passes resolved. Where CodeDom has
	/// no node for a construct, a C# snippet is written, with its parts rendered by the provider.
	/// </summary>
	public class CodeDomVisitor : AbstractAstVisitor
	{
		/// <summary>
		/// The same provider both renders snippet parts in Text and compiles the unit in the phase,
		/// so snippet text and generated tree share one C# syntax.
		/// </summary>
		private readonly CodeDomProvider provider = new CSharpCodeProvider();
		private readonly CodeCompileUnit unit = new CodeCompileUnit();
		/// <summary>
		/// Keyed ignoring case, so every part of a partial type, however its name is cased, finds
		/// the same declaration; the keys also feed TypeNames.
		/// </summary>
		private readonly Dictionary<string, CodeTypeDeclaration> types = new Dictionary<string, CodeTypeDeclaration>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// The global System.Array reference that stands for every array with a lower bound other
		/// than 0.
		/// </summary>
		private static readonly CodeTypeReference systemArray = new CodeTypeReference(typeof(Array), CodeTypeReferenceOptions.GlobalReference);
		/// <summary>
		/// The declaration that member visits add to; AddType sets it before filling, and
		/// Visit(DelegateDecl) replaces it with the delegate declaration.
		/// </summary>
		private CodeTypeDeclaration currentType;
		/// <summary>
		/// The method whose body is being generated; LocalName and Visit(ReturnStmt) read it, and
		/// Visit(CallExpr) casts it to ConstructorDecl for a constructor call.
		/// </summary>
		private MethodBase currentMethod;
		/// <summary>
		/// The value parameter of the setter being generated, so that reads of it become the C#
		/// value keyword; null outside a setter body.
		/// </summary>
		private Param setterValue;
		/// <summary>
		/// Output slot of every expression visit; Gen clears it before the visit, so a node whose
		/// visit sets nothing yields null.
		/// </summary>
		private CodeExpression result;
		private CodeStatementCollection statements;
		/// <summary>
		/// Never reset, so temporary names stay unique across the whole unit: the first two are
		/// __fore0 and __fore1.
		/// </summary>
		private int tempCount;

		public CodeDomProvider Provider
		{
			get { return provider; }
		}

		public CodeCompileUnit Unit
		{
			get { return unit; }
		}

		/// <summary>
		/// The full names of the types declared, as written.
		/// </summary>
		public IEnumerable<string> TypeNames
		{
			// The phase matches the configured entry point against these keys ignoring case, to
			// pass /main the type name as declared.
			get { return types.Keys; }
		}

		#region Helpers

		private CodeExpression Gen(Expr expr)
		{
			// Cleared first so a stale result from the previous expression cannot be returned for
			// a node whose visit sets nothing.
			result = null;
			expr.Accept(this);
			return result;
		}

		/// <summary>
		/// Statements of the visited node go to a fresh collection, and the enclosing one is
		/// restored afterwards, so a nested block never leaks into its parent; a null statement,
		/// such as an If without Else, yields an empty collection.
		/// </summary>
		private CodeStatementCollection Gen(Statement stmt)
		{
			CodeStatementCollection saved = statements;
			statements = new CodeStatementCollection();
			if (stmt != null)
			{
				stmt.Accept(this);
			}
			CodeStatementCollection generated = statements;
			statements = saved;
			return generated;
		}

		/// <summary>
		/// CodeDom's condition, loop and try constructors take arrays of statements.
		/// </summary>
		private CodeStatement[] Block(Statement stmt)
		{
			return Gen(stmt).Cast<CodeStatement>().ToArray();
		}

		/// <summary>
		/// Renders an expression as C# source text, for use inside snippets.
		/// </summary>
		private string Text(CodeExpression expr)
		{
			StringWriter writer = new StringWriter();
			provider.GenerateCodeFromExpression(expr, writer, new CodeGeneratorOptions());
			return writer.ToString();
		}

		private string Text(CodeTypeReference type)
		{
			return Text(new CodeTypeReferenceExpression(type));
		}

		/// <summary>
		/// Renders statements as a braced C# block; only the do-while snippet of Repeat uses it.
		/// </summary>
		private string Text(CodeStatement[] block)
		{
			StringWriter writer = new StringWriter();
			foreach (CodeStatement stmt in block)
			{
				provider.GenerateCodeFromStatement(stmt, writer, new CodeGeneratorOptions());
			}
			return "{\n" + writer + "}";
		}

		/// <summary>
		/// CodeDom expressions and type references among the parts are rendered to C# text before
		/// formatting, and any other part is formatted as it is: a part rendering as a with the
		/// format "(-{0})" gives the snippet (-a).
		/// </summary>
		private CodeExpression Snippet(string format, params object[] parts)
		{
			return new CodeSnippetExpression(string.Format(format, parts.Select(p =>
				p is CodeExpression ? Text((CodeExpression)p) : p is CodeTypeReference ? Text((CodeTypeReference)p) : p).ToArray()));
		}

		private string NewTemp()
		{
			return "__fore" + (tempCount++);
		}

		/// <summary>
		/// Null or void gives void; an array gives System.Array when bounded, else its element type
		/// with the rank, 1 when no rank specifier is set; a .NET type is referenced globally; a
		/// program type by its full name.
		/// </summary>
		private CodeTypeReference Type(TypeDescriptor td)
		{
			if (td == null || td.IsClrType(TypeManager.VoidType))
			{
				return new CodeTypeReference(typeof(void));
			}
			if (td.IsArray() && td.ArrayType != null)
			{
				return Bounded(td) ? systemArray : new CodeTypeReference(Type(td.ArrayType), td.ArrayRank == null ? 1 : td.ArrayRank.Rank);
			}
			if (td.IsSystem)
			{
				CodeTypeReference reference = new CodeTypeReference(td.ClrType, CodeTypeReferenceOptions.GlobalReference);
				// A .NET generic type over the program's own classes keeps its open definition in
				// the descriptor; the descriptor's arguments close it.
				if (td.ClrType.IsGenericTypeDefinition)
				{
					// The arguments are mapped through Type as well, so a program class among them
					// becomes its global full-name reference.
					reference.TypeArguments.AddRange(td.GenericParams.Select(Type).ToArray());
				}
				return reference;
			}
			return new CodeTypeReference(td.FullName, CodeTypeReferenceOptions.GlobalReference);
		}

		/// <summary>
		/// An array whose declared rank has a lower bound other than 0. C# arrays start at 0, so
		/// such an array is held as a System.Array, as the default phase holds it.
		/// </summary>
		private static bool Bounded(TypeDescriptor td)
		{
			// A dimension counts only when it is not simple and its lower bound's constant is not
			// the int 0; a bound with no constant value counts too, as null does not equal 0.
			// Bounds 1 to 5 give true, 0 to 5 false.
			RankSpecifier rank = td.IsArray() ? td.ArrayRank : null;
			return rank != null && Enumerable.Range(0, rank.Rank).Any(i => !rank.IsSimple[i] && !Equals(rank.LowerBounds[i].ConstantValue, 0));
		}

		private CodeExpression TypeExpr(TypeDescriptor td)
		{
			return new CodeTypeReferenceExpression(Type(td));
		}

		/// <summary>
		/// True only when every bit of flag is set in all, so a flag made of several bits needs all
		/// of them.
		/// </summary>
		private static bool Has(Modifers all, Modifers flag)
		{
			return (all & flag) == flag;
		}

		/// <summary>
		/// The first matching access in this order wins; no access modifier gives private.
		/// </summary>
		private static MemberAttributes Access(Modifers mods)
		{
			if (Has(mods, Modifers.Public)) return MemberAttributes.Public;
			if (Has(mods, Modifers.ProtectedFrend)) return MemberAttributes.FamilyOrAssembly;
			if (Has(mods, Modifers.Protected)) return MemberAttributes.Family;
			if (Has(mods, Modifers.Friend)) return MemberAttributes.Assembly;
			return MemberAttributes.Private;
		}

		/// <summary>
		/// Abstract excludes Override and Final; without either, a member is sealed (Final,
		/// non-virtual in C#) unless it is virtual or isVirtual is set. Public alone with isVirtual
		/// false gives Public | Final, a plain non-virtual public member.
		/// </summary>
		private static MemberAttributes Attributes(Modifers mods, bool isVirtual)
		{
			MemberAttributes result = Access(mods);
			if (Has(mods, Modifers.Shared)) result |= MemberAttributes.Static;
			if (Has(mods, Modifers.Abstract)) result |= MemberAttributes.Abstract;
			else if (Has(mods, Modifers.Override)) result |= MemberAttributes.Override;
			else if (!isVirtual && !Has(mods, Modifers.Virtual)) result |= MemberAttributes.Final;
			if (Has(mods, Modifers.New)) result |= MemberAttributes.New;
			return result;
		}

		private void AddAttributes(CodeAttributeDeclarationCollection target, IEnumerable<AttribDecl> attributes)
		{
			// A null attribute list counts as empty.
			foreach (AttribDecl attr in attributes ?? new AttribDecl[0])
			{
				CodeAttributeDeclaration declaration = new CodeAttributeDeclaration(Type(attr.AttributeType));
				foreach (AttribParams param in attr.Parameters)
				{
					// An argument without a name gets an empty name, which CodeDom writes as a
					// positional argument.
					declaration.Arguments.Add(new CodeAttributeArgument(param.ParamName ?? "", Gen(param.ParamValue)));
				}
				target.Add(declaration);
			}
		}

		private void AddParameters(CodeParameterDeclarationExpressionCollection target, IEnumerable<Param> parameters)
		{
			foreach (Param p in parameters)
			{
				CodeParameterDeclarationExpression param = new CodeParameterDeclarationExpression(Type(p.Type), p.ParamName.Text);
				// Var becomes ref, Out becomes out, and every other modifier passes by value.
				param.Direction = p.Modifier == ParamModifier.Var ? FieldDirection.Ref : p.Modifier == ParamModifier.Out ? FieldDirection.Out : FieldDirection.In;
				if (p.Modifier == ParamModifier.ParamArray)
				{
					// ParamArrayAttribute is how CodeDom marks a C# params parameter.
					param.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(ParamArrayAttribute))));
				}
				AddAttributes(param.CustomAttributes, p.Attributes);
				target.Add(param);
			}
		}

		private CodeExpression[] Arguments(ExprCommaList list)
		{
			List<CodeExpression> args = new List<CodeExpression>();
			for (int i = 0; i < list.EList.Count; i++)
			{
				CodeExpression arg = Gen(list.EList[i]);
				// The modifier list may be shorter than the argument list; a missing entry counts
				// as None, and any modifier other than Var becomes out.
				ExprCommaList.ArgumentModifier modifier = i < list.ArgumentModifiers.Count ? list.ArgumentModifiers[i] : ExprCommaList.ArgumentModifier.None;
				if (modifier != ExprCommaList.ArgumentModifier.None)
				{
					arg = new CodeDirectionExpression(modifier == ExprCommaList.ArgumentModifier.Var ? FieldDirection.Ref : FieldDirection.Out, arg);
				}
				args.Add(arg);
			}
			return args.ToArray();
		}

		/// <summary>
		/// A Fore array created with the sizes of its rank, or from its initializer.
		/// </summary>
		private CodeExpression NewArray(TypeDescriptor td, ArrayInitializerExpr init)
		{
			// An unbounded array with an initializer becomes a C# "new T[,] { ... }" snippet; a
			// bounded one ignores the initializer here, and Body copies it in for locals.
			if (init != null && init.Expressions != null && !Bounded(td))
			{
				return Snippet("new {0} {1}", Type(td), Initializer(init.Expressions, new int[0]));
			}
			List<CodeExpression> sizes = new List<CodeExpression>();
			RankSpecifier rank = td.ArrayRank;
			for (int i = 0; i < rank.Rank; i++)
			{
				// Size is upper minus lower, plus 1 for a dimension that is not simple: bounds 1
				// to 5 give 5 - 1 + 1 = 5 elements.
				CodeExpression size = new CodeBinaryOperatorExpression(Gen(rank.UpperBounds[i]), CodeBinaryOperatorType.Subtract, Gen(rank.LowerBounds[i]));
				if (!rank.IsSimple[i])
				{
					size = new CodeBinaryOperatorExpression(size, CodeBinaryOperatorType.Add, new CodePrimitiveExpression(1));
				}
				sizes.Add(size);
			}
			if (Bounded(td))
			{
				// Array.CreateInstance with the element type, the sizes and the lower bounds keeps
				// the Fore bounds at run time.
				return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(systemArray), "CreateInstance", new CodeTypeOfExpression(Type(td.ArrayType)),
					new CodeArrayCreateExpression(typeof(int), sizes.ToArray()), new CodeArrayCreateExpression(typeof(int), rank.LowerBounds.Select(Gen).ToArray()));
			}
			// CodeArrayCreateExpression has only one size, so an array of any rank is written as a
			// snippet such as new int[n, m].
			return new CodeSnippetExpression("new " + Text(Type(td.ArrayType)) + "[" + string.Join(", ", sizes.Select(Text)) + "]");
		}

		/// <summary>
		/// Walks the initializer recursively: index holds the outer positions, and at the array's
		/// full rank an element is rendered, otherwise a nested brace list; a 2 by 2 array gives {
		/// { a, b }, { c, d } }.
		/// </summary>
		private string Initializer(Array exprs, int[] index)
		{
			List<string> items = new List<string>();
			int[] next = index.Concat(new[] { 0 }).ToArray();
			for (int i = 0; i < exprs.GetLength(index.Length); i++)
			{
				next[index.Length] = i;
				items.Add(next.Length == exprs.Rank ? Text(Gen((Expr)exprs.GetValue(next))) : Initializer(exprs, next));
			}
			return "{ " + string.Join(", ", items) + " }";
		}

		private CodeExpression Default(TypeDescriptor td)
		{
			// An array with defined bounds is created up front; every other type starts at
			// default(T).
			if (td.IsArray() && td.IsArrayDefined())
			{
				return NewArray(td, td.ArrayInit);
			}
			return new CodeDefaultValueExpression(Type(td));
		}

		private string LocalName(string name)
		{
			// Returns the local's name as declared, found ignoring case; a name that is no local
			// of the current method passes through unchanged.
			VarDecl local = currentMethod == null ? null : currentMethod.LocalVariables.FirstOrDefault(v => string.Equals(v.Name.Text, name, StringComparison.OrdinalIgnoreCase));
			return local != null ? local.Name.Text : name;
		}

		/// <summary>
		/// Maps .NET operator method names back to C# operators, for special-name calls on system
		/// types.
		/// </summary>
		private static readonly Dictionary<string, CodeBinaryOperatorType> operatorMethods = new Dictionary<string, CodeBinaryOperatorType>
		{
			{ "op_Addition", CodeBinaryOperatorType.Add }, { "op_Subtraction", CodeBinaryOperatorType.Subtract },
			{ "op_Multiply", CodeBinaryOperatorType.Multiply }, { "op_Division", CodeBinaryOperatorType.Divide },
			{ "op_Modulus", CodeBinaryOperatorType.Modulus }, { "op_Equality", CodeBinaryOperatorType.ValueEquality },
			{ "op_Inequality", CodeBinaryOperatorType.IdentityInequality }, { "op_LessThan", CodeBinaryOperatorType.LessThan },
			{ "op_GreaterThan", CodeBinaryOperatorType.GreaterThan }, { "op_LessThanOrEqual", CodeBinaryOperatorType.LessThanOrEqual },
			{ "op_GreaterThanOrEqual", CodeBinaryOperatorType.GreaterThanOrEqual },
		};

		/// <summary>
		/// Fore binary operators; IDiv shares Divide and IMod shares Modulus, and Xor, Is and As
		/// are absent, so Visit(BinarExpr) writes them as snippets.
		/// </summary>
		private static readonly Dictionary<Expr.BinaryOper, CodeBinaryOperatorType> binaryOperators = new Dictionary<Expr.BinaryOper, CodeBinaryOperatorType>
		{
			{ Expr.BinaryOper.Plus, CodeBinaryOperatorType.Add }, { Expr.BinaryOper.Minus, CodeBinaryOperatorType.Subtract },
			{ Expr.BinaryOper.Mul, CodeBinaryOperatorType.Multiply }, { Expr.BinaryOper.Div, CodeBinaryOperatorType.Divide },
			{ Expr.BinaryOper.IDiv, CodeBinaryOperatorType.Divide }, { Expr.BinaryOper.IMod, CodeBinaryOperatorType.Modulus },
			{ Expr.BinaryOper.And, CodeBinaryOperatorType.BitwiseAnd }, { Expr.BinaryOper.Cand, CodeBinaryOperatorType.BooleanAnd },
			{ Expr.BinaryOper.Or, CodeBinaryOperatorType.BitwiseOr }, { Expr.BinaryOper.Cor, CodeBinaryOperatorType.BooleanOr },
			{ Expr.BinaryOper.Equ, CodeBinaryOperatorType.ValueEquality }, { Expr.BinaryOper.Neq, CodeBinaryOperatorType.IdentityInequality },
			{ Expr.BinaryOper.LT, CodeBinaryOperatorType.LessThan }, { Expr.BinaryOper.GT, CodeBinaryOperatorType.GreaterThan },
			{ Expr.BinaryOper.Lte, CodeBinaryOperatorType.LessThanOrEqual }, { Expr.BinaryOper.Gte, CodeBinaryOperatorType.GreaterThanOrEqual },
		};

		#endregion

		#region Declarations

		public override void Visit(Program node)
		{
			foreach (CompileUnit compileUnit in node.CompileUnits)
			{
				foreach (NamespacesDecl ns in compileUnit.NamespacesList)
				{
					ns.Accept(this);
				}
			}
		}

		public override void Visit(NamespacesDecl node)
		{
			// Classes, interfaces, enums and delegates are added in that order, then child
			// namespaces recursively.
			foreach (ClassDecl cls in node.ClassList) AddType(cls, () => cls.Accept(this));
			foreach (InterfaceDecl intf in node.InterfaceList) AddType(intf, () => intf.Accept(this));
			foreach (EnumDecl en in node.EnumList) AddType(en, () => en.Accept(this));
			foreach (DelegateDecl dlg in node.DelegateList) AddType(dlg, () => dlg.Accept(this));
			foreach (NamespacesDecl child in node.ChildNamespaces) child.Accept(this);
		}

		/// <summary>
		/// A type goes into the namespace its full name gives; parts of one partial type share one
		/// declaration.
		/// </summary>
		private void AddType(TypeDeclObj decl, Action fill)
		{
			string fullName = decl.Name.ToString();
			if (!types.TryGetValue(fullName, out currentType))
			{
				IList<string> names = decl.Name.Names;
				// All but the last name part form the namespace: A.B.C goes into namespace A.B as
				// type C.
				string nsName = string.Join(".", names.Take(names.Count - 1));
				CodeNamespace ns = unit.Namespaces.Cast<CodeNamespace>().FirstOrDefault(n => n.Name == nsName);
				if (ns == null)
				{
					ns = new CodeNamespace(nsName);
					unit.Namespaces.Add(ns);
				}
				currentType = new CodeTypeDeclaration(names[names.Count - 1]);
				// A type is public when it says Public or has no modifiers at all; any other
				// modifier set makes it non-public.
				currentType.TypeAttributes = Has(decl.TotalModifers, Modifers.Public) || decl.TotalModifers == Modifers.None ? System.Reflection.TypeAttributes.Public : System.Reflection.TypeAttributes.NotPublic;
				if (Has(decl.TotalModifers, Modifers.Abstract)) currentType.TypeAttributes |= System.Reflection.TypeAttributes.Abstract;
				if (Has(decl.TotalModifers, Modifers.Final)) currentType.TypeAttributes |= System.Reflection.TypeAttributes.Sealed;
				AddAttributes(currentType.CustomAttributes, decl.Attributes);
				types[fullName] = currentType;
				ns.Types.Add(currentType);
			}
			// Runs on both paths, so a later part of a partial type adds its members to the
			// existing declaration.
			fill();
		}

		private void AddBaseTypes(IEnumerable<TypeDescriptor> bases)
		{
			foreach (TypeDescriptor td in bases)
			{
				// Object and ValueType are left implicit, and a base already listed, as when
				// partial parts repeat a base list, is added only once.
				if (!td.IsClrType(TypeManager.ObjectType) && !td.IsClrType(typeof(ValueType))
					&& !currentType.BaseTypes.Cast<CodeTypeReference>().Any(b => b.BaseType == Type(td).BaseType))
				{
					currentType.BaseTypes.Add(Type(td));
				}
			}
		}

		public override void Visit(ClassDecl node)
		{
			currentType.IsStruct = node.IsStruct;
			AddBaseTypes(node.BaseList);
			foreach (ConstDecl constDecl in node.ConstantList)
			{
				CodeMemberField field = new CodeMemberField(Type(constDecl.ConstValue.Descriptor), constDecl.Name.Text);
				field.Attributes = Access(constDecl.TotalModificators) | MemberAttributes.Const;
				field.InitExpression = new CodePrimitiveExpression(constDecl.ConstValue.ConstantValue);
				currentType.Members.Add(field);
			}
			// Event fields are skipped here, as events come from the event list.
			foreach (FieldDecl fieldDecl in node.FieldList.Where(f => !f.IsEvent))
			{
				VarDecl var = fieldDecl.FieldVar;
				CodeMemberField field = new CodeMemberField(Type(var.VarType), var.Name.Text);
				field.Attributes = Access(fieldDecl.TotalModificators) | (Has(fieldDecl.TotalModificators, Modifers.Shared) ? MemberAttributes.Static : 0);
				// A field gets an initializer from its Init expression, else an array with defined
				// bounds is created.
				if (var.Init != null || (var.VarType.IsArray() && var.VarType.IsArrayDefined()))
				{
					field.InitExpression = var.Init != null ? Gen(var.Init) : Default(var.VarType);
				}
				AddAttributes(field.CustomAttributes, fieldDecl.Attributes);
				currentType.Members.Add(field);
			}
			foreach (EventDecl eventDecl in node.EventList) eventDecl.Accept(this);
			foreach (PropertyDecl propertyDecl in node.PropertyList) propertyDecl.Accept(this);
			foreach (ConstructorDecl ctor in node.ConstructorList) ctor.Accept(this);
			// Methods tied to an event through BaseEvent are left out; the event member stands for
			// them.
			foreach (MethodDecl method in node.MethodList.Where(m => m.BaseEvent == null)) method.Accept(this);
		}

		public override void Visit(InterfaceDecl node)
		{
			currentType.IsInterface = true;
			// Clears the Abstract flag AddType may have set from the declared modifiers.
			currentType.TypeAttributes &= ~System.Reflection.TypeAttributes.Abstract;
			AddBaseTypes(node.BaseList);
			foreach (EventDecl eventDecl in node.EventList) eventDecl.Accept(this);
			foreach (PropertyDecl propertyDecl in node.PropertyList) propertyDecl.Accept(this);
			foreach (MethodDecl method in node.MethodList.Where(m => m.BaseEvent == null)) method.Accept(this);
		}

		public override void Visit(EnumDecl node)
		{
			currentType.IsEnum = true;
			// Only a .NET underlying type is written; otherwise C# uses its default.
			if (node.BaseClass != null && node.BaseClass.IsSystem)
			{
				currentType.BaseTypes.Add(Type(node.BaseClass));
			}
			foreach (EnumMembersDecl member in node.Members)
			{
				CodeMemberField field = new CodeMemberField(currentType.Name, member.Name.Text);
				if (member.ConstExpr != null)
				{
					// A folded constant is written as a literal; otherwise the expression is
					// generated.
					field.InitExpression = member.ConstExpr.ConstantValue != null ? new CodePrimitiveExpression(member.ConstExpr.ConstantValue) : Gen(member.ConstExpr);
				}
				AddAttributes(field.CustomAttributes, member.Attributes);
				currentType.Members.Add(field);
			}
		}

		public override void Visit(DelegateDecl node)
		{
			// The semantic pass also lists the delegate as a class, whose declaration is already
			// in place: the delegate declaration takes its place.
			CodeTypeDelegate dlg = new CodeTypeDelegate(currentType.Name);
			// The delegate keeps the name and visibility AddType gave the class declaration, and
			// takes its slot in the namespace.
			dlg.TypeAttributes = currentType.TypeAttributes;
			dlg.ReturnType = Type(node.RetType);
			AddParameters(dlg.Parameters, node.ParamsList);
			CodeNamespace ns = unit.Namespaces.Cast<CodeNamespace>().Last(n => n.Types.Contains(currentType));
			ns.Types[ns.Types.IndexOf(currentType)] = dlg;
			currentType = dlg;
		}

		public override void Visit(EventDecl node)
		{
			CodeMemberEvent ev = new CodeMemberEvent();
			ev.Name = node.Name.Text;
			ev.Type = Type(node.BaseType);
			// Interface members get no modifiers; events pass isVirtual, so they are never sealed.
			ev.Attributes = currentType.IsInterface ? 0 : Attributes(node.TotalModificators, true);
			AddAttributes(ev.CustomAttributes, node.Attributes);
			currentType.Members.Add(ev);
		}

		public override void Visit(PropertyDecl node)
		{
			CodeMemberProperty property = new CodeMemberProperty();
			// An indexed property becomes the C# indexer, whose CodeDom name is Item, with the
			// indexes as its parameters.
			property.Name = node.Indexers.Count > 0 ? "Item" : node.Name.Text;
			property.Type = Type(node.RetType);
			property.Attributes = currentType.IsInterface ? 0 : Attributes(node.TotalModificators, false);
			foreach (VarDecl index in node.Indexers)
			{
				property.Parameters.Add(new CodeParameterDeclarationExpression(Type(index.VarType), index.Name.Text));
			}
			// The accessors are declared from the Fore bodies, while statements come only from
			// accessor methods that have a body.
			property.HasGet = node.GetBody != null;
			property.HasSet = node.SetBody != null;
			if (node.GetMethod != null && node.GetMethod.FullBody.Body != null)
			{
				currentMethod = node.GetMethod;
				property.GetStatements.AddRange(Body(node.GetMethod));
			}
			if (node.SetMethod != null && node.SetMethod.FullBody.Body != null)
			{
				currentMethod = node.SetMethod;
				// The setter's value is its last parameter, after any indexes; it is cleared after
				// the body so other parameters are not mistaken for it.
				setterValue = node.SetMethod.Parameters[node.SetMethod.Parameters.Count - 1];
				property.SetStatements.AddRange(Body(node.SetMethod));
				setterValue = null;
			}
			AddAttributes(property.CustomAttributes, node.Attributes);
			currentType.Members.Add(property);
		}

		/// <summary>
		/// The method's locals, each starting at its type's default, then its body.
		/// </summary>
		private CodeStatementCollection Body(MethodBase method)
		{
			currentMethod = method;
			CodeStatementCollection body = new CodeStatementCollection();
			foreach (VarDecl local in method.LocalVariables)
			{
				// Every local is declared with its default first, so a local is assigned before
				// any read.
				body.Add(new CodeVariableDeclarationStatement(Type(local.VarType), local.Name.Text, Default(local.VarType)));
				Array items = local.VarType.ArrayInit == null ? null : local.VarType.ArrayInit.Expressions;
				// Default made the bounded array through Array.CreateInstance without its
				// initializer, so the elements are copied in: with bounds 1 to 3 and { a, b, c },
				// Array.Copy moves 3 elements from new T[] { a, b, c }.
				if (items != null && Bounded(local.VarType))
				{
					// The initializer's elements come from a C# array of the same shape.
					body.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(systemArray), "Copy",
						Snippet("new {0} {1}", new CodeTypeReference(Type(local.VarType.ArrayType), items.Rank), Initializer(items, new int[0])),
						new CodeVariableReferenceExpression(local.Name.Text), new CodePrimitiveExpression(items.Length)));
				}
				// The local's initializing assignment runs after the declaration, before the
				// method body.
				if (local.InitAssgn != null)
				{
					body.AddRange(Gen(local.InitAssgn));
				}
			}
			body.AddRange(Gen(method.FullBody.Body));
			return body;
		}

		public override void Visit(MethodDecl node)
		{
			CodeMemberMethod method = new CodeMemberMethod();
			method.Name = node.Name.Text;
			method.ReturnType = Type(node.RetType);
			// A method that implements interface methods is not sealed.
			method.Attributes = currentType.IsInterface ? 0 : Attributes(node.TotalModificators, node.ImplementMethods.Count > 0);
			AddParameters(method.Parameters, node.Parameters);
			AddAttributes(method.CustomAttributes, node.Attributes);
			// Interface methods and methods without a body get no statements.
			if (!currentType.IsInterface && node.FullBody.Body != null)
			{
				method.Statements.AddRange(Body(node));
			}
			currentType.Members.Add(method);
		}

		public override void Visit(ConstructorDecl node)
		{
			// A Shared constructor becomes the static type constructor, without parameters or
			// attributes.
			if (Has(node.TotalModificators, Modifers.Shared))
			{
				CodeTypeConstructor cctor = new CodeTypeConstructor();
				cctor.Statements.AddRange(Body(node));
				currentType.Members.Add(cctor);
				return;
			}
			// A later part of a partial type repeats the default constructor.
			if (node.Parameters.Count == 0 && currentType.Members.OfType<CodeConstructor>().Any(c => c.Parameters.Count == 0))
			{
				return;
			}
			CodeConstructor ctor = new CodeConstructor();
			ctor.Attributes = Access(node.TotalModificators);
			AddParameters(ctor.Parameters, node.Parameters);
			AddAttributes(ctor.CustomAttributes, node.Attributes);
			CodeStatementCollection body = Body(node);
			// Inherited Create(...) becomes the call of the base (or this type's) constructor.
			foreach (CodeStatement stmt in body)
			{
				CodeExpressionStatement call = stmt as CodeExpressionStatement;
				CodeMethodInvokeExpression invoke = call == null ? null : call.Expression as CodeMethodInvokeExpression;
				if (invoke != null && invoke.Method.MethodName == ".ctor")
				{
					(invoke.Method.TargetObject is CodeThisReferenceExpression ? ctor.ChainedConstructorArgs : ctor.BaseConstructorArgs).AddRange(invoke.Parameters);
					body.Remove(stmt);
					break;
				}
			}
			ctor.Statements.AddRange(body);
			currentType.Members.Add(ctor);
		}

		#endregion

		#region Statements

		public override void Visit(BlockStmt node)
		{
			foreach (Statement stmt in node.Opers)
			{
				stmt.Accept(this);
			}
		}

		public override void Visit(AssignStmt node)
		{
			// A bounded element is set through System.Array.SetValue, whose value comes before the
			// indexes.
			ArrayAccessExpr element = node.LValue as ArrayAccessExpr;
			if (element != null && Bounded(element.ArrExpr.Descriptor))
			{
				statements.Add(new CodeMethodInvokeExpression(Gen(element.ArrExpr), "SetValue", new[] { Gen(node.RValue) }.Concat(Arguments(element.Index)).ToArray()));
			}
			else if (node.OP == Expr.AssignOP.Assign)
			{
				statements.Add(new CodeAssignStatement(Gen(node.LValue), Gen(node.RValue)));
			}
			else
			{
				// CodeDom has no compound assignment, so it becomes a snippet; PlusEqu gives +=,
				// and any other compound operator gives -=.
				statements.Add(new CodeExpressionStatement(Snippet(node.OP == Expr.AssignOP.PlusEqu ? "{0} += {1}" : "{0} -= {1}", Gen(node.LValue), Gen(node.RValue))));
			}
		}

		public override void Visit(ExprStmt node)
		{
			CallExpr call = node.LValue as CallExpr;
			string name = call != null && call.Method != null ? call.Method.Name.ToString() : "";
			// A setter call becomes an assignment: the last argument is the value, and the earlier
			// ones are indexes, so set_Item(i, v) becomes target[i] = v.
			if (call != null && call.IsPropertyAccessor && name.StartsWith("set_", StringComparison.OrdinalIgnoreCase))
			{
				int last = call.Parametres.EList.Count - 1;
				statements.Add(new CodeAssignStatement(Property(call, name.Substring(4), call.Parametres.EList.Take(last)), Gen(call.Parametres.EList[last])));
			}
			else if (call != null && call.IsEventHandler && (name.StartsWith("add_") || name.StartsWith("remove_")))
			{
				CodeExpression target = call.Method.IsShared() ? TypeExpr(call.Method.DeclaringType) : Gen(Receiver(call));
				string op = name.StartsWith("add_") ? "+=" : "-=";
				statements.Add(new CodeExpressionStatement(Snippet("{0}.{1} " + op + " {2}", target, name.Substring(name.IndexOf('_') + 1), Gen(call.Parametres.EList[0]))));
			}
			else
			{
				statements.Add(new CodeExpressionStatement(Gen(node.LValue)));
			}
		}

		public override void Visit(EmptyStatement node)
		{
		}

		public override void Visit(IfStmt node)
		{
			statements.Add(new CodeConditionStatement(Gen(node.Expr), Block(node.ThenStmt), Block(node.ElseStmt)));
		}

		public override void Visit(SwitchStmt node)
		{
			// Each case label was resolved to a Boolean test; the cases become an If chain.
			CodeStatementCollection target = statements;
			// Each case nests in the previous case's else branch, so the first true label wins;
			// only the first expression of each label is tested.
			foreach (CaseStmt c in node.CaseStatements)
			{
				CodeConditionStatement test = new CodeConditionStatement(Gen(c.Label.EList[0]), Block(c.CaseBlock));
				target.Add(test);
				target = test.FalseStatements;
			}
			// The Else block closes the chain, and a missing one yields nothing.
			target.AddRange(Block(node.ElseBlock));
		}

		public override void Visit(ForStmt node)
		{
			// The loop runs with a true condition: each pass runs PreEndCondStatement, leaves when
			// EndExpr is false, then runs the body; only the first statement made from the start
			// and step statements is used.
			CodeStatementCollection body = Gen(node.PreEndCondStatement);
			body.Add(new CodeConditionStatement(new CodeBinaryOperatorExpression(Gen(node.EndExpr), CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(false)), new CodeSnippetStatement("break;")));
			body.AddRange(Gen(node.Body));
			statements.Add(new CodeIterationStatement(Gen(node.StartStmt)[0], new CodePrimitiveExpression(true), Gen(node.StepStmt)[0], body.Cast<CodeStatement>().ToArray()));
		}

		public override void Visit(WhileStmt node)
		{
			// Same shape as For, with empty init and increment, which renders as a for loop with
			// neither.
			CodeStatementCollection body = Gen(node.PreBoolStatement);
			body.Add(new CodeConditionStatement(new CodeBinaryOperatorExpression(Gen(node.BoolExpr), CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(false)), new CodeSnippetStatement("break;")));
			body.AddRange(Gen(node.Body));
			statements.Add(new CodeIterationStatement(new CodeSnippetStatement(""), new CodePrimitiveExpression(true), new CodeSnippetStatement(""), body.Cast<CodeStatement>().ToArray()));
		}

		public override void Visit(RepeatStmt node)
		{
			CodeStatementCollection body = Gen(node.Body);
			// PreBoolStatement runs after the body and before each test, and the do-while repeats
			// while the condition is false, as Repeat stops once it holds.
			body.AddRange(Gen(node.PreBoolStatement));
			statements.Add(new CodeSnippetStatement("do " + Text(body.Cast<CodeStatement>().ToArray()) + " while (!(" + Text(Gen(node.BoolExpr)) + "));"));
		}

		public override void Visit(ForEachStmt node)
		{
			string enumerator = NewTemp();
			CodeVariableReferenceExpression e = new CodeVariableReferenceExpression(enumerator);
			CodeStatementCollection body = new CodeStatementCollection();
			// Each pass assigns the enumerator's Current, cast to the loop variable's type, to the
			// existing loop variable before the body runs.
			body.Add(new CodeAssignStatement(Gen(node.IdExpr), new CodeCastExpression(Type(node.IdExpr.Descriptor), new CodePropertyReferenceExpression(e, "Current"))));
			body.AddRange(Gen(node.Body));
			// The collection is cast to IEnumerable and walked through a temporary IEnumerator, as
			// in a for loop of MoveNext.
			CodeExpression collection = new CodeCastExpression(typeof(IEnumerable), Gen(node.InExpr));
			statements.Add(new CodeIterationStatement(
				new CodeVariableDeclarationStatement(typeof(IEnumerator), enumerator, new CodeMethodInvokeExpression(collection, "GetEnumerator")),
				new CodeMethodInvokeExpression(e, "MoveNext"), new CodeSnippetStatement(""), body.Cast<CodeStatement>().ToArray()));
		}

		public override void Visit(BreakStmt node)
		{
			// CodeDom has no break or continue statement, so they are written as snippets.
			statements.Add(new CodeSnippetStatement("break;"));
		}

		public override void Visit(ContinueStmt node)
		{
			statements.Add(new CodeSnippetStatement("continue;"));
		}

		public override void Visit(ReturnStmt node)
		{
			// A NullExpr returned from a constructor or a void method stands for no value and
			// becomes a bare return; the constructor test comes first, so RetType is only read for
			// methods.
			bool hasValue = node.RetExpr != null && !(node.RetExpr is NullExpr && (currentMethod is ConstructorDecl || currentMethod.RetType.IsClrType(TypeManager.VoidType)));
			statements.Add(hasValue ? new CodeMethodReturnStatement(Gen(node.RetExpr)) : new CodeMethodReturnStatement());
		}

		public override void Visit(RaiseStmt node)
		{
			// Raise without an expression rethrows the current exception.
			statements.Add(node.RaiseExpr == null ? new CodeThrowExceptionStatement() : new CodeThrowExceptionStatement(Gen(node.RaiseExpr)));
		}

		public override void Visit(TryStmt node)
		{
			// Catch clauses keep this order, as C# tries them in order: the simple handler or the
			// On clauses catch first, then the Else handler catches any other exception.
			CodeTryCatchFinallyStatement tryStmt = new CodeTryCatchFinallyStatement(Block(node.TryBlock), new CodeCatchClause[0], Block(node.FinallyBlock));
			ExceptSimple simple = node.ExceptBlock as ExceptSimple;
			ExceptSpecific specific = node.ExceptBlock as ExceptSpecific;
			if (simple != null)
			{
				tryStmt.CatchClauses.Add(new CodeCatchClause(NewTemp(), new CodeTypeReference(typeof(Exception)), Block(simple.Body)));
			}
			if (specific != null)
			{
				foreach (ExceptOnClause clause in specific.ExceptOnList)
				{
					// A clause without a variable gets a fresh temporary name.
					tryStmt.CatchClauses.Add(new CodeCatchClause(clause.Var != null ? clause.Var.Name.Text : NewTemp(), Type(clause.Type), Block(clause.Stmt)));
				}
				if (specific.ElseStmt != null)
				{
					tryStmt.CatchClauses.Add(new CodeCatchClause(NewTemp(), new CodeTypeReference(typeof(Exception)), Block(specific.ElseStmt)));
				}
			}
			statements.Add(tryStmt);
		}

		public override void Visit(UsingStmt node)
		{
			// The using variable is an existing local, referred to by its declared spelling.
			CodeVariableReferenceExpression local = new CodeVariableReferenceExpression(LocalName(node.Id.Text));
			statements.Add(new CodeAssignStatement(local, Gen(node.UsingExpr)));
			CodeStatement dispose = new CodeConditionStatement(
				new CodeBinaryOperatorExpression(local, CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)),
				new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeCastExpression(typeof(IDisposable), local), "Dispose")));
			statements.Add(new CodeTryCatchFinallyStatement(Block(node.Body), new CodeCatchClause[0], new[] { dispose }));
		}

		#endregion

		#region Expressions

		/// <summary>
		/// Literals become primitive expressions holding their constant value.
		/// </summary>
		public override void Visit(IntLiter node) { result = new CodePrimitiveExpression(node.ConstantValue); }
		public override void Visit(StringLiter node) { result = new CodePrimitiveExpression(node.ConstantValue); }
		public override void Visit(CharLiter node) { result = new CodePrimitiveExpression(node.ConstantValue); }
		public override void Visit(BoolLiter node) { result = new CodePrimitiveExpression(node.ConstantValue); }
		public override void Visit(DoubleLiter node) { result = new CodePrimitiveExpression(node.ConstantValue); }
		public override void Visit(DecimalLiter node) { result = new CodePrimitiveExpression(node.ConstantValue); }
		public override void Visit(NullExpr node) { result = new CodePrimitiveExpression(null); }
		public override void Visit(SelfExpr node) { result = new CodeThisReferenceExpression(); }
		public override void Visit(TypeAccessExpr node) { result = TypeExpr(node.Descriptor); }

		public override void Visit(LocalAccessExpr node)
		{
			// A local is named as the Fore local was declared.
			result = new CodeVariableReferenceExpression(node.LocalDescriptor.ForeLocal.Name.Text);
		}

		public override void Visit(ParamAccessExpr node)
		{
			Param param = node.ParamDescriptor.Param;
			// The setter's value parameter becomes the C# value keyword, any other parameter an
			// argument reference.
			result = param == setterValue ? (CodeExpression)new CodePropertySetValueReferenceExpression() : new CodeArgumentReferenceExpression(param.ParamName.Text);
		}

		public override void Visit(ConstAccessExpr node)
		{
			// The node's own folded value is used, else the constant descriptor's.
			result = new CodePrimitiveExpression(node.ConstantValue ?? node.ConstDescriptor.ConstantValue);
		}

		public override void Visit(FieldAccessExpr node)
		{
			FieldDescriptor field = node.FieldDescriptor;
			// An enum literal is always qualified by its enum type.
			if (field.IsEnumLiteral())
			{
				result = new CodeFieldReferenceExpression(TypeExpr(field.EnumMember.TypeDescriptor), field.EnumMember.Name.Text);
				return;
			}
			// A shared field or one with no receiver is qualified by its declaring type; a field
			// of this program uses its declared Fore name.
			CodeExpression target = field.IsShared() || node.Left == null ? TypeExpr(field.DeclaringType) : Gen(node.Left);
			result = new CodeFieldReferenceExpression(target, field.IsInternal ? field.ForeField.FieldVar.Name.Text : field.Name.ToString());
		}

		public override void Visit(StaticFieldAccessExpr node)
		{
			Visit((FieldAccessExpr)node);
		}

		public override void Visit(PropertyAccessExpr node)
		{
			PropertyDescriptor prop = node.PropDesc;
			// A static access or one through a type expression is qualified by the declaring type;
			// with indexes the property becomes an indexer access and its name is dropped.
			CodeExpression target = node.Left == null || node.Left is TypeAccessExpr ? TypeExpr(prop.DeclaringType) : Gen(node.Left);
			result = node.Index != null && node.Index.EList.Count > 0
				? (CodeExpression)new CodeIndexerExpression(target, Arguments(node.Index))
				: new CodePropertyReferenceExpression(target, prop.Name.ToString());
		}

		private static Expr Receiver(CallExpr node)
		{
			// A call through a method group has its receiver on the group.
			return node.Left is MethodGroup ? ((MethodGroup)node.Left).Left : node.Left;
		}

		private CodeExpression Property(CallExpr call, string name, IEnumerable<Expr> indexes)
		{
			Expr left = Receiver(call);
			// A shared accessor, or one without a receiver or through a type, is qualified by the
			// declaring type; with indexes it becomes an indexer.
			CodeExpression target = call.Method.IsShared() || left == null || left is TypeAccessExpr ? TypeExpr(call.Method.DeclaringType) : Gen(left);
			CodeExpression[] args = indexes.Select(Gen).ToArray();
			return args.Length > 0 ? (CodeExpression)new CodeIndexerExpression(target, args) : new CodePropertyReferenceExpression(target, name);
		}

		public override void Visit(CallExpr node)
		{
			if (node.Method == null)
			{
				// Inherited Create(...): picked up by the constructor as its base call.
				bool own = node.Constructor != null && node.Constructor.DeclaringType.Equals(((ConstructorDecl)currentMethod).DeclaringType);
				result = new CodeMethodInvokeExpression(own ? new CodeThisReferenceExpression() : (CodeExpression)new CodeBaseReferenceExpression(), ".ctor", Arguments(node.Parametres));
				return;
			}
			string name = node.Method.Name.ToString();
			// A getter call reads the property, with its arguments as indexes.
			if (node.IsPropertyAccessor && name.StartsWith("get_", StringComparison.OrdinalIgnoreCase))
			{
				result = Property(node, name.Substring(4), node.Parametres.EList);
				return;
			}
			CodeBinaryOperatorType op;
			// A system operator method maps back to its C# operator: op_Addition on decimal
			// becomes a + b.
			if (node.Method.IsSystem && node.Method.ClrMethod.IsSpecialName && operatorMethods.TryGetValue(name, out op))
			{
				result = new CodeBinaryOperatorExpression(Gen(node.Parametres.EList[0]), op, Gen(node.Parametres.EList[1]));
				return;
			}
			if (name == "op_Explicit" || name == "op_Implicit")
			{
				// Conversion operators become a cast to the call's result type.
				result = new CodeCastExpression(Type(node.Descriptor), Gen(node.Parametres.EList[0]));
				return;
			}
			if (name == "op_UnaryNegation")
			{
				// CodeDom has no unary minus, so it is written as a snippet.
				result = Snippet("(-{0})", Gen(node.Parametres.EList[0]));
				return;
			}
			Expr left = Receiver(node);
			CodeExpression target;
			// An inherited call goes to base; a shared call, one without a receiver or one through
			// a type is qualified by the declaring type.
			if (node.IsInherited || (node.Left is MethodGroup && ((MethodGroup)node.Left).IsInherited))
				target = new CodeBaseReferenceExpression();
			else if (node.Method.IsShared() || left == null || left is TypeAccessExpr)
				target = TypeExpr(node.Method.DeclaringType);
			else
				target = Gen(left);
			result = new CodeMethodInvokeExpression(target, name, Arguments(node.Parametres));
		}

		public override void Visit(StaticCallExpr node)
		{
			Visit((CallExpr)node);
		}

		public override void Visit(NewExpr node)
		{
			// Creating Array with defined bounds builds the array from its rank and initializer.
			if (node.ObjectType.IsClrType(TypeManager.ArrayType) && node.ObjectType.IsArrayDefined())
			{
				result = NewArray(node.ObjectType, node.ArrayInit);
			}
			else if (node.Descriptor.IsDelegate() && node.Parameters.EList.Count == 2 && node.Parameters.EList[1] is MethodPtrExpr)
			{
				MethodDescriptor method = ((MethodPtrExpr)node.Parameters.EList[1]).Method;
				CodeExpression target = method.IsShared() ? TypeExpr(method.DeclaringType) : Gen(node.Parameters.EList[0]);
				result = new CodeDelegateCreateExpression(Type(node.Descriptor), target, method.Name.ToString());
			}
			else
			{
				result = new CodeObjectCreateExpression(Type(node.ObjectType), Arguments(node.Parameters));
			}
		}

		public override void Visit(BinarExpr node)
		{
			CodeBinaryOperatorType op;
			if (binaryOperators.TryGetValue(node.OP, out op))
				result = new CodeBinaryOperatorExpression(Gen(node.Left), op, Gen(node.Right));
			else if (node.OP == Expr.BinaryOper.Xor)
				result = Snippet("({0} ^ {1})", Gen(node.Left), Gen(node.Right));
			else
				result = Snippet(node.OP == Expr.BinaryOper.Is ? "({0} is {1})" : "({0} as {1})", Gen(node.Left), Type(node.Right.Descriptor));
		}

		public override void Visit(AsIsExpr node)
		{
			result = Snippet(node.IsIsExpr ? "({0} is {1})" : "({0} as {1})", Gen(node.Left), Type(node.TargetType.Descriptor));
		}

		public override void Visit(UnarExpr node)
		{
			CodeExpression operand = Gen(node.Left);
			if (node.OP == Expr.UnaryOP.Not)
				result = new CodeBinaryOperatorExpression(operand, CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(false));
			else if (node.OP == Expr.UnaryOP.Negate)
				result = new CodeCastExpression(Type(node.Descriptor), Snippet("(-{0})", operand));
			else
				result = operand;
		}

		public override void Visit(TernarExpr node)
		{
			result = Snippet("({0} ? {1} : {2})", Gen(node.BoolOper), Gen(node.ThenOper), Gen(node.ElseOper));
		}

		public override void Visit(ArrayAccessExpr node)
		{
			// A bounded array reads through System.Array.GetValue, which returns object, so the
			// element is cast to its type.
			result = Bounded(node.ArrExpr.Descriptor)
				? (CodeExpression)new CodeCastExpression(Type(node.Descriptor), new CodeMethodInvokeExpression(Gen(node.ArrExpr), "GetValue", Arguments(node.Index)))
				: new CodeArrayIndexerExpression(Gen(node.ArrExpr), Arguments(node.Index));
		}

		/// <summary>
		/// These casts change nothing in C#, so only the inner expression is written.
		/// </summary>
		public override void Visit(EmptyCast node) { result = Gen(node.Expression); }
		public override void Visit(UnreferenceValueTypeCast node) { result = Gen(node.Expression); }
		public override void Visit(OPCodeCast node) { result = new CodeCastExpression(Type(node.Descriptor), Gen(node.Expression)); }
		public override void Visit(TypeCast node) { result = new CodeCastExpression(Type(node.Descriptor), Gen(node.Expression)); }
		public override void Visit(ToDecimalCast node) { result = new CodeCastExpression(typeof(decimal), Gen(node.Expression)); }

		public override void Visit(ArrayCast node)
		{
			// The array goes through ForeUtils.CastArray with the target element type, and the
			// result is cast to the target array type.
			result = new CodeCastExpression(Type(node.Descriptor), new CodeMethodInvokeExpression(
				new CodeTypeReferenceExpression(new CodeTypeReference("Fore.Compiler.ForeUtils", CodeTypeReferenceOptions.GlobalReference)), "CastArray",
				Gen(node.Expression), new CodeTypeOfExpression(Type(node.Descriptor.ArrayType))));
		}

		public override void Visit(MethodGroup node)
		{
			// A method group refers to its first method's name; with no receiver the target is
			// null.
			result = new CodeMethodReferenceExpression(node.Left == null ? null : Gen(node.Left), node.Methods[0].Name.ToString());
		}

		#endregion
	}
}
