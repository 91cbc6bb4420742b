using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.Semantic.Rules
{
    /// <summary>
    /// Интерфейс правила семантического анализа
    /// </summary>
    public interface ISemanticRule<T> where T : Node
    {
        /// <summary>
        /// The generic constraint makes each rule apply to one node type. The result is a bool.
        /// </summary>
        bool ApplyRule(CompilationInfo compilationInfo, T node);
    }
}
