using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Server.Data
{
    /// <summary>
    /// The context of a project call as KernelData sets it up: besides the data, the caller's
    /// project rights, the status and runtime when the call was set up, and the data cache of the
    /// caller's data points.
    /// </summary>
    internal class ProjectCallContext : DataOperationContext
    {
        public GenericEffectiveRightsTable ProjectRightsTable;
        public ProjectStatus ProjectStatus;
        public Project Project_ButCanBeUsedOnlyAsReadOnlyStructure;
        public ProjectRuntime ProjectRuntime;
        public ProjectDataCache DataCache;
    }
}
