/*
 * Reports a MemberUniqueViolation error for each field, method, constant or property of a class
 * whose name text equals the class name, and returns false if any member did so.
 */
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.Semantic.Rules
{
	public class UniqueMembersRule : ISemanticRule<ClassDecl>
	{
		public bool ApplyRule(CompilationInfo compilationInfo, ClassDecl node)
		{
            // Starts true and is cleared by any match, but all four member lists are still
            // scanned, so every clashing member gets its own error rather than only the first.
            bool isValid = true;
			foreach (FieldDecl fieldDecl in node.FieldList)
			{
				// Appending "" turns the class name into its string form for the == test against
				// the member's Text, which is an ordinal, case-sensitive comparison.
				if (fieldDecl.Name.Text == node.Name +"")
				{
					compilationInfo.AddErrorMessage("MemberUniqueViolation", fieldDecl.Location, fieldDecl, fieldDecl.Name.OriginalValue, node.Name.OriginalValue+"");
					isValid = false;
				}
			}
			foreach (MethodDecl methodDecl in node.MethodList)
			{
				if (methodDecl.Name.Text == node.Name +"")
				{
					compilationInfo.AddErrorMessage("MemberUniqueViolation", methodDecl.Location, methodDecl, methodDecl.Name.OriginalValue, node.Name.OriginalValue + "");
					isValid = false;
				}
			}
			foreach (ConstDecl constDecl in node.ConstantList)
			{
				if (constDecl.Name.Text == node.Name +"")
				{
					compilationInfo.AddErrorMessage("MemberUniqueViolation", constDecl.Location, constDecl, constDecl.Name.OriginalValue, constDecl.Name.OriginalValue);
					isValid = false;
				}
			}
			foreach (PropertyDecl propertyDecl in node.PropertyList)
			{
				if (propertyDecl.Name.Text == node.Name +"")
				{
					compilationInfo.AddErrorMessage("MemberUniqueViolation", propertyDecl.Location, propertyDecl, propertyDecl.Name.OriginalValue, node.Name.OriginalValue + "");
                    isValid = false;
				}
			}
            return isValid;
		}
	}
}
