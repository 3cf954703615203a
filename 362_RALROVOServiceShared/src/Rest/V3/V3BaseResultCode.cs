namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary/>
    public enum V3BaseResultCode
    {
        /// <summary> message not applicable with response of StatusType != Ok </summary>
        Ok = 0,

        /// <summary/>
        InputError = 1,

        /// <summary/>
        InternalError = 2,

        /// <summary/>
        Timeout = 3,

        /// <summary/>
        TemporarilyUnavailable = 4,

        /// <summary/>
        MultipleErrors = 5,

        /// <summary/>
        AssumptionsAreNotMet = 6,

        /// <summary/>
        NotPossible = 7,

        /// <summary/>
        Cancelled = 8,

        /// <summary/>
        Unauthorized = 9,

        /// <summary/>
        NoDataChange = 10,

        /// <summary/>
        AppNoRight = 11,

        /// <summary/>
        UsrNoRight = 12,

        /// <summary/>
        TokenExpired = 13,

        /// <summary/>
        UsrBlocked = 14,

        /// <summary/>
        DomainBlocked = 15,

        /// <summary/>
        DomainLimitsExceeded = 16,

        /// <summary/>
        UsrNoDataRight = 17,

        /// <summary/>
        UsrPartDataRight = 18,

        /// <summary>
        /// For DS3 it was renamed <see cref="ChangePwdFirst"/>
        /// </summary>
        [System.Obsolete("For DS3 it was renamed to ChangePwdFirst")]
        ChangeAfter1stLogin = ChangePwdFirst,

        /// <summary/>
        ChangePwdFirst = 19,

        /// <summary/>
        NotPossibleContainsUsers = 20,

        /// <summary/>
        NotPossibleUserIsLastDomainAdmin = 21,

        /// <summary/>
        NotUniqueUserLogin = 22,

        /// <summary/>
        NotUniqueGroupName = 23,

        /// <summary/>
        NotPossibleOnExternalUser = 24,

        /// <summary/>
        PolicyViolation = 25,

        /// <summary/>
        AuthTypeAlreadySet = 26,

        /// <summary/>
        AuthChangeDisabled = 27,

        /// <summary/>
        NotPossibleCharactersInLogin = 28,

        /// <summary/>
        NotPossibleCharactersInGroupName = 29,

        /// <summary/>
        NotPossibleCharactersInDomainName = 30,

        /// <summary/>
        NoDataAccessible = 31,

        /// <summary/>
        NoCompleteDataAccessible = 32,

        /// <summary/>
        OtherServiceError = 33,

        /// <summary/>
        PartialErrors = 34,

        /// <summary/>
        NoDataFound = 35,

        /// <summary/>
        NotExists = 36,

        /// <summary/>
        AlreadyExists = 37,

        /// <summary/>
        QuotaExceeded = 38,

        /// <summary/>
        WrongOldPassword = 39,

        /// <summary/>
        ErrorByMessage = 40,

        /// <summary/>
        InvalidToken = 41,

        /// <summary/>
        InvalidCredentials = 42,

        /// <summary/>
        InvalidCredentialsDomainNeeded = 43,

        /// <summary/>
        ParentNotExists = 51,

        /// <summary/>
        ChildNotExists = 52,

        /// <summary/>
        Skipped = 53,

        /// <summary/>
        StorageProblem = 54,

        /// <summary/>
        CycleViolation = 55,

        /// <summary/>
        InputIsValid = 56,

        /// <summary/>
        Exists = 57,

        /// <summary/>
        Unavailable = 58,

        /// <summary/>
        ParentUnavailable = 59,

        /// <summary/>
        ChildUnavailable = 60,

        /// <summary/>
        ByClient_InternalError = 501,

        /// <summary/>
        ByClient_RequestProblem = 502,

        /// <summary/>
        ByClient_TransmitProblem = 503,

        /// <summary/>
        ByClient_ResponseProblem = 504
    }
}
