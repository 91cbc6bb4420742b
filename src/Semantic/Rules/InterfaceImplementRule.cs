/*
 * Checks that a class implements every member of the interfaces in its base list, and reports each
 * failure through CompilationInfo. ApplyRule walks the base list, reports an interface listed
 * twice, and passes each interface method to CheckMethodIsImplemented. That method looks the
 * member up on the class, first by its bare name and then by qualified names, and reports missing
 * members and wrong return types or modifiers. It also marks found script implementations virtual
 * when they are neither override nor virtual. Errors for property accessors are deduplicated
 * through two dictionaries that ApplyRule creates per class and shares with every call.
 * CheckEvents runs after all method checks and matches interface events by name against the events
 * of the class and its script bases.
 */
using System;
using System.Collections.Generic;

using Dorlalix.Fore.Ast;
using System.Globalization;

namespace Dorlalix.Fore.Semantic.Rules
{
    // ErrorCode: WrongImplementModifer, HaveNoProp, InterfaceMethodNotSet, 
    //  FairlyPRopertyModif, DoublInterface
    internal static class InterfaceImplementRule
    {
        #region Methods (3)

        // Public Methods (1) 

        public static bool ApplyRule(CompilationInfo compilationInfo, ClassDecl node)
        {
            // Result of the rule: it stays true only if every checked interface method was found.
            // Event checks never change it, since CheckEvents returns nothing.
            bool allImplemented = true;

            // Holds the names of interfaces already seen in this class's base list, compared
            // case-insensitively, so IFoo and ifoo listed together count as a repeat.
            Dictionary<string, object> methods = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

            // Full accessor names, such as get_X or set_X, already handled as missing. It is
            // passed to every CheckMethodIsImplemented call for this class.
            Dictionary<string, object> propertyes = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            // Upper-cased property names, without the get_/set_ prefix, that already have a
            // property error. One entry suppresses later HaveNoProp or
            // ImplementInNonAbstrctMethodAbstractType errors for that property.
            Dictionary<string, object> errorProp = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

            // Descriptor of the class being checked; every implementation lookup below runs
            // against it.
            TypeDescriptor node_type = TypeDescriptorManager.GetTypeDescriptor(node);

            foreach (TypeDescriptor inheritanceDecl in node.BaseList)
            {
                // Entries that are not interfaces, such as the class base, are skipped here.
                if (inheritanceDecl.IsInterfaceType())
                {
                    // A repeated interface is reported at the repeat's location, and its methods
                    // are still checked again.
                    if (methods.ContainsKey(inheritanceDecl.Name.ToString()))
                        compilationInfo.AddErrorMessage("DoublInterface", inheritanceDecl.Location, inheritanceDecl, inheritanceDecl.Name.ToString());
                    else
                        methods.Add(inheritanceDecl.Name.ToString(), new object());

                    // Members are checked by name; accessors are recognised further on by a get_
                    // or set_ prefix.
                    IList<MethodDescriptor> interfaceMethods = 
                        inheritanceDecl
                            .GenerateInterfaceMethods();

                    // Every method is checked, so each missing one is reported; event accessors
                    // are left to CheckEvents.
                    foreach (MethodDescriptor method in interfaceMethods)
                        if (!method.IsInternal || method.ForeMethod.BaseEvent == null)
                            allImplemented =
                                CheckMethodIsImplemented(node, node_type, method, method.DeclaringType, propertyes, errorProp, compilationInfo)
                                    && allImplemented;
                }
            }
            // Runs once per class, after all interface methods, and collects the interface events
            // from the whole base list itself.
            CheckEvents(compilationInfo, node);
            return allImplemented;
        }

        /// <summary>
        /// Reports InterfaceEventNotSet for each interface event that has no public class event
        /// with the same name and type. Names are matched case-insensitively against the class's
        /// own events and the events of its script base classes.
        /// </summary>
        private static void CheckEvents(CompilationInfo compilationInfo, ClassDecl node)
        {
            // Events of every interface in the base list, in list order.
            var eventInterfaces = new List<EventDescriptor>();
            foreach (var inheritanceDecl in node.BaseList)
                if (inheritanceDecl.IsInterfaceType())
                    eventInterfaces.AddRange(inheritanceDecl.EventList);

            // A copy, so adding inherited events below leaves the class declaration's own list
            // unchanged.
            IList<EventDecl> eventdeclForeClass = new List<EventDecl>(node.EventList);

            // This walks the class base chain and adds inherited events to a copy of the class's
            // own EventList. Index 0 is the class base, as set by the type resolver.
            var currentClass = node.BaseList[0];
            // The walk is skipped when no interface declares events. It ends once BaseType yields
            // null.
            while (eventInterfaces.Count > 0 && currentClass != null)
            {
                if (!currentClass.IsInterfaceType())
                {
                    // A .NET base's events have no declaration to compare, so only script events
                    // are added.
                    foreach (var item in currentClass.EventList)
                    {
                        if (item.ForeEvent != null)
                            eventdeclForeClass.Add(item.ForeEvent);
                    }
                    currentClass = currentClass.BaseType;
                }
            }

            // An ordinal dictionary; case-insensitivity comes only from the ToUpper calls on both
            // the keys and the lookups.
            var hTmpEvents = new Dictionary<string, EventDecl>();

            foreach (EventDecl eventDecl in eventdeclForeClass)
            {
                // Keys are upper-cased with the current culture. The class's own events come
                // first, so an event it redeclares hides the inherited one.
                if (!hTmpEvents.ContainsKey(eventDecl.Name.ToString().ToUpper()))
                    hTmpEvents.Add(eventDecl.Name.ToString().ToUpper(), eventDecl);
            }

            EventDecl eventForeClass;

            foreach (EventDescriptor eventInterface in eventInterfaces)
            {
                // The lookup uses the same current-culture upper-casing as the keys. For example,
                // an interface event Changed matches a class event CHANGED.
                if (hTmpEvents.TryGetValue(eventInterface.Name.ToString().ToUpper(), out eventForeClass))
                {
                    // A same-named event with a different type, or one that is not public, is
                    // treated as missing and falls through to InterfaceEventNotSet.
                    if (eventForeClass.EventField.FieldVar.VarType != eventInterface.EventType
                            || (eventForeClass.TotalModificators & Modifers.Public) != Modifers.Public)
                        eventForeClass = null;

                    // A matching event whose declaring type is abstract and whose modifiers lack
                    // the 256 bit is reported, yet it still counts as an implementation.
                    if (eventForeClass != null
                        && (256 & (int)eventForeClass.TotalModificators) != 256
                        && eventForeClass.DeclaringType.IsAbstract()                       // Abstraet
                        )
                        compilationInfo.AddErrorMessage("ImplementInNonAbstrctMethodAbstractType", eventForeClass.Location);
                }
                // Also reached when no event of that name exists, because TryGetValue then leaves
                // eventForeClass null.
                if (eventForeClass == null)
                {
                    compilationInfo.AddErrorMessage("InterfaceEventNotSet", node.Location, eventInterface.Name.ToString());
                }
            }
        }
        // Private Methods (1) 

        private static bool CheckMethodIsImplemented( ClassDecl node, 
                                                      TypeDescriptor classNode,
                                                      MethodDescriptor interfaceMethod,
                                                      TypeDescriptor decl_interface,
                                                      Dictionary< string, object > propertys,
                                                      Dictionary< string, object > errorProp,
                                                      CompilationInfo compilationInfo)
        {
            // Only the not-found branch below turns this false; every other check adds errors
            // without changing the result.
            bool methodIsImplemented = true;
            // The first lookup uses the interface member's bare name, parameter types, property
            // flag and parameter modifiers.
            MethodDescriptor method = classNode.GetMethodForOverride(interfaceMethod.Name.ToString(), interfaceMethod.ParamTypes, interfaceMethod.IsProperty, interfaceMethod.GetParamModifiers());
            var retry = false;

            if (method == null)
            {
                retry = true;
                string ss = "";
                // On a miss, the lookup is retried with the interface name as a prefix, growing it
                // from the last name part backward. For interface A.B.IFoo and method Run, the
                // tries are IFoo.Run, B.IFoo.Run and A.B.IFoo.Run, stopping at the first hit.
                for (int i = decl_interface.Name.Names.Count - 1; i >= 0; i--)
                {
                    ss = decl_interface.Name.Names[i] + "." + ss;
                    method = classNode.GetMethodForOverride(ss + interfaceMethod.Name.ToString(), interfaceMethod.ParamTypes, interfaceMethod.IsProperty, interfaceMethod.GetParamModifiers());
                    if (method != null)
                        break;
                }
            }
            else if (retry)
            {
                if ((method.ForeMethod.TotalModificators & Modifers.Public) == Modifers.Public
                     || (method.ForeMethod.TotalModificators & Modifers.Private) == Modifers.Private
                     || (method.ForeMethod.TotalModificators & Modifers.Protected) == Modifers.Protected
                     || (method.ForeMethod.TotalModificators & Modifers.Friend) == Modifers.Friend
                     || (method.ForeMethod.TotalModificators & Modifers.ProtectedFrend) == Modifers.ProtectedFrend)
                    compilationInfo.AddErrorMessage("FairlyPRopertyModif", node.Location, interfaceMethod.ForeMethod, interfaceMethod.ForeMethod.OriginalValue);
            }


            // Since && binds tighter than ||, this reads as: not found, or a different return
            // type, or a script method that is not public and was found by its bare name. A
            // qualified match may therefore be non-public.
            if (method == null
                || !method.ReturnType().Equals(interfaceMethod.ReturnType())
                || method.IsInternal
                && (method.ForeMethod.TotalModificators & Modifers.Public) != Modifers.Public
                && !retry)
            {
                // An accessor is recognised by a get_ or set_ prefix at position 0.
                if (interfaceMethod.Name.ToString().IndexOf("get_") == 0 || interfaceMethod.Name.ToString().IndexOf("set_") == 0)
                {
                    // Для property выдаем только одну ошибки на Property
                    if (!propertys.ContainsKey(interfaceMethod.Name.ToString()))
                    {
                        // Strips the four-character prefix; get_Count gives Count. The invariant
                        // upper-casing makes get_Count and set_Count share one HaveNoProp entry.
                        string PropName = interfaceMethod.Name.ToString().Substring(4, interfaceMethod.Name.ToString().Length - 4);
                        if (!errorProp.ContainsKey(PropName.ToUpper(CultureInfo.InvariantCulture)))
                        {
                            errorProp.Add(PropName.ToUpper(CultureInfo.InvariantCulture), new object());
                            compilationInfo.AddErrorMessage("HaveNoProp", node.Location, PropName);
                        }

                        // Marks this accessor name as handled; the key is the full accessor name,
                        // compared case-insensitively.
                        propertys.Add(interfaceMethod.Name.ToString(), new object());
                    }
                }
                else
                    compilationInfo.AddErrorMessage("InterfaceMethodNotSet", node.Location, new string[1] { interfaceMethod.DeclaringType.Name + "." + interfaceMethod.Name.ToString() });

                methodIsImplemented = false;
            }
            else
            {
                // An accessor member matched by a method that is not a property still yields
                // HaveNoProp, but it counts as implemented.
                if ((interfaceMethod.Name.ToString().IndexOf("get_") == 0 || interfaceMethod.Name.ToString().IndexOf("set_") == 0)
                    && !method.ForeMethod.IsProperty)
                {
                    // Для property выдаем только одну ошибки на Property 
                    string PropName = interfaceMethod.ForeMethod.Name.ToString().Substring(4, interfaceMethod.ForeMethod.Name.ToString().Length - 4);
                    if (!errorProp.ContainsKey(PropName.ToUpper(CultureInfo.InvariantCulture)))
                    {
                        errorProp.Add(PropName.ToUpper(CultureInfo.InvariantCulture), new object());
                        compilationInfo.AddErrorMessage("HaveNoProp", node.Location, PropName);
                    }

                }
                // А теперь с хватом добавляем ошибку на Метод
                else if (method.IsShared()
                    ||  (   method.IsInternal
                            && (method.ForeMethod.TotalModificators & Modifers.Abstract) == Modifers.Abstract
                            && (node.TotalModifers & Modifers.Abstract) != Modifers.Abstract
                        )
                    ||  (   method.IsInternal
                            && (method.ForeMethod.TotalModificators & Modifers.Override) == Modifers.Override
                            && method.ForeMethod.ImplementMethods.Count == 0
                            && method.ForeMethod.OverrideMethod == null
                            && method.ForeMethod.HiddenMethod == null)
                    )
                    compilationInfo.AddErrorMessage("WrongImplementModifer", method.ForeMethod.Location);
            }
            // In an abstract type, a non-abstract implementation that the type itself declares is
            // reported. For properties this error shares the per-property dedup set with HaveNoProp.
            if (method != null
                && (!method.IsAbstract())
                && method.DeclaringType.IsAbstract()
                && method.DeclaringType.Equals(classNode)
                )
            {
                // Для property выдаем только одну ошибки на Property
                if (method.ForeMethod.IsProperty)
                {
                    // Here the property name comes from the interface member's ForeMethod, with
                    // the same four-character prefix removed.
                    string PropName = interfaceMethod.ForeMethod.Name.ToString().Substring(4, interfaceMethod.ForeMethod.Name.ToString().Length - 4);
                    if (!errorProp.ContainsKey(PropName.ToUpper(CultureInfo.InvariantCulture)))
                    {
                        errorProp.Add(PropName.ToUpper(CultureInfo.InvariantCulture), new object());
                        compilationInfo.AddErrorMessage("ImplementInNonAbstrctMethodAbstractType", method.ForeMethod.Location);

                    }

                }
                else
                    compilationInfo.AddErrorMessage("ImplementInNonAbstrctMethodAbstractType", method.ForeMethod.Location);
            }
            /*
             * виртуализация метода
             */
            if (method != null
                    && method.IsInternal && method.ForeMethod != null
                    && (method.ForeMethod.TotalModificators & Modifers.Override) != Modifers.Override
                    && (method.ForeMethod.TotalModificators & Modifers.Virtual) != Modifers.Virtual
                    )
            {
                // Updates both the modifier flags and the declared modifier list, so the
                // implementation carries Virtual in both places.
                method.ForeMethod.TotalModificators |= Modifers.Virtual;
                method.ForeMethod.Modificators.Add(new ModifierDecl(Modifers.Virtual));
            }
            return methodIsImplemented;
        }
        
        #endregion Methods
    }
}
