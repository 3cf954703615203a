namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// V3 REST Base result code
    /// </summary>
    public enum V3BaseResultCode
    {
        /// <summary>
        /// OK - request was correct and was processed successfuly
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Input parameters are incorrect
        /// </summary>
        InputError = 1,

        /// <summary>
        /// Internal error - server error or missconfiguration
        /// </summary>
        InternalError = 2,

        /// <summary>
        /// Timeout
        /// </summary>
        Timeout = 3,

        /// <summary>
        /// Temporalily unavailable
        /// </summary>
        TemporarilyUnavailable = 4,

        /// <summary>
        /// Multiple errors
        /// </summary>
        MultipleErrors = 5,

        /// <summary>
        /// Assumptions of reqeusts are not met 
        /// </summary>
        AssumptionsAreNotMet = 6,

        /// <summary>
        /// Processing is not possible right noe - server is not able to process this type of reqeust for any reason
        /// </summary>
        NotPossible = 7,

        /// <summary>
        /// Cancelled
        /// </summary>
        Cancelled = 8,

        /// <summary>
        /// Unatuhorized
        /// </summary>
        Unathorized = 9,

        /// <summary>
        /// Application is not registered or does not have enough right
        /// </summary>
        AppNoRight = 11,

        /// <summary>
        /// User does not have right for this request
        /// </summary>
        UsrNoRight = 12,

        /// <summary>
        /// Security token is expired
        /// </summary>
        TokenExpired = 13,

        /// <summary>
        /// User is blocked
        /// </summary>
        UsrBlocked = 14,

        /// <summary>
        /// Domain is busy or blocked
        /// </summary>
        DomainBlocked = 15,

        /// <summary>
        /// Domain limits exeeded - user is requesting more than max allowed per time
        /// </summary>>
        DomainLimitsExceeded = 16,

        /// <summary>
        /// User's scope does not allow to access any data
        /// </summary>
        UsrNoDataRight = 17,

        /// <summary>
        /// Cannot access part of required data because user's scope does not cover that
        /// </summary>
        UsrPartDataRight = 18,

        /// <summary>
        /// Password must be changed right after 1st login
        /// </summary>
        ChangeAfter1stLogin = 19,

        /// <summary>
        /// Processing is not possible because target object contains users (for delete)
        /// </summary>
        NotPossibleContainsUsers = 20,

        /// <summary>
        /// Processing is not possible because operated user is last domain admin (for delete its group, delete user etc)
        /// </summary>
        NotPossibleUserIsLastDomainAdmin = 21,

        /// <summary>
        /// Login is not unique in context of specified domain
        /// </summary>
        NotUniqueUserLogin = 22,

        /// <summary>
        /// Name is not unique in context of specified domain
        /// </summary>
        NotUniqueGroupName = 23,

        /// <summary>
        /// Processing is not possible because operation executed on external user, .e.g. you cannot change AD users.
        /// </summary>
        NotPossibleOnExternalUser = 24,

        /// <summary>
        /// Settings does not meet or violate the domain policy (for ex. Enforced password change)
        /// </summary>
        PolicyViolation = 25,

        /// <summary>
        /// Authentication type has been already set
        /// </summary>
        AuthTypeAlreadySet = 26,

        /// <summary>
        /// Authentication type cannot be changet (external user)
        /// </summary>
        AuthChangeDisabled = 27,

        /// <summary>
        /// Not possible character in login, e.g. '\'
        /// </summary>
        NotPossibleCharactersInLogin = 28,

        /// <summary>
        /// Some or all data required for request are missing
        /// </summary>
        NoDataAccessible = 31,

        /// <summary>
        /// Some data our some data are missing, but response include it
        /// </summary>
        NoCompleteDataAccessible = 32,

        /// <summary>
        /// Error occured in server run other services
        /// </summary>
        OtherServiceError = 33,

        /// <summary>
        /// Some errors ocured when processing
        /// </summary>
        PartialErrors = 34,

        /// <summary>
        /// Object/objects does not exists
        /// </summary>
        NoDataFound = 35,

        /// <summary>
        /// Target object does not exists - when reqeust modify 
        /// </summary>
        NotExists = 36,

        /// <summary>
        /// Target object alrady exists - adding object with key which is already occupied
        /// </summary>
        AlreadyExists = 37
    }
}
