namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Common contants for DS3
    /// </summary>
    public static class Contants
    {
        /// <summary>
        /// Global XML namespace
        /// </summary>
        public const string GlobalRequestResponseXmlNamespace = "http://dev.vendor.example/core/globalRequestResponse";
    }
}
