namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Types of link code
    /// </summary>
    public enum AmLinkCodeType
    {
        /// <summary>
        /// Process of resetting of password
        /// </summary>
        ResetPassword = 1,
        /// <summary>
        /// Process of registration of a domain
        /// </summary>
        RegisterDomain = 2,
    }
}
