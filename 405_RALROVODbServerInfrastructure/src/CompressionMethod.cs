namespace RALROVO.Db.Server.Infrastructure
{
    /// <summary>
    /// Represents compression methods.
    /// </summary>
    public enum CompressionMethod
    {
        /// <summary>
        /// No compression.
        /// </summary>
        None = 0,
        /// <summary>
        /// Deflate compression.
        /// </summary>
        Deflate = 1,

        // The names the file storage (425) asks for; the log's QuickLz is the Deflate this buffer has.
        Uncompressed = None,
        DeflateNormal = Deflate,
        QuickLz = Deflate
    }
}
