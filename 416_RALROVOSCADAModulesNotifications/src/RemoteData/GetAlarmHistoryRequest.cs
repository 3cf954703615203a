/*
 * Defines the alarm history query sent to the server and a deep-enough copy of it. The request
 * adds a From/To time window and per-project filters, each naming a project and its data point
 * ids, to the paging inherited from OffsetAndCountRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using RALROVO.SCADA.Shared.RemoteAccess;

using Newtonsoft.Json;


namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  [DataContract(Name = "getAlarmHistoryRequest")]
  public class GetAlarmHistoryRequest : OffsetAndCountRequest
  {
    [DataMember(Name = "projectFilter")]
    public GetAlarmHistoryRequestProjectFilter[] ProjectFilter;

    [DataMember(Name = "from")]
    public DateTime From;

    [DataMember(Name = "to")]
    public DateTime To;


    /// <summary>
    /// Hides the inherited Copy with `new` so callers get a typed GetAlarmHistoryRequest from the
    /// base's generic Copy&lt;T&gt;.
    /// </summary>
    public new GetAlarmHistoryRequest Copy()
    {
      return base.Copy<GetAlarmHistoryRequest>();
    }
  }

  [DataContract(Name = "getAlarmHistoryRequestProjectFilter")]
  public class GetAlarmHistoryRequestProjectFilter
  {
    [DataMember(Name = "projectId")]
    public Guid ProjectId;

    [DataMember(Name = "dpIds")]
    public Guid[] DpIds;

    public GetAlarmHistoryRequestProjectFilter Copy()
    {
      // MemberwiseClone shares reference fields with the original, so DpIds is given a fresh array
      // below; editing the copy's ids then leaves the original's untouched, and a null DpIds stays
      // null.
      var copy = (GetAlarmHistoryRequestProjectFilter) this.MemberwiseClone();
      if (this.DpIds != null)
      {
        copy.DpIds = new List<Guid>(this.DpIds).ToArray();
      }

      return copy;
    }
  }
}
