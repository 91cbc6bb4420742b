/*
 * Describes one event that comes either from a reflected CLR event (EventInfo) or from a Fore
 * source declaration (EventDecl), and answers questions about its declaring type, access level,
 * static or abstract state, handler type and name by branching on which of the two is present. For
 * a reflected event, access and flags come from the add accessor, with the remove accessor used
 * only when no add accessor exists. For a source event they come from bit tests on
 * TotalModificators. Both fields are read on every access and nothing is cached, so assigning
 * ClrEvent or ForeEvent changes every later answer. With neither field set, DescriptorType reports
 * Undefined.
 */
using System;
using System.Reflection;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Дескриптор события.
    /// </summary>
    public class EventDescriptor : Descriptor
    {
        /// <summary>
        /// Декларация системного события.
        /// </summary>
        private System.Reflection.EventInfo clrEvent;

        /// <summary>
        /// Декларация события.
        /// </summary>
        private EventDecl foreEvent;

        #region Реализация интерфейса IDescriptor
        /// <summary>
        /// Тип класса, в котором определено данное событие.
        /// </summary>
        public TypeDescriptor DeclaringType
        {
            // A reflected declaring type is mapped through TypeDescriptorManager, a source event
            // returns its declaration's own type, and anything else yields null.
            get
            {
                if (IsSystem)
                    return TypeDescriptorManager.GetTypeDescriptor(clrEvent.DeclaringType);
                if (IsInternal)
                    return foreEvent.DeclaringType;

                return null;
            }
        }

        

        /// <summary>
        /// Признак того, что событие является абстрактным.
        /// </summary>
        /// <returns>Результат проверки</returns>
        public bool IsAbstract()
        {
            // A source event counts as abstract only when the Abstract bit is set. A source event
            // without that bit falls through to the System branch and then to false.
            if (IsInternal && (foreEvent.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
                return true;
            if (IsSystem)
            {
                // GetAddMethod(true) also returns non-public accessors, so a private add accessor
                // still decides the answer. The remove accessor is consulted only when there is no
                // add accessor.
                if (clrEvent.GetAddMethod(true) != null)
                    return clrEvent.GetAddMethod(true).IsAbstract;
                if (clrEvent.GetRemoveMethod(true) != null)
                    return clrEvent.GetRemoveMethod(true).IsAbstract;

            }
            return false;
        }

        /// <summary>
        /// Признак того, что событие является Public.
        /// </summary>
        public bool IsPublic
        {
            get
            {
                // For a source event, TotalModificators = Public | Shared gives IsPublic true here
                // and IsShared true below, because each flag is tested on its own bit.
                if (IsInternal)
                    return (foreEvent.TotalModificators & Modifers.Public) == Modifers.Public;
                if (IsSystem)
                {
                    if (clrEvent.GetAddMethod(true) != null)
                        return clrEvent.GetAddMethod(true).IsPublic;
                    if (clrEvent.GetRemoveMethod(true) != null)
                        return clrEvent.GetRemoveMethod(true).IsPublic;
                }
                return false;
            }
        }

        /// <summary>
        /// Признак того, что событие является Private.
        /// </summary>
        public bool IsPrivate
        {
            get
            {
                if (IsInternal)
                    return (foreEvent.TotalModificators & Modifers.Private) == Modifers.Private;
                if (IsSystem)
                {
                    if (clrEvent.GetAddMethod(true) != null)
                        return clrEvent.GetAddMethod(true).IsPrivate;
                    if (clrEvent.GetRemoveMethod(true) != null)
                        return clrEvent.GetRemoveMethod(true).IsPrivate;
                }
                return false;
            }
        }

        /// <summary>
        /// Признак того, что событие является Friend.
        /// </summary>
        public bool IsFrend
        {
            get
            {
                if (IsInternal)
                    return (foreEvent.TotalModificators & Modifers.Friend) == Modifers.Friend;
                if (IsSystem)
                {
                    // In reflection the Friend level corresponds to IsAssembly, the CLR
                    // assembly-only access.
                    if (clrEvent.GetAddMethod(true) != null)
                        return clrEvent.GetAddMethod(true).IsAssembly;
                    if (clrEvent.GetRemoveMethod(true) != null)
                        return clrEvent.GetRemoveMethod(true).IsAssembly;
                }
                return false;
            }
        }

        /// <summary>
        /// Признак того, что событие является Protected.
        /// </summary>
        public bool IsProtected
        {
            get
            {
                if (IsInternal)
                    return (foreEvent.TotalModificators & Modifers.Protected) == Modifers.Protected;
                if (IsSystem)
                {
                    // Protected maps to IsFamily, which is access from derived types only.
                    if (clrEvent.GetAddMethod(true) != null)
                        return clrEvent.GetAddMethod(true).IsFamily;
                    if (clrEvent.GetRemoveMethod(true) != null)
                        return clrEvent.GetRemoveMethod(true).IsFamily;
                }
                return false;
            }
        }

        /// <summary>
        /// Признак того, что событие является Protected Friend.
        /// </summary>
        public bool IsProtectedFriend
        {
            get
            {
                // The test succeeds only when every bit of the ProtectedFrend value is set in
                // TotalModificators.
                if (IsInternal)
                    return (foreEvent.TotalModificators & Modifers.ProtectedFrend) == Modifers.ProtectedFrend;
                if (IsSystem)
                {
                    // ProtectedFrend maps to IsFamilyOrAssembly, the combined family-or-assembly
                    // access level.
                    if (clrEvent.GetAddMethod(true) != null)
                        return clrEvent.GetAddMethod(true).IsFamilyOrAssembly;
                    if (clrEvent.GetRemoveMethod(true) != null)
                        return clrEvent.GetRemoveMethod(true).IsFamilyOrAssembly;
                }
                return false;
            }
        }

        /// <summary>
        /// Признак того, что событие является Shared.
        /// </summary>
        public bool IsShared()
        {
            if (IsInternal)
                return (foreEvent.TotalModificators & Modifers.Shared) == Modifers.Shared;
            if (IsSystem)
            {
                // Shared maps to a static accessor, so an event on a static class or a static
                // event reports true.
                if (clrEvent.GetAddMethod(true) != null)
                    return clrEvent.GetAddMethod(true).IsStatic;
                if (clrEvent.GetRemoveMethod(true) != null)
                    return clrEvent.GetRemoveMethod(true).IsStatic;
            }
            return false;
        }
        
        /// <summary>
        /// Имя события.
        /// </summary>
        public override LongName Name
        {
            get 
            {
                // An explicitly assigned name wins. Otherwise the name is built from the
                // declaration as a one-part LongName, so a reflected event named Click yields the
                // single part "Click".
                if (!String.IsNullOrEmpty(name.ToString()))
                    return name;

                if (IsInternal)
                    return new LongName(new string[] {foreEvent.Name.Text});
                if (IsSystem)
                    return new LongName(new string[] { clrEvent.Name });

                // With no name and no declaration, the result is a LongName holding one empty
                // part, not null.
                return new LongName(new string[] { "" });
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Применить визитор.
        /// </summary>
        /// <param name="visitor">Визитор.</param>
        public override void AcceptVisitor(IAstVisitor visitor)
        {
            // A null visitor raises ArgumentNullException here, before any dispatch.
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            visitor.Visit(this);
        }
        #endregion


        /// <summary>
        /// Конструктор дескриптора системной декларации.
        /// </summary>
        /// <param name="clrLocal">Системная декларация.</param>
        public EventDescriptor(System.Reflection.EventInfo clrLocal)
        {
            // The argument is stored without a check. A null value leaves both fields null, so
            // DescriptorType reports Undefined.
            clrEvent = clrLocal;
        }

        /// <summary>
        /// Конструктор дескриптора пользовательской декларации.
        /// </summary>
        /// <param name="foreEvent">Пользовательская декларация.</param>
        public EventDescriptor(EventDecl foreEvent)
        {
            // A null declaration returns early, which leaves foreEvent unset and OriginalValue
            // untouched.
            if (foreEvent == null)
                return;
            
            this.foreEvent = foreEvent;
            // OriginalValue is copied from the declaration so that the descriptor carries the same
            // value as the source node.
            OriginalValue = foreEvent.OriginalValue;
        }

        /// <summary>
        /// Конструктор дескриптора.
        /// </summary>
        /// <param name="name">Полное квалифицированное имя.</param>
        public EventDescriptor(LongName name)
            :base(name)
        { }

        /// <summary>
        /// Возвращает тип диксриптора.
        /// </summary>
        public override DescriptorType DescriptorType
        {
            get
            {
                // The reflected event is checked first, so a descriptor holding both declarations
                // reports System.
                if (clrEvent != null)
                    return DescriptorType.System;
                
                if (foreEvent != null)
                    return DescriptorType.Internal;
                
                return DescriptorType.Undefined;
            }
        }

        /// <summary>
        /// Получить тип события.
        /// </summary>
        public TypeDescriptor EventType
        {
            // A reflected event yields its delegate handler type, and a source event yields its
            // declaration's BaseType. GenerateDescriptor returns the same values.
            get
            {
                if (clrEvent != null)
                    return TypeDescriptorManager.GetTypeDescriptor(clrEvent.EventHandlerType);
                if (foreEvent != null)
                    return foreEvent.BaseType;

                return null;
            }
        }

        /// <summary>
        /// Ссылка на системную декларацию события.
        /// </summary>
        public System.Reflection.EventInfo ClrEvent
        {
            get { return clrEvent; }
            // Replacing the EventInfo immediately changes DescriptorType and every
            // reflection-based answer.
            set { clrEvent = value; }
        }

        /// <summary>
        /// Ссылка на пользовательскую декларацию события.
        /// </summary>
        public EventDecl ForeEvent
        {
            get { return foreEvent; }
            // Replacing the declaration immediately changes DescriptorType and every source-based
            // answer.
            set { foreEvent = value; }
        }
        /// <summary>
        /// Генерирует TypeDescriptor для данного дескриптора.
        /// </summary>
        /// <returns>Новый TypeDescriptor.</returns>
        public TypeDescriptor GenerateDescriptor()
        {
            // This computes the same result as EventType, but branches through IsSystem and
            // IsInternal instead of direct null checks.
            if (IsSystem)
                return TypeDescriptorManager.GetTypeDescriptor(clrEvent.EventHandlerType);
            if (IsInternal)
                return foreEvent.BaseType;

            return null;
        }

        /// <summary>
        /// Collects the event's modifiers as one Modifers value. Reflected accessors are translated
        /// into Fore flags, and source events return their stored modifiers.
        /// </summary>
        public Modifers Attributes
        {
            get
            {
                if (IsSystem)
                {
                    // The result starts empty. Exactly one access level is assigned from the
                    // masked attribute, and then Shared, Virtual, Final and Abstract are OR-ed on,
                    // so a public static add accessor gives Public | Shared.
                    Modifers access = 0;
                    MethodInfo method = clrEvent.GetAddMethod(true);
                    if (method == null)
                        method = clrEvent.GetRemoveMethod(true);

                    // Masking with MemberAccessMask strips flags such as Static or Virtual, so
                    // each comparison below matches a single access level. Levels not listed, such
                    // as FamANDAssem, leave no access bit set.
                    MethodAttributes attribute = method.Attributes & MethodAttributes.MemberAccessMask;
                    // Public
                    if (attribute == MethodAttributes.Public)
                        access = Modifers.Public;

                    // Protected
                    if (attribute == MethodAttributes.Family)
                        access = Modifers.Protected;


                    // Friend
                    if (attribute == MethodAttributes.Assembly)
                        access = Modifers.Friend;


                    // ProtectedFriend
                    if (attribute == MethodAttributes.FamORAssem)
                        access = Modifers.ProtectedFrend;

                    // Private
                    if (attribute == MethodAttributes.Private)
                        access = Modifers.Private;

                    // Shared
                    if ((method.Attributes & MethodAttributes.Static) == MethodAttributes.Static)
                        access = access | Modifers.Shared;
    
                    // Virtual
                    if ((method.Attributes & MethodAttributes.Virtual) == MethodAttributes.Virtual)
                        access = access | Modifers.Virtual;
                    
                    // Final
                    if ((method.Attributes & MethodAttributes.Final) == MethodAttributes.Final)
                        access = access | Modifers.Final;

                    // Abstract is added independently of Virtual, so an abstract accessor usually
                    // produces Virtual | Abstract together.
                    if ((method.Attributes & MethodAttributes.Abstract) == MethodAttributes.Abstract)
                        access = access | Modifers.Abstract;
                    return access;
                }
                else if (IsInternal)
                {
                    // A source event returns its TotalModificators unchanged, including any bits
                    // beyond access level.
                    return foreEvent.TotalModificators;

                }

                // An event with neither declaration yields an empty set of modifiers.
                return (Modifers)0;
            }
        }
    }
}
