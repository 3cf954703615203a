/*
 * A process-wide log that appends one timestamped line per entry to a file. The default file is
 * next to the program, and its path can be changed.
 */
using System;
using System.IO;

namespace WpfSetup.Helpers
{
    /// <summary>
    /// The installer's log: one line per entry in WpfSetup.log beside the program.
    /// </summary>
    public static class LogController
    {
        public const string BackupActionName = "Backup";

        /// <summary>
        /// Serializes appends from several threads so lines are not interleaved within this
        /// process.
        /// </summary>
        private static readonly object _Lock = new object();

        public static string LogFilePath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WpfSetup.log");

        public static void Info(string message) => Write("INFO", message);

        public static void Warning(string message) => Write("WARNING", message);

        /// <summary>
        /// The exception's full text is added after the message, stack trace included.
        /// </summary>
        public static void Error(string message, Exception exception = null) =>
            Write("ERROR", exception == null ? message : message + " " + exception);

        public static void Action(string action, string productName) => Write("ACTION", action + ": " + productName);

        private static void Write(string level, string message)
        {
            lock (_Lock)
            {
                try
                {
                    // Each line looks like "<timestamp> ERROR <message>".
                    File.AppendAllText(LogFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}{Environment.NewLine}");
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
