/*
 * Extension methods that each log one message through an ILogger at a fixed level, all funnelling
 * into ScopeLog, which builds the final text and hands any exception along.
 */
using System;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Logging
{
    /// <summary>
    /// Logs a message under a log scope: the scope's text leads the message; the message is
    /// formatted with its arguments by position ({0}, {1}…).
    /// </summary>
    public static class ScopeLogExtensions
    {
        public static void ScopeLogTrace(this ILogger logger, LogScope logScope, string message, params object[] args) => ScopeLog(logger, LogLevel.Trace, logScope, null, message, args);
        public static void ScopeLogDebug(this ILogger logger, LogScope logScope, string message, params object[] args) => ScopeLog(logger, LogLevel.Debug, logScope, null, message, args);
        public static void ScopeLogInformation(this ILogger logger, LogScope logScope, string message, params object[] args) => ScopeLog(logger, LogLevel.Information, logScope, null, message, args);
        public static void ScopeLogWarning(this ILogger logger, LogScope logScope, string message, params object[] args) => ScopeLog(logger, LogLevel.Warning, logScope, null, message, args);
        public static void ScopeLogError(this ILogger logger, LogScope logScope, string message, params object[] args) => ScopeLog(logger, LogLevel.Error, logScope, null, message, args);
        public static void ScopeLogError(this ILogger logger, LogScope logScope, Exception exception, string message, params object[] args) => ScopeLog(logger, LogLevel.Error, logScope, exception, message, args);

        static void ScopeLog(ILogger logger, LogLevel level, LogScope logScope, Exception exception, string message, object[] args)
        {
            // Returning before any formatting means a disabled level costs no string work.
            if (!logger.IsEnabled(level))
                return;
            // string.Format runs only when arguments are given, so a message with literal braces
            // and no arguments is logged as written instead of throwing.
            string text = args != null && args.Length > 0 ? string.Format(message, args) : message;
            if (logScope != null)
                text = logScope + " " + text;
            // The finished text is the log state, and the formatter returns it unchanged; the
            // exception travels separately for the provider to render.
            logger.Log(level, default(EventId), text, exception, (s, e) => s);
        }
    }
}
