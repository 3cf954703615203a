/*
 * The values rise with severity, so a numeric comparison orders Hint below Warning and Warning
 * below Error.
 */
namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Diagnostics
{
    public enum DiagnosticSeverity
    {
        None = 0,
        Hint = 1,
        Warning = 2,
        Error = 3
    }
}
