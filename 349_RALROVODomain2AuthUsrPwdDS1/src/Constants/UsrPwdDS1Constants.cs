/*
 * Holds a shared character constant for this module.
 */
namespace RALROVO.Domain2.Auth.UsrPwd.DS1.Constants
{
    internal static class UsrPwdDS1Constants
    {
        public const char DELIMITER_PASSWORD_INSIDE = '#';
    }
}
