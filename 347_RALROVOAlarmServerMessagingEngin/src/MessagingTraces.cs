using RALROVO.Core.Logging;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
    /// <summary>
    /// the set of trace sources used by the parts of the messaging engine
    /// </summary>
    public static class MessagingTraces
    {
        /// <summary>
        /// the general engine trace source
        /// </summary>
        public static RalrovoTraceSource Engine { get { return m_TraceSource; } }
        /// <summary>
        /// the trace source of the messages evaluation
        /// </summary>
        public static RalrovoTraceSource Evaluation { get { return m_ETraceSource; } }
        /// <summary>
        /// the debug trace source
        /// </summary>
        public static RalrovoTraceSource Debug { get { return m_DTraceSource; } }
        /// <summary>
        /// the trace source of the message channels
        /// </summary>
        public static RalrovoTraceSource Channels { get { return m_ChannelsSource; } }
        /// <summary>
        /// the trace source of the command processing
        /// </summary>
        public static RalrovoTraceSource CommandProc { get { return m_CommandProc; } }
        /// <summary>
        /// the trace source of the alarm states refresher
        /// </summary>
        public static RalrovoTraceSource AsRefresher { get { return m_AsRefresher; } }
        /// <summary>
        /// the trace source for tagged messages
        /// </summary>
        public static RalrovoTraceSource Tagged { get { return m_TaggedSource; } }
        /// <summary>
        /// These names are the keys the tracing configuration must use to enable or route each
        /// source; renaming one silently detaches it from existing listener settings.
        /// </summary>
        private static RalrovoTraceSource m_TraceSource = new RalrovoTraceSourceTraceSource("JalmeDorMessagingClient_V2");
        private static RalrovoTraceSource m_ETraceSource = new RalrovoTraceSourceTraceSource("JalmeDorMessagingClient_V2_EVAL");
        private static RalrovoTraceSource m_DTraceSource = new RalrovoTraceSourceTraceSource("messaging_debug_trace_V2");
        private static RalrovoTraceSource m_ChannelsSource = new RalrovoTraceSourceTraceSource("JalmeDorMessagingClient_V2_CHNL");
        private static RalrovoTraceSource m_CommandProc = new RalrovoTraceSourceTraceSource("JalmeDorMessagingClient_V2_CMD");
        private static RalrovoTraceSource m_AsRefresher = new RalrovoTraceSourceTraceSource("JalmeDorMessagingClient_V2_REFR");
        /// <summary>
        /// Unlike the others this name has no V2 suffix, so it may be shared with sources of the
        /// same name elsewhere.
        /// </summary>
        private static RalrovoTraceSource m_TaggedSource = new RalrovoTraceSourceTraceSource("JalmeDorMessagingClient_TAGGED");
    }
}
