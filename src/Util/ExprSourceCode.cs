/*
 * Supplies a string expression to the lexer as an ICodeSource with a fixed name.
 */
using System.IO;

using Dorlalix.Fore.Lexer;

namespace Dorlalix.Fore.Util
{
    /// <summary>
    /// Источник исходного кода для выражения окна Watch.
    /// </summary>
    class ExprSourceCode : ICodeSource
    {
        TextReader reader;

        public ExprSourceCode(string expr)
        {
            // The reader is created once, so its text can be read through only once. A null expr
            // makes StringReader throw.
            reader = new StringReader(expr);
        }

        public string Name
        {
            get { return "WatchExprCodeSource"; }
        }

        public TextReader Reader
        {
            get { return reader; }
        }
    }
}
