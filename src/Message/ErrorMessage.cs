/*
 * Two concrete compiler messages that share the code, location and parameters held by
 * AbstractMessage and differ only in the MessageType they report. Each one hands itself to a
 * message visitor through Accept, so the visitor's overload for its own type is chosen.
 */
using System.Collections.Generic;

namespace Dorlalix.Fore.Message
{
    public class ErrorMessage : AbstractMessage
    {
        public ErrorMessage() : base()
        {
        }
        public ErrorMessage(string messageCode, FileRange relatedLocation, IList<string> messageParams)
            : base(messageCode, relatedLocation, messageParams)
        {
        }
        public ErrorMessage(string messageCode, FileRange relatedLocation)
            : base(messageCode, relatedLocation)
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.Error; }
        }

        /// <summary>
        /// A null visitor is ignored rather than causing an exception.
        /// </summary>
        public override void Accept(IMessageVisitor visitor)
        {
            if (visitor != null)
            {
                visitor.Visit(this);
            }
        }
    }

    public class WarningMessage : AbstractMessage
    {
        /// <summary>
        /// Stays 0 unless it is set afterwards, because no constructor takes a level.
        /// </summary>
        private int warningLevel;

        public WarningMessage() : base()
        {
        }
        public WarningMessage(string messageCode, FileRange relatedLocation, IList<string> messageParams)
            : base(messageCode, relatedLocation, messageParams)
        {
        }
        public WarningMessage(string messageCode, FileRange relatedLocation)
            : base(messageCode, relatedLocation)
        {
        }

        public override MessageType MessageType
        {
            get { return MessageType.Warning; }
        }

        /// <summary>
        /// Gets and sets message warning level
        /// </summary>
        public int WarningLevel
        {
            get { return warningLevel; }
            set { warningLevel = value; }
        }

        /// <summary>
        /// Uses the same null rule as ErrorMessage.Accept, dispatching to the visitor's
        /// WarningMessage overload.
        /// </summary>
        public override void Accept(IMessageVisitor visitor)
        {
            if (visitor != null)
            {
                visitor.Visit(this);
            }
        }
    }
}
