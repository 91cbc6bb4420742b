using System;
using Dorlalix.Fore;
using Dorlalix.Fore.Lexer;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Модификаторы параметров
	/// </summary>
	[FlagsAttribute()]
	public enum ParamModifier: int
	{
		/// <summary>
		/// Параметр по ссылке
		/// </summary>
		Var = 0x0001,

		/// <summary>
		/// Выходной параметр
		/// </summary>
		Out = 0x0002,

		/// <summary>
		/// Параметр переменной длины
		/// </summary>
		ParamArray = 0x0004,

		/// <summary>
		/// Отсутсвует модификатор
		/// </summary>
		None = 0x0008,
	}
}
