/*
 * Describes a request for time series values, carried as the metadata of a raw body: a time range,
 * how returned timestamps are formatted, and page sizes and offsets for both values and series.
 * RawMetadata.ReadFrom hands each metadata key to AssignMetadataValue, which parses the fields it
 * knows and passes the rest to the base class. WriteTo emits the same keys after the base keys.
 * RawPayload.CreateWriteContext reads TimeFormat from each request body to choose how that body's
 * timestamps are written.
 */
#nullable disable

using System;

// ReSharper disable once CheckNamespace, IdentifierTypo
namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Represents a raw get data request.
/// </summary>
public class GetDataRequest : RawMetadata
{
    /// <summary>
    /// Gets or sets the get data mode used.
    /// </summary>
    public GetMode Mode { get; set; } = GetMode.Full;

    /// <summary>
    /// Gets or sets the time format used for getting data.
    /// </summary>
    public GetTimeFormat TimeFormat { get; set; } = GetTimeFormat.Iso;

    /// <summary>
    /// Gets or sets the from date for which data is requested for.
    /// </summary>
    public DateTime From { get; set; } = default;

    /// <summary>
    /// Gets or sets the to date for which data is requested for.
    /// </summary>
    public DateTime To { get; set; } = default;

    /// <summary>
    /// Gets or sets the count of values requested.
    /// </summary>
    /// <remarks>
    /// This value is used to configure page size when requests are
    /// processed in a paginated manner.
    /// </remarks>
    public long ValueCount { get; set; } = 0;

    /// <summary>
    /// Gets or sets the count of values to skip for subsequent requests.
    /// </summary>
    public long ValueOffset { get; set; } = 0;

    /// <summary>
    /// Gets or sets the count of time series requested.
    /// </summary>
    public long VariableCount { get; set; }

    /// <summary>
    /// Gets or sets the count of time series to skip for subsequent requests.
    /// </summary>
    public long VariableOffset { get; set; }

    /// <summary>
    /// Represents the landing format of timestamps in a raw data response.
    /// </summary>
    public enum GetTimeFormat
    {
        /// <summary>
        /// Respond in ISO format.
        /// </summary>
        /// <example><![CDATA[2024-05-05T15:22:36.018Z]]></example>
        Iso,

        /// <summary>
        /// Respond in epoch format.
        /// </summary>
        /// <example>1657175883.018</example>
        Epoch,
    }

    /// <summary>
    /// Represents modes of paginated retrieval.
    /// </summary>
    public enum GetMode
    {
        /// <summary>
        /// All time series are fetched within given time range.
        /// </summary>
        Full,

        /// <summary>
        /// Only records between the first and last requested records are fetched.
        /// </summary>
        Compressed,
    }

    internal override void WriteTo(WriteContext cx)
    {
        // Base keys such as credentials are written first, so they lead the metadata block.
        base.WriteTo(cx);
        // The mode is written under get_mode, while reading accepts both mode and get_mode, so
        // either spelling ends up in Mode.
        cx.WriteKeyValue("get_mode", Mode);
        cx.WriteKeyValue("time_format", TimeFormat);
        cx.WriteKeyValue("from", From);
        cx.WriteKeyValue("to", To);
        cx.WriteKeyValue("value_count", ValueCount);
        cx.WriteKeyValue("value_offset", ValueOffset);
        cx.WriteKeyValue("variable_count", VariableCount);
        cx.WriteKeyValue("variable_offset", VariableOffset);
    }

    internal override void AssignMetadataValue(string key, string value, ReadContext cx)
    {
        // Both spellings set Mode. Enum names match case-insensitively, so "compressed" yields
        // GetMode.Compressed, and an unknown name throws DeserializationException with
        // InvalidValue.
        if (key == "mode" || key == "get_mode")
        {
            Mode = Helper.ReadEnum<GetMode>(value, key);
        }
        else if (key == "time_format")
        {
            TimeFormat = Helper.ReadEnum<GetTimeFormat>(value, key);
        }
        else if (key == "from")
        {
            // A value containing '-' is parsed as an ISO date and any other value as epoch
            // seconds; both paths give a UTC DateTime.
            From = Helper.ReadDateTime(value);
        }
        else if (key == "to")
        {
            To = Helper.ReadDateTime(value);
        }
        else if (key == "value_count")
        {
            // The count is parsed with the invariant culture. A non-numeric or out-of-range count
            // throws from long.Parse instead of producing a warning.
            ValueCount = Helper.ReadLong(value);
        }
        else if (key == "value_offset")
        {
            ValueOffset = Helper.ReadLong(value);
        }
        else if (key == "variable_count")
        {
            VariableCount = Helper.ReadLong(value);
        }
        else if (key == "variable_offset")
        {
            VariableOffset = Helper.ReadLong(value);
        }
        else
        {
            // Unhandled keys fall through to the base class, which reads credentials and records a
            // warning for anything else.
            base.AssignMetadataValue(key, value, cx);
        }
    }
}
