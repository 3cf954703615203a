/*
 * Signals that a requested connection id is not registered or has already expired; the connection
 * registry raises it when a lookup or prolongation of a session fails.
 */
namespace RALROVO.Core.Access.Connections
{
    using System;

    /// <summary>
    /// No session with the specified ID is registered.
    /// </summary>
    [Obsolete]
    [Serializable()]
    public class NoSessionException : Exception
    {
        public NoSessionException()
        {
        }

        public NoSessionException(string message) : base(message)
        {
        }

        public NoSessionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that pairs with the Serializable attribute, so the exception
        /// can be rebuilt from stream data.
        /// </summary>
        protected NoSessionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
