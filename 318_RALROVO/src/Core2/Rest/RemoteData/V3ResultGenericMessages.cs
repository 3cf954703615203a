/*
 * Fixed message texts for OK, invalid input and unauthorized results.
 */
namespace RALROVO.Core2.Rest.RemoteData {
    public static class V3ResultGenericMessages {
        public const string Ok = "OK";
        public const string InvalidInputData = "Invalid input data";
        public const string Unauthorized = "Unauthorized access.";
    }
}
