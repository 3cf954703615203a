/*
 * Bundles a project collection and the project behaviors into one value.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Kernel;
namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public struct ProjectListMessage
    {
        public ProjectCollection Projects;
        public ProjectBehaviors ProjectBehaviors;
    }
}
