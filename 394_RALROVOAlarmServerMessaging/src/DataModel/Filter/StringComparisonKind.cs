namespace RALROVO.AlarmServer.Messaging.DataModel.Filter
{
  /// <summary>
  /// Defines open set of string comparison options
  /// </summary>
  public enum StringComparisonKind
  {
    /// <summary>
    /// Contains
    /// </summary>
    Contains,
    /// <summary>
    /// Not Contains
    /// </summary>
    NotContains,
    /// <summary>
    /// Starts With
    /// </summary>
    StartsWith,
    /// <summary>
    /// Equals
    /// </summary>
    Equals,
    /// <summary>
    /// Not Equals
    /// </summary>
    NotEquals,
  }
}
