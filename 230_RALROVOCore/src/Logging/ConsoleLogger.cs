/*
 * Writes log entries to the console in a color chosen by level. Each logger holds a category id
 * and asks its provider whether a level is enabled and for the header text. It then appends the
 * message, indented to the header's width on continuation lines, and writes the whole line under a
 * lock on Console.Out.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Logging
{
    public class ConsoleLogger : ILogger
    {
        int m_CategoryId;
        ILoggerProviderInfo m_ProviderInfo;

        Dictionary<LogLevel, ConsoleColor> m_LevelColor = new Dictionary<LogLevel, ConsoleColor>();

        public ConsoleLogger(int categoryId, ILoggerProviderInfo providerInfo)
        {
            m_CategoryId = categoryId;
            m_ProviderInfo = providerInfo;

            m_LevelColor.Add(LogLevel.Trace, ConsoleColor.Gray);
            m_LevelColor.Add(LogLevel.Debug, ConsoleColor.Gray);
            m_LevelColor.Add(LogLevel.Information, ConsoleColor.White);
            m_LevelColor.Add(LogLevel.Warning, ConsoleColor.Yellow);
            m_LevelColor.Add(LogLevel.Error, ConsoleColor.Red);
            m_LevelColor.Add(LogLevel.Critical, ConsoleColor.Red);
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return m_ProviderInfo.IsLevelEnabled(m_CategoryId, logLevel);
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel)) { return; }

            string inputMessage = formatter == null ? "<no log message formatter>" : LoggerUtils.FormatInputMessage(state, exception, formatter);
            var headerBuilder = m_ProviderInfo.BuildLogLineHeader(m_CategoryId, logLevel, eventId);
            // Passing the header length to IndentMultiline lines up every continuation line under
            // the first character of the message.
            headerBuilder.Append(LoggerUtils.IndentMultiline(inputMessage, headerBuilder.Length));
            headerBuilder.Append(Environment.NewLine);

            // Levels absent from the map, such as LogLevel.None, fall back to gray.
            if (!m_LevelColor.TryGetValue(logLevel, out ConsoleColor color)) { color = ConsoleColor.Gray; }
            WriteMessage(headerBuilder.ToString(), color);
        }

        private static void WriteMessage(string message, ConsoleColor color = ConsoleColor.Gray)
        {
            // Locking Console.Out keeps one message's color change, write and color restore from
            // interleaving with another thread's; the finally restores the previous color even if
            // the write throws.
            lock (Console.Out)
            {
                ConsoleColor prevColor = Console.ForegroundColor;
                Console.ForegroundColor = color;
                try { Console.Write(message); }
                finally { Console.ForegroundColor = prevColor; }
            }
        }

        /// <summary>
        /// Exposes the same locked, colored writer to other code; WriteLineAction adds a newline.
        /// </summary>
        public static Action<string, ConsoleColor> WriteAction => (m, c) => WriteMessage(m, c);
        public static Action<string, ConsoleColor> WriteLineAction => (m, c) => WriteMessage(m + Environment.NewLine, c);
    }
}
