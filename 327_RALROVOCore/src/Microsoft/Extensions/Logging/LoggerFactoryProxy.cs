/*
 * Adapters that plug this library's loggers into Microsoft.Extensions.Logging. The extension
 * methods add the console or file provider to an existing ILoggerFactory and return the same
 * factory so calls can be chained. LoggerFactoryProxy and LoggerProxy route ILogger calls to a
 * System.Diagnostics.TraceSource. The factory builds one LoggerProxy up front and hands that same
 * instance to every category. The proxy maps each log level to a TraceEventType and writes the
 * formatted message and any exception as a single trace event.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;

namespace Microsoft.Extensions.Logging
{
    using RALROVO.Core.Logging;

    public static class LoggerFactoryExtensions
    {
        /// <summary>
        /// Přidá do závodu RALROVO ILoggerFactory providera pro konzoli.
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="loggingConfigSection">"Logging" sekce z aplikačního configu.</param>
        public static ILoggerFactory AddRalrovoConsole(this ILoggerFactory factory, IConfigurationSection loggingConfigSection = null)
        {
            // A null factory is returned unchanged and no provider is created.
            if (factory != null)
                factory.AddProvider(new ConsoleLoggerProvider(loggingConfigSection));

            return factory;
        }

        /// <summary>
        /// Přidá do závodu RALROVO ILoggerFactory providera pro log file.
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="defaultFilePath">Pokud není specifikována v loggingConfigSection, cílový log soubor.</param>
        /// <param name="loggingConfigSection">"Logging" sekce z aplikačního configu.</param>
        /// <returns></returns>
        public static ILoggerFactory AddRalrovoFile(this ILoggerFactory factory, string defaultFilePath, IConfigurationSection loggingConfigSection = null)
        {
            // The file provider receives defaultFilePath and the config section; its third
            // argument is always null here.
            if (factory != null)
                factory.AddProvider(new FileLoggerProvider(defaultFilePath, loggingConfigSection, null));

            return factory;
        }
    }

    /// <summary>
    /// ILoggerFactory over one TraceSource; category names are ignored.
    /// </summary>
    public class LoggerFactoryProxy : ILoggerFactory
    {
        private TraceSource m_TraceSource;
        private LoggerProxy m_TraceSourceLogger;

        /// <summary>    Constructor.    </summary>
        /// <param name="traceSource">The trace source.</param>
        public LoggerFactoryProxy(TraceSource traceSource)
        {
            m_TraceSource = traceSource;
            // With no trace source there is no logger, so CreateLogger then returns null.
            m_TraceSourceLogger = m_TraceSource == null ? null : new LoggerProxy(m_TraceSource);
        }

        public void AddProvider(ILoggerProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>    Creates a new logger instance.    </summary>
        /// <param name="categoryName">The category name.</param>
        /// <returns>    The logger instance.    </returns>
        public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName)
        {
            // Every category gets the same LoggerProxy, so all output shares the one trace source
            // and its switch.
            return m_TraceSourceLogger;
        }

        public void Dispose()
        { }
    }

    /// <summary>
    /// ILogger that writes each entry as a TraceSource event; scopes are not supported and
    /// BeginScope returns null.
    /// </summary>
    public class LoggerProxy : Microsoft.Extensions.Logging.ILogger
    {
        private TraceSource m_TraceSource;

        public LoggerProxy(TraceSource traceSource)
        {
            m_TraceSource = traceSource;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
        {
            // Every level reports enabled, so the only filtering is LogLevel.None below and
            // whatever the TraceSource's own switch does.
            return true;
        }

        public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, Microsoft.Extensions.Logging.EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel) || (m_TraceSource == null))
            {
                return;
            }

            TraceEventType type;
            // Trace and Debug both map to Verbose and so cannot be told apart in the trace output;
            // levels outside the enum fall back to Information.
            switch (logLevel)
            {
                case LogLevel.Trace:
                    type = TraceEventType.Verbose;
                    break;

                case LogLevel.Debug:
                    type = TraceEventType.Verbose;
                    break;

                case LogLevel.Information:
                    type = TraceEventType.Information;
                    break;

                case LogLevel.Warning:
                    type = TraceEventType.Warning;
                    break;

                case LogLevel.Error:
                    type = TraceEventType.Error;
                    break;

                case LogLevel.Critical:
                    type = TraceEventType.Critical;
                    break;

                case LogLevel.None:
                    // None means "do not log", so the entry is dropped without writing anything.
                    return;

                default:
                    type = TraceEventType.Information;
                    break;
            }

            string logMesage = string.Empty;
            // With a formatter, its text is used and the exception is appended on a new line.
            // Without one, the state's string form is used. For example, state "x" with an
            // exception gives "x", a newline, then the exception's ToString().
            if (formatter != null)
            {
                logMesage = formatter(state, exception);
                if (exception != null)
                    logMesage += Environment.NewLine + exception;
            }
            else
            {
                if (state != null)
                    logMesage += state;
                if (exception != null)
                    logMesage += Environment.NewLine + exception;
            }

            if (m_TraceSource != null)
            {
                // eventId.Id becomes the trace event id; EventId.Name is not written.
                m_TraceSource.TraceEvent(type, eventId.Id, logMesage);
            }
        }
    }
}
