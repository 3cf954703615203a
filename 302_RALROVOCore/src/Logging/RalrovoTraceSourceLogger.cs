/*
 * Adapts the trace-source API to a Microsoft.Extensions.Logging ILogger. Each TraceEvent overload
 * maps the event type to a log level and logs the message text under the event id. The base is
 * built through its parameterless constructor, so it owns no TraceSource of its own.
 */
namespace RALROVO.Core.Logging
{
    #region .net

    using System;

    using Microsoft.Extensions.Logging;

    #endregion

    [Obsolete("Use .NET Core logging facility")]
    public partial class RalrovoTraceSourceLogger : RalrovoTraceSource
    {
        private ILogger m_Logger;

        public RalrovoTraceSourceLogger(ILogger logger)
        {
            m_Logger = logger;
        }

        /// <summary>
        /// Verbose, and every event type without its own case (Start, Stop, Suspend, Resume,
        /// Transfer), maps to Trace.
        /// </summary>
        private static LogLevel GetLogLevel(System.Diagnostics.TraceEventType eventType)
        {
            switch (eventType)
            {
                case System.Diagnostics.TraceEventType.Critical:
                    return LogLevel.Critical;

                case System.Diagnostics.TraceEventType.Error:
                    return LogLevel.Error;

                case System.Diagnostics.TraceEventType.Information:
                    return LogLevel.Information;

                case System.Diagnostics.TraceEventType.Verbose:
                    return LogLevel.Trace;

                case System.Diagnostics.TraceEventType.Warning:
                    return LogLevel.Warning;

                default:
                    return LogLevel.Trace;
            }
        }

        /// <summary>
        /// Formatter for ILogger.Log; it returns the message state unchanged and ignores the
        /// exception, which these callers always pass as null.
        /// </summary>
        private static String DefaultFormatter(String message, Exception exception)
        {
            return message;
        }

        public override void TraceEvent(System.Diagnostics.TraceEventType eventType, Int32 id)
        {
            // A null logger turns every overload into a no-op.
            m_Logger?.Log(GetLogLevel(eventType), id, String.Empty, null, DefaultFormatter);
        }

        public override void TraceEvent(System.Diagnostics.TraceEventType eventType, Int32 id, String message)
        {
            m_Logger?.Log(GetLogLevel(eventType), id, message, null, DefaultFormatter);
        }

        public override void TraceEvent(System.Diagnostics.TraceEventType eventType, Int32 id, String format, params object[] args)
        {
            // The message is formatted here, so format must match args. A mismatch throws
            // FormatException before anything is logged.
            m_Logger?.Log(GetLogLevel(eventType), id, String.Format(format, args), null, DefaultFormatter);
        }

        /// <summary>
        /// Left empty because ILogger has no flush operation.
        /// </summary>
        public override void Flush()
        {
        }
    }
}
