namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// Common XML constants
    /// </summary>
    public static class Contants
    {
        /// <summary>
        /// XML namespace of the request/response classes
        /// </summary>
        public const string GlobalRequestResponseXmlNamespace = "http://schemas.example/core/globalRequestResponse";
    }
}
