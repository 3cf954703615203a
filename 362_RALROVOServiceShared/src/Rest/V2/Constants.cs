/*
 * JSON content-type and charset strings, plus a namespace identifier for global request and
 * response XML, shared by REST code.
 */
namespace RALROVO.Service.Shared.Rest.V2
{
    public static class Constants
    {
        public const string Utf8JsonContentTypeWithChartset = "application/json; charset=utf-8";
        public const string Utf8JsonContentType = "application/json";
        public const string Utf8Chartset = "utf-8";

        public const string GlobalRequestResponseXmlNamespace = "http://dev.vendor.example/core/globalRequestResponse";
    }
}
