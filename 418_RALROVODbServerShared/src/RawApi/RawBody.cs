/*
 * Represents one body of a payload: a metadata block followed by an optional list of records.
 */
#nullable disable

namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Represents an abstraction representing one body of <see cref="RawPayload"/>.
/// </summary>
public class RawBody
{
    /// <summary>
    /// Gets or sets metadata.
    /// </summary>
    public RawMetadata Metadata { get; set; }

    /// <summary>
    /// Gets or sets data.
    /// </summary>
    public RawData Data { get; set; } = null;

    internal void ReadFrom<TMetadata>(ReadContext cx)
        where TMetadata : RawMetadata, new()
    {
        // The caller chooses the metadata type, so every body of a payload is read as the same
        // TMetadata. The data section is always created, even when it is empty.
        Metadata = new TMetadata();
        Metadata.ReadFrom(cx);
        Data = new RawData();
        Data.ReadFrom(cx);
    }

    internal void WriteTo(WriteContext cx)
    {
        cx.WriteHeading("data");
        Metadata.WriteTo(cx);
        cx.Write('\n');
        Data?.WriteTo(cx);
    }
}
