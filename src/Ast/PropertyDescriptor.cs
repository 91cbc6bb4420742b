/*
 * Describes one property in one of three forms: a reflected PropertyInfo (System), a PropertyDecl
 * parsed from Fore source (Internal), or a bare name with no backing object (Undefined).
 * DescriptorType picks the form from whichever backing field is set, and most getters branch on
 * IsSystem first, then IsInternal, falling back to false, null, zero or an empty name. Each
 * constructor fills indexersTypes in declaration order, and both Equals and EqualsSig compare that
 * list element by element. For reflected properties, the ContainingType given at construction
 * resolves generic-parameter return types, and it is passed on when the getter and setter
 * descriptors are built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Дескриптор свойства
    /// </summary>
    public class PropertyDescriptor : Descriptor
    {
        #region fields

        #region clr

        /// <summary>
        /// Рефлексивное свойство
        /// </summary>
        private PropertyInfo clrProperty;

        #endregion

        #region fore

        /// <summary>
        /// Fore свойство
        /// </summary>
        private PropertyDecl foreProperty;

        #endregion

        #region дополнительеые

        /// <summary>
        /// Типы входных параметров для индексированного свойства
        /// </summary>
        private IList<TypeDescriptor> indexersTypes = new List<TypeDescriptor>();

        /// <summary>
        /// Определяющий тип. Используется при получении типа возвращаемого
        /// значения для рефлексивного дескриптора свойства, когда его объявляющим
        /// классом является общих класс с параметрами.
        /// Используется в качестве возвращаемого значения метода ReturnType
        /// </summary>
        private TypeDescriptor ContainingType;

        #endregion

        #endregion

        #region Свойства

        /// <summary>
        /// Дескриптор типа, которому принадлежит свойство
        /// </summary>
        public TypeDescriptor DeclaringType
        {
            // For a reflected property, the ContainingType passed to the constructor wins over
            // PropertyInfo.DeclaringType. This way a constructed generic type supplied by the
            // caller is reported instead of the open declaring class.
            get
            {
                if (IsSystem)
                    return ContainingType != null
                               ? ContainingType
                               : TypeDescriptorManager.GetTypeDescriptor(clrProperty.DeclaringType);
                if (IsInternal)
                    return foreProperty.DeclaringType;
                return null;
            }
        }

        /// <summary>
        /// Сравнивает сигнатуру свойства с другим (его сигнатурой)
        /// </summary>
        /// <param name="compared">Сравниваемое свойство</param>
        /// <returns></returns>
        public Boolean EqualsSig(PropertyDescriptor compared)
        {
            // Unlike Equals, a null argument raises an exception here rather than returning false.
            if (compared == null)
                throw new ArgumentNullException("compared");

            // The counts are compared first, so the loop below indexes only positions that exist
            // in both lists.
            if (!(compared.IndexersCount == IndexersCount)) return false;
            for (int index = 0; index < compared.IndexersCount; index++)
                if (!indexersTypes[index].Equals(compared.indexersTypes[index])) return false;
            // The return type is compared but the name is not, which is the opposite of Equals.
            // Two properties with different names but the same index and return types therefore
            // match here.
            if (!ReturnType().Equals(compared.ReturnType())) return false;

            return true;
        }

        /// <summary>
        /// Признак, указывающий, что данное свойство открытое
        /// </summary>
        public Boolean IsPublic
        {
            get
            {
                if (IsInternal)
                    return (foreProperty.TotalModificators & Modifers.Public) == Modifers.Public;
                if (IsSystem)
                {
                    // GetGetMethod(true) also finds non-public accessors. The getter decides
                    // whenever it exists, and the setter is consulted only for a property without
                    // a getter. For example, a public get with a private set gives IsPublic true
                    // and IsPrivate false.
                    if (clrProperty.GetGetMethod(true) != null)
                        return clrProperty.GetGetMethod(true).IsPublic;
                    if (clrProperty.GetSetMethod(true) != null)
                        return clrProperty.GetSetMethod(true).IsPublic;
                }
                return false;
            }
        }

        /// <summary>
        /// Признак, указывающий, что данное свойство закрытое
        /// </summary>
        public Boolean IsPrivate
        {
            get
            {
                if (IsInternal)
                    return (foreProperty.TotalModificators & Modifers.Private) == Modifers.Private;
                if (IsSystem)
                {
                    if (clrProperty.GetGetMethod(true) != null)
                        return clrProperty.GetGetMethod(true).IsPrivate;
                    if (clrProperty.GetSetMethod(true) != null)
                        return clrProperty.GetSetMethod(true).IsPrivate;
                }
                return false;
            }
        }

        /// <summary>
        /// Признак, указывающий, что данное свойство доверенное
        /// </summary>
        public Boolean IsFrend
        {
            get
            {
                if (IsInternal)
                    return (foreProperty.TotalModificators & Modifers.Friend) == Modifers.Friend;
                if (IsSystem)
                {
                    if (clrProperty.GetGetMethod(true) != null)
                        return clrProperty.GetGetMethod(true).IsAssembly;
                    if (clrProperty.GetSetMethod(true) != null)
                        return clrProperty.GetSetMethod(true).IsAssembly;
                }
                return false;
            }
        }

        /// <summary>
        /// Признак, указывающий, что данное свойство защищенное
        /// </summary>
        public Boolean IsProtected
        {
            get
            {
                if (IsInternal)
                    return (foreProperty.TotalModificators & Modifers.Protected) == Modifers.Protected;
                if (IsSystem)
                {
                    if (clrProperty.GetGetMethod(true) != null)
                        return clrProperty.GetGetMethod(true).IsFamily;
                    if (clrProperty.GetSetMethod(true) != null)
                        return clrProperty.GetSetMethod(true).IsFamily;
                }
                return false;
            }
        }

        /// <summary>
        ///  Признак, указывающий, что данное свойство защищенное доверенное
        /// </summary>
        public Boolean IsProtectedFriend
        {
            get
            {
                if (IsInternal)
                    return (foreProperty.TotalModificators & Modifers.ProtectedFrend) == Modifers.ProtectedFrend;
                if (IsSystem)
                {
                    if (clrProperty.GetGetMethod(true) != null)
                        return clrProperty.GetGetMethod(true).IsFamilyOrAssembly;
                    if (clrProperty.GetSetMethod(true) != null)
                        return clrProperty.GetSetMethod(true).IsFamilyOrAssembly;
                }
                return false;
            }
        }

        /// <summary>
        /// Принять визитора
        /// </summary>
        /// <param name="visitor">Визитор</param>
        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
            visitor.Visit(this);
        }

        /// <summary>
        /// Установка имени элемента.
        /// </summary>
        public override LongName Name
        {
            get
            {
                // A stored name with non-empty text always wins. Only the LongName constructor
                // leaves the name to the base class, so only that path can fall through to the
                // declaration or the reflected name.
                if (!String.IsNullOrEmpty(name.ToString())) return name;
                if (IsInternal)
                    return new LongName(foreProperty.Name.Text);
                if (IsSystem)
                    return new LongName(clrProperty.Name);
                return new LongName("");
            }
            set { name = value; }
        }

        /// <summary>
        /// Пакет модификаторов свойства 
        /// </summary>
        /// <remarks>
        /// Модификаторы как битовые метки
        /// </remarks>
        public Modifers Attributes
        {
            get
            {
                if (IsSystem)
                {
                    Modifers mod = 0;
                    // The setter is preferred here, which is the reverse of the Is* properties. So
                    // a property with a public getter and a private setter reports Private here
                    // while IsPublic is true.
                    MethodInfo method = ClrProperty.GetSetMethod(true) ?? ClrProperty.GetGetMethod(true);
                    // MemberAccessMask keeps only the access bits, so exactly one of the equality
                    // tests can match. Static, Virtual, Final and Abstract are then OR-ed in from
                    // the full attributes. A public static accessor, for example, yields Public |
                    // Shared.
                    MethodAttributes attrs = method.Attributes & MethodAttributes.MemberAccessMask;
                    if (attrs == MethodAttributes.Public)
                        mod = Modifers.Public;
                    if (attrs == MethodAttributes.Family)
                        mod = Modifers.Protected;
                    if (attrs == MethodAttributes.Assembly)
                        mod = Modifers.Friend;
                    if (attrs == MethodAttributes.FamORAssem)
                        mod = Modifers.ProtectedFrend;
                    if (attrs == MethodAttributes.Private)
                        mod = Modifers.Private;

                    if ((method.Attributes & MethodAttributes.Static) == MethodAttributes.Static)
                        mod |= Modifers.Shared;
                    if ((method.Attributes & MethodAttributes.Virtual) == MethodAttributes.Virtual)
                        mod |= Modifers.Virtual;
                    if ((method.Attributes & MethodAttributes.Final) == MethodAttributes.Final)
                        mod |= Modifers.Final;
                    if ((method.Attributes & MethodAttributes.Abstract) == MethodAttributes.Abstract)
                        mod |= Modifers.Abstract;
                    return mod;
                }
                if (IsInternal)
                {
                    return foreProperty.TotalModificators;
                }
                return 0;
            }
        }

        /// <summary>
        /// Дескрипторы типов входных параметров индексированного свойства
        /// </summary>
        public IList<TypeDescriptor> IndexersTypes
        {
            get { return indexersTypes; }
            // Replacing the list also changes IndexersCount and what Equals and EqualsSig compare,
            // because both read this list rather than the backing property.
            set { indexersTypes = value; }
        }

        /// <summary>
        /// Признак, указывающий, что свойство только для чтения
        /// </summary>
        public Boolean IsReadOnly()
        {
            if (IsSystem)
            {
                // A reflected property counts as read-only only when it has no setter of any
                // accessibility, private ones included.
                if (clrProperty.GetSetMethod(true) == null) return true;
                return false;
            }
            if (IsInternal)
                return foreProperty.IsReadOnly;
            // A descriptor with no backing object reports true here and also from IsWriteOnly.
            return true;
        }

        /// <summary>
        /// Признак, указывающий, что свойство только для записи
        /// </summary>
        public Boolean IsWriteOnly()
        {
            if (IsSystem)
            {
                if (clrProperty.GetGetMethod(true) == null) return true;
                return false;
            }
            if (IsInternal)
                return foreProperty.IsWriteOnly;
            return true;
        }

        /// <summary>
        /// Количество вариантов формального параметра
        /// </summary>
        public int IndexersCount
        {
            // The count comes from the stored list, not from the reflected index parameters, so it
            // follows any list assigned through IndexersTypes.
            get { return IndexersTypes.Count; }
        }

        /// <summary>
        ///  Переопределенное хеш представление
        /// </summary>
        public override Int32 GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Возвращает тип возвращаемого значения
        /// </summary>
        public TypeDescriptor ReturnType()
        {
            // When the property type is a generic parameter whose position falls inside
            // ContainingType.GenericParams, the matching argument is returned. For example, a
            // property of type T at position 0 in a containing type with GenericParams [Int32]
            // yields the Int32 descriptor. This path reads ContainingType, so a reflected
            // generic-typed property needs one supplied at construction.
            if (IsSystem)
                if (clrProperty.PropertyType.IsGenericParameter &&
                    (clrProperty.PropertyType.GenericParameterPosition < ContainingType.GenericParams.Count))
                    return ContainingType.GenericParams[clrProperty.PropertyType.GenericParameterPosition];
                else return TypeDescriptorManager.GetTypeDescriptor(clrProperty.PropertyType);
            // Every non-System descriptor reaches this line and reads the declaration's RetType.
            return foreProperty.RetType;
        }

        #region Наследие от объекта

        /// <summary>
        /// Переопределенное равенство
        /// </summary>
        public override Boolean Equals(object obj)
        {
            PropertyDescriptor target = obj as PropertyDescriptor;
            if (target == null) return false;

            int selfParamCount = IndexersCount;
            int targetParamCount = target.IndexersCount;

            // The index counts and types are checked before the name. The return type is never
            // checked, so "Item" and "ITEM" with equal index types compare equal, since the name
            // test ignores case under the invariant culture.
            if (selfParamCount != targetParamCount)
                return false;

            for (Int32 paramNo = 0; paramNo < targetParamCount; paramNo++)
            {
                if (!target.IndexersTypes[paramNo].Equals(IndexersTypes[paramNo]))
                    return false;
            }

            if (string.Compare(target.Name.ToString(), Name.ToString(), true,
                               CultureInfo.InvariantCulture) != 0)
                return false;

            return true;
        }

        #endregion

        /// <summary>
        /// Признак, указывающий, что это статическое свойство
        /// </summary>
        public Boolean IsShared()
        {
            // The declaration's Shared flag decides for Internal descriptors. For reflected ones
            // the setter's IsStatic is used first and the getter's only when there is no setter,
            // the same order as Attributes.
            if (IsInternal && (foreProperty.TotalModificators & Modifers.Shared) == Modifers.Shared)
                return true;
            if (IsSystem)
            {
                if (ClrProperty.GetSetMethod(true) != null)
                    return ClrProperty.GetSetMethod(true).IsStatic;
                if (ClrProperty.GetGetMethod(true) != null)
                    return ClrProperty.GetGetMethod(true).IsStatic;
            }
            return false;
        }

        #region создание дескриптора

        /// <summary>
        /// Создание дескриптора свойства на основе рефлексивного свойства
        /// </summary>
        /// <param name="clrProperty">Рефлексивное свойство</param>
        /// <param name="iContainingType">Дескриптор типа, которому принадлежит данное свойство</param>
        public PropertyDescriptor(PropertyInfo clrProperty, TypeDescriptor iContainingType)
        {
            // ContainingType is stored before anything else because ReturnType, DeclaringType,
            // GetMethod and SetMethod all read it for this System form.
            ContainingType = iContainingType;
            this.clrProperty = clrProperty;
            // The name is set explicitly, so the Name getter returns it without consulting
            // clrProperty again.
            Name = new LongName(clrProperty.Name);
            // The index parameters are mapped through TypeDescriptorManager in declared order, so
            // position i in IndexersTypes corresponds to parameter i of the reflected property.
            ParameterInfo[] parameters = ClrProperty.GetIndexParameters();
            foreach (ParameterInfo param in parameters)
            {
                IndexersTypes.Add(TypeDescriptorManager.GetTypeDescriptor(param.ParameterType));
            }
        }

        /// <summary>
        /// Создание дескриптора свойства на основе Fore свойства
        /// </summary>
        /// <param name="foreProperty">Fore свойство</param>
        public PropertyDescriptor(PropertyDecl foreProperty)
        {
            // A null declaration leaves the descriptor Undefined, with an empty indexer list and
            // the inherited name.
            if (foreProperty == null) return;
            this.foreProperty = foreProperty;
            Name = new LongName(foreProperty.Name.Text);
            Location = foreProperty.Location;
            OriginalValue = foreProperty.OriginalValue;
            // The indexer types come from each declared VarDecl in order, giving the same
            // positional layout as the reflected constructor.
            foreach (VarDecl param in foreProperty.Indexers)
            {
                IndexersTypes.Add(param.VarType);
            }
        }

        /// <summary>
        /// Создание дескриптора свойства на основе имени и типов параметров
        /// </summary>
        /// <param name="name">Имя свойства</param>
        /// <param name="paramTypes">Типы параметров свойства</param>
        /// <param name="retType">Возвращаемый тип</param>
        public PropertyDescriptor(string name, TypeDescriptor[] paramTypes, TypeDescriptor retType)
        {
            // The name is appended to the parts of the inherited name object rather than replacing
            // it.
            this.name.Names.Add(name);
            // A PropertyDecl is built so that DescriptorType reports Internal, and so that
            // ReturnType and the indexer checks have a declaration to read.
            foreProperty = new PropertyDecl();
            foreProperty.Name = new Identifier(name, FileRange.Empty());
            for (int index = 0; index < paramTypes.Length; index++)
            {
                VarDecl param = new VarDecl();
                // Generated parameters are named "p0", "p1" and so on, and carry empty file
                // ranges.
                param.Name = new Identifier("p" + index, FileRange.Empty());
                param.VarType = paramTypes[index];
                foreProperty.Indexers.Add(param);
            }
            // The caller's array itself becomes the indexer list. An array used through IList is
            // fixed-size, so adding to IndexersTypes after this constructor throws
            // NotSupportedException.
            indexersTypes = paramTypes;
            foreProperty.RetType = retType;
        }

        /// <summary>
        /// Создание дескриптора свойства по имени
        /// </summary>
        /// <param name="name">Имя</param>
        public PropertyDescriptor(LongName name) : base(name)
        {
        }

        #endregion

        #region Получаемые методы СЕТЕР И ГЕТТЕР

        /// <summary>
        /// Дескриптор метода получения значения
        /// </summary>
        public MethodDescriptor GetMethod
        {
            get
            {
                // The System branch passes the same ContainingType that was given at construction.
                // Unlike SetMethod, it does not check whether a getter exists before building the
                // descriptor.
                if (IsSystem)
                    return new MethodDescriptor(clrProperty.GetGetMethod(true), ContainingType);
                // An Internal property whose declaration has no get accessor yields null.
                if (IsInternal && foreProperty.GetMethod != null)
                    return new MethodDescriptor(foreProperty.GetMethod);
                return null;
            }
        }

        /// <summary>
        /// Дескриптор метода установки значения
        /// </summary>
        public MethodDescriptor SetMethod
        {
            get
            {
                if (IsSystem)
                {
                    MethodInfo method = clrProperty.GetSetMethod(true);
                    // A reflected property with no setter of any accessibility yields null instead
                    // of a descriptor.
                    if (method != null)
                        return new MethodDescriptor(method, ContainingType);
                    return null;
                }
                if (IsInternal && foreProperty.SetMethod != null)
                    return new MethodDescriptor(foreProperty.SetMethod);
                return null;
            }
        }

        #endregion


        /// <summary>
        /// Тип дескриптора
        /// </summary>
        public override DescriptorType DescriptorType
        {
            get
            {
                // clrProperty is checked first, so if both backing fields are set the descriptor
                // counts as System. Assigning either field through its property setter later
                // changes the kind.
                if (clrProperty != null)
                    return DescriptorType.System;
                if (foreProperty != null)
                    return DescriptorType.Internal;
                return DescriptorType.Undefined;
            }
        }

        /// <summary>
        /// Рефлексивное свойство
        /// </summary>
        public PropertyInfo ClrProperty
        {
            get { return clrProperty; }
            set { clrProperty = value; }
        }

        /// <summary>
        /// Fore свойство
        /// </summary>
        public PropertyDecl ForeProperty
        {
            get { return foreProperty; }
            set { foreProperty = value; }
        }

        #endregion
    }
}
