namespace RALROVO.Domain2.Shared.Exception
{
    /// <summary>
    /// Domain2 exceptions type
    /// </summary>
    public enum DomainExceptionType : uint
    {
        /// <summary>
        /// OK
        /// </summary>
        OK = 0,
        /// <summary>
        /// Input parameter has invalid value
        /// </summary>
        INPUT_ERROR = 1,
        /// <summary>
        /// Application has no right to run the function
        /// </summary>
        APP_NO_RIGHT = 2,
        /// <summary>
        /// Incorect user login to domain
        /// </summary>
        USR_NO_RIGHT = 3,
        /// <summary>
        /// Token expired because of timeout
        /// </summary>
        TOKEN_EXPIRED = 4,
        /// <summary>
        /// user is suspended
        /// </summary>
        USR_BLOCKED = 5,
        /// <summary>
        /// user (domain branch) or domain is suspended
        /// </summary>
        DOMAIN_BLOCKED = 6,
        /// <summary>
        /// domain limits exceeded
        /// </summary>
        DOMAIN_LIMITS_EXCEEDED = 7,
        /// <summary>
        /// User has no permission for the context
        /// </summary>
        USR_NO_DATA_RIGHT = 8,
        /// <summary>
        /// User has no permission for all entities in collections, but for some.
        /// </summary>
        USR_PART_DATA_RIGHT = 9,
        /// <summary>
        /// Authentication uri expired (delay between making authentication request and using it for login is too long)
        /// </summary>
        AUTH_EXPIRED = 10,
        /// <summary>
        /// Expected data not found in database
        /// </summary>
        NO_DATA_FOUND = 11,
        /// <summary>
        /// Store in database failed
        /// </summary>
        STORE_ERROR = 12,
        /// <summary>
        /// User has no permission for excecuting desired action
        /// </summary>
        USR_UNAUTHORIZED_RIGHTS = 13,
        /// <summary>
        /// Thrown only if change password is expected (but not needed) by system and no change password request comes from user.
        /// User will be allowed to log in and first password change will be enforced.
        /// </summary>
        CHANGE_AFTER_1ST_LOGIN = 14,
        /// <summary>
        /// Any reason and better for audit log then spoof the caller
        /// </summary>
        REQUEST_DENIED = 15,
        /// <summary>
        /// Unknown error
        /// </summary>
        UNKNOWN_ERROR = 100,

        // the domain wrapper client 350's codes this server has none of (their numbers are given
        // by no part)
        LOGIN_BAD_PASSWORD = 101,
        LOGIN_BAD_USERNAME = 102,
        LOGIN_NOT_REGISTERED = 103,
        LOGIN_NEW_USER_NO_MATCHING_AUTH_METHOD = 104,
        DB_CONNECTION_ERROR = 105,
        DB_DATA_BAD_TYPE = 106,
    }
}
