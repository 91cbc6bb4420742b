/*
 * Reports an error for each method or property that an abstract class declares as abstract when a
 * matching abstract member already exists in its first base type. Classes without the Abstract
 * modifier pass at once. Candidates are gathered only from the class's own symbol table, not from
 * its parent tables. Methods match by name and parameter types. Properties match by name only, and
 * they count only when the base property is a source declaration marked abstract. Every offending
 * member is reported before the combined result is returned.
 */
using System;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using System.Collections.Generic;

namespace Dorlalix.Fore.Semantic.Rules
{
    static class AbstractMethodHidingRule
    {
        /// <summary>
        /// Получить список методов из таблица представлений.
        /// </summary>
        /// <param name="st">Таблица представлений.</param>
        /// <returns>Список.</returns>
        private static MethodDescriptor[] GetMethodList(SymbolTable st)
        {
            var lst = new List<MethodDescriptor>();

            // Only this table's own representations are scanned, so members inherited through
            // parent tables are not collected.
            foreach (RepresentationItem ri in st.Representations.Values)
            {
                foreach (IdentifierItem ii in ri.Identifiers)
                {
                    // The cast filters out identifiers of other kinds, such as fields and
                    // properties.
                    var m = ii.Type as MethodDescriptor;
                    if (m != null)
                        lst.Add(m);
                }
            }

            return lst.ToArray();
        }

        /// <summary>
        /// Получить список свойств из таблица представлений.
        /// </summary>
        /// <param name="st">Таблица представлений.</param>
        /// <returns>Список.</returns>
        private static PropertyDescriptor[] GetPropertyList(SymbolTable st)
        {
            var lst = new List<PropertyDescriptor>();

            foreach (RepresentationItem ri in st.Representations.Values)
            {
                foreach (IdentifierItem ii in ri.Identifiers)
                {
                    var m = ii.Type as PropertyDescriptor;
                    if (m != null)
                        lst.Add(m);
                }
            }

            return lst.ToArray();
        }

        /// <summary>
        /// Проверяет, что у абстрактного класса не был перекрыт аннотированный метод базового класса.
        /// </summary>
        /// <param name="compilationInfo">Обьект компиляции.</param>
        /// <param name="node">Узел AST дерева.</param>
        /// <returns>Результат проверки.</returns>
        public static bool ApplyRule(CompilationInfo compilationInfo, ClassDecl node)
        {
            // The hiding check applies only to classes carrying the Abstract modifier, so every
            // other class passes.
            if ((node.TotalModifers & Modifers.Abstract) != Modifers.Abstract)
                return true;

            bool res = true;
            
            // Проверка методов.
            var mdl = new List<MethodDescriptor>(GetMethodList(node.SymbolTable));
            for (int i = 0; i < mdl.Count; i++)
            {
                // Нашли аннотированный метод
                if ((mdl[i].ForeMethod.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
                {
                    // Only the first entry of BaseList is searched for a same-named method with
                    // the same parameter types.
                    MethodDescriptor md = node.BaseList[0].GetMethod(mdl[i].Name.ToString(), mdl[i].ParamTypes, false, 0);
                    // IsAbstract works for both reflected and source base methods, so either kind
                    // can trigger the error.
                    if (md != null && md.IsAbstract())
                    {
                        compilationInfo.AddErrorMessage("AbstractMethodWasHidder", mdl[i].ForeMethod.Location, mdl[i], mdl[i].Name.ToString());
                        // The loop keeps going after a failure, so every offending method gets its
                        // own message.
                        res = false;
                    }
                }
            }

            // Проверка свойств.
            var pdl = new List<PropertyDescriptor>(GetPropertyList(node.SymbolTable));
            for (int i = 0; i < pdl.Count; i++)
            {
                // Нашли аннотированное свойство
                if ((pdl[i].ForeProperty.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
                {
                    PropertyDescriptor pd = node.BaseList[0].GetProperty(pdl[i].Name.ToString(), 0);
                    // Properties are stricter than methods: a reflected base property never
                    // triggers this error, because IsInternal must hold before its modifiers are
                    // read.
                    if (pd != null && pd.IsInternal && (pd.ForeProperty.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
                    {
                        compilationInfo.AddErrorMessage("AbstractMethodWasHidder", pdl[i].ForeProperty.Location, pdl[i], pdl[i].Name.ToString());
                        res = false;
                    }
                }
            }

            return res;
        }

    }
}
