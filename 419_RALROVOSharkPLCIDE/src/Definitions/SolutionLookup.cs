/*
 * String keys naming solution-related lookups: items, controllers, configurations, project, editor
 * and the active document entry.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	public static class SolutionLookup
	{
		public const string Items = "solution_items";
		public const string Controllers = "controllers";
		public const string Configurations = "configuration";
		public const string Project = "codeproj";
		public const string Editor = "editor";
		
		public const string ActiveDocument = "ActiveDocument";
	}
}
