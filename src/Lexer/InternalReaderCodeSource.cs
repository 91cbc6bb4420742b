/*
 * Code source backed by a TextReader passed in at construction; Reader returns that same instance,
 * which is neither opened nor closed here.
 */
using System.IO;

namespace Dorlalix.Fore.Lexer
{
    public class InternalReaderCodeSource : AbstractCodeSource
    {
        private TextReader stream;

        public override TextReader Reader
        {
            get { return stream; }
        }

        public InternalReaderCodeSource(string name, TextReader stream)
            :base(name)
        {
            this.stream = stream;
        }
    }
}
