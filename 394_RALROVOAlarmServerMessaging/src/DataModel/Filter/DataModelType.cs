namespace RALROVO.AlarmServer.Messaging.DataModel.Filter
{
  /// <summary>
  /// Defines data model type that can be assigned to filter
  /// </summary>
  public enum DataModelType
  {
    /// <summary>
    /// Binding
    /// </summary>
    Binding,
    /// <summary>
    /// Channel
    /// </summary>
    Channel,
    /// <summary>
    /// Reaction
    /// </summary>
    Reaction
  }
}
