using DomainExceptionType = RALROVO.Domain2.Shared.Exception.DomainExceptionType;

namespace RALROVO.Domain2.Shared.RemoteData
{
    /// <summary>
    /// The result codes of a DS2 <see cref="GlobalResult"/> under the names the domain wrapper
    /// client 350 reads them with (written from its callers): the codes this server sends are its
    /// <see cref="DomainExceptionType"/>; the others are codes it has none of (their
    /// numbers are given by no part).
    /// </summary>
    public enum GlobalResultCode : uint
    {
        Success = (uint)DomainExceptionType.OK,
        InvalidInputData = (uint)DomainExceptionType.INPUT_ERROR,
        NotAuthorized = (uint)DomainExceptionType.USR_NO_RIGHT,
        AuthAccessTokenProblem_Expired = (uint)DomainExceptionType.TOKEN_EXPIRED,
        UserPasswordExpirationPeriod = (uint)DomainExceptionType.AUTH_EXPIRED,
        ObjectNotFound = (uint)DomainExceptionType.NO_DATA_FOUND,
        Exception = (uint)DomainExceptionType.UNKNOWN_ERROR,
        Canceled = 201,
        AbortedByUser = 202,
        Ignored = 203,
        UserPasswordExpirationDependency = 204,
        UserPasswordExpirationRepetition = 205,
        AuthAccessTokenProblem = 206,
    }

    /// <summary>
    /// The <c>IncludingGroupsResultType</c> of a user request (null or 0: every group).
    /// </summary>
    public enum GroupsResultType : uint
    {
        ALL_GROUPS = 0,
    }
}
