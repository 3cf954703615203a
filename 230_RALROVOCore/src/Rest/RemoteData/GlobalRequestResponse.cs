/*
 * Holds the shared XML namespace string for global requests and responses, and the global result
 * codes.
 */
using System.Xml.Serialization;

namespace RALROVO.Core.Rest.RemoteData
{
    public static class Contants
    {
        public const string GlobalRequestResponseXmlNamespace = "http://dev.vendor.example/core/globalRequestResponse";
    }


    public enum GlobalResultCode
    {
        Ok = 0,
        InputError = 1,
        InternalError = 2,
        Cancelled = 3,
        TemporarilyUnavailable = 4,
        MultipleErrors = 5,
        AssumptionsAreNotMet = 6,
        NotPossible = 7,
        /// <summary>
        /// Codes are not contiguous: 8 to 10 and 20 to 30 are not assigned here, with
        /// access-related codes starting at 11 and data-accessibility codes at 31.
        /// </summary>
        AppNoRight = 11,
        UsrNoRight = 12,
        TokenExpired = 13,
        UsrBlocked = 14,
        DomainBlocked = 15,
        DomainLimitsExceeded = 16,
        UsrNoDataRight = 17,
        UsrPartDataRight = 18,
        ChangeAfter1stLogin = 19,
        NoDataAccessible = 31,
        NoCompleteDataAccessible = 32
    }

}
