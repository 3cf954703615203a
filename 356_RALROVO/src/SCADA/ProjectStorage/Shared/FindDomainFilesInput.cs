/*
 * Input listing domain names to look up; it logs their count and then every name at Detail level
 * or only the first one otherwise.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class FindDomainFilesInput : BaseInput
    {
        public string[] DomainNames { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add(nameof(DomainNames) + ".Count", DomainNames?.Length, true, true);
            // With three names at a level other than Detail, only DomainNames[0] is logged.
            if (DomainNames?.Length > 0)
                for (int i = 0; i < (level == LogScopeLevel.Detail ? DomainNames.Length : 1); i++)
                    logItems.Add(nameof(DomainNames) + $"[{i}]", DomainNames[i], true, true);
        }
    }
}
