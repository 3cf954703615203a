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
}
