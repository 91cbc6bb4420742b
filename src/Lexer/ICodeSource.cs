/*
 * Pairs a source's TextReader with a name that identifies it.
 */
using System.IO;

namespace Dorlalix.Fore.Lexer
{
    public interface ICodeSource
    {
        TextReader Reader { get; }
        string Name { get; }
    }
}
