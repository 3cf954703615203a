namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
    /// <summary>
    /// A single a validation or composition diagnostic entry, reported by the <see cref="HmiUserDataset"/>.
    /// </summary>
    public sealed class Diagnostic
    {
        /// <summary>
        /// Gets the <see cref="DiagnosticSeverity"/>.
        /// </summary>
        public DiagnosticSeverity Severity { get; }

        /// <summary>
        /// Gets the <see cref="DiagnosticTarget"/> which identifies the context in which the diagnostic occurred.
        /// </summary>
        public DiagnosticTarget Target { get; }

        /// <summary>
        /// Gets the human-readable diagnostic message.
        /// </summary>
        public string Message{ get; }

        public Diagnostic(DiagnosticSeverity severity, DiagnosticTarget target, string message)
        {
            Severity = severity;
            Target = target;
            Message = message;
        }
    }
}
