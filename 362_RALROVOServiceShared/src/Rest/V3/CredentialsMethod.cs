namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Types of authorization
    /// </summary>
    public enum CredentialsMethod
    {
        /// <summary>
        /// Unknown authroization
        /// </summary>
        Unknown,
        /// <summary>
        /// Authorization by token
        /// </summary>
        Token,

        /// <summary>
        ///  Authorization by user/login name and password
        /// </summary>
        Password
    }
}
