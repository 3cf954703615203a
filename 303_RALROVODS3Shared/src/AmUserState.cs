namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Types of user state.
    /// </summary>
    public enum AmUserState
    {
        /// <summary>
        /// The user is normal.
        /// </summary>
        Ok = 1,
        /// <summary>
        /// The user is virtually deleted
        /// </summary>
        Deleted = 2,
        /// <summary>
        /// The user is blocked
        /// </summary>
        Blocked = 3,
    }
}
