/*
 * Returns the data points that a path resolution found, together with the project data version it
 * was resolved against. Each item names the point, its group and project, and carries the point's
 * current alarm status.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  public class ResolveProjectPathsToAlarmDpsResponse
  {
    /// <summary>
    /// With no JsonProperty, default settings serialize this field as "Items", not lowercase like
    /// the rest.
    /// </summary>
    public List<ResolveProjectPathsToAlarmDpsResponseItem> Items;

    [JsonProperty(PropertyName = "projectDataVersion")]
    public string ProjectDataVersion;

    public ResolveProjectPathsToAlarmDpsResponse()
    {
      this.Items = new List<ResolveProjectPathsToAlarmDpsResponseItem>();
    }
  }

  public class ResolveProjectPathsToAlarmDpsResponseItem
  {
    [JsonProperty(PropertyName = "dpId")]
    public Guid DpId;

    [JsonProperty(PropertyName = "dpName")]
    public string DpName;

    [JsonProperty(PropertyName = "dpGroupName")]
    public string DpGroupName;

    [JsonProperty(PropertyName = "projectName")]
    public string ProjectName;


    /// <summary>
    /// The JSON name is the short "cas", not the C# name.
    /// </summary>
    [JsonProperty(PropertyName = "cas")]
    public NotificationsAlarmStatus CurrentAlarmStatus;


    /// <summary>
    /// Formats as project/group/point [id]. ProjectName "P", DpGroupName "G", DpName "D" give
    /// "P/G/D [&lt;guid&gt;]"; a null name becomes an empty string.
    /// </summary>
    public override string ToString()
    {
      return String.Format("{0}/{1}/{2} [{3}]",
                            this.ProjectName, this.DpGroupName, this.DpName,
                            this.DpId);
    }
  }
}
