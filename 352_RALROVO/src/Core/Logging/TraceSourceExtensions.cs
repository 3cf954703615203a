/*
 * Adds a shorthand for tracing verbose messages on the application's trace source.
 */
using System.Diagnostics;

namespace RALROVO.Core.Logging
{
	public static class TraceSourceExtensions
	{
		/// <summary>Traces a debug (verbose) message.</summary>
		public static void Debug(this RalrovoTraceSource source, string format, params object[] args)
		{
			// The event id is always 0, and args are formatted into format as TraceEvent does.
			source.TraceEvent(TraceEventType.Verbose, 0, format, args);
		}
	}
}
