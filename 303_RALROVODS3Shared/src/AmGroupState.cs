namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// State of group (current information).
    /// </summary>
    public enum AmGroupState
    {
        /// <summary>
        /// The group is normal.
        /// </summary>
        Ok = 1,

        /// <summary>
        /// The group is virtually deleted
        /// </summary>
        Deleted = 2,
    }
}
