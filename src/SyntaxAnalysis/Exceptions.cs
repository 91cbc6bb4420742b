/*
 * Declares the exception types the syntax analyzer uses. Eight of them derive from
 * ReadExpectedFailedException, so one catch of that base type receives any of them. SkipException
 * derives directly from Exception and escapes such a catch. Every class is marked Serializable and
 * offers the same four constructors: none, a message, a message with an inner exception, and the
 * protected one used to deserialize.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Dorlalix.Fore.SyntaxAnalysis
{
    /// <summary>
    /// Common base of the restore, end-of-file, semicolon and begin/end exceptions. In a try with
    /// several catch clauses, a catch for any derived type has to come before a catch for this
    /// type, or C# rejects it as unreachable.
    /// </summary>
    [Serializable]
    public class ReadExpectedFailedException : Exception
    {
        public ReadExpectedFailedException()
            : base()
        {
        }

        public ReadExpectedFailedException(string message)
            : base(message)
        {
        }

        public ReadExpectedFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Called by the runtime serializer rather than by code. It restores only the state of
        /// Exception, which is all these classes carry.
        /// </summary>
        protected ReadExpectedFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The four Restore exceptions differ only in their type, so a handler tells them apart by
    /// which catch clause matches, not by any property.
    /// </summary>
    [Serializable]
    public class RestoreNamespaceException : ReadExpectedFailedException
    {
        public RestoreNamespaceException()
            : base()
        {
        }

        public RestoreNamespaceException(string message)
            : base(message)
        {
        }

        public RestoreNamespaceException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected RestoreNamespaceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class RestoreClassException : ReadExpectedFailedException
    {
        public RestoreClassException()
            : base()
        {
        }

        public RestoreClassException(string message)
            : base(message)
        {
        }

        public RestoreClassException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected RestoreClassException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class RestoreGlobalException : ReadExpectedFailedException
    {
        public RestoreGlobalException()
            : base()
        {
        }

        public RestoreGlobalException(string message)
            : base(message)
        {
        }

        public RestoreGlobalException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected RestoreGlobalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class RestoreStatementException : ReadExpectedFailedException
    {
        public RestoreStatementException()
            : base()
        {
        }

        public RestoreStatementException(string message)
            : base(message)
        {
        }

        public RestoreStatementException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected RestoreStatementException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Like its siblings, it carries no data beyond the message and inner exception it was built
    /// with.
    /// </summary>
    [Serializable]
    public class EofException : ReadExpectedFailedException
    {
        public EofException()
            : base()
        {
        }

        public EofException(string message)
            : base(message)
        {
        }

        public EofException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected EofException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class SemiException : ReadExpectedFailedException
    {
        public SemiException()
            : base()
        {
        }

        public SemiException(string message)
            : base(message)
        {
        }

        public SemiException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected SemiException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class FoundBeginException : ReadExpectedFailedException
    {
        public FoundBeginException()
            : base()
        {
        }

        public FoundBeginException(string message)
            : base(message)
        {
        }

        public FoundBeginException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected FoundBeginException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class FoundEndException : ReadExpectedFailedException
    {
        public FoundEndException()
            : base()
        {
        }

        public FoundEndException(string message)
            : base(message)
        {
        }

        public FoundEndException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected FoundEndException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Not part of the ReadExpectedFailedException family, so a catch of that base type lets it
    /// propagate. It is caught only by its own type or by Exception.
    /// </summary>
    [Serializable]
    public class SkipException : Exception
    {
        /// <summary>
        /// -1 means no position was recorded. No constructor takes a position, so the field stays
        /// -1 until it is assigned directly.
        /// </summary>
        public int Pos = -1; // Позиция, которую не смогли распарсить.

        public SkipException()
            : base()
        {
        }

        public SkipException(string message)
            : base(message)
        {
        }

        public SkipException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Restores only the message and inner exception. Pos is not read here, so a deserialized
        /// instance holds its initial -1.
        /// </summary>
        protected SkipException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
