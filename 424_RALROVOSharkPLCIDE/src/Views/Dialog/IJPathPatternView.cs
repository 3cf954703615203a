/*
 * View contract that exposes a JPath pattern as read-only text.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public interface IJPathPatternView
    {
        string Pattern { get; }
    }
}
