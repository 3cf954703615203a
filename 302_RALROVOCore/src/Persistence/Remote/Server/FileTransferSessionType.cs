namespace RALROVO.Core.Persistence.Remote.Server
{
    /// <summary>
    /// Represents the type of the session of transfering files.
    /// </summary>
    public enum FileTransferSessionType
    {
        /// <summary>
        /// Represents the session of files downloading.
        /// </summary>
        Download,
        /// <summary>
        /// Represents the session of files uploading.
        /// </summary>
        Upload
    }
}
