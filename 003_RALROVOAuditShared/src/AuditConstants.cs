namespace RALROVO.Audit.Shared
{
  /// <summary>
  /// Constants related to the Audit.
  /// </summary>
  public static class AuditConstants
  {
    /// <summary>
    /// Name of Audit server.
    /// <remarks>It is basic unique identification of Audit server (it should not change)</remarks>
    /// </summary>
    public const string ServerType = "AuditServer";

    /// <summary>
    /// Mime type for Audit JSON content.
    /// <remarks>Must be same as <see cref="TranslationConstants.JsonContentType"/></remarks>
    /// </summary>
    public const string JsonContentType = "application/json";

    /// <summary>
    /// Service base path "audit" appended after base URL.
    /// </summary>
    public const string BasePath = "audit";

    /// <summary>
    /// Service root path "api" appende after base plus "audit".
    /// </summary>
    public const string APIRootPath = "api";

    /// <summary>
    /// Service root path "audit/api" appende after base URL.
    /// </summary>
    public const string BaseAndAPIRootPath = BasePath + "/" + APIRootPath;

    /// <summary>
    /// API method to ping service.
    /// </summary>
    public const string APIPing = "ping";

    /// <summary>
    /// API method to get audit history.
    /// </summary>
    public const string APIGetHistory = "history";

    /// <summary>
    /// API method to get audit history flat.
    /// </summary>
    public const string APIGetHistoryFlat = "history/flat";

    /// <summary>
    /// API method to add audit.
    /// </summary>
    public const string APIAdd = "add";

    /// <summary>
    /// API method to synchronize audit.
    /// </summary>
    public const string APISynchronize = "synchronize";

    /// <summary>
    /// API method to reduce audits.
    /// </summary>
    public const string APIReduce = "reduce";

    /// <summary>
    /// API method to import translations.
    /// </summary>
    public const string APITranslationsImport = "translation/import";

    /// <summary>
    /// API method to export translations.
    /// </summary>
    public const string APITranslationsExport = "translation/export";
  }

  /// <summary>
  /// List of audit filter operator.
  /// </summary>
  public enum AuditFilterOperator
  {
    /// <summary>
    /// Equals
    /// </summary>
    EQ,

    /// <summary>
    /// Regular expession
    /// </summary>
    REGEX
  }

  /// <summary>
  /// Codes or error description.
  /// </summary>
  public enum AuditResultCode
  {
    /// <summary>
    /// Ok
    /// </summary>
    Ok,

    /// <summary>
    /// Input error
    /// </summary>
    InputError,

    /// <summary>
    /// Internal error
    /// </summary>
    InternalError,

    /// <summary>
    /// Cancelled from UI
    /// </summary>
    Cancelled,

    /// <summary>
    /// Service is temporarily unavailable (the service will probably work up laiter correctly).
    /// </summary>
    TemporarilyUnavailable,

    /// <summary>
    /// Error of some kind 
    /// </summary>
    MultipleErrors,

    /// <summary>
    /// Assumptions are not met.
    /// </summary>
    AssumptionsAreNotMet,

    /// <summary>
    /// Operation is not possible.
    /// </summary>
    NotPossible,

    // the codes the audit client (227) sets or tests: its own outcomes, then its names for the
    // codes above
    Disabled,
    ClientTimeout,
    RetryBecauseOfDB,
    OK = Ok,
    ErrorUnexpected = InternalError,
    ErrorCommunication = TemporarilyUnavailable,
    CommunicationError = TemporarilyUnavailable,

    /// <summary>
    /// No error code available (not specified).
    /// </summary>
    None = 300
  }
}
