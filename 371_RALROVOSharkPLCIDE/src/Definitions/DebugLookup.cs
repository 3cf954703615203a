/*
 * Holds fixed string lookup keys for breakpoint and debug-scope data.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class DebugLookup
    {
        public const string Breakpoints = "breakpoints";
        public const string DebugScopes = "debugscopes";
    }
}
