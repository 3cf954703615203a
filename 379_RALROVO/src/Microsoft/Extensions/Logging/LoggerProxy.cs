/*
 * Adapts the logging interface to a RalrovoTraceSource. Each Log call maps the LogLevel to a
 * TraceEventType, builds the message text and forwards it with the event's numeric id. BeginScope
 * returns null, and IsEnabled reports every level as enabled.
 */
using RALROVO.Core.Logging;
using System;
using System.Diagnostics;

namespace Microsoft.Extensions.Logging
{
    public class LoggerProxy : ILogger
    {
        /// <summary>
        /// The field is static, so constructing any LoggerProxy replaces the trace source used by
        /// every existing instance.
        /// </summary>
        private static RalrovoTraceSource m_TraceSource;

        public LoggerProxy(RalrovoTraceSource traceSource)
        {
            m_TraceSource = traceSource;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return true;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // IsEnabled always returns true, so only a null trace source ends the call here.
            if (!IsEnabled(logLevel) || m_TraceSource == null)
                return;

            TraceEventType type;
            switch (logLevel)
            {
                // Trace and Debug both become Verbose, LogLevel.None logs nothing, and values
                // outside the enum fall back to Information.
                case LogLevel.Trace:       type = TraceEventType.Verbose; break;
                case LogLevel.Debug:       type = TraceEventType.Verbose; break;
                case LogLevel.Information: type = TraceEventType.Information; break;
                case LogLevel.Warning:     type = TraceEventType.Warning; break;
                case LogLevel.Error:       type = TraceEventType.Error; break;
                case LogLevel.Critical:    type = TraceEventType.Critical; break;
                case LogLevel.None: return;
                default:                   type = TraceEventType.Information; break;
            }
            
            // A formatter takes precedence. Otherwise the text is the state's string form, then a
            // newline and the exception. A null state with an exception therefore gives text that
            // starts with the newline.
            string text = string.Empty;
            if (formatter != null)
            {
                text = formatter(state, exception);
            }
            else
            {
                if (state != null)
                    text += state;

                if (exception != null)
                    text += Environment.NewLine + exception;
            }

            // Only the numeric id is passed on; the EventId name is dropped.
            if (m_TraceSource != null)
                m_TraceSource.TraceEvent(type, eventId.Id, text);
        }
    }
}
