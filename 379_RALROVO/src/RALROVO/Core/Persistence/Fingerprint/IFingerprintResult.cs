namespace RALROVO.Core.Persistence.Fingerprint
{
    /// <summary>
    /// Výsledek otisku dat
    /// </summary>
    public interface IFingerprintResult
    {
        /// <summary>
        /// Výsledek jako binární hash
        /// </summary>
        byte[] ResultAsBinaryHash { get; }
        /// <summary>
        /// Výsledek jako hash v Base64
        /// </summary>
        string ResultAsBase64Hash { get; }
        /// <summary>
        /// Výsledek jako hash code
        /// </summary>
        int ResultAsHashCode { get; }
    }
}
