/*
 * Defines shared constants and enums for the raw format: the comment and line-break characters,
 * error codes for serialization and deserialization, value types and transport compression
 * choices.
 */
namespace RALROVO.Db.Server.Shared.RawApi;

internal static class Constants
{
    public const char Comment = '#';

    public const char NewLine = '\n';
    public const char CompatibilityCR = '\r';
    /// <summary>
    /// NewLineChar and CompatibilityCRChar are aliases that hold the same values as NewLine and
    /// CompatibilityCR.
    /// </summary>
    public const char NewLineChar = NewLine;
    public const char CompatibilityCRChar = CompatibilityCR;
}

public enum SerializationErrorCode
{
    /// <summary>
    /// Unknown is zero, so a default-initialized field of this enum holds it.
    /// </summary>
    Unknown = 0,

    IllegalKey = 1,
    IllegalValue = 2
}

public enum DeserializationErrorCode
{
    Unknown = 0,
    Other = 1,

    MissingKey = 2,
    MissingProperty = 3,
    MissingHeader = 4,

    InvalidValue = 5
}

public enum RawValueType
{
    /// <summary>
    /// Undefined is zero, so a default-initialized RawValueType holds it.
    /// </summary>
    Undefined = 0,
    String = 1,
    Long = 2,
    Double = 3,
    DateTime = 4,
    Bool = 5,
    Blob = 6
}

public enum TransportCompression
{
    NoCompression,
    Deflate
}
