/*
 * Lookup key naming the watch tool window.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	public static class WatchLookup
	{
		public const string WatchTool = "Watch_Tool_Window";
	}
}
