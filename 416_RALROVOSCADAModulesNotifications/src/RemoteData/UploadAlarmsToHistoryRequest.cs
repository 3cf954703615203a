using RALROVO.SCADA.Shared.RemoteAccess;

using Newtonsoft.Json;


namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  /// <summary>
  /// The alarms to write into the history, with the data inherited from RequestBase.
  /// </summary>
  public class UploadAlarmsToHistoryRequest : RequestBase
  {
    [JsonProperty(PropertyName = "alarms")]
    public System.Collections.Generic.List<CurrentNotificationsAlarmDpItem> Alarms;
  }
}
