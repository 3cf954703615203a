/*
 * Requests stored subscriptions for given data points and projects, with paging. Its Copy keeps
 * the typed result of the base copy and then gives DpIds its own array.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using RALROVO.SCADA.Modules.Notifications.Shared.RemoteData;

using RALROVO.SCADA.Shared.RemoteAccess;

using Newtonsoft.Json;


namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  [DataContract(Name = "getSubscriptionRequest")]
  public class GetSubscriptionRequest : OffsetAndCountRequest
  {
    [DataMember(Name = "dpIds")]
    public Guid[] DpIds;

    [DataMember(Name = "projectIds")]
    public Guid[] ProjectIds;

    public new GetSubscriptionRequest Copy()
    {
      GetSubscriptionRequest copy = base.Copy<GetSubscriptionRequest>();

      if (this.DpIds != null)
      {
        // The identity Select builds a new array with the same ids, so the copy no longer shares
        // DpIds with the original.
        copy.DpIds = this.DpIds.Select(dpId => dpId).ToArray();
      }

      return copy;
    }
  }
}
