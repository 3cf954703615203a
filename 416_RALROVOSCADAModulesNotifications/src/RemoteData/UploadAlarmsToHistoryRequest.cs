using RALROVO.SCADA.Shared.RemoteAccess;

using Newtonsoft.Json;


namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  /// <summary>
  /// Empty body. Only the data inherited from RequestBase is sent.
  /// </summary>
  public class UploadAlarmsToHistoryRequest : RequestBase
  {
  }
}
