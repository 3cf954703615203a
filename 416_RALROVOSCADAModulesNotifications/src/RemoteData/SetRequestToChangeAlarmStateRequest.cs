using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  /// <summary>
  /// Each item in Requests pairs one operation with one data point. The response answers with one
  /// result item per data point.
  /// </summary>
  public class SetRequestToChangeAlarmStateRequest : NotificationsRequestBase_BackEnd
  {
    [JsonProperty(PropertyName = "fullyQualifiedName")]
    public string FullyQualifiedName;

    [JsonProperty(PropertyName = "projectId")]
    public Guid ProjectId;

    [JsonProperty(PropertyName = "requests")]
    public List<SetRequestToChangeAlarmStateRequestItem> Requests;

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
