/*
 * Carries one page of alarm history incidents back to the caller, with the offset for the next
 * page and the server's time and state. It uses JSON names set by JsonProperty.
 */
using System;
using System.Collections.Generic;

using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Modules.Notifications.Shared.Data;

using Newtonsoft.Json;


namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  public class GetAlarmHistoryResponse : INextOffsetResponse
  {
    [JsonProperty(PropertyName = "incidents")]
    public List<NotificationsAlarmHistoryIncident> Incidents { get; set; }

    [JsonProperty(PropertyName = "nextOffset")]
    public Int32 NextOffset { get; set; }

    [JsonProperty(PropertyName = "serverTime")]
    public DateTime ServerTime { get; set; }

    [JsonProperty(PropertyName = "serverState")]
    public String ServerState { get; set; }

    /// <summary>
    /// Starting with an empty list means a response built in code can have incidents added without
    /// a null check.
    /// </summary>
    public GetAlarmHistoryResponse()
    {
      this.Incidents = new List<NotificationsAlarmHistoryIncident>();
    }
  }
}
