namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Type of member.
    /// </summary>
    public enum AmMemberType
    {
        /// <summary>
        /// Object of member is User.
        /// </summary>
        User = 1,

        /// <summary>
        /// Object of member is group.
        /// </summary>
        Group = 2,
    }
}
