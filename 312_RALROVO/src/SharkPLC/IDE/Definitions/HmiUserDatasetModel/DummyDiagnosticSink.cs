namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
    /// <summary>
    /// A dummy diagnostic sink which discards all reported diagnostics.
    /// </summary>
    public sealed class DummyDiagnosticSink : IDiagnosticSink
    {
        /// <summary>
        /// Gets the singleton in stance of the <see cref="DummyDiagnosticSink"/> class.
        /// </summary>
        public static readonly DummyDiagnosticSink Instance = new();

        private DummyDiagnosticSink() { }

        /// <summary>
        /// Intentionally does nothing, so callers can report without checking for null.
        /// </summary>
        public void Report(Diagnostic d) { }
    }
}
