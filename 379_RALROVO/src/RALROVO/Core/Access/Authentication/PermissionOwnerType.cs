namespace RALROVO.Core.Access.Authentication
{
    /// <summary>
    /// Typ principalu
    /// </summary>
    public enum PermissionOwnerType
    {
        /// <summary>
        /// Uživatel
        /// </summary>
        User = 0,
        /// <summary>
        /// Role
        /// </summary>
        Group = 1,
        /// <summary>
        /// Všichni
        /// </summary>
        Everyone = 2,
    }
}
