namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Engine status.
    /// </summary>
    public enum AmEngineStatus
    {
        /// <summary>
        /// Engine is starting.
        /// </summary>
        Starting = 1,

        /// <summary>
        /// Engine start is failed.
        /// </summary>
        StartFailed = 2,

        /// <summary>
        /// Engine is running in read write mode.
        /// </summary>
        RunningReadWrite = 3,

        /// <summary>
        /// Engine is running in read only mode. Is disucc connection is be enabled - is set persistently.
        /// </summary>
        RunningReadOnly = 4,

        /// <summary>
        /// Engine is running in read only mode. Is disucc connection is be enabled - is set temporarily.
        /// </summary>
        RunningReadOnlyTemporarily = 5,

        /// <summary>
        /// Engine is stopping now.
        /// </summary>
        Stopping = 6,
    }
}
