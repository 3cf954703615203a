namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Identification of effective system permission
    /// </summary>
    public enum AmEffectiveSystemPermission
    {
        /// <summary>
        /// Allow to read list of users and groups of any domain
        /// </summary>
        ReadAnyDomain = 1,

        /// <summary>
        /// Allow to manage users and groups of any domain
        /// </summary>
        ManageAnyDomain = 2,

        /// <summary>
        /// Allow to authenticate another user
        /// </summary>
        AuthenticateImperson = 3,

        /// <summary>
        /// Allow to change system permissions of a user. It is a new capability that enables delegate the admins feature
        /// </summary>
        ChangeSystemPermissions = 4,

        // Other permission are defined in applications
        // Use first enum value above 100
    }
}
