using System;
using System.Reflection;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Представляет параметр атрибута
    /// </summary>
    public class AttribParams : Node
    {
        /// <summary>
        /// Имя параметра
        /// </summary>
        string paramName;
        /// <summary>
        /// Значение параметра
        /// </summary>
        Expr paramValue;

        /// <summary>
        /// Вызывается при посещении обработчиком
        /// </summary>
        /// <param name="visitor">Обработчик узлов АСТ</param>
        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.Visit(this);
        }

        /// <summary>
        /// Получает или задает имя параметра
        /// </summary>
        public string ParamName
        {
            get { return paramName; }
            set { paramName = value; }
        }

        /// <summary>
        /// Получает или задает значение параметра
        /// </summary>
        public Expr ParamValue
        {
            get { return paramValue; }
            set { paramValue = value; }
        }

        /// <summary>
        /// Проверяет, допустим ли тип значения параметра атрибута
        /// </summary>
        public bool CheckType()
        {
            // ParamValue must already have its type resolved; a null ParamValue throws here.
            TypeDescriptor type = ParamValue.Descriptor;
            if (type != null)
            {
                bool valid;
                // Allowed types are Type, Object, String, system primitives and public enums.
                // Anything else, or a type that is not yet known, is rejected.
                if (type.IsClrType(TypeManager.TypeType) || type.IsClrType(TypeManager.ObjectType) || type.IsClrType(TypeManager.StringType))
                    valid = true;
                else if (type.IsSystem && type.ClrType.IsPrimitive)
                    valid = true;
                else if (type.IsEnumType())
                    valid = (type.RetreiveTypeAttributes() & TypeAttributes.Public) == TypeAttributes.Public;
                else
                    valid = false;

                if (valid)
                    return true;
            }
            return false;
        }
    }
}
