namespace RALROVO.DomainWrapper.Client.Clients
{
    /// <summary>
    /// Holds only constant token names; each marks one client condition when the token is defined.
    /// </summary>
    public class DomainClient
    {
        //persistent token

        /// <summary>   
        /// Client is using short url address when the token is defined
        /// </summary>
        public const string PersistentToken_Short_Url = "short_url";

        /// <summary>
        /// IIS FE is runnig
        /// </summary>
        public const string PersistentToken_Iis_Frontend = "iis_frontend";
    }
}
