namespace RALROVO.Core.Logging
{
    /// <summary>
    /// Provides interface for object which can be scoped using platform-dependant loggers.
    /// </summary>
    public interface ILogScopeItems
    {
        /// <summary>
        /// Adds scope items to the current platform-dependant logger's scope.
        /// </summary>
        /// <param name="level">The scope level <see cref="LogScopeLevel"/>.</param>
        /// <param name="logItems">Log scope infos to pass to the platform-dependant logging library.</param>
        void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems);
    }
}
