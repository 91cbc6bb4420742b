using System;
using System.Reflection;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Дескриптор локальной константы
    /// </summary>
    public class ConstantDescriptor : Descriptor
    {
        #region fields

        #region clr
        /// <summary>
        /// Рефлексивная локальная константа
        /// </summary>
        private LocalVariableInfo clrLocal = null;

        #endregion

        #region fore
        /// <summary>
        /// Fore локальная константа
        /// </summary>
        private ConstDecl foreLocal = null;
        #endregion

        #endregion

        #region Свойства

        /// <summary>
        /// Признак, указывающий, что данный локальная константа открытая
        /// </summary>
        public Boolean IsPublic
        {
            get { return this.IsInternal && (this.foreLocal.TotalModificators & Modifers.Public) == Modifers.Public; }
        }

        /// <summary>
        /// Признак, указывающий, что данный локальная константа закрытая
        /// </summary>
        public Boolean IsPrivate
        {
            get { return this.IsInternal && (this.foreLocal.TotalModificators & Modifers.Private) == Modifers.Private; }
        }

        /// <summary>
        /// Признак, указывающий, что данный локальная константа доверенная
        /// </summary>
        public Boolean IsFrend
        {
            get { return this.IsInternal && (this.foreLocal.TotalModificators & Modifers.Friend) == Modifers.Friend; }
        }

        /// <summary>
        /// Признак, указывающий, что данный локальная константа защищенная
        /// </summary>
        public Boolean IsProtected
        {
            get { return this.IsInternal && (this.foreLocal.TotalModificators & Modifers.Protected) == Modifers.Protected; }
        }

        /// <summary>
        ///  Признак, указывающий, что данный локальная константа защищенная доверенная
        /// </summary>
        public Boolean IsProtectedFriend
        {
            get { return this.IsInternal && (this.foreLocal.TotalModificators & Modifers.ProtectedFrend) == Modifers.ProtectedFrend; }
        }
        

        /// <summary>
        /// Установка имени элемента.
        /// </summary>
        public override LongName Name
        {
            get 
            {
                // An explicitly assigned non-empty name takes priority over the name in the
                // declaration.
                if(!String.IsNullOrEmpty(this.name.ToString())) return this.name;
                if (this.IsInternal)
                    return new LongName(this.foreLocal.Name.Text);
                // Reflected locals have no name, so they get an empty name.
                if (this.IsSystem)
                    return new LongName("");
                return new LongName("");
            }
            set 
            {
                this.name = value;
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

        #endregion

        /// <summary>
        /// Тип локальной константы
        /// </summary>
        public  TypeDescriptor Type
        {
            get
            {
                if (this.IsSystem)
                    return TypeDescriptorManager.GetTypeDescriptor(this.clrLocal.LocalType);
                // Only an Internal descriptor reads the declaration here; an unresolved
                // descriptor has no type.
                if (this.IsInternal)
                    return this.foreLocal.VarType;
                return null;
            }
        }

        /// <summary>
        /// Пакет модификаторов локальной константы 
        /// </summary>
        /// <remarks>
        /// Модификаторы как битовые метки
        /// </remarks>
        public Modifers Attributes
        {
            get
            {
                // Reflected locals have no access modifiers, so they are reported as Public.
                if (this.IsSystem)
                    return Modifers.Public;
                if (this.IsInternal)
                    return this.foreLocal.TotalModificators;
                return 0;
            }
        }

        /// <summary>
        /// Дескриптор типа значения константы
        /// </summary>
        public TypeDescriptor GenerateDescriptor()
        {
            if (this.clrLocal != null)
                return TypeDescriptorManager.GetTypeDescriptor(this.clrLocal.LocalType);
            // For a script constant the descriptor comes from the constant value's own descriptor,
            // not from the declared type as in Type.
            if (this.foreLocal != null)
                return this.ForeLocal.ConstValue.Descriptor;
            return null;
        }

        #region создание дескриптора

        /// <summary>
        /// Создание дескриптора локальной константы на основе рефлексивного локальной константы
        /// </summary>
        /// <param name="clrLocal">Рефлексивная локальная константа</param>
        public ConstantDescriptor(LocalVariableInfo clrLocal)
        {
            this.clrLocal = clrLocal;
        }

        /// <summary>
        /// Создание дескриптора локальной константы на основе Fore локальной константы
        /// </summary>
        /// <param name="foreLocal">Fore локальная константа</param>
        public ConstantDescriptor(ConstDecl foreLocal)
        {
            // A null declaration leaves the descriptor Undefined instead of throwing.
            if (foreLocal == null) return;
            this.foreLocal = foreLocal;
            this.OriginalValue = foreLocal.OriginalValue;
        }

        /// <summary>
        /// Создание дескриптора локальной константы по имени
        /// </summary>
        /// <param name="name">Имя</param>
        public ConstantDescriptor(LongName name) : base(name) { }

        #endregion

        /// <summary>
        /// Тип дескриптора
        /// </summary>
        public override DescriptorType DescriptorType
        {
            get
            {
                if (this.clrLocal != null)
                    return DescriptorType.System;
                if (this.foreLocal != null)
                    return DescriptorType.Internal;
                return DescriptorType.Undefined;
            }
        }

        /// <summary>
        /// Рефлексивная локальная константа
        /// </summary>
        public LocalVariableInfo ClrLocal
        {
            get { return this.clrLocal; }
            set { this.clrLocal = value; }
        }

        /// <summary>
        /// Fore локальная константа
        /// </summary>
        public ConstDecl ForeLocal
        {
            get { return this.foreLocal; }
            set { this.foreLocal = value; }
        }

        /// <summary>
        /// Значение константы
        /// </summary>
        public object ConstantValue
        {
            get
            {
                // Only script constants carry a compile-time value; reflected locals return null.
                if (this.IsInternal)
                    return this.foreLocal.ConstValue.ConstantValue;
                return null;
            }
        }
    }
}
