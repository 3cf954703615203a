namespace RALROVO.SharkPLC.ExecutableImage
{
  /// <summary>
  /// Represents the list of accepted values for property VariableAddress.MappingDirection.
  /// </summary>
  public enum VariableMappingDirection
    {
      Unspecified = 0,

      /// <summary>
      /// Io2St and St2Io give the two transfer directions; Unspecified is zero, the default.
      /// </summary>
      Io2St = 1,

      St2Io = 2
    }
}
