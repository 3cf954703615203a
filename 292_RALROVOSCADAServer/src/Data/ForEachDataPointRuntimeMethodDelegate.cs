/*
 * Declares a void delegate type that receives a single DataPointRuntime and returns nothing to its
 * caller.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Multithreading;
using RALROVO.SCADA.Server.Alarms;

namespace RALROVO.SCADA.Server.Data
{
	internal delegate void ForEachDataPointRuntimeMethodDelegate(DataPointRuntime dpRuntime);
}
