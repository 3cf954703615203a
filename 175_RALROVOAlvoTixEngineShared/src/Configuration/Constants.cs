/*
 * Holds fixed file extensions and a folder name for solution, project, schema and visual editor
 * files.
 */
namespace RALROVO.AlvoTix.Engine.Shared.Configuration
{
	public abstract class Constants
	{
		public const string SOLUTION_EXT                  = ".splcsln";
		public const string PROJECT_EXT                   = ".splcproj";
		public const string PROJECT_DATA_EXT              = ".splcproj.data";
		public const string FUPLA_SCHEMA_PATH             = "FUPLA";
		public const string FUPLA_ROOT_EXT                = ".fupla";
		public const string FUPLA_SCHEMA_EXT              = ".schema";
		public const string HW_VISUAL_EDITOR_EXT          = ".hwvisual";
	}
}
