/*
 * Adapts TraceSource-style TraceEvent calls onto an ILogger, translating the event type into a log
 * level and the id into an EventId; a null logger turns every call into a no-op.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;

namespace RALROVO.Core.Logging
{
    [Obsolete("Use .NET Core logging facility")]
    public class RalrovoTraceSource
    {
        private ILogger m_Logger;
        /// <summary>
        /// Longest name seen by ValidateName across all instances; volatile so other threads read
        /// the latest value.
        /// </summary>
        private static volatile int m_MaxTraceSourceNameLength;
        internal static int MaxTraceSourceNameLength { get { return m_MaxTraceSourceNameLength; } }

        public RalrovoTraceSource(ILogger logger)
        {
            m_Logger = logger;
        }

        private string ValidateName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) { name = string.Empty; }
            if (name.Length > m_MaxTraceSourceNameLength) { m_MaxTraceSourceNameLength = name.Length; }
            return name;
        }

        /// <summary>
        /// Static form that tolerates a null source.
        /// </summary>
        public static void TraceEvent(RalrovoTraceSource source, TraceEventType eventType, int id, string format, params object[] args)
        {
            if (source != null) { source.TraceEvent(eventType, id, format, args); }
        }

        private static LogLevel GetLogLevel(TraceEventType eventType)
        {
            // Verbose and every unlisted type, such as Start or Stop, map to Trace.
            switch (eventType)
            {
                case TraceEventType.Critical: return LogLevel.Critical;
                case TraceEventType.Error: return LogLevel.Error;
                case TraceEventType.Information: return LogLevel.Information;
                case TraceEventType.Verbose: return LogLevel.Trace;
                case TraceEventType.Warning: return LogLevel.Warning;
                default: return LogLevel.Trace;
            }
        }

        /// <summary>
        /// Passes the message through unchanged; the exception argument is ignored, and callers
        /// here pass none.
        /// </summary>
        private static string DefaultFormatter(string message, Exception exception) { return message; }

        public virtual void TraceEvent(TraceEventType eventType, int id)
        {
            m_Logger?.Log(GetLogLevel(eventType), new EventId(id), string.Empty, null, DefaultFormatter);
        }

        public virtual void TraceEvent(TraceEventType eventType, int id, string message)
        {
            m_Logger?.Log(GetLogLevel(eventType), new EventId(id), message, null, DefaultFormatter);
        }

        public virtual void TraceEvent(TraceEventType eventType, int id, string format, params object[] args)
        {
            // The message is formatted before the logger is called, so string.Format runs even for
            // entries the logger drops.
            m_Logger?.Log(GetLogLevel(eventType), new EventId(id), string.Format(format, args), null, DefaultFormatter);
        }

        public void Flush() { }
    }
}
