namespace RALROVO.Core.Utility
{
    public enum ExceptionHandlingOption
    {
        Abort,
        Retry,
        /// <summary>What FileAccessLock hands its final-failure action: the caller may throw.</summary>
        Throw
    }
}
