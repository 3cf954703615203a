/*
 * ApplicationException subclass that only forwards to the base constructors; the protected
 * SerializationInfo constructor lets the [Serializable] type be rebuilt during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.Core.Persistence.Serialization
{
    [Serializable]
    public class RalrovoSerializationException : ApplicationException
    {
        public RalrovoSerializationException() : base()
        {
        }

        public RalrovoSerializationException(string message) : base(message)
        {
        }

        public RalrovoSerializationException(string message, Exception inner) : base (message, inner)
        {
            
        }

        protected RalrovoSerializationException (SerializationInfo info, StreamingContext context) : base(info, context)
        {
            
        }
    }
}
