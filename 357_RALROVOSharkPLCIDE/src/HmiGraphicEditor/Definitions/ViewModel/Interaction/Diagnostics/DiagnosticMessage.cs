/*
 * Immutable pair of a severity and message text, built through Hint, Warning and Error. Ok is the
 * struct's default value, so its Message is null and its Severity is the enum's default.
 */
using System.Diagnostics;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Diagnostics
{
    [DebuggerDisplay("{Severity}: {Message}")]
    public readonly struct DiagnosticMessage
    {
        public static readonly DiagnosticMessage Ok = default;

        public static DiagnosticMessage Hint(string message)
            => new DiagnosticMessage(DiagnosticSeverity.Hint, message);

        public static DiagnosticMessage Warning(string message)
            => new DiagnosticMessage(DiagnosticSeverity.Warning, message);

        public static DiagnosticMessage Error(string message)
            => new DiagnosticMessage(DiagnosticSeverity.Error, message);

        private DiagnosticMessage(DiagnosticSeverity severity, string message)
        {
            Severity = severity;
            Message  = message;
        }

        public DiagnosticSeverity Severity { get; }

        public string Message { get; }

        /// <summary>
        /// Only Error severity counts; hints and warnings pass as non-errors.
        /// </summary>
        public bool IsError => Severity == DiagnosticSeverity.Error;
    }
}
