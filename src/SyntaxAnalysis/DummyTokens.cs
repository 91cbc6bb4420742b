/*
 * Supplies a fixed token and a text for each listed token type, from two static dictionaries built
 * once when the class is first used. One table maps each type to a ready-made Token, and all of
 * those tokens share one range. The other maps the same types to text: the source spelling for
 * punctuation and keywords, such as ":=" for Assign. Lookups into either table return null for any
 * type that is not listed, so callers must check the result before using it.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Lexer;
namespace Dorlalix.Fore.SyntaxAnalysis
{
	/// <summary>
	/// Declared abstract and holding only static members, so it is never instantiated. All of its
	/// state lives in the two static tables, which the runtime fills in declaration order before
	/// the first member is accessed.
	/// </summary>
	public abstract class DummyTokens
	{
		/// <summary>
		/// Holds one Token object per type, built once and handed to every caller. The same
		/// instance comes back on each lookup, so any change a caller made to a returned token
		/// would be seen by all later callers.
		/// </summary>
		private static Dictionary<Token.Type, Token> Dict = InitDummyTokens();
        /// <summary>
        /// Text per token type, keyed by the same set of types as Dict, so for any type both
        /// lookups either find an entry or both return null.
        /// </summary>
        private static Dictionary<Token.Type, string> Strings = InitDummyStrings();
		/// <summary>
		/// Looks up the text stored for a token type: for example, Token.Type.Assign yields ":="
		/// and Token.Type.KWhile yields "While". A type that is not in the table gives null rather
		/// than an exception.
		/// </summary>
		public static string ReplaseIdent(Token.Type replaseType)
		{
			if (Strings.TryGetValue(replaseType,out var res))
				return res;
			else
				return null;
		}
		/// <summary>
		/// Returns the shared prebuilt token for the type: for example, Token.Type.Semi gives the
		/// one Semi token, whose range is the common range built in InitDummyTokens. A type that is
		/// not in the table gives null, so the caller must handle null before reading the token.
		/// </summary>
		public static Token ReplaseError(Token.Type replaseType)
		{
			if (Dict.TryGetValue(replaseType, out var res))
				return res;
			else
                return null;
		}
		/// <summary>
		/// Builds the token table once, during static initialization. Dictionary.Add throws on a
		/// repeated key, so listing a type twice makes the type initializer fail, and every later
		/// use of DummyTokens then throws TypeInitializationException.
		/// </summary>
		private static Dictionary<Token.Type, Token> InitDummyTokens()
		{
			var dict = new Dictionary<Token.Type, Token>();
			// Every token in the table shares this single FileRange object, made from
			// default-constructed start and end locations, so all of them report the same
			// position.
			FileRange dummyRange = new FileRange("nothing", new FileLocation(), new FileLocation());
			// The identifier token is built with the same string passed twice, together with the
			// shared range.
			dict.Add(Token.Type.Ident, new Token(Token.Type.Ident, "dummyIdent", "dummyIdent", dummyRange));
			// The cast to ulong picks the numeric constructor overload, so this literal carries a
			// ulong zero, an empty string and TypeManager.IntType. The double and decimal entries
			// below follow the same pattern with their own value types and TypeManager types.
			dict.Add(Token.Type.ValueInt, new Token(Token.Type.ValueInt, (ulong)0, dummyRange,"",TypeManager.IntType));
			dict.Add(Token.Type.ValueDouble, new Token(Token.Type.ValueDouble, (double)0, dummyRange,"",TypeManager.DoubleType));
			dict.Add(Token.Type.ValueDecimal, new Token(Token.Type.ValueDecimal, 0.0m, dummyRange, "", TypeManager.DecimalType));
			// Char, string and bool literals use the three-argument constructor, which takes a
			// value and the range but no type from TypeManager.
			dict.Add(Token.Type.ValueChar, new Token(Token.Type.ValueChar, (char)'d', dummyRange));
			dict.Add(Token.Type.ValueString, new Token(Token.Type.ValueString, "dummy string", dummyRange));
			dict.Add(Token.Type.ValueBool, new Token(Token.Type.ValueBool, (bool)true, dummyRange));
			// Brackets, punctuation and operator tokens are built from only their type and the
			// shared range.
			dict.Add(Token.Type.LParen, new Token(Token.Type.LParen, dummyRange));
			dict.Add(Token.Type.RParen, new Token(Token.Type.RParen, dummyRange));
			dict.Add(Token.Type.LSquare, new Token(Token.Type.LSquare, dummyRange));
			dict.Add(Token.Type.RSquare, new Token(Token.Type.RSquare, dummyRange));
			dict.Add(Token.Type.Dot, new Token(Token.Type.Dot, dummyRange));
			dict.Add(Token.Type.Comma, new Token(Token.Type.Comma, dummyRange));
			dict.Add(Token.Type.Semi, new Token(Token.Type.Semi, dummyRange));
			dict.Add(Token.Type.Colon, new Token(Token.Type.Colon, dummyRange));
			dict.Add(Token.Type.Assign, new Token(Token.Type.Assign, dummyRange));
			dict.Add(Token.Type.Plus, new Token(Token.Type.Plus, dummyRange));
			dict.Add(Token.Type.Minus, new Token(Token.Type.Minus, dummyRange));
			dict.Add(Token.Type.Mul, new Token(Token.Type.Mul, dummyRange));
			dict.Add(Token.Type.Div, new Token(Token.Type.Div, dummyRange));
			dict.Add(Token.Type.PlusEqu, new Token(Token.Type.PlusEqu, dummyRange));
			dict.Add(Token.Type.MinusEqu, new Token(Token.Type.MinusEqu, dummyRange));
			dict.Add(Token.Type.Equ, new Token(Token.Type.Equ, dummyRange));
			dict.Add(Token.Type.Neq, new Token(Token.Type.Neq, dummyRange));
			dict.Add(Token.Type.Gte, new Token(Token.Type.Gte, dummyRange));
			dict.Add(Token.Type.Lte, new Token(Token.Type.Lte, dummyRange));
			dict.Add(Token.Type.GT, new Token(Token.Type.GT, dummyRange));
			dict.Add(Token.Type.LT, new Token(Token.Type.LT, dummyRange));
			dict.Add(Token.Type.Quest, new Token(Token.Type.Quest, dummyRange));
			// Keyword tokens, like the punctuation above, are built from type and range alone.
			// This list must stay matched with InitDummyStrings, or ReplaseError and ReplaseIdent
			// will disagree about which types are known.
			dict.Add(Token.Type.KAbstract, new Token(Token.Type.KAbstract, dummyRange));
			dict.Add(Token.Type.KAnd, new Token(Token.Type.KAnd, dummyRange));
			dict.Add(Token.Type.KAs, new Token(Token.Type.KAs, dummyRange));
			dict.Add(Token.Type.KBegin, new Token(Token.Type.KBegin, dummyRange));
			dict.Add(Token.Type.KBreak, new Token(Token.Type.KBreak, dummyRange));
			dict.Add(Token.Type.KCase, new Token(Token.Type.KCase, dummyRange));
			dict.Add(Token.Type.KClass, new Token(Token.Type.KClass, dummyRange));
			dict.Add(Token.Type.KConst, new Token(Token.Type.KConst, dummyRange));
			dict.Add(Token.Type.KConstructor, new Token(Token.Type.KConstructor, dummyRange));
			dict.Add(Token.Type.KContinue, new Token(Token.Type.KContinue, dummyRange));
			dict.Add(Token.Type.KDelegate, new Token(Token.Type.KDelegate, dummyRange));
			dict.Add(Token.Type.KDiv, new Token(Token.Type.KDiv, dummyRange));
			dict.Add(Token.Type.KDo, new Token(Token.Type.KDo, dummyRange));
			dict.Add(Token.Type.KEach, new Token(Token.Type.KEach, dummyRange));
			dict.Add(Token.Type.KElse, new Token(Token.Type.KElse, dummyRange));
			dict.Add(Token.Type.KElseif, new Token(Token.Type.KElseif, dummyRange));
			dict.Add(Token.Type.KEnd, new Token(Token.Type.KEnd, dummyRange));
			dict.Add(Token.Type.KEnum, new Token(Token.Type.KEnum, dummyRange));
			dict.Add(Token.Type.KEvent, new Token(Token.Type.KEvent, dummyRange));
			dict.Add(Token.Type.KExcept, new Token(Token.Type.KExcept, dummyRange));
			dict.Add(Token.Type.KExtern, new Token(Token.Type.KExtern, dummyRange));
			dict.Add(Token.Type.KFinal, new Token(Token.Type.KFinal, dummyRange));
			dict.Add(Token.Type.KFinally, new Token(Token.Type.KFinally, dummyRange));
			dict.Add(Token.Type.KFor, new Token(Token.Type.KFor, dummyRange));
			dict.Add(Token.Type.KFriend, new Token(Token.Type.KFriend, dummyRange));
			dict.Add(Token.Type.KFunction, new Token(Token.Type.KFunction, dummyRange));
			dict.Add(Token.Type.KGet, new Token(Token.Type.KGet, dummyRange));
			dict.Add(Token.Type.KIf, new Token(Token.Type.KIf, dummyRange));
			dict.Add(Token.Type.KImports, new Token(Token.Type.KImports, dummyRange));
			dict.Add(Token.Type.KIn, new Token(Token.Type.KIn, dummyRange));
			dict.Add(Token.Type.KInherited, new Token(Token.Type.KInherited, dummyRange));
			dict.Add(Token.Type.KInterface, new Token(Token.Type.KInterface, dummyRange));
			dict.Add(Token.Type.KIs, new Token(Token.Type.KIs, dummyRange));
			dict.Add(Token.Type.KMod, new Token(Token.Type.KMod, dummyRange));
			dict.Add(Token.Type.KNamespace, new Token(Token.Type.KNamespace, dummyRange));
			dict.Add(Token.Type.KNew, new Token(Token.Type.KNew, dummyRange));
			dict.Add(Token.Type.KNot, new Token(Token.Type.KNot, dummyRange));
			dict.Add(Token.Type.KNull, new Token(Token.Type.KNull, dummyRange));
			dict.Add(Token.Type.KOf, new Token(Token.Type.KOf, dummyRange));
			dict.Add(Token.Type.KOn, new Token(Token.Type.KOn, dummyRange));
			dict.Add(Token.Type.KOr, new Token(Token.Type.KOr, dummyRange));
			dict.Add(Token.Type.KOut, new Token(Token.Type.KOut, dummyRange));
			dict.Add(Token.Type.KOverride, new Token(Token.Type.KOverride, dummyRange));
			dict.Add(Token.Type.KParamArray, new Token(Token.Type.KParamArray, dummyRange));
			dict.Add(Token.Type.KPrivate, new Token(Token.Type.KPrivate, dummyRange));
			dict.Add(Token.Type.KProperty, new Token(Token.Type.KProperty, dummyRange));
			dict.Add(Token.Type.KProtected, new Token(Token.Type.KProtected, dummyRange));
			dict.Add(Token.Type.KPublic, new Token(Token.Type.KPublic, dummyRange));
			dict.Add(Token.Type.KRaise, new Token(Token.Type.KRaise, dummyRange));
			dict.Add(Token.Type.KReadOnly, new Token(Token.Type.KReadOnly, dummyRange));
			dict.Add(Token.Type.KRepeat, new Token(Token.Type.KRepeat, dummyRange));
			dict.Add(Token.Type.KReturn, new Token(Token.Type.KReturn, dummyRange));
			dict.Add(Token.Type.KSelect, new Token(Token.Type.KSelect, dummyRange));
			dict.Add(Token.Type.KSet, new Token(Token.Type.KSet, dummyRange));
			dict.Add(Token.Type.KShared, new Token(Token.Type.KShared, dummyRange));
			dict.Add(Token.Type.KStep, new Token(Token.Type.KStep, dummyRange));
			dict.Add(Token.Type.KStruct, new Token(Token.Type.KStruct, dummyRange));
			dict.Add(Token.Type.KSub, new Token(Token.Type.KSub, dummyRange));
			dict.Add(Token.Type.KThen, new Token(Token.Type.KThen, dummyRange));
			dict.Add(Token.Type.KTo, new Token(Token.Type.KTo, dummyRange));
			dict.Add(Token.Type.KTry, new Token(Token.Type.KTry, dummyRange));
			dict.Add(Token.Type.KUntil, new Token(Token.Type.KUntil, dummyRange));
			dict.Add(Token.Type.KUsing, new Token(Token.Type.KUsing, dummyRange));
			dict.Add(Token.Type.KVar, new Token(Token.Type.KVar, dummyRange));
			dict.Add(Token.Type.KVirtual, new Token(Token.Type.KVirtual, dummyRange));
			dict.Add(Token.Type.KVolatile, new Token(Token.Type.KVolatile, dummyRange));
			dict.Add(Token.Type.KWhile, new Token(Token.Type.KWhile, dummyRange));
			dict.Add(Token.Type.KWith, new Token(Token.Type.KWith, dummyRange));
			dict.Add(Token.Type.KXor, new Token(Token.Type.KXor, dummyRange));
			// The returned dictionary is assigned to Dict, and nothing in this class writes to it
			// afterwards.
			return dict;
		}
        /// <summary>
        /// Builds the text table with a collection initializer, which calls Add for each pair, so a
        /// repeated key here also makes static initialization fail.
        /// </summary>
        private static Dictionary<Token.Type, string> InitDummyStrings()
        {
            // Keywords are spelled with a leading capital, for example KElseif maps to "Elseif".
            // Punctuation maps to its operator characters, for example Neq to "<>" and Assign to
            // ":=".
            return new Dictionary<Token.Type, string>()
            {
                { Token.Type.Ident, "идентификатор"},
                { Token.Type.ValueInt, "целочисленное значение"},
                { Token.Type.ValueDouble, ""},
                { Token.Type.ValueDecimal, ""},
                { Token.Type.ValueChar, "символ"},
                { Token.Type.ValueString, "сторока"},
                { Token.Type.ValueBool, "логическое значение"},
                { Token.Type.LParen, "("},
                { Token.Type.RParen, ")"},
                { Token.Type.LSquare, "["},
                { Token.Type.RSquare, "]" },
                { Token.Type.Dot, "." },
                { Token.Type.Comma, ","},
                { Token.Type.Semi, ";"},
                { Token.Type.Colon, ":"},
                { Token.Type.Assign, ":="},
                { Token.Type.Plus, "+"},
                { Token.Type.Minus, "-"},
                { Token.Type.Mul, "*"},
                { Token.Type.Div, "/"},
                { Token.Type.PlusEqu, "+="},
                { Token.Type.MinusEqu, "-="},
                { Token.Type.Equ, "="},
                { Token.Type.Neq, "<>"},
                { Token.Type.Gte, ">="},
                { Token.Type.Lte, "<="},
                { Token.Type.GT, ">"},
                { Token.Type.LT, "<"},
                { Token.Type.Quest, "?"},
                { Token.Type.KAbstract, "Abstract"},
                { Token.Type.KAnd, "And"},
                { Token.Type.KAs, "As"},
                { Token.Type.KBegin, "Begin"},
                { Token.Type.KBreak, "Break"},
                { Token.Type.KCase, "Case"},
                { Token.Type.KClass, "Class"},
                { Token.Type.KConst, "Const"},
                { Token.Type.KConstructor, "Constructor"},
                { Token.Type.KContinue, "Continue"},
                { Token.Type.KDelegate, "Delegate"},
                { Token.Type.KDiv, "Div"},
                { Token.Type.KDo, "Do"},
                { Token.Type.KEach, "Each"},
                { Token.Type.KElse, "Else"},
                { Token.Type.KElseif, "Elseif"},
                { Token.Type.KEnd, "End"},
                { Token.Type.KEnum, "Enum"},
                { Token.Type.KEvent, "Event"},
                { Token.Type.KExcept, "Except"},
                { Token.Type.KExtern, "Extern"},
                { Token.Type.KFinal, "Final"},
                { Token.Type.KFinally, "Finally"},
                { Token.Type.KFor, "For"},
                { Token.Type.KFriend, "Friend"},
                { Token.Type.KFunction, "Function"},
                { Token.Type.KGet, "Get"},
                { Token.Type.KIf, "If"},
                { Token.Type.KImports, "Imports"},
                { Token.Type.KIn, "In"},
                { Token.Type.KInherited, "Inherited"},
                { Token.Type.KInterface, "Interface"},
                { Token.Type.KIs, "Is"},
                { Token.Type.KMod, "Mod"},
                { Token.Type.KNamespace, "Namespace"},
                { Token.Type.KNew, "New"},
                { Token.Type.KNot, "Not"},
                { Token.Type.KNull, "Null"},
                { Token.Type.KOf, "Of"},
                { Token.Type.KOn, "On"},
                { Token.Type.KOr, "Or"},
                { Token.Type.KOut, "Out"},
                { Token.Type.KOverride, "Override"},
                { Token.Type.KParamArray, "ParamArray"},
                { Token.Type.KPrivate, "Private"},
                { Token.Type.KProperty, "Property"},
                { Token.Type.KProtected, "Protected"},
                { Token.Type.KPublic, "Public"},
                { Token.Type.KRaise, "Raise"},
                { Token.Type.KReadOnly, "ReadOnly"},
                { Token.Type.KRepeat, "Repeat"},
                { Token.Type.KReturn, "Return"},
                { Token.Type.KSelect, "Select"},
                { Token.Type.KSet, "Set"},
                { Token.Type.KShared, "Shared"},
                { Token.Type.KStep, "Step"},
                { Token.Type.KStruct, "Struct"},
                { Token.Type.KSub, "Sub"},
                { Token.Type.KThen, "Then"},
                { Token.Type.KTo, "To"},
                { Token.Type.KTry, "Try"},
                { Token.Type.KUntil, "Until"},
                { Token.Type.KUsing, "Using"},
                { Token.Type.KVar, "Var"},
                { Token.Type.KVirtual, "Virtual"},
                { Token.Type.KVolatile, "Volatile"},
                { Token.Type.KWhile, "While"},
                { Token.Type.KWith, "With"},
                { Token.Type.KXor, "Xor"}
            };
        }
	}
}
