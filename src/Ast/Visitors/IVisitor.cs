using Dorlalix.Fore.Lexer;
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.Ast.Visitors
{
	/// <summary>
	/// Представление обобщенного метода с данными для использования в DynamicVisitor
	/// </summary>
	public delegate object DynamicDelegateMethod(object target, object arg);
}
