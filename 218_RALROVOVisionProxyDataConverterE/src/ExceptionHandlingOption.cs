namespace RALROVO.Vision.Proxy.DataConverter.Engine
{
    /// <summary>
    /// Specifies possible methods for handling exception
    /// </summary>
    public enum ExceptionHandlingOption
    {
        /// <summary>
        /// Completing the current task which is being performed
        /// </summary>
        Abort = 0,

        /// <summary>
        /// Performing attempt to execute the task after a specified interval
        /// </summary>
        Retry = 1,
    }
}
