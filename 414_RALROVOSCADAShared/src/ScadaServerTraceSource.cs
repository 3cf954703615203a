using RALROVO.Core.Logging;
using Microsoft.Extensions.Logging;
using RALROVO.Core.License;

namespace RALROVO.SCADA.Shared
{
    /// <summary>
    /// Singleton, který pro tracování probíhajích v rámci celého SCADA serveru.
    /// </summary>
    public static class ScadaServerTraceSource
    {
        private static RalrovoTraceSource m_TraceSource;

        private static ILoggerFactory m_LoggerFactory;

        /// <summary>
        /// Initialize trace source for SCADA service.
        /// </summary>
        /// <param name="loggerFactory"></param>
        public static void Initialize(ILoggerFactory loggerFactory)
        {
            // Initialize must run before Engine or LoggerFactory are read, because both stay null
            // until then.
            m_TraceSource = new RalrovoTraceSourceLogger(loggerFactory.CreateLogger("ZalnofenSCADAServer"));
            m_LoggerFactory = loggerFactory;

            // The licence logger factory is set before the licence check object is created, so
            // that check can already log through it.
            AutoLicenceLoggerHolder.SetLoggerFactory(loggerFactory);
            new AutoLicenceCheck();
        }

        public static RalrovoTraceSource Engine
        {
            get { return m_TraceSource; }
        }

        public static ILoggerFactory LoggerFactory
        {
            get { return m_LoggerFactory; }
        }
    }
}
