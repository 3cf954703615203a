/*
 * Sends each message to an optional console callback, colored by level, and appends it with a
 * timestamp to an optional UTF-8 file. The generic Log builds the text and hands it to the private
 * Log, which writes to whichever of the two outputs is set. Construction immediately logs an
 * Information "START" entry.
 */
using System;
using System.IO;
using System.Text;

namespace Microsoft.Extensions.Logging
{
    public class SimpleAppLogger : ILogger
    {
        private Action<string, ConsoleColor> m_ConsoleWriteLine;
        private string m_File;
        
        public SimpleAppLogger(string file, Action<string, ConsoleColor> consoleWriteLine)
        {
            m_File = file;
            m_ConsoleWriteLine = consoleWriteLine;
            // This runs after both fields are set, so the START entry reaches the console and the
            // file.
            Log(LogLevel.Information, "START");
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return true;
        }

        private void Log(LogLevel level, string text)
        {
            if (m_ConsoleWriteLine != null)
            {
                ConsoleColor color;
                switch (level)
                {
                    // Information is white, Warning yellow and Error red; Trace, Debug, Critical
                    // and any other level are gray.
                    case LogLevel.Information: color = ConsoleColor.White; break;
                    case LogLevel.Warning:     color = ConsoleColor.Yellow; break;
                    case LogLevel.Error:       color = ConsoleColor.Red; break;
                    default:                   color = ConsoleColor.Gray; break;
                }
                m_ConsoleWriteLine(text, color);
            }

            if (m_File != null)
            {
                try
                {
                    // The time uses dashes and the level name is cut to three letters, giving for
                    // example "14-05-09 [Inf] - text". Each call opens, appends to and closes the
                    // file.
                    string line = $"{DateTime.Now:HH-mm-ss} [{level.ToString().Substring(0, 3)}] - {text}{Environment.NewLine}";
                    File.AppendAllText(m_File, line, Encoding.UTF8);
                }
                catch
                {
                    // After any failure while building or writing the line, file output stays off
                    // for the rest of this logger's life. Only the console callback keeps
                    // receiving messages.
                    m_File = null;
                }
            }
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            // The text is built the same way as in LoggerProxy: a formatter wins, otherwise the
            // state and then the exception on a new line. eventId is not used.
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

            Log(logLevel, text);
        }
    }
}
