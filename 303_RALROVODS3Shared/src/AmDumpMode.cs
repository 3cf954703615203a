namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Dump mode
    /// </summary>
    public enum AmDumpMode
    {
        /// <summary>
        /// Data of main cache
        /// </summary>
        MainCache = 1,

        /// <summary>
        /// Authentication data
        /// </summary>
        AuthData = 2,
    }
}
