/*
 * Gives typed access to an AuthInfo's current and old credential data, and fails fast when that
 * data is missing or is not DS1 data.
 */
using RALROVO.Domain2.Auth.UsrPwd.DS1.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;

namespace RALROVO.Domain2.Auth.UsrPwd.DS1.Extensions
{
    internal static class UsrPwdExtensions
    {
        /// <summary>
        /// A null value and a different IKVData type both raise the same UNKNOWN_ERROR, so
        /// FillAuthDataFromKVData must have run before authentication.
        /// </summary>
        internal static AuthDataDS1 GetAuthData(this AuthInfo authInfo)
        {
            var authData = authInfo.AuthData as AuthDataDS1;
            if (authData == null)
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Atuh.UsrPwd.DS1: AuthData is null or bad IKVData type");

            return authData;
        }
        /// <summary>
        /// Works like GetAuthData but reads OldAuthData, which FillOldAuthDataFromKVData fills.
        /// </summary>
        internal static AuthDataDS1 GetOldAuthData(this AuthInfo authInfo)
        {
            var authData = authInfo.OldAuthData as AuthDataDS1;
            if (authData == null)
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Atuh.UsrPwd.DS1: OldAuthData is null or bad IKVData type");

            return authData;
        }

    }
}
