/*
 * Provides one shared, lazily created-with-the-type trace source named "WebServer" for the web
 * server's logging.
 */
using RALROVO.Core.Logging;

namespace RALROVO.WebServer {
    public static class WebServerTraceSource {
        static RalrovoTraceSource m_TraceSource = new RalrovoTraceSource("WebServer");

        public static RalrovoTraceSource Engine {
            get {
                return m_TraceSource;
            }
        }
    }
}
