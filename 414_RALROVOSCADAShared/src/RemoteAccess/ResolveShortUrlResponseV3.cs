namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using RALROVO.Core2.Rest.RemoteData;
    
    /// <summary>
    /// The response to resolve short url stored in SCADA back-end.
    /// </summary>
    public class ResolveShortUrlResponseV3 : BaseResponseDataV3
    {
        /// <summary>
        /// Key-value URL parameters.
        /// </summary>
        public string UrlParameters;
        
        /// <summary>
        /// Session token used to authenticate.
        /// </summary>
        public string Token;
    }
}
