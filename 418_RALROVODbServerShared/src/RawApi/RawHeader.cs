/*
 * Reads and writes the payload header, which is the mdbdata heading with a version key-value pair.
 * RawPayload handles it before any body.
 */
using System.Diagnostics.CodeAnalysis;

// ReSharper disable once CheckNamespace
namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Represents an abstraction for header in a raw payload.
/// </summary>
[SuppressMessage("MoreDesign", "CA1724: Type names should not match namespaces", Justification = "Not relevant.")]
public record RawHeader
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RawHeader"/> class.
    /// </summary>
    public RawHeader()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RawHeader"/> class.
    /// </summary>
    /// <param name="version">Schema version.</param>
    public RawHeader(string? version)
    {
        // RawPayload uses version "1" by default.
        Version = version;
    }

    /// <summary>
    /// Gets or sets the schema version.
    /// </summary>
    public string? Version { get; set; }

    /// <summary>
    /// Writes the header to the raw payload.
    /// </summary>
    /// <param name="cx">Raw write context.</param>
    public void WriteTo(WriteContext cx)
    {
        // The blank line after the pairs ends the key-value block, because EnumerateKvps stops at
        // an empty line.
        cx.WriteHeading("mdbdata");
        cx.WriteKeyValue("version", Version);
        cx.Write('\n');
    }

    /// <summary>
    /// Reads/parses the header of raw payload.
    /// </summary>
    /// <param name="cx">Raw read context.</param>
    public void ReadFrom(ReadContext cx)
    {
        // Any lines before the first heading are skipped, but the first heading found must be
        // mdbdata. Input with no heading at all throws.
        if (cx.ReadUntilHeading(out var heading))
        {
            if (heading != "mdbdata")
            {
                throw new DeserializationException("First header must be mdbdata");
            }
        }
        else
        {
            throw new DeserializationException("Failed to find mdbdata header");
        }

        // Keys other than version are ignored without a warning, unlike body metadata.
        foreach (var kvp in cx.EnumerateKvps())
        {
            var key = kvp.Item1;
            var value = kvp.Item2;
            if (key == "version")
            {
                Version = value;
            }
        }
    }
}
