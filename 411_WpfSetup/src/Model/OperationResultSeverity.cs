/*
 * Result severity; Success is listed first, so it is the default value rather than NotSet.
 */
namespace WpfSetup.Model
{
    public enum OperationResultSeverity
    {
        Success,
        Warning,
        Error,
        CriticalError,
        NotSet
    }
}
