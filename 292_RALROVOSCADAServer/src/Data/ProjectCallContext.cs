using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Server.Data
{
    internal class ProjectCallContext : DataOperationContext
    {
    }
}
