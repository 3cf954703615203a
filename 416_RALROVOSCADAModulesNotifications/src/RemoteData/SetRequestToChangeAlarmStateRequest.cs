using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  /// <summary>
  /// Each item in Requests pairs one operation with one data point. The response answers with one
  /// result item per data point. A request for one data point names it in DpId, with the operation
  /// to queue on its alarm and the caller's text; its response answers in Result.
  /// </summary>
  public class SetRequestToChangeAlarmStateRequest : NotificationsRequestBase_BackEnd
  {
    [JsonProperty(PropertyName = "fullyQualifiedName")]
    public string FullyQualifiedName;

    [JsonProperty(PropertyName = "projectId")]
    public Guid ProjectId;

    [JsonProperty(PropertyName = "requests")]
    public List<SetRequestToChangeAlarmStateRequestItem> Requests;

    [JsonProperty(PropertyName = "dpId")]
    public Guid DpId;

    [JsonProperty(PropertyName = "queueState")]
    public RALROVO.SCADA.Shared.Data.AlarmOperation QueueState;

    [JsonProperty(PropertyName = "text")]
    public string Text;

    public SetRequestToChangeAlarmStateRequest()
    {
      this.Requests = new List<SetRequestToChangeAlarmStateRequestItem>();
    }
  }

  public class SetRequestToChangeAlarmStateRequestItem
  {
    [JsonProperty(PropertyName = "alarmOperation")]
    public NotificationsAlarmOperation AlarmOperation;

    [JsonProperty(PropertyName = "dataPointId")]
    public Guid DataPointId;
  }
}
