namespace RALROVO.Core.Utility
{
    public enum ExceptionHandlingOption
    {
        Abort,
        Retry
    }
}
