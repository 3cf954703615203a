/*
 * Every caller gets the same LoggerProxy wrapping the given trace source, whatever category name
 * it passes. Adding providers throws NotSupportedException.
 */
using RALROVO.Core.Logging;
using System;

namespace Microsoft.Extensions.Logging
{
    public class LoggerFactoryProxy : ILoggerFactory, IDisposable
    {
        private RalrovoTraceSource m_TraceSource = null;
        private LoggerProxy m_TraceSourceLogger;

        public LoggerFactoryProxy(RalrovoTraceSource traceSource)
        {
            m_TraceSource = traceSource;
            // With a null trace source no logger is built, so CreateLogger returns null.
            m_TraceSourceLogger = m_TraceSource == null ? null : new LoggerProxy(m_TraceSource);
        }

        public void AddProvider(ILoggerProvider provider)
        {
            throw new NotSupportedException();
        }

        public ILogger CreateLogger(string categoryName)
        {
            return m_TraceSourceLogger;
        }

        public void Dispose()
        {
        }
    }
}
