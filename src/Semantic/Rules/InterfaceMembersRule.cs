/*
 * Semantic rule that checks the methods, properties and events of an interface declaration. It
 * reports an InterfaceMemberModifier error for each member whose first modifier is anything other
 * than New.
 */
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.Semantic.Rules
{
	public class InterfaceMembersRule : ISemanticRule<InterfaceDecl>
	{
		public bool ApplyRule(CompilationInfo compilationInfo, InterfaceDecl node)
		{
			// Stays true only while no member has failed. A failure does not stop the loops, so
			// every offending member is reported.
			bool bApply = true;

			// в идеале: Только неполиморфные функции могут быть перегружены
			// Атрибуты не ограничиваются в соответствии с ТЗ
			foreach (MethodDecl methodDecl in node.MethodList)
			{
				// Only the first entry of Modificators is inspected, and a member with no
				// modifiers passes.
				if (methodDecl.Modificators.Count > 0 && methodDecl.Modificators[0].Modifiers != Modifers.New)
				{
                    // A null member name is passed to the message as an empty string.
                    compilationInfo.AddErrorMessage("InterfaceMemberModifier", methodDecl.Location, new [] { methodDecl.Name.OriginalValue ?? "", methodDecl.Modificators[0].OriginalValue}); 
					bApply = false;
				}
			}

			foreach (PropertyDecl propertyDecl in node.PropertyList)
			{
				if (propertyDecl.Modificators.Count > 0 && propertyDecl.Modificators[0].Modifiers != Modifers.New)
				{
                    compilationInfo.AddErrorMessage("InterfaceMemberModifier", propertyDecl.Location, new[] { propertyDecl.Name.OriginalValue ?? "", propertyDecl.Modificators[0].OriginalValue}); 
					bApply = false;
				}
			}

			foreach (EventDecl eventDecl in node.EventList)
			{
				if (eventDecl.Modificators.Count > 0 && eventDecl.Modificators[0].Modifiers != Modifers.New)
				{
                    compilationInfo.AddErrorMessage("InterfaceMemberModifier", eventDecl.Location, new [] { eventDecl.Name.OriginalValue ?? "", eventDecl.Modificators[0].OriginalValue}); 
					bApply = false;
				}
			}

			return bApply;
		}
	}
}
