namespace RALROVO.Service.Shared.Rest.V2
{
    /// <summary>
    /// Common contants for DS2
    /// </summary>
    public static class Contants
    {
        /// <summary>
        /// Global XML namespace
        /// </summary>
        public const string GlobalRequestResponseXmlNamespace = "http://dev.vendor.example/core/globalRequestResponse";
    }
}
