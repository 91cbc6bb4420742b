/*
 * Recursive-descent parser that turns source text into an AST Program holding one CompileUnit per
 * code source. Parse creates a TextLexer for each source and sends top-level tokens to the
 * declaration parsers (ParseNamespace, ParseClass, ParseEnum, ParseInterface, ParseMethods and
 * others). Method bodies then go down through ReadStatement, and expressions through the
 * precedence chain that starts at ParseExpr and ends at ParseExprAtom. Syntax errors are recorded
 * in compilationInfo, and then RestoreSkiping skips tokens and throws a recovery exception picked
 * from currentRestoreState; the enclosing parse method catches it and resumes, which is why each
 * construct sets that state before it descends. In IntelisenceMode, SetIntelliLoc also collects
 * every node whose range covers the cursor into IntelliChain.
 */
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Lexer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Dorlalix.Fore.SyntaxAnalysis
{
  /// <summary>
  /// Every parse method reads from the one lexer in lex and shares the fields below, chiefly
  /// lastReadToken, currentRestoreState and skipSet, so each call advances the same token stream
  /// and may change state that its caller relies on after it returns.
  /// </summary>
  public class Parser
  {
    /// <summary>
    /// When true, ReadStatementList stores in returnExprLocation the start of the last statement
    /// that begins at or before getExprLocation.
    /// </summary>
    private bool getExpMode;
    private FileLocation getExprLocation;
    private FileLocation returnExprLocation;
    /// <summary>
    /// A reused buffer in which ParseLongName rebuilds a dotted name as written in the source;
    /// ParseLongName clears it at the start of each call.
    /// </summary>
    private StringBuilder originalBuilder = new StringBuilder();
    /// <summary>
    /// Turns on IntelliChain collection in SetIntelliLoc, and makes TryReadExpectedToken reject a
    /// keyword where an identifier is expected instead of accepting it as a name.
    /// </summary>
    public bool IntelisenceMode;
    private CompilationInfo compilationInfo;
    private Program prog;
    private IList<ICodeSource> codeSources;
    private ILexer lex;
    /// <summary>
    /// Set by ConsumeNextToken, TryReadExpectedToken and ReadExpectedToken. ParseExpr,
    /// ParseStatement and ParsePrimaryExpr take the end of a node's range from it, so a token read
    /// through lex.ReadNextToken directly does not move that end.
    /// </summary>
    private Token lastReadToken;
    /// <summary>
    /// Read by RestoreSkiping to pick which recovery exception stops the skip; a construct sets it
    /// on entry and restores the outer level's value when it finishes.
    /// </summary>
    private Parser.RestoreStates currentRestoreState;
    /// <summary>
    /// Stack of token types. PushSkipSym returns each entry's index, and catch blocks compare
    /// SkipException.Pos with that index to decide whether the exception belongs to their frame or
    /// to an outer one.
    /// </summary>
    private IList<Token.Type> skipSet;
    /// <summary>
    /// Location of the most recently seen `end` token. MatchTokenType, ReadStatementList,
    /// ParseStatementBlock and the interface member loop update it, and ParseMethods takes the end
    /// of a method's range from it.
    /// </summary>
    private FileRange LastEndLocation;
    /// <summary>
    /// True only while ParseNewExp parses the `new (array ...)` form, so that ParseArrayType does
    /// not read a `[...]` rank there.
    /// </summary>
    private bool isNew;

    public bool GetExpMode
    {
      get
      {
        return this.getExpMode;
      }
      set
      {
        this.getExpMode = value;
      }
    }

    public FileLocation GetExprLocation
    {
      get
      {
        return this.getExprLocation;
      }
      set
      {
        this.getExprLocation = value;
      }
    }

    /// <summary>
    /// Read-only, because only ReadStatementList writes the backing field while GetExpMode is on.
    /// </summary>
    public FileLocation ReturnExprLocation
    {
      get
      {
        return this.returnExprLocation;
      }
    }

    /// <summary>
    /// The configured sources are copied into a new list, so adding sources to the configuration
    /// later does not change what Parse reads; the given CompilationInfo is kept and receives all
    /// messages.
    /// </summary>
    public Parser(CompilationInfo info)
    {
      this.codeSources = new List<ICodeSource>();
      ((List<ICodeSource>) this.codeSources).AddRange(info.CompilationConfig.CodeSources);
      this.compilationInfo = info;
      this.skipSet = (IList<Token.Type>) new List<Token.Type>();
    }

    /// <summary>
    /// Unlike the CompilationInfo constructor, this path creates its own CompilationInfo from
    /// Category and keeps the caller's source list by reference.
    /// </summary>
    private void Init(int Category, IList<ICodeSource> codeSources)
    {
      this.compilationInfo = new CompilationInfo(Category);
      this.codeSources = codeSources;
      this.skipSet = (IList<Token.Type>) new List<Token.Type>();
    }

    public Parser(IList<ICodeSource> codeSources, int Category)
    {
      this.Init(Category, codeSources);
    }

    /// <summary>
    /// Wraps one source in a list so that Parse's loop over codeSources handles it like any other.
    /// </summary>
    public Parser(ICodeSource codeSource, int Category)
    {
      List<ICodeSource> aCodeSources = new List<ICodeSource>();
      aCodeSources.Add(codeSource);
      this.Init(Category, (IList<ICodeSource>) aCodeSources);
    }

    /// <summary>
    /// Tokens that can begin a top-level declaration. RestoreSkiping stops at these in every state
    /// by throwing RestoreGlobalException, unless a check for an inner level matched first.
    /// </summary>
    private static bool IsGlobalRestorePoint(Token tok)
    {
      switch (tok.TokenType)
      {
        case Token.Type.LSquare:
        case Token.Type.KClass:
        case Token.Type.KConst:
        case Token.Type.KDelegate:
        case Token.Type.KEnum:
        case Token.Type.KFunction:
        case Token.Type.KInterface:
        case Token.Type.KNamespace:
        case Token.Type.KStruct:
        case Token.Type.KSub:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Namespace member starters. This set includes `imports` but not `namespace`, so inside a
    /// namespace a nested `namespace` keyword stops the skip only through the global check.
    /// </summary>
    private static bool IsNamespaceRestorePoint(Token tok)
    {
      switch (tok.TokenType)
      {
        case Token.Type.LSquare:
        case Token.Type.KClass:
        case Token.Type.KConst:
        case Token.Type.KDelegate:
        case Token.Type.KEnum:
        case Token.Type.KFunction:
        case Token.Type.KImports:
        case Token.Type.KInterface:
        case Token.Type.KStruct:
        case Token.Type.KSub:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Class member starters. They stop a skip in ClassState, MethodState and StatementState.
    /// </summary>
    private static bool IsClassRestorePoint(Token tok)
    {
      switch (tok.TokenType)
      {
        case Token.Type.KConst:
        case Token.Type.KConstructor:
        case Token.Type.KEvent:
        case Token.Type.KFunction:
        case Token.Type.KProperty:
        case Token.Type.KSub:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Statement keywords; RestoreSkiping uses them only in StatementState, to restart
    /// ReadStatement at the next statement.
    /// </summary>
    private static bool IsStatementRestorePoint(Token tok)
    {
      switch (tok.TokenType)
      {
        case Token.Type.KBreak:
        case Token.Type.KContinue:
        case Token.Type.KFor:
        case Token.Type.KIf:
        case Token.Type.KRaise:
        case Token.Type.KRepeat:
        case Token.Type.KReturn:
        case Token.Type.KSelect:
        case Token.Type.KTry:
        case Token.Type.KUsing:
        case Token.Type.KWhile:
          return true;
        default:
          return false;
      }
    }

    private void SetIntelliLoc(Node aNode, FileRange aRange)
    {
      if (aNode == null)
        return;
      if (!this.IntelisenceMode)
        return;
      if (this.compilationInfo.CurrentCodeSource.Name != this.compilationInfo.IntelisenceFileName)
        return;
      if (this.compilationInfo.IntelisenceLocation.Col > 0 && this.compilationInfo.IntelisenceLocation.Line > 0)
      {
        int line = this.compilationInfo.IntelisenceLocation.Line;
        int col = this.compilationInfo.IntelisenceLocation.Col;
        if ((aRange.Begin.Line < line || aRange.Begin.Line == line && aRange.Begin.Col <= col) && (aRange.End.Line > line || aRange.End.Line == line && aRange.End.Col >= col) && this.compilationInfo.IntelliChain.IndexOf(aNode) < 0)
          this.compilationInfo.IntelliChain.Add(aNode);
      }
    }

    /// <summary>
    /// Skips tokens until it finds a recovery point, then throws; it never returns normally. The
    /// checks run in a fixed order, so the innermost level that fits wins: `begin`, then `end`
    /// (except in GlobalState), then statement, class, namespace and global starters. Example: in
    /// ClassState, `sub` throws RestoreClassException even though it is also a global starter.
    /// Skipped tokens are read through lex directly, so lastReadToken still points at the last
    /// token parsed normally.
    /// </summary>
    private void RestoreSkiping()
    {
      Token token = this.lex.PeekToken();
      while (token.TokenType != Token.Type.Eof)
      {
        if (token.TokenType == Token.Type.KBegin)
          throw new FoundBeginException();
        // An `end` is left unread so that the construct which catches FoundEndException can read
        // its own closing keywords.
        if (token.TokenType == Token.Type.KEnd && this.currentRestoreState != Parser.RestoreStates.GlobalState)
          throw new FoundEndException();
        Parser.RestoreStates state = this.currentRestoreState;
        if (state == Parser.RestoreStates.StatementState && Parser.IsStatementRestorePoint(token))
          throw new RestoreStatementException();
        if ((state == Parser.RestoreStates.StatementState || state == Parser.RestoreStates.ClassState || state == Parser.RestoreStates.MethodState) && Parser.IsClassRestorePoint(token))
          throw new RestoreClassException();
        if (state != Parser.RestoreStates.GlobalState && Parser.IsNamespaceRestorePoint(token))
          throw new RestoreNamespaceException();
        if (Parser.IsGlobalRestorePoint(token))
          throw new RestoreGlobalException();
        // In GlobalState the `;` is left for Parse to consume; in StatementState it is consumed
        // first, so the statement it ended is fully skipped.
        if (token.TokenType == Token.Type.Semi && this.currentRestoreState == Parser.RestoreStates.GlobalState)
          throw new SemiException();
        if (token.TokenType == Token.Type.Semi && this.currentRestoreState == Parser.RestoreStates.StatementState)
        {
          this.lex.ReadNextToken();
          throw new SemiException();
        }
        else
        {
          this.lex.ReadNextToken();
          token = this.lex.PeekToken();
        }
      }
      // The loop ends only at Eof, so reaching here always means end of input and the method
      // throws EofException.
      if (token.TokenType != Token.Type.Eof)
        return;
      throw new EofException();
    }

    /// <summary>
    /// Prepares the lexer for the first source only and empties the skip stack, for callers that
    /// use ParseStatement without Parse; Parse builds its own lexer for each source.
    /// </summary>
    public void ParseInit()
    {
      TextReader reader = this.codeSources[0].Reader;
      this.lex = new TextLexer(this.codeSources[0].Name, reader, this.compilationInfo);
      this.skipSet.Clear();
    }

    /// <summary>
    /// For each source, builds a CompileUnit with a root namespace named by an empty string and,
    /// when configured, a default namespace. Top-level declarations go into namespacesDecl1, which
    /// is the default namespace when one was added and the root otherwise. Attributes and modifiers
    /// pile up in aAttribute and aModifiers until the next declaration takes them.
    /// </summary>
    public Program Parse()
    {
      this.prog = new Program();
      this.prog.CompileUnits = new List<CompileUnit>();
      // Limits junk reporting: only the first unexpected token in a run gets an error, and any
      // recognised declaration resets the flag.
      bool junkReported = false;
      this.currentRestoreState = Parser.RestoreStates.GlobalState;
      // IntelliChain is cleared once per Parse call, not per source, so it collects nodes from all
      // units of this run.
      this.compilationInfo.IntelliChain.Clear();
      for (int index = 0; index < this.codeSources.Count; ++index)
      {
        NamespacesDecl namespacesDecl1 = new NamespacesDecl();
        // The root namespace gets the empty string as its only name part.
        namespacesDecl1.Name.Names.Add("");
        FileLocation fileLocation = new FileLocation();
        FileLocation beginLocation = new FileLocation();
        this.compilationInfo.CurrentCodeSource = this.codeSources[index];
        ICodeSource currentCodeSource = this.codeSources[index];
        CompileUnit aCompileUnit = new CompileUnit(currentCodeSource.Name);
        aCompileUnit.Num = index;
        aCompileUnit.NamespacesList.Add(namespacesDecl1);
        bool aAddDefaultNamespace = false;
        // A default namespace is added for every source that is not a ForeCompilerCodeSource, but
        // only when the configured DefaultNamespace is not blank after trimming. From then on
        // namespacesDecl1 refers to it, so top-level members land inside it and not in the root.
        if (!(this.codeSources[index] is ForeCompilerCodeSource) && this.compilationInfo.CompilationConfig.DefaultNamespace.Trim() != "")
        {
          namespacesDecl1 = new NamespacesDecl();
          namespacesDecl1.Name.Names.Add(this.compilationInfo.CompilationConfig.DefaultNamespace);
          aCompileUnit.NamespacesList.Add(namespacesDecl1);
          aAddDefaultNamespace = true;
        }
        TextReader reader = currentCodeSource.Reader;
        try
        {
          this.lex = new TextLexer(currentCodeSource.Name, reader, this.compilationInfo);
          IList<ModifierDecl> aModifiers = new List<ModifierDecl>();
          IList<AttribDecl> aAttribute;
          // The begin of the first token; together with the last token's end it gives the range of
          // the unit's top namespace.
          beginLocation = this.lex.PeekToken().Location.Begin;
          aAttribute = new List<AttribDecl>();
          // `imports` is accepted only at the start of a file. A later `imports` is not a
          // declaration or modifier, so it reaches the junk branch below.
          if (this.MatchTokenType(Token.Type.KImports))
          {
            try
            {
              aCompileUnit.ImportNames = this.ParseImports(aCompileUnit.ImportNames);
              // If RestoreSkiping stopped inside the imports at a declaration keyword,
              // RestoreGlobalException is swallowed here and the loop below reads that keyword.
              this.currentRestoreState = Parser.RestoreStates.GlobalState;
            }
            catch (RestoreGlobalException )
            {
            }
            catch (SemiException )
            {
              // In GlobalState RestoreSkiping stops in front of a `;` without reading it, so the
              // error is raised here and the `;` is dropped before the loop continues.
              this.compilationInfo.AddErrorMessage("ExpectedSemi", this.lex.PeekToken().Location);
              this.ConsumeNextToken();
            }
          }
          FileRange fileRange = new FileRange();
          // Each pass handles one declaration, one attribute group or one modifier token, until
          // the lexer reports Eof.
          while (this.lex.PeekToken().TokenType != Token.Type.Eof)
          {
            try
            {
              switch (this.lex.PeekToken().TokenType)
              {
                case Token.Type.LSquare:
                  // Attributes placed after modifiers are an error and lead to recovery. Assembly
                  // and Module targets belong to the compile unit; all other attributes wait for
                  // the next declaration.
                  junkReported = false;
                  if (aModifiers.Count > 0)
                  {
                    this.compilationInfo.AddErrorMessage("ExpectedNamespaceAttributeImport", (IList<string>) null, this.lex.PeekToken().Location);
                    this.RestoreSkiping();
                  }
                  aModifiers = new List<ModifierDecl>();
                  aAttribute = this.ParseAttrib(aAttribute);
                  IList<AttribDecl> attribDeclList = new List<AttribDecl>();
                  foreach (AttribDecl current in aAttribute)
                  {
                    if (current.Target == Targets.Assembly || current.Target == Targets.Module)
                      aCompileUnit.GlobalAtributes.Add(current);
                    else
                      attribDeclList.Add(current);
                  }
                  aAttribute = attribDeclList;
                  this.currentRestoreState = Parser.RestoreStates.GlobalState;
                  break;
                case Token.Type.KClass:
                  junkReported = false;
                  // Class and struct both go through ParseClass, which tells them apart by the
                  // keyword it finds.
                  namespacesDecl1.ClassList = this.ParseClass(namespacesDecl1.ClassList, aAttribute, aModifiers);
                  aAttribute = new List<AttribDecl>();
                  aModifiers = new List<ModifierDecl>();
                  this.currentRestoreState = Parser.RestoreStates.GlobalState;
                  break;
                case Token.Type.KEnum:
                  junkReported = false;
                  namespacesDecl1.EnumList.Add(this.ParseEnum(aAttribute, aModifiers));
                  aAttribute = new List<AttribDecl>();
                  aModifiers = new List<ModifierDecl>();
                  this.currentRestoreState = Parser.RestoreStates.GlobalState;
                  break;
                case Token.Type.KInterface:
                  junkReported = false;
                  namespacesDecl1.InterfaceList.Add(this.ParseInterface(aAttribute, aModifiers));
                  aAttribute = new List<AttribDecl>();
                  aModifiers = new List<ModifierDecl>();
                  this.currentRestoreState = Parser.RestoreStates.GlobalState;
                  break;
                case Token.Type.KNamespace:
                  junkReported = false;
                  // Modifiers in front of `namespace` are reported and discarded, because a
                  // namespace takes none.
                  if (aModifiers.Count > 0)
                  {
                    this.compilationInfo.AddErrorMessage("UnexpectedNamespaceModifiers", (IList<string>) null, this.lex.PeekToken().Location);
                    aModifiers = new List<ModifierDecl>();
                  }
                  aModifiers = new List<ModifierDecl>();
                  // With a default namespace, the parsed namespace becomes its child. If its first
                  // name part matches DefaultNamespace ignoring case, it is moved out and merged
                  // into the default namespace with a warning. Example: with default `App`,
                  // `namespace app.Core` is turned into nested `app` and `Core` by ParseNamespace;
                  // the `app` level is merged, so `Core` ends up directly under `App`.
                  if (aAddDefaultNamespace)
                  {
                    this.ParseNamespace(namespacesDecl1.ChildNamespaces);
                    NamespacesDecl namespacesDecl2 = namespacesDecl1.ChildNamespaces[namespacesDecl1.ChildNamespaces.Count - 1];
                    if (string.Compare(this.compilationInfo.CompilationConfig.DefaultNamespace, namespacesDecl2.Name.ToString(), true, CultureInfo.InvariantCulture) == 0)
                    {
                      this.compilationInfo.AddWarningMessage("UseDefaultNSAndDirect", (IList<string>) null, namespacesDecl2.Location);
                      namespacesDecl1.ChildNamespaces.RemoveAt(namespacesDecl1.ChildNamespaces.Count - 1);
                      namespacesDecl1.MergeIn(namespacesDecl2);
                    }
                  }
                  else
                    this.ParseNamespace(aCompileUnit.NamespacesList);
                  this.currentRestoreState = Parser.RestoreStates.GlobalState;
                  break;
                case Token.Type.KStruct:
                  junkReported = false;
                  namespacesDecl1.ClassList = this.ParseClass(namespacesDecl1.ClassList, aAttribute, aModifiers);
                  aAttribute = new List<AttribDecl>();
                  aModifiers = new List<ModifierDecl>();
                  this.currentRestoreState = Parser.RestoreStates.GlobalState;
                  break;
                case Token.Type.KConst:
                  junkReported = false;
                  namespacesDecl1.GlobalConstants.Add(this.ParseConst(aAttribute, aModifiers));
                  aAttribute = new List<AttribDecl>();
                  aModifiers = new List<ModifierDecl>();
                  this.currentRestoreState = Parser.RestoreStates.GlobalState;
                  break;
                case Token.Type.KFunction:
                case Token.Type.KSub:
                  junkReported = false;
                  // The keyword is peeked again here because ParseMethods consumes it and needs to
                  // know whether to expect a return type.
                  bool aIsFunction1 = this.lex.PeekToken().TokenType == Token.Type.KFunction;
                  // fileRange holds the location of the last modifier token read at this level.
                  // ParseMethods starts the method's full range at its begin, so that the range
                  // covers the modifiers.
                  namespacesDecl1.GlobalMethods.Add((MethodDecl) this.ParseMethods(aAttribute, aModifiers, aIsFunction1, true, fileRange));
                  aAttribute = new List<AttribDecl>();
                  aModifiers = new List<ModifierDecl>();
                  this.currentRestoreState = Parser.RestoreStates.GlobalState;
                  break;
                // A top-level `var` section: the keyword is consumed here and the modifiers read
                // so far are given to each variable. Attributes and junkReported are left as they
                // are.
                case Token.Type.KVar:
                  this.ConsumeNextToken();
                  ((List<VarDecl>) namespacesDecl1.GlobalVars).AddRange(this.ParseVars(aModifiers).Variables);
                  aModifiers = new List<ModifierDecl>();
                  break;
                case Token.Type.KDelegate:
                  junkReported = false;
                  namespacesDecl1.DelegateList.Add(this.ParseDelegate(aAttribute, aModifiers));
                  aAttribute = new List<AttribDecl>();
                  aModifiers = new List<ModifierDecl>();
                  this.currentRestoreState = Parser.RestoreStates.GlobalState;
                  break;
                default:
                  // Modifier keywords are turned into ModifierDecl entries through
                  // EnumWorks.TargetDict and kept until the next declaration uses them.
                  if (EnumWorks.MatchModifers(this.lex.PeekToken().TokenType))
                  {
                    ModifierDecl modifierDecl = new ModifierDecl();
                    modifierDecl.Modifiers = EnumWorks.TargetDict[this.lex.PeekToken().TokenType];
                    modifierDecl.OriginalValue = this.lex.PeekToken().OriginalValue;
                    modifierDecl.Location = this.lex.PeekToken().Location;
                    fileRange = modifierDecl.Location;
                    aModifiers.Add(modifierDecl);
                    this.lex.ReadNextToken();
                  }
                  else
                  {
                    // Anything else is junk. The first junk token of a run is reported and
                    // recovery begins; RestoreSkiping does not return, so what follows runs only
                    // when the error was already reported.
                    if (!junkReported)
                    {
                      this.compilationInfo.AddErrorMessage("ExpectedNamespaceAttributeImport", (IList<string>) null, this.lex.PeekToken().Location);
                      this.RestoreSkiping();
                    }
                    junkReported = true;
                    this.ConsumeNextToken();
                  }
                  break;
              }
            }
            catch (RestoreGlobalException )
            {
              // The token that stopped the skip is consumed here, and the loop then continues with
              // the token after it.
              this.ConsumeNextToken();
              this.currentRestoreState = Parser.RestoreStates.GlobalState;
            }
            // Tracks the end of the token now in front, as the loop goes.
            fileLocation = this.lex.PeekToken().Location.End;
          }
        }
        catch (EofException )
        {
        }
        catch (ReadExpectedFailedException )
        {
        }
        // An EofException from recovery, or a ReadExpectedFailedException that left a declaration,
        // ends this unit, and the remaining sources are still parsed. The unit's namespace range
        // then runs from the first token to the token where parsing stopped.
        fileLocation = this.lex.PeekToken().Location.End;
        namespacesDecl1.Location = new FileRange(this.lex.PeekToken().Location.FileName, beginLocation, fileLocation);
        this.SetIntelliLoc(namespacesDecl1, namespacesDecl1.Location);
        this.prog.CompileUnits.Add(aCompileUnit);
        // The unit is read, so its file is let go: an editor may save it before the next compile.
        reader.Close();
      }
      return this.prog;
    }

    /// <summary>
    /// Reads a dotted name such as `a.b.c` into Names ["a", "b", "c"] with OriginalValue "a.b.c".
    /// Identifiers, and the keywords `enum` and `delegate`, are accepted as parts. The range runs
    /// from the begin of the first identifier to the end of the last part.
    /// </summary>
    private LongName ParseLongName()
    {
      this.originalBuilder.Length = 0;
      LongName longName = new LongName();
      longName.Names = new List<string>();
      bool morePartsFollow = false;
      FileLocation fileLocation1 = new FileLocation();
      FileLocation fileLocation2 = new FileLocation();
      // MatchTokenType also accepts an Error token as an identifier, so a name made from a broken
      // token still gets a start location.
      if (this.MatchTokenType(Token.Type.Ident))
        fileLocation1 = this.lex.PeekToken().Location.Begin;
      do
      {
        morePartsFollow = false;
        Token token = this.lex.PeekToken();
        // A name part may also be the keyword `enum` or `delegate`, so that names which use those
        // words can be parsed.
        if (this.MatchTokenType(Token.Type.Ident) || token.IsKeyword() && (token.TokenType == Token.Type.KEnum || token.TokenType == Token.Type.KDelegate))
        {
          fileLocation2 = token.Location.End;
          morePartsFollow = false;
          if (longName.Names.Count > 0)
            this.originalBuilder.Append(".");
          // An Error token becomes the part "ErrorVal", so later stages still see a name with the
          // same number of parts.
          if (token.TokenType == Token.Type.Error)
          {
            longName.Names.Add("ErrorVal");
          }
          else if (this.MatchTokenType(Token.Type.KReadOnly))
          {
            longName.Names.Add("ReadOnly");
          }
          else
          {
            // A keyword keeps its source spelling in OriginalValue; an identifier uses the lexer's
            // ValueString.
            string name = token.IsKeyword() ? token.OriginalValue : token.ValueString;
            longName.Names.Add(name);
            this.originalBuilder.Append(name);
          }
          // The part is read through lex directly, so lastReadToken is not moved by name parts.
          this.lex.ReadNextToken();
          // Only a `.` directly after a part asks for another part; the dot is consumed here.
          if (this.MatchTokenType(Token.Type.Dot))
          {
            this.ConsumeNextToken();
            morePartsFollow = true;
          }
        }
        else
        {
          // A non-name token ends the name with an error. RestoreSkiping throws, so the caller's
          // recovery takes over and the partly built name is lost.
          this.compilationInfo.AddErrorMessage("ErrorName", (IList<string>) null, token.Location);
          this.RestoreSkiping();
          break;
        }
      }
      while (morePartsFollow);
      longName.Location = new FileRange(this.lex.PeekToken().Location.FileName, fileLocation1, fileLocation2);
      this.SetIntelliLoc(longName, longName.Location);
      longName.OriginalValue = this.originalBuilder.ToString();
      return longName;
    }

    /// <summary>
    /// Reads consecutive `imports Name;` lines and adds them to a copy of currentImports. A name
    /// already present, compared through the list's Contains, is reported as DoubleImports and not
    /// added again.
    /// </summary>
    private IList<ImportDecl> ParseImports(IList<ImportDecl> currentImports)
    {
      IList<ImportDecl> importDeclList = new List<ImportDecl>();
      IList<LongName> longNameList = new List<LongName>();
      if (currentImports != null)
      {
        ((List<ImportDecl>) importDeclList).AddRange(currentImports);
        foreach (ImportDecl current in currentImports)
          longNameList.Add(current.Name);
      }
      while (this.MatchTokenType(Token.Type.KImports))
      {
        // The import range starts at the `imports` keyword; the finally block sets it even when
        // reading the name throws during recovery.
        FileRange fileRange = this.lex.PeekToken().Location;
        ImportDecl importDecl = new ImportDecl(new LongName());
        try
        {
          this.lex.ReadNextToken();
          LongName longName = this.ParseLongName();
          importDecl = new ImportDecl(longName);
        }
        finally
        {
          importDecl.Location = fileRange;
          fileRange.End = this.lex.PeekToken().Location.Begin;
          this.SetIntelliLoc(importDecl, fileRange);
        }
        if (!longNameList.Contains(importDecl.Name))
        {
          importDeclList.Add(importDecl);
          longNameList.Add(importDecl.Name);
        }
        else
        {
          IList<string> aParams = new List<string>();
          aParams.Add(importDecl.Name.ToString());
          this.compilationInfo.AddWarningMessage("DoubleImports", aParams, importDecl.Location);
        }
        // A missing `;` starts recovery, which throws, so the loop ends through the caller's
        // handler; ParseImports is called both from Parse and from ParseNamespace.
        if (!this.MatchTokenType(Token.Type.Semi))
        {
          this.compilationInfo.AddErrorMessage("ExpectedSemi", (IList<string>) null, this.lex.PeekToken().Location);
          this.RestoreSkiping();
        }
        this.lex.ReadNextToken();
      }
      return importDeclList;
    }

    /// <summary>
    /// Reads attribute groups such as `[assembly: Name(1, x = 2), Other]`, appending to a copy of
    /// existAttrib. Each attribute may have a target, a dotted name and arguments, positional or
    /// `name = value`.
    /// </summary>
    private IList<AttribDecl> ParseAttrib(IList<AttribDecl> existAttrib)
    {
      IList<AttribDecl> attribDeclList = new List<AttribDecl>();
      if (existAttrib != null)
        ((List<AttribDecl>) attribDeclList).AddRange(existAttrib);
      while (this.MatchTokenType(Token.Type.LSquare))
      {
        do
        {
          AttribDecl attribDecl = new AttribDecl();
          // Consumes `[` on the first pass through this loop and the `,` between attributes on
          // later passes.
          this.ConsumeNextToken();
          FileLocation fileLocation = this.lex.PeekToken().Location.Begin;
          // A `:` one token ahead marks a target. Enum.Parse matches it against Targets ignoring
          // case and throws ArgumentException for an unknown name, which is reported.
          if (this.lex.PeekToken(1).TokenType == Token.Type.Colon)
          {
            try
            {
              attribDecl.Target = (Targets) Enum.Parse(typeof (Targets), this.PeekExpectedToken(Token.Type.Ident).ValueString, true);
            }
            catch (ArgumentException )
            {
              this.compilationInfo.AddErrorMessage("ExpectedAttributeTarget", (IList<string>) null, this.lex.PeekToken().Location);
              this.RestoreSkiping();
            }
            // Reads the target identifier, checks that `:` follows, and then reads the `:` as
            // well.
            this.ConsumeAndPeekExpectedToken(Token.Type.Colon);
            this.ConsumeNextToken();
          }
          attribDecl.Name = this.ParseLongName();
          attribDecl.Parameters = new List<AttribParams>();
          if (this.MatchTokenType(Token.Type.LParen))
          {
            do
            {
              // Consumes `(` on the first pass and each `,` after it.
              this.ConsumeNextToken();
              // Empty `()` is reported as MissingParam and the argument loop stops at the `)`.
              if (this.MatchTokenType(Token.Type.RParen))
              {
                this.compilationInfo.AddErrorMessage("MissingParam", this.lex.PeekToken().Location);
                break;
              }
              else
              {
                AttribParams attribParams = new AttribParams();
                FileLocation fileLocation2 = new FileLocation();
                FileLocation fileLocation3 = new FileLocation();
                fileLocation2 = this.lex.PeekToken().Location.Begin;
                // `name = value` is recognised by an Assign token one token ahead; the name and
                // the `=` are then both consumed.
                if (this.lex.PeekToken(1).TokenType == Token.Type.Assign)
                {
                  attribParams.ParamName = this.PeekExpectedToken(Token.Type.Ident).ValueString;
                  this.ConsumeNextToken();
                  this.ConsumeNextToken();
                }
                else
                  attribParams.ParamName = null;
                attribParams.ParamValue = this.ParseExpr();
                // ParseExpr returns null when no expression starts at this token, which here ends
                // the argument list with an error.
                if (attribParams.ParamValue == null)
                {
                  this.compilationInfo.AddErrorMessage("ExpectedIdentifier", this.lex.PeekToken().Location, new string[1]
                  {
                    DummyTokens.ReplaseIdent(this.lex.PeekToken().TokenType)
                  });
                  break;
                }
                else
                {
                  FileLocation fileLocation4 = this.lex.PeekToken().Location.End;
                  attribParams.Location = new FileRange(this.lex.PeekToken().Location.FileName, fileLocation2, fileLocation4);
                  attribDecl.Parameters.Add(attribParams);
                }
              }
            }
            while (this.MatchTokenType(Token.Type.Comma));
            // Checks `)` without reading it, then reads it.
            this.PeekExpectedToken(Token.Type.RParen);
            this.ConsumeNextToken();
          }
          FileLocation fileLocation1 = this.lex.PeekToken().Location.End;
          attribDecl.Location = new FileRange(this.lex.PeekToken().Location.FileName, fileLocation, fileLocation1);
          attribDeclList.Add(attribDecl);
        }
        while (this.MatchTokenType(Token.Type.Comma));
        // Each group must close with `]`; another `[` right after it starts another group.
        this.PeekExpectedToken(Token.Type.RSquare);
        this.ConsumeNextToken();
      }
      return attribDeclList;
    }

    /// <summary>
    /// Parses consecutive `namespace Name [imports ...] members end namespace [Name];` blocks into
    /// the given list and returns how many were added. Members are dispatched as in Parse, but in
    /// NamespaceState; nested namespaces recurse into ChildNamespaces.
    /// </summary>
    private int ParseNamespace(IList<NamespacesDecl> namespaces)
    {
      int namespaceCount = 0;
      while (this.MatchTokenType(Token.Type.KNamespace))
      {
        NamespacesDecl namespacesDecl = new NamespacesDecl();
        try
        {
          this.currentRestoreState = Parser.RestoreStates.NamespaceState;
          this.lex.ReadNextToken();
          // The range begins at the name token after the keyword and is widened to the closing `;`
          // further down.
          namespacesDecl.Location = this.lex.PeekToken().Location;
          namespacesDecl.Name = this.ParseLongName();
          IList<AttribDecl> aAttribute = new List<AttribDecl>();
          IList<ModifierDecl> aModifiers = new List<ModifierDecl>();
          bool junkReported = false;
          if (this.MatchTokenType(Token.Type.KImports))
            namespacesDecl.ImportNames = this.ParseImports(namespacesDecl.ImportNames);
          FileRange aLocation = new FileRange();
          // The member loop ends at `end`, which the trailer below reads, or at Eof.
          while (!this.MatchTokenType(Token.Type.KEnd) && !this.MatchTokenType(Token.Type.Eof))
          {
            // Member parsers change currentRestoreState, so it is set back before each member.
            this.currentRestoreState = Parser.RestoreStates.NamespaceState;
            try
            {
              switch (this.lex.PeekToken().TokenType)
              {
                case Token.Type.LSquare:
                  junkReported = false;
                  aAttribute = this.ParseAttrib(aAttribute);
                  break;
                case Token.Type.KClass:
                  junkReported = false;
                  namespacesDecl.ClassList = this.ParseClass(namespacesDecl.ClassList, aAttribute, aModifiers);
                  aAttribute = new List<AttribDecl>();
                  aModifiers = new List<ModifierDecl>();
                  break;
                case Token.Type.KEnum:
                  junkReported = false;
                  namespacesDecl.EnumList.Add(this.ParseEnum(aAttribute, aModifiers));
                  aAttribute = new List<AttribDecl>();
                  aModifiers = new List<ModifierDecl>();
                  break;
                case Token.Type.KInterface:
                  junkReported = false;
                  namespacesDecl.InterfaceList.Add(this.ParseInterface(aAttribute, aModifiers));
                  aAttribute = new List<AttribDecl>();
                  aModifiers = new List<ModifierDecl>();
                  break;
                case Token.Type.KNamespace:
                  junkReported = false;
                  if (aModifiers.Count > 0)
                    this.compilationInfo.AddErrorMessage("UnexpectedNamespaceModifiers", (IList<string>) null, this.lex.PeekToken().Location);
                  // A nested namespace recurses with this namespace's child list, so dotted and
                  // nested forms both produce a tree.
                  this.ParseNamespace(namespacesDecl.ChildNamespaces);
                  break;
                case Token.Type.KStruct:
                  junkReported = false;
                  namespacesDecl.ClassList = this.ParseClass(namespacesDecl.ClassList, aAttribute, aModifiers);
                  aAttribute = new List<AttribDecl>();
                  aModifiers = new List<ModifierDecl>();
                  break;
                case Token.Type.KConst:
                  junkReported = false;
                  namespacesDecl.GlobalConstants.Add(this.ParseConst(aAttribute, aModifiers));
                  aAttribute = new List<AttribDecl>();
                  aModifiers = new List<ModifierDecl>();
                  break;
                case Token.Type.KFunction:
                case Token.Type.KSub:
                  junkReported = false;
                  bool aIsFunction2 = this.lex.PeekToken().TokenType == Token.Type.KFunction;
                  // aLocation is the range of the last modifier read in this namespace;
                  // ParseMethods starts the method's full range there.
                  namespacesDecl.GlobalMethods.Add((MethodDecl) this.ParseMethods(aAttribute, aModifiers, aIsFunction2, true, aLocation));
                  aAttribute = new List<AttribDecl>();
                  aModifiers = new List<ModifierDecl>();
                  break;
                case Token.Type.KVar:
                  this.ConsumeNextToken();
                  ((List<VarDecl>) namespacesDecl.GlobalVars).AddRange(this.ParseVars(aModifiers).Variables);
                  aModifiers = new List<ModifierDecl>();
                  break;
                case Token.Type.KDelegate:
                  junkReported = false;
                  namespacesDecl.DelegateList.Add(this.ParseDelegate(aAttribute, aModifiers));
                  aAttribute = new List<AttribDecl>();
                  aModifiers = new List<ModifierDecl>();
                  break;
                default:
                  // Modifiers are kept until the next declaration takes them, as at the top level.
                  if (EnumWorks.MatchModifers(this.lex.PeekToken().TokenType))
                  {
                    ModifierDecl modifierDecl = new ModifierDecl();
                    modifierDecl.Modifiers = EnumWorks.TargetDict[this.lex.PeekToken().TokenType];
                    modifierDecl.OriginalValue = this.lex.PeekToken().OriginalValue;
                    modifierDecl.Location = this.lex.PeekToken().Location;
                    aLocation = modifierDecl.Location;
                    aModifiers.Add(modifierDecl);
                    this.lex.ReadNextToken();
                  }
                  else
                  {
                    if (!junkReported)
                    {
                      this.compilationInfo.AddErrorMessage("ExpectedNamespaceMember", (IList<string>) null, this.lex.PeekToken().Location);
                      this.RestoreSkiping();
                    }
                    junkReported = true;
                    this.ConsumeNextToken();
                  }
                  break;
              }
            }
            catch (RestoreNamespaceException )
            {
              // The token that stopped the skip is dropped, and the member loop resumes after it.
              this.lex.ReadNextToken();
              this.currentRestoreState = Parser.RestoreStates.NamespaceState;
            }
          }
        }
        catch (FoundEndException )
        {
        }
        // Recovery that found an `end` leaves it unread for the trailer below. GlobalState is set
        // before the trailer so that errors in it recover at the outermost level.
        this.currentRestoreState = Parser.RestoreStates.GlobalState;
        this.ReadExpectedToken(Token.Type.KEnd);
        this.ReadExpectedToken(Token.Type.KNamespace);
        // The closing name is optional; when present it must match the opening name ignoring case.
        if (this.MatchTokenType(Token.Type.Ident) && string.Compare(this.ParseLongName().ToString(), namespacesDecl.Name.ToString(), true, CultureInfo.InvariantCulture) != 0)
        {
          this.compilationInfo.AddErrorMessage("ErrorStartEndName", (IList<string>) null, this.lex.PeekToken().Location);
          this.RestoreSkiping();
        }
        if (!this.MatchTokenType(Token.Type.Semi))
        {
          this.compilationInfo.AddErrorMessage("ExpectedSemi", (IList<string>) null, this.lex.PeekToken().Location);
          this.RestoreSkiping();
        }
        // The range is widened to the end of the token after the trailer, normally the `;`.
        namespacesDecl.Location = new FileRange(namespacesDecl.Location.FileName, namespacesDecl.Location.Begin, this.lex.PeekToken().Location.End);
        this.SetIntelliLoc(namespacesDecl, namespacesDecl.Location);
        // Dotted names are turned into nested declarations before the namespace is added to the
        // list.
        namespacesDecl = this.ConvertQualifiedNamespaceToNestedNameSpaces(namespacesDecl);
        namespaces.Add(namespacesDecl);
        ++namespaceCount;
        // Consumes the `;` that ends the namespace.
        this.lex.ReadNextToken();
      }
      return namespaceCount;
    }

    /// <summary>
    /// Turns `namespace A.B.C` into A containing B containing C. The original declaration, with all
    /// its members, becomes the innermost level named C. Tracing Names [A, B, C]: index 2 names the
    /// original C and wraps it in a new level; index 1 names that level B and wraps it again; after
    /// the loop the outer level is named A. Each wrapper gets the original range, and a name with
    /// one part is returned unchanged.
    /// </summary>
    private NamespacesDecl ConvertQualifiedNamespaceToNestedNameSpaces(NamespacesDecl currentNamespace)
    {
      LongName name = currentNamespace.Name;
      FileRange fileRange = currentNamespace.Location;
      if (name.Names.Count > 1)
      {
        NamespacesDecl namespacesDecl = currentNamespace;
        for (int index = name.Names.Count - 1; index > 0; --index)
        {
          namespacesDecl.Name = new LongName(new string[1]
          {
            name.Names[index]
          });
          NamespacesDecl namespacesDecl1 = new NamespacesDecl();
          namespacesDecl1.ChildNamespaces.Add(namespacesDecl);
          namespacesDecl1.Location = fileRange;
          namespacesDecl = namespacesDecl1;
        }
        namespacesDecl.Name = new LongName(new string[1]{ name.Names[0] });
        currentNamespace = namespacesDecl;
      }
      return currentNamespace;
    }

    /// <summary>
    /// Parses `delegate Name(params): Type;` starting at the keyword. With no `:` the return type
    /// is an empty TypeDescriptor, and empty `()` is reported as MissingParam.
    /// </summary>
    private DelegateDecl ParseDelegate(IList<AttribDecl> currentAttribs, IList<ModifierDecl> currentModif)
    {
      DelegateDecl delegateDecl = new DelegateDecl();
      delegateDecl.Name = new LongName();
      delegateDecl.Location = this.lex.PeekToken().Location;
      // Consumes `delegate` and checks that an identifier follows, then reads it.
      Token token = this.ConsumeAndPeekExpectedToken(Token.Type.Ident);
      delegateDecl.Name.Names.Add(token.ValueString);
      delegateDecl.Name.OriginalValue = token.OriginalValue;
      this.lex.ReadNextToken();
      if (this.MatchTokenType(Token.Type.LParen))
      {
        if (this.lex.PeekToken(1).TokenType == Token.Type.RParen)
        {
          this.compilationInfo.AddErrorMessage("MissingParam", this.lex.PeekToken().Location);
          this.ConsumeNextToken();
          this.ConsumeNextToken();
        }
        else
        {
          this.ConsumeNextToken();
          ((List<Param>) delegateDecl.ParamsList).AddRange(this.ParseParams());
          // ParseParams stops in front of `)`, so the `)` is consumed here.
          this.ConsumeNextToken();
        }
      }
      delegateDecl.RetType = new TypeDescriptor();
      if (this.MatchTokenType(Token.Type.Colon))
      {
        this.lex.ReadNextToken();
        delegateDecl.RetType = this.ParseTypeDescriptor();
      }
      this.ReadExpectedToken(Token.Type.Semi);
      delegateDecl.Attributes = currentAttribs;
      delegateDecl.Modificators = currentModif;
      return delegateDecl;
    }

    /// <summary>
    /// Parses `select case Selector case labels: statements ... [else statements] end select`
    /// starting at `select`. The first `case` introduces the selector expression; each later `case`
    /// holds a comma list of labels and runs until the next `case`, `else` or `end`.
    /// </summary>
    private SwitchStmt ParseSwitch()
    {
      this.ConsumeNextToken();
      SwitchStmt switchStmt = null;
      try
      {
        this.ReadExpectedToken(Token.Type.KCase);
        switchStmt = new SwitchStmt(this.ParseExpr());
        // The statement's range starts at the token after the selector, where the first case label
        // list begins.
        switchStmt.Location = this.lex.PeekToken().Location;
        do
        {
          this.ReadExpectedToken(Token.Type.KCase);
          ExprCommaList aCaseLabels = this.ParseExprCommaList(false);
          CaseStmt caseStmt = new CaseStmt(aCaseLabels);
          caseStmt.Location = aCaseLabels.Location;
          this.ReadExpectedToken(Token.Type.Colon);
          caseStmt.CaseBlock = this.ReadStatementList(new Token.Type[3]{ Token.Type.KElse, Token.Type.KCase, Token.Type.KEnd });
          switchStmt.CaseStatements.Add(caseStmt);
        }
        while (!this.MatchTokenType(Token.Type.KEnd) && !this.MatchTokenType(Token.Type.KElse));
        if (this.MatchTokenType(Token.Type.KElse))
        {
          this.ConsumeNextToken();
          switchStmt.ElseBlock = this.ReadStatementList(Token.Type.KEnd);
        }
      }
      catch (FoundEndException )
      {
      }
      // Reads `end` and checks that `select` follows, then reads it; a `;` after it is left for
      // ParseStatement.
      this.ConsumeAndPeekExpectedToken(Token.Type.KSelect);
      this.ConsumeNextToken();
      return switchStmt;
    }

    /// <summary>
    /// Parses `class|struct Name [: Bases] members end class|struct [Name];` starting at the
    /// keyword, then adds the result to classes and returns that list. The finally block records
    /// the range and reads one more token (normally the `;`) even when a recovery exception is
    /// leaving the method.
    /// </summary>
    private IList<ClassDecl> ParseClass(IList<ClassDecl> classes, IList<AttribDecl> attribs, IList<ModifierDecl> modif)
    {
      this.currentRestoreState = Parser.RestoreStates.ClassState;
      ClassDecl classDecl = new ClassDecl();
      FileRange fileRange = this.lex.PeekToken().Location;
      try
      {
        try
        {
          if (this.MatchTokenType(Token.Type.KClass))
            classDecl.IsClass = true;
          else
            classDecl.IsStruct = true;
          classDecl.Attributes = attribs;
          classDecl.Modificators = modif;
          this.lex.ReadNextToken();
          classDecl.Name = this.ParseLongName();
          // A class name with more than one part is reported, but parsing goes on with it.
          if (classDecl.Name.Names.Count > 1)
            this.compilationInfo.AddErrorMessage("WrongClassName", (IList<string>) null, classDecl.Name.Location);
          if (this.MatchTokenType(Token.Type.Colon))
            classDecl.BaseList = this.ParseBaseType();
          else
            classDecl.BaseList = new List<TypeDescriptor>();
          // ParseClassMembers stops in front of `end` without reading it.
          this.ParseClassMembers(classDecl);
        }
        catch (FoundEndException )
        {
        }
        // Whether the members ended normally or recovery found `end`, the trailer is read in
        // GlobalState: `end`, then `class` or `struct` to match the opening keyword.
        this.currentRestoreState = Parser.RestoreStates.GlobalState;
        if (classDecl.IsClass)
          this.ConsumeAndPeekExpectedToken(Token.Type.KClass);
        else
          this.ConsumeAndPeekExpectedToken(Token.Type.KStruct);
        this.lex.ReadNextToken();
        // The closing name is optional and compared ignoring case.
        if (this.MatchTokenType(Token.Type.Ident) && string.Compare(this.ParseLongName().ToString(), classDecl.Name.ToString(), true, CultureInfo.InvariantCulture) != 0)
        {
          this.compilationInfo.AddErrorMessage("ErrorStartEndName", (IList<string>) null, this.lex.PeekToken().Location);
          this.RestoreSkiping();
        }
        if (!this.MatchTokenType(Token.Type.Semi))
        {
          this.compilationInfo.AddErrorMessage("ExpectedSemi", (IList<string>) null, this.lex.PeekToken().Location);
          this.RestoreSkiping();
        }
      }
      finally
      {
        fileRange.End = this.lex.PeekToken().Location.End;
        classDecl.Location = fileRange;
        this.SetIntelliLoc(classDecl, classDecl.Location);
        this.lex.ReadNextToken();
      }
      classes.Add(classDecl);
      return classes;
    }

    /// <summary>
    /// Reads `: T1, T2, ...` starting at the `:` and returns the types. The BaseTypeDecl is built
    /// only so that its range can join IntelliChain; it is not returned.
    /// </summary>
    private IList<TypeDescriptor> ParseBaseType()
    {
      BaseTypeDecl baseTypeDecl = new BaseTypeDecl();
      FileRange fileRange = this.lex.PeekToken().Location;
      FileLocation fileLocation = fileRange.Begin;
      IList<TypeDescriptor> typeDescriptorList = new List<TypeDescriptor>();
      try
      {
        do
        {
          // Consumes `:` on the first pass and each `,` after it.
          this.lex.ReadNextToken();
          TypeDescriptor typeDescriptor = this.ParseTypeDescriptor();
          typeDescriptorList.Add(typeDescriptor);
        }
        while (this.MatchTokenType(Token.Type.Comma));
      }
      finally
      {
        baseTypeDecl.Location = new FileRange(this.lex.PeekToken().Location.FileName, fileLocation, this.lex.PeekToken().Location.End);
        this.SetIntelliLoc(baseTypeDecl, baseTypeDecl.Location);
      }
      return typeDescriptorList;
    }

    /// <summary>
    /// Fills a class or struct with constants, fields (a member that starts with an identifier),
    /// constructors, subs, functions, properties and events. Attributes and modifiers pile up until
    /// a member takes them. MethodState is set only while a method or constructor is parsed.
    /// </summary>
    private void ParseClassMembers(ClassDecl currentClass)
    {
      try
      {
        this.currentRestoreState = Parser.RestoreStates.ClassState;
        IList<AttribDecl> aAttr = new List<AttribDecl>();
        IList<ModifierDecl> aModif = new List<ModifierDecl>();
        currentClass.MethodList = new List<MethodDecl>();
        currentClass.ConstantList = new List<ConstDecl>();
        currentClass.FieldList = new List<FieldDecl>();
        currentClass.PropertyList = new List<PropertyDecl>();
        currentClass.EventList = new List<EventDecl>();
        bool junkReported = false;
        FileRange Location = new FileRange();
        // The loop ends at `end` or Eof; the `end` is left for ParseClass to read.
        while (!this.MatchTokenType(Token.Type.KEnd) && !this.MatchTokenType(Token.Type.Eof))
        {
          this.currentRestoreState = Parser.RestoreStates.ClassState;
          try
          {
            switch (this.lex.PeekToken().TokenType)
            {
              case Token.Type.LSquare:
                junkReported = false;
                aAttr = this.ParseAttrib(aAttr);
                break;
              case Token.Type.KConst:
                junkReported = false;
                currentClass.ConstantList.Add(this.ParseConst(aAttr, aModif));
                aAttr = new List<AttribDecl>();
                aModif = new List<ModifierDecl>();
                break;
              case Token.Type.Ident:
                junkReported = false;
                // A field is the only member without a leading keyword, so a bare identifier is
                // parsed as `Name: Type [= init];`.
                currentClass.FieldList.Add(this.ParseField(aAttr, aModif, currentClass.IsStruct));
                aAttr = new List<AttribDecl>();
                aModif = new List<ModifierDecl>();
                break;
              case Token.Type.KConstructor:
                junkReported = false;
                this.currentRestoreState = Parser.RestoreStates.MethodState;
                // Constructors use the same parser as methods, with isConstructor set, and need a
                // body unless marked abstract.
                currentClass.ConstructorList.Add((ConstructorDecl) this.ParseMethods(aAttr, aModif, false, true, true, Location));
                this.currentRestoreState = Parser.RestoreStates.ClassState;
                aAttr = new List<AttribDecl>();
                aModif = new List<ModifierDecl>();
                break;
              case Token.Type.KFunction:
              case Token.Type.KSub:
                junkReported = false;
                this.currentRestoreState = Parser.RestoreStates.MethodState;
                bool aIsFunction = this.lex.PeekToken().TokenType == Token.Type.KFunction;
                currentClass.MethodList.Add((MethodDecl) this.ParseMethods(aAttr, aModif, aIsFunction, true, Location));
                this.currentRestoreState = Parser.RestoreStates.ClassState;
                aAttr = new List<AttribDecl>();
                aModif = new List<ModifierDecl>();
                break;
              case Token.Type.KProperty:
                junkReported = false;
                currentClass.PropertyList.Add(this.ParseProperty(aAttr, aModif));
                aAttr = new List<AttribDecl>();
                aModif = new List<ModifierDecl>();
                this.currentRestoreState = Parser.RestoreStates.ClassState;
                break;
              case Token.Type.KEvent:
                junkReported = false;
                currentClass.EventList.Add(this.ParseEvent(aAttr, aModif));
                aAttr = new List<AttribDecl>();
                aModif = new List<ModifierDecl>();
                this.currentRestoreState = Parser.RestoreStates.ClassState;
                break;
              default:
                if (EnumWorks.MatchModifers(this.lex.PeekToken().TokenType))
                {
                  ModifierDecl modifierDecl = new ModifierDecl();
                  modifierDecl.Modifiers = EnumWorks.TargetDict[this.lex.PeekToken().TokenType];
                  modifierDecl.OriginalValue = this.lex.PeekToken().OriginalValue;
                  modifierDecl.Location = this.lex.PeekToken().Location;
                  Location = this.lex.PeekToken().Location;
                  aModif.Add(modifierDecl);
                  this.lex.ReadNextToken();
                  break;
                }
                else
                {
                  if (!junkReported)
                  {
                    if (currentClass.IsClass)
                      this.compilationInfo.AddErrorMessage("ExpectedClassMember", (IList<string>) null, this.lex.PeekToken().Location);
                    else
                      this.compilationInfo.AddErrorMessage("ExpectedStructMember", (IList<string>) null, this.lex.PeekToken().Location);
                    this.RestoreSkiping();
                    // Here junkReported is set only when the error is reported. This differs from
                    // the namespace loop, which sets it on every junk token.
                    junkReported = true;
                  }
                  this.ConsumeNextToken();
                  break;
                }
            }
          }
          catch (RestoreClassException )
          {
            // Unlike the namespace and global loops, the member keyword that stopped the skip is
            // not consumed, so the next pass parses that member.
            this.currentRestoreState = Parser.RestoreStates.ClassState;
          }
        }
      }
      catch (FoundEndException )
      {
      }
      // Checks for `end` without reading it; ParseClass reads it with the rest of the trailer.
      this.currentRestoreState = Parser.RestoreStates.ClassState;
      this.PeekExpectedToken(Token.Type.KEnd);
    }

    /// <summary>
    /// Parses `event Name: Type;` starting at the keyword; the range starts at the name.
    /// </summary>
    private EventDecl ParseEvent(IList<AttribDecl> currentAttribs, IList<ModifierDecl> currentModif)
    {
      EventDecl eventDecl = new EventDecl();
      eventDecl.Modificators = currentModif;
      eventDecl.Attributes = currentAttribs;
      eventDecl.BaseType = new TypeDescriptor();
      this.ConsumeNextToken();
      eventDecl.Location = this.lex.PeekToken().Location;
      eventDecl.Name = this.ReadExpectedIdentifier();
      this.PeekExpectedToken(Token.Type.Colon);
      this.ConsumeNextToken();
      eventDecl.BaseType = this.ParseTypeDescriptor();
      this.ReadExpectedToken(Token.Type.Semi);
      return eventDecl;
    }

    /// <summary>
    /// Class properties need accessor bodies unless the modifiers include abstract.
    /// </summary>
    private PropertyDecl ParseProperty(IList<AttribDecl> currentAttribs, IList<ModifierDecl> currentModif)
    {
      return this.ParseProperty(currentAttribs, currentModif, true);
    }

    /// <summary>
    /// Parses `property Name[indexers]: Type` followed by accessors. An accessor is simple (`get
    /// Field`) or inline (`get [var ...] begin ... end get`), and inline and bodiless forms close
    /// with `end property [Name];`. When no body is needed, for interfaces or abstract properties,
    /// each accessor is written `get;` or `set;` and becomes an AbstractAccessor.
    /// </summary>
    private PropertyDecl ParseProperty(IList<AttribDecl> currentAttribs, IList<ModifierDecl> currentModif, bool bodyRequired)
    {
      PropertyDecl propertyDecl = new PropertyDecl();
      propertyDecl.Modificators = currentModif;
      propertyDecl.Attributes = currentAttribs;
      // The caller's attributes and modifiers now belong to the property; the fresh lists collect
      // attributes written before accessors.
      currentAttribs = new List<AttribDecl>();
      currentModif = new List<ModifierDecl>();
      this.ConsumeNextToken();
      propertyDecl.Location = this.lex.PeekToken().Location;
      propertyDecl.Name = this.ReadExpectedIdentifier();
      if (bodyRequired)
        bodyRequired = !Parser.isAbstract((IList<ModifierDecl>) propertyDecl.Modificators);
      // Indexers read as `[i: Integer; j: String]`. Each pass consumes `[` or the `;` separator,
      // reads one name and type, and the loop ends at `]`, which is consumed after the loop.
      if (this.MatchTokenType(Token.Type.LSquare))
      {
        do
        {
          VarDecl varDecl = new VarDecl();
          this.ConsumeNextToken();
          varDecl.Name = this.ReadExpectedIdentifier();
          this.PeekExpectedToken(Token.Type.Colon);
          this.lex.ReadNextToken();
          varDecl.VarType = new TypeDescriptor();
          varDecl.VarType = this.ParseTypeDescriptor();
          // After an indexer type only `]` or the `;` before the next indexer is accepted; any
          // other token is reported and recovery starts.
          if (!this.MatchTokenType(Token.Type.RSquare) && !this.MatchTokenType(Token.Type.Semi))
          {
            this.compilationInfo.AddErrorMessage("ExpectedRSquer", (IList<string>) null, this.lex.PeekToken().Location);
            this.RestoreSkiping();
          }
          else if (this.MatchTokenType(Token.Type.Comma))
            this.ConsumeNextToken();
          propertyDecl.Indexers.Add(varDecl);
        }
        while (!this.MatchTokenType(Token.Type.RSquare));
        this.lex.ReadNextToken();
      }
      this.ReadExpectedToken(Token.Type.Colon);
      // styleChosen records that an accessor style was chosen. simpleStyle is true for the simple
      // style (`get Field`) and false for the inline style (`get begin ... end get`). Mixing the
      // two reports ShakedSimpleInline.
      bool simpleStyle = false;
      bool styleChosen = false;
      propertyDecl.RetType = new TypeDescriptor();
      propertyDecl.RetType = this.ParseTypeDescriptor();
      try
      {
        while (true)
        {
          switch (this.lex.PeekToken().TokenType)
          {
            case Token.Type.LSquare:
              currentAttribs = this.ParseAttrib(currentAttribs);
              break;
            case Token.Type.KGet:
            case Token.Type.KSet:
              bool isGetter = this.lex.PeekToken().TokenType == Token.Type.KGet;
              this.ConsumeNextToken();
              FileRange location1 = this.lex.PeekToken().Location;
              // Each accessor kind may appear once; a second `get` or `set` is reported as
              // AccessorDescribed.
              if (isGetter && propertyDecl.GetBody == null || !isGetter && propertyDecl.SetBody == null)
              {
                if (bodyRequired)
                {
                  MethodDecl methodDecl = new MethodDecl();
                  if (isGetter)
                    propertyDecl.GetMethod = methodDecl;
                  else
                    propertyDecl.SetMethod = methodDecl;
                  // `begin` or `var` after the accessor keyword means the inline form; anything
                  // else is read as the name of the field used by the simple form.
                  if (this.MatchTokenType(Token.Type.KBegin) || this.MatchTokenType(Token.Type.KVar))
                  {
                    if (styleChosen)
                    {
                      if (simpleStyle)
                        this.compilationInfo.AddErrorMessage("ShakedSimpleInline", this.lex.PeekToken().Location);
                    }
                    else
                    {
                      simpleStyle = false;
                      styleChosen = true;
                    }
                    VarDeclSection varDeclSection = null;
                    if (this.MatchTokenType(Token.Type.KVar))
                    {
                      // Local variables of an inline accessor are stored on the accessor's
                      // MethodDecl, while the statement body goes into the InlineAccessor.
                      varDeclSection = this.ParseVars();
                      methodDecl.LocalVariables = varDeclSection.Variables;
                    }
                    InlineAccessor inlineAccessor = new InlineAccessor();
                    inlineAccessor.MethodOwner = (MemberDecl) propertyDecl;
                    FileLocation fileLocation = this.lex.PeekToken().Location.Begin;
                    inlineAccessor.Body.Attributes = currentAttribs;
                    inlineAccessor.Body.Body = this.ParseStatementBlock();
                    inlineAccessor.Location = new FileRange(this.lex.PeekToken().Location.FileName, fileLocation, this.lex.PeekToken().Location.End);
                    this.SetIntelliLoc(inlineAccessor, inlineAccessor.Location);
                    if (varDeclSection != null)
                      this.SetIntelliLoc(varDeclSection, varDeclSection.Location);
                    // After the block's `end`, the same accessor keyword must follow, giving `end
                    // get` or `end set`.
                    if (isGetter)
                      this.ReadExpectedToken(Token.Type.KGet);
                    else
                      this.ReadExpectedToken(Token.Type.KSet);
                    // Attributes collected before an inline accessor are given to its body, and
                    // the list then starts empty for the next accessor.
                    currentAttribs = new List<AttribDecl>();
                    if (isGetter)
                    {
                      propertyDecl.GetBody = (Accessor) inlineAccessor;
                      break;
                    }
                    else
                    {
                      propertyDecl.SetBody = (Accessor) inlineAccessor;
                      break;
                    }
                  }
                  else
                  {
                    if (styleChosen)
                    {
                      if (!simpleStyle)
                        this.compilationInfo.AddErrorMessage("ShakedSimpleInline", this.lex.PeekToken().Location);
                    }
                    else
                    {
                      simpleStyle = true;
                      styleChosen = true;
                    }
                    SimpleAccessor simpleAccessor = new SimpleAccessor();
                    simpleAccessor.Location = location1;
                    simpleAccessor.Name = this.ReadExpectedIdentifier();
                    if (isGetter)
                    {
                      propertyDecl.GetBody = (Accessor) simpleAccessor;
                      break;
                    }
                    else
                    {
                      propertyDecl.SetBody = (Accessor) simpleAccessor;
                      break;
                    }
                  }
                }
                else
                {
                  // Bodiless form: the accessor is just `get;` or `set;`, and the `;` is read
                  // here.
                  this.ReadExpectedToken(Token.Type.Semi);
                  if (isGetter)
                  {
                    propertyDecl.GetBody = new AbstractAccessor();
                    break;
                  }
                  else
                  {
                    propertyDecl.SetBody = new AbstractAccessor();
                    break;
                  }
                }
              }
              else
              {
                // A repeated accessor is reported and recovery starts; RestoreSkiping throws, so
                // the break is not reached.
                this.compilationInfo.AddErrorMessage("AccessorDescribed", (IList<string>) null, this.lex.PeekToken().Location);
                this.RestoreSkiping();
                break;
              }
            default:
              this.compilationInfo.AddErrorMessage("ExpectedPropertyMembers", (IList<string>) null, this.lex.PeekToken().Location);
              this.RestoreSkiping();
              break;
          }
          // The simple form ends at `;`; the inline and bodiless forms end at `end` or Eof.
          // Example: in `get F set G;`, after `get F` the next token is `set`, so the loop goes
          // on, and after `set G` it meets `;` and stops.
          if ((simpleStyle || this.MatchTokenType(Token.Type.KEnd) || this.MatchTokenType(Token.Type.Eof)) && (!simpleStyle || this.MatchTokenType(Token.Type.Semi)))
            break;
        }
      }
      catch (FoundEndException )
      {
      }
      FileRange location2 = propertyDecl.Location;
      propertyDecl.Location = new FileRange(location2.FileName, location2.Begin, this.lex.PeekToken().Location.End);
      this.SetIntelliLoc(propertyDecl, propertyDecl.Location);
      this.currentRestoreState = Parser.RestoreStates.MethodState;
      // Only the inline and bodiless forms have the `end property [Name]` trailer; the simple form
      // ends at the `;` consumed below.
      if (!simpleStyle)
      {
        this.ReadExpectedToken(Token.Type.KEnd);
        this.ReadExpectedToken(Token.Type.KProperty);
        if (!this.MatchTokenType(Token.Type.Semi))
        {
          if (this.MatchTokenType(Token.Type.Ident) || this.lex.PeekToken().IsKeyword())
          {
            // string.Concat turns each Identifier into its string form, and the two are compared
            // ignoring case.
            if (string.Compare(string.Concat((object) this.ReadExpectedIdentifier()), string.Concat((object) propertyDecl.Name), true, CultureInfo.InvariantCulture) != 0)
            {
              this.compilationInfo.AddErrorMessage("ErrorStartEndName", (IList<string>) null, this.lex.PeekToken().Location);
              this.RestoreSkiping();
            }
          }
          else
          {
            this.compilationInfo.AddErrorMessage("ExpectedIdentifier", this.lex.PeekToken().Location, new string[1]
            {
              DummyTokens.ReplaseIdent(this.lex.PeekToken().TokenType)
            });
            this.RestoreSkiping();
          }
        }
      }
      // Consumes the `;` that ends the property in every form.
      this.ConsumeNextToken();
      return propertyDecl;
    }

    /// <summary>
    /// Parses `Name: Type [= init];` starting at the name. An initializer is taken only for
    /// classes: in a struct the `=` is not consumed, so the `;` check reports it and recovery
    /// starts.
    /// </summary>
    private FieldDecl ParseField(IList<AttribDecl> currentAttribs, IList<ModifierDecl> currentModif, bool isstruct)
    {
      FieldDecl fieldDecl = new FieldDecl();
      fieldDecl.Attributes = currentAttribs;
      fieldDecl.Modificators = currentModif;
      fieldDecl.FieldVar = new VarDecl();
      fieldDecl.FieldVar.VarType = new TypeDescriptor();
      fieldDecl.Location = this.lex.PeekToken().Location;
      fieldDecl.FieldVar.Name = this.ReadExpectedIdentifier();
      fieldDecl.Name = fieldDecl.FieldVar.Name;
      this.PeekExpectedToken(Token.Type.Colon);
      this.ConsumeNextToken();
      fieldDecl.FieldVar.VarType = this.ParseTypeDescriptor();
      if (this.MatchTokenType(Token.Type.Equ) && !isstruct)
      {
        this.ConsumeNextToken();
        fieldDecl.FieldVar.Init = this.ParseExpr();
      }
      this.ReadExpectedToken(Token.Type.Semi);
      return fieldDecl;
    }

    /// <summary>
    /// Parses `const Name = Expr;` starting at `const`; the value is required by the `=` check but
    /// may still come back null from ParseExpr.
    /// </summary>
    private ConstDecl ParseConst(IList<AttribDecl> currentAttribs, IList<ModifierDecl> currentModif)
    {
      ConstDecl constDecl = new ConstDecl();
      constDecl.Attributes = currentAttribs;
      constDecl.Modificators = currentModif;
      this.ConsumeNextToken();
      constDecl.Location = this.lex.PeekToken().Location;
      constDecl.Name = this.ReadExpectedIdentifier();
      this.PeekExpectedToken(Token.Type.Equ);
      this.ConsumeNextToken();
      constDecl.ConstValue = this.ParseExpr();
      this.ReadExpectedToken(Token.Type.Semi);
      return constDecl;
    }

    /// <summary>
    /// Used for subs and functions; a constructor is parsed with the six-argument overload.
    /// </summary>
    private MethodBase ParseMethods(IList<AttribDecl> attribs, IList<ModifierDecl> modif, bool isFunction, bool bodyRequired, FileRange location)
    {
      return this.ParseMethods(attribs, modif, isFunction, bodyRequired, false, location);
    }

    /// <summary>
    /// True when any modifier in the list is Abstract; an empty list gives false.
    /// </summary>
    private static bool isAbstract(IList<ModifierDecl> modifiers)
    {
      bool hasAbstract = false;
      foreach (ModifierDecl modifier in modifiers)
      {
        if (modifier.Modifiers == Modifers.Abstract)
          hasAbstract = true;
      }
      return hasAbstract;
    }

    /// <summary>
    /// Parses `sub|function|constructor Name(params)[: Type];` and, when a body is needed, `[var
    /// ...] begin ... end` followed by `end sub|function|constructor [Name];`. A bodiless method
    /// (interface or abstract) stops after the header `;`. The method's full range runs from
    /// beginLocation, usually the caller's last modifier, to LastEndLocation.
    /// </summary>
    private MethodBase ParseMethods(IList<AttribDecl> attribs, IList<ModifierDecl> modif, bool isFunction, bool bodyRequired, bool isConstructor, FileRange beginLocation)
    {
      MethodBase methodBase = null;
      VarDeclSection varDeclSection = null;
      try
      {
        this.currentRestoreState = Parser.RestoreStates.MethodState;
        // Abstract methods never have a body, even where the caller asked for one.
        if (bodyRequired)
          bodyRequired = !Parser.isAbstract(modif);
        if (isConstructor)
          methodBase = new ConstructorDecl();
        else
          methodBase = new MethodDecl();
        methodBase.FullLocation = new FileRange();
        methodBase.Location = this.lex.PeekToken().Location;
        // endStillToRead remains true if the body did not complete, which means `end` must still
        // be read below. beginFound records that a `begin` was found.
        bool endStillToRead = true;
        bool beginFound = false;
        string aClassName = "";
        try
        {
          try
          {
            this.ConsumeNextToken();
            methodBase.Location = this.lex.PeekToken().Location;
            Identifier name = this.ReadExpectedIdentifier();
            // A qualified name such as `IFoo.Bar` is joined into Text "IFoo.Bar", and aClassName
            // keeps the last part "Bar"; the dots between parts are consumed.
            while (this.MatchTokenType(Token.Type.Ident) || this.MatchTokenType(Token.Type.Dot))
            {
              if (this.MatchTokenType(Token.Type.Ident))
              {
                Identifier identifier = this.ReadExpectedIdentifier();
                name.Text = name.Text + "." + identifier.Text;
                aClassName = identifier.Text;
                name.OriginalValue = name.OriginalValue + "." + identifier.OriginalValue;
              }
              else
                this.ConsumeNextToken();
            }
            if (string.IsNullOrEmpty(aClassName))
              aClassName = name.ToString();
            methodBase.Name = name;
            if (this.MatchTokenType(Token.Type.LParen))
            {
              // Empty `()` is consumed as a pair; otherwise ParseParams reads the list and stops
              // in front of `)`.
              if (this.lex.PeekToken(1).TokenType == Token.Type.RParen)
              {
                this.ConsumeNextToken();
                this.ConsumeNextToken();
              }
              else
              {
                do
                {
                  // Consumes `(` on the first pass; ParseParams loops over parameter groups
                  // itself, so this loop normally runs once.
                  this.ConsumeNextToken();
                  ((List<Param>) methodBase.Parameters).AddRange(this.ParseParams());
                }
                while (!this.MatchTokenType(Token.Type.RParen));
                this.ConsumeNextToken();
              }
            }
            else
              this.compilationInfo.AddErrorMessage("MissingParam", this.lex.PeekToken().Location);
            methodBase.RetType = new TypeDescriptor();
            if (isFunction)
            {
              this.ReadExpectedToken(Token.Type.Colon);
              methodBase.RetType = this.ParseTypeDescriptor();
            }
            else
              methodBase.RetType = TypeDescriptorManager.GetTypeDescriptor(typeof (void));
            this.ReadExpectedToken(Token.Type.Semi);
            methodBase.Attributes = attribs;
            methodBase.Modificators = modif;
            if (bodyRequired)
            {
              if (this.MatchTokenType(Token.Type.KVar))
              {
                varDeclSection = this.ParseVars();
                methodBase.LocalVariables = varDeclSection.Variables;
              }
              // When `begin` is missing, recovery in MethodState throws FoundBeginException as
              // soon as it meets a `begin`, which is caught below, so the body is still parsed
              // from there.
              if (!this.MatchTokenType(Token.Type.KBegin))
              {
                this.compilationInfo.AddErrorMessage("MissingBegin", this.lex.PeekToken().Location);
                this.RestoreSkiping();
              }
            }
          }
          catch (FoundBeginException )
          {
          }
          if (bodyRequired)
          {
            Token token = this.lex.PeekToken();
            // MethodStartLocation is empty when no `begin` is in front of the parser.
            methodBase.MethodStartLocation = token.TokenType != Token.Type.KBegin ? FileRange.Empty() : token.Location;
            if (this.MatchTokenType(Token.Type.KBegin))
            {
              beginFound = true;
              // StatementState lets recovery inside the body restart at statement keywords.
              this.currentRestoreState = Parser.RestoreStates.StatementState;
              methodBase.FullBody.Body = this.ParseStatementBlock();
              this.currentRestoreState = Parser.RestoreStates.MethodState;
              // ParseStatementBlock read the closing `end`, so the trailer must not read it again.
              endStillToRead = false;
            }
          }
        }
        catch (FoundEndException )
        {
        }
        this.currentRestoreState = Parser.RestoreStates.MethodState;
        if (bodyRequired)
        {
          if (beginFound)
          {
            // When recovery stopped in front of `end`, the trailer reads it here.
            if (endStillToRead)
              this.ReadExpectedToken(Token.Type.KEnd);
            // Errors in the trailer recover at class level.
            this.currentRestoreState = Parser.RestoreStates.ClassState;
            if (isFunction)
              this.ReadExpectedToken(Token.Type.KFunction);
            else if (isConstructor)
              this.ReadExpectedToken(Token.Type.KConstructor);
            else
              this.ReadExpectedToken(Token.Type.KSub);
            // The closing name is optional. A dotted name must match the full header name, and a
            // single name must match its last part. Example: for `sub IFoo.Bar`, both `end sub
            // IFoo.Bar;` and `end sub Bar;` are accepted.
            if (this.MatchTokenType(Token.Type.Ident))
            {
              LongName longName = this.ParseLongName();
              if (longName.Names.Count > 1)
              {
                if (string.Compare(longName.ToString(), methodBase.Name.Text, true, CultureInfo.InvariantCulture) != 0)
                {
                  this.compilationInfo.AddErrorMessage("ErrorStartEndName", (IList<string>) null, this.lex.PeekToken().Location);
                  this.RestoreSkiping();
                }
              }
              else if (string.Compare(longName.ToString(), aClassName, true, CultureInfo.InvariantCulture) != 0)
              {
                this.compilationInfo.AddErrorMessage("ErrorStartEndName", (IList<string>) null, this.lex.PeekToken().Location);
                this.RestoreSkiping();
              }
            }
            if (!this.MatchTokenType(Token.Type.Semi))
            {
              this.compilationInfo.AddErrorMessage("ExpectedSemi", (IList<string>) null, this.lex.PeekToken().Location);
              this.RestoreSkiping();
            }
            // Consumes the `;` that ends the method.
            this.lex.ReadNextToken();
          }
        }
        methodBase.MethodEndLocation = this.LastEndLocation;
        methodBase.FullLocation = new FileRange(beginLocation.FileName, beginLocation.Begin, this.LastEndLocation.End);
        this.SetIntelliLoc(methodBase, methodBase.FullLocation);
      }
      finally
      {
        // The variable section is registered for IntelliChain even when an exception leaves the
        // method.
        if (varDeclSection != null)
          this.SetIntelliLoc(varDeclSection, varDeclSection.Location);
      }
      return methodBase;
    }

    /// <summary>
    /// The same modifier list is given to every variable in the section.
    /// </summary>
    private VarDeclSection ParseVars(IList<ModifierDecl> currentModif)
    {
      VarDeclSection varDeclSection = this.ParseVars();
      foreach (VarDecl varDecl in varDeclSection.Variables)
        varDecl.Modificators = currentModif;
      return varDeclSection;
    }

    /// <summary>
    /// Parses a `var` section such as `var a, b: Integer = 0; c: String;`. Groups go on while the
    /// next token is an identifier or `var`. All names in one group share one TypeDescriptor and
    /// one initializer Expr object, so `a` and `b` above point to the same `0` node.
    /// </summary>
    private VarDeclSection ParseVars()
    {
      VarDeclSection varDeclSection = new VarDeclSection();
      FileLocation fileLocation = this.lex.PeekToken().Location.Begin;
      IList<VarDecl> variables = varDeclSection.Variables;
      try
      {
        do
        {
          if (this.MatchTokenType(Token.Type.KVar))
            this.ReadExpectedToken(Token.Type.KVar);
          List<Identifier> identifierList = new List<Identifier>();
          do
          {
            // Keywords are accepted as names here, since ReadExpectedIdentifier turns a keyword
            // into an identifier outside IntelisenceMode.
            if (this.MatchTokenType(Token.Type.Ident) || this.lex.PeekToken().IsKeyword())
            {
              Identifier identifier = this.ReadExpectedIdentifier();
              identifierList.Add(identifier);
            }
            else
            {
              // A comma is consumed as a separator; any other token is reported and recovery
              // starts.
              if (!this.MatchTokenType(Token.Type.Comma))
              {
                this.compilationInfo.AddErrorMessage("ExpectedIdentifier", this.lex.PeekToken().Location, new string[1]
                {
                  DummyTokens.ReplaseIdent(this.lex.PeekToken().TokenType)
                });
                this.RestoreSkiping();
              }
              this.ConsumeNextToken();
            }
          }
          while (!this.MatchTokenType(Token.Type.Colon));
          this.ConsumeNextToken();
          TypeDescriptor aType = this.ParseTypeDescriptor();
          Expr aInit = null;
          Token token = this.lex.PeekToken();
          if (token.TokenType == Token.Type.Equ)
          {
            this.ConsumeNextToken();
            // An initializer starting with `[` is read as an array initializer only when the type
            // came from ParseArrayType, whose name is "SYSTEM.ARRAY"; in every other case the
            // initializer is an expression.
            if (aType.Name.ToString() != "SYSTEM.ARRAY" || this.lex.PeekToken().TokenType != Token.Type.LSquare)
              aInit = this.ParseExpr();
            else
              aType.ArrayInit = this.ParseArrayInit();
          }
          foreach (Identifier identifier in identifierList)
          {
            VarDecl varDecl = new VarDecl();
            varDecl.Name = identifier;
            varDecl.OriginalValue = identifier.OriginalValue;
            varDecl.Location = identifier.Location;
            varDecl.VarType = aType;
            varDecl.Init = aInit;
            variables.Add(varDecl);
          }
          // Each group ends with `;`.
          this.ReadExpectedToken(Token.Type.Semi);
        }
        while (this.MatchTokenType(Token.Type.Ident) || this.MatchTokenType(Token.Type.KVar));
      }
      finally
      {
        varDeclSection.Location = new FileRange(this.lex.PeekToken().Location.FileName, fileLocation, this.lex.PeekToken().Location.End);
        this.SetIntelliLoc(varDeclSection, varDeclSection.Location);
      }
      return varDeclSection;
    }

    /// <summary>
    /// Parses `enum Name [: Base] [attrs] A [= expr], B ... end enum [Name];` starting at the
    /// keyword, in ClassState. Each member takes the attributes written before it and may have a
    /// constant expression.
    /// </summary>
    private EnumDecl ParseEnum(IList<AttribDecl> currentAttribs, IList<ModifierDecl> currentModif)
    {
      this.currentRestoreState = Parser.RestoreStates.ClassState;
      EnumDecl enumDecl = new EnumDecl();
      try
      {
        enumDecl.Modificators = currentModif;
        enumDecl.Attributes = currentAttribs;
        FileRange fileRange = this.lex.PeekToken().Location;
        FileLocation fileLocation = fileRange.Begin;
        this.ConsumeNextToken();
        enumDecl.Name = this.ParseLongName();
        enumDecl.BaseClass = new TypeDescriptor();
        enumDecl.Members = new List<EnumMembersDecl>();
        if (this.MatchTokenType(Token.Type.Colon))
        {
          this.ConsumeNextToken();
          enumDecl.BaseClass = this.ParseTypeDescriptor();
        }
        IList<AttribDecl> aAttribute = new List<AttribDecl>();
        do
        {
          // Attributes before a member are read before the member's token.
          if (this.MatchTokenType(Token.Type.LSquare))
            aAttribute = this.ParseAttrib(aAttribute);
          // The member's token is read directly, and a keyword is turned into an identifier so
          // that keywords can name members.
          Token token = this.lex.ReadNextToken();
          if (token.IsKeyword())
            token = token.AsIdent();
          switch (token.TokenType)
          {
            case Token.Type.Ident:
              EnumMembersDecl enumMembersDecl = new EnumMembersDecl();
              // Each member gets the attributes placed before it.
              enumMembersDecl.Attributes = aAttribute;
              enumMembersDecl.Name = new Identifier(token.ValueString, token.Location);
              if (this.MatchTokenType(Token.Type.Equ))
              {
                this.ConsumeNextToken();
                enumMembersDecl.ConstExpr = this.ParseExpr();
                if (enumMembersDecl.ConstExpr == null)
                  this.compilationInfo.AddErrorMessage("ValueExpected", token.Location);
              }
              // Members are separated by commas. A trailing comma before `end` is reported, and so
              // is a member that is followed by neither a comma nor `end`.
              if (this.MatchTokenType(Token.Type.Comma))
              {
                this.ConsumeNextToken();
                if (this.MatchTokenType(Token.Type.KEnd))
                  this.compilationInfo.AddErrorMessage("EnumMemberExpected", token.Location);
              }
              else if (!this.MatchTokenType(Token.Type.KEnd))
                this.compilationInfo.AddErrorMessage("EnumMemberExpected", token.Location);
              aAttribute = new List<AttribDecl>();
              enumDecl.Members.Add(enumMembersDecl);
              break;
            case Token.Type.LSquare:
              aAttribute = this.ParseAttrib(aAttribute);
              break;
            default:
              // A token that cannot name a member is reported and recovery starts, so the loop is
              // left through an exception.
              this.compilationInfo.AddErrorMessage("ExpectedIdentifier", this.lex.PeekToken().Location, new string[1]
              {
                DummyTokens.ReplaseIdent(this.lex.PeekToken().TokenType)
              });
              this.RestoreSkiping();
              break;
          }
        }
        while (!this.MatchTokenType(Token.Type.KEnd) && !this.MatchTokenType(Token.Type.Eof));
        // The range runs from the `enum` keyword to the token now in front, normally the `end`.
        enumDecl.Location = new FileRange(this.lex.PeekToken().Location.FileName, fileLocation, this.lex.PeekToken().Location.End);
        this.SetIntelliLoc(enumDecl, enumDecl.Location);
      }
      catch (FoundEndException )
      {
      }
      // The trailer is read in ClassState whether the member loop ended normally or through
      // FoundEndException.
      this.currentRestoreState = Parser.RestoreStates.ClassState;
      this.ReadExpectedToken(Token.Type.KEnd);
      this.ReadExpectedToken(Token.Type.KEnum);
      // After `end enum`, either `;` or the matching name may follow; any other token is reported.
      if (!this.MatchTokenType(Token.Type.Semi))
      {
        if (this.MatchTokenType(Token.Type.Ident))
        {
          if (string.Compare(this.ParseLongName().ToString(), enumDecl.Name.ToString(), true, CultureInfo.InvariantCulture) != 0)
          {
            this.compilationInfo.AddErrorMessage("ErrorStartEndName", (IList<string>) null, this.lex.PeekToken().Location);
            this.RestoreSkiping();
          }
        }
        else
        {
          this.compilationInfo.AddErrorMessage("ExpectedIdentifier", this.lex.PeekToken().Location, new string[1]
          {
            DummyTokens.ReplaseIdent(this.lex.PeekToken().TokenType)
          });
          this.RestoreSkiping();
        }
      }
      this.ConsumeNextToken();
      return enumDecl;
    }

    /// <summary>
    /// Parses `interface Name [: Bases] members end interface [Name];` with events, bodiless subs
    /// and functions, bodiless properties and modifiers. The finally block records the range even
    /// when an exception leaves the method.
    /// </summary>
    private InterfaceDecl ParseInterface(IList<AttribDecl> currentAttribs, IList<ModifierDecl> currentModif)
    {
      this.currentRestoreState = Parser.RestoreStates.ClassState;
      InterfaceDecl interfaceDecl = new InterfaceDecl();
      FileRange fileRange = this.lex.PeekToken().Location;
      try
      {
        try
        {
          interfaceDecl.Modificators = currentModif;
          interfaceDecl.Attributes = currentAttribs;
          this.ConsumeNextToken();
          interfaceDecl.Name = this.ParseLongName();
          this.currentRestoreState = Parser.RestoreStates.ClassState;
          currentAttribs = new List<AttribDecl>();
          currentModif = new List<ModifierDecl>();
          this.currentRestoreState = Parser.RestoreStates.ClassState;
          currentAttribs = new List<AttribDecl>();
          currentModif = new List<ModifierDecl>();
          bool junkReported = false;
          // Base interfaces are optional.
          if (this.MatchTokenType(Token.Type.Colon))
            interfaceDecl.BaseList = this.ParseBaseType();
          FileRange a = new FileRange();
          Token token;
          do
          {
            try
            {
              token = this.lex.PeekToken();
              switch (token.TokenType)
              {
                case Token.Type.LSquare:
                  junkReported = false;
                  currentAttribs = this.ParseAttrib(currentAttribs);
                  break;
                case Token.Type.KEnd:
                  // `end` is only noted here; the loop condition ends the loop, and the trailer
                  // below reads it.
                  this.LastEndLocation = token.Location;
                  break;
                case Token.Type.KEvent:
                  junkReported = false;
                  interfaceDecl.EventList.Add(this.ParseEvent(currentAttribs, currentModif));
                  currentAttribs = new List<AttribDecl>();
                  currentModif = new List<ModifierDecl>();
                  break;
                case Token.Type.KFunction:
                case Token.Type.KSub:
                  junkReported = false;
                  bool aIsFunction = this.lex.PeekToken().TokenType == Token.Type.KFunction;
                  // bodyRequired is false, so each method stops after its header `;`.
                  interfaceDecl.MethodList.Add((MethodDecl) this.ParseMethods(currentAttribs, currentModif, aIsFunction, false, a));
                  currentAttribs = new List<AttribDecl>();
                  currentModif = new List<ModifierDecl>();
                  break;
                case Token.Type.KProperty:
                  junkReported = false;
                  // The property form with `get;` and `set;` accessors is used.
                  interfaceDecl.PropertyList.Add(this.ParseProperty(currentAttribs, currentModif, false));
                  currentAttribs = new List<AttribDecl>();
                  currentModif = new List<ModifierDecl>();
                  break;
                default:
                  if (EnumWorks.MatchModifers(this.lex.PeekToken().TokenType))
                  {
                    ModifierDecl modifierDecl = new ModifierDecl();
                    modifierDecl.Modifiers = EnumWorks.TargetDict[this.lex.PeekToken().TokenType];
                    modifierDecl.Location = this.lex.PeekToken().Location;
                    a = modifierDecl.Location;
                    modifierDecl.OriginalValue = this.lex.PeekToken().OriginalValue;
                    currentModif.Add(modifierDecl);
                    this.lex.ReadNextToken();
                    break;
                  }
                  else
                  {
                    // Only the first junk token of a run is reported; the flag is set only after
                    // the report.
                    if (!junkReported)
                    {
                      this.compilationInfo.AddErrorMessage("ExpectedInterfaceMember", (IList<string>) null, this.lex.PeekToken().Location);
                      this.RestoreSkiping();
                      junkReported = true;
                    }
                    this.ConsumeNextToken();
                    break;
                  }
              }
            }
            catch (RestoreClassException )
            {
              // The member keyword that stopped the skip is not consumed, so the next pass parses
              // it.
              this.currentRestoreState = Parser.RestoreStates.ClassState;
            }
          }
          while (!this.MatchTokenType(Token.Type.KEnd) && !this.MatchTokenType(Token.Type.Eof));
        }
        catch (FoundEndException )
        {
        }
        this.currentRestoreState = Parser.RestoreStates.ClassState;
        this.ReadExpectedToken(Token.Type.KEnd);
        this.ReadExpectedToken(Token.Type.KInterface);
      }
      finally
      {
        // The range runs from the `interface` keyword to the token now in front, normally the `;`
        // or the closing name.
        interfaceDecl.Location = new FileRange(fileRange.FileName, fileRange.Begin, this.lex.PeekToken().Location.End);
        this.SetIntelliLoc(interfaceDecl, interfaceDecl.Location);
      }
      if (!this.MatchTokenType(Token.Type.Semi))
      {
        if (this.MatchTokenType(Token.Type.Ident))
        {
          if (string.Compare(this.ParseLongName().ToString(), interfaceDecl.Name.ToString(), true, CultureInfo.InvariantCulture) != 0)
          {
            this.compilationInfo.AddErrorMessage("ErrorStartEndName", (IList<string>) null, this.lex.PeekToken().Location);
            this.RestoreSkiping();
          }
        }
        else
        {
          this.compilationInfo.AddErrorMessage("ExpectedIdentifier", this.lex.PeekToken().Location, new string[1]
          {
            DummyTokens.ReplaseIdent(this.lex.PeekToken().TokenType)
          });
          this.RestoreSkiping();
        }
      }
      this.ConsumeNextToken();
      return interfaceDecl;
    }

    /// <summary>
    /// Parses parameter groups separated by `;` up to `)`, which is left unread. Each group is
    /// `[attrs] [var|out|paramarray] a, b: Type`. Example: `(var a, b: Integer; c: String)` gives a
    /// and b with modifier Var and type Integer, and c with None and String. A `paramarray` group
    /// must be the last group and have one name.
    /// </summary>
    private IList<Param> ParseParams()
    {
      IList<Param> aParametersList = new List<Param>();
      bool paramArraySeen = false;
      FileRange aLocation = this.lex.PeekToken().Location;
      do
      {
        // paramArraySeen was set by an earlier paramarray group, so any group after it is an error.
        if (paramArraySeen)
          this.compilationInfo.AddErrorMessage("HaveParamArray", aLocation);
        Param param = new Param();
        List<Identifier> identifierList = new List<Identifier>();
        if (this.MatchTokenType(Token.Type.LSquare))
          param.Attributes = this.ParseAttrib((IList<AttribDecl>) null);
        param.Modifier = ParamModifier.None;
        if (this.MatchTokenType(Token.Type.KVar))
        {
          param.Modifier = ParamModifier.Var;
          this.lex.ReadNextToken();
        }
        else if (this.MatchTokenType(Token.Type.KOut))
        {
          param.Modifier = ParamModifier.Out;
          this.lex.ReadNextToken();
        }
        else if (this.MatchTokenType(Token.Type.KParamArray))
        {
          paramArraySeen = true;
          aLocation = this.lex.PeekToken().Location;
          this.ConsumeNextToken();
          param.Modifier = ParamModifier.ParamArray;
        }
        // Keywords may name parameters; they are turned into identifiers that keep their original
        // spelling.
        if (this.MatchTokenType(Token.Type.Ident) || this.lex.PeekToken().IsKeyword())
        {
          if (this.lex.PeekToken().IsKeyword())
          {
            Token token = this.lex.PeekToken().AsIdent();
            this.lex.ReadNextToken();
            identifierList.Add(new Identifier(token.ValueString, token.OriginalValue, token.Location));
          }
          else
            identifierList.Add(this.ReadExpectedIdentifier());
          while (this.MatchTokenType(Token.Type.Comma))
          {
            this.lex.ReadNextToken();
            if (this.lex.PeekToken().IsKeyword())
            {
              Token token = this.lex.PeekToken().AsIdent();
              this.lex.ReadNextToken();
              identifierList.Add(new Identifier(token.ValueString, token.OriginalValue, token.Location));
            }
            else
              identifierList.Add(this.ReadExpectedIdentifier());
          }
          this.ReadExpectedToken(Token.Type.Colon);
          // A parameter type must start with an identifier; otherwise the error starts recovery.
          if (this.MatchTokenType(Token.Type.Ident))
          {
            param.Type = new TypeDescriptor();
            param.Type = this.ParseTypeDescriptor();
          }
          else
          {
            this.compilationInfo.AddErrorMessage("ExpectedIdentifier", this.lex.PeekToken().Location, new string[1]
            {
              DummyTokens.ReplaseIdent(this.lex.PeekToken().TokenType)
            });
            this.RestoreSkiping();
          }
        }
        else
        {
          // A `)` where a group should start ends the list without an error. Example: `(a: T;)`
          // returns the one parameter a.
          if (this.MatchTokenType(Token.Type.RParen))
            return aParametersList;
          this.compilationInfo.AddErrorMessage("ExpectedIdentifier", this.lex.PeekToken().Location, new string[1]
          {
            DummyTokens.ReplaseIdent(this.lex.PeekToken().TokenType)
          });
          this.RestoreSkiping();
        }
        // A paramarray group with more than one name is reported.
        if (param.Modifier == ParamModifier.ParamArray && identifierList.Count > 1)
          this.compilationInfo.AddErrorMessage("HaveParamArray", aLocation);
        // Every name gets its own Param that shares the group's attributes, modifier and type.
        foreach (Identifier current in identifierList)
        {
          Param aParam = new Param();
          aParam.Attributes = param.Attributes;
          aParam.OriginalValue = current.OriginalValue;
          aParam.Location = current.Location;
          aParam.Modifier = param.Modifier;
          aParam.ParamName = current;
          aParam.Type = param.Type;
          aParametersList.Add(aParam);
        }
        // Groups are separated by `;`; the `)` ends the loop and is left for the caller.
        if (!this.MatchTokenType(Token.Type.RParen))
          this.ReadExpectedToken(Token.Type.Semi);
      }
      while (!this.MatchTokenType(Token.Type.RParen));
      return aParametersList;
    }

    /// <summary>
    /// Wraps ReadStatement: gives the statement a range from its first token to lastReadToken, then
    /// expects `;` unless `end` or `else` follows, and consumes the `;`. A SemiException or
    /// FoundBeginException raised while reading leaves the result as an EmptyStatement; a null
    /// result means no statement starts here.
    /// </summary>
    public Statement ParseStatement()
    {
      Statement statement = new EmptyStatement();
      try
      {
        FileRange fileRange1 = this.lex.PeekToken().Location;
        FileLocation fileLocation1 = fileRange1.Begin;
        statement = this.ReadStatement();
        FileRange fileRange2 = this.lastReadToken.Location;
        FileLocation fileLocation2 = fileRange2.End;
        if (statement != null)
        {
          statement.Location = new FileRange(this.lastReadToken.Location.FileName, fileLocation1, fileLocation2);
          this.SetIntelliLoc(statement, statement.Location);
        }
        // `;` may be left out before `end` and `else`, so the last statement of a block needs no
        // separator.
        if (statement != null && !this.MatchTokenType(Token.Type.Semi) && (!this.MatchTokenType(Token.Type.KEnd) && !this.MatchTokenType(Token.Type.KElse)))
          this.compilationInfo.AddErrorMessage("ExpectedSemi", this.lex.PeekToken().Location);
        else if (this.MatchTokenType(Token.Type.Semi))
          this.ConsumeNextToken();
      }
      catch (SemiException )
      {
      }
      catch (FoundBeginException )
      {
      }
      return statement;
    }

    /// <summary>
    /// Parses `begin statements end`. A failed `begin` or `end` read ends the block quietly, except
    /// that FoundBeginException and FoundEndException are passed on to the enclosing construct. The
    /// result is null when the failure happens before the statement list is built.
    /// </summary>
    private BlockStmt ParseStatementBlock()
    {
      BlockStmt blockStmt = null;
      try
      {
        Token token1 = this.TryReadExpectedToken(Token.Type.KBegin);
        blockStmt = this.ReadStatementList(Token.Type.KEnd);
        // LastEndLocation is set from the list's end token first, so it stays usable even if
        // reading `end` fails.
        this.LastEndLocation = blockStmt.EndLocation;
        Token token2 = this.TryReadExpectedToken(Token.Type.KEnd);
        blockStmt.StartLocacation = token1.Location;
        blockStmt.EndLocation = token2.Location;
        this.LastEndLocation = token2.Location;
      }
      catch (ReadExpectedFailedException ex)
      {
        if (ex is FoundBeginException || ex is FoundEndException)
          throw ex;
      }
      return blockStmt;
    }

    /// <summary>
    /// Reads statements until the token in front is one of endsWith or Eof; that token is not
    /// consumed. When a statement fails, tokens are skipped up to the next statement start or end
    /// token, and the list goes on. A null statement ends the list.
    /// </summary>
    private BlockStmt ReadStatementList(Token.Type[] endsWith)
    {
      List<Token.Type> typeList = new List<Token.Type>((IEnumerable<Token.Type>) endsWith);
      typeList.Add(Token.Type.Eof);
      BlockStmt blockStmt = new BlockStmt();
      Token token = this.lex.PeekToken();
      while (typeList.IndexOf(token.TokenType) == -1)
      {
        try
        {
          // An `end` met here is remembered for the method range.
          if (token.TokenType == Token.Type.KEnd)
            this.LastEndLocation = token.Location;
          Statement statement = this.ParseStatement();
          if (statement != null)
          {
            blockStmt.Opers.Add(statement);
          }
          else
          {
            break;
          }
          // Example: with getExprLocation 10:5 and statements beginning at 8:1, 10:3 and 12:1,
          // returnExprLocation ends as 10:3, the last start not after the cursor.
          if (this.getExpMode && (statement.Location.Begin.Line < this.getExprLocation.Line || statement.Location.Begin.Line == this.getExprLocation.Line && statement.Location.Begin.Col <= this.getExprLocation.Col))
            this.returnExprLocation = statement.Location.Begin;
          token = this.lex.PeekToken();
        }
        catch (ReadExpectedFailedException ex)
        {
          // FoundBeginException is passed up so that a method parser can restart at the `begin`.
          if (ex is FoundBeginException)
            throw ex;
          token = this.lex.PeekToken();
          // Identifiers are not statement starts, so skipping passes over expression statements
          // until a keyword, `;`, `begin` or an end token.
          while (!Parser.IsStartOfStatement(token) && typeList.IndexOf(token.TokenType) == -1)
          {
            this.lex.ReadNextToken();
            token = this.lex.PeekToken();
          }
        }
      }
      blockStmt.EndLocation = token.Location;
      return blockStmt;
    }

    private BlockStmt ReadStatementList(Token.Type endsWith)
    {
      return this.ReadStatementList(new Token.Type[1]{ endsWith });
    }

    /// <summary>
    /// Tokens that can begin an expression; ReadStatement uses this to choose between the
    /// assignment or expression path and the keyword statements.
    /// </summary>
    private static bool IsStartOfExp(Token t)
    {
      switch (t.TokenType)
      {
        case Token.Type.KNew:
        case Token.Type.KInherited:
        case Token.Type.Ident:
        case Token.Type.ValueBool:
        case Token.Type.ValueChar:
        case Token.Type.ValueDecimal:
        case Token.Type.ValueDouble:
        case Token.Type.ValueInt:
        case Token.Type.ValueString:
        case Token.Type.LParen:
        case Token.Type.Minus:
        case Token.Type.Plus:
        case Token.Type.KNot:
        case Token.Type.KNull:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Tokens where ReadStatementList resumes after a failed statement; `;` is included so that an
    /// empty statement stops the skip.
    /// </summary>
    private static bool IsStartOfStatement(Token t)
    {
      switch (t.TokenType)
      {
        case Token.Type.Semi:
        case Token.Type.KBegin:
        case Token.Type.KBreak:
        case Token.Type.KContinue:
        case Token.Type.KFor:
        case Token.Type.KIf:
        case Token.Type.KRaise:
        case Token.Type.KRepeat:
        case Token.Type.KReturn:
        case Token.Type.KSelect:
        case Token.Type.KTry:
        case Token.Type.KUsing:
        case Token.Type.KWhile:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Parses one statement without its `;`. A RestoreStatementException restarts the parse at the
    /// recovery token. Every `continue` below ends the loop because restarted is false unless
    /// recovery set it.
    /// </summary>
    public Statement ReadStatement()
    {
      Token token1 = this.lex.PeekToken();
      Statement statement = null;
      // Starts true only so the loop runs once; each pass sets it false, and only recovery sets it
      // back to true.
      bool restarted = true;
      while (restarted)
      {
        try
        {
          restarted = false;
          // Expression path: an expression followed by `=`, `+=` or `-=` becomes an assignment,
          // and an expression alone becomes an expression statement.
          if (Parser.IsStartOfExp(token1))
          {
            Expr left = this.ParseExpr();
            // A null expression is reported, and the switch below then sees the token that stopped
            // the expression parser.
            if (left == null)
              this.compilationInfo.AddErrorMessage("ExpectedExpression", token1.Location);
            token1 = this.lex.PeekToken();
            if (token1.TokenType == Token.Type.Assign || token1.TokenType == Token.Type.PlusEqu || token1.TokenType == Token.Type.MinusEqu)
            {
              this.ConsumeNextToken();
              Token token2 = this.lex.PeekToken();
              // The right side must start like an expression; otherwise the error is reported and
              // no assignment is built.
              if (Parser.IsStartOfExp(token2))
              {
                Expr right = this.ParseExpr();
                switch (token1.TokenType)
                {
                  case Token.Type.Assign:
                    return new AssignStmt(left, right, Expr.AssignOP.Assign);
                  case Token.Type.PlusEqu:
                    return new AssignStmt(left, right, Expr.AssignOP.PlusEqu);
                  case Token.Type.MinusEqu:
                    return new AssignStmt(left, right, Expr.AssignOP.MinusEqu);
                }
              }
              else
                this.compilationInfo.AddErrorMessage("ExpectedExpression", token1.Location);
            }
            else if (left != null)
              return new ExprStmt(left);
          }
          switch (token1.TokenType)
          {
            case Token.Type.Semi:
              // The `;` is not consumed here; ParseStatement consumes it after the statement.
              statement = new EmptyStatement();
              continue;
            case Token.Type.KBegin:
              statement = this.ParseStatementBlock();
              continue;
            case Token.Type.KBreak:
              this.ConsumeNextToken();
              statement = new BreakStmt();
              continue;
            case Token.Type.KContinue:
              this.ConsumeNextToken();
              statement = new ContinueStmt();
              continue;
            case Token.Type.KFor:
              // `for` is consumed first; `each` after it chooses the for-each form, and any other
              // token the counting form.
              this.ConsumeNextToken();
              token1 = this.lex.PeekToken();
              if (token1.TokenType == Token.Type.KEach)
              {
                statement = this.ReadForEachStatement();
                continue;
              }
              else
              {
                statement = this.ReadForStatement();
                continue;
              }
            case Token.Type.KIf:
              statement = this.ParseIfStatement(true);
              continue;
            case Token.Type.KRaise:
              this.ConsumeNextToken();
              Expr excp = null;
              // `raise;` without an expression gives a RaiseStmt with a null exception.
              if (this.lex.PeekToken().TokenType != Token.Type.Semi)
                excp = this.ParseExpr();
              statement = new RaiseStmt(excp);
              continue;
            case Token.Type.KRepeat:
              this.ConsumeNextToken();
              // `repeat statements until Expr`: the body runs up to `until`, and the condition
              // follows it.
              BlockStmt statements = this.ReadStatementList(Token.Type.KUntil);
              this.TryReadExpectedToken(Token.Type.KUntil);
              Expr aExpr = this.ParseExpr();
              statement = new RepeatStmt(aExpr, statements);
              continue;
            case Token.Type.KReturn:
              this.ConsumeNextToken();
              token1 = this.lex.PeekToken();
              Expr right1 = null;
              // `return;` gives a ReturnStmt with no value.
              if (token1.TokenType != Token.Type.Semi)
                right1 = this.ParseExpr();
              statement = new ReturnStmt(right1);
              continue;
            case Token.Type.KSelect:
              statement = this.ParseSwitch();
              continue;
            case Token.Type.KTry:
              statement = this.ParseTryCatchFinallyStatement();
              continue;
            case Token.Type.KWhile:
              // `while Expr do statements end while`.
              this.ConsumeNextToken();
              Expr aCondition = this.ParseExpr();
              this.TryReadExpectedToken(Token.Type.KDo);
              BlockStmt opers = (BlockStmt) this.ReadStatementList(Token.Type.KEnd);
              this.TryReadExpectedToken(Token.Type.KEnd);
              this.TryReadExpectedToken(Token.Type.KWhile);
              statement = new WhileStmt(aCondition, opers);
              continue;
            case Token.Type.KUsing:
              // `using name = Expr do statements end using`.
              this.ConsumeNextToken();
              // Placeholder name so a node exists if the identifier read throws. The statement is
              // built only when the body parsed fully (bodyParsed).
              Identifier varname = new Identifier("wrong", this.lex.PeekToken().Location);
              Expr init = null;
              BlockStmt body = new BlockStmt();
              bool bodyParsed = false;
              try
              {
                varname = this.ReadExpectedIdentifier();
                this.TryReadExpectedToken(Token.Type.Assign);
                init = this.ParseExpr();
                this.TryReadExpectedToken(Token.Type.KDo);
                body = (BlockStmt) this.ReadStatementList(Token.Type.KEnd);
                bodyParsed = true;
              }
              catch (FoundEndException )
              {
              }
              // `end using` is read even when the body stopped at FoundEndException.
              this.TryReadExpectedToken(Token.Type.KEnd);
              this.TryReadExpectedToken(Token.Type.KUsing);
              if (!bodyParsed)
                continue;
              statement = new UsingStmt(varname, init, body);
              continue;
            default:
              continue;
          }
        }
        catch (RestoreStatementException )
        {
          // Recovery stopped at a statement keyword; the loop restarts with that token as a new
          // statement, and the tokens skipped before it are lost.
          restarted = true;
          token1 = this.lex.PeekToken();
          this.currentRestoreState = Parser.RestoreStates.StatementState;
        }
      }
      return statement;
    }

    /// <summary>
    /// Parses `try statements [except ...] [finally statements] end try` starting at `try`. The
    /// except part is either `on` clauses or plain statements. Having neither an except nor a
    /// finally part is reported at the last token peeked.
    /// </summary>
    private Statement ParseTryCatchFinallyStatement()
    {
      this.ConsumeNextToken();
      ExceptPart part = null;
      BlockStmt finallyPart = null;
      Token token = null;
      BlockStmt statements = null;
      try
      {
        statements = (BlockStmt) this.ReadStatementList(new Token.Type[3]{ Token.Type.KEnd, Token.Type.KExcept, Token.Type.KFinally });
        token = this.lex.PeekToken();
        if (token.TokenType == Token.Type.KExcept)
        {
          this.ConsumeNextToken();
          Token token1 = this.lex.PeekToken();
          // `on` after `except` selects typed clauses; any other token starts a plain handler that
          // runs to `finally` or `end`.
          if (token1.TokenType == Token.Type.KOn)
          {
            part = (ExceptPart) this.ParseExceptSpecific();
          }
          else
          {
            BlockStmt complexExceptPart = (BlockStmt) this.ReadStatementList(new Token.Type[2]{ Token.Type.KFinally, Token.Type.KEnd });
            part = new ExceptSimple(complexExceptPart);
          }
        }
        token = this.lex.PeekToken();
        if (token.TokenType == Token.Type.KFinally)
        {
          this.ConsumeNextToken();
          finallyPart = (BlockStmt) this.ReadStatementList(Token.Type.KEnd);
        }
      }
      catch (FoundEndException )
      {
      }
      // `end try` is read even when recovery stopped in front of `end`.
      this.TryReadExpectedToken(Token.Type.KEnd);
      this.TryReadExpectedToken(Token.Type.KTry);
      if (part == null && finallyPart == null)
        this.compilationInfo.AddErrorMessage("ExceptOrFinallyExpected", token.Location);
      return new TryStmt(statements, part, finallyPart);
    }

    /// <summary>
    /// Reads `on [v:] Type do statement` clauses and an optional `else statement`. A `:` one token
    /// ahead shows that a variable name comes before the type. Each clause takes one statement, so
    /// several statements need `begin ... end`.
    /// </summary>
    private ExceptSpecific ParseExceptSpecific()
    {
      List<ExceptOnClause> exceptionOnClauseList = new List<ExceptOnClause>();
      Token token1 = this.lex.PeekToken();
      while (token1.TokenType == Token.Type.KOn)
      {
        this.ConsumeNextToken();
        FileLocation fileLocation = this.lex.PeekToken().Location.Begin;
        Identifier var = null;
        Token token2 = this.lex.PeekToken(1);
        if (token2.TokenType == Token.Type.Colon)
        {
          var = this.ReadExpectedIdentifier();
          this.ConsumeNextToken();
        }
        TypeDescriptor exceptType = this.ParseTypeDescriptor();
        this.TryReadExpectedToken(Token.Type.KDo);
        Statement stmt = null;
        try
        {
          // A failed read inside the clause's statement is swallowed, and the clause is kept with
          // a null statement.
          stmt = this.ParseStatement();
        }
        catch (ReadExpectedFailedException )
        {
        }
        ExceptOnClause exceptOnClause = new ExceptOnClause(var, exceptType, stmt);
        exceptionOnClauseList.Add(exceptOnClause);
        // The clause range runs from the token after `on` to the token now in front.
        exceptOnClause.Location = new FileRange(this.lex.PeekToken().Location.FileName, fileLocation, this.lex.PeekToken().Location.End);
        this.SetIntelliLoc(exceptOnClause, exceptOnClause.Location);
        token1 = this.lex.PeekToken();
      }
      Statement elseStatement = null;
      if (token1.TokenType == Token.Type.KElse)
      {
        this.ConsumeNextToken();
        elseStatement = this.ParseStatement();
      }
      return new ExceptSpecific(exceptionOnClauseList, elseStatement);
    }

    /// <summary>
    /// Parses `[d1, d2, ...]` starting at `[`, filling four parallel lists with one entry per
    /// dimension. `[10]` gives sizes 0, dims 10, isArray true, default false; `[1..5]` gives sizes
    /// 1, dims 5, isArray false; an empty dimension, as in `[]` or each side of `[,]`, gives sizes
    /// 0, dims 0 and default true.
    /// </summary>
    private RankSpecifier ParseArrayRank()
    {
      List<Expr> sizes = new List<Expr>();
      List<Expr> dims = new List<Expr>();
      List<bool> isArray = new List<bool>();
      List<bool> defaultArray = new List<bool>();
      FileLocation fileLocation1 = this.lex.PeekToken().Location.Begin;
      this.ConsumeNextToken();
      bool defaultSize = false;
      bool aIsArray = true;
      Expr aExpr1 = new IntLiter((object) 0);
      Expr expr = this.ParseExpr();
      Expr aExpr2;
      // An empty dimension uses the same zero literal as both its lower bound and its size.
      if (expr == null)
      {
        defaultSize = true;
        aExpr2 = aExpr1;
      }
      else
      {
        // The lexer gives `..` as two Dot tokens, so two dots in a row mark a range.
        // ParsePrimaryExpr stops in front of such a pair, so the lower bound ends there.
        if (this.lex.PeekToken().TokenType == Token.Type.Dot && this.lex.PeekToken(1).TokenType == Token.Type.Dot)
        {
          this.ConsumeNextToken();
          this.ConsumeNextToken();
          aExpr1 = expr;
          expr = this.ParseExpr();
          aIsArray = false;
        }
        aExpr2 = expr;
      }
      sizes.Add(aExpr1);
      dims.Add(aExpr2);
      isArray.Add(aIsArray);
      defaultArray.Add(defaultSize);
      Token token;
      for (token = this.lex.PeekToken(); token.TokenType == Token.Type.Comma; token = this.lex.PeekToken())
      {
        this.ConsumeNextToken();
        defaultSize = false;
        aIsArray = true;
        Expr aExpr3 = new IntLiter((object) 0);
        expr = this.ParseExpr();
        Expr aExpr4;
        if (expr == null)
        {
          defaultSize = true;
          aExpr4 = aExpr3;
        }
        else
        {
          if (this.lex.PeekToken().TokenType == Token.Type.Dot && this.lex.PeekToken(1).TokenType == Token.Type.Dot)
          {
            this.ConsumeNextToken();
            this.ConsumeNextToken();
            aExpr3 = expr;
            expr = this.ParseExpr();
            aIsArray = false;
          }
          aExpr4 = expr;
        }
        sizes.Add(aExpr3);
        dims.Add(aExpr4);
        isArray.Add(aIsArray);
        defaultArray.Add(defaultSize);
      }
      // `]` is required, and the rank's range ends at its end.
      this.ReadExpectedToken(Token.Type.RSquare);
      FileLocation fileLocation2 = this.lastReadToken.Location.End;
      return new RankSpecifier(sizes, dims, isArray, defaultArray)
      {
        Location = new FileRange(this.lastReadToken.Location.FileName, fileLocation1, fileLocation2)
      };
    }

    /// <summary>
    /// Parses what follows the word `array`: an optional rank (not read in the `new (array ...)`
    /// form) and an optional `of ElementType`. Without a rank, one default dimension is used. The
    /// result is a TypeDescriptor named "SYSTEM.ARRAY". Example: `array[3] of Integer` gives one
    /// dimension of size 3 with Integer elements.
    /// </summary>
    private TypeDescriptor ParseArrayType()
    {
      Token token = this.lex.PeekToken();
      List<Expr> sizes = new List<Expr>();
      sizes.Add((Expr) new IntLiter((object) 0));
      List<Expr> dims = new List<Expr>();
      dims.Add((Expr) new IntLiter((object) 0));
      List<bool> isArray = new List<bool>();
      isArray.Add(true);
      RankSpecifier rankSpecifiers = new RankSpecifier(sizes, dims, isArray, new List<bool>()
      {
        true
      });
      if (token.TokenType == Token.Type.LSquare && !this.isNew)
        rankSpecifiers = this.ParseArrayRank();
      token = this.lex.PeekToken();
      TypeDescriptor typeDescriptor = null;
      if (token.TokenType == Token.Type.KOf)
      {
        this.ConsumeNextToken();
        FileRange fileRange = this.lex.PeekToken().Location;
        typeDescriptor = this.ParseTypeDescriptor();
        // An element type that is itself an array is reported as ArrayOfArrayError, and recovery
        // starts.
        if (typeDescriptor.ArrayType != (TypeDescriptor) null)
        {
          this.compilationInfo.AddErrorMessage("ArrayOfArrayError", fileRange);
          this.RestoreSkiping();
        }
      }
      return new TypeDescriptor(new LongName(new string[1]{ "SYSTEM.ARRAY" }), rankSpecifiers, typeDescriptor);
    }

    /// <summary>
    /// Reads a type name. The name `array`, in any letter case, goes to ParseArrayType; `&lt;T1,
    /// T2&gt;` after a name gives generic arguments, each parsed recursively, and must close with
    /// `&gt;`. The range is the first token's range only.
    /// </summary>
    private TypeDescriptor ParseTypeDescriptor()
    {
      FileRange fileRange1 = this.lex.PeekToken().Location;
      LongName longName = this.ParseLongName();
      if (longName.ToString().ToUpper(CultureInfo.InvariantCulture) == "ARRAY")
        return this.ParseArrayType();
      Token token = this.lex.PeekToken();
      List<TypeDescriptor> typeDescriptorList = new List<TypeDescriptor>();
      if (token.TokenType == Token.Type.LT)
      {
        this.ConsumeNextToken();
        TypeDescriptor typeDescriptor = this.ParseTypeDescriptor();
        typeDescriptorList.Add(typeDescriptor);
        for (Token Token = this.lex.PeekToken(); Token.TokenType == Token.Type.Comma; Token = this.lex.PeekToken())
        {
          this.ConsumeNextToken();
          typeDescriptor = this.ParseTypeDescriptor();
          typeDescriptorList.Add(typeDescriptor);
        }
        this.TryReadExpectedToken(Token.Type.GT);
      }
      TypeDescriptor typeDescriptor1 = new TypeDescriptor(longName, typeDescriptorList.ToArray());
      typeDescriptor1.Location = fileRange1;
      this.SetIntelliLoc(typeDescriptor1, typeDescriptor1.Location);
      return typeDescriptor1;
    }

    /// <summary>
    /// Parses `for var = start to limit [step s] do statements end for`; `for` was already
    /// consumed. Each missing part is reported, and parsing goes on with a null for it.
    /// </summary>
    private Statement ReadForStatement()
    {
      Expr var = this.ParseExpr();
      if (var == null)
        this.compilationInfo.AddErrorMessage("ExpectedIdentifier", this.lex.PeekToken().Location, new string[1]
        {
          DummyTokens.ReplaseIdent(this.lex.PeekToken().TokenType)
        });
      this.TryReadExpectedToken(Token.Type.Assign);
      Expr initValue = this.ParseExpr();
      if (initValue == null)
        this.compilationInfo.AddErrorMessage("ExpectedExpression", this.lex.PeekToken().Location);
      this.TryReadExpectedToken(Token.Type.KTo);
      Expr Condition = this.ParseExpr();
      if (Condition == null)
        this.compilationInfo.AddErrorMessage("ExpectedExpression", this.lex.PeekToken().Location);
      Token token = this.lex.PeekToken();
      Expr IncrStep = null;
      if (token.TokenType == Token.Type.KStep)
      {
        this.ConsumeNextToken();
        IncrStep = this.ParseExpr();
        if (IncrStep == null)
          this.compilationInfo.AddErrorMessage("ExpectedExpression", this.lex.PeekToken().Location);
      }
      this.TryReadExpectedToken(Token.Type.KDo);
      BlockStmt statements = this.ReadStatementList(Token.Type.KEnd);
      this.TryReadExpectedToken(Token.Type.KEnd);
      this.TryReadExpectedToken(Token.Type.KFor);
      return new ForStmt(var, initValue, Condition, IncrStep, statements);
    }

    /// <summary>
    /// Parses `for each name in Expr do statements end for`; `for` was already consumed, so this
    /// consumes `each`.
    /// </summary>
    private Statement ReadForEachStatement()
    {
      this.ConsumeNextToken();
      Identifier localVarName = this.ReadExpectedIdentifier();
      if (localVarName == null)
        this.compilationInfo.AddErrorMessage("ExpectedIdentifier", this.lex.PeekToken().Location, new string[1]
        {
          DummyTokens.ReplaseIdent(this.lex.PeekToken().TokenType)
        });
      this.TryReadExpectedToken(Token.Type.KIn);
      Expr container = this.ParseExpr();
      if (container == null)
        this.compilationInfo.AddErrorMessage("ExpectedExpression", this.lex.PeekToken().Location);
      this.TryReadExpectedToken(Token.Type.KDo);
      BlockStmt statements = this.ReadStatementList(Token.Type.KEnd);
      this.TryReadExpectedToken(Token.Type.KEnd);
      this.TryReadExpectedToken(Token.Type.KFor);
      return new ForEachStmt(localVarName, container, statements);
    }

    /// <summary>
    /// Parses `if Cond then statements [elseif ...] [else statements]` and `end if`. An `elseif`
    /// recurses with ifNode false, so only the outermost call reads `end if`. Four skip symbols are
    /// pushed at anIndex to anIndex+3 (`end`, `elseif`, `else`, `then`). A SkipException whose Pos
    /// is below the range of a block goes to the outer frame; otherwise the stack is popped to that
    /// level and parsing continues.
    /// </summary>
    private Statement ParseIfStatement(bool ifNode)
    {
      this.ConsumeNextToken();
      Expr expr = null;
      Statement thenPart = null;
      Statement elsePart = null;
      int anIndex = this.PushSkipSym(Token.Type.KEnd);
      this.PushSkipSym(Token.Type.KElseif);
      this.PushSkipSym(Token.Type.KElse);
      this.PushSkipSym(Token.Type.KThen);
      try
      {
        try
        {
          try
          {
            expr = this.ParseExpr();
            this.TryReadExpectedToken(Token.Type.KThen);
          }
          catch (SkipException ex)
          {
            // A SkipException at `then` (Pos anIndex+3) during the condition pops `then` and moves
            // on to the then-part; a lower Pos is passed out of this block.
            if (ex.Pos < anIndex + 3)
              throw ex;
            else
              this.PopSkipSym(anIndex + 3);
          }
          thenPart = this.ReadStatementList(new Token.Type[3]{ Token.Type.KElse, Token.Type.KElseif, Token.Type.KEnd });
        }
        catch (SkipException ex)
        {
          // A SkipException at `elseif` or `else` in the then-part pops back to anIndex+1 and
          // continues with the else or elseif check below.
          if (ex.Pos < anIndex + 1)
            throw ex;
          else
            this.PopSkipSym(anIndex + 1);
        }
        Token token = this.lex.PeekToken();
        if (token.TokenType == Token.Type.KElse)
        {
          this.ConsumeNextToken();
          elsePart = this.ReadStatementList(Token.Type.KEnd);
        }
        else if (token.TokenType == Token.Type.KElseif)
          elsePart = this.ParseIfStatement(false);
      }
      catch (SkipException ex)
      {
        if (ex.Pos < anIndex)
          throw ex;
      }
      finally
      {
        // All four symbols pushed by this call are removed on every exit.
        this.PopSkipSym(anIndex);
      }
      // Only the outermost `if` reads `end if`; an `elseif` branch shares it.
      if (ifNode)
      {
        this.TryReadExpectedToken(Token.Type.KEnd);
        this.TryReadExpectedToken(Token.Type.KIf);
      }
      return new IfStmt(expr, thenPart, elsePart);
    }

    /// <summary>
    /// Entry to the expression grammar. Precedence, from loosest to tightest: `?:`, `or`/`xor`,
    /// `and`, `=`/`&lt;&gt;`, relational and `is`/`as`, `+`/`-`, `*`/`/`/`div`/`mod`, unary, then
    /// postfix. Example: `a or b and c` gives Or(a, And(b, c)). The result's range runs from the
    /// first token to lastReadToken; a null result means no expression starts here.
    /// </summary>
    private Expr ParseExpr()
    {
      FileRange fileRange1 = this.lex.PeekToken().Location;
      FileLocation fileLocation1 = fileRange1.Begin;
      Expr expr = this.ParseConditionalExpr();
      FileRange fileRange2 = this.lastReadToken.Location;
      FileLocation fileLocation2 = fileRange2.End;
      if (expr != null)
      {
        expr.Location = new FileRange(this.lastReadToken.Location.FileName, fileLocation1, fileLocation2);
        this.SetIntelliLoc(expr, expr.Location);
      }
      return expr;
    }

    /// <summary>
    /// `c ? t : f`. Both branches call ParseExpr, so a nested conditional groups to the right; a
    /// missing branch is reported as RValueRequired.
    /// </summary>
    private Expr ParseConditionalExpr()
    {
      Expr left = this.ParseConditionalOrExpr();
      Token token = this.lex.PeekToken();
      if (token.TokenType == Token.Type.Quest)
      {
        this.ConsumeNextToken();
        Expr onTrue = this.ParseExpr();
        if (onTrue == null)
          this.compilationInfo.AddErrorMessage("RValueRequired", this.lex.PeekToken().Location);
        this.TryReadExpectedToken(Token.Type.Colon);
        Expr onFalse = this.ParseExpr();
        if (onFalse == null)
          this.compilationInfo.AddErrorMessage("RValueRequired", this.lex.PeekToken().Location);
        return new TernarExpr(left, onTrue, onFalse);
      }
      else
        return left;
    }

    private Expr ParseConditionalOrExpr()
    {
      return this.ParseConditionalOrExprRest(this.ParseConditionalAndExpr());
    }

    /// <summary>
    /// Binary levels use recursion with the tree built so far as left, which groups to the left.
    /// Example: `a or b xor c` gives Xor(Or(a, b), c).
    /// </summary>
    private Expr ParseConditionalOrExprRest(Expr left)
    {
      Token token = this.lex.PeekToken();
      if (token.TokenType == Token.Type.KOr || token.TokenType == Token.Type.KXor)
      {
        this.ConsumeNextToken();
        Expr.BinaryOper prefix = Parser.ConvertToBinaryOp(token);
        Expr right = this.ParseConditionalAndExpr();
        Expr left1 = new BinarExpr(left, right, prefix, token.Location);
        return this.ParseConditionalOrExprRest(left1);
      }
      else
        return left;
    }

    private Expr ParseConditionalAndExpr()
    {
      return this.ParseConditionalAndExprRest(this.ParseEqualityExpr());
    }

    /// <summary>
    /// `and` binds tighter than `or`, since each `or` operand is a full `and` chain.
    /// </summary>
    private Expr ParseConditionalAndExprRest(Expr left)
    {
      Token token = this.lex.PeekToken();
      if (token.TokenType == Token.Type.KAnd)
      {
        this.ConsumeNextToken();
        Expr.BinaryOper prefix = Parser.ConvertToBinaryOp(token);
        Expr right = this.ParseEqualityExpr();
        Expr left1 = new BinarExpr(left, right, prefix, token.Location);
        return this.ParseConditionalAndExprRest(left1);
      }
      else
        return left;
    }

    private Expr ParseEqualityExpr()
    {
      return this.ParseEqualityExprRest(this.ParseRelationalExpr());
    }

    private Expr ParseEqualityExprRest(Expr left)
    {
      Token token = this.lex.PeekToken();
      if (token.TokenType == Token.Type.Equ || token.TokenType == Token.Type.Neq)
      {
        this.ConsumeNextToken();
        FileRange aLocation = new FileRange();
        aLocation.FileName = token.Location.FileName;
        // The range begins at the left operand, or at the operator when the left side is missing,
        // and ends at the right operand or at the next token.
        aLocation.Begin = left == null ? token.Location.Begin : left.Location.Begin;
        Expr.BinaryOper prefix = Parser.ConvertToBinaryOp(token);
        Expr right = this.ParseRelationalExpr();
        aLocation.End = right == null ? this.lex.PeekToken().Location.Begin : right.Location.End;
        Expr left1 = new BinarExpr(left, right, prefix, token.Location);
        left1.Location = aLocation;
        this.SetIntelliLoc(left1, left1.Location);
        return this.ParseEqualityExprRest(left1);
      }
      else
        return left;
    }

    private Expr ParseRelationalExpr()
    {
      return this.ParseRelationalExprRest(this.ParseAdditiveExpr());
    }

    /// <summary>
    /// For `&lt;`, `&gt;`, `&lt;=` and `&gt;=` the range starts at the operator token. `is` and
    /// `as` take a type on the right, wrapped in a TypeAccessExpr, and return at once, so nothing
    /// chains after the type.
    /// </summary>
    private Expr ParseRelationalExprRest(Expr left)
    {
      FileRange aLocation = new FileRange();
      aLocation.FileName = this.lex.PeekToken().Location.FileName;
      aLocation.Begin = this.lex.PeekToken().Location.Begin;
      Token token = this.lex.PeekToken();
      if (token.TokenType == Token.Type.GT || token.TokenType == Token.Type.Gte || (token.TokenType == Token.Type.LT || token.TokenType == Token.Type.Lte))
      {
        this.ConsumeNextToken();
        Expr.BinaryOper prefix = Parser.ConvertToBinaryOp(token);
        Expr right = this.ParseAdditiveExpr();
        Expr left1 = new BinarExpr(left, right, prefix, token.Location);
        aLocation.End = this.lex.PeekToken().Location.Begin;
        left1.Location = aLocation;
        this.SetIntelliLoc(left1, left1.Location);
        return this.ParseRelationalExprRest(left1);
      }
      else
      {
        if (token.TokenType != Token.Type.KIs && token.TokenType != Token.Type.KAs)
          return left;
        this.ConsumeNextToken();
        TypeAccessExpr typeAccessExpr = null;
        TypeDescriptor typeDescriptor = new TypeDescriptor();
        try
        {
          // The finally block builds the TypeAccessExpr even when reading the type throws, so the
          // node's range is still recorded for IntelliChain.
          typeDescriptor = this.ParseTypeDescriptor();
        }
        finally
        {
          typeAccessExpr = new TypeAccessExpr(typeDescriptor);
          aLocation.End = this.lex.PeekToken().Location.Begin;
          typeAccessExpr.Location = aLocation;
          this.SetIntelliLoc(typeAccessExpr, typeAccessExpr.Location);
        }
        Expr.BinaryOper prefix = Parser.ConvertToBinaryOp(token);
        return new BinarExpr(left, (Expr) typeAccessExpr, prefix, token.Location);
      }
    }

    private Expr ParseAdditiveExpr()
    {
      return this.ParseAdditiveExprRest(this.ParseMultiplicativeExpr());
    }

    /// <summary>
    /// Example: `a - b - c` gives Minus(Minus(a, b), c), because each new node becomes the left
    /// operand of the next call.
    /// </summary>
    private Expr ParseAdditiveExprRest(Expr left)
    {
      Token token = this.lex.PeekToken();
      if (token.TokenType == Token.Type.Plus || token.TokenType == Token.Type.Minus)
      {
        this.ConsumeNextToken();
        Expr.BinaryOper prefix = Parser.ConvertToBinaryOp(token);
        Expr right = this.ParseMultiplicativeExpr();
        Expr left1 = new BinarExpr(left, right, prefix, token.Location);
        return this.ParseAdditiveExprRest(left1);
      }
      else
        return left;
    }

    private Expr ParseMultiplicativeExpr()
    {
      return this.ParseMultiplicativeExprRest(this.ParseUnaryExpr());
    }

    /// <summary>
    /// Handles `*`, `/`, `div` and `mod`; operands are unary expressions, so `-a * b` gives
    /// Mul(Negate(a), b).
    /// </summary>
    private Expr ParseMultiplicativeExprRest(Expr left)
    {
      Token token = this.lex.PeekToken();
      if (token.TokenType == Token.Type.Mul || token.TokenType == Token.Type.Div || (token.TokenType == Token.Type.KDiv || token.TokenType == Token.Type.KMod))
      {
        this.ConsumeNextToken();
        Expr.BinaryOper prefix = Parser.ConvertToBinaryOp(token);
        Expr right = this.ParseUnaryExpr();
        Expr left1 = new BinarExpr(left, right, prefix, token.Location);
        return this.ParseMultiplicativeExprRest(left1);
      }
      else
        return left;
    }

    /// <summary>
    /// Maps an operator token to its AST operator; any token not listed gives Invalid.
    /// </summary>
    private static Expr.BinaryOper ConvertToBinaryOp(Token t)
    {
      switch (t.TokenType)
      {
        case Token.Type.KAnd:
          return Expr.BinaryOper.And;
        case Token.Type.KAs:
          return Expr.BinaryOper.As;
        case Token.Type.KDiv:
          return Expr.BinaryOper.IDiv;
        case Token.Type.KIs:
          return Expr.BinaryOper.Is;
        case Token.Type.KMod:
          return Expr.BinaryOper.IMod;
        case Token.Type.KOr:
          return Expr.BinaryOper.Or;
        case Token.Type.KXor:
          return Expr.BinaryOper.Xor;
        case Token.Type.Plus:
          return Expr.BinaryOper.Plus;
        case Token.Type.Minus:
          return Expr.BinaryOper.Minus;
        case Token.Type.Mul:
          return Expr.BinaryOper.Mul;
        case Token.Type.Div:
          return Expr.BinaryOper.Div;
        case Token.Type.Equ:
          return Expr.BinaryOper.Equ;
        case Token.Type.Neq:
          return Expr.BinaryOper.Neq;
        case Token.Type.GT:
          return Expr.BinaryOper.GT;
        case Token.Type.LT:
          return Expr.BinaryOper.LT;
        case Token.Type.Gte:
          return Expr.BinaryOper.Gte;
        case Token.Type.Lte:
          return Expr.BinaryOper.Lte;
        default:
          return Expr.BinaryOper.Invalid;
      }
    }

    /// <summary>
    /// One prefix `not`, `-` or `+` applied to a primary expression, so `-a.b` negates the whole
    /// `a.b`. With no prefix the primary expression is returned as is.
    /// </summary>
    private Expr ParseUnaryExpr()
    {
      Token token = this.lex.PeekToken();
      FileRange fileRange1 = token.Location;
      FileLocation fileLocation1 = fileRange1.Begin;
      if (token.TokenType == Token.Type.KNot)
      {
        this.ConsumeNextToken();
        Expr primaryExpr = this.ParsePrimaryExpr();
        Expr expr = new UnarExpr(primaryExpr, Expr.UnaryOP.Not);
        FileRange fileRange2 = this.lex.PeekToken().Location;
        FileLocation fileLocation2 = fileRange2.End;
        expr.Location = new FileRange(this.lex.PeekToken().Location.FileName, fileLocation1, fileLocation2);
        this.SetIntelliLoc(expr, expr.Location);
        return expr;
      }
      else if (token.TokenType == Token.Type.Minus)
      {
        this.ConsumeNextToken();
        Expr primaryExpr = this.ParsePrimaryExpr();
        Expr expr = new UnarExpr(primaryExpr, Expr.UnaryOP.Negate);
        FileRange fileRange2 = this.lex.PeekToken().Location;
        FileLocation fileLocation2 = fileRange2.End;
        expr.Location = new FileRange(this.lex.PeekToken().Location.FileName, fileLocation1, fileLocation2);
        this.SetIntelliLoc(expr, expr.Location);
        return expr;
      }
      else if (token.TokenType == Token.Type.Plus)
      {
        this.ConsumeNextToken();
        Expr primaryExpr = this.ParsePrimaryExpr();
        Expr expr = new UnarExpr(primaryExpr, Expr.UnaryOP.Plus);
        FileRange fileRange2 = this.lex.PeekToken().Location;
        FileLocation fileLocation2 = fileRange2.End;
        expr.Location = new FileRange(this.lex.PeekToken().Location.FileName, fileLocation1, fileLocation2);
        this.SetIntelliLoc(expr, expr.Location);
        return expr;
      }
      else
        return this.ParsePrimaryExpr();
    }

    /// <summary>
    /// Starts from an atom and applies postfix parts in a loop: `.member`, `[indices]` and
    /// `(arguments)`. Example: `a.b(1)[2]` gives ArrayAccess(Call(Dot(a, b), [1]), [2]).
    /// </summary>
    protected Expr ParsePrimaryExpr()
    {
      FileRange fileRange1 = this.lex.PeekToken().Location;
      FileLocation fileLocation1 = fileRange1.Begin;
      Expr primExpr = this.ParseExprAtom();
      while (true)
      {
        Token token = this.lex.PeekToken();
        // A `.` directly followed by another `.` is a range inside an array rank, so the loop
        // stops in front of it.
        if (token.TokenType == Token.Type.Dot && this.lex.PeekToken(1).TokenType != Token.Type.Dot)
        {
          this.ConsumeNextToken();
          Identifier aMemberName = this.ReadExpectedIdentifier();
          Expr expr = primExpr;
          primExpr = new DotExpr(primExpr, aMemberName);
          primExpr.Location = new FileRange(this.lex.PeekToken().Location.FileName, fileLocation1, this.lastReadToken.Location.End);
          this.SetIntelliLoc(primExpr, primExpr.Location);
          // In a dot chain, the previous DotExpr gets RValue pointing at the node that wraps it.
          // Example: for `a.b.c`, the inner `a.b` gets RValue set to the outer `(a.b).c`.
          DotExpr dotExpr = expr as DotExpr;
          if (dotExpr != null)
            dotExpr.RValue = primExpr;
        }
        else if (token.TokenType == Token.Type.LSquare)
        {
          this.ConsumeNextToken();
          // `]` is pushed as a skip symbol while the indices are read; a SkipException from an
          // outer frame is passed on, and the pushed entry is always popped.
          int anIndex = this.PushSkipSym(Token.Type.RSquare);
          try
          {
            ExprCommaList aDims = this.ParseExprCommaList(false);
            FileLocation fileLocation2 = this.lex.PeekToken().Location.End;
            this.TryReadExpectedToken(Token.Type.RSquare);
            primExpr = new ArrayAccessExpr(primExpr, aDims);
            // An index access's range runs from `[` to the end of the token in front of `]`.
            primExpr.Location = new FileRange(token.Location.FileName, token.Location.Begin, fileLocation2);
            this.SetIntelliLoc(primExpr, primExpr.Location);
          }
          catch (SkipException ex)
          {
            if (ex.Pos < anIndex)
              throw ex;
          }
          finally
          {
            this.PopSkipSym(anIndex);
          }
        }
        else
        {
          if (token.TokenType != Token.Type.LParen)
            break;
          this.ConsumeNextToken();
          // `)` is pushed as a skip symbol while the arguments are read, following the same rules
          // as for indices.
          int anIndex = this.PushSkipSym(Token.Type.RParen);
          try
          {
            ExprCommaList aSubParams = this.ParseCallParams();
            this.TryReadExpectedToken(Token.Type.RParen);
            primExpr = new CallExpr(primExpr, aSubParams);
          }
          catch (SkipException ex)
          {
            if (ex.Pos < anIndex)
              throw ex;
          }
          finally
          {
            this.PopSkipSym(anIndex);
          }
          // A call's range runs from the start of the whole primary expression to the `)`.
          primExpr.Location = new FileRange(this.lex.PeekToken().Location.FileName, fileLocation1, this.lastReadToken.Location.End);
          this.SetIntelliLoc(primExpr, primExpr.Location);
        }
      }
      return primExpr;
    }

    /// <summary>
    /// Reads an optional `var` or `out` in front of a call argument. The token is captured before
    /// it is consumed, so the second test looks at the same token and cannot match after the first
    /// one did.
    /// </summary>
    private ExprCommaList.ArgumentModifier GetArgumentModifier()
    {
      Token token = this.lex.PeekToken();
      ExprCommaList.ArgumentModifier argumentModifier = ExprCommaList.ArgumentModifier.None;
      if (token.TokenType == Token.Type.KVar)
      {
        argumentModifier = ExprCommaList.ArgumentModifier.Var;
        this.ConsumeNextToken();
      }
      if (token.TokenType == Token.Type.KOut)
      {
        argumentModifier = ExprCommaList.ArgumentModifier.Out;
        this.ConsumeNextToken();
      }
      return argumentModifier;
    }

    /// <summary>
    /// Reads at least one expression and then one more after each comma. A missing expression is
    /// reported and kept as a null entry, so positions stay aligned. For argument lists a modifier
    /// is recorded per entry, in step with the expressions.
    /// </summary>
    private ExprCommaList ParseExprCommaList(bool isArgumentList)
    {
      IList<Expr> eList = new List<Expr>();
      IList<ExprCommaList.ArgumentModifier> aArgumentModifiers = (IList<ExprCommaList.ArgumentModifier>) new List<ExprCommaList.ArgumentModifier>();
      if (isArgumentList)
        aArgumentModifiers.Add(this.GetArgumentModifier());
      Expr expr = this.ParseExpr();
      if (expr == null)
        this.compilationInfo.AddErrorMessage("ExpectedExpression", (IList<string>) null, this.lex.PeekToken().Location);
      eList.Add(expr);
      for (Token token = this.lex.PeekToken(); token.TokenType == Token.Type.Comma; token = this.lex.PeekToken())
      {
        this.ConsumeNextToken();
        if (isArgumentList)
          aArgumentModifiers.Add(this.GetArgumentModifier());
        expr = this.ParseExpr();
        if (expr == null)
          this.compilationInfo.AddErrorMessage("ExpectedExpression", (IList<string>) null, this.lex.PeekToken().Location);
        eList.Add(expr);
      }
      if (isArgumentList)
        return new ExprCommaList(eList, aArgumentModifiers);
      else
        return new ExprCommaList(eList);
    }

    /// <summary>
    /// `()` gives an empty list without consuming `)`; otherwise arguments are read with their
    /// modifiers.
    /// </summary>
    private ExprCommaList ParseCallParams()
    {
      if (this.lex.PeekToken().TokenType == Token.Type.RParen)
      {
        IList<Expr> aList = new List<Expr>();
        return new ExprCommaList(aList);
      }
      else
        return this.ParseExprCommaList(true);
    }

    /// <summary>
    /// Parses the forms after `new`: `new (array of T, [init])`, `new T(args)`, `new T[dims]`, and
    /// `new T = [init]`. A rank after the type wraps it in an array type. A `.` after the type adds
    /// the following dotted name to the type's name parts.
    /// </summary>
    private NewExpr ParseNewExp()
    {
      this.TryReadExpectedToken(Token.Type.KNew);
      Token token1 = this.lex.PeekToken();
      // Set before the `(` check so that ParseArrayType does not read a rank in the `new (array
      // ...)` form.
      this.isNew = true;
      if (token1.TokenType == Token.Type.LParen)
      {
        TypeDescriptor Type;
        try
        {
          this.ConsumeNextToken();
          // Inside `new (` the word `array` is expected; another identifier is reported but
          // parsing goes on.
          this.ReadExpectedIdentifier("array");
          Type = this.ParseArrayType();
        }
        finally
        {
          // The finally block resets the flag, so an exception does not leave later array types
          // without ranks.
          this.isNew = false;
        }
        this.ReadExpectedToken(Token.Type.Comma);
        ArrayInitializerExpr init = this.ParseArrayInit();
        this.ReadExpectedToken(Token.Type.RParen);
        return new NewExpr(Type, init);
      }
      else
      {
        this.isNew = false;
        TypeDescriptor typeDescriptor = this.ParseTypeDescriptor();
        RankSpecifier rankSpecifier = null;
        Token token2 = this.lex.PeekToken();
        if (token2.TokenType == Token.Type.LSquare)
          rankSpecifier = this.ParseArrayRank();
        if (rankSpecifier != null)
          typeDescriptor = new TypeDescriptor(new LongName(new string[1]{ "SYSTEM.ARRAY" }), rankSpecifier, typeDescriptor);
        Token token3 = this.lex.PeekToken();
        if (token3.TokenType == Token.Type.Dot)
        {
          this.ConsumeNextToken();
          List<string> stringList = typeDescriptor.Name.Names as List<string>;
          LongName longName = this.ParseLongName();
          stringList.AddRange(longName.Names);
        }
        Token token4 = this.lex.PeekToken();
        if (token4.TokenType == Token.Type.LParen)
        {
          this.ConsumeNextToken();
          ExprCommaList InitValue = this.ParseCallParams();
          this.TryReadExpectedToken(Token.Type.RParen);
          return new NewExpr(typeDescriptor, InitValue);
        }
        else if (token4.TokenType == Token.Type.Equ)
        {
          this.ConsumeNextToken();
          ArrayInitializerExpr init = this.ParseArrayInit();
          return new NewExpr(typeDescriptor, init);
        }
        else
        {
          // A bare `new T` with no rank, arguments or initializer is reported as NewExprRequires,
          // but a NewExpr with an empty argument list is still returned.
          if (rankSpecifier == null)
            this.compilationInfo.AddErrorMessage("NewExprRequires", token1.Location);
          Expr[] exprArray = new Expr[0];
          return new NewExpr(typeDescriptor, new ExprCommaList((IList<Expr>) exprArray));
        }
      }
    }

    /// <summary>
    /// Parses `[e1, e2]` or nested `[[1, 2], [3, 4]]`. The token after `[` decides the kind for the
    /// whole level: another `[` means each element is itself an initializer. The range runs from
    /// `[` to the begin of `]`.
    /// </summary>
    private ArrayInitializerExpr ParseArrayInit()
    {
      FileLocation fileLocation1 = this.lex.PeekToken().Location.Begin;
      this.ReadExpectedToken(Token.Type.LSquare);
      ExprCommaList exprCommaList = null;
      IList<ArrayInitializerExpr> arrayInitializerExprList = null;
      Token token = this.lex.PeekToken();
      bool nested = false;
      if (token.TokenType == Token.Type.LSquare)
        nested = true;
      if (!nested)
      {
        exprCommaList = this.ParseExprCommaList(false);
      }
      else
      {
        arrayInitializerExprList = new List<ArrayInitializerExpr>();
        ArrayInitializerExpr aLocation = this.ParseArrayInit();
        arrayInitializerExprList.Add(aLocation);
        for (Token Token = this.lex.PeekToken(); Token.TokenType == Token.Type.Comma; Token = this.lex.PeekToken())
        {
          this.ConsumeNextToken();
          aLocation = this.ParseArrayInit();
          arrayInitializerExprList.Add(aLocation);
        }
      }
      FileLocation fileLocation2 = this.lex.PeekToken().Location.Begin;
      this.ReadExpectedToken(Token.Type.RSquare);
      if (nested)
        return new ArrayInitializerExpr(arrayInitializerExprList, new FileRange(token.Location.FileName, fileLocation1, fileLocation2));
      else
        return new ArrayInitializerExpr(exprCommaList.EList, new FileRange(token.Location.FileName, fileLocation1, fileLocation2));
    }

    /// <summary>
    /// Parses one atom: a parenthesised expression, `inherited`, `new`, an identifier, `null` or a
    /// literal. For any other token it returns null and consumes nothing, which callers take as "no
    /// expression here".
    /// </summary>
    private Expr ParseExprAtom()
    {
      Token token = this.lex.PeekToken();
      if (token.TokenType == Token.Type.LParen)
      {
        this.ConsumeNextToken();
        Expr expr = this.ParseExpr();
        if (expr == null)
        {
          this.compilationInfo.AddErrorMessage("ExpectedExpression", token.Location);
          // RestoreSkiping throws, so an empty `()` never reaches the `)` check.
          this.RestoreSkiping();
        }
        this.TryReadExpectedToken(Token.Type.RParen);
        // A parenthesised name or member access is marked InParen; other expressions are returned
        // unmarked.
        DotExpr dotExpr = expr as DotExpr;
        if (dotExpr != null)
        {
          dotExpr.InParen = true;
          return (Expr) dotExpr;
        }
        SimpleObjExpr simpleObjExpr = expr as SimpleObjExpr;
        if (simpleObjExpr != null)
        {
          simpleObjExpr.InParen = true;
          return (Expr) simpleObjExpr;
        }
        else
          return expr;
      }
      else if (token.TokenType == Token.Type.KInherited)
      {
        FileRange fileRange1 = this.lex.PeekToken().Location;
        Expr hi = this.ParseInheritedExpr();
        FileRange fileRange2 = fileRange1;
        // The range of an `inherited` or `new` expression is just its keyword token.
        hi.Location = fileRange2;
        this.SetIntelliLoc(hi, hi.Location);
        return hi;
      }
      else if (token.TokenType == Token.Type.KNew)
      {
        FileRange fileRange1 = this.lex.PeekToken().Location;
        Expr ni = this.ParseNewExp();
        FileRange fileRange2 = fileRange1;
        ni.Location = fileRange2;
        this.SetIntelliLoc(ni, ni.Location);
        return ni;
      }
      else if (token.TokenType == Token.Type.Ident)
      {
        FileRange location = this.lex.PeekToken().Location;
        Identifier varName = this.ReadExpectedIdentifier();
        Expr expr = new SimpleObjExpr(varName);
        expr.Location = location;
        this.SetIntelliLoc(expr, expr.Location);
        return expr;
      }
      else if (token.TokenType == Token.Type.KNull)
      {
        FileRange location = this.lex.PeekToken().Location;
        this.ConsumeNextToken();
        Expr expr = new NullExpr();
        expr.Location = location;
        this.SetIntelliLoc(expr, expr.Location);
        return expr;
      }
      else if (token.TokenType == Token.Type.ValueString)
      {
        FileRange location = this.lex.PeekToken().Location;
        this.ConsumeNextToken();
        Expr expr = new StringLiter(token.ValueString);
        expr.Location = location;
        this.SetIntelliLoc(expr, expr.Location);
        return expr;
      }
      else if (token.TokenType == Token.Type.ValueInt)
      {
        FileRange location = this.lex.PeekToken().Location;
        this.ConsumeNextToken();
        // An integer literal is converted to the token's LiteralType with Convert.ChangeType
        // before it is stored.
        Expr expr = new IntLiter(Convert.ChangeType((object) token.ValueInt, token.LiteralType));
        expr.Location = location;
        this.SetIntelliLoc(expr, expr.Location);
        return expr;
      }
      else if (token.TokenType == Token.Type.ValueChar)
      {
        FileRange location = this.lex.PeekToken().Location;
        this.ConsumeNextToken();
        Expr expr = new CharLiter(token.ValueChar);
        expr.Location = location;
        this.SetIntelliLoc(expr, expr.Location);
        return expr;
      }
      else if (token.TokenType == Token.Type.ValueBool)
      {
        FileRange location = this.lex.PeekToken().Location;
        this.ConsumeNextToken();
        Expr expr = new BoolLiter(token.ValueBool);
        expr.Location = location;
        this.SetIntelliLoc(expr, expr.Location);
        return expr;
      }
      else if (token.TokenType == Token.Type.ValueDecimal)
      {
        FileRange location = this.lex.PeekToken().Location;
        this.ConsumeNextToken();
        Expr expr = new DecimalLiter(token.ValueDecimal);
        expr.Location = location;
        this.SetIntelliLoc(expr, expr.Location);
        return expr;
      }
      else
      {
        if (token.TokenType != Token.Type.ValueDouble)
          return null;
        FileRange location = this.lex.PeekToken().Location;
        this.ConsumeNextToken();
        Expr expr = new DoubleLiter(token.ValueDouble);
        expr.Location = location;
        this.SetIntelliLoc(expr, expr.Location);
        return expr;
      }
    }

    /// <summary>
    /// `inherited Name` becomes a SimpleObjExpr with IsInherited set; its range is the name's
    /// range.
    /// </summary>
    private Expr ParseInheritedExpr()
    {
      this.TryReadExpectedToken(Token.Type.KInherited);
      Identifier varName = this.ReadExpectedIdentifier();
      SimpleObjExpr simpleObjExpr = new SimpleObjExpr(varName);
      simpleObjExpr.Location = varName.Location;
      this.SetIntelliLoc(simpleObjExpr, simpleObjExpr.Location);
      simpleObjExpr.IsInherited = true;
      return (Expr) simpleObjExpr;
    }

    /// <summary>
    /// Outside IntelisenceMode a keyword is accepted and turned into an identifier; any other wrong
    /// token is reported and recovery starts.
    /// </summary>
    private Identifier ReadExpectedIdentifier()
    {
      Token token = this.TryReadExpectedToken(Token.Type.Ident);
      return new Identifier(token.ValueString, token.OriginalValue, token.Location);
    }

    /// <summary>
    /// The identifier is read in any case, and a mismatch with expected, ignoring case, is only
    /// reported. Example: "array" accepts `Array` and `ARRAY`.
    /// </summary>
    private Identifier ReadExpectedIdentifier(string expected)
    {
      Identifier aId = this.ReadExpectedIdentifier();
      if (string.Compare(aId.Text.ToUpper(CultureInfo.CurrentCulture), expected, true, CultureInfo.CurrentCulture) != 0)
        this.compilationInfo.AddErrorMessage("ExpectedId", aId.Location, new string[1]
        {
          expected
        });
      return aId;
    }

    /// <summary>
    /// Reads one token and records it as lastReadToken, which later range ends depend on.
    /// </summary>
    private void ConsumeNextToken()
    {
      this.lastReadToken = this.lex.ReadNextToken();
    }

    /// <summary>
    /// Peeks, and on a match reads the token and returns it. On a mismatch it either accepts a
    /// keyword as an identifier (outside IntelisenceMode) or reports the error and starts recovery,
    /// which throws; so a normal return always means success.
    /// </summary>
    private Token TryReadExpectedToken(Token.Type expectedType)
    {
      Token Token = this.lex.PeekToken();
      if (Token.TokenType != expectedType)
      {
        List<string> aParams = new List<string>();
        aParams.Add(DummyTokens.ReplaseIdent(expectedType));
        if (expectedType == Token.Type.Ident)
        {
          if (Token.IsKeyword() && !this.IntelisenceMode)
          {
            Token ident = Token.AsIdent();
            this.lastReadToken = ident;
            this.lex.ReadNextToken();
            return ident;
          }
          else
            this.compilationInfo.AddErrorMessage("ExpectedIdentifier", Token.Location, new string[1]
            {
              DummyTokens.ReplaseIdent(this.lex.PeekToken().TokenType)
            });
        }
        else
          this.compilationInfo.AddErrorMessage("ExpectedToken", (IList<string>) aParams, Token.Location);
        this.RestoreSkiping();
      }
      this.lastReadToken = this.lex.ReadNextToken();
      return Token;
    }

    /// <summary>
    /// Reads the current token and checks the next one without reading it.
    /// </summary>
    private Token ConsumeAndPeekExpectedToken(Token.Type expectedType)
    {
      this.ConsumeNextToken();
      return this.PeekExpectedToken(expectedType);
    }

    /// <summary>
    /// Unlike TryReadExpectedToken, the token is consumed before it is checked, so a wrong token is
    /// gone before the error is reported.
    /// </summary>
    private Token ReadExpectedToken(Token.Type expectedType)
    {
      this.ConsumeNextToken();
      if (this.lastReadToken.TokenType != expectedType)
        return this.CheckTokenAndRestore(expectedType, this.lastReadToken);
      else
        return this.lastReadToken;
    }

    /// <summary>
    /// An Error token gives a dummy token of the expected type with no message. Any other mismatch
    /// is reported and starts recovery, which throws, so the return is reached only for a match.
    /// </summary>
    private Token CheckTokenAndRestore(Token.Type expectedType, Token t)
    {
      if (t.TokenType != expectedType || t.TokenType == Token.Type.Error)
      {
        if (t.TokenType == Token.Type.Error)
          return DummyTokens.ReplaseError(expectedType);
        if (expectedType == Token.Type.Ident)
        {
          this.compilationInfo.AddErrorMessage("ExpectedIdentifier", t.Location, new string[1]
          {
            DummyTokens.ReplaseIdent(t.TokenType)
          });
          this.RestoreSkiping();
        }
        else
        {
          List<string> aParams = new List<string>();
          aParams.Add(DummyTokens.ReplaseIdent(expectedType));
          this.compilationInfo.AddErrorMessage("ExpectedToken", (IList<string>) aParams, t.Location);
          this.RestoreSkiping();
        }
      }
      return t;
    }

    /// <summary>
    /// Checks the token in front without consuming it.
    /// </summary>
    private Token PeekExpectedToken(Token.Type expectedType)
    {
      return this.CheckTokenAndRestore(expectedType, this.lex.PeekToken());
    }

    /// <summary>
    /// Compares the token in front with type, first replacing an Error token with
    /// DummyTokens.ReplaseError(type). Any peek at an `end`, whatever type is asked for, also
    /// updates LastEndLocation.
    /// </summary>
    private bool MatchTokenType(Token.Type type)
    {
      Token Token = this.lex.PeekToken();
      if (Token.TokenType == Token.Type.Error)
        Token = DummyTokens.ReplaseError(type);
      if (Token.TokenType == Token.Type.KEnd)
        this.LastEndLocation = Token.Location;
      return Token.TokenType == type;
    }

    /// <summary>
    /// Returns the index of the new entry; callers keep it to pop back to this level later.
    /// </summary>
    private int PushSkipSym(Token.Type t)
    {
      this.skipSet.Add(t);
      return this.skipSet.Count - 1;
    }

    /// <summary>
    /// Removes every entry at Pos and above and returns how many remain; a Pos outside the stack
    /// changes nothing and gives 0. Example: on [end, elseif, else, then], Pos 1 leaves [end] and
    /// returns 1.
    /// </summary>
    private int PopSkipSym(int Pos)
    {
      int remaining = 0;
      if (Pos >= 0 && Pos < this.skipSet.Count)
      {
        for (int index = this.skipSet.Count - 1; index >= Pos; --index)
          this.skipSet.RemoveAt(index);
        remaining = this.skipSet.Count;
      }
      return remaining;
    }

    /// <summary>
    /// Recovery levels, used by RestoreSkiping. GlobalState stops only at global starters and `;`;
    /// NamespaceState adds namespace starters and `end`; ClassState and MethodState add member
    /// keywords; StatementState adds statement keywords and also consumes the `;` it stops at.
    /// </summary>
    private enum RestoreStates
    {
      GlobalState,
      NamespaceState,
      ClassState,
      MethodState,
      StatementState,
    }
  }
}
