/*
 * Holds pepper values and service-account credentials for authentication modules; all start null
 * because the constructor sets nothing.
 */
namespace RALROVO.Domain2.Shared.Config
{
    public class AuthModulesConfig
    {
        public AuthModulesConfig()
        {
        }

        public string AuthUsrPwdPepper { get; set; }

        public string AuthServiceAccountUsername { get; set; }
        public string AuthServiceAccountPassword { get; set; }

        public string AuthRfidSimplePepper { get; set; }
    }
}
