/*
 * Plain settable holder for a new project's name, path, kind, start code element and its language,
 * and default implementation language.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
	public sealed class ProjectCreationInfo
	{
		public string Name { get; set; }
		public string Path { get; set; }

		public ProjectKind ProjectKind { get; set; }

		public string StartCodeElement { get; set; }
		public string StartCodeElementLanguage { get; set; }

		public string DefaultImplementationLanguage { get; set; }
	}
}
