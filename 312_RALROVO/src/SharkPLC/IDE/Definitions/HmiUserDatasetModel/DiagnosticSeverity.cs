namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
    /// <summary>
    /// Ordered by rising severity, from Info through Error.
    /// </summary>
    public enum DiagnosticSeverity
    {
        Info,
        Warning,
        Error
    }

    public enum DiagnosticTargetKind
    {
        /// <summary> The diagnostic target a type. </summary>
        Type,
        /// <summary> The diagnostic target an instance. </summary>
        Instance
    }
}
