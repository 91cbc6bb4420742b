using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Представляет параметр вызова метода
    /// </summary>
    public class Param : Node
    {
        /// <summary>
        /// Индекс параметра на стеке
        /// </summary>
        short paramSlot;
        /// <summary>
        /// Имя параметра
        /// </summary>
        Identifier paramName = null;
        /// <summary>
        /// Атрибуты параметра вызова метода
        /// </summary>
        IList<AttribDecl> attributes = new List<AttribDecl>();
        /// <summary>
        /// Модификатор параметра
        /// </summary>
        ParamModifier modifier;
        /// <summary>
        /// Тип параметра
        /// </summary>
        TypeDescriptor type;

        /// <summary>
        /// Вызывается при посещении обработчиком
        /// </summary>
        /// <param name="visitor">Обработчик узлов АСТ</param>
        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.Visit(this);
        }

        ///<summary>
        /// Получает или задает индекс параметра на стеке
        ///</summary>
        public short ParamSlot
        {
            get { return paramSlot; }
            set { paramSlot = value; }
        }
		/// <summary>
		/// Получает или задает имя параметра
		/// </summary>
		public Identifier ParamName
		{
			get { return paramName; }
			set { paramName = value; }
		}
        /// <summary>
        /// Получает или задает атрибуты параметра вызова метода
        /// </summary>
        public IList<AttribDecl> Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }
        /// <summary>
        /// Получает или задает модификатор параметра
        /// </summary>
        public ParamModifier Modifier
        {
            get { return modifier; }
            set { modifier = value; }
        }
        /// <summary>
        /// Получает или задает тип параметра
        /// </summary>
        public TypeDescriptor Type
        {
            get { return type; }
            set { type = value; }
        }

        public Param() { }

        /// <summary>
        /// The slot is left at 0 and the attributes start empty; they are filled in later.
        /// </summary>
        public Param(Identifier name, TypeDescriptor type, ParamModifier iModifier)
        {
            paramName = name;
            Type = type;
            modifier = iModifier;
        }
    }
}
