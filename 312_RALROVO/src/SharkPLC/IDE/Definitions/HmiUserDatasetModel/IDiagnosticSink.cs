/*
 * Sink contract that receives reported diagnostics one at a time.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
    public interface IDiagnosticSink
    {
        void Report(Diagnostic d);
    }
}
