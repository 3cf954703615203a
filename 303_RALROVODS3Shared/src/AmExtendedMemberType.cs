namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Type of member that can be even a implicit group.
    /// </summary>
    public enum AmExtendedMemberType
    {
        /// <summary>
        /// Object of member is User.
        /// </summary>
        User = 1,

        /// <summary>
        /// Object of member is group.
        /// </summary>
        Group = 2,

        /// <summary>
        /// Object of member is implicit group (e.g. "All users", ...). The key is identification of the group.
        /// </summary>
        ImplicitGroup = 3,
    }
}
