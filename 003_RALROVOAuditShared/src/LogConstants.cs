namespace RALROVO.Audit.Shared
{
  /// <summary>
  /// Constants related to the Log.
  /// </summary>
  public static class LogConstants
  {
    /// <summary>
    /// Mime type for Log JSON content.
    /// <remarks>Must be same as <see cref="AuditConstants.JsonContentType"/></remarks>
    /// </summary>
    public const string JsonContentType = "application/json";

    /// <summary>
    /// Service base path "log" appended after base URL.
    /// </summary>
    public const string BasePath = "log";

    /// <summary>
    /// Service root path "api" appende after base plus "log".
    /// </summary>
    public const string APIRootPath = "api";

    /// <summary>
    /// Service root path "log/api" appende after base URL.
    /// </summary>
    public const string BaseAndAPIRootPath = BasePath + "/" + APIRootPath;

    /// <summary>
    /// API method to ping service.
    /// </summary>
    public const string APIPing = "ping";

    /// <summary>
    /// API method to get log history.
    /// </summary>
    public const string APIGetHistory = "history";

    /// <summary>
    /// API method to add log.
    /// </summary>
    public const string APIAdd = "add";

    /// <summary>
    /// API method to delete log.
    /// </summary>
    public const string APIDelete = "delete";

    /// <summary>
    /// API method to reduce logs.
    /// </summary>
    public const string APIReduce = "reduce";
  }

  /// <summary>
  /// List of log record levels.
  /// </summary>
  public enum LogRecordLevel
  {
    /// <summary>
    /// Logs that contain the most detailed messages.
    /// </summary>
    Trace = 0,

    /// <summary>
    /// Logs that are used for interactive investigation during development.
    /// </summary>
    Debug = 1,

    /// <summary>
    /// Logs that track the general flow of the application.
    /// </summary>
    Information = 2,

    /// <summary>
    /// Logs that highlight an abnormal or unexpected event in the application flow,
    /// but do not otherwise cause the application execution to stop.
    /// </summary>
    Warning = 3,

    /// <summary>
    /// Logs that highlight when the current flow of execution is stopped due to a failure.
    /// These should indicate a failure in the current activity, not an application-wide failure.
    /// </summary>
    Error = 4,

    /// <summary>
    /// Logs that describe an unrecoverable application or system crash, or a catastrophic failure
    /// that requires immediate attention.
    /// </summary>
    Critical = 5
  }
}
