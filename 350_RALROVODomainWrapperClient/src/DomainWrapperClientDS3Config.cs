namespace RALROVO.DomainWrapper.Client
{
    /// <summary>
    /// Defaults come from property initializers instead of a constructor. The values match the DS2
    /// mapping defaults. This type has no PersistentTokens, statistics or startup settings.
    /// </summary>
    public class DomainWrapperClientDS3Config
    {
        /// <summary>
        /// Persistent Token for IIS Frontend in Domain DB
        /// </summary>
        public string PersistentTokenMapping_IisFrontend { get; set; } = "admin";

        /// <summary>
        /// Persistent Token for ShortUrl in Domain DB
        /// </summary>
        public string PersistentTokenMapping_ShortUrl { get; set; } = "shorturl";

        /// <summary>
        /// Persistent Token Password for IIS Frontend in Domain DB
        /// </summary>
        public string PersistentTokenMapping_IisFrontendPassword { get; set; } = "rw";

        /// <summary>
        /// Persistent Token Password for ShortUrl in Domain DB
        /// </summary>
        public string PersistentTokenMapping_ShortUrlPassword { get; set; } = "rw";
    }
}
