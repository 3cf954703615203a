/*
 * Asks for project base information together with alarm data points, narrowed to one tree by
 * TreeId, with the paging inherited from OffsetAndCountRequest.
 */
using Newtonsoft.Json;
using RALROVO.SCADA.Shared.RemoteAccess;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  [DataContract(Name = "getProjectBaseInfoWithAlarmsDpsRequest")]
  public class GetProjectBaseInfoWithAlarmsDpsRequest : OffsetAndCountRequest
  {
    [JsonProperty(PropertyName = "treeId")]
    public string TreeId;

    public new GetProjectBaseInfoWithAlarmsDpsRequest Copy()
    {
      return base.Copy<GetProjectBaseInfoWithAlarmsDpsRequest>();
    }
  }
}
