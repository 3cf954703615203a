/*
 * Whether a project is a library or an executable; Library is the zero default.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
	public enum ProjectKind
	{
		Library, Executable
	}
}
