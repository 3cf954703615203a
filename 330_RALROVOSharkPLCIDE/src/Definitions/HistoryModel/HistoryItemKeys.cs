namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
{
    /// <summary>
    /// Contains item key values for History items
    /// </summary>
    public static class HistoryItemKeys
    {
        /// <summary>
        /// The history folder item key.
        /// </summary>
        public const string History = "history";

        /// <summary>
        /// The history log folder item key. This is the lookup key for the item.
        /// </summary>
        public const string HistoryLog = "historylog";

        /// <summary>
        /// The history variable probe item key.
        /// </summary>
        public const string HistoryVariableProbe = "historyvariableprobe";
    }
}
