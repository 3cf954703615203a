/*
 * Holds the metadata answered to a ping: the service's application ID and the transport
 * compression it uses. They are read from and written as the application_id and compression keys,
 * after the base keys.
 */
#nullable disable

// ReSharper disable once CheckNamespace
namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Represents a raw ping response.
/// </summary>
public class PingResponse : RawMetadata
{
    /// <summary>
    /// Gets or sets the application ID of the service.
    /// </summary>
    public string ApplicationId { get; set; }

    /// <summary>
    /// Gets or sets the compression type used by the application for all communication with client.
    /// </summary>
    public TransportCompression? Compression { get; set; }

    internal override void WriteTo(WriteContext cx)
    {
        base.WriteTo(cx);
        cx.WriteKeyValue("application_id", ApplicationId);
        cx.WriteKeyValue("compression", Compression);
    }

    internal override void AssignMetadataValue(string key, string value, ReadContext cx)
    {
        if (key == "application_id")
        {
            // The ID is stored verbatim, including any text after further ':' characters.
            ApplicationId = value;
        }
        else if (key == "compression")
        {
            // The enum is parsed case-insensitively, and Compression stays null when the key is
            // absent.
            Compression = Helper.ReadEnum<TransportCompression>(value, key);
        }
        else
        {
            base.AssignMetadataValue(key, value, cx);
        }
    }
}
