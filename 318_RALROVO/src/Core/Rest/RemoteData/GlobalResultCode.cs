namespace RALROVO.Core.Rest.RemoteData {
    /// <summary>
    /// Values are wire codes, and the gaps (8–10, 20–30) are reserved ranges; keep the numbers
    /// stable.
    /// </summary>
    public enum GlobalResultCode {
        Ok = 0,
        InputError = 1,
        InternalError = 2,
        Cancelled = 3,
        TemporarilyUnavailable = 4,
        MultipleErrors = 5,
        AssumptionsAreNotMet = 6,
        NotPossible = 7,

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
        NoCompleteDataAccessible = 32,

        // The domain (DS2) codes as the domain wrapper client 350 passes them on: its
        // ConvertToGlobalResultCode gives any other DS2 code below 1000 as 1000 + the code, so
        // these are 1000 + the DS2 code too (DomainExceptionType). No aliases: the
        // names are written out (Result.CodeTxt).
        INCORRECT_INPUT_DATA_VALUE = 1001,
        DB_DATA_VALUE_NOT_FOUND = 1011,
        DB_ERROR = 1012,
        TOKEN_IS_ABOUT_TO_EXPIRE = 1014,
        GENERAL_ERROR = 1100,
        LOGIN_BAD_PASSWORD = 1101,
        LOGIN_BAD_USERNAME = 1102,
        LOGIN_NOT_REGISTERED = 1103,
        LOGIN_NEW_USER_NO_MATCHING_AUTH_METHOD = 1104,
        DB_CONNECTION_ERROR = 1105,
        DB_DATA_BAD_TYPE = 1106,
    }
}
