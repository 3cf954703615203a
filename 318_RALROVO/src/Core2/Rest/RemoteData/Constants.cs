namespace RALROVO.Core2.Rest.RemoteData
{
    public static class Constants
    {        
        /// <summary>
        /// Same values as the constants in the RALROVO.Core.Rest.RemoteData namespace; keep both
        /// in step when changing either.
        /// </summary>
        public const string Utf8JsonContentTypeWithChartset = "application/json; charset=utf-8";
        public const string Utf8JsonContentType = "application/json";
        public const string Utf8Chartset = "utf-8";

        public const string GlobalRequestResponseXmlNamespace = "http://dev.example/core/globalRequestResponse";
    }
}
