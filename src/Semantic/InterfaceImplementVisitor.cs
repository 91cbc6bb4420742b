/*
 * Walks a parsed program from its compile units through nested namespaces to classes and applies
 * InterfaceImplementRule to each class. Within a namespace, child namespaces are visited first.
 * The resolver is then pointed at the namespace itself before its classes are checked, and the
 * __Globals class is handled before all others.
 */
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.Semantic.Rules;

namespace Dorlalix.Fore.Semantic
{
    /// <summary>
    /// Visitor для обработки интерфейсов классов
    /// 
    /// Проходит по файлам, пространствам имён и классам, вызывает правило реализации интерфейсов
    /// 
    /// </summary>
    internal class InterfaceImplementVisitor : AbstractAstVisitor
    {
        CompilationInfo compilationInfo;

        public InterfaceImplementVisitor(CompilationInfo compilationInfo)
        {
            this.compilationInfo = compilationInfo;
        }

        public override void Visit(Program node)
        {
            foreach (CompileUnit item in node.CompileUnits)
            {
                item.Accept(this);
            }
        }

        public override void Visit(CompileUnit node)
        {
            foreach (NamespacesDecl item in node.NamespacesList)
            {
                item.Accept(this);
            }
        }

        public override void Visit(NamespacesDecl node)
        {
            // Each child sets the resolver to itself, so the resolver has to be reset to this
            // namespace afterwards, before its classes are checked.
            foreach (NamespacesDecl _namespace in node.ChildNamespaces)
            {
                _namespace.Accept(this);
            }
            compilationInfo.Resolver.SetNameSpace(node);
            // Two passes over ClassList: the first handles only __Globals and the second every
            // other class, so __Globals comes first whatever the declaration order.
            foreach (ClassDecl item in node.ClassList)
            {
                if (item.Name.ToString() == "__Globals")
                {
                    item.Accept(this);
                }
            }
            foreach (ClassDecl item in node.ClassList)
            {
                if (item.Name.ToString() != "__Globals")
                {
                    item.Accept(this);
                }
            }
        }

        /// <summary>
        /// Classes are not descended into; the rule is applied once per class.
        /// </summary>
        public override void Visit(ClassDecl node)
        {
            InterfaceImplementRule.ApplyRule(compilationInfo, node);
        }
    }
}
