namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
  /// <summary>
  /// Direction of a data point attribute.
  /// </summary>
  public enum DataPointAttributeDirection : int
  {
    /// <summary>
    /// Unspecified (0) is the default value of an uninitialized field.
    /// </summary>
    Unspecified = 0,
    FromIo2St = 1,
    FromSt2Io = 2,
  }
}
