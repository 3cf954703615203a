/*
 * Holds the fixed values for user-name/password authentication: the auth type tag, the domain and
 * password delimiter characters, limits for password validity and history, and numeric error codes
 * that password-policy failures carry in DomainException.
 */
using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Auth.UsrPwd.Constants
{
    public static class UsrPwdConstants
    {
        
        public const AuthInfo.AuthInfoKeys_Type AUTH_TYPE = AuthInfo.AuthInfoKeys_Type.USR_PWD;

        public const char DELIMITER_DOMAIN = '\\';
        public const char DELIMITER_PASSWORD = ':';

        /// <summary>
        /// Fallback returned by GetPwdValidity when the policy's Period value is 0.
        /// </summary>
        public const int MAX_PWD_VALIDITY = 36000;
        public const int MAX_AUTH_HISTORY = 20;


        public const uint NOT_AUTHENTICATED_EXC = 1000;
        public const uint PWD_NOT_MEET_POLICY_Complexity = 10021;
        public const uint PWD_NOT_MEET_POLICY_Length = 10022;
        public const uint PWD_NOT_MEET_POLICY_Repetition = 10023;

    }
}
