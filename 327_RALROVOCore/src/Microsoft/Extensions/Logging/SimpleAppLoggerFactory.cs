/*
 * A minimal logger for small console or batch tools, exposed through an ILoggerFactory. The
 * factory builds a single SimpleAppLogger at construction and returns it for every category. That
 * logger sends each message to an optional console callback, coloured by level, and to an optional
 * log file. The file name is stamped with the start time so each run writes its own file. Creating
 * the logger immediately writes a START entry. If a file write fails, file output is switched off
 * for the rest of the logger's life instead of throwing to the caller.
 */
using RALROVO.Core.Logging;
using System;
using System.Text;

namespace Microsoft.Extensions.Logging
{
    /// <summary>    Logger factory for SimpleAppLogger for instances of ILogger.    </summary>
    /// <seealso cref="T:System.IDisposable"/>
    public class SimpleAppLoggerFactory : ILoggerFactory
    {
        /// <summary>    The m logger.    </summary>
        private ILogger m_Logger;

        /// <summary>    Creates a new logger instance.    </summary>
        /// <param name="consoleWriteLine">The console write line.</param>
        /// <returns>    The logger instance.    </returns>
        public SimpleAppLoggerFactory(Action<string, ConsoleColor> consoleWriteLine)
            : this(null, null, consoleWriteLine)
        { }

        /// <summary>    Creates a new logger instance.    </summary>
        /// <param name="path">      Full pathname of the file.</param>
        /// <param name="baseFileName">Filename of the base file.</param>
        /// <returns>    The logger instance.    </returns>
        public SimpleAppLoggerFactory(string path, string baseFileName)
            : this(path, baseFileName, null)
        { }

        /// <summary>    Creates a new logger instance.    </summary>
        /// <param name="path">            Full pathname of the file.</param>
        /// <param name="baseFileName">    Filename of the base file.</param>
        /// <param name="consoleWriteLine">The console write line.</param>
        /// <returns>    The logger instance.    </returns>
        public SimpleAppLoggerFactory(string path, string baseFileName, Action<string, ConsoleColor> consoleWriteLine)
        {
            // A null path turns file logging off and leaves only the console callback. Otherwise
            // the name is the start time plus baseFileName; a run started at 14:05:09 with
            // baseFileName "app" gives a name ending in "--14-05-09--app.log", inside path.
            string file = path == null ? null : System.IO.Path.Combine(path, string.Format("{0:yyyy-MM-dd--HH-mm-ss}--{1}.log", DateTime.Now, baseFileName));

            // The logger exists from construction, so the START line is written even if
            // CreateLogger is never called.
            m_Logger = new SimpleAppLogger(file, consoleWriteLine);
        }

        /// <summary>    Adds a provider.    </summary>
        /// <param name="provider">The provider.</param>
        public void AddProvider(ILoggerProvider provider)
        {
        }

        /// <summary>    Creates a new logger instance.    </summary>
        /// <param name="categoryName">The category name.</param>
        /// <returns>    The logger instance.    </returns>
        public ILogger CreateLogger(string categoryName)
        {
            // Category names are ignored; all callers share this one logger and its file.
            return m_Logger;
        }

        /// <summary>    Releases the unmanaged resources used by this class and optionally releases the managed resources.    </summary>
        public void Dispose()
        { }
    }

    /// <summary>    Jednoduchý logger pro odchytový / kompilační program.    </summary>
    public class SimpleAppLogger : ILogger
    {
        /// <summary>    Cílový soubor se zprávami.    </summary>
        private string m_File;

        /// <summary>    Akce pro logování zpráv v
        ///              konzoli.    </summary>
        private Action<string, ConsoleColor> m_ConsoleWriteLine;

        /// <summary>    Přidá zprávu každého nového spuštění.    </summary>
        public SimpleAppLogger(string file, Action<string, ConsoleColor> consoleWriteLine)
        {
            m_File = file;
            m_ConsoleWriteLine = consoleWriteLine;

            // Writes START to both sinks, so every run's file begins with a START line.
            Log(LogLevel.Information, "START");
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        /// <summary>
        /// Every level is reported enabled, so Debug and Trace messages are written too.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel)
        {
            return true;
        }

        /// <summary>Zaloguje jednu zprávu do cílového souboru, a ke každé zprávě přidá info o čase a typu.</summary>
        /// <param name="exception">    The exception.</param>
        private void Log(LogLevel level, String text, Exception exception = null)
        {
            // The exception text is appended before both sinks, so the console and the file get
            // the same body.
            if (exception != null)
                text = text + Environment.NewLine + exception.ToString();

            if (m_ConsoleWriteLine != null)
            {
                ConsoleColor color;
                // Information is white, Warning yellow, Error and Critical red, and everything
                // else (Trace, Debug, None) gray.
                switch (level)
                {
                    case LogLevel.Information:
                        color = ConsoleColor.White;
                        break;

                    case LogLevel.Warning:
                        color = ConsoleColor.Yellow;
                        break;

                    case LogLevel.Error:
                        color = ConsoleColor.Red;
                        break;

                    case LogLevel.Critical:
                        color = ConsoleColor.Red;
                        break;

                    default:
                        color = ConsoleColor.Gray;
                        break;
                }

                // The console receives the bare text without the timestamp or level tag that the
                // file line carries.
                m_ConsoleWriteLine(text, color);
            }

            if (m_File != null)
            {
                try
                {
                    // Each call opens, appends and closes the file, so entries are flushed
                    // immediately. The level tag is the first three letters of the enum name, for
                    // example "[Inf]" or "[War]", giving lines such as "14-05-09 [Err] - text".
                    System.IO.File.AppendAllText(m_File, string.Format("{0:HH-mm-ss} [{1}] - {2}{3}", DateTime.Now, level.ToString().Substring(0, 3), text, Environment.NewLine), System.Text.Encoding.UTF8);
                }
                catch
                {
                    // After one failed write m_File is null, so the check above skips file output
                    // from then on, while the console keeps working.
                    m_File = null;
                }
            }
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            // Without a formatter a fixed placeholder is logged instead of the state, so the entry
            // is still recorded.
            string message = formatter == null ? "<no log message formatter>" : LoggerUtils.FormatInputMessage(state, formatter);
            Log(logLevel, message, exception);
        }
    }
}
