/*
 * Declares two shared event definitions with untyped payloads: one clears the port monitor and one
 * announces new data.
 */
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Events
{
	public static class PortMonitorEvents
	{
		public static readonly EventDefinition<object> PortMonitorClearEvent = new EventDefinition<object>();
		public static readonly EventDefinition<object> PortMonitorNewData = new EventDefinition<object>();
	}
}
