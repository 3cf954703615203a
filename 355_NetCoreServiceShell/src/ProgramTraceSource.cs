/*
 * Holds one shared trace source, named after the service class's namespace, for all logging.
 */
using RALROVO.Core.Logging;

namespace NetCoreServiceShell
{
    static class ProgramTraceSource
    {
        static RalrovoTraceSource m_TraceSource = new RalrovoTraceSource(typeof(ProgramWinService).Namespace);
        public static RalrovoTraceSource Engine { get { return m_TraceSource; } }
    }
}
