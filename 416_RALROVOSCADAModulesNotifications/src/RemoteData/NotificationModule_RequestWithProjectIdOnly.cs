/*
 * Back-end request that carries the inherited credentials and nothing else but a project id.
 */
using System;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  public class NotificationModule_RequestWithProjectIdOnly : NotificationsRequestBase_BackEnd
  {
    [JsonProperty(PropertyName = "projectId")]
    public Guid ProjectId;
  }
}
