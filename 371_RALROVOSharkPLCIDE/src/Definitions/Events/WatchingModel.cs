/*
 * Declares one shared event definition with a bool payload, signalling that breakpoints were
 * invalidated.
 */
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Events
{
	public static class WatchingModel
	{
		public static readonly EventDefinition<bool> BreakpointsInvalidated =
			new EventDefinition<bool>();
	}
}
