using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Представляет объявление пространства имен
    /// </summary>
    public class NamespacesDecl : Node
    {
        /// <summary>
        /// Caches of names that failed and names that succeeded in type lookup. Both ignore case,
        /// like LongName comparison.
        /// </summary>
        private Dictionary<string, object> notType = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

        private Dictionary<string, TypeDescriptor> findType = new Dictionary<string, TypeDescriptor>(StringComparer.InvariantCultureIgnoreCase);

        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.Visit(this);
        }

        /// <summary>
        /// Получает или задает имя пространства имен
        /// </summary>
        public LongName Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Defaults to an empty name, which AppendNamespace treats as no prefix.
        /// </summary>
        LongName name = new LongName();

        /// <summary>
        /// Получает или задает список импортированных пространств имен
        /// </summary>
        public IList<ImportDecl> ImportNames
        {
            get { return importNames; }
            set { importNames = value; }
        }

        IList<ImportDecl> importNames = new List<ImportDecl>();

        /// <summary>
        /// Получает или задает список описаний дочерних пространств имен
        /// </summary>
        public IList<NamespacesDecl> ChildNamespaces
        {
            get { return childNamespaces; }
            set { childNamespaces = value; }
        }

        IList<NamespacesDecl> childNamespaces = new List<NamespacesDecl>();

        /// <summary>
        /// Получает или задает список описаний классов
        /// </summary>
        public IList<ClassDecl> ClassList
        {
            get { return classList; }
            set { classList = value; }
        }

        IList<ClassDecl> classList = new List<ClassDecl>();

        /// <summary>
        /// Получает или задает список описаний структур
        /// </summary>
        public IList<ClassDecl> StructList
        {
            get { return structList; }
            set { structList = value; }
        }

        IList<ClassDecl> structList = new List<ClassDecl>();

        /// <summary>
        /// Получает или задает список описаний интерфейсов
        /// </summary>
        public IList<InterfaceDecl> InterfaceList
        {
            get { return interfaceList; }
            set { interfaceList = value; }
        }

        IList<InterfaceDecl> interfaceList = new List<InterfaceDecl>();

        /// <summary>
        /// Получает или задает список описаний перечислений
        /// </summary>
        public IList<EnumDecl> EnumList
        {
            get { return enumList; }
            set { enumList = value; }
        }

        IList<EnumDecl> enumList = new List<EnumDecl>();

        /// <summary>
        /// Получает или задает список описаний делегатов
        /// </summary>
        public IList<DelegateDecl> DelegateList
        {
            get { return delegatList; }
            set { delegatList = value; }
        }

        IList<DelegateDecl> delegatList = new List<DelegateDecl>();

        /// <summary>
        /// Получает или задает список описаний глобальных переменных
        /// </summary>
        public IList<VarDecl> GlobalVars
        {
            get { return globalVars; }
            set { globalVars = value; }
        }

        IList<VarDecl> globalVars = new List<VarDecl>();

        /// <summary>
        /// Получает или задает список описаний глобальных констант
        /// </summary>
        public IList<ConstDecl> GlobalConstants
        {
            get { return globalConstants; }
            set { globalConstants = value; }
        }

        IList<ConstDecl> globalConstants = new List<ConstDecl>();

        /// <summary>
        /// Получает или задает список описаний глобальных методов
        /// </summary>
        public IList<MethodDecl> GlobalMethods
        {
            get { return globalMethods; }
            set { globalMethods = value; }
        }

        IList<MethodDecl> globalMethods = new List<MethodDecl>();

        /// <summary>
        /// Получает невалидные поиски элементов типов
        /// </summary>
        public Dictionary<string, Object> NotType
        {
            get { return notType; }
        }

        /// <summary>
        /// Получает отправартельные поиски элементов типов
        /// </summary>
        public Dictionary<string, TypeDescriptor> FindType
        {
            get { return findType; }
        }

        /// <summary>
        /// Appends the source's members without checking for duplicates; the source is left
        /// unchanged and its nodes are shared. The lookup caches and Name are not merged. Each cast
        /// needs the lists to still be List instances.
        /// </summary>
        public void MergeIn(NamespacesDecl source)
        {
            (ImportNames as List<ImportDecl>).AddRange(source.ImportNames);
            (ChildNamespaces as List<NamespacesDecl>).AddRange(source.ChildNamespaces);
            (ClassList as List<ClassDecl>).AddRange(source.ClassList);
            (StructList as List<ClassDecl>).AddRange(source.StructList);
            (InterfaceList as List<InterfaceDecl>).AddRange(source.InterfaceList);
            (EnumList as List<EnumDecl>).AddRange(source.EnumList);
            (DelegateList as List<DelegateDecl>).AddRange(source.DelegateList);
            (GlobalVars as List<VarDecl>).AddRange(source.GlobalVars);
            (GlobalConstants as List<ConstDecl>).AddRange(source.GlobalConstants);
            (GlobalMethods as List<MethodDecl>).AddRange(source.GlobalMethods);
        }
    }
}
