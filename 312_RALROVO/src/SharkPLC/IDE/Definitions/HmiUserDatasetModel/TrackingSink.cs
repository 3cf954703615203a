/*
 * Wraps an optional inner diagnostic sink. It keeps every reported diagnostic in order, counts
 * those of Error severity and then forwards each one. HasErrors turns true after the first error.
 */
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
    /// <summary>
    /// An <see cref="IDiagnosticSink"/> decorator which tracks whether error severity diagnostics were reported.
    /// </summary>
    public class TrackingSink : IDiagnosticSink
    {
        private readonly IDiagnosticSink m_InnerSink;
        private readonly List<Diagnostic> m_Diagnostics;

        public TrackingSink(IDiagnosticSink innerSink)
        {
            // The list starts with capacity 8.
            m_Diagnostics = new(8);
            m_InnerSink = innerSink;
        }

        public IReadOnlyList<Diagnostic> Diagnostics => m_Diagnostics;
        public int ErrorCount { get; private set; }
        public bool HasErrors => ErrorCount > 0;

        public void Report(Diagnostic d)
        {
            // The diagnostic is recorded and counted before forwarding, so it is kept even if the
            // inner sink throws.
            m_Diagnostics.Add(d);
            
            if (d.Severity == DiagnosticSeverity.Error) {
                ErrorCount++;
            }

            // A null inner sink is allowed; the diagnostic is then only recorded.
            m_InnerSink?.Report(d);
        }
    }
}
