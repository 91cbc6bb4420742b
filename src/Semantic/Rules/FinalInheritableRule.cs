/*
 * Checks whether a type descriptor may be used as a base type, reporting an error and returning
 * false when it may not. A type backed by a CLR type is refused if that type is sealed or is one
 * of the listed TypeManager base types; any other type is refused when its total modifiers include
 * Final.
 */
using System;
using System.Collections.Generic;

using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.Semantic.Rules
{
  public class FinalInheritableRule : ISemanticRule<TypeDescriptor>
  {
    public bool ApplyRule(CompilationInfo compilationInfo, TypeDescriptor node)
    {
      if (node.IsSystem)
      {
        Type clrType = node.ClrType;

        if (clrType.IsSealed)
        {
          List<String> errorMessageParams = new List<String>();
          errorMessageParams.Add(node.Name.ToString() ?? "");

          compilationInfo.AddErrorMessage("TypeIsSealed", errorMessageParams, node.Name.Location);

          return false;
        }

        // These types are refused even though they are not sealed; the error names the CLR full
        // name and is attached to the node itself.
        if (clrType == TypeManager.ArrayType || clrType == TypeManager.DelegateType
          || clrType == TypeManager.MulticastDelegateType || clrType == TypeManager.EnumType
          || clrType == TypeManager.ValueTypeType)
        {
          List<String> errorMessageParams = new List<String>();
          errorMessageParams.Add(clrType.FullName ?? "");

          compilationInfo.AddErrorMessage("ForbiddenBaseClass", errorMessageParams, node.Location, node);

          return false;
        }
      }
      else
      {
        // Bitwise test: true whenever the Final flag is set, whatever other modifier flags come
        // with it.
        if ((node.ForeType.TotalModifers & Ast.Modifers.Final) == Ast.Modifers.Final)
        {
          List<String> errorMessageParams = new List<String>();
          errorMessageParams.Add(node.Name.ToString() ?? "");

          compilationInfo.AddErrorMessage("TypeIsSealed", errorMessageParams, node.Name.Location);

          return false;
        }
      }

      return true;
    }
  }
}
