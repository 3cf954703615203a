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
        NoCompleteDataAccessible = 32
    }
}
