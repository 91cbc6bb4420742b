using System;
using Dorlalix.Fore;
using Dorlalix.Fore.Lexer;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Цели атрибутов
	/// </summary>
	[FlagsAttribute()]
	public enum Targets: int
	{
		/// <summary>
		/// Поле класса
		/// </summary>
		None = 0,

		Field = 0x0001,

		/// <summary>
		/// Событие
		/// </summary>
		Event = 0x0002,

		/// <summary>
		/// Метод
		/// </summary>
		Method = 0x0004,

		/// <summary>
		/// Параметры
		/// </summary>
		Param = 0x0008,

		/// <summary>
		/// Свойства
		/// </summary>
		Property = 0x0010,

		/// <summary>
		/// Возвращаемое значение
		/// </summary>
		Return = 0x0020,

		/// <summary>
		/// Тип
		/// </summary>
		Type = 0x0040,

		/// <summary>
		/// Сборка
		/// </summary>
		Assembly = 0x0080,

		/// <summary>
		/// Модуль
		/// </summary>
		Module = 0x0100,
	}
}
