/*
 * Checks struct members: the modifier lists of every method, field and event in the class
 * declaration are scanned, and each modifier other than Public, Friend or Private is reported as
 * WrongStructMemberModifier.
 */
using System.Collections.Generic;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Lexer;

namespace Dorlalix.Fore.Semantic.Rules
{
	public class StructMembersRule: ISemanticRule<ClassDecl>
	{
		public bool ApplyRule(CompilationInfo compilationInfo, ClassDecl node)
		{
			bool result = true;
			foreach(MethodDecl methodDecl in node.MethodList)
			{
				// The check comes before && result so every member is still checked and reported
				// after a failure.
				result = CheckModifiers(compilationInfo, methodDecl.Modificators) && result;
			}
			foreach(FieldDecl fieldDecl in node.FieldList)
			{
				result = CheckModifiers(compilationInfo, fieldDecl.Modificators) && result;
			}
			foreach(EventDecl eventDecl in node.EventList)
			{
				result = CheckModifiers(compilationInfo, eventDecl.Modificators) && result;
			}
			return result;
		}

		private bool CheckModifiers(CompilationInfo compilationInfo, IList<ModifierDecl> modificators)
		{
			bool result = true;
            foreach(ModifierDecl modifierDecl in modificators)
			{
				// Each entry must equal exactly one of these three values; a combined flag value
				// matches none of them.
				if(modifierDecl.Modifiers != Modifers.Public && 
					modifierDecl.Modifiers != Modifers.Friend &&
					modifierDecl.Modifiers != Modifers.Private)
				{
					compilationInfo.AddErrorMessage("WrongStructMemberModifier",
						modifierDecl.Location, modifierDecl.OriginalValue);
					result = false;
				}
			}
			return result;
		}
	}
}
