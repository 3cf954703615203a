namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// Decoded credentials
    /// </summary>
    public enum CredentialsMethod
    {
        /// <summary>
        /// Unsupported operation or not initialized
        /// </summary>
        Unknown,

        /// <summary>
        /// User token in the Domain property
        /// </summary>
        Token,

        /// <summary>
        /// Domain, Login and Password composition
        /// </summary>
        Password
    }

    /// <summary>
    /// Credentials items
    /// </summary>
    public struct CredentialsItems
    {
        /// <summary>
        /// User token if the UC_LOGIN_TYPE
        /// of a user is UO_UT
        /// </summary>
        public string Token;

        /// <summary>
        /// Domain for a user if the UC_LOGIN_TYPE
        /// of a user is UO_PW
        /// </summary>
        public string Domain;

        /// <summary>
        /// Login for a user if the UC_LOGIN_TYPE
        /// of a user is UO_PW
        /// </summary>
        public string Login;

        /// <summary>
        /// Password for a user if the UC_LOGIN_TYPE
        /// of a user is UO_PW
        /// </summary>
        public string Password;
    }

    /// <summary>
    /// Canonazitation of credentials
    /// </summary>
    public struct CanonizedCredentials
    {
        /// <summary>
        /// No error
        /// </summary>
        public bool Ok;

        /// <summary>
        /// Optional error description
        /// </summary>
        public string ErrorMessage;

        /// <summary>
        /// Credentials method
        /// </summary>
        public CredentialsMethod Method;

        /// <summary>
        /// Credentials items
        /// </summary>
        public CredentialsItems Credentials;
    }
}
