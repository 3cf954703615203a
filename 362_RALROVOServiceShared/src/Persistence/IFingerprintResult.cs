namespace RALROVO.Service.Shared.Persistence
{
    /// <summary>
    /// result of fingerprint
    /// </summary>
    public interface IFingerprintResult
    {
        /// <summary>
        /// Binary hash
        /// </summary>
        byte[] ResultAsBinaryHash { get; }

        /// <summary>
        /// Base64 hash
        /// </summary>
        string ResultAsBase64Hash { get; }
        /// <summary>
        /// Integer hash
        /// </summary>
        int ResultAsHashCode { get; }
    }
}
