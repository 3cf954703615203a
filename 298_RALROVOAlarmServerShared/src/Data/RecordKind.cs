namespace RALROVO.AlarmServer.Shared.Data
{
    /// <summary>
    /// Specifies alarm record kinds.
    /// </summary>
    public enum RecordKind
    {
        /// <summary>
        /// Alarm state change.
        /// </summary>
        StateChange = 0,

        /// <summary>
        /// Command.
        /// </summary>
        Command = 1
    }
}
