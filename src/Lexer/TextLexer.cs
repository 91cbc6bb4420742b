/*
 * Turns source text read from a TextReader into tokens for the parser, one token per call.
 * Characters flow through Read and Peek, which drain a small lookahead buffer before the reader
 * and track the line and column of the last character read. SafeGetNextToken skips whitespace and
 * comments and hands each kind of token to a process method, while PeekToken and ReadNextToken
 * keep a token lookahead queue on top of it. Errors are recorded in the CompilationInfo, usually
 * together with an Error token in the stream. When the file and a cursor position in
 * CompilationInfo match, the lexer also collects the dotted chain of tokens typed before that
 * cursor and stores its text as IntelisenceReadedString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.Lexer
{
    /// <summary>
	/// Настоящий разборщик
	/// </summary>
	public class TextLexer: ILexer
	{
        /// <summary>
        /// Read, Peek, Peek(look) and isNewLine are the only members that take characters from the
        /// reader.
        /// </summary>
        private System.IO.TextReader reader;

		/// <summary>
		/// Line and column of the last character consumed by Read; columns count from 1, and a
		/// newline moves to the next line with column 0.
		/// </summary>
		private FileLocation currentLocation;
		private string fileNameHint;
		private CompilationInfo info;

		/// <summary>
		/// True while cursor-chain collection runs; set in the constructor and cleared for good
		/// once a token reaches or passes the cursor.
		/// </summary>
		private bool bIntel; 
		/// <summary>
		/// Set by Read when the cursor position is reached, after which Read stops appending
		/// characters to IntelliReadedStr.
		/// </summary>
		private bool bIntelPointReached;
		/// <summary>
		/// Previous token added to IntelliChain; a Dot here lets the next identifier extend the
		/// chain instead of starting a new one.
		/// </summary>
		private Token LastIntelToken;

		/// <summary>
		/// Инициализирует карту операторов
		/// </summary>
		/// <returns>Карта операторов</returns>
		public static Dictionary<string, Token.Type> InitOperators()
		{
			// Every single character and character pair that SafeGetNextToken accepts as an
			// operator needs an entry here, because it indexes this map directly and a missing key
			// would throw KeyNotFoundException.
			Dictionary<string, Token.Type> operators = new Dictionary<string,Token.Type>();
            operators["("] = Token.Type.LParen;
            operators[")"] = Token.Type.RParen;
            operators["["] = Token.Type.LSquare;
            operators["]"] = Token.Type.RSquare;
            operators["."] = Token.Type.Dot;
            operators[","] = Token.Type.Comma;
            operators[";"] = Token.Type.Semi;
            operators[":"] = Token.Type.Colon;
            operators[":="] = Token.Type.Assign;
            operators["+"] = Token.Type.Plus;
            operators["-"] = Token.Type.Minus;
            operators["*"] = Token.Type.Mul;
            operators["/"] = Token.Type.Div;
            operators["+="] = Token.Type.PlusEqu;
            operators["-="] = Token.Type.MinusEqu;
            operators["="] = Token.Type.Equ;
            operators["<>"] = Token.Type.Neq;
            operators[">="] = Token.Type.Gte;
            operators["<="] = Token.Type.Lte;
            operators[">"] = Token.Type.GT;
            operators["<"] = Token.Type.LT;
            operators["?"] = Token.Type.Quest;	
			return operators;
		}

		/// <summary>
		/// Создает карту ключевых слов
		/// </summary>
		/// <returns>Карта ключевых слов</returns>
		public static Dictionary<string, Token.Type> InitKeywords()
		{
			// Keys are upper case because processIdentAndKeyword looks names up upper-cased with
			// the invariant culture, so keywords match in any letter case; TRUE and FALSE both map
			// to ValueBool.
			Dictionary<string, Token.Type> keywords = new Dictionary<string,Token.Type>();
			keywords["ABSTRACT"] = Token.Type.KAbstract;
			keywords["AND"] = Token.Type.KAnd;
			keywords["AS"] = Token.Type.KAs;
			keywords["BEGIN"] = Token.Type.KBegin;
			keywords["BREAK"] = Token.Type.KBreak;
            keywords["CASE"] = Token.Type.KCase;
			keywords["CLASS"] = Token.Type.KClass;
            keywords["CONST"] = Token.Type.KConst;
			keywords["CONSTRUCTOR"] = Token.Type.KConstructor;
			keywords["CONTINUE"] = Token.Type.KContinue;
			keywords["DELEGATE"] = Token.Type.KDelegate;
			keywords["DIV"] = Token.Type.KDiv;
            keywords["DO"] = Token.Type.KDo;
			keywords["EACH"] = Token.Type.KEach;
			keywords["ELSE"] = Token.Type.KElse;
			keywords["ELSEIF"] = Token.Type.KElseif;
            keywords["END"] = Token.Type.KEnd;
			keywords["ENUM"] = Token.Type.KEnum;
			keywords["EVENT"] = Token.Type.KEvent;
			keywords["EXCEPT"] = Token.Type.KExcept;
			keywords["EXTERN"] = Token.Type.KExtern;
			keywords["FALSE"] = Token.Type.ValueBool;
			keywords["FINAL"] = Token.Type.KFinal;
			keywords["FINALLY"] = Token.Type.KFinally;
			keywords["FOR"] = Token.Type.KFor;
			keywords["FRIEND"] = Token.Type.KFriend;
			keywords["FUNCTION"] = Token.Type.KFunction;
			keywords["GET"] = Token.Type.KGet;
			keywords["IF"] = Token.Type.KIf;
			keywords["IMPORTS"] = Token.Type.KImports;
			keywords["IN"] = Token.Type.KIn;
			keywords["INHERITED"] = Token.Type.KInherited;
			keywords["INTERFACE"] = Token.Type.KInterface;
			keywords["IS"] = Token.Type.KIs;
			keywords["MOD"] = Token.Type.KMod;
            keywords["NAMESPACE"] = Token.Type.KNamespace;
			keywords["NEW"] = Token.Type.KNew;
			keywords["NOT"] = Token.Type.KNot;
			keywords["NULL"] = Token.Type.KNull;
			keywords["OF"] = Token.Type.KOf;
			keywords["ON"] = Token.Type.KOn;
			keywords["OR"] = Token.Type.KOr;
			keywords["OUT"] = Token.Type.KOut;
			keywords["OVERRIDE"] = Token.Type.KOverride;
			keywords["PARAMARRAY"] = Token.Type.KParamArray;
			keywords["PARTIAL"] = Token.Type.KPartial;
			keywords["PRIVATE"] = Token.Type.KPrivate;
			keywords["PROPERTY"] = Token.Type.KProperty;
			keywords["PROTECTED"] = Token.Type.KProtected;
			keywords["PUBLIC"] = Token.Type.KPublic;
			keywords["RAISE"] = Token.Type.KRaise;
			keywords["READONLY"] = Token.Type.KReadOnly;
			keywords["REPEAT"] = Token.Type.KRepeat;
			keywords["RETURN"] = Token.Type.KReturn;
            keywords["SELECT"] = Token.Type.KSelect;
			keywords["SET"] = Token.Type.KSet;
			keywords["SHARED"] = Token.Type.KShared;
			keywords["STEP"] = Token.Type.KStep;
			keywords["STRUCT"] = Token.Type.KStruct;
			keywords["SUB"] = Token.Type.KSub;
            keywords["THEN"] = Token.Type.KThen;
			keywords["TO"] = Token.Type.KTo;
            keywords["TRUE"] = Token.Type.ValueBool;
			keywords["TRY"] = Token.Type.KTry;
			keywords["UNTIL"] = Token.Type.KUntil;
			keywords["USING"] = Token.Type.KUsing;
			keywords["VAR"] = Token.Type.KVar;
			keywords["VIRTUAL"] = Token.Type.KVirtual;
			keywords["VOLATILE"] = Token.Type.KVolatile;
			keywords["WHILE"] = Token.Type.KWhile;
			keywords["WITH"] = Token.Type.KWith;
			keywords["XOR"] = Token.Type.KXor;
			return keywords;
		}

		/// <summary>
		/// Records the error under the name of its ErrorType and returns an Error token for the
		/// same range; a caller either returns that token or, as for a stray character, drops it
		/// and keeps lexing.
		/// </summary>
		private Token CreateErrorToken(Token.ErrorType error, FileRange location)
		{
			info.AddErrorMessage(error.ToString(), (IList<string>) null, location);
			return new Token(Token.Type.Error, error, location);
		}

		/// <summary>
		/// Range of just the character last read, with equal begin and end.
		/// </summary>
		private FileRange CalculateCurrentCharRange()
		{
			return new FileRange(fileNameHint, currentLocation, currentLocation);
		}

		/// <summary>
		/// Range from a token's first character, captured before the rest is read, up to the
		/// character last read.
		/// </summary>
		private FileRange CalculateRangeToCurrentChar(FileLocation startFromLocation)
		{
			return new FileRange(fileNameHint, startFromLocation, currentLocation);
		}

		/// <summary>
		/// Token lookahead queue: index 0 is the token ReadNextToken returns next, and
		/// PeekToken(look) fills it up to index look.
		/// </summary>
		List<Token> currentTokens;
		StringBuilder sb;
		/// <summary>
		/// Tokens of the dotted expression ending at the cursor, for example obj, dot, name.
		/// </summary>
		List<Token> IntelliChain;
		/// <summary>
		/// Raw characters of the token being read, up to the cursor; reset at the start of each
		/// token and after whitespace and comments.
		/// </summary>
		string IntelliReadedStr;
		/// <summary>
		/// Character lookahead filled by Peek(look); Read and Peek take from it before the reader,
		/// so input order is kept.
		/// </summary>
		private List<int> currentChars; 
		/// <summary>
		/// Patterns run on upper-cased text; this one is a decimal integer with an optional U, L,
		/// UL or LU suffix.
		/// </summary>
		static Regex decIntegerPattern = new Regex(@"^(\d+)(UL|LU|U|L)?$");
		static Regex hexIntegerPattern = new Regex(@"^0X([0-9A-F]+)(UL|LU|U|L)?$");
		/// <summary>
		/// Optional digits, an optional fraction, an optional E exponent with sign, and an optional
		/// F, D or M suffix; group 1 is the mantissa, group 2 the exponent, group 3 the suffix.
		/// </summary>
		static Regex floatPattern = new Regex(@"^(\d*(?:\.(?:\d+))?)(?:[E]([+-]?\d+))?([FDM]?)$");
		static Dictionary<string, Token.Type> operators = TextLexer.InitOperators();
		static Dictionary<string, Token.Type> keywords = TextLexer.InitKeywords();

		/// <summary>
		/// Обертка для System.IO.TextReader
		/// </summary>
		/// <param name="reader">Ссылка на System.IO.TextReader</param>
		public TextLexer(string fileNameHint, System.IO.TextReader reader, CompilationInfo info)
		{
			this.reader = reader;
			this.fileNameHint = fileNameHint;
			this.info = info;
			currentTokens = new List<Token>(100);
			sb = new StringBuilder();
			currentChars = new List<int>();
			// Column starts at 0 so the first Read moves it to 1, the column of the first
			// character.
			currentLocation.Line = 1;
			currentLocation.Col = 0;
			IntelliChain = new List<Token>();
			IntelliReadedStr = "";

			// Cursor-chain collection runs only for the file named in CompilationInfo and only for
			// a cursor whose line and column are both positive.
			bIntel = fileNameHint == info.IntelisenceFileName && info.IntelisenceLocation.Col > 0 &&
				info.IntelisenceLocation.Line > 0;
		}

		/// <summary>
		/// Не поверь, что метод читает очередной
		/// токен, напротив, он останавливается до обработки
		/// очередного токена. Каждый последующий вызов <see cref="TextLexer.PeekToken" />
		/// возвращает тот же самый токен. <see href="TextLexer.ReadNextToken" />
		/// читает ранее прочитанный токен
		/// </summary>
		/// <returns>Ближайший токен</returns>
		public Token PeekToken()
		{
			// Fills the queue only when it is empty, so repeated calls return the same token until
			// ReadNextToken removes it.
			if(currentTokens.Count == 0)
				currentTokens.Add(SafeGetNextToken());
			return currentTokens[0];
		}
        
		/// <summary>
		/// Читает очередной токен
		/// </summary>
		public Token ReadNextToken()
		{
			// Queued tokens go first so that a token already peeked is not skipped.
			if(currentTokens.Count > 0)
			{
				Token retToken = currentTokens[0];
				currentTokens.RemoveAt(0);
				return retToken;
			}
			return SafeGetNextToken();
		}

		/// <summary>
		/// Возвращает look-й токен вперед
		/// </summary>
		/// <param name="look">Расстояние до требуемого токена</param>
		/// <returns>Токен</returns>
		public Token PeekToken(int look)
		{
			int count = currentTokens.Count;
			if(look >= count)
			{
				// Reads tokens until index look exists; with one token queued, PeekToken(2) reads
				// two more.
				for(int i = count; i < look + 1; i++)
					currentTokens.Add(SafeGetNextToken());
			}
			return currentTokens[look];
		}

        private string GetIntelliReadedStr()
        {
            // Builds the text the cursor completes, such as obj.na when the cursor sits inside
            // obj.name after na.
            string resStr = "";
            for(int i = 0; i < IntelliChain.Count; i++)
            {
                // The last token contributes its full text only when it ends on or before the
                // cursor line at a column before the cursor column; otherwise the characters Read
                // actually captured up to the cursor replace it.
                if(i == IntelliChain.Count - 1)
                {
                    if(IntelliChain[i].Location.End.Line <= info.IntelisenceLocation.Line)
                    {
                        if(IntelliChain[i].Location.End.Col < info.IntelisenceLocation.Col)
                        {
                            resStr += IntelliChain[i].GetText();
                            continue;
                        }
                    }
                    resStr += IntelliReadedStr;
                    break;
                }
                resStr += IntelliChain[i].GetText();
            }
            return resStr;
        }
        
		private Token SafeGetNextToken()
		{
            int iCh;
            int iIntelCh;
			Token resToken = null;
            if(bIntel)
                IntelliReadedStr = "";
            // Loops until a token is produced; whitespace, finished comments and stray characters
            // only restart the loop.
            for(; ; )
			{
				// Читаем следующий символ потока
				iCh = Read();

				// Если дошли до конца потока завершаемся
				if(iCh == -1)
				{
					// End of input yields an Eof token at the position of the last character read.
					resToken = new Token(Token.Type.Eof, CalculateCurrentCharRange());
					break;
				}

				// Смотрим вперед на один символ
				iIntelCh = Peek();
				// Пропускаем символы пробелов и перехода на новую строку
				if(isWhitespace(iCh) || isNewLine(iCh))
                {
                    if(bIntel)
                        IntelliReadedStr = "";
                    continue;
                }
				// Обработка комментариев: { многострочный комментарий }, // однострочный комментарий
				// Пропускаем комментарии и начинаем разбор заново
				if(iCh == (int) '/' && iIntelCh == (int) '/' || iCh == (int) '{')
				{
					// A brace opens a multi-line comment and two slashes a single-line one;
					// processComment returns null when the comment ended normally and an error or
					// Eof token when the input ran out.
					resToken = processComment( iCh == (int)'{' );
                    if(bIntel)
                        IntelliReadedStr = "";
					if(resToken == null)
						continue;
					break;
				}

				// Обработка идентификаторов и ключевых слов
				if(isFirstIdentChar(iCh))
				{	
					resToken = processIdentAndKeyword(iCh);
					break;
				}

				// Обработка целых и вещественных чисел
				if(isDigit(iCh))
				{
					resToken = processNumber(iCh);
					break;
				}

				// Обработка литерала-символа
				if(iCh == '\'')
				{
					resToken = processCharLiteral();
					break;
				}

				// Обработка строковых литералов
				if(iCh == '\"')
				{
					resToken = processStringLiteral();
					break;
				}

                // Обработка пар символов-операторов <> >= <= := += -=
				if( (iCh == '<' && iIntelCh == '>') || (iCh == '>' && iIntelCh == '=') || 
					(iCh == '<' && iIntelCh == '=') || (iCh == ':' && iIntelCh == '=') ||
					(iCh == '+' && iIntelCh == '=') || (iCh == '-' && iIntelCh == '='))
				{
					// The second character is consumed only when both match, so a greater-than
					// sign followed by anything other than an equals sign still becomes a single
					// GT below.
					FileLocation startRangLocation = currentLocation;
					iIntelCh = Read();
					string cuupleChAsStr = ((char) iCh).ToString() + ((char)iIntelCh).ToString();
					resToken = new Token(operators[cuupleChAsStr],
						CalculateRangeToCurrentChar(startRangLocation));
					break;
				}
                
				// Обработка одиночных символов-операторов
				char cCh = (char) iCh;
				// A lone slash reaches this point as Div because a double slash was taken as a
				// comment above.
				if(cCh == '(' || cCh == ')' || cCh == '[' || cCh == ']' || cCh == '+' ||
					cCh == '-' || cCh == '/' || cCh == '*' || cCh == '.' || cCh == ',' || cCh == ';' ||
					cCh == ':'  || cCh == '=' || cCh == '?' || cCh == '>' || cCh == '<')
				{
					resToken = new Token(operators[cCh.ToString()], CalculateCurrentCharRange());
					break;
				}

				// A character no rule accepts is reported as WrongChar, but that error token is
				// dropped and the loop continues with the next character.
				CreateErrorToken(Token.ErrorType.WrongChar, CalculateCurrentCharRange());
			}
            // Cursor-chain tracking: tokens that start at or before the cursor either extend the
            // chain or clear it, and the first token that runs past the cursor, or starts after
            // it, ends collection and publishes the chain text.
            if(bIntel)
            {
                int currIntelLine = info.IntelisenceLocation.Line;
                int currIntelCol = info.IntelisenceLocation.Col;
                int currTokLineBegin = resToken.Location.Begin.Line;
                int currTokColBegin = resToken.Location.Begin.Col;
                int currTokLineEnd = resToken.Location.End.Line;
                int currTokColEnd = resToken.Location.End.Col;
                if( (currTokLineBegin < currIntelLine) ||
                    ((currTokLineBegin == currIntelLine) && (currTokColBegin <= currIntelCol)) )
                {
                    Token.Type tokType = resToken.TokenType;
                    // Only identifiers, literals, keywords, brackets and dots can be part of a
                    // chain; any other token, such as an operator, clears it.
                    if(tokType == Token.Type.Ident ||
                        tokType == Token.Type.ValueInt || tokType == Token.Type.ValueDouble ||
                        tokType == Token.Type.ValueDecimal || tokType == Token.Type.ValueChar ||
                        tokType == Token.Type.ValueString || tokType == Token.Type.ValueBool ||
                        tokType == Token.Type.LParen || tokType == Token.Type.RParen ||
                        tokType == Token.Type.LSquare || tokType == Token.Type.RSquare ||
                        tokType == Token.Type.Dot || keywords.ContainsValue(tokType))
                    {
                        // A non-dot token starts a new chain unless it directly follows a dot, so
                        // a.b keeps a, dot, b while a b keeps only b.
                        if(tokType != Token.Type.Dot)
                        {
                            if(LastIntelToken == null || LastIntelToken.TokenType != Token.Type.Dot)
                                IntelliChain.Clear();
                        }
                        LastIntelToken = resToken;
                        IntelliChain.Add(resToken);
                        // True when the token ends on a later line than the cursor, or on the
                        // cursor line past its column, so the token spans the cursor.
                        if( currTokLineEnd >= currIntelLine && 
                            !(currTokLineEnd == currIntelLine && currTokColEnd <= currIntelCol))
                        {
                            bIntel = false;
                            info.IntelisenceReadedString = GetIntelliReadedStr();
                        }
                    }
                    else
                        IntelliChain.Clear();
                }
                else
                {
                    // This token starts after the cursor, so the chain built so far is final.
                    bIntel = false;
                    info.IntelisenceReadedString = GetIntelliReadedStr();
                }
                // Collection also stops once the read position itself has reached the cursor line
                // and column.
                if(bIntel && currentLocation.Col >= currIntelCol &&
                            currentLocation.Line >= info.IntelisenceLocation.Line)
                {
                    bIntel = false;
                    info.IntelisenceReadedString = GetIntelliReadedStr();
                }
            }


			return resToken;
		}

		private Token processCharLiteral()
		{
			// The literal's range starts at the opening apostrophe, which SafeGetNextToken has
			// already read.
			FileLocation startLocation = currentLocation;
			int iCh = Peek();
			if(iCh == -1)
				return CreateErrorToken(Token.ErrorType.UnexpactedEof, CalculateRangeToCurrentChar(startLocation));

			// Обработка escape-последовательности
			if(iCh == '\\')
			{
				Read();
				iCh = Peek();
				//Обработка unicode-последовательности \u####
				if(iCh == 'u' || iCh == 'U')
					iCh = readUnicodeSeq();
			}
			
			if(iCh == -1)
				return CreateErrorToken(Token.ErrorType.UnexpactedEof, CalculateRangeToCurrentChar(startLocation));

			// readUnicodeSeq returned -2 for a non-hex digit; the bad digit and the character
			// after it are consumed before the error is returned.
			if(iCh == -2)
			{
				// Осучествляем пропуск неверной unicode-последовательности и некорректного символа
				Read();
				Read();
				return CreateErrorToken(Token.ErrorType.WrongUnicodeSeq, CalculateRangeToCurrentChar(startLocation));
			}

			// Consumes the literal's character, or the last hex digit that readUnicodeSeq leaves
			// unread, before the closing apostrophe is checked.
			Read();
			// Ожидается символ ' (апостроф) - завершение char-литерала
			int iCh2 = Read();
			if(iCh2 != '\'')
				return CreateErrorToken(Token.ErrorType.WrongChar, CalculateRangeToCurrentChar(startLocation));

			return new Token(Token.Type.ValueChar, (char) iCh, CalculateRangeToCurrentChar(startLocation));
		}

		private Token processStringLiteral()
		{
			// sb is shared by the process methods, so each one clears it at its start.
			sb.Length = 0;

			string resVal;
			FileLocation startLocation = currentLocation;
			int iCh = Peek();
			for(; ; )
			{
				// Конец литерала - кавычка, за которой не следует вторая кавычка
                if(iCh == '\"')
				{
					// A doubled quote stands for one quote: the second one is not consumed here
					// but appended below, so the source text "a""b" yields a"b.
					Read();
					iCh = Peek();
					if(iCh != '\"')
						break;
				}

				// Неожиданный символ перехода на новую строку внутри литерала - ошибка
				if(isNewLine(iCh))
					return CreateErrorToken(Token.ErrorType.NewLineInString, CalculateRangeToCurrentChar(startLocation));

				// Неожиданный конец файлы - ошибка
				if(iCh == -1)
					return CreateErrorToken(Token.ErrorType.UnexpactedEof, CalculateRangeToCurrentChar(startLocation));

				// Обработка escape-последовательности
				if(iCh == '\\')
				{
					int iCh2 = Peek(1);
					if(iCh2 == 'u' || iCh2 == 'U')
					{
						Read();
						iCh = readUnicodeSeq();
					}
					else if(iCh2 == '\\')
						Read();
				}

				// Неожиданный конец файлы - ошибка
				if(iCh == -1)
					return CreateErrorToken(Token.ErrorType.UnexpactedEof, CalculateRangeToCurrentChar(startLocation));

				// An invalid code is reported but not returned as a token: one character is
				// skipped and the string goes on.
				if(iCh == -2)
				{
					// Осучествляем пропуск неверной unicode-последовательности и некорректного символа
					info.AddErrorMessage("WrongUnicodeSeq", (IList<string>) null, CalculateCurrentCharRange());
					Read();
					iCh = Peek();
				}
				else
				{
					sb.Append((char) iCh);
					Read();
					iCh = Peek();
				}
			}
			resVal = sb.ToString();
            return new Token(Token.Type.ValueString, resVal, CalculateRangeToCurrentChar(startLocation));
		}

		private int readUnicodeSeq()
		{
			int iCh;
			// Called with u still unread; reads exactly four hex digits and returns their value,
			// leaving the last digit unread for the caller, or -1 when input ends before the first
			// digit and -2 for any non-hex digit, including end of input later on.
			int currValue = 0;

			Read();
			iCh = Peek();
			if(iCh == -1)
				return -1;
			if(!isHexDigit(iCh))
				return -2;
			iCh = char.ToUpper((char) iCh, CultureInfo.InvariantCulture);
			currValue = isDigit(iCh) ? iCh - '0' : iCh - 'A' + 10;

			for(int i = 0; i < 3; i++)
			{
				Read();
				iCh = Peek();
				if(!isHexDigit(iCh))
					return -2;
				iCh = char.ToUpper((char) iCh, CultureInfo.InvariantCulture);
				// The digits 0, 0, 4, 1 accumulate as 0, 0, 4 and finally 4 × 16 + 1 = 65.
				currValue = currValue * 16 + (isDigit(iCh) ? iCh - '0' : iCh - 'A' + 10);
			}
			return currValue;
		}

		private Token processMultiLineComment()
		{
			int prevCh;
			int currCh;

			// Comments do not nest: the first closing brace ends the comment, and running out of
			// input gives an UnclosedComment error token.
			do
			{
				currCh = Read();
				prevCh = currCh;
			}
			while(currCh != -1 && prevCh != '}');
			
			// Неожиданный конец файла - ошибка
			if(prevCh == -1)
				return CreateErrorToken(Token.ErrorType.UnclosedComment, CalculateCurrentCharRange());

			return null;
		}

		private Token processComment(bool MultiLine)
		{
			if( MultiLine )
				return processMultiLineComment();
			return processSingleLineComment();
		}

		private Token processSingleLineComment()
		{
			int prevCh;
			int currCh;

			// The second slash is consumed as this loop's first character; reading stops after the
			// newline, and end of input ends the comment with an Eof token rather than an error.
			do
			{
				currCh = Read();
				prevCh = currCh;
			}
			while(currCh != -1 && !isNewLine(prevCh));

			// Неожиданный конец файла - ошибка
			if(prevCh == -1)
				return new Token(Token.Type.Eof, CalculateCurrentCharRange());

			return null;
		}

		private Token processIdentAndKeyword(int firstChar)
		{
			sb.Length = 0;

			string resVal;
			FileLocation startLocation = currentLocation;

			if(firstChar == '\\')
			{
				firstChar = Peek();
				if(firstChar == 'u')
					firstChar = readUnicodeSeq();
                Read();
			}
			sb.Append((char) firstChar);
			
			int iCh = Peek();
			// isIdentChar also accepts a backslash, so escapes may appear inside the name too.
			while(isIdentChar(iCh))
			{
				if(iCh == '\\')
				{
					Read();
					iCh = Peek();
					if(iCh == 'u')
						iCh = readUnicodeSeq();
				}
				sb.Append((char) iCh);
				Read();
				iCh = Peek();
			}

			resVal = sb.ToString();
			// Names beginning with two underscores are rejected as WrongId.
			if(resVal.Length >= 2 && resVal[0] == '_' && resVal[1] == '_')
				return CreateErrorToken(Token.ErrorType.WrongId, CalculateRangeToCurrentChar(startLocation));

			// Проверка идентификатора на ключевое слово
			
			string resValUpper = resVal.ToUpper(CultureInfo.InvariantCulture);

			Token.Type resType;
            // Keyword lookup ignores case: begin, Begin and BEGIN all give KBegin, and the token
            // keeps the spelling used in the source.
            if(keywords.TryGetValue(resValUpper, out resType))
            {
				// TRUE and FALSE become ValueBool tokens whose value is true only for TRUE, in any
				// letter case.
				if(resType == Token.Type.ValueBool)
					return new Token(Token.Type.ValueBool,
						resVal.ToUpper(CultureInfo.InvariantCulture) == "TRUE",
							CalculateRangeToCurrentChar(startLocation));
				return
					new Token(resType, CalculateRangeToCurrentChar(startLocation), resVal);
			}
			

			// Идентификатор пользователя
			return new Token(Token.Type.Ident, resVal, resVal,
				CalculateRangeToCurrentChar(startLocation));
		}

		private Token processNumber(int firstChar)
		{
			sb.Length = 0;

			string resVal;
			FileLocation startLocation = currentLocation;

			// The first digit is already consumed; after the first pass sb holds the consumed
			// characters plus one peeked character that is still unread.
			sb.Append((char) firstChar);

			Match match;

			bool isParsingCompleted = true;
			bool isFirstTime = true;
			bool isDot = false;
			bool isHex = false;
			bool isExpDigit = false;
			int resType = 0;
			int resGroupIndex = 1;

			int iIntelCh = Peek();
			// An x or X after the first digit is consumed and the next character peeked;
			// resGroupIndex starts at 2 so an incomplete prefix is judged as hex.
			if(iIntelCh == 'x' || iIntelCh == 'X')
			{
				sb.Append((char) iIntelCh);
				Read();
				isFirstTime = false;
				iIntelCh = Peek();
				sb.Append((char) iIntelCh);
				resGroupIndex = 2;
				isHex = true;
			}
			else
				iIntelCh = firstChar;

			// Используем jump-конструкцию: вместо считывания всех возможных цифр
            // сразу и их дальнейшего анализа, мы анализируем результат на каждом
            // шаге. При первом же несовпадении есть возможность вернуться
            // к последнему совпавшему результату.

			for( ; ; )
			{
				// A dot enters the number only if a digit follows it, so 1.5 is one number, while
				// in 1.foo the dot is left for a Dot token and 1 becomes an integer.
				if(!isHex && !isDot && !isExpDigit)
				{
					if(iIntelCh == '.')
					{
						isDot = true;
						firstChar = '.';
						int iSpyCh = Peek(1);
						if(isDigit(iSpyCh))
						{
							if(!isFirstTime)
								Read();
							isFirstTime = false;
							iIntelCh = iSpyCh;
							sb.Append((char) iIntelCh);
						}
					}
				}
				// An E counts as an exponent only if a digit, or a sign and then a digit, follows;
				// for 2E+3 the E and the plus are consumed and 3 appended, which
				// processFloatNumber turns into 2 × 10³ = 2000.
				if(!isFirstTime && !isHex && !isExpDigit && 
					firstChar != '.' && char.ToUpper((char) iIntelCh, CultureInfo.InvariantCulture) == 'E')
				{
					int iSpyCh = Peek(1);
					if(iSpyCh == '-' || iSpyCh == '+')
					{
						if(isDigit(Peek(2)))
						{
							Read();
							iIntelCh = iSpyCh;
							sb.Append((char) iIntelCh);
						}
					}
					iSpyCh = Peek(1);
					if(isDigit(iSpyCh))
					{
						Read();
						iIntelCh = iSpyCh;
						sb.Append((char) iIntelCh);
						isExpDigit = true;
					}
				}
				firstChar = iIntelCh;

				// Patterns are tried decimal, then float, then hex; trying decimal first makes 10
				// an integer although the float pattern matches it as well, and resType records
				// which one matched.
				resVal = sb.ToString().ToUpperInvariant();
				match = decIntegerPattern.Match(resVal);
				isParsingCompleted = match.Success;
				resType = 1;
				if(!isParsingCompleted)
				{
					match = floatPattern.Match(resVal);
					isParsingCompleted = match.Success;
					resType = 3;
				}
				if(!isParsingCompleted)
				{
					match = hexIntegerPattern.Match(resVal);
					isParsingCompleted = match.Success;
					resType = 2;
				}

				// The first text that matches no pattern ends the number; its last character is
				// still unread and starts the next token.
				if(!isParsingCompleted)
					break;

				// The peeked character now belongs to the number and is consumed, except on the
				// first pass, where sb holds only the first digit already read.
				if(!isFirstTime)
					Read();
				isFirstTime = false;
				iIntelCh = Peek();
				sb.Append((char) iIntelCh);
				resGroupIndex = resType;
			}
			if(!isParsingCompleted)
			{
				// Drops the unread character and falls back to the kind of the last text that
				// matched; hex needs more than the two prefix characters, so 0x followed by a
				// non-hex character ends as WrongNumber.
				sb.Remove(sb.Length - 1, 1);
				resType = resGroupIndex;
				isParsingCompleted = sb.Length > 0 && resGroupIndex != 2 || sb.Length > 2;
			}
			if(isParsingCompleted)
			{
				// The final text is matched again to obtain the groups that the kind-specific
				// parsers read.
				resVal = sb.ToString().ToUpperInvariant();
				if(resType == 1)
				{
					match = decIntegerPattern.Match(resVal);
					if(match.Success)
						return processDecIntegerNumber(match, startLocation);
				}
				if(resType == 2)
				{
					match = hexIntegerPattern.Match(resVal);
					if(match.Success)
						return processHexIntegerNumber(match, startLocation);
				}
				if(resType == 3)
				{
					match = floatPattern.Match(resVal);
					if(match.Success)
						return processFloatNumber(match, startLocation);
				}
			}

			return CreateErrorToken(Token.ErrorType.WrongNumber,
				CalculateRangeToCurrentChar(startLocation));
		}

		private Token processFloatNumber(Match match, FileLocation startLocation)
		{
			System.Type resType;
			string resSuffix;
			double exp;
			try
			{
				// Mantissa and exponent are parsed separately and combined as mantissa × 10 to the
				// exponent; for 1.5E2 this gives 1.5 × 100 = 150.
				if(match.Groups[2].Value.Length != 0)
                    exp = double.Parse(match.Groups[2].Value, NumberStyles.Any, null);
				else
					exp = 0;
				resSuffix = match.Groups[3].Value;
				// An M suffix makes a decimal, F a float, and D or no suffix a double; the F value
				// is parsed as float, held in a double, and converted back to float by
				// Convert.ChangeType after scaling.
				if(resSuffix == "M")
				{
					decimal real = decimal.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
					real *= (decimal) System.Math.Pow(10, exp);
					return new Token(Token.Type.ValueDecimal, real,
						CalculateRangeToCurrentChar(startLocation), resSuffix, TypeManager.DecimalType);
				}
				resType = TypeManager.DoubleType;
				double dblReal;
				if(resSuffix == "F")
				{
					dblReal = float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
					resType = TypeManager.FloatType;
				}
				else
					dblReal = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);

				return new Token(Token.Type.ValueDouble, Convert.ChangeType(dblReal * System.Math.Pow(10, exp), resType, null),
						CalculateRangeToCurrentChar(startLocation), resSuffix, resType);
			}
			catch(OverflowException)
			{
				// Overflow or a malformed part yields a WrongNumber error token instead of an
				// exception.
				return CreateErrorToken(Token.ErrorType.WrongNumber,
					CalculateRangeToCurrentChar(startLocation));
			}
			catch(FormatException)
			{
				return CreateErrorToken(Token.ErrorType.WrongNumber,
					CalculateRangeToCurrentChar(startLocation));
			}
		}

		private Token CreateIntToken(ulong value, FileLocation startLocation, string suffix)
		{
			System.Type resType;
			bool bU = suffix.Contains("U");
			bool bL = suffix.Contains("L");

			// Picks the first type that fits and the suffix allows: without suffix int, uint,
			// long, ulong; with U uint then ulong; with L long then ulong; with both ulong. For
			// example 3000000000 exceeds int.MaxValue (2147483647) but fits uint, so it becomes
			// uint, while the token value stays a ulong.
			if(!bU && !bL && value <= int.MaxValue)
				resType = TypeManager.IntType;
			else if(!bL && value <= uint.MaxValue)
				resType = TypeManager.UintType;
			else if(!bU && value <= long.MaxValue)
				resType = TypeManager.LongType;
			else
				resType = TypeManager.UlongType;

			return new Token(Token.Type.ValueInt, value,
				CalculateRangeToCurrentChar(startLocation), suffix, resType);
		}

		private Token processDecIntegerNumber(Match match, FileLocation startLocation)
		{
			ulong value;
			string suffix = match.Groups[2].Value;
			try
			{
				// Values beyond ulong.MaxValue throw OverflowException and end as WrongNumber.
				value = ulong.Parse(match.Groups[1].Value);
			}
			catch(OverflowException)
			{
				return CreateErrorToken(Token.ErrorType.WrongNumber,
					CalculateRangeToCurrentChar(startLocation));
			}
			return CreateIntToken(value, startLocation, suffix);
		}

		private Token processHexIntegerNumber(Match match, FileLocation startLocation)
		{
			string hexValue = match.Groups[1].Value;
			ulong value = 0;
			try
			{
				// Letters are upper case because processNumber upper-cased the text; checked
				// arithmetic turns more than 16 significant hex digits into an OverflowException
				// and WrongNumber.
				for(int i = 0; i < hexValue.Length; i++)
					value = checked(value * 16 + (ulong) ( isDigit(hexValue[i]) ?
						checked(hexValue[i] - '0') : checked(hexValue[i] - 'A' + 10)));
			}
			catch(OverflowException)
			{
				return CreateErrorToken(Token.ErrorType.WrongNumber,
					CalculateRangeToCurrentChar(startLocation));
			}
			return CreateIntToken(value, startLocation, match.Groups[2].Value);
		}

		public int Read()
		{
			int iCh;
			// Characters already fetched by Peek(look) come first, so lookahead never reorders the
			// input.
			if(currentChars.Count > 0)
			{
				iCh = currentChars[0];
				currentChars.RemoveAt(0);
			}
			else
				iCh = reader.Read();

			// The column counts only characters passed through Read; characters sitting in the
			// lookahead buffer move the position when they are finally read here.
			currentLocation.Col++;
			if(isNewLine(iCh))
			{
				currentLocation.Line++;
				currentLocation.Col = 0;
			}

			// Until the cursor is reached, each character read is appended to IntelliReadedStr,
			// which captures the partial word typed before the cursor.
			if( bIntel && !bIntelPointReached)
			{
				IntelliReadedStr += ((char)iCh);
                if( currentLocation.Col == info.IntelisenceLocation.Col && 
                    currentLocation.Line == info.IntelisenceLocation.Line )
                {
                    bIntelPointReached = true;
                }
			}
			
			return iCh;
		}

		public int Peek()
		{
			// Returns the next character without consuming it and without moving currentLocation.
			if(currentChars.Count > 0)
				return currentChars[0];
			return reader.Peek();
		}

		public int Peek(int look)
		{
			// Reads from the reader into currentChars until index look exists, so Peek(0) equals
			// Peek() and Peek(1) is the character after it.
			int count = currentChars.Count;
			if(look >= count)
			{
				for(int i = count; i < look + 1; i++)
					currentChars.Add(reader.Read());
			}
			return currentChars[look];
		}

		private bool isNewLine(int iCh)
		{
			// A CR LF or LF CR pair is one newline: the second character is taken straight from
			// the reader, bypassing currentChars and the column count.
			if(iCh == '\r')
			{
				if(Peek() == '\n')
					reader.Read();
				return true;
			}
			else if(iCh == '\n')
			{
				if(Peek() == '\r')
					reader.Read();
				return true;
			}
			return false;
		}

		private static bool isFirstIdentChar(int iCh)
		{
            return char.IsLetter((char) iCh) || iCh == '\\' || iCh == '_';
		}

		private static bool isIdentChar(int iCh)
		{
            return char.IsLetterOrDigit((char)iCh) || iCh == '\\' || iCh == '_';
		}

        private static bool isDigit(int iCh)
        {
            return char.IsDigit((char) iCh);
        }

        private static bool isWhitespace(int iCh)
        {
            return char.IsWhiteSpace((char) iCh);
        }

        private static bool isHexDigit(int ch)
        {
            // Accepts both letter cases; readUnicodeSeq upper-cases a digit before converting it.
            if(isDigit(ch))
                return true;
            if((ch >= 'A' && ch <= 'F') || (ch >= 'a' && ch <= 'f'))
                return true;
            return false;
        }
	}
}
