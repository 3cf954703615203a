/*
 * Authentication settings whose constructor sets three defaults: at most 10 valid tokens per user,
 * a reset-password mail subject and an empty token prefix. The remaining properties start at
 * false, 0 or null.
 */
namespace RALROVO.Domain2.Shared.Config
{
    public class AuthConfig
    {
        public AuthConfig()
        {
            AuthMaxValidTokensPerUser = 10;
            AuthResetPwdSubject = "RALROVO.Domain2 reset password link";
            AuthTokenPrefix = string.Empty;
        }

        public uint AuthMaxValidTokensPerUser { set; get; }

        public string AuthDefaultDomain { set; get; }

        public bool AuthFindDefaultDomainByLogin { set; get; }

        public string AuthResetPwdSubject { set; get; }

        public string AuthResetPwdContentType { set; get; }

        public string AuthResetPwdContentFile { set; get; }

        public int AuthResetPwdResetLinkValidity { set; get; }

        public string AuthTokenPrefix { set; get; }
    }
}
