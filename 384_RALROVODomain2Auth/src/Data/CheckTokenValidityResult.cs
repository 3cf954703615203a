using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Auth.Data
{
    /// <summary>
    /// Written from its callers (AuthProvider.CheckTokenValidityAsync, 410's EngineExtensions): whether a token
    /// is valid, its user, and whether that user must change the auth data after the first login.
    /// </summary>
    public class CheckTokenValidityResult
    {
        public bool IsSuccess { get; private set; }
        public UserInfoBase User { get; private set; }
        public bool IsChangeAfter1stLogin { get; private set; }

        public static CheckTokenValidityResult CreateSuccessResult(UserInfoBase user, bool isChangeAfter1stLogin)
        {
            return new CheckTokenValidityResult() { IsSuccess = true, User = user, IsChangeAfter1stLogin = isChangeAfter1stLogin };
        }

        public static CheckTokenValidityResult CreateUnsuccessResult()
        {
            return new CheckTokenValidityResult() { IsSuccess = false };
        }
    }
}
