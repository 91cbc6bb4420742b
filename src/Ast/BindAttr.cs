using System;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Дополнительные атрибуты связывания внутри таблиц символов.
	/// </summary>
	[FlagsAttribute()]
	public enum BindAttr:int
	{
		/// <summary>
		/// Binding flags in symbol tables; single bits so they combine.
		/// </summary>
		Public = 0x0001,

		Protected = 0x0002,

		Private = 0x0004,

		Friend = 0x0008,

		Shared = 0x0010,

		Abstract = 0x0020,

		Virtual = 0x0040,

		ProtectedFrend = 0x0080,

		Final = 0x0100,
	}
}
