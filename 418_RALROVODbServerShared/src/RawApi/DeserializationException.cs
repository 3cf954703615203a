/*
 * Carries a parse failure from the raw payload readers, optionally tagged with a
 * DeserializationErrorCode that is also put in front of the message.
 */
using System;
// ReSharper disable once CheckNamespace, IdentifierTypo
// Ignore Spelling: Srz

namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Represents an exception while deserialization.
/// </summary>
public class DeserializationException : Exception
{
    /// <summary>
    /// Gets the error code for deserialization exception.
    /// </summary>
    public DeserializationErrorCode ErrorCode { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeserializationException"/> class.
    /// </summary>
    public DeserializationException(DeserializationErrorCode errorCode, string message) : base($"{errorCode} - {message}")
    {
        // The message is the code followed by the text; for example, InvalidValue with "from"
        // gives "InvalidValue - from". The message-only constructor leaves ErrorCode at its
        // default.
        ErrorCode = errorCode;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeserializationException"/> class.
    /// </summary>
    public DeserializationException(string message) : base(message)
    {
    }
}
