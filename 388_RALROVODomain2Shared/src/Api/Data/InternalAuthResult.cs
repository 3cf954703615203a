/*
 * Base authentication result holding success, token, user and the first-login change flag. Setters
 * are protected, so only this class and its subclasses fill them, and a failed result carries only
 * IsSuccess false.
 */
using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Shared.Api.Data
{
    public class InternalAuthResult
    {
        public bool IsSuccess { get; protected set; }
        public TokenInfo Token { get; protected set; }
        public UserInfoBase User { get; protected set; }

        public bool IsChangeAfter1stLogin { get; protected set; }

        protected InternalAuthResult() { }

        public static InternalAuthResult CreateSuccessResult(TokenInfo token, UserInfoBase user, bool isChangeAfter1stLogin)
        {
            return new InternalAuthResult() { IsSuccess = true, Token = token, User = user, IsChangeAfter1stLogin = isChangeAfter1stLogin };
        }

        public static InternalAuthResult CreateUnsuccessResult()
        {
            return new InternalAuthResult() { IsSuccess = false };
        }
    }
}
