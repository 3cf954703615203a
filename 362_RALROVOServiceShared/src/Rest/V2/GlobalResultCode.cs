namespace RALROVO.Service.Shared.Rest.V2
{
    /// <summary>
    /// Result codes for existing errors and operation output
    /// </summary>
    public enum GlobalResultCode
    {
        /// <summary/>
        Ok = 0,
        /// <summary/>
        InputError = 1,
        /// <summary/>
        InternalError = 2,
        /// <summary/>
        Cancelled = 3,
        /// <summary/>
        TemporarilyUnavailable = 4,
        /// <summary/>
        MultipleErrors = 5,
        /// <summary/>
        AssumptionsAreNotMet = 6,
        /// <summary/>
        NotPossible = 7,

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
        /// <summary/>
        ChangeAfter1stLogin = 19,

        /// <summary/>
        NoDataAccessible = 31,
        /// <summary/>
        NoCompleteDataAccessible = 32
    }
}
