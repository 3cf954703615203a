/*
 * Shared string constants for JSON REST content: the JSON media type with and without a UTF-8
 * charset, the charset name, and an XML namespace.
 */
namespace RALROVO.Core.Rest.RemoteData
{
    public static class Constants
    {        
        public const string Utf8JsonContentTypeWithChartset = "application/json; charset=utf-8";
        public const string Utf8JsonContentType = "application/json";
        public const string Utf8Chartset = "utf-8";

        public const string GlobalRequestResponseXmlNamespace = "http://dev.example/core/globalRequestResponse";
    }
}
