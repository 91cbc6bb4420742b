/*
 * Wraps a declaration's Modifers value as an AST node. The parameterless constructor leaves the
 * enum's default value, and visitors read or replace it through Modifiers.
 */
using Dorlalix.Fore.Ast.Visitors;
using System;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Представляет модификаторы
    /// </summary>
    public class ModifierDecl : Node
    {
        // Список модификаторов
        Modifers modifiers;

        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }

        public ModifierDecl()
        {
        }

        public ModifierDecl(Modifers mod)
        {
            modifiers = mod;
        }

        public Modifers Modifiers
        {
            get { return modifiers; }
            set { modifiers = value; }
        }


    }
}
