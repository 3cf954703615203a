/*
 * Base class of every metadata block. ReadFrom feeds each key-value pair of the block to the
 * virtual AssignMetadataValue, where subclasses take their own keys and pass the rest down to this
 * class.
 */
#nullable disable

using System.Diagnostics.CodeAnalysis;

// ReSharper disable once CheckNamespace
namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Represents an abstraction for metadata in a raw body.
/// </summary>
[SuppressMessage("MoreDesign", "CA1056: URI-like properties should not be strings", Justification = "Low priority")]
public abstract class RawMetadata
{
    /// <summary>
    /// Gets or sets credentials in metadata.
    /// </summary>
    public RawKeys Credentials { get; set; }

    internal virtual void ReadFrom(ReadContext cx)
    {
        foreach (var kvp in cx.EnumerateKvps())
        {
            var key = kvp.Item1;
            var value = kvp.Item2;
            AssignMetadataValue(key, value, cx);
        }
    }

    internal virtual void AssignMetadataValue(string key, string value, ReadContext cx)
    {
        if (key == "credentials")
        {
            // Credentials use the same key=value list syntax as record keys.
            Credentials = Helper.ReadKeys(value);
        }
        else
        {
            // Unknown keys don't stop parsing. CurrentLine here is the zero-based index of the
            // offending line.
            cx.Warnings.Add($"Invalid key '{key}' at line {cx.CurrentLine}");
        }
    }

    internal virtual void WriteTo(WriteContext cx)
    {
        cx.WriteKeyValue("credentials", Credentials);
    }
}
