/*
 * A JSON response carrying project base infos along with the paging offset, server time and server
 * state of INextOffsetResponse; the attributes set the camel-case wire names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RALROVO.SCADA.Modules.Notifications.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
    [DataContract(Name = "getProjectBaseInfoWithAlarmsDpsResponse")]
    public class GetProjectBaseInfoWithAlarmsDpsResponse : INextOffsetResponse
    {
        public GetProjectBaseInfoWithAlarmsDpsResponse()
        {
            // Starts as an empty list rather than null, so a new response can be added to without
            // a null check.
            ProjectBaseInfos = new List<ProjectBaseInfo>();
        }

        [JsonProperty(PropertyName = "projectBaseInfos")]
        public List<ProjectBaseInfo> ProjectBaseInfos;

        //INextOffsetResponse section
        [JsonProperty(PropertyName = "nextOffset")]
        public int NextOffset { get; set; }

        [JsonProperty(PropertyName = "serverTime")]
        public DateTime ServerTime { get; set; }


        [JsonProperty(PropertyName = "serverState")]
        public string ServerState { get; set; }
    }
}
