/*
 * Callback that receives the DataOperationContext of a project call.
 */
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Plugins
{
    public delegate void ProjectCallDelegate(DataOperationContext projectCallContext);
}
