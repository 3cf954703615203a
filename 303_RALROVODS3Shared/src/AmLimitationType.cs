namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Limitation type
    /// </summary>
    public enum AmLimitationType
    {
        /// <summary>
        /// Defines max value of limited value
        /// </summary>
        Max = 1,
        /// <summary>
        /// Defines alloved value for like a enum
        /// </summary>
        Allow = 2,
    }
}
