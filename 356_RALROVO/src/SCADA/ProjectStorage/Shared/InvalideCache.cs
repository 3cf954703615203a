/*
 * A request that selects the caches to invalidate, the projects cache and the file changes cache,
 * each by its own flag. The response carries no data and logs nothing beyond its base.
 */
using RALROVO.Core2.Rest.Validation;
using RALROVO.Core.Logging;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class InvalidateCacheInput : BaseInput
    {
        public bool InvalidateProjectsCache { get; set; }

        public bool InvalidateFileChangesCache { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("InvalidateProjectsCache", this.InvalidateProjectsCache);
            logItems.Add("InvalidateFileChangesCache", this.InvalidateFileChangesCache);
        }
    }

    public class InvalidateCacheOutput : BaseOutput
    {
    }
}
