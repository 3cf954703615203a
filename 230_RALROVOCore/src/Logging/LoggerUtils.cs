/*
 * Shared text helpers for log lines: combining a formatted message with an exception, short level
 * names, and re-indenting multi-line messages under a header.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.Core.Logging
{
    public static class LoggerUtils
    {
        private static StringBuilder m_Indenter;
        private static object m_IndenterLock;

        private static Dictionary<LogLevel, string> m_LogLevelText;

        static LoggerUtils()
        {
            m_Indenter = null;
            m_IndenterLock = new object();

            m_LogLevelText = new Dictionary<LogLevel, string>();
            foreach (LogLevel logLevel in Enum.GetValues(typeof(LogLevel)))
            {
                // Information is shortened to "Info"; other levels use their enum names.
                m_LogLevelText.Add(logLevel, logLevel == LogLevel.Information ? "Info" : logLevel.ToString());
            }
        }

        internal static string FormatInputMessage<TState>(TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // The formatter gets a null exception, and the exception text is added once on its own
            // line, or alone when the message is blank.
            string result = formatter == null ? string.Empty : formatter(state, null);
            if (exception != null)
            {
                result = $"{result}{(string.IsNullOrWhiteSpace(result) ? string.Empty : Environment.NewLine)}{exception}";
            }

            return result;
        }

        internal static string GetLogLevelText(LogLevel logLevel)
        {
            string result;
            if (!m_LogLevelText.TryGetValue(logLevel, out result)) { result = logLevel.ToString(); }
            return result;
        }

        internal static string IndentMultiline(string multiline, int indent)
        {
            lock (m_IndenterLock)
            {
                if (multiline.Contains("\r") || multiline.Contains("\n"))
                {
                    // One builder is reused across calls under the lock; a builder grown past
                    // 50000 characters of capacity is replaced so one huge message does not keep
                    // its buffer.
                    if (m_Indenter == null || m_Indenter.Capacity > 50000) { m_Indenter = new StringBuilder(multiline); }
                    else { m_Indenter.Clear(); m_Indenter.Append(multiline); }

                    // Two-character breaks are marked before single ones so "\r\n" counts as one
                    // break; the marker is then expanded, e.g. "a\nb" with indent 4 becomes "a", a
                    // newline and "    b".
                    m_Indenter.Replace("\r\n", "\0");
                    m_Indenter.Replace("\n\r", "\0");
                    m_Indenter.Replace("\n", "\0");
                    m_Indenter.Replace("\r", "\0");
                    m_Indenter.Replace("\0", Environment.NewLine + new string(' ', indent));

                    return m_Indenter.ToString();
                }

                else { return multiline; }
            }
        }
    }
}
