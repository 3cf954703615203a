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
        SHA1 = 0
    }
}
