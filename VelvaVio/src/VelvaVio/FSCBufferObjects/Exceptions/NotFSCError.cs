/*
 * Exception subclass marked serializable, offering the usual constructors: none, a message, a
 * message with an inner exception, and the serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace VelvaVio.FSCBufferObjects.Exceptions
{
    [Serializable]
    internal class NotFSCError : Exception
    {
        public NotFSCError()
        {
        }

        public NotFSCError(string message) : base(message)
        {
        }

        public NotFSCError(string message, Exception inner) : base(message, inner)
        {
        }

        protected NotFSCError(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
