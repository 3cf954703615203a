namespace RALROVO.Domain2.Shared.Exception
{
    /// <summary>
    /// Specifies the value of exception or error code
    /// </summary>
    public enum DomainExceptionType: uint
    {
        /// <summary>
        /// OK
        /// </summary>
        OK = 0,

        /// <summary>
        /// Input error: no parameters or bad parameter formatting
        /// </summary>
        INPUT_ERROR = 1,



        /// <summary>
        /// The user application (app) has no rights to use
        /// a requested method or to work with a requested domain
        /// </summary>
        APP_NO_RIGHT = 2,

        /// <summary>
        /// The current user doesn't have rights to use a requested method
        /// </summary>
        USR_NO_RIGHT = 3,

        /// <summary>
        /// Token was expired
        /// </summary>
        TOKEN_EXPIRED = 4,

        /// <summary>
        /// User account was blocked
        /// </summary>
        USR_BLOCKED = 5,

        /// <summary>
        /// Domain was blocked
        /// </summary>
        DOMAIN_BLOCKED = 6,

        /// <summary>
        /// Domain has reached its user license limit
        /// </summary>
        DOMAIN_LIMITS_EXCEEDED = 7,

        /// <summary>
        /// An authenticated user doesn't have rights to set or get data
        /// </summary>
        USR_NO_DATA_RIGHT = 8,

        /// <summary>
        /// The current user has a limited right to get data
        /// </summary>
        USR_PART_DATA_RIGHT = 9,

        /// <summary>
        /// Temporary auth data were expired
        /// </summary>
        AUTH_EXPIRED = 10,

        /// <summary>
        /// Requested data weren't found for set or get methods
        /// </summary>
        NO_DATA_FOUND = 11,

        /// <summary>
        /// Storage internal error (or ObjectPools error) occured
        /// while loading or saving data
        /// </summary>
        STORE_ERROR = 12,

        /// <summary>
        /// User has not rights for set lementa and unauthorized set of rights
        /// </summary>
        USR_UNAUTHORIZED_RIGHTS = 13,

        /// <summary>
        /// User login only for password change
        /// </summary>
        CHANGE_AFTER_1ST_LOGIN = 14,

        /// <summary>
        /// Unknown error
        /// </summary>
        UNKNOWN_ERROR = 100
    }
}
