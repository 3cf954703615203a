/*
 * Same JSON content-type, charset and XML namespace values as the V2 set, exposed under the V3
 * namespace.
 */
namespace RALROVO.Service.Shared.Rest.V3
{
    public static class Constants
    {
        public const string Utf8JsonContentTypeWithChartset = "application/json; charset=utf-8";
        public const string Utf8JsonContentType = "application/json";
        public const string Utf8Chartset = "utf-8";

        public const string GlobalRequestResponseXmlNamespace = "http://dev.vendor.example/core/globalRequestResponse";
    }
}
