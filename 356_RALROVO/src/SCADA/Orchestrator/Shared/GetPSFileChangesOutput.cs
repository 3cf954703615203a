/*
 * Response that lists file change times per project, plus an optional NextFrom time.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Logging;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region GetPSFileChangesItem

    public class GetPSFileChangesItem
    {
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Null timestamps are left out of the JSON instead of being written as null. An item with
        /// only a data change time serializes as ProjectId and LastDataFileChangeAt.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastStaticFileChangeAt { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastDataFileChangeAt { get; set; }
    }
    #endregion

    #region GetPSFileChangesOutput

    public class GetPSFileChangesOutput : ILogScopeItems
    {
        public List<GetPSFileChangesItem> Changes;
        public DateTime? NextFrom;

        #region ILogScopeItems

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            // Logs the list's count under 'Changes.Count' rather than the items themselves.
            logItems.Add(nameof(Changes) + ".Count", Changes.Count);
            logItems.Add(nameof(NextFrom), NextFrom);
        }

        #endregion ILogScopeItems
    }
    #endregion
}
