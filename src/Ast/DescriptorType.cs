using Dorlalix.Fore;
using Dorlalix.Fore.Lexer;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Says how a descriptor was resolved and where it came from.
	/// </summary>
	public enum DescriptorType: int
	{
		/// <summary>
		/// Системный дескриптор
		/// </summary>
		System,
		/// <summary>
		/// Внутренний дескриптор
		/// </summary>
		Internal,
		/// <summary>
		/// Неразрешенный дескриптор
		/// </summary>
		Unresolved,
		/// <summary>
		/// Неопределенность (локальные переменные)
		/// </summary>
		Undefined,
	}
}
