using System;

namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// A base interface for an item context.
    /// </summary>
    /// <remarks>This interface is implemnted by ItemContext generic type</remarks>
    public interface IItemContext
    {
        /// <summary>
        /// Gets the item identification
        /// </summary>
        /// <returns>Returns an item identification</returns>
        object GetIdentificator();
    }

    /// <summary>
    /// Indicates the general result of a request processing, same meaning as in it V2.
    /// </summary>
    [Flags]
    public enum V3BaseResultCode : int
    {
        /// <summary>
        ///what you wanted to be done - was done...
        ///| 200 OK
        /// </summary>
        Ok = 0x00,
        /// <summary>
        ///I don't like this input, therefore to not process. Fix input first...
        ///| 400 Bad Request
        /// </summary>
        InputError = 0x01,
        /// <summary>
        ///internal server error - most likely some C# exception occurred
        ///(not C++ exception, like access violation or divide by zero - these are terminating program...)
        ///| 500 Internal Server Error
        /// </summary>
        InternalError = 0x02,
        /// <summary>
        ///service is busy, or... call timed out
        ///| 504 Gateway Timeout
        /// </summary>
        Timeout = 0x03,
        /// <summary>
        ///service temporarily unavailable
        ///| 503 Service Unavailable
        /// </summary>
        TemporarilyUnavailable = 0x04,
        /// <summary>
        ///more than one error with partial request execution occurred
        ///| 500 Internal Server Error
        /// </summary>
        MultipleErrors = 0x05,

        //app level stuff...
        //------------------------------------------------------------------
        /// <summary>
        ///COLT failed... contracts are in use, therefore in runtime program is verifying these contracts (=assertions)
        ///and crashes resulting in this code being sent
        ///| 412 Precondition Failed
        /// </summary>
        AssumptionsAreNotMet = 0x06,
        /// <summary>
        ///service (or API) does not accept such operation, or processing this operation 
        ///has negative impact on system as whole
        ///| 501 Not Implemented
        /// </summary>
        NotPossible = 0x07,
        /// <summary>
        ///job cancellation result
        ///| 504 Gateway Timeout
        /// </summary>
        Cancelled = 0x08,

        //auth stuff...
        //------------------------------------------------------------------
        /// <summary>
        ///user has no right... this is general, some precise codes below for more descriptive rejection cause...
        ///| 401 Unauthorized
        /// </summary>
        Unauthorized = 0x09,
        /// <summary>
        ///application (RESTModPw) has no right to user data... therefore not even authentication can be done => 401
        ///| 401 Unauthorized
        /// </summary>
        AppNoRight = 0x0b,
        /// <summary>
        ///88196 user has no right... therefore not even authentication can be done - user is successfully logged in 
        ///| 401 Unauthorized
        /// </summary>
        UsrNoRight = 0x0c,
        /// <summary>
        ///so she is not valid, must login again...
        ///| 401 Unauthorized
        /// </summary>
        TokenExpired = 0x0d,
        /// <summary>
        ///so she is blocked temporarily... must not use this user as credential for authentication process
        ///| 401 Unauthorized
        /// </summary>
        UsrBlocked = 0x0e,
        /// <summary>
        ///this domain (of this user) is disabled
        ///| 401 Unauthorized
        /// </summary>
        DomainBlocked = 0x0f,
        /// <summary>
        ///temporary or permanent limitation of some object for domain
        ///| 403 Forbidden
        /// </summary>
        DomainLimitsExceeded = 0x10,
        /// <summary>
        ///leaving none of the user groups a user has no complete domain data access and GRANT_TT_ACCESS right neither for LIST or for DATA
        ///| 204 No Content
        /// </summary>
        UsrNoDataRight = 0x11,
        /// <summary>
        ///leaving none of the user groups a user has partial domain data access and GRANT_TT_ACCESS right neither for LIST or for DATA
        ///| 200 OK
        /// </summary>
        UsrPartDataRight = 0x12,
        /// <summary>
        ///needs user to change default password given by creator of user or the user
        ///| 200 OK
        /// </summary>
        ChangeAfter1stLogin = 0x13,

        //app level stuff...
        //------------------------------------------------------------------
        /// <summary>
        ///some object (like user group) contains something else that must be removed first (like users in the group)
        ///| 409 Conflict
        /// </summary>
        NotPossibleContainsUsers = 0x14,
        /// <summary>
        ///last domain admini cannot be removed (or disabled) from the group DOMAIN ADMIN as (s)he is the only one
        ///| 409 Conflict
        /// </summary>
        NotPossibleUserIsLastDomainAdmin = 0x15,
        /// <summary>
        ///user login must be unique (as it is later used for login)
        ///| 409 Conflict
        /// </summary>
        NotUniqueUserLogin = 0x16,
        /// <summary>
        ///group name must be unique (as it is used as group identifier)
        /// </summary>
        NotUniqueGroupName = 0x17,
        /// <summary>
        ///external user can not have password set as their password comes from an external REST authentication
        /// </summary>
        NotPossibleOnExternalUser = 0x18,
        /// <summary>
        ///generic policy violation - error message will describe details as well
        ///| 409 Conflict
        /// </summary>
        PolicyViolation = 0x19,
        /// <summary>
        ///trying to add a user to an authentication for which user has no authentication set up
        ///| 400 Bad Request
        /// </summary>
        AuthTypeAlreadySet = 0x1a,
        /// <summary>
        ///trying to modify user login type - changing to UO_PW is not CURRENTLY... allowed
        ///| 501 Not Implemented
        /// </summary>
        AuthChangeDisabled = 0x1b,
        /// <summary>
        ///invalid character in login while login is UO_UT
        ///| 409 Conflict
        /// </summary>
        NotPossibleCharactersInLogin = 0x1c,
        /// <summary>
        ///invalid character in group name while ...
        ///| 409 Conflict
        /// </summary>
        NotPossibleCharactersInGroupName = 0x1d,
        /// <summary>
        ///invalid character in domain name while ...
        ///| 409 Conflict
        /// </summary>
        NotPossibleCharactersInDomainName = 0x1e,

        /// <summary>
        ///no entity of this type is accesible due to access rights
        ///| 403 Forbidden
        /// </summary>
        NoDataAccessible = 0x1f,//31
        /// <summary>
        ///a entity is available only partially due to access rights
        ///| 200 OK
        /// </summary>
        NoCompleteDataAccessible = 0x20,//32
        /// <summary>
        ///some related service reports error
        ///| 502 Bad Gateway 
        /// </summary>
        OtherServiceError = 0x21,//33
        /// <summary>partial or generic error...</summary>
        PartialErrors = 0x22,//34
        /// <summary>when user is trying to perform operations on entity that is not there...</summary>
        NoDataFound = 0x23,//35
        /// <summary>when user is trying to remove or update entity that does not exist...</summary>
        NotExists = 0x24,//36
        /// <summary>when user is trying to ADD entity that already exists...</summary>
        AlreadyExists = 0x25,//37
        /// <summary>use is trying to perform action that will cause more resources to be used than assigned by the admin...</summary>
        QuotaExceeded = 0x26,//38
        /// <summary>when user is trying to change account password or personal user login method and old password is wrong...</summary>
        WrongOldPassword = 0x27,//39
        /// <summary>the response will be delivered in the message body, http status code or v2 code cannot convey it fully...</summary>
        ErrorByMessage = 0x28,//40
    }

    /// <summary>
    /// Nullable wrapper status.
    /// </summary>
    public enum NullableWrapperStatus
    {
        /// <summary>
        /// The Value member does not exist,
        /// Wrapper is Missing.
        /// </summary>
        Missing,

        /// <summary>
        /// The Value member exists,
        /// Wrapper is Null,
        /// Value is Null.
        /// </summary>
        Null,

        /// <summary>
        /// The Value member exists,
        /// Wrapper is Set,
        /// Value is Set.
        /// </summary>
        Value
    }
}
