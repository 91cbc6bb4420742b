/*
 * Prints compiler messages to the console, one line per message, with text looked up in the
 * Messages resources. Each Visit overload ignores null and builds a line from a label, the message
 * location and the localized text for the message code. It then writes the line, filling
 * placeholders from the message parameters when there are any. Info messages and warnings share
 * the WARN label; errors use ERROR.
 */
using System.Resources;
using System.Linq;

namespace Dorlalix.Fore.Message
{
    /// <summary>
    /// Posetitel kontrolera soobshčeniy
    /// Implements the <see cref="Dorlalix.Fore.Message.IMessageVisitor" />
    /// </summary>
    public class ConsoleOutputVisitor : IMessageVisitor
    {
        /// <summary>
        /// The RESX reader
        /// </summary>
        private ResourceManager resxReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleOutputVisitor"/> class.
        /// </summary>
        public ConsoleOutputVisitor()
        {
            // Strings are looked up by base name in the assembly that defines Messages; a missing
            // key makes GetString return null, which concatenates as an empty string.
            resxReader = new ResourceManager(
                    "Dorlalix.Fore.Message.Messages",
                    typeof(Messages).Assembly);
        }

        /// <summary>
        /// Посетить информационое сообщение.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public void Visit(InfoMessage message)
        {
            if (message == null)
            {
                return;
            }

            // A message with code X yields "<text for WARN>: <location>: <text for X>".
            string resultStr = resxReader.GetString("WARN") + ": "
                + message.RelatedLocation.ToString() + ": "
                + resxReader.GetString(message.MessageCode);

            // With parameters the whole line, location included, is used as a composite format
            // string, so text "Name {0} unknown" with parameter "x" prints "Name x unknown";
            // without parameters the line is printed literally.
            if (message.MessageParams != null)
            {
                System.Console.WriteLine(resultStr, message.MessageParams.ToArray());
            }
            else
            {
                System.Console.WriteLine(resultStr);
            }
        }

        /// <summary>
        /// Посетить сообщение об ошибке.
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void Visit(ErrorMessage message)
        {
            if (message == null)
            {
                return;
            }

            // Same layout as the other overloads, under the ERROR label.
            string resultStr = resxReader.GetString("ERROR") + ": "
                + message.RelatedLocation.ToString() + ": "
                + resxReader.GetString(message.MessageCode);

            if (message.MessageParams != null)
            {
                System.Console.WriteLine(resultStr, message.MessageParams.ToArray());
            }
            else
            {
                System.Console.WriteLine(resultStr);
            }
        }

        /// <summary>
        /// Посетить предупреждение.
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void Visit(WarningMessage message)
        {
            if (message == null)
            {
                return;
            }
            // Same layout as info messages, also under the WARN label.
            string resultStr = resxReader.GetString("WARN") + ": "
                + message.RelatedLocation.ToString() + ": "
                + resxReader.GetString(message.MessageCode);

            if (message.MessageParams != null)
            {
                System.Console.WriteLine(resultStr, message.MessageParams.ToArray());
            }
            else
            {
                System.Console.WriteLine(resultStr);
            }
        }
    }
}
