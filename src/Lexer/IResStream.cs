/*
 * Pairs a name with a binary Stream, which is exposed through the Reader property.
 */
using System.IO;

namespace Dorlalix.Fore.Lexer
{
    public interface IResStream
    {
        Stream Reader { get; }
        string Name { get; }
    }
}
