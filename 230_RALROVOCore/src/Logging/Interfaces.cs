using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Logging
{
    /// <summary>
    /// Declaration order fixes the underlying values (0, 1, 2); reordering members changes stored
    /// or compared numbers.
    /// </summary>
    public enum FileLogServiceStatus
    {
        NotInitialized,
        Ready,
        Failed
    }

    /// <summary>
    /// File Log Service
    /// </summary>
    public interface IFileLogService
    {

        /// <summary>
        /// Gets stutus of FileLogService
        /// </summary>
        /// <returns>FileLogServiceStatus</returns>
        FileLogServiceStatus GetStatus();

        /// <summary>
        /// Update loggger settings from appSettings.json.
        /// </summary>
        /// <param name="settings">loggger settings file</param>
        void UpdateSettings(LoggerSettingsFile settings);


        /// <summary>
        /// Write new line to log file immediatelly.
        /// </summary>
        /// <param name="text">text to write</param>
        void Write(string text);

        /// <summary>
        /// Write all buffered data.
        /// </summary>
        void Flush();

        /// <summary>
        /// Use only for on exit/dispose, can be slow. Write all buffered data asynchronously and then change status to FileLogServiceStatus.NotInitialized.
        /// </summary>
        void Dispose();
    }

}
