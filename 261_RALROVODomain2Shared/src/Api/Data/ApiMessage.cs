/*
 * Result objects handed back by the internal authentication calls, built only through static
 * factory methods because every constructor is non-public. A success result carries the user, the
 * change-after-first-login flag and, except for the once-only variant, a token. An unsuccess
 * result sets only IsSuccess to false, so its references stay null and the flag stays false. The
 * impersonation result extends the token result with the impersonated user.
 */
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Audit;

namespace RALROVO.Domain2.Shared.Api.Data {
    /// <summary>
    /// Setters and constructor are protected rather than private so the impersonation subclass can
    /// fill these properties in its own object initializers.
    /// </summary>
    public class InternalAuthResult {
        public bool IsSuccess { get; protected set; }
        public TokenInfo Token { get; protected set; }
        public UserInfoBase User { get; protected set; }
        public bool IsChangeAfter1stLogin { get; protected set; }

        protected InternalAuthResult() { }

        public static InternalAuthResult CreateSuccessResult(TokenInfo token, UserInfoBase user, bool isChangeAfter1stLogin) {
            var result = new InternalAuthResult
            {
                IsSuccess = true,
                Token = token,
                User = user,
                IsChangeAfter1stLogin = isChangeAfter1stLogin
            };
            return result;
        }

        public static InternalAuthResult CreateUnsuccessResult() {
            var result = new InternalAuthResult
            {
                IsSuccess = false
            };
            return result;
        }
    }

    /// <summary>
    /// Unlike InternalAuthResult it has no Token, matching the once-only authentication call, which
    /// is given no token generator.
    /// </summary>
    public class InternalAuthOnceResult {
        public bool IsSuccess { get; private set; }
        public UserInfoBase User { get; private set; }
        public bool IsChangeAfter1stLogin { get; private set; }

        private InternalAuthOnceResult() { }

        public static InternalAuthOnceResult CreateSuccessResult(UserInfoBase user, bool isChangeAfter1stLogin) {
            var result = new InternalAuthOnceResult
            {
                IsSuccess = true,
                User = user,
                IsChangeAfter1stLogin = isChangeAfter1stLogin
            };
            return result;
        }

        public static InternalAuthOnceResult CreateUnsuccessResult() {
            var result = new InternalAuthOnceResult
            {
                IsSuccess = false
            };
            return result;
        }
    }

    public class InternalAuthImpersonResult : InternalAuthResult {
        public UserInfoBase ImpersonateUser { get; private set; }

        private InternalAuthImpersonResult() { }

        public static InternalAuthImpersonResult CreateSuccessResult(TokenInfo token, UserInfoBase user, UserInfoBase impersonateUser, bool isChangeAfter1stLogin) {
            var result = new InternalAuthImpersonResult
            {
                IsSuccess = true,
                Token = token,
                User = user,
                ImpersonateUser = impersonateUser,
                IsChangeAfter1stLogin = isChangeAfter1stLogin
            };
            return result;
        }

        /// <summary>
        /// The new modifier hides the base factory, so calling it through this type yields an
        /// InternalAuthImpersonResult with ImpersonateUser left null.
        /// </summary>
        public static new InternalAuthImpersonResult CreateUnsuccessResult() {
            var result = new InternalAuthImpersonResult
            {
                IsSuccess = false,
            };
            return result;
        }
    }
}
