/*
 * Compression choices; Best is an alias equal to Deflate, value 2.
 */
namespace RALROVO.Core.RemoteAccess
{
    public enum TransferCompressionObsolete : int { None = 0, GZip, Deflate, Best = Deflate }
}
