/*
 * Semantic checks for repeat, return and switch statements and for attribute, delegate, enum,
 * parameter and event declarations, writing resolved expressions and implicit casts back into the
 * syntax tree. Flow state lives in SemanticContext objects: each branch of a switch ends in its
 * own context, and the branches are merged so that a flag counts as set, or the code as having
 * returned, only when every branch says so. Most checks throw ErrorMessageException; the attribute
 * and enum visits catch it and record the message in compilationInfo so the remaining items are
 * still checked. Declarations give each attribute without a target a default target by declaration
 * kind before visiting it.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.CodeGen;
using Dorlalix.Fore.Message;
using Dorlalix.Fore.Semantic.Rules;
using Dorlalix.Fore.Lexer;

namespace Dorlalix.Fore.Semantic
{
  /// <summary>
  /// Visitor for semantic check of code.
  /// </summary>
  public partial class SemanticVisitor : AbstractAstVisitor, IContextCloning
  {
    /// <summary>
    /// Flow state along one code path: the ParamInitialized flags and whether the path has reached
    /// a return statement, which ReturnStmt marks through HasReturn.
    /// </summary>
    private class SemanticContext : ICloneable
    {
      private List<Boolean> paramInitialized = null;

      public List<Boolean> ParamInitialized
      {
        get { return paramInitialized; }
        set { paramInitialized = value; }
      }

      private Boolean hasReturn;

      public Boolean HasReturn
      {
        get { return hasReturn; }
        set { hasReturn = value; }
      }

      /// <summary>
      /// Copies the flag list so a branch can change its copy without touching the original;
      /// ParamInitialized must not be null here, since the List copy constructor throws on null.
      /// </summary>
      public Object Clone()
      {
        return new SemanticContext
        {
          ParamInitialized = new List<Boolean>(paramInitialized),
          HasReturn = hasReturn
        };
      }

      /// <summary>
      /// Combines the exit states of alternative paths with logical AND, so a flag stays true only
      /// if it is true in every context. Example: flags [true, false] with a return and [true,
      /// true] without one merge to [true, false] without a return. All contexts are expected to
      /// carry the same number of flags.
      /// </summary>
      public static SemanticContext MergeContexts(SemanticContext[] contexts)
      {
        // A single context is returned itself, not a copy, so changes to the result also change
        // that context.
        if (contexts.Length == 1)
        {
          return contexts[0];
        }

        // With two contexts the flag count is taken from the first one.
        if (contexts.Length == 2)
        {
          SemanticContext toReturn = new SemanticContext();

          toReturn.hasReturn = contexts[0].hasReturn && contexts[1].hasReturn;

          toReturn.paramInitialized = new List<Boolean>();

          for (Int32 i = 0; i < contexts[0].paramInitialized.Count; ++i)
          {
            toReturn.paramInitialized.Add(
              contexts[0].paramInitialized[i] && contexts[1].paramInitialized[i]
            );
          }

          return toReturn;
        }

        // Three or more: start from a copy of the first context and AND each later one into it.
        if (contexts.Length > 2)
        {
          SemanticContext toReturn = new SemanticContext();

          toReturn.hasReturn = contexts[0].hasReturn;

          toReturn.paramInitialized = new List<Boolean>(contexts[0].paramInitialized);

          for (Int32 contextNumber = 1; contextNumber < contexts.Length; ++contextNumber)
          {
            toReturn.hasReturn = toReturn.hasReturn && contexts[contextNumber].hasReturn;

            for (Int32 i = 0; i < contexts[contextNumber].paramInitialized.Count; ++i)
            {
              toReturn.paramInitialized[i] =
                toReturn.paramInitialized[i] &&
                contexts[contextNumber].paramInitialized[i];
            }
          }

          return toReturn;
        }

        // Reached only for an empty array.
        return null;
      }

      /// <summary>
      /// Folds the merged outcome of alternative paths into this context. Flags only move from
      /// false to true: anything set before the branches stays set, and something set on only some
      /// paths is not added.
      /// </summary>
      public void AddAlternativeContexts(SemanticContext[] contexts)
      {
        SemanticContext mergedContext = MergeContexts(contexts);

        if (mergedContext == null) return;

        if (mergedContext.HasReturn) this.HasReturn = true;

        // Iterates over the flag count of the first alternative context.
        for (Int32 i = 0; i < contexts[0].paramInitialized.Count; ++i)
        {
          if (mergedContext.ParamInitialized[i]) this.paramInitialized[i] = true;
        }
      }
    }

    private enum ExprResolveMode
    {
      Left,
      Right,
      Addr,
      Constant
    }

    /// <summary>
    /// Checks a repeat loop: the condition must be present and resolve to the Bool type, and the
    /// body is visited with inloop set.
    /// </summary>
    public override void Visit(RepeatStmt node)
    {
      currentExprStmt = node;
      if (node == null)
      {
        throw new ArgumentNullException("node");
      }

      if (node.BoolExpr == null)
      {
        throw new ErrorMessageException("MissCondition", node.Location, node);
      }

      // The condition is resolved before the body is visited, and the resolved tree replaces the
      // original.
      node.BoolExpr = ResolveExprAsRight(node.BoolExpr);

      if (!node.BoolExpr.Descriptor.Equals(TypeDescriptorManager.BoolType))
      {
        throw new ErrorMessageException("MissCondition", node.Location, node);
      }

      // inloop is saved and restored in finally so a nested loop, or an exception thrown from the
      // body, leaves the enclosing value intact.
      Boolean prevInloop = inloop;
      try
      {
        inloop = true;

        node.Body.Accept(this);
      }
      finally { inloop = prevInloop; }
    }

    /// <summary>
    /// Checks a return statement against the method being analysed, currentMethod, and marks the
    /// current path as returned.
    /// </summary>
    public override void Visit(ReturnStmt node)
    {
      currentExprStmt = node;
      if (node == null)
      {
        throw new ArgumentNullException("node");
      }

      // A return inside a finally block is rejected before any other check.
      if (infinally)
      {
        throw new ErrorMessageException("CantGetOutFromFinally", node.Location, node, "return");
      }

      // Here outParamsSet is only cleared; one return reached while CheckParamsSet fails is enough
      // to leave it false.
      if (!CheckParamsSet())
      {
        outParamsSet = false;
      }

      if (node.RetExpr != null)
      {
        // A value is not allowed in a method returning void or inside a constructor.
        if (currentMethod.RetType.IsClrType(TypeManager.VoidType) || inconstructor)
        {
          throw new ErrorMessageException("SubHasReturnExpr", node.Location, node);
        }
      }

      // No value in a non-void method is an error, except in a ConstructorDecl, where a NullExpr
      // is supplied as the value.
      if (node.RetExpr == null && !currentMethod.RetType.IsClrType(TypeManager.VoidType))
      {
        if (!(currentMethod is ConstructorDecl))
        {
          throw new ErrorMessageException("RValueRequired", node.Location, node);
        }

        node.RetExpr = new NullExpr();
      }

      // Marked before the value is resolved, so the path counts as returned even when resolving
      // the value throws.
      CurrentContext.HasReturn = true;

      if (node.RetExpr != null)
      {
        node.RetExpr = ResolveExprAsRight(node.RetExpr);
        CheckIsType(node.RetExpr);

        // When the value can be converted to the return type, the node returned by TryGetCast
        // replaces it.
        if (CheckCastAvailable(node.RetExpr, currentMethod.RetType, true, node.Location, true))
        {
          node.RetExpr = CastUtil.TryGetCast(currentMethod.RetType, true, node.RetExpr);
        }
      }
    }

    public void Resolve(AttribDecl attr, IList<ImportDecl> nowImports)
    {
      // Two candidates are tried: the name as written and the name with the suffix appended; only
      // the literal suffix is upper-cased, so the name Foo gives the second candidate
      // FooATTRIBUTE.
      TypeDescriptor td;

      //explicit type
      td = new TypeDescriptor(attr.Name);

      //implicit type.
      TypeDescriptor td2 = new TypeDescriptor(new LongName(new string[] { attr.Name + "Attribute".ToUpper(System.Globalization.CultureInfo.InvariantCulture) }));

      // Outside any namespace an empty LongName is passed as the current namespace.
      LongName namespaceCurrent = new LongName();
      if (currentNamespace != null) namespaceCurrent = currentNamespace.Name;

      bool resolve1 = compilationInfo.Resolver.ResolveType(nowImports, td, false, namespaceCurrent);
      bool resolve2 = compilationInfo.Resolver.ResolveType(nowImports, td2, false, namespaceCurrent);

      // If neither candidate is found, the error is reported and AttributeType still ends up as
      // the suffixed descriptor below.
      if (!resolve1 && !resolve2)
      {
        compilationInfo.AddErrorMessage("AttributeClassNotFound", attr.Location, attr, attr.Name.ToString());
      }
      // If both are found, the ambiguity is reported, yet the name as written is chosen.
      if (resolve1 && resolve2)
      {
        compilationInfo.AddErrorMessage("AmbigiousUsage", attr.Location, attr, attr.OriginalValue);
      }

      if (resolve1)
      {
        attr.AttributeType = td;
      }
      else
        attr.AttributeType = td2;

      TypeDescriptor attrTd = TypeDescriptorManager.GetTypeDescriptor(typeof(Attribute));
      // The base-type check runs only for a class that was found, and only if System.Attribute
      // itself resolves in the current imports.
      if (compilationInfo.Resolver.ResolveType(nowImports, attrTd, namespaceCurrent))
      {
        if ((resolve1 || resolve2) && attr.AttributeType.IsDerivedFrom(attrTd, true) == false)
          compilationInfo.AddErrorMessage("NotAttributeClass", attr.Location, attr, attr.Name.ToString());
      }
    }

    /// <summary>
    /// Visits one attribute: resolves its class using the imports of the enclosing namespace, or of
    /// the compilation unit when there is none, then checks and visits its parameters.
    /// </summary>
    public override void Visit(AttribDecl node)
    {
      try
      {
        currentExprStmt = node;
        // currentMethod is left null after this visit.
        currentMethod = null;

        if (currentNamespace != null)
        {
          Resolve(node, currentNamespace.ImportNames);
        }
        else
        {
          Resolve(node, currentCU.ImportNames);
        }

        if (!node.CheckParamChain())
        {
          compilationInfo.AddErrorMessage("WrongAttributeParam", node.Location, node, node.OriginalValue);
        }

        foreach (AttribParams param in node.Parameters)
        {
          param.Accept(this);
        }
      }
      catch (ErrorMessageException e)
      {
        // An error from resolution or from the parameters is recorded and ends this visit, so the
        // caller goes on with its other attributes.
        this.compilationInfo.AddErrorMessage(e.Message, e.Location, e.Node, e.MessageParams);
      }
    }

    /// <summary>
    /// Each argument is resolved as a value, must not name a type, and must then pass the node's
    /// own CheckType.
    /// </summary>
    public override void Visit(AttribParams node)
    {
      if (node == null)
      {
        throw new ArgumentNullException("node");
      }

      node.ParamValue = ResolveExprAsRight(node.ParamValue);
      CheckIsType(node.ParamValue);

      if (!node.CheckType())
      {
        compilationInfo.AddErrorMessage("WrongAttributeParam", node.Location, node, node.OriginalValue);
      }
    }

    /// <summary>
    /// When HasNoDuplicates returns false, none of the delegate's attributes are visited; otherwise
    /// those without a target get Type.
    /// </summary>
    public override void Visit(DelegateDecl node)
    {
      if (HasNoDuplicates(node.Attributes))
      {
        foreach (AttribDecl attribute in node.Attributes)
        {
          if (attribute.Target == Targets.None)
          {
            attribute.Target = Targets.Type;
          }
          attribute.Accept(this);
        }
      }
    }

    /// <summary>
    /// Built once by initOperatorMap when the class is first used.
    /// </summary>
    private static Dictionary<Expr.BinaryOper, String> binaryOperatorMap = initOperatorMap();
    /// <summary>
    /// Reads the same resource base name as the Messages class, through its own ResourceManager
    /// instance.
    /// </summary>
    private static readonly ResourceManager resxReader = new ResourceManager("Dorlalix.Fore.Message.Messages", typeof(Messages).Assembly);

    /// <summary>
    /// Returns the enum value after val for the integral types listed, or null for any other type.
    /// C# promotion applies to the addition: sbyte, byte, short and ushort come back boxed as int,
    /// so a byte 255 yields int 256 and later steps continue as int.
    /// </summary>
    private static object IncrementEnumVal(object val)
    {
      Type t = val.GetType();

      if (t == TypeManager.SByteType) return Convert.ToSByte(val, System.Globalization.CultureInfo.CurrentCulture) + 1;
      else if (t == TypeManager.ByteType) return Convert.ToByte(val, System.Globalization.CultureInfo.CurrentCulture) + 1;
      else if (t == TypeManager.ShortType) return Convert.ToInt16(val, System.Globalization.CultureInfo.CurrentCulture) + 1;
      else if (t == TypeManager.UshortType) return Convert.ToUInt16(val, System.Globalization.CultureInfo.CurrentCulture) + 1;
      else if (t == TypeManager.IntType) return Convert.ToInt32(val, System.Globalization.CultureInfo.CurrentCulture) + 1;
      else if (t == TypeManager.UintType) return Convert.ToUInt32(val, System.Globalization.CultureInfo.CurrentCulture) + 1;
      else if (t == TypeManager.LongType) return Convert.ToInt64(val, System.Globalization.CultureInfo.CurrentCulture) + 1;
      else if (t == TypeManager.UlongType) return Convert.ToUInt64(val, System.Globalization.CultureInfo.CurrentCulture) + 1;

      return null;
    }

    /// <summary>
    /// Assigns each enum member a constant value and checks it against the underlying type, Int
    /// unless a base type is given.
    /// </summary>
    public override void Visit(EnumDecl node)
    {
      if (HasNoDuplicates(node.Attributes))
      {
        foreach (AttribDecl attribute in node.Attributes)
        {
          if (attribute.Target == Targets.None)
          {
            attribute.Target = Targets.Type;
          }
          attribute.Accept(this);
        }
      }

      // Reset so numbering does not carry over from the previous enum.
      currentEnumLiteral = null;

      TypeDescriptor type = TypeDescriptorManager.IntType;
      if (node.BaseClass != null)
        type = node.BaseClass;

      for (int memberIndex = 0; memberIndex < node.Members.Count; memberIndex++)
      {
        try
        {
          // An explicit value becomes the running value that later implicit members count up from.
          if (node.Members[memberIndex].ConstExpr != null)
          {
            node.Members[memberIndex].ConstExpr = ResolveAsConstant(node.Members[memberIndex].ConstExpr);
            CheckCastAvailable(node.Members[memberIndex].ConstExpr, type, true, node.Members[memberIndex].ConstExpr.Location, true);
            currentEnumLiteral = node.Members[memberIndex].ConstExpr.ConstantValue;
          }
          else
          {
            // An implicit value is 0 for the first member, else the previous value plus one.
            // Example: A, B = 5, C gives 0, 5, 6.
            currentEnumLiteral = currentEnumLiteral == null ? (object)0 : IncrementEnumVal(currentEnumLiteral);
            node.Members[memberIndex].ConstExpr = new IntLiter(currentEnumLiteral);
            CheckCastAvailable(node.Members[memberIndex].ConstExpr, type, true, node.Members[memberIndex].Name.Location, true);
          }
        }
        catch (ErrorMessageException e)
        {
          // A failing member is recorded and the loop moves on; if it failed before the running
          // value was updated, the next implicit member counts from the earlier value.
          this.compilationInfo.AddErrorMessage(e.Message, e.Location, e.Node, e.MessageParams);
        }
      }

      // Second pass, after all values are set, to check each member's attributes.
      foreach (EnumMembersDecl member in node.Members)
      {
        member.Accept(this);
      }
    }

    /// <summary>
    /// Enum member attributes without a target default to Field.
    /// </summary>
    public override void Visit(EnumMembersDecl node)
    {
      if (HasNoDuplicates(node.Attributes))
      {
        foreach (AttribDecl attribute in node.Attributes)
        {
          if (attribute.Target == Targets.None)
          {
            attribute.Target = Targets.Field;
          }
          attribute.Accept(this);
        }
      }
    }

    /// <summary>
    /// Parameter attributes without a target default to Param.
    /// </summary>
    public override void Visit(Param node)
    {
      if (HasNoDuplicates(node.Attributes))
      {
        foreach (AttribDecl attribute in node.Attributes)
        {
          if (attribute.Target == Targets.None)
          {
            attribute.Target = Targets.Param;
          }
          attribute.Accept(this);
        }
      }
    }

    /// <summary>
    /// For an event declared in an interface, looks for an event of the same name in the base list
    /// of the interface being visited, visitInterface, and warns that it is hidden unless the
    /// declaration carries New.
    /// </summary>
    public override void Visit(EventDecl node)
    {
      if (node.DeclaringType.IsInterfaceType())
      {
        EventDescriptor mDescr = null;

        // The first base type that has such an event is used; later bases are not searched.
        for (int i = 0; i < this.visitInterface.BaseList.Count; i++)
        {
          mDescr = visitInterface.BaseList[i].GetMember(node.Name.Text,
                false, BindAttr.Virtual) as EventDescriptor;
          if (mDescr != null)
            break;
        }

        // The warning names the event, the visited interface and the type that declares the found
        // event.
        if ((mDescr != null) && ((node.TotalModificators & Modifers.New) != Modifers.New))
        {
          compilationInfo.AddWarningMessage("HideInterfaceEvent", node.Location, new string[] { node.Name.OriginalValue, visitInterface.Name.OriginalValue, mDescr.DeclaringType.Name.OriginalValue });
        }
      }
      // Event attributes without a target default to Event.
      if (HasNoDuplicates(node.Attributes))
      {
        foreach (AttribDecl attribute in node.Attributes)
        {
          if (attribute.Target == Targets.None)
          {
            attribute.Target = Targets.Event;
          }
          attribute.Accept(this);
        }
      }
    }

    /// <summary>
    /// Checks a switch: each label becomes a comparison with the selector, each case body is
    /// visited as its own path, and the path states are merged afterwards.
    /// </summary>
    public override void Visit(SwitchStmt node)
    {
      currentExprStmt = node;
      List<SemanticContext> caseContexts = new List<SemanticContext>();

      try
      {
        // Cloning stays enabled until finally, which disables it even when an error is thrown.
        EnableCloning();

        if (node.Expr == null)
        {
          throw new ErrorMessageException("ExpectedExpression", node.Location, node);
        }

        node.Expr = ResolveExprAsRight(node.Expr);

        // Label constants seen so far across all cases; a repeated value throws DoublingLabelCase
        // and ends the check of this switch.
        List<object> vals = new List<object>();

        if (node.CaseStatements != null)
        {
          for (int i = 0; i < node.CaseStatements.Count; i++)
          {
            if (node.CaseStatements[i].Label.EList != null)
            {
              for (int j = 0; j < node.CaseStatements[i].Label.EList.Count; j++)
              {
                node.CaseStatements[i].Label.EList[j] = ResolveAsConstant(node.CaseStatements[i].Label.EList[j]);
                if (vals.Contains(node.CaseStatements[i].Label.EList[j].ConstantValue))
                {
                  throw new ErrorMessageException("DoublingLabelCase", node.CaseStatements[i].Label.EList[j].Location, node);
                }
                vals.Add(node.CaseStatements[i].Label.EList[j].ConstantValue);

                // The constant is cast to the selector type when a cast is available.
                if (CheckCastAvailable(node.CaseStatements[i].Label.EList[j], node.Expr.Descriptor, true, node.CaseStatements[i].Label.EList[j].Location, true))
                {
                  node.CaseStatements[i].Label.EList[j] = CastUtil.TryGetCast(node.Expr.Descriptor, true, node.CaseStatements[i].Label.EList[j]);
                }

                // Each label is replaced by the comparison selector = label, placed at the
                // selector's location.
                node.CaseStatements[i].Label.EList[j] = new BinarExpr(
                  node.Expr,
                  node.CaseStatements[i].Label.EList[j],
                  Expr.BinaryOper.Equ,
                  node.CaseStatements[i].Label.EList[j].Location
                  );

                node.CaseStatements[i].Label.EList[j].Location = node.Expr.Location;
              }

              // Several labels are joined with Cor into EList[0]. Example: case 1, 2 becomes (x =
              // 1) Cor (x = 2); the later entries stay in the list.
              if (node.CaseStatements[i].Label.EList.Count > 1)
              {
                Expr tmp = node.CaseStatements[i].Label.EList[0];

                for (int j = 1; j < node.CaseStatements[i].Label.EList.Count; j++)
                {
                  tmp = new BinarExpr(tmp, node.CaseStatements[i].Label.EList[j],
                    Expr.BinaryOper.Cor, node.CaseStatements[i].Label.EList[j].Location);
                  tmp.Location = node.CaseStatements[i].Location;
                }

                node.CaseStatements[i].Label.EList[0] = tmp;
              }

              // Only the combined condition in EList[0] is resolved again.
              node.CaseStatements[i].Label.EList[0] = ResolveExprAsRight(node.CaseStatements[i].Label.EList[0]);
            }

            // A case with statements contributes lastContext, the state left by its block; an
            // empty case contributes a copy of the state before the switch.
            if (node.CaseStatements[i].CaseBlock != null && node.CaseStatements[i].CaseBlock.Opers != null)
            {
              node.CaseStatements[i].CaseBlock.Accept(this);
              caseContexts.Add(lastContext);
            }
            else
            {
              caseContexts.Add((SemanticContext)CurrentContext.Clone());
            }
          }

          // The else block is a path of its own, and an empty one contributes the state before the
          // switch.
          if (node.ElseBlock != null && node.ElseBlock.Opers != null)
          {
            node.ElseBlock.Accept(this);
            caseContexts.Add(lastContext);
          }
          else if (node.ElseBlock != null)
          {
            caseContexts.Add((SemanticContext)CurrentContext.Clone());
          }
        }
      }
      finally
      {
        DisableCloning();

        // Without an else block a value matching no label skips every body, so nothing is merged;
        // an empty list also adds nothing, since MergeContexts then returns null.
        if (node.ElseBlock != null && !node.IsErrorNode)
        {
          CurrentContext.AddAlternativeContexts(caseContexts.ToArray());
        }
      }
    }
  }
}
