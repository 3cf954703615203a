namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// How an API call's error is logged (the settings the older TreatRequestUtilities read from
    /// the app settings of the same names): the full stack trace, or the messages and at most
    /// this many RALROVO lines of it.
    /// </summary>
    public class TreatRequestLoggingConfig
    {
        public bool LogFullStackTraceOnAPIError { get; set; } = false;

        public int MaxLoggedRALROVOLinesFromStackTraceOnAPIError { get; set; } = 3;
    }
}
