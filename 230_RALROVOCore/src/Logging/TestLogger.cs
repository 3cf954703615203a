/*
 * Writes each enabled log call as one line to an xUnit test output helper, prefixed with the level
 * name; the provider decides which levels pass.
 */
using System;
using Microsoft.Extensions.Logging;
using Xunit.Abstractions;

namespace RALROVO.Core.Logging
{
    // A logging provider that logs in tests Output
    // a TestLogger instance is created for entire log category
    public class TestLogger : ILogger
    {
        private int m_CategoryId;
        private ILoggerProviderInfo m_ProviderInfo;
        private ITestOutputHelper m_Output;

        public TestLogger(int categoryId, ILoggerProviderInfo providerInfo, ITestOutputHelper output)
        {
            m_CategoryId = categoryId;
            m_ProviderInfo = providerInfo;
            m_Output = output;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            // Not implemented
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return m_ProviderInfo.IsLevelEnabled(m_CategoryId, logLevel);
        }

        private System.Collections.Generic.Dictionary<LogLevel, ConsoleColor> m_LevelColor = new System.Collections.Generic.Dictionary<LogLevel, ConsoleColor>();


        // writes a formatted line to test output
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, System.Exception exception, System.Func<TState, System.Exception, string> formatter)
        {
            // A missing output helper turns every call into a silent no-op.
            if (m_Output == null || !IsEnabled(logLevel))
            {
                return;
            }

            // The formatter is given null for the exception, which is appended separately below;
            // without a formatter the text starts empty.
            string text = formatter == null ? string.Empty : formatter(state, null);

            if (exception != null)
            {
                // The newline is inserted only when there is text, so an exception with no message
                // appears on the first line.
                text = string.Format("{0}{1}{2}", text, (string.IsNullOrWhiteSpace(text) ? string.Empty : Environment.NewLine), exception);
            }

            // LogLevel prints by name, e.g. "Warning: disk low".
            m_Output.WriteLine(string.Format("{0}: {1}", logLevel, text));
        }
    }
}
