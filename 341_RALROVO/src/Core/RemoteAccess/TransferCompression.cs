/*
 * Compression choices: CreatePossiblyCompressedStream wraps the stream in a GZipStream or
 * DeflateStream, None returns it unwrapped, and Best has the same value as Deflate.
 */
namespace RALROVO.Core.RemoteAccess
{
    public enum TransferCompression
    {
        None,
        GZip,
        Deflate,
        Best = Deflate,
    }
}
