using System;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Представляет инструкцию import
    /// </summary>
    public class ImportDecl : Node
    {
        /// <summary>
        /// Name given by the import; it is set once in the constructor and has no setter.
        /// </summary>
        LongName name;
        /// <summary>
        /// Flag for an import marked as fictive; this node never reads it itself.
        /// </summary>
        public bool isFictive = false;

        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса ImportDecl с заданным именем
        /// </summary>
        /// <param name="name">Имя пространства имен</param>
        public ImportDecl(LongName name)
        {
            this.name = name;
        }

        /// <summary>
        /// Получает имя импортируемого пространства имен
        /// </summary>
        public LongName Name
        {
            get { return name; }
        }
    }
}
