/*
 * Warns when a class declares methods or properties that match accessible members (Public,
 * Protected, Friend or ProtectedFrend) of its base type without marking them New or Override. Only
 * the class's own symbol table is scanned, since both helpers are called with parentSearch false.
 * Methods tied to an event produce a single HideEvent warning per event name and leave the result
 * true. Plain hidden methods and properties produce warnings and make the result false. A property
 * marked New with no base match gets NewNotOverrided and does not affect the result.
 */
using System;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using System.Collections.Generic;

namespace Dorlalix.Fore.Semantic.Rules
{
    /// <summary>
    /// Проверка перекрытия членов базового класса без модификатора New.
    /// </summary>
    public class NewModifierRule : ISemanticRule<ClassDecl>
    {
        /// <summary>
        /// Получить список свойств из таблица представлений.
        /// </summary>
        /// <param name="st">Таблица представлений.</param>
        /// <returns>Список.</returns>
        private PropertyDescriptor[] GetPropertyList(SymbolTable st, bool parentSearch)
        {

            // When parentSearch is true, the parent tables' properties are added first through
            // recursion, so ancestors' entries come before the table's own entries.
            var lst = new List<PropertyDescriptor>();
            if (st.Parent != null)
                if (parentSearch)
                    lst.AddRange(GetPropertyList(st.Parent, parentSearch));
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
        /// Получить список методов из таблица представлений.
        /// </summary>
        /// <param name="st">Таблица представлений.</param>
        /// <returns>Список.</returns>
        private MethodDescriptor[] GetMethodList(SymbolTable st, bool parentSearch)
        {
            var lst = new List<MethodDescriptor>();
            // This uses the same ordering as the property list: parent entries first, then this
            // table's methods, with nothing added from parents when parentSearch is false.
            if (st.Parent != null)
                if (parentSearch)
                    lst.AddRange(GetMethodList(st.Parent, parentSearch));

            foreach (RepresentationItem ri in st.Representations.Values)
            {
                foreach (IdentifierItem ii in ri.Identifiers)
                {
                    var m = ii.Type as MethodDescriptor;
                    if (m != null)
                        lst.Add(m);
                }
            }

            return lst.ToArray();
        }

        /// <summary>
        /// Проверяет, что методы и свойства базового класса не перекрыты без указания New или Override.
        /// </summary>
        /// <param name="compilationInfo">Обьект компиляции.</param>
        /// <param name="node">Узел AST дерева.</param>
        /// <returns>Результат проверки.</returns>
        public bool ApplyRule(CompilationInfo compilationInfo, ClassDecl node)
        {
            // Holds the event names already warned about, so that several methods belonging to one
            // event yield only one HideEvent warning.
            var BaseWarnEvents = new List<string>();
            bool res = true;
            // This is the descriptor of the class itself, and its BaseType is the type searched. A
            // class with no base type skips every check and returns true.
            TypeDescriptor baseClass = TypeDescriptorManager.GetTypeDescriptor(node);
            if (baseClass.BaseType != null)
            {
                // 1) Проверка методов.
                MethodDescriptor[] mds = GetMethodList(node.SymbolTable, false);
                foreach (MethodDescriptor m in mds)
                {
                    // The modifier mask limits the search to base methods visible to a derived
                    // class, so private base methods with the same signature are not reported.
                    MethodDescriptor md = baseClass.BaseType.GetMethod(m.Name.ToString(), m.ParamTypes, false, Modifers.Public | Modifers.Protected | Modifers.Friend | Modifers.ProtectedFrend);
                    if (md != null && (m.ForeMethod.TotalModificators & Modifers.New) != Modifers.New
                        && (m.ForeMethod.TotalModificators & Modifers.Override) != Modifers.Override)
                    {
                        // Methods linked to an event are reported under the event's name. For
                        // example, two hiding methods of event Changed give one warning.
                        if (m.ForeMethod != null && m.ForeMethod.BaseEvent != null)
                        {
                            string s = m.ForeMethod.BaseEvent.Name.ToString();
                            if (!BaseWarnEvents.Contains(s))
                            {
                                BaseWarnEvents.Add(s);
                                compilationInfo.AddWarningMessage("HideEvent", m.ForeMethod.Location, m.ForeMethod.BaseEvent.Name.ToString(), node.Name.OriginalValue, md.DeclaringType.Name.OriginalValue);
                            }
                        }
                        else
                        {
                            var list = new List<string>();
                            list.Add(m.ForeMethod.Name.Text);
                            // The warning lists the single hidden method name at the method's own
                            // location.
                            compilationInfo.AddWarningMessage("MethodIsHidden", list, m.ForeMethod.Location);
                            // Plain methods fail the rule, whereas event-linked methods above only
                            // warn.
                            res = false;
                        }
                    }
                }

                // 2) проверка свойств.
                var pds = GetPropertyList(node.SymbolTable, false);
                // A property matches a base property only when its name, its accessibility mask
                // and its indexer types all agree.
                foreach (PropertyDescriptor p in pds)
                {
                    // Ищем свойсво в базовом классе.
                    PropertyDescriptor pd = baseClass.BaseType.GetProperty(p.Name.ToString(),
                                                                           Modifers.Public | Modifers.Protected | Modifers.Friend | Modifers.ProtectedFrend,
                                                                           new List<TypeDescriptor>(p.IndexersTypes).ToArray());
                    // Найден в базовом классе.
                    if (pd != null)
                    {
                        // Ошибка, свойство перекрыто без указания перекрыть.
                        if ((p.Attributes & Modifers.New) != Modifers.New && (p.Attributes & Modifers.Override) != Modifers.Override)
                        {
                            var list = new List<string>();
                            list.Add(p.Name.ToString());
                            compilationInfo.AddWarningMessage("PropertyIsHidden", list, p.Location);
                            res = false; 
                        }
                    }
                    // Не найден в базовом классе.
                    else
                    {
                        // Свойство объявлено как New, хотя такого свойства в базовом нет.
                        if ((p.Attributes & Modifers.New) == Modifers.New)
                        {
                            var list = new List<string>();
                            list.Add(p.Name.ToString());
                            // This warning is placed at the class location rather than at the
                            // property, and it leaves res unchanged.
                            compilationInfo.AddWarningMessage("NewNotOverrided", list, node.Location);
                        }
                        // Override не проверяем, т.к. Override без базового класса не возможен в принципе.
                    }
                }
            }
            // The result is false if any plain method or property hides a base member without New
            // or Override.
            return res;
        }
    }
}
