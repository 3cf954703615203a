/*
 * Turns each enabled log call into one text line, made of a header built by the provider, the
 * message and a newline, and passes it to a file log service that other loggers can share. Level
 * filtering and header format are asked of the provider on every call, so settings changes apply
 * without recreating the logger.
 */
using System;
using System.Text;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Logging
{
    // A logging provider that logs formatted lines into file
    // multiple FileLoggers gets data categoryId and level from its parent FileLogerProvider
    // FileLogger uses IFileLogService API.
    public class FileLogger : ILogger
    {

        private int m_CategoryId;
        private ILoggerProviderInfo m_ProviderInfo;
        private IFileLogService m_FileLogService;

        public FileLogger(int categoryId, ILoggerProviderInfo providerInfo, IFileLogService fileLogService)
        {
            m_CategoryId = categoryId;
            m_ProviderInfo = providerInfo;
            m_FileLogService = fileLogService;
        }

        /// <summary>
        /// Scopes are not supported; callers receive null rather than a disposable.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state)
        {
            // Not implemented
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return m_ProviderInfo.IsLevelEnabled(m_CategoryId, logLevel);
        }


        // writes a formatted line to log
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, System.Exception exception, System.Func<TState, System.Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            // Without a formatter a fixed placeholder replaces the message, and the exception is
            // then not written either.
            string message = formatter == null ? "<no log message formatter>" : LoggerUtils.FormatInputMessage(state, exception, formatter);

            StringBuilder sb = m_ProviderInfo.BuildLogLineHeader(m_CategoryId, logLevel, eventId);

            // The header width is handed to IndentMultiline together with the message for its
            // continuation lines.
            int prefixLength = sb.Length;
            sb.Append(LoggerUtils.IndentMultiline(message, prefixLength));
            sb.Append(System.Environment.NewLine);

            m_FileLogService.Write(sb.ToString());
        }
    }
}
