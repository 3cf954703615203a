/*
 * Exception for serialization failures that carries a SerializationErrorCode alongside the
 * message, so handlers can branch on the code.
 */
using System;

namespace RALROVO.Db.Server.Shared.RawApi
{
    public class SerializationException : Exception
    {
        public SerializationErrorCode ErrorCode { get; }

        public SerializationException(SerializationErrorCode errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
