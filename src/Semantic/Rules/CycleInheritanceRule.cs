/*
 * Detects inheritance cycles by walking a type's base list through other types declared in this
 * program. ApplyRule stores every part of the checked type in SrcNodeParts, then FindInBaseList
 * recurses through base types, succeeding when any part of a reached base type is one of those
 * source parts. visitedTypes keeps each base type to one visit per check. Both lists are shared
 * instance state, cleared after each call, so calls must not overlap.
 */
using System.Collections.Generic;
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.Semantic.Rules
{
	/// <summary>
	/// Class validity rule.
	/// </summary>
	internal class CycleInheritanceRule : ISemanticRule<TypeDeclObj>
	{
		/// <summary>
		/// Base types already walked in the current check; without it a cycle that does not include
		/// the checked type (B : C, C : B while checking A : B) would recurse forever.
		/// </summary>
		private IList<TypeDeclObj> visitedTypes = new List<TypeDeclObj>();
		private IList<TypeDeclObj> SrcNodeParts;

        private bool CompareSrc(TypeDeclObj dstNode)
        {
            // Reference comparison against every part of the checked type, so a cycle that goes
            // back through any partial part is caught.
            foreach (TypeDeclObj part in SrcNodeParts)
            {
                if(part == dstNode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Возвращает список частей типа.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private List<TypeDeclObj> GetAllParts(TypeDeclObj node)
        {
            List<TypeDeclObj> result = new List<TypeDeclObj>();

            TypeDeclObj master = node;

            // For a partial type the list is its BaseType if set (otherwise the node itself),
            // followed by that type's PartialTypes; a non-partial type yields just itself.
            if ((node.TotalModifers & Modifers.Partial) == Modifers.Partial)
            {
                master = node.BaseType == null ? node : node.BaseType;
                result.Add(master);
                foreach (TypeDeclObj part in master.PartialTypes){
                    result.Add(part);
                }
            }
            else
            {
                result.Add(node);
            }

            return result;
        }

        /// <summary>
		/// Поиск в базового списка типов.
		/// </summary>
		/// <param name="typeBaseList">Базовый список типов.</param>
		/// <returns>Найден ли таковая в базовом списке.</returns>
        private bool FindInBaseList(IList<TypeDescriptor> typeBaseList)
		{
			if (typeBaseList == null)
			{
				return false;
			}

			foreach(TypeDescriptor typeDescriptor in typeBaseList)
			{
				// Only internal, defined types are followed; external and undefined bases cannot
				// lead back into this program's declarations.
				if (typeDescriptor.IsInternal && typeDescriptor.DescriptorType != DescriptorType.Undefined)
				{
					TypeDeclObj baseType = typeDescriptor.ForeType as ClassDecl;

					if (baseType == null)
					{
						baseType = typeDescriptor.ForeType as InterfaceDecl;
					}

					if (baseType != null && !visitedTypes.Contains(baseType))
					{
						visitedTypes.Add(baseType);
				        // Every part is checked because each partial part may carry its own base
				        // list. Example: A : B and B : A; checking A, B is visited, B's part is
				        // not A, B's base list reaches A, and A matches a source part, so true.
				        foreach (TypeDeclObj part in GetAllParts(baseType))
				        {
				            if(CompareSrc(part))
				            {
				                return true;
				            }

				            if (FindInBaseList(part.BaseList))
				            {
				                return true;
				            }
				        }
					}
				}
			}

			return false;
		}

		#region ISemanticRule<TypeDeclObj> Members

		/// <summary>
		/// Проверяет корректность определения иерархии наследования типа.
		/// </summary>
		/// <param name="compilationInfo">Контейнер результатов компиляции</param>
		/// <param name="node">Типовой узел для проверки.</param>
		/// <returns>Действителен ли типовой узел.</returns>
		public bool ApplyRule(CompilationInfo compilationInfo, TypeDeclObj node)
		{
		    try
		    {
		        SrcNodeParts = GetAllParts(node);
                if (FindInBaseList(node.BaseList))
		        {
                    compilationInfo.AddErrorMessage("CycleInheritance", null, node.Location);
		            return false;
		        }
		        return true;
		    }
		    finally
		    {
                // Cleared even on an exception so the next ApplyRule starts from empty lists.
                this.visitedTypes.Clear();
		        SrcNodeParts.Clear();
		    }
		}

		#endregion
	}
}
