/*
 * An item of kind "projectbuildconfiguration" that holds a solution's build-inclusion table.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel {
	public class ProjectBuildConfiguration: Item {
		public ProjectBuildConfiguration()
			: base("projectbuildconfiguration") {
		}
	}
}
