/*
 * Gives read-only access to the pattern string of a JPath pattern view.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public interface IJPathPatternView
    {
        string Pattern { get; }
    }
}
