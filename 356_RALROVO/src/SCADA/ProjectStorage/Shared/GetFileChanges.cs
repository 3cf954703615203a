/*
 * Request and response for querying file change times per project, with optional From and To
 * bounds and flags for plain, static and data files. The output lists the latest change times for
 * each project together with a NextFrom time.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RALROVO.Core2.Rest.Validation;
using RALROVO.Core.Logging;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    #region Input data

    public class GetFileChangesInput : BaseInput
    {
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public bool Files { get; set; }
        public bool StaticFiles { get; set; }
        public bool DataFiles { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("From", this.From);
            logItems.Add("To", this.To);
            logItems.Add("Files", this.Files);
            logItems.Add("StaticFiles", this.StaticFiles);
            logItems.Add("DataFiles", this.DataFiles);
        }
    }



    #endregion


    #region Output data

    /// <summary>
    /// Adds the project id and the latest plain-file change time to the static and data change
    /// times inherited from GetFileChangesItemData.
    /// </summary>
    public class GetFileChangesItem : GetFileChangesItemData
    {
        public Guid ProjectId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastFileChangeAt { get; set; }
    }

    public class GetFileChangesItemData
    {
        /// <summary>
        /// With NullValueHandling.Ignore, Json.NET leaves these times out of the JSON when they are
        /// null instead of writing null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastStaticFileChangeAt { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastDataFileChangeAt { get; set; }

    }

    public class GetFileChangesOutput : BaseOutput
    {
        public List<GetFileChangesItem> Changes;
        public DateTime NextFrom;

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            // Logs the number of changes, not the items themselves.
            logItems.Add("Changes.Count", this.Changes.Count);
            logItems.Add("NextFrom", this.NextFrom);
        }
    }

    #endregion
}
