/*
 * Keeps one trace source, created when the class is first used, and exposes it as Engine so that
 * all bridge code logs through the same instance.
 */
using RALROVO.Core.Logging;

namespace RALROVO.Domain2.Domain1Bridge.Engine
{
	public static class BridgeTraceSource
	{
		static RalrovoTraceSource m_TraceSource = new RalrovoTraceSource("JalmeDorDomainBridge");
		public static RalrovoTraceSource Engine { get { return m_TraceSource; } }
	}
}
