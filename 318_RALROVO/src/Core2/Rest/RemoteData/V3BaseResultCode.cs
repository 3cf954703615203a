using System;

namespace RALROVO.Core2.Rest.RemoteData
{
  /// <summary>
  /// Numbers are wire codes and are not compatible with GlobalResultCode: here 3 is Timeout and
  /// Cancelled moved to 8.
  /// </summary>
  public enum V3BaseResultCode
  {
    Ok = 0,
    InputError = 1,
    InternalError = 2,
    Timeout = 3,
    TemporarilyUnavailable = 4,
    MultipleErrors = 5,

    /// <summary>
    /// Assumptions are currentState requirements. It is not because of input (can be corrected by retry). It is possible due to other factors such as server-state and so.
    /// </summary>
    AssumptionsAreNotMet = 6,

    /// <summary>
    /// The action is not possible (supposed). Most likely this occurs due to dependencies. In one hand, it may look like violation (but there is not). On the other hand, you can achieve it by different steps.
    /// </summary>
    NotPossible = 7,
    Cancelled = 8,

    /// <summary>
    /// Unauthorized means authorized first, but service does not authorized you (no rights, due to convention or security limitation).
    /// </summary>
    Unauthorized = 9,

    NoDataChange = 10,

    AppNoRight = 11,
    UsrNoRight = 12,
    TokenExpired = 13,
    UsrBlocked = 14,
    DomainBlocked = 15,
    DomainLimitsExceeded = 16,
    UsrNoDataRight = 17,
    UsrPartDataRight = 18,

    /// <summary>
    /// Both names share the value 19, so parsing or printing 19 may yield either name.
    /// </summary>
    [Obsolete("For DS3 it was renamed to ChangePwdFirst")]
    ChangeAfter1stLogin = 19,
    ChangePwdFirst = 19,

    NotPossibleContainsUsers = 20,
    NotPossibleUserIsLastDomainAdmin = 21,
    NotUniqueUserLogin = 22,
    NotUniqueGroupName = 23,
    NotPossibleOnExternalUser = 24,
    PolicyViolation = 25,
    AuthTypeAlreadySet = 26,
    AuthChangeDisabled = 27,
    NotPossibleCharactersInLogin = 28,
    NotPossibleCharactersInGroupName = 29,
    NotPossibleCharactersInDomainName = 30,

    NoDataAccessible = 31,
    NoCompleteDataAccessible = 32,
    OtherServiceError = 33,
    PartialErrors = 34,
    NoDataFound = 35,

    NotExists = 36,
    AlreadyExists = 37,

    QuotaExceeded = 38,

    WrongOldPassword = 39,
    ErrorByMessage = 40,
    InvalidToken = 41,

    InvalidCredentials = 42,
    InvalidCredentialsDomainNeeded = 43,

    ParentNotExists = 51,
    ChildNotExists = 52,
    Skipped = 53,
    StorageProblem = 54,
    CycleViolation = 55,

    InputIsValid = 56,
    Exists = 57,
    Unavailable = 58,
    ParentUnavailable = 59,
    ChildUnavailable = 60,

    /// <summary>
    /// Codes 501 and above are set on the client side for failures that do not come from a server
    /// response.
    /// </summary>
    ByClient_InternalError = 501,
    ByClient_RequestProblem = 502,
    ByClient_TransmitProblem = 503,
    ByClient_ResponseProblem = 504
  }
}
