/*
 * Four string settings for authentication modules: two pepper values and a service account login,
 * all starting null.
 */
namespace RALROVO.Domain2.Shared.Config
{
    public class AuthModulesConfig
    {
        public AuthModulesConfig()
        {
        }

        public string AuthUsrPwdPepper { set; get; }

        public string AuthServiceAccountUsername { set; get; }

        public string AuthServiceAccountPassword { set; get; }

        public string AuthRfidSimplePepper { set; get; }
    }
}
