namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Section of permission.
    /// </summary>
    public enum AmPermissionSection
    {
        /// <summary>
        /// User permission. To which domains can assign user membership in groups. Has meaning only for group permissions.
        /// </summary>
        User = 1,

        /// <summary>
        /// Domain permission. For which domain will apply the right.
        /// </summary>
        Domain = 2,

        /// <summary>
        /// System permission. Right for the cloud itself.
        /// </summary>
        System = 3,

        // Other permission are defined in applications
        // Use first enum value above 100
    }
}
