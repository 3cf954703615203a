namespace RALROVO.DomainWrapper.Client
{
    public class DomainWrapperClientDS2Config
    {
        public DomainWrapperClientDS2Config()
        {
            // Starts as an empty string rather than null, so reading it before configuration gives
            // "" and not null.
            PersistentTokens = string.Empty;

            // These four mapping and password defaults are the same values
            // DomainWrapperClientDS3Config uses, so both protocol versions start from identical
            // token settings.
            PersistentTokenMapping_IisFrontend = "admin";
            PersistentTokenMapping_ShortUrl = "shorturl";

            PersistentTokenMapping_IisFrontendPassword = "rw";
            PersistentTokenMapping_ShortUrlPassword = "rw";

            DetailedStatisticsNeeded = false;

            // The value is in seconds: 200 means 3 minutes 20 seconds.
            InitMaxTimeSeconds = 200;
            // Stays null, unlike PersistentTokens, unless a default domain is set explicitly.
            InitDefaultDomain  = null;
        }

        public string PersistentTokens
        {
            get;
            set;
        }

        /// <summary>
        /// Persistent Token for IIS Frontend in Domain DB
        /// </summary>
        public string PersistentTokenMapping_IisFrontend
        {
            get;
            set;
        }

        /// <summary>
        /// Persistent Token for ShortUrl in Domain DB
        /// </summary>
        public string PersistentTokenMapping_ShortUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Persistent Token Password for IIS Frontend in Domain DB
        /// </summary>
        public string PersistentTokenMapping_IisFrontendPassword
        {
            get;
            set;
        }

        /// <summary>
        /// Persistent Token Password for ShortUrl in Domain DB
        /// </summary>
        public string PersistentTokenMapping_ShortUrlPassword
        {
            get;
            set;
        }

        /// <summary>
        /// Default: False
        /// </summary>
        public bool DetailedStatisticsNeeded
        {
            get;
            set;
        }

        /// <summary>
        /// Default: 200 Seconds
        /// </summary>
        public int InitMaxTimeSeconds
        {
            get;
            set;
        }

        /// <summary>
        /// Default: null
        /// </summary>
        public string InitDefaultDomain
        {
            get;
            set;
        }
    }
}
