using Dorlalix.Fore.Ast.Visitors;
using System;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Базовый класс для всех узлов АСТ
    /// </summary>
    public class Node : AbstractVisitable
    {
        /// <summary>
        /// Расположение данного узла в исходном файле
        /// </summary>
        FileRange location;

        /// <summary>
        /// Оригинальный текст
        /// </summary>
        string originalValue;

        /// <summary>
        /// Error nodes are skipped by Accept only when CompilationInfo.isUtilCall is set.
        /// </summary>
        private bool isErrorNode = false;

        public bool IsErrorNode
        {
            get { return isErrorNode; }
            set { isErrorNode = value; }
        }

        /// <summary>
        /// Вызывается при посещении обработчиком
        /// </summary>
        /// <param name="visitor">Обработчик узлов АСТ</param>
        public override void AcceptVisitor(IAstVisitor visitor)
        {
            // Double dispatch: overload resolution picks Visit(Node), so each subclass overrides
            // this to reach its own overload.
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.Visit(this);
        }

        /// <summary>
        /// Получает или задает оригинальный текст соответствующего фрагмента кода
        /// </summary>
        public string OriginalValue
        {
            get { return originalValue; }
            set { originalValue = value; }
        }

        /// <summary>
        /// Получает или задает расположение данного узла в файле
        /// </summary>
        public FileRange Location
        {
            get { return location; }
            set { location = value; }
        }
    }
}
