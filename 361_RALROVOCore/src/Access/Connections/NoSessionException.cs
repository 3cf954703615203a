using System;
using System.Runtime.Serialization;

namespace RALROVO.Core.Access.Connections
{
    /// <summary>
    /// Thrown, if session does not exist. Caused in ConnectedClients.cs class FindClientConnection, RemoveExpiredConnectionsAndGetProlonged_ReqLock method.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class NoSessionException : Exception
    {
        public NoSessionException() { }

        public NoSessionException(string message)
            : base(message) { }

        public NoSessionException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>
        /// Deserialization constructor needed for [Serializable] exceptions that cross an AppDomain
        /// or remoting boundary.
        /// </summary>
        protected NoSessionException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
