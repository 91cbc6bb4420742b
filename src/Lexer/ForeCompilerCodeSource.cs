/*
 * Code source that only passes its name and reader to InternalReaderCodeSource.
 */
using System.IO;

namespace Dorlalix.Fore.Lexer
{
    public sealed class ForeCompilerCodeSource : InternalReaderCodeSource
    {
        public ForeCompilerCodeSource(string name, TextReader stream)
            : base(name, stream)
        {}
    }
}
