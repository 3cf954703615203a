namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Application statistic constants
    /// </summary>
    public static class StatisticConstants
    {
        /// <summary>
        /// "DomainServer3"
        /// </summary>
        public const string DataSource = "DomainServer3";
    }
}
