using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Kernel;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    /// <summary>
    /// Callers may iterate Projects without a null check but must check ProjectBehaviors.
    /// </summary>
    public struct ProjectListMessage
    {
        public ProjectCollection Projects;//maybe empty collection (!= null)
        public ProjectBehaviors ProjectBehaviors;//maybe null
    }
}
