/*
 * Reports WrongNamespaceTypeModifier at each private or protected modifier on a type declaration
 * and returns false if any was found, true otherwise, including when there are no modifiers.
 */
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.Semantic.Rules
{
    public class NamespaceTypeModifierRule : ISemanticRule<TypeDeclObj>
    {
        #region ISemanticRule<TypeDeclObj> Members

        public bool ApplyRule(CompilationInfo compilationInfo, TypeDeclObj node)
        {
            bool result = true;

            // The loop goes on after a failure, so private and protected together give two errors.
            foreach (ModifierDecl modifier in node.Modificators)
            {
                if (modifier.Modifiers == Modifers.Private ||
                   modifier.Modifiers == Modifers.Protected)
                {
                    compilationInfo.AddErrorMessage(
                        "WrongNamespaceTypeModifier",
                        modifier.Location,
                        new string[] { node.Name.ToString() });
                    result = false;
                }
            }

            return result;
        }

        #endregion
    }
}
