using System;

namespace Dorlalix.Fore.Lexer
{
  /// <summary>
  /// Token. Unit of Lexer's output, consists of type, value and location of the token
  /// </summary>
  public class Token
  {
    /// <summary>
    /// Code location of the token
    /// </summary>
    private FileRange fileRange;

    /// <summary>
    /// Kind of error in the token
    /// </summary>
    public enum ErrorType
    {
      /// <summary>
      /// Kind of lexical error, read only when the token type is Error.
      /// </summary>
      WrongChar = 0,
      WrongId,
      WrongNumber,
      WrongEscapeSeq,
      WrongUnicodeSeq,
      UnrecognizedChar,
      UnexpactedEof,
      NewLineInString,
      UnclosedComment
    }

    /// <summary>
    /// Type of token
    /// </summary>
    public enum Type
    {
      //List of all possible tokens
      Ident = 0, ValueInt, ValueDouble, ValueDecimal, ValueChar, ValueString, ValueBool, LParen, RParen, LSquare,
      RSquare, Dot, Comma, Semi, Colon, Assign, Plus, Minus, Mul, Div, PlusEqu, MinusEqu, Equ, Neq, Gte, Lte, GT,
      LT, Quest, KAbstract, KAnd, KAs, KBegin, KBreak, KCase, KClass, KConst, KConstructor, KContinue,
      KDelegate, KDiv, KDo, KEach, KElse, KElseif, KEnd, KEnum, KEvent, KExcept, KExtern, KFinal,
      KFinally, KFor, KFriend, KFunction, KGet, KIf, KImports, KIn, KInherited, KInterface, KIs, KMod,
      KNamespace, KNew, KNot, KNull, KOf, KOn, KOr, KOut, KOverride, KParamArray, KPartial, KPrivate,
      KProperty, KProtected, KPublic, KRaise, KReadOnly, KRepeat, KReturn, KSelect, KSet, KShared, KStep,
      KStruct, KSub, KThen, KTo, KTry, KUntil, KUsing, KVar, KVirtual, KVolatile, KWhile, KWith, KXor,
      Error, Eof
    }

    /// <summary>
    /// Type of token
    /// </summary>
    public Type TokenType
    {
      get { return type; }
    }

    /// <summary>
    /// Type of token
    /// </summary>
    private Type type;

    /// <summary>
    /// Value of integer literal
    /// </summary>
    private ulong valueInt;

    /// <summary>
    /// Value of integer literal
    /// </summary>
    public ulong ValueInt
    {
      get { return valueInt; }
    }

    /// <summary>
    /// Value of floating-point number literal
    /// </summary>
    private object valueDouble;

    /// <summary>
    /// Value of floating-point number literal
    /// </summary>
    public object ValueDouble
    {
      get { return valueDouble; }
    }

    /// <summary>
    /// Value of decimal number literal
    /// </summary>
    private decimal valueDecimal;

    /// <summary>
    /// Value of decimal number literal
    /// </summary>
    public decimal ValueDecimal
    {
      get { return valueDecimal; }
    }

    /// <summary>
    /// Value of character literal
    /// </summary>
    private char valueChar;

    /// <summary>
    /// Value of character literal
    /// </summary>
    public char ValueChar
    {
      get { return valueChar; }
    }

    /// <summary>
    /// Value of string literal
    /// </summary>
    private string valueString;

    /// <summary>
    /// Value of string literal
    /// </summary>
    public string ValueString
    {
      get { return valueString; }
    }

    /// <summary>
    /// Value of boolean literal
    /// </summary>
    private bool valueBool;

    /// <summary>
    /// Value of boolean literal
    /// </summary>
    public bool ValueBool
    {
      get { return valueBool; }
    }

    /// <summary>
    /// Code location of the token
    /// </summary>
    public FileRange Location
    {
      get { return fileRange; }
    }

    /// <summary>
    /// Type for a literal
    /// </summary>
    private string suffix;

    /// <summary>
    /// Type for a literal
    /// </summary>
    public string Suffix
    {
      get { return suffix; }
    }

    /// <summary>
    /// If token has an error
    /// </summary>
    private ErrorType error;

    /// <summary>
    /// If token has an error
    /// </summary>
    public ErrorType Error
    {
      get { return error; }
    }

    /// <summary>
    /// Value of the token
    /// </summary>
    private string originalValue;

    /// <summary>
    /// Value of the token
    /// </summary>
    public string OriginalValue
    {
      get { return originalValue; }
    }

    /// <summary>
    /// Type of the literal
    /// </summary>
    private System.Type literalType;

    /// <summary>
    /// Type of the literal
    /// </summary>
    public System.Type LiteralType
    {
      get { return literalType; }
      set { literalType = value; }
    }

    /// <summary>
    /// Constructor for a token with no value
    /// </summary>
    /// <param name="tokenType">Type of token</param>
    /// <param name="fileRange">Code location of the token</param>
    public Token(Type tokenType, FileRange fileRange)
    {
      type = tokenType;
      this.fileRange = fileRange;
    }

    #region Additional Token's constructors
    /// <summary>
    /// Constructor for a token with no value
    /// </summary>
    /// <param name="tokenType">Type of token</param>
    /// <param name="fileRange">Code location of the token</param>
    /// <param name="originalValue">Original text of the token</param>
    public Token(Type tokenType, FileRange fileRange, string originalValue)
      : this(tokenType, fileRange)
    {
      this.originalValue = originalValue;
    }

    /// <summary>
    /// Constructor for an error token
    /// </summary>
    /// <param name="tokenType">Type of token</param>
    /// <param name="error">Error signature</param>
    /// <param name="fileRange">Code location of the token</param>
    public Token(Type tokenType, ErrorType error, FileRange fileRange)
      : this(tokenType, fileRange)
    {
      this.error = error;
    }

    /// <summary>
    /// Constructor for a string token
    /// </summary>
    /// <param name="tokenType">Type of token</param>
    /// <param name="value">Value</param>
    /// <param name="fileRange">Code location of the token</param>
    public Token(Type tokenType, string value, FileRange fileRange)
      : this(tokenType, fileRange)
    {
      this.literalType = TypeManager.StringType;
      valueString = value;
    }

    /// <summary>
    /// Constructor for a string token
    /// </summary>
    /// <param name="tokenType">Type of token</param>
    /// <param name="value">Value</param>
    /// <param name="originalValue">Original text of the token</param>
    /// <param name="fileRange">Code location of the token</param>
    public Token(Type tokenType, string value, string originalValue, FileRange fileRange)
      : this(tokenType, fileRange)
    {
      valueString = value;
      this.originalValue = originalValue;
    }

    /// <summary>
    /// Constructor for an integer numeric token
    /// </summary>
    /// <param name="tokenType">Type of token</param>
    /// <param name="value">Value</param>
    /// <param name="fileRange">Code location of the token</param>
    public Token(Type tokenType, ulong value, FileRange fileRange, string suffix, System.Type literalType)
      : this(tokenType, fileRange)
    {
      valueInt = value;
      this.literalType = literalType;
      this.suffix = suffix;
    }

    /// <summary>
    /// Constructor for a floating-point numeric token
    /// </summary>
    /// <param name="tokenType">Type of token</param>
    /// <param name="value">Value</param>
    /// <param name="fileRange">Code location of the token</param>
    public Token(Type tokenType, object value, FileRange fileRange, string suffix, System.Type literalType)
      : this(tokenType, fileRange)
    {
      valueDouble = value;
      this.literalType = literalType;
      this.suffix = suffix;
    }

    /// <summary>
    /// Constructor for a decimal token
    /// </summary>
    /// <param name="tokenType">Type of token</param>
    /// <param name="value">Value</param>
    /// <param name="fileRange">Code location of the token</param>
    public Token(Type tokenType, decimal value, FileRange fileRange, string suffix, System.Type literalType)
      : this(tokenType, fileRange)
    {
      valueDecimal = value;
      this.literalType = literalType;
      this.suffix = suffix;
    }

    /// <summary>
    /// Constructor for a character token
    /// </summary>
    /// <param name="tokenType">Type of token</param>
    /// <param name="value">Value</param>
    /// <param name="fileRange">Code location of the token</param>

    public Token(Type tokenType, char value, FileRange fileRange)
      : this(tokenType, fileRange)
    {
      literalType = TypeManager.CharType;
      valueChar = value;
    }

    /// <summary>
    /// Constructor for a boolean token
    /// </summary>
    /// <param name="tokenType">Type of token</param>
    /// <param name="value">Value</param>
    /// <param name="fileRange">Code location of the token</param>
    public Token(Type tokenType, bool value, FileRange fileRange)
      : this(tokenType, fileRange)
    {
      literalType = TypeManager.BoolType;
      valueBool = value;
    }
    #endregion

    /// <summary>
    /// Text for messages; literals are rebuilt from their values, and every other token returns its
    /// original source text.
    /// </summary>
    public string GetText()
    {
      switch (TokenType)
      {
        case Type.Dot: return ".";

        case Type.ValueInt: return valueInt.ToString();
        // Formatting depends on the current culture, unlike ToString, which formats with the
        // invariant culture.
        case Type.ValueDouble: return valueDouble.ToString();
        case Type.ValueDecimal: return valueDecimal.ToString();
        case Type.ValueBool: return valueBool.ToString();
        case Type.ValueChar: return "'" + valueChar + "'";
        case Type.ValueString: return "\"" + valueString + "\"";
        case Type.LParen: return "(";
        case Type.RParen: return ")";
        case Type.LSquare: return "[";
        case Type.RSquare: return "]";

        default: return originalValue;
      }
    }

    #region Overriding ToString method
    /// <summary>
    /// Overriding ToString method
    /// </summary>
    /// <returns>String containing all token's values</returns>
    public override String ToString()
    {
      // The empty name gives the invariant culture, so numbers in dumps do not depend on the
      // machine's locale.
      System.Globalization.CultureInfo CI = new System.Globalization.CultureInfo("");
      string value = fileRange + ":" + type;

      switch (type)
      {
        case Type.Ident: value += ":" + valueString; break;
        case Type.ValueInt: value += ":" + valueInt.ToString(CI) + " " + suffix; break;
        case Type.ValueDouble: value += ":" + valueDouble.ToString() + " " + suffix; break;
        case Type.ValueDecimal: value += ":" + valueDecimal.ToString(CI) + " " + suffix; break;
        case Type.ValueString: value += ":" + valueString; break;
        case Type.ValueChar: value += ":" + valueChar; break;
        case Type.Error: value += ":" + error; break;
      }

      return value;
    }
    #endregion

    /// <summary>
    /// Checks if the token is a keyword
    /// </summary>
    /// <returns> True for a keyword token </returns>
    public bool IsKeyword()
    {
      switch (type)
      {

        case Type.KAbstract:
        case Type.KAnd:
        case Type.KAs:
        case Type.KBegin:
        case Type.KBreak:
        case Type.KCase:
        case Type.KClass:
        case Type.KConst:
        case Type.KConstructor:
        case Type.KContinue:
        case Type.KDelegate:
        case Type.KDiv:
        case Type.KDo:
        case Type.KEach:
        case Type.KElse:
        case Type.KElseif:
        case Type.KEnd:
        case Type.KEnum:
        case Type.KEvent:
        case Type.KExcept:
        case Type.KExtern:
        case Type.KFinal:
        case Type.KFinally:
        case Type.KFor:
        case Type.KFriend:
        case Type.KFunction:
        case Type.KGet:
        case Type.KIf:
        case Type.KImports:
        case Type.KIn:
        case Type.KInherited:
        case Type.KInterface:
        case Type.KIs:
        case Type.KMod:
        case Type.KNamespace:
        case Type.KNew:
        case Type.KNot:
        case Type.KNull:
        case Type.KOf:
        case Type.KOn:
        case Type.KOr:
        case Type.KOut:
        case Type.KOverride:
        case Type.KParamArray:
        case Type.KPartial:
        case Type.KPrivate:
        case Type.KProperty:
        case Type.KProtected:
        case Type.KPublic:
        case Type.KRaise:
        case Type.KReadOnly:
        case Type.KRepeat:
        case Type.KReturn:
        case Type.KSelect:
        case Type.KSet:
        case Type.KShared:
        case Type.KStep:
        case Type.KStruct:
        case Type.KSub:
        case Type.KThen:
        case Type.KTo:
        case Type.KTry:
        case Type.KUntil:
        case Type.KUsing:
        case Type.KVar:
        case Type.KVirtual:
        case Type.KVolatile:
        case Type.KWhile:
        case Type.KWith:
        case Type.KXor:
          return true;

        default: return false;
      }
    }

    /// <summary>
    /// Converts keyword to Ident
    /// </summary>
    /// <returns> Token with type Indent and old tag </returns>
    public Token AsIdent()
    {
      return new Token(Type.Ident, OriginalValue, OriginalValue, Location);
    }
  }

}
