/*
 * Outcome of an authentication that yields a user but no token. Instances come only from the
 * factories, and a failed result leaves User null and IsChangeAfter1stLogin false.
 */
using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Shared.Api.Data
{
    public class InternalAuthOnceResult
    {
        public bool IsSuccess { get; private set; }
        public UserInfoBase User { get; private set; }

        public bool IsChangeAfter1stLogin { get; private set; }

        private InternalAuthOnceResult() { }

        public static InternalAuthOnceResult CreateSuccessResult(UserInfoBase user, bool isChangeAfter1stLogin)
        {
            return new InternalAuthOnceResult() { IsSuccess = true, User = user, IsChangeAfter1stLogin = isChangeAfter1stLogin };
        }

        public static InternalAuthOnceResult CreateUnsuccessResult()
        {
            return new InternalAuthOnceResult() { IsSuccess = false };
        }
    }
}
