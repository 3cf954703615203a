/*
 * Plain input and output shapes for listing domains with their project counts and for invalidating
 * cached data. The invalidation input carries one flag per cache and writes all four flags into
 * log scope items, so every invalidation request shows which caches were targeted.
 */
using System.Collections.Generic;
using RALROVO.Core.Logging;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    public class GetDomainInfoInput { }

    public class GetDomainInfoOutput
    {
        public List<DomainInfo> List { get; set; }
    }

    public class DomainInfo
    {
        public string Name { get; set; }

        public int ProjectCount { get; set; }
    }

    public class InvalidateCacheInput : ILogScopeItems
    {
        public bool InvalidateAuthToken { get; set; }
        public bool InvalidateProjectCache { get; set; }
        public bool InvalidateScadaCache { get; set; }
        public bool InvalidateScadaProjectCache { get; set; }

        /// <summary>
        /// Adds each flag under a camel-case key; the meaning of the two trailing true arguments is
        /// defined by LogScopeItems.Add.
        /// </summary>
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add("invalidateAuthToken", InvalidateAuthToken, true, true);
            logItems.Add("invalidateProjectCache", InvalidateProjectCache, true, true);
            logItems.Add("invalidateScadaCache", InvalidateScadaCache, true, true);
            logItems.Add("invalidateScadaProjectCache", InvalidateScadaProjectCache, true, true);
        }
    }

    public class InvalidateCacheOutput { }
}
