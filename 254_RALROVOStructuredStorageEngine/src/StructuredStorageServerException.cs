/*
 * Server-side exception that carries a result code. When no message is given, the text comes from
 * StructuredStorageResultCodeHelper.CodeToMessage, and ErrorCodeWasConvertedToMessage records this
 * so the log builder does not print the code twice.
 */
using RALROVO.StructuredStorage.Shared;
using System;

namespace RALROVO.StructuredStorage.Engine
{
    public class StructuredStorageServerException : Exception
    {
        public readonly StructuredStorageResultCode ErrorCode;
        public readonly bool ErrorCodeWasConvertedToMessage;

        public StructuredStorageServerException(string message) : this(null, StructuredStorageResultCode.Error, message) { }
        public StructuredStorageServerException(StructuredStorageResultCode errorCode, string message = null) : this(null, errorCode, message) { }
        public StructuredStorageServerException(Exception innerException, StructuredStorageResultCode errorCode, string message = null)
             : base(string.IsNullOrWhiteSpace(message) ? StructuredStorageResultCodeHelper.CodeToMessage(errorCode) : message, innerException)
        {
            ErrorCode = errorCode;
            ErrorCodeWasConvertedToMessage = string.IsNullOrWhiteSpace(message);
        }

        public StructuredStorageServerException Forward(string higherLevelMessage)
        {
            if (string.IsNullOrWhiteSpace(higherLevelMessage))
                return this;

            // Keeps the code and inner exception but prefixes the message; because the new message
            // is non-empty, the result has ErrorCodeWasConvertedToMessage set to false, and a
            // blank prefix returns this same instance.
            return new StructuredStorageServerException(InnerException, ErrorCode, $"{higherLevelMessage} {Message}");
        }
    }
}
