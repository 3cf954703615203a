/*
 * Carries the settings handed to a bundler's Unbundle call; IsOperationAllowed starts out true.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling
{
    public sealed class UnbundleContext
    {
        public ProjectCreationInfo ProjectCreationInfo { get; set; }
        public SolutionDocument Solution { get; set; }
        public bool IsOperationAllowed { get; set; } = true;
    }
}
