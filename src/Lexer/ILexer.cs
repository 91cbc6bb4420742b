/*
 * Gives tokens through two peek forms, one taking an int, and a read of the next token.
 */
namespace Dorlalix.Fore.Lexer
{
    public interface ILexer
    {
        Token PeekToken();

        Token PeekToken(int look);

        Token ReadNextToken();

    }
}
