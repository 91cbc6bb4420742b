using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Дескриптор конструктора
    /// </summary>
    public class ConstructorDescriptor : Descriptor
    {
        /// <summary>
        /// Признак, указывающий, что конструктор унаследован
        /// </summary>
        private bool isInherited;

        /// <summary>
        /// Типы входных параметров метода для рефлексируемого метода
        /// </summary>
        private IList<ParameterInfo> clrParameters;

        /// <summary>
        /// Дескриптор типа, которому принадлежит конструктор
        /// </summary>
        public TypeDescriptor DeclaringType
        {
            get
            {
                // Reflected constructors take their owner from the CLR type; script constructors
                // keep the owner recorded in their declaration, and an unresolved descriptor has
                // none.
                if (IsSystem)
                    return TypeDescriptorManager.GetTypeDescriptor(clrConstructor.DeclaringType);
                if (IsInternal)
                    return foreConstructor.DeclaringType;
                return null;
            }
        }

        /// <summary>
        /// Свойство, указывающее, что последний параметр конструктора - ParamArray
        /// </summary>
        public bool HasParamArray
        {
            get
            {
                // ParametersCount includes the trailing parameter array, while
                // FormalParametersCount leaves it out, so the two differ only when such an array
                // is present.
                int parametersCount = ParametersCount;
                if (parametersCount > 0) // не пустой метод
                {
                    if (IsInternal &&
                        foreConstructor.Parameters[parametersCount - 1].Modifier == ParamModifier.ParamArray)
                        return true;
                    // For reflected constructors the parameter array is detected by comparing the
                    // two counts, so this test follows the ParamArrayAttribute check in
                    // FormalParametersCount.
                    if (IsSystem && (FormalParametersCount < parametersCount))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Признак, указывающий, что данный конструктор открытый
        /// </summary>
        public bool IsPublic
        {
            get
            {
                // A script declaration answers from its own modifier flags; the reflected branch
                // maps the CLR access check of the same name.
                if (IsInternal)
                    return (foreConstructor.TotalModificators & Modifers.Public) == Modifers.Public;
                return IsSystem && clrConstructor.IsPublic;
            }
        }

        /// <summary>
        /// Признак, указывающий, что данный конструктор закрытый
        /// </summary>
        public bool IsPrivate
        {
            get
            {
                if (IsInternal)
                    return (foreConstructor.TotalModificators & Modifers.Private) == Modifers.Private;
                return IsSystem && clrConstructor.IsPrivate;
            }
        }

        /// <summary>
        /// Признак, указывающий, что данный конструктор доверенный
        /// </summary>
        public bool IsFrend
        {
            get
            {
                if (IsInternal)
                    return (foreConstructor.TotalModificators & Modifers.Friend) == Modifers.Friend;
                return IsSystem && clrConstructor.IsAssembly;
            }
        }

        /// <summary>
        /// Признак, указывающий, что данный конструктор защищенный
        /// </summary>
        public bool IsProtected
        {
            get
            {
                if (IsInternal)
                    return (foreConstructor.TotalModificators & Modifers.Protected) == Modifers.Protected;
                return IsSystem && clrConstructor.IsFamily;
            }
        }

        /// <summary>
        ///  Признак, указывающий, что данный конструктор защищенный доверенный
        /// </summary>
        public bool IsProtectedFriend
        {
            get
            {
                if (IsInternal)
                    return (foreConstructor.TotalModificators & Modifers.ProtectedFrend) == Modifers.ProtectedFrend;
                // IsFamilyOrAssembly matches the Attributes getter, which maps ProtectedFrend
                // from FamORAssem.
                return IsSystem && clrConstructor.IsFamilyOrAssembly;
            }
        }

        /// <summary>
        /// Установка имени элемента.
        /// </summary>
        public override LongName Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Выполнить визит
        /// </summary>
        /// <param name="visitor"> Визитор</param>
        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
            visitor.Visit(this);
        }

        /// <summary>
        /// Параметры конструктора для рефлексисруемого
        /// </summary>
        public IList<ParameterInfo> ClrParameters
        {
            get { return clrParameters; }
            set { clrParameters = value; }
        }

        /// <summary>
        /// Признак, указывающий, что конструктор унаследован
        /// </summary>
        public bool IsInherited
        {
            get { return isInherited; }
            set { isInherited = value; }
        }

        /// <summary>
        /// Признак, указывающий, что это статический конструктор
        /// </summary>
        public bool IsShared()
        {
            // Static status comes from the Shared flag for script constructors and from
            // ConstructorInfo.IsStatic for reflected ones; an unresolved descriptor is never
            // shared.
            if (IsInternal && (ForeConstructor.TotalModificators & Modifers.Shared) == Modifers.Shared)
                return true;
            if (IsSystem && ClrConstructor.IsStatic)
                return true;
            return false;
        }

        /// <summary>
        /// Пакет модификаторов конструтора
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
                    // The access bits form a numbered field rather than separate flags, so they
                    // are masked and compared for equality, and exactly one branch below can
                    // match.
                    MethodAttributes attrs = ClrConstructor.Attributes & MethodAttributes.MemberAccessMask;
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

                    // The remaining flags are independent bits and are added on top of the access
                    // value.
                    if ((ClrConstructor.Attributes & MethodAttributes.Static) == MethodAttributes.Static)
                        mod |= Modifers.Shared;
                    if ((ClrConstructor.Attributes & MethodAttributes.Virtual) == MethodAttributes.Virtual)
                        mod |= Modifers.Virtual;
                    if ((ClrConstructor.Attributes & MethodAttributes.Final) == MethodAttributes.Final)
                        mod |= Modifers.Final;
                    if ((ClrConstructor.Attributes & MethodAttributes.Abstract) == MethodAttributes.Abstract)
                        mod |= Modifers.Abstract;
                    return mod;
                }
                if (IsInternal)
                {
                    // Script constructors already keep their modifiers in the Modifers bit set, so
                    // no mapping is needed.
                    return ForeConstructor.TotalModificators;
                }
                return 0;
            }
        }

        /// <summary>
        /// Типы формальных параметров конструктора
        /// </summary>
        /// <param name="paramNo">Индекс параметра</param>
        /// <returns>Возвращает тип параметра с индексом paramNo </returns>
        public TypeDescriptor ParamType(int paramNo)
        {
            // Indexes past the fixed parameters fall into the parameter array, so overload
            // resolution can ask for any argument position. For example, with (int a, params
            // string[] b), index 0 gives int and indexes 1, 2, 3 give string. Without a parameter
            // array, such indexes yield null.
            if (paramNo < FormalParametersCount)
                return paramTypes[paramNo];
            else if ((ParamArrayType != null) && (paramNo >= FormalParametersCount))
                return ParamArrayType;
            else return null;
        }

        /// <summary>
        /// Тип элементов параметра ParamArray
        /// </summary>
        public TypeDescriptor ParamArrayType
        {
            get
            {
                int parametersCount = ParametersCount;
                if (parametersCount > 0)
                {
                    if (IsInternal &&
                        foreConstructor.Parameters[parametersCount - 1].Modifier == ParamModifier.ParamArray)
                        return foreConstructor.Parameters[parametersCount - 1].Type.ArrayType;
                    if (IsSystem && (FormalParametersCount < parametersCount))
                        return TypeDescriptorManager.GetTypeDescriptor(
                            clrParameters[parametersCount - 1].ParameterType.GetElementType());
                }
                return null;
            }
        }

        /// <summary>
        /// Проверяет является ли параметр под индексом (по порядку слева направо) модифицируемым ссылочным
        /// (входящим и выходящим), ссылочным входящим (без модификатора var или out), выходящим .
        /// Используется при выполнении перегрузки, отсеивая заведомо неподходящие методы.
        /// Важно! Проверяемый параметр не может быть ParamArray!
        /// </summary>
        /// <param name="index">Индекс проверяемого параметра</param>
        /// <returns></returns>
        public ParamModifier ParamModifer(int index)
        {
            if (IsInternal)
            {
                // The test is against the full parameter count, so an index equal to
                // FormalParametersCount reaches the parameter list only when a parameter array
                // slot exists.
                if (index >= ParametersCount) return ParamModifier.None;
                return ForeConstructor.Parameters[index].Modifier;
            }

            if (IsSystem)
            {
                if (index >= ParametersCount) return ParamModifier.None;
                // The CLR marks both ref and out parameters as by-ref types; only the IsOut flag
                // tells them apart. By-ref without out maps to Var, and by-ref with out maps to
                // Out.
                bool isRef = ClrParameters[index].ParameterType.IsByRef;
                bool isOut = ClrParameters[index].IsOut;
                if (!isRef)
                {
                    return ParamModifier.None;
                }
                else if (isRef && (!isOut))
                {
                    return ParamModifier.Var;
                }
                else if (isRef && isOut)
                {
                    return ParamModifier.Out;
                }
            }
            return ParamModifier.None;
        }

        /// <summary>
        /// Переопределенное скриптовое представление
        /// </summary>
        public override string ToString()
        {
            return DescriptorType + @":" + Name;
        }

        /// <summary>
        /// Переопределенное хеш представление
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Дескриптор типа, представляющего класс - тип, к которому относится конструктор
        /// </summary>
        public TypeDescriptor ObjectType
        {
            get
            {
                if (IsSystem)
                    return TypeDescriptorManager.GetTypeDescriptor(clrConstructor.DeclaringType);
                return foreConstructor.RetType;
            }
        }

        /// <summary>
        /// This starts as an empty array so that ParamTypes is never null for descriptors made by
        /// the constructors that fill it.
        /// </summary>
        private TypeDescriptor[] paramTypes = new TypeDescriptor[] { };

        #region создание дескриптора

        /// <summary>
        /// Создание дескриптора конструктора на основе Fore конструктора
        /// </summary>
        /// <param name="foreConstructor">Fore конструктор</param>
        public ConstructorDescriptor(ConstructorDecl foreConstructor)
        {
            this.foreConstructor = foreConstructor;
            // Script constructors always take their name from the declaration; the reflected
            // constructor below may take it from an attribute instead.
            Name = new LongName(foreConstructor.Name.Text);

            List<TypeDescriptor> list = new List<TypeDescriptor>();
            foreach (Param param in foreConstructor.Parameters)
            {
                list.Add(param.Type);
            }
            paramTypes = list.ToArray();
        }

        /// <summary>
        /// Создание дескриптора конструктора на основе рефлексивного конструктора
        /// </summary>
        /// <param name="clrConstructor">Рефлексивный конструктор</param>
        public ConstructorDescriptor(ConstructorInfo clrConstructor)
        {
            object[] atributes = clrConstructor.GetCustomAttributes(false);
            foreach (object atr in atributes)
            {
                Type atType = atr.GetType();
                // The attribute is matched by its full name without regard to case, not by its
                // type, so no reference to the assembly that declares it is needed.
                if (String.Compare(atType.FullName, @"Fore.Compiler.ConstructorNameAttribute", true, CultureInfo.InvariantCulture) == 0) // атрибут задания имени конструктора
                {
                    // The getter is found by its accessor name and called by reflection. Appending
                    // the empty string turns a null result into an empty string, so only a
                    // non-empty name replaces the default.
                    MethodInfo getName = atType.GetMethod(@"get_NAME", new Type[] { });
                    if (getName != null)
                    {
                        String sName = getName.Invoke(atr, new object[] { }) + @"";
                        if (!String.IsNullOrEmpty(sName))
                        {
                            Name = new LongName(sName);
                        }
                    }
                }
            }
            clrParameters = clrConstructor.GetParameters();
            // Without the naming attribute, the constructor takes the simple name of its declaring
            // type.
            if (Name.Names.Count == 0)
            {
                Name = new LongName(clrConstructor.DeclaringType.Name);
            }
            // clrConstructor is set only after the name is resolved, so DescriptorType stays
            // Unresolved until this point.
            this.clrConstructor = clrConstructor;
            List<TypeDescriptor> list = new List<TypeDescriptor>();
            foreach (ParameterInfo parameter in clrParameters)
            {
                list.Add(TypeDescriptorManager.GetTypeDescriptor(parameter.ParameterType));
            }
            paramTypes = list.ToArray();

        }

        /// <summary>
        /// Создание дескриптора конструктора по имени и типам параметров
        /// </summary>
        /// <param name="name">Имя</param>
        /// <param name="paramTypes">Типы параметров</param>
        public ConstructorDescriptor(String name, TypeDescriptor[] paramTypes)
        {
            Name = new LongName(name);
            // No script or CLR constructor is attached, so the descriptor is Unresolved and
            // ParametersCount falls back to the length of ParamTypes.
            ParamTypes = paramTypes;
        }

        #endregion


        #region Специальные функции для вытаскивания необходимой информации

        /// <summary>
        /// Имееет ли конструктор имя, отличные от Create и SimpleName 
        /// </summary>
        public bool HasCustomName
        {
            get
            {
                // Appending the empty string turns the name into a string. A name counts as custom
                // only if it is neither CREATE nor the simple type name, ignoring case, and the
                // type simple name contains no "+".
                return String.Compare(@"" + Name, @"CREATE", true, CultureInfo.InvariantCulture) != 0 &&
                String.Compare(@"" + Name, ObjectType.SimpleName, true, CultureInfo.InvariantCulture) != 0 &&
                (!ObjectType.SimpleName.Contains(@"+"));
            }
        }

        /// <summary>
        /// Информация класса ConstructorInfo, относящаяся ко всем конструкторам
        /// </summary>
        public ConstructorInfo ConstructorInfo
        {
            get
            {
                if (IsSystem)
                    return clrConstructor;
                if (IsInternal)
                    return ForeConstructor.ConstructorBuilder;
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
                // The reflected constructor takes priority: when both sources are set, the
                // descriptor reports System.
                if (clrConstructor != null)
                    return DescriptorType.System;
                if (foreConstructor != null)
                    return DescriptorType.Internal;
                return DescriptorType.Unresolved;
            }
        }

        #region fields

        #region fore

        /// <summary>
        /// Fore конструктор
        /// </summary>
        private ConstructorDecl foreConstructor;

        #endregion

        #region clr

        /// <summary>
        /// СRL конструктор
        /// </summary>
        private ConstructorInfo clrConstructor;

        #endregion

        #region Свойства

        /// <summary>
        /// Fore конструктор
        /// </summary>
        public ConstructorDecl ForeConstructor
        {
            get { return foreConstructor; }
            set { foreConstructor = value; }
        }

        /// <summary>
        /// СRL конструктор
        /// </summary>
        public ConstructorInfo ClrConstructor
        {
            get { return clrConstructor; }
            set { clrConstructor = value; }
        }

        /// <summary>
        /// Количество формальных параметров конструктора
        /// </summary>
        public int ParametersCount
        {
            get
            {
                if (IsSystem)
                {
                    return clrParameters.Count;
                }
                if (IsInternal)
                {
                    return foreConstructor.Parameters.Count;
                }
                // Unresolved descriptors count the explicitly given types, and a null array counts
                // as zero.
                if (ParamTypes == null) return 0;
                return ParamTypes.Length;
            }
        }

        /// <summary>
        /// Дескрипторы типов входных параметров метода
        /// </summary>
        public TypeDescriptor[] ParamTypes
        {
            get { return paramTypes; }
            set { paramTypes = value; }
        }

        #endregion

       

        #region Наследие от объекта

        /// <summary>
        /// Переопределенное равенство
        /// </summary>
        public override Boolean Equals(object obj)
        {
            ConstructorDescriptor target = obj as ConstructorDescriptor;
            if (target == null) return false;
            
            int selfParamCount = ParametersCount;
            int targetParamCount = target.ParametersCount;


            // Equality ignores case in names and compares parameter types in order; access
            // modifiers and the owning type are not compared.
            if ((string.Compare(target.Name.ToString(), Name.ToString(), true, CultureInfo.InvariantCulture) != 0) ||
                (selfParamCount != targetParamCount))
                return false;

            for (int paramNo = 0; paramNo < targetParamCount; paramNo++)
            {
                               
                if (!target.ParamTypes[paramNo].Equals(ParamTypes[paramNo]))
                    return false;
            }

            return true;
        }

        #endregion

        #endregion

        /// <summary>
        /// Количество параметров конструктора
        /// </summary>
        /// <returns></returns>
        public int FormalParametersCount
        {
            get
            {
                if (IsSystem)
                {
                    int length = clrParameters.Count;
                    if (length > 0)
                    {
                        // Only the last parameter can carry ParamArrayAttribute, so only that one
                        // is checked, and it is dropped from the fixed count.
                        object[] arrayAttributes = clrParameters[length - 1].GetCustomAttributes(true);
                        Boolean isParamArray = false;
                        foreach (object attribute in arrayAttributes)
                        {
                            if (attribute is ParamArrayAttribute)
                            {
                                isParamArray = true; break;
                            }
                        }

                        if (isParamArray)
                        {
                            length--;
                        }
                    }
                    return length;
                }
                if (IsInternal)
                {
                    int length = foreConstructor.Parameters.Count;
                    if ((length > 0) && (foreConstructor.Parameters[length - 1].Modifier == ParamModifier.ParamArray))
                    {
                        length--;
                    }
                    return length;
                }
                return 0;
            }
        }
    }

}
