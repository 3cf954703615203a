/*
 * Holds authentication settings: a per-user token limit, how the default domain is chosen, the
 * reset-password mail subject, content and link validity, and a token prefix.
 */
namespace RALROVO.Domain2.Shared.Config
{
    public class AuthConfig
    {
        public AuthConfig()
        {
            // Only these three get defaults; the other strings stay null, the flag false and the
            // validity 0.
            AuthMaxValidTokensPerUser = 10;
            AuthResetPwdSubject = "RALROVO.Domain2 reset password link";
            AuthTokenPrefix = string.Empty;
        }

        public uint AuthMaxValidTokensPerUser { get; set; }

        public string AuthDefaultDomain { get; set; }

        public bool AuthFindDefaultDomainByLogin { get; set; }

        public string AuthResetPwdSubject { get; set; }

        public string AuthResetPwdContentType { get; set; }

        public string AuthResetPwdContentFile { get; set; }

        public int AuthResetPwdResetLinkValidity { get; set; }

        public string AuthTokenPrefix { get; set; }
    }
}
