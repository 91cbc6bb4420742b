using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast.Visitors;
using System.Reflection.Emit;
using System.Reflection;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Представляет объявление атрибута - применение
    /// </summary>
    public class AttribDecl : Node
    {
        /// <summary>
        /// Имя атрибута
        /// </summary>
        LongName name;
        /// <summary>
        /// Параметры атрибута
        /// </summary>
        IList<AttribParams> parameters = new List<AttribParams>();
        /// <summary>
        /// Область действия
        /// </summary>
        Targets target;
        /// <summary>
        /// Допускаются ли множественные атрибуты данного типа на одну конструкцию
        /// </summary>
        bool allowMultiple;
        /// <summary>
        /// Тип атрибута
        /// </summary>
        TypeDescriptor attributeType;
        /// <summary>
        /// Реализация атрибута 
        /// </summary>
        CustomAttributeBuilder attributeBuilder;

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
        /// Получает или задает имя атрибута
        /// </summary>
        public LongName Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Получает или задает область действия
        /// </summary>
        public Targets Target
        {
            get { return target; }
            set { target = value; }
        }
        /// <summary>
        /// Получает или задает признак поддержки нескольких атрибутов данного типа на одну конструкцию
        /// </summary>
        public bool AllowMultiple
        {
            get { return allowMultiple; }
            set { allowMultiple = value; }
        }
        /// <summary>
        /// Получает или задает тип атрибута
        /// </summary>
        public TypeDescriptor AttributeType
        {
            get { return attributeType; }
            set { attributeType = value; }
        }
        /// <summary>
        /// Получает или задает реализацию атрибута
        /// </summary>
        public CustomAttributeBuilder AttributeBuilder
        {
            get { return attributeBuilder; }
            set { attributeBuilder = value; }
        }
        /// <summary>
        /// Получает параметры атрибута
        /// </summary>
        public IList<AttribParams> Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }

        /// <summary>
        /// Positional arguments must all come before named ones. For example, (1, A=2) is valid but
        /// (A=2, 1) is rejected.
        /// </summary>
        public bool CheckParamChain()
        {
            bool named = false;
            foreach (AttribParams param in parameters)
            {
                if (param.ParamName != null)
                    named = true;
                else if (named)
                    return false;
            }
            return true;
        }

        public TypeDescriptor[] GetPosParamsTypes()
        {
            AttribParams[] posParams = GetPosParams();
            TypeDescriptor[] paramTypes = new TypeDescriptor[posParams.Length];
            for (int i = 0; i < posParams.Length; i++)
                paramTypes[i] = posParams[i].ParamValue.Descriptor;
            return paramTypes;
        }

        private AttribParams[] GetPosParams()
        {
            Predicate<AttribParams> match = delegate(AttribParams param)
            {
                // Positional means no name; an empty name counts the same as null.
                return String.IsNullOrEmpty(param.ParamName) ? true : false;
            };
            // The cast needs Parameters to still be a List<AttribParams>; any other IList gives
            // null and a NullReferenceException.
            return (parameters as List<AttribParams>).FindAll(match).ToArray();
        }

        public AttribParams[] GetNamedParams()
        {
            Predicate<AttribParams> match = delegate(AttribParams param)
            {
                return String.IsNullOrEmpty(param.ParamName) ? false : true;
            };
            return (parameters as List<AttribParams>).FindAll(match).ToArray();
        }

        /// <summary>
        /// Values come from literals, constants, static CLR fields read by reflection with a null
        /// instance, or the initializer of a field being compiled. Any other expression leaves
        /// null in its slot.
        /// </summary>
        public object[] GetPosParamsValues()
        {
            AttribParams[] posParams = GetPosParams();
            object[] values = new object[posParams.Length];
            for (int i = 0; i < posParams.Length; i++)
            {
                if (posParams[i].ParamValue is LiteralExpr)
                    values[i] = (posParams[i].ParamValue as LiteralExpr).ConstantValue;
                if (posParams[i].ParamValue is ConstAccessExpr)
                    values[i] = (posParams[i].ParamValue as ConstAccessExpr).ConstantValue;
                if (posParams[i].ParamValue is FieldAccessExpr)
                {
                    FieldAccessExpr fa = posParams[i].ParamValue as FieldAccessExpr;
                    switch (fa.FieldDescriptor.DescriptorType)
                    {
                        case DescriptorType.System:
                            values[i] = (fa.FieldDescriptor.ClrField as FieldInfo).GetValue(null);
                            break;
                        case DescriptorType.Internal:
                            // A field being compiled has no value yet, so its initializer's
                            // constant value is taken.
                            values[i] = fa.FieldDescriptor.ForeField.FieldVar.Init?.ConstantValue;
                            break;
                    }
                }
            }
            return values;
        }

        private static void CastExpr(TypeDescriptor type, Expr e)
        {
            // A literal is converted to the target CLR type, so an int literal can fill a long
            // property. Convert throws if the conversion is not possible.
            e.ConstantValue = Convert.ChangeType(e.ConstantValue, type.ClrType);
            e.Descriptor = type;
        }

        /// <summary>
        /// to[i] must match the order of GetNamedParams. Only literals are converted; constants and
        /// fields are passed through unchanged.
        /// </summary>
        public object[] GetNamedParamsValues(IList<TypeDescriptor> to)
        {
            AttribParams[] namedParams = GetNamedParams();
            object[] values = new object[namedParams.Length];
            for (int i = 0; i < namedParams.Length; i++)
            {
                if (namedParams[i].ParamValue is LiteralExpr)
                {
                    CastExpr(to[i], namedParams[i].ParamValue);
                    values[i] = (namedParams[i].ParamValue as LiteralExpr).ConstantValue;
                }
                if (namedParams[i].ParamValue is ConstAccessExpr)
                    values[i] = (namedParams[i].ParamValue as ConstAccessExpr).ConstantValue;
                if (namedParams[i].ParamValue is FieldAccessExpr)
                {
                    FieldAccessExpr fa = namedParams[i].ParamValue as FieldAccessExpr;
                    switch (fa.FieldDescriptor.DescriptorType)
                    {
                        case DescriptorType.System:
                            values[i] = (fa.FieldDescriptor.ClrField as FieldInfo).GetValue(null);
                            break;
                        case DescriptorType.Internal:
                            values[i] = fa.FieldDescriptor.ForeField.FieldVar.Init?.ConstantValue;
                            break;
                    }
                }
            }
            return values;
        }
    }
}
