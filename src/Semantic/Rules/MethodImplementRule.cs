using System;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using System.Collections.Generic;

namespace Dorlalix.Fore.Semantic.Rules
{
    /// <summary>
    /// Checks that a non-abstract class implements every abstract method and property it inherits.
    /// </summary>
    internal class MethodImplementRule : ISemanticRule<ClassDecl>
    {
        /// <summary>
        /// Получить список свойств из таблица представлений.
        /// </summary>
        /// <param name="st">Таблица представлений.</param>
        /// <returns>Список.</returns>
        private PropertyDescriptor[] GetPropertyList(SymbolTable st)
        {
            // Parent tables are collected first, so inherited properties come before the class's
            // own ones.
            var lst = new List<PropertyDescriptor>();
            if (st.Parent != null)
                lst.AddRange(GetPropertyList(st.Parent));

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
        /// Признак того, что абстрактный метод имеет реализацию.
        /// </summary>
        /// <param name="compilationInfo">Обьект компиляции.</param>
        /// <param name="node">Узел AST дерева.</param>
        /// <param name="md">Дескриптор метода.</param>
        /// <returns>Результат проверки.</returns>
        private bool CheckMethodImplemented(CompilationInfo compilationInfo, ClassDecl node, MethodDescriptor md)
        {
            // Finds the nearest member with the same signature, in the class or its bases.
            MethodDescriptor method = node.SymbolTable.LookUp(md, true);
            // The member counts as implemented only when it exists, is not abstract itself, and is
            // marked Override.
            if (method == null || (method.ForeMethod.TotalModificators & Modifers.Abstract) == Modifers.Abstract ||
                (method.ForeMethod.TotalModificators & Modifers.Override) != Modifers.Override)
            {
                // Событие не имеет тела.
                if (!md.IsInternal || md.ForeMethod.BaseEvent == null)
                {
                    // Reached for methods with no base event, and also for every system method.
                    compilationInfo.AddErrorMessage("AbstractMethodNotImplemented", node.Location, md.Name.ToString());
                }
                else if (!md.ForeMethod.BaseEvent.IsErrorNode)
                {
                    // Ошибка в событии...
                    compilationInfo.AddErrorMessage("AbstractEventNotImplemented", node.Location, md.ForeMethod.BaseEvent.Name.OriginalValue);
                    // Marks the event so its other abstract accessors do not report the same error
                    // again.
                    md.ForeMethod.BaseEvent.IsErrorNode = true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Проверяет, что в классе реализован весь набор альтернатив к абстрактным методам.
        /// </summary>
        /// <param name="compilationInfo">Обьект компиляции.</param>
        /// <param name="node">Узел AST дерева.</param>
        /// <returns>true - правило выполнено.</returns>
        public bool ApplyRule(CompilationInfo compilationInfo, ClassDecl node)
        {
            //Для аннотированного класса проверять не нужно.
            if ((node.TotalModifers & Modifers.Abstract) == Modifers.Abstract)
                return true;

            bool res = true;
            // Only the first entry of BaseList is treated as the base class.
            if (node.BaseList.Count > 0 && node.BaseList[0].DescriptorType != DescriptorType.Undefined
                                        && node.BaseList[0].DescriptorType != DescriptorType.Undefined )
            {
                // Copied into a list so the loop works on a fixed snapshot of the base methods.
                var mdl = new List<MethodDescriptor>(node.BaseList[0].GetAllMethods());
                for (int i = 0; i < mdl.Count; i++)
                {
                    // Внутренний абстрактный метод, метод определен в исходном коде.
                    if (mdl[i].IsInternal && (mdl[i].ForeMethod.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
                    {
                        if (!CheckMethodImplemented(compilationInfo, node, mdl[i]))
                            res = false;
                    }

                    // И Мы нашли системный абстрактный метод, при чем мы проверяем только те, которые объявлены как абстрактные.
                    // Методы реализации интерфейсов мы проверяем отдельным правилом.
                    if (mdl[i].IsSystem && mdl[i].ClrMethod.IsAbstract && !mdl[i].IsInInterface)
                    {
                        // Interface methods are skipped here because a separate rule checks them.
                        if (!CheckMethodImplemented(compilationInfo, node, mdl[i]))
                            res = false;
                    }
                }

                // Проверка свойств.
                var pl = new List<PropertyDescriptor>(GetPropertyList(node.SymbolTable));
                // Covers properties from the class table and from every parent table.
                for (int i = 0; i < pl.Count; i++)
                {
                    // Если мы нашли абстрактное свойство, то ... 
                    if ((pl[i].ForeProperty.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
                    {
                        // поищем его имплиментацию.
                        var pd = node.SymbolTable.LookUp(pl[i], true);


                        // Абстракт не перекрыт в классе.
                        if (pd == null || (pd.ForeProperty.TotalModificators & Modifers.Abstract) == Modifers.Abstract ||
                            (pd.ForeProperty.TotalModificators & Modifers.Override) != Modifers.Override)
                        {
                            // ошибка
                            compilationInfo.AddErrorMessage("AbstractPropertyNotImplemented", node.Location, pl[i].Name.ToString());
                            // Every unimplemented member is reported; the loop does not stop at
                            // the first failure.
                            res = false;
                        }
                    }
                }
            }
            return res;
        }
    }
}
