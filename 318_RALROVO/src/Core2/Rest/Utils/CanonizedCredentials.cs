/*
 * Credential structs: the supplied items, the method (Unknown by default, as zero), and a success
 * flag with an error message.
 */
namespace RALROVO.Core2.Rest.Utils {
    public enum CredentialsMethod {
        Unknown = 0,
        Token,
        Password
    }

    public struct CredentialsItems {
        public string Token;
        public string Domain;
        public string Login;
        public string Password;
    }

    public struct CanonizedCredentials {
        public bool Ok;
        public string ErrorMessage;
        public CredentialsMethod Method;
        public CredentialsItems Credentials;
    }
}
