namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Replacement keys for alarm point actions in connection profiles.
    /// </summary>
    public static class AlarmPointActionKeys
    {
        /// <summary>
        /// Reset the alarm memory of an alarm point.
        /// </summary>
        public const string Reset = "rst";


        /// <summary>
        /// Acknowledge an alarm status of an alarm point.
        /// </summary>
        public const string Acknowledge = "ack";
    }
}
