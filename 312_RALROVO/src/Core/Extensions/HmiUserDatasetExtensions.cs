/*
 * Shortcut extension methods that wrap a target and message into a Diagnostic of fixed severity
 * (error, warning or info) and hand it to the builder's Report method.
 */
namespace RALROVO.Core.Extensions
{
    using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

    /// <summary>
    /// Provide helper methods for more user friendly Diagnostic construction and reporting
    /// </summary>
    public static class HmiUserDatasetExtensions
    {
        public static void Error(this ITypeBuilder b, DiagnosticTarget t,string msg) {
            b.Report(new Diagnostic(DiagnosticSeverity.Error,t, msg));
        }

        public static void Warning(this ITypeBuilder b, DiagnosticTarget t, string msg) {
            b.Report(new Diagnostic(DiagnosticSeverity.Warning, t, msg));
        }

        public static void Info(this ITypeBuilder b, DiagnosticTarget t, string msg) {
            b.Report(new Diagnostic(DiagnosticSeverity.Info, t, msg));
        }
    }
}
