/*
 * Severity of a message raised while setting parameters: hint, warning or error.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public enum SetParametersMessageSeverity
    {
        Hint,
        Warning,
        Error
    }
}
