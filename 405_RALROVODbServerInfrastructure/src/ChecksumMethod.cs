namespace RALROVO.Db.Server.Infrastructure
{
    /// <summary>
    /// Represents checksum methods.
    /// </summary>
    public enum ChecksumMethod
    {
        /// <summary>
        /// SHA1 checksum.
        /// </summary>
        SHA1 = 0,

        // The names the storage (405 CompressedStreamBuffer, 425) reads the one method by.
        DefaultSha1 = SHA1,
        Sha1 = SHA1,
        None = SHA1
    }
}
