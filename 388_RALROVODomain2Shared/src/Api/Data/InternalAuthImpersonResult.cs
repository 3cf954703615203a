/*
 * Authentication result that adds the impersonated user to the base result. The private
 * constructor means instances come only from the two static factories, and callers can read the
 * properties but not set them.
 */
using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Shared.Api.Data
{
    public class InternalAuthImpersonResult : InternalAuthResult
    {
        public UserInfoBase ImpersonateUser { get; private set; }

        private InternalAuthImpersonResult() { }

        public static InternalAuthImpersonResult CreateSuccessResult(TokenInfo token, UserInfoBase user, UserInfoBase impersonateUser, bool isChangeAfter1stLogin)
        {
            return new InternalAuthImpersonResult() { IsSuccess = true, Token = token, User = user, ImpersonateUser = impersonateUser, IsChangeAfter1stLogin = isChangeAfter1stLogin };
        }

        /// <summary>
        /// Hides the base factory with new, so a failure built through this type is still an
        /// impersonation result; only IsSuccess is set, to false.
        /// </summary>
        public static new InternalAuthImpersonResult CreateUnsuccessResult()
        {
            return new InternalAuthImpersonResult() { IsSuccess = false };
        }
    }
}
