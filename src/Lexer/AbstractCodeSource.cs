/*
 * Base for code sources: it keeps the name given at construction, which is read-only afterwards,
 * and leaves supplying the TextReader to subclasses.
 */
using System.IO;

namespace Dorlalix.Fore.Lexer
{
    public abstract class AbstractCodeSource : ICodeSource
    {
        #region Поля
        private string name;
        #endregion

        #region ICodeSource Members
        public string Name
        {
            get { return name; }
        }

        public abstract TextReader Reader { get; }
        #endregion

        protected AbstractCodeSource(string name)
        {
           this.name = name;
        }
    }
}
