namespace RALROVO.AlarmServer.Shared.Data
{
    /// <summary>
    /// Contains statistical data.
    /// </summary>
    public struct AlarmStatistics
    {
        /// <summary>
        /// The total number of reachable alarm points.
        /// </summary>
        public int TotalAlarmCount;

        /// <summary>
        /// The number of active alarm points.
        /// </summary>
        public int ActiveAlarmCount;

        /// <summary>
        /// The number of alarm points with any acknowledged state
        /// (maybe including active alarm points).
        /// </summary>
        public int AcknowledgedAlarmCount;

        /// <summary>
        /// The number of alarm points in alarm memory.
        /// </summary>
        public int MemoryAlarmCount;
    }
}
