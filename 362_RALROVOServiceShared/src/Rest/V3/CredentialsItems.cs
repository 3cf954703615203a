namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Credentials items
    /// </summary>
    public struct CredentialsItems
    {
        /// <summary>
        /// The string containing token for authorization request
        /// </summary>
        public string Token;

        /// <summary>
        /// The string containing dmomain for autorization request
        /// </summary>
        public string Domain;

        /// <summary>
        /// The string containing username for authorization request
        /// </summary>
        public string Login;

        /// <summary>
        /// The string containing password for autorization request
        /// </summary>
        public string Password;
    }
}
