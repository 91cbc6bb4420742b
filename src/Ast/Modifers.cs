/*
 * Bit flags for declaration modifiers: every member except None (zero) is a distinct power of two
 * from 0x0001 to 0x00020000, so any set combines with bitwise OR.
 */
using System;

namespace Dorlalix.Fore.Ast
{
    [FlagsAttribute()]
    public enum Modifers: int
    {
        None = 0,

        New = 0x0001,

        Public = 0x0002,

        Protected = 0x0004,

        Private = 0x0008,

        Friend = 0x0010,

        Shared = 0x0020,

        Readonly = 0x0040,

        Volatile = 0x0080,

        Abstract = 0x0100,

        Final = 0x0200,

        Partial = 0x0400,

        Virtual= 0x0800,

        Override = 0x1000,

		SpecialName = 0x2000,

		NewSlot = 0x4000,

		HideBySig = 0x8000,

		RTSpecialName = 0x00010000,

		ProtectedFrend = 0x00020000,
    }
}
