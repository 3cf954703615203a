using Microsoft.Extensions.Logging;
using System.Text;

namespace RALROVO.Core.Logging
{
    public enum LogScopeLevel
    {
        /// <summary>
        /// Explicit values keep MainInfo below FullInfo, so a numeric comparison can treat FullInfo
        /// as the more detailed level.
        /// </summary>
        MainInfo = 0, FullInfo = 1
    }

    /// <summary>
    /// Lets a logger ask its provider about levels, scopes and line headers by a numeric category
    /// id.
    /// </summary>
    public interface ILoggerProviderInfo
    {
        /// <summary>
        /// Is logger Level Enabled. Check BuildLogLineHeader method first. 
        /// </summary>
        /// <param name="categoryId">yourLoggerImplementation.Category</param>
        /// <param name="logLevel">Level</param>
        bool IsLevelEnabled(int categoryId, LogLevel logLevel);

        /// <summary>
        /// Is scope Enabled.
        /// </summary>
        /// <param name="categoryId">yourLoggerImplementation.Category</param>
        bool IsScopeEnabled(int categoryId);

        /// <summary>
        /// Returns prepared header string.
        /// </summary>
        /// <param name="categoryId">yourLoggerImplementation.Category</param>
        /// <param name="logLevel">Level</param>
        /// <param name="eventId">EventId</param>
        StringBuilder BuildLogLineHeader(int categoryId, LogLevel logLevel, EventId eventId);
    }


    /// <summary>
    /// Receives scope items tagged with the detail level at which they should be logged.
    /// </summary>
    public interface ILogScopeItems
    {
        /// <summary>
        /// Add log scope items for later logging to log item
        /// </summary>
        /// <param name="level">Detail level of log item</param>
        /// <param name="logItems">Scope items</param>
        void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems);
    }
}
