namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// State of domain (current information).
    /// </summary>
    public enum AmDomainState
    {
        /// <summary>
        /// The domain is Registered - using of registration was started
        /// </summary>
        Registration = 4,

        /// <summary>
        /// The domain is open.
        /// </summary>
        Open = 1,

        /// <summary>
        /// The domain is virtually deleted
        /// </summary>
        Deleted = 2,

        /// <summary>
        /// The domain is blocked.
        /// </summary>
        Blocked = 3,
    }
}
