namespace RALROVO.Vision.Proxy.DataConverter.Engine
{
    /// <summary>
    /// Specifies the result of the file access which helps the caller class to decide the next step
    /// </summary>
    public enum FileAccessResult
    {
        /// <summary>
        /// Stopping the file writing when a failure of file access has antecedents
        /// </summary>
        Abort = 0,

        /// <summary>
        /// Performing specific actions after successful file access
        /// </summary>
        Sucess = 1,
    }
}
