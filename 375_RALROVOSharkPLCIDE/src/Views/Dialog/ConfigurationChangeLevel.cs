/*
 * Rates a configuration change as ok, warning or error.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public enum ConfigurationChangeLevel
    {
        Ok,
        Warning,
        Error,
    }
}
