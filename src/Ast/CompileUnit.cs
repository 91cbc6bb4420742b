/*
 * Holds one parsed source file of the program: its name, its number among the project's user
 * files, and the lists of global attributes, imports and namespace declarations that visitors walk
 * through. Every list starts as an empty List, so a unit made by either constructor can be
 * appended to at once, while the setters replace a list as a whole. Visiting goes through
 * AcceptVisitor, which rejects a null visitor before dispatching to the visitor's CompileUnit
 * overload.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
    public class CompileUnit : Node
    {
        private string name;
        int num;

        public CompileUnit(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Leaves Name null until a caller assigns it.
        /// </summary>
        public CompileUnit()
        { }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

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
        /// Created inline, so GlobalAtributes is never null unless a setter assigns null.
        /// </summary>
        IList<AttribDecl> globalAtributes = new List<AttribDecl>();

        /// <summary>
        /// Глобальные атрибуты
        /// </summary>
        public IList<AttribDecl> GlobalAtributes
        {
            get { return globalAtributes; }
            set { globalAtributes = value; }
        }

        IList<ImportDecl> importNames = new List<ImportDecl>();

        /// <summary>
        /// Список импортированных пространств имен 
        /// </summary>
        public IList<ImportDecl> ImportNames
        {
            get { return importNames; }
            set { importNames = value; }
        }

        IList<NamespacesDecl> namespacesList = new List<NamespacesDecl>();

        /// <summary>
        /// Список описаний пространств имен 
        /// </summary>
        public IList<NamespacesDecl> NamespacesList
        {
            get { return namespacesList; }
            set { namespacesList = value; }
        }

        /// <summary>
        /// Номер пользовательского файла в проекте
        /// </summary>
        public int Num { get => num; set => num = value; }
    }
}
