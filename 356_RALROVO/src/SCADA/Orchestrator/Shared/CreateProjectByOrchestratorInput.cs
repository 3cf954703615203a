/*
 * Wraps project messages for the orchestrator: a list holder, and a ProjectMessage subclass that
 * adds file-change data. Its logging override keeps the base class's scope items first, then
 * records only whether FileChanges is present, never its contents.
 */
using System.Collections.Generic;

using RALROVO.Core.Logging;
using Newtonsoft.Json.Converters;
using RALROVO.SCADA.ProjectStorage.Shared;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region ProjectMessageListByOrchestrator

    public class ProjectMessageListByOrchestrator
    {
        public List<ProjectMessageByOrchestrator> Projects { get; set; }
    }
    #endregion

    #region ProjectMessageByOrchestrator

    public class ProjectMessageByOrchestrator : ProjectMessage
    {
        public GetFileChangesItemData FileChanges { get; set; }

        #region ILogScopeItems

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);

            logItems.Add(nameof(FileChanges), FileChanges != null);
        }

        #endregion
    }
    #endregion
}
