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
        Deflate = 1
    }
}
