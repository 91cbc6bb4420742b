/*
 * Checks that a type's partial declarations agree with each other and reports an error for each
 * mismatch: declaration kind, first base-list entry, access modifiers, and abstract or final. The
 * checks run only when the symbol table already holds entries for the type's name. Mismatches are
 * reported as messages only; ApplyRule returns true in every case.
 */
using System.Collections.Generic;
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.Semantic.Rules
{
	/// <summary>
	/// Class validity rule.
	/// </summary>
	internal class PartialTypesValidityRule : ISemanticRule<TypeDeclObj>
	{
		/// <summary>
		/// Access modifiers that must be present on both declarations or on neither.
		/// </summary>
		private static IList<Modifers> m_ModifiersToCheck =
			new List<Modifers> {
				Modifers.Public, Modifers.Protected, Modifers.Friend, Modifers.ProtectedFrend,
				Modifers.Private
		};

		#region ISemanticRule<TypeDeclObj> Members

		public bool ApplyRule(CompilationInfo compilationInfo, TypeDeclObj node)
		{
			Dorlalix.Fore.Ast.Program program = compilationInfo.CompilationResult.ProgramAst;
			SymbolTable symbolTable = program.SymbolTable;
			// A null name is looked up as the empty string.
			IList<IdentifierItem> identifierItems = symbolTable.LookUp(node.Name.ToString() ?? string.Empty);

			// если на этом уровне (в пространстве имен) уже есть класс с таким же именем.
			if (identifierItems != null && identifierItems.Count > 0)
			{
				foreach (TypeDeclObj partialType in node.PartialTypes)
				{
					var descriptor = TypeDescriptorManager.GetTypeDescriptor(partialType);

					// Parts whose descriptor points back to this node are skipped, so a
					// declaration is never compared with itself.
					if (descriptor.ForeType != node)
					{
						if (descriptor.ForeType.GetType() != node.GetType())
						{
							compilationInfo.AddErrorMessage("PartialDifferentTypes", descriptor.ForeType.Location);
						}

						TypeDeclObj first = descriptor.ForeType;
						TypeDeclObj second = node;

						#region BaseList

						if (first != null && first.BaseList != null && second.BaseList != null)
						{
							// Only the first base-list entry is compared, and only when both lists
							// are non-empty, so a part with no bases never conflicts.
							if (first.BaseList.Count > 0 && second.BaseList.Count > 0 && first.BaseList[0] != second.BaseList[0])
							{
								compilationInfo.AddErrorMessage("PartialDifferentParents", descriptor.ForeType.Location);
							}
						}

						#endregion BaseList

						#region Modifiers

						if (first != null)
						{
							bool hasDifModifiers = false;

							foreach (Modifers modif in m_ModifiersToCheck)
							{
								// A flag set in one declaration but not the other counts as a
								// difference; for example Public on the first and Private on the
								// second stops at Public.
								if ((first.TotalModifers & modif) == modif && (second.TotalModifers & modif) != modif ||
								(second.TotalModifers & modif) == modif && (first.TotalModifers & modif) != modif)
								{
									hasDifModifiers = true;
									break;
								}
							}

							if (hasDifModifiers)
							{
								compilationInfo.AddErrorMessage("PartialDifferentModifiers", descriptor.ForeType.Location);
							}
						}

						#endregion Modifiers

						#region Inheritance modifiers

						if (first != null)
						{
							bool firstIsAbstract = false;
							bool firstIsFinal = false;
							bool secondIsAbstract = false;
							bool secondIsFinal = false;

							// Abstract and final are read from each part's own modifier
							// declarations rather than from TotalModifers.
							foreach (ModifierDecl entity in first.Modificators)
							{
								if ((entity.Modifiers & Modifers.Abstract) == Modifers.Abstract)
								{
									firstIsAbstract = true;
								}

								if ((entity.Modifiers & Modifers.Final) == Modifers.Final)
								{
									firstIsFinal = true;
								}
							}

							foreach (ModifierDecl entity in second.Modificators)
							{
								if ((entity.Modifiers & Modifers.Abstract) == Modifers.Abstract)
								{
									secondIsAbstract = true;
								}

								if ((entity.Modifiers & Modifers.Final) == Modifers.Final)
								{
									secondIsFinal = true;
								}
							}

							// Any disagreement in either flag gives one error for that part.
							if ((firstIsAbstract != secondIsAbstract) || (firstIsFinal != secondIsFinal))
							{
								compilationInfo.AddErrorMessage("PartialDifferentInheritanceModifiers", descriptor.ForeType.Location);
							}
						}

						#endregion Inheritance modifiers
					}
				}
			}

			// Errors go through AddErrorMessage, so callers must check the compilation result
			// rather than this value.
			return true;
		}

		#endregion ISemanticRule<TypeDeclObj> Members
	}
}
