namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Value of permission
    /// </summary>
    public enum AmPermissionValue
    {
        /// <summary>
        /// Default value
        /// </summary>
        None = 0,

        /// <summary>
        /// The permission is granted
        /// </summary>
        Allow = 1,

        /// <summary>
        /// The permission is denied
        /// </summary>
        Deny = 2,
    }
}
