namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// Core constants
    /// </summary>
    public static class Contants
    {
        /// <summary>
        /// The globalRequestResponse XML namespace
        /// </summary>
        public const string GlobalRequestResponseXmlNamespace = "http://dev.vendor.example/core/globalRequestResponse";
    }
}
