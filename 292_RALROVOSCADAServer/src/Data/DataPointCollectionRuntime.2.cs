using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.Runtime;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Threading;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Server.Diagnostics;
using RALROVO.SCADA.Server.ScriptExecution;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Multithreading;
using RALROVO.SCADA.Server.Plugins.Implementations.Core;
using RALROVO.SCADA.Server.Alarms;
using RALROVO.Core.DataStructures;
using RALROVO.SCADA.Shared.Client.OpcDa;
using RALROVO.SCADA.Shared.Kernel.Diagnostics;

namespace RALROVO.SCADA.Server.Data
{
	/// <summary>
	/// Callback applied to each data point runtime in turn.
	/// </summary>
	internal delegate void ForEachDataPointRuntimeMethodDelegate(DataPointRuntime dpRuntime);
}
