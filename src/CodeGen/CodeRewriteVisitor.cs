/*
 * Rewrites a parsed program in place so that certain subexpressions are computed into
 * compiler-made locals before the statement that uses them. The walk runs from Program through
 * namespaces, types and members into method bodies, and ExtractStatementsFromExpr is applied to
 * each expression slot. A new expression for a type other than SYSTEM.ARRAY, and a value-type
 * receiver of a call that has no storage of its own, are replaced by access to a fresh local, and
 * an assignment to that local is appended to newStatements. Visit(BlockStmt) then puts those
 * statements in front of the statement that produced them. Loop conditions, ternary branches and
 * variable initializers keep their own lists on the node instead. Temporaries are gathered in
 * newTempStorage and prepended to the method's locals.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
#endregion
namespace Dorlalix.Fore.CodeGen
{
	/*
	 * Переписывает выражения, требующие предварительного выполнения выражений
	 * перед их выполнением.
	 * Ex. b=5,2 a = (b!=10) ? (b + 10) : (b - 10) => (pre - tempb = b!=10)
	 *												  (pre - tempb + 10)
	 *												  a = (b!=10) ? result : (b - 10);
	 */
	public class CodeRewriteVisitor : AbstractAstVisitor
	{
		/// <summary>
		/// Set by Visit(Program) to the root being rewritten.
		/// </summary>
		Program rootNode = null;
		/// <summary>
		/// Points to the method or constructor whose body is being rewritten. It is set on entry to
		/// each MethodDecl or ConstructorDecl.
		/// </summary>
		Dorlalix.Fore.Ast.MethodBase currentMethod = null;
		/// <summary>
		/// Kept from the constructor. The extraction helpers consult the static flag
		/// CompilationInfo.isUtilCall rather than this instance.
		/// </summary>
		CompilationInfo compilationInfo;
		//Каждый оператор может содержать под-операторы,
		//нужные для его работы, заносим эти под-операторы внутрь
		//данного массива, а затем вся эта кучка операторов
		//заносится блочный оператор и присваивается обьекту newStatements
		IList<Statement> newStatements = null;
		/// <summary>
		/// Temporaries created for the member being rewritten. Visit(MethodDecl) and
		/// Visit(ConstructorDecl) give it a fresh list before any body is visited, and the
		/// extraction helpers add to whatever list is current.
		/// </summary>
		IList<VarDecl> newTempStorage = null;
		/// <summary>
		/// Appended to temporary names so that they differ within a member. Visit(MethodDecl)
		/// resets it to zero; Visit(ConstructorDecl) does not.
		/// </summary>
		int newTempStorageCounter = 0;

		public CodeRewriteVisitor(CompilationInfo compilationInfo)
			: base()
		{
			this.compilationInfo = compilationInfo;
		}

		#region Program AST

		/// <summary>
		/// Entry point of the rewrite. Everything below is reached from here.
		/// </summary>
		public override void Visit(Program node)
		{
			rootNode = node;
			foreach (CompileUnit unit in node.CompileUnits)
				unit.Accept(this);
		}

		public override void Visit(CompileUnit node)
		{
			foreach (NamespacesDecl ns in node.NamespacesList)
				ns.Accept(this);
			
		}

		/// <summary>
		/// Interfaces, enums and delegates are visited as well as classes. The Visit(EnumDecl) and
		/// Visit(DelegateDecl) overrides are empty, so only classes and interfaces reach method
		/// bodies.
		/// </summary>
		public override void Visit(NamespacesDecl node)
		{
			foreach (ClassDecl clsDecl in node.ClassList)
				clsDecl.Accept(this);
			foreach (InterfaceDecl intDecl in node.InterfaceList)
				intDecl.Accept(this);
			foreach (EnumDecl enumDecl in node.EnumList)
				enumDecl.Accept(this);
			foreach (DelegateDecl delDecl in node.DelegateList)
				delDecl.Accept(this);
			foreach (NamespacesDecl ns in node.ChildNamespaces)
				ns.Accept(this);
		}

		#region Type AST

		/// <summary>
		/// Constants, events and fields have empty overrides here. The work is therefore done in
		/// properties, constructors and methods.
		/// </summary>
		public override void Visit(ClassDecl node)
		{			
			foreach (ConstDecl constDecl in node.ConstantList)
				constDecl.Accept(this);			
			foreach (PropertyDecl propDecl in node.PropertyList)
				propDecl.Accept(this);			
			foreach (EventDecl eventDecl in node.EventList)
				eventDecl.Accept(this);
			foreach (FieldDecl fieldDecl in node.FieldList)
				fieldDecl.Accept(this);			
			foreach (ConstructorDecl ConstrDecl in node.ConstructorList)
				ConstrDecl.Accept(this);			
			foreach (MethodDecl methodDecl in node.MethodList)
				methodDecl.Accept(this);
		}

		public override void Visit(InterfaceDecl node)
		{
			foreach (MethodDecl methodDecl in node.MethodList)
				methodDecl.Accept(this);
			foreach (PropertyDecl propDecl in node.PropertyList)
				propDecl.Accept(this);
			foreach (EventDecl eventDecl in node.EventList)
				eventDecl.Accept(this);
		}

		#endregion

		#endregion

		#region Statement AST

		/// <summary>
		/// Gives each statement its own fresh newStatements list and visits it. If the statement
		/// hoisted anything, it is replaced by a new block that holds the hoisted statements first
		/// and the statement itself last. Example: for opers [S1, S2], where S2 contains new P()
		/// and the counter is 0, the result is [S1, Block{P$0 := new P(); S2}]. The outer list is
		/// saved and restored, so nested blocks do not overwrite the list of an enclosing
		/// statement.
		/// </summary>
		public override void Visit(BlockStmt node)
		{
			IList<Statement> previousStatements = newStatements;
			IList<Statement> currStatements = new List<Statement>();
			foreach (Statement oper in node.Opers)
			{
				newStatements = new List<Statement>();
				oper.Accept(this);
				if (newStatements.Count > 0)
				{
					// Added after the hoisted assignments, so each temporary is assigned before
					// the original statement reads it.
					newStatements.Add(oper);
					BlockStmt newBlockStmt;
					// MarkOnlyStart, together with StartLocacation taken from the original
					// statement, gives the wrapper block the start position of the statement it
					// wraps.
					newBlockStmt = new BlockStmt(newStatements, BlockStmt.MarkOptionsEnum.MarkOnlyStart);
					newBlockStmt.StartLocacation = oper.Location;
					currStatements.Add(newBlockStmt);
				}
				else
					currStatements.Add(oper);
			}
			node.Opers = currStatements;
			newStatements = previousStatements;
		}

		public override void Visit(TryStmt node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			node.TryBlock.Accept(this);
			if (node.ExceptBlock != null)
				node.ExceptBlock.Accept(this);
			if (node.FinallyBlock != null)
				node.FinallyBlock.Accept(this);
		}

		#region Conditional and iteration operators.

		/// <summary>
		/// Statements hoisted from the condition are collected in a private list and stored on the
		/// node as PreBoolStatement, rather than being placed before the loop in the enclosing
		/// block. The body is visited only after the enclosing list is restored.
		/// </summary>
		public override void Visit(WhileStmt node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			IList<Statement> previousStatements = newStatements;
			newStatements = new List<Statement>();
			node.BoolExpr = ExtractStatementsFromExpr(node.BoolExpr);
			node.PreBoolStatement = new BlockStmt(newStatements, BlockStmt.MarkOptionsEnum.MarkNothing);
			newStatements = previousStatements;
			node.Body.Accept(this);
		}

		public override void Visit(RepeatStmt node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			IList<Statement> previousStatements = newStatements;
			newStatements = new List<Statement>();
			node.BoolExpr = ExtractStatementsFromExpr(node.BoolExpr);
			node.PreBoolStatement = new BlockStmt(newStatements, BlockStmt.MarkOptionsEnum.MarkNothing);
			newStatements = previousStatements;
			node.Body.Accept(this);
		}

		/// <summary>
		/// StartStmt is visited with the enclosing list still current. The end condition gets its
		/// own PreEndCondStatement. After the list is restored, statements hoisted from Step go
		/// into the enclosing list, next to those from StartStmt.
		/// </summary>
		public override void Visit(ForStmt node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			node.StartStmt.Accept(this);
			IList<Statement> previousStatements = newStatements;
			newStatements = new List<Statement>();
			node.EndExpr = ExtractStatementsFromExpr(node.EndExpr);
			node.PreEndCondStatement = new BlockStmt(newStatements, BlockStmt.MarkOptionsEnum.MarkNothing);
			newStatements = previousStatements;
			node.Step = ExtractStatementsFromExpr(node.Step);
			node.Body.Accept(this);
		}

		public override void Visit(ForEachStmt node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			// The collection expression is hoisted into the enclosing list, ahead of the whole
			// loop.
			node.InExpr = ExtractStatementsFromExpr(node.InExpr);
			node.Body.Accept(this);
		}

		public override void Visit(IfStmt node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			// Statements hoisted from the condition go into the enclosing list. The enclosing
			// Visit(BlockStmt) places them before the if statement as a whole.
			node.Expr = ExtractStatementsFromExpr(node.Expr);
			if (node.ThenStmt != null)
				node.ThenStmt.Accept(this);
			if (node.ElseStmt != null)
				node.ElseStmt.Accept(this);
		}

		/// <summary>
		/// Each case label expression is extracted into the enclosing list. Case blocks and the
		/// else block are visited only when they have an Opers list.
		/// </summary>
		public override void Visit(SwitchStmt node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			if (node.CaseStatements != null)
			{
				for (int i = 0; i < node.CaseStatements.Count; i++)
				{
					if (node.CaseStatements[i].Label.EList != null)
					{
						for (int j = 0; j < node.CaseStatements[i].Label.EList.Count; j++)
							node.CaseStatements[i].Label.EList[j] = ExtractStatementsFromExpr(node.CaseStatements[i].Label.EList[j]);
					}
					if (node.CaseStatements[i].CaseBlock != null && node.CaseStatements[i].CaseBlock.Opers != null)
						node.CaseStatements[i].CaseBlock.Accept(this);
				}
				if (node.ElseBlock != null && node.ElseBlock.Opers != null)
					node.ElseBlock.Accept(this);
			}
		}

		#endregion

		#region Exception handling statements

		public override void Visit(ExceptSimple node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			if (node.Body != null)
				node.Body.Accept(this);
		}

		public override void Visit(ExceptSpecific node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			foreach (ExceptOnClause clause in node.ExceptOnList)
				clause.Accept(this);
			if (node.ElseStmt != null)
				node.ElseStmt.Accept(this);
		}

		public override void Visit(UsingStmt node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			node.UsingExpr = ExtractStatementsFromExpr(node.UsingExpr);
			if (node.Body != null)
				node.Body.Accept(this);
		}

		/// <summary>
		/// Only checks for null. Clause bodies are not visited by this overload.
		/// </summary>
		public override void Visit(ExceptOnClause node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
		}

		#endregion

		#endregion

		#region Member AST

		#region MethodDecl

		/// <summary>
		/// Parameters are visited first, then the locals. Visiting a local builds its
		/// PreInitStatement, so a temporary made by its initializer belongs to that
		/// PreInitStatement and to newTempStorage. The body is visited next. Finally LocalVariables
		/// becomes the temporaries followed by the original locals, for example [x] becomes [A$0,
		/// x].
		/// </summary>
		public override void Visit(MethodDecl node)
		{
			currentMethod = node;
			newTempStorageCounter = 0;
			foreach (Param param in node.Parameters)
			{
				param.Accept(this);
			}
			newTempStorage = new List<VarDecl>();
			foreach (VarDecl var in node.LocalVariables)
			{
				var.Accept(this);
			}
			// A method without a body leaves FullBody.Body null and is skipped.
			if (node.FullBody.Body != null)
				node.FullBody.Body.Accept(this);
			foreach (VarDecl temp in node.LocalVariables)
			{
				newTempStorage.Add(temp);
			}
			node.LocalVariables = newTempStorage;
		}

		public override void Visit(ConstructorDecl node)
		{
			currentMethod = node;
			foreach (Param param in node.Parameters)
			{
				param.Accept(this);
			}
			newTempStorage = new List<VarDecl>();
			foreach (VarDecl var in node.LocalVariables)
			{
				var.Accept(this);
			}
			if (node.FullBody.Body != null)
				node.FullBody.Body.Accept(this);
			foreach (VarDecl temp in node.LocalVariables)
			{
				newTempStorage.Add(temp);
			}
			node.LocalVariables = newTempStorage;
		}

		public override void Visit(Param node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
		}

		#endregion

		#region Declarating statement

		/// <summary>
		/// Collects the statements hoisted from the initializer assignment and from the array
		/// initializer into a private list. They become PreInitStatement, which is built with
		/// BlockStmt's one-argument constructor. The enclosing list is restored afterwards, so
		/// nothing from a declaration leaks into the surrounding block.
		/// </summary>
		public override void Visit(VarDecl node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			IList<Statement> previousStatements = newStatements;
			IList<Statement> currStatements = new List<Statement>();
			newStatements = new List<Statement>();
			if (node.InitAssgn != null)
				node.InitAssgn.Accept(this);
			// ExtractStatementsFromExpr returns the same object for an ArrayInitializerExpr,
			// because neither helper replaces that node type. The cast therefore keeps it, and
			// null stays null.
			node.VarType.ArrayInit = ExtractStatementsFromExpr(node.VarType.ArrayInit) as ArrayInitializerExpr;
			foreach (Statement oper in newStatements)
			{
				currStatements.Add(oper);
			}
			node.PreInitStatement = new BlockStmt(currStatements);
			newStatements = previousStatements;
		}

		public override void Visit(ArrayDecl node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
		}

		#endregion

		#region Complex declaration statement

		public override void Visit(DelegateDecl node)
		{
		}

		public override void Visit(EnumDecl node)
		{
		}

		public override void Visit(EnumMembersDecl node)
		{
		}

		public override void Visit(ConstDecl node)
		{
		}

		/// <summary>
		/// Only accessors marked IsPropertyInside are visited.
		/// </summary>
		public override void Visit(PropertyDecl node)
		{
			if (node.GetMethod != null && node.GetMethod.IsPropertyInside)
				node.GetMethod.Accept(this);
			if (node.SetMethod != null && node.SetMethod.IsPropertyInside)
				node.SetMethod.Accept(this);
		}

		public override void Visit(EventDecl node)
		{
		}

		public override void Visit(FieldDecl node)
		{
		}

		#endregion

		#region Assignment operation

		public override void Visit(AssignStmt node)
		{
			// The right side is extracted before the left. Statements hoisted from the value
			// therefore come before those from the target.
			node.RValue = ExtractStatementsFromExpr(node.RValue);
			node.LValue = ExtractStatementsFromExpr(node.LValue);
		}

		/// <summary>
		/// When a bare new expression used as a statement was replaced by a temporary access,
		/// LValue is cleared. The construction then happens only in the hoisted assignment, and the
		/// statement itself carries no expression.
		/// </summary>
		public override void Visit(ExprStmt node)
		{
			Expr oldLValue = node.LValue;
			node.LValue = ExtractStatementsFromExpr(node.LValue);
			if (oldLValue != node.LValue && oldLValue is NewExpr && node.LValue is LocalAccessExpr)
				node.LValue = null;
		}

		public override void Visit(RaiseStmt node)
		{
			node.RaiseExpr = ExtractStatementsFromExpr(node.RaiseExpr);
		}

		public override void Visit(ReturnStmt node)
		{
			node.RetExpr = ExtractStatementsFromExpr(node.RetExpr);
		}
		#endregion

		#endregion

		#region Expressions AST

		/// <summary>
		/// Replaces a NewExpr whose type name is not SYSTEM.ARRAY, outside utility calls, with a
		/// temporary. Example: type A.B with the counter at 3 gives local A$B$3, appends A$B$3 :=
		/// new A.B(...) to newStatements, and returns the access to A$B$3. Any other expression,
		/// and null, are returned unchanged. newTempStorage and newStatements must both be non-null
		/// when this replacement happens.
		/// </summary>
		private Expr ExtractNewValueTypeStatementsFromExpr(Expr expr)
		{
			if (expr != null)
			{
				NewExpr ne = expr as NewExpr;
				if (ne != null &&
					ne.ObjectType != null &&
					ne.ObjectType.Name.ToString() != "SYSTEM.ARRAY" &&
					CompilationInfo.isUtilCall == false
					)
				{
					VarDecl tempV = new VarDecl();
					string tempVarName = ne.ObjectType.Name.ToString();
					tempVarName = tempVarName.Replace(".", "$");
					tempVarName = tempVarName + "$" + newTempStorageCounter.ToString();
					newTempStorageCounter++;
					tempV.Name = new Identifier(tempVarName, ne.Location);
					tempV.OriginalValue = tempVarName;
					tempV.Location = ne.Location;
					// The temporary gets a copy of the type, so that closing a generic type over the
					// program's classes for the local leaves the new expression's own type open.
					tempV.VarType = (TypeDescriptor)ne.ObjectType.ShallowClone();
					tempV.WillBeInitialized = true;
					newTempStorage.Add(tempV);
					LocalAccessExpr la = new LocalAccessExpr(new LocalDescriptor(tempV));
					la.Location = ne.Location;
					Statement asgn = new AssignStmt(la, ne, Expr.AssignOP.Assign);
					newStatements.Add(asgn);
					expr = la;
				}
			}
			return expr;
		}

		/// <summary>
		/// When a call's MethodGroup receiver is a value-type result without its own storage, the
		/// receiver is copied into a temporary. Example: GetPoint().Move(1) hoists Point$0 :=
		/// GetPoint() and becomes Point$0.Move(1). The method group is changed in place and the
		/// same CallExpr is returned.
		/// </summary>
		private Expr ExtractValueTypeCallsStatementsFromExpr(Expr expr)
		{
			if (expr != null)
			{
				CallExpr cexpr = expr as CallExpr;
				MethodGroup mg = null;
				if (cexpr != null)
				{
					if (cexpr.Left != null)
					{
						mg = cexpr.Left as MethodGroup;
					}
				}
				// Only temporaries need a copy. Locals, fields, array elements and self already
				// have storage, and copying them would make the method change the copy instead of
				// the original.
				if (mg != null &&
					mg.Left != null &&
					mg.Left.Descriptor.IsValueType() &&
					!(mg.Left is LocalAccessExpr) && 
					!(mg.Left is FieldAccessExpr) && 
					!(mg.Left is ArrayAccessExpr) && 
					!(mg.Left is SelfExpr) && 
					CompilationInfo.isUtilCall == false)
				{
					VarDecl tempV = new VarDecl();
					string tempVarName = mg.Left.Descriptor.Name.ToString();
					tempVarName = tempVarName.Replace(".", "$");
					tempVarName = tempVarName + "$" + newTempStorageCounter.ToString();
					newTempStorageCounter++;
					tempV.Name = new Identifier(tempVarName, mg.Location);
					tempV.OriginalValue = tempVarName;
					tempV.Location = mg.Location;
					// Unlike the new-expression helper, this reuses the receiver's descriptor
					// object itself as the local's type instead of a clone.
					tempV.VarType = mg.Left.Descriptor;
					tempV.WillBeInitialized = true;
					newTempStorage.Add(tempV);
					LocalAccessExpr la = new LocalAccessExpr(new LocalDescriptor(tempV));
					la.Location = mg.Location;
					Statement asgn = new AssignStmt(la, mg.Left, Expr.AssignOP.Assign);
					newStatements.Add(asgn);
					mg.Left = la;
				}
			}
			return expr;
		}

		/// <summary>
		/// Children are visited before their parent is replaced, so inner temporaries are hoisted
		/// first. Example: new A(new B()) appends B$0 := new B() and then A$1 := new A(B$0), and
		/// returns the access to A$1. After the visit, the new-expression helper runs and then the
		/// call helper. Null is returned as null.
		/// </summary>
		private Expr ExtractStatementsFromExpr(Expr expr)
		{
			if (expr != null)
			{
				expr.Accept(this);
				expr = ExtractNewValueTypeStatementsFromExpr(expr);
				expr = ExtractValueTypeCallsStatementsFromExpr(expr);
			}
			return expr;
		}

		/// <summary>
		/// Index expressions are extracted left to right, then the array expression.
		/// </summary>
		public override void Visit(ArrayAccessExpr node)
		{
			if (node.Index.EList != null)
			{
				for (int i = 0; i < node.Index.EList.Count; i++)
				{
					node.Index.EList[i] = ExtractStatementsFromExpr(node.Index.EList[i]);
				}
			}
			node.ArrExpr = ExtractStatementsFromExpr(node.ArrExpr);
		}

		public override void Visit(AsIsExpr node)
		{
			node.Left = ExtractStatementsFromExpr(node.Left);
		}
		#region Binary expression

		public override void Visit(BinarExpr node)
		{
			// Right before left, matching AssignStmt: hoisted statements from the right operand
			// come first in the list.
			node.Right = ExtractStatementsFromExpr(node.Right);
			node.Left = ExtractStatementsFromExpr(node.Left);
		}

		#endregion

		#region Unary expression

		/// <summary>
		/// Arguments are extracted in order, then the callee. Parametres.EList is read without a
		/// null check, so every call needs a list, which may be empty.
		/// </summary>
		public override void Visit(CallExpr node)
		{
			for (int i = 0; i < node.Parametres.EList.Count; i++)
			{
				node.Parametres.EList[i] = ExtractStatementsFromExpr(node.Parametres.EList[i]);
			}
			node.Left = ExtractStatementsFromExpr(node.Left);
		}

		public override void Visit(StaticCallExpr node)
		{
			for (int i = 0; i < node.Parametres.EList.Count; i++)
			{
				node.Parametres.EList[i] = ExtractStatementsFromExpr(node.Parametres.EList[i]);
			}
			node.Left = ExtractStatementsFromExpr(node.Left);
		}

		/// <summary>
		/// Extracts the receiver. The enclosing CallExpr's trip through ExtractStatementsFromExpr
		/// may then replace this Left with a temporary.
		/// </summary>
		public override void Visit(MethodGroup node)
		{
			node.Left = ExtractStatementsFromExpr(node.Left);
		}

		public override void Visit(DotExpr node)
		{
			node.LValue = ExtractStatementsFromExpr(node.LValue);
		}

		public override void Visit(FieldAccessExpr node)
		{
			node.Left = ExtractStatementsFromExpr(node.Left);
		}

		public override void Visit(NewExpr node)
		{
			// Arguments are extracted first, then the array initializer. Statements hoisted from
			// them precede the assignment that the enclosing extraction adds for this new
			// expression.
			if (node.Parameters.EList != null)
			{
				for (int i = 0; i < node.Parameters.EList.Count; i++)
				{
					node.Parameters.EList[i] = ExtractStatementsFromExpr(node.Parameters.EList[i]);
				}
			}
			node.ArrayInit = ExtractStatementsFromExpr(node.ArrayInit) as ArrayInitializerExpr;
		}
		#endregion

		#region Ternar expression

		/// <summary>
		/// The condition hoists into the enclosing list. Each branch hoists into its own list,
		/// stored on the node as PreThenStatement or PreElseStatement, so the statements from a
		/// branch stay attached to that branch.
		/// </summary>
		public override void Visit(TernarExpr node)
		{
			IList<Statement> previousStatements;
			node.BoolOper = ExtractStatementsFromExpr(node.BoolOper);
			previousStatements = newStatements;
			newStatements = new List<Statement>();
			node.ThenOper = ExtractStatementsFromExpr(node.ThenOper);
			node.PreThenStatement = new BlockStmt(newStatements);
			newStatements = previousStatements;
			previousStatements = newStatements;
			newStatements = new List<Statement>();
			node.ElseOper = ExtractStatementsFromExpr(node.ElseOper);
			node.PreElseStatement = new BlockStmt(newStatements);
			newStatements = previousStatements;
		}
		#endregion

		public override void Visit(UnarExpr node)
		{
			node.Left = ExtractStatementsFromExpr(node.Left);
		}

		public override void Visit(OPCodeCast node)
		{
			node.Expression = ExtractStatementsFromExpr(node.Expression);
		}

		public override void Visit(TypeCast node)
		{
			node.Expression = ExtractStatementsFromExpr(node.Expression);
		}

		public override void Visit(ArrayCast node)
		{
			node.Expression = ExtractStatementsFromExpr(node.Expression);
		}

		public override void Visit(EmptyCast node)
		{
			node.Expression = ExtractStatementsFromExpr(node.Expression);
		}

		public override void Visit(UnreferenceValueTypeCast node)
		{
			node.Expression = ExtractStatementsFromExpr(node.Expression);
		}

		public override void Visit(PropertyAccessExpr node)
		{
			node.Left = ExtractStatementsFromExpr(node.Left);
		}

		public override void Visit(InlineAccessor node)
		{
			// Accessor bodies are nested inside the enclosing method, so they need a separate
			// temporary list.
			if (node.Body != null)
			{
				// The body is rewritten once into its own newTempStorage list; its temporaries are
				// added to LocalVariables and the enclosing list is restored afterwards.
				IList<VarDecl> previousTempStorage = newTempStorage;
				newTempStorage = new List<VarDecl>();
				node.Body.Body.Accept(this);
				foreach (VarDecl temp in newTempStorage)
				{
					node.LocalVariables.Add(temp);
				}
				newTempStorage = previousTempStorage;
			}
			// Every local, including the temporaries just added, is visited as a VarDecl, which
			// builds its PreInitStatement.
			foreach (VarDecl var in node.LocalVariables)
			{
				var.Accept(this);
			}
		}

		/// <summary>
		/// Walks a multi-dimensional initializer one dimension per call. index is the prefix of
		/// coordinates fixed so far. It is copied into newIndex, which is one element longer, so
		/// the caller's array is never changed.
		/// </summary>
		private void ExtractArrayInitialize(int TotalRank, Array exprs, ArrayInitializerExpr node, int[] index)
		{
			int[] newIndex = new int[index.Length + 1];
			for (int i = 0; i < index.Length; ++i)
				newIndex[i] = index[i];

			// At the last dimension, each element is extracted in place. Example: for rank 2 with
			// sizes 2 and 3, the elements are processed in the order [0,0], [0,1], [0,2], [1,0],
			// [1,1], [1,2].
			if (index.Length + 1 == TotalRank)
			{
				//Последнее измерение
				for (int j = 0; j < node.Size; j++)
				{
					newIndex[index.Length] = j;
					Expr curr = (Expr)exprs.GetValue(newIndex);
					exprs.SetValue(ExtractStatementsFromExpr(curr), newIndex);
				}
				return;
			}
			// Below the last dimension, the function recurses into the nested initializer for each
			// position, with that position added to the prefix.
			for (int i = 0; i < node.Size; i++)
			{
				newIndex[index.Length] = i;
				ExtractArrayInitialize(TotalRank, exprs, node.InnerArrays[i], newIndex);
			}
		}

		/// <summary>
		/// Starts with an empty prefix. The rank is taken from the length of FullSize.
		/// </summary>
		public override void Visit(ArrayInitializerExpr node)
		{
			ExtractArrayInitialize(node.FullSize.Length, node.Expressions, node, new int[] { });
		}

		#endregion
	}
}
