/*
 * Plain settable holder for a new solution's name, path, deploy item and start project; nothing
 * here validates or defaults these values.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public sealed class SolutionCreationInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }

        public Item Deploy { get; set; }

        public ProjectCreationInfo StartProject { get; set; }
    }
}
