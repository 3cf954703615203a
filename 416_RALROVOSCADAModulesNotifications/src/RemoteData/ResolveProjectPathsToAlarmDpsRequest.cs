/*
 * Describes a request that turns path expressions in one project's tree into alarm data points.
 * Paths holds groups of items; each item gives a path type, the path text and a negation flag.
 * AddRootDps is sent as a flag and is not acted on here.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  public class ResolveProjectPathsToAlarmDpsRequest : NotificationsRequestBase_BackEnd
  {
    [JsonProperty(PropertyName = "projectId")]
    public Guid ProjectId;

    [JsonProperty(PropertyName = "treeId")]
    public String TreeId;

    [JsonProperty(PropertyName = "addRootDps")]
    public Boolean AddRootDps;

    /// <summary>
    /// The list is created in the constructor, so a request built in code can add groups directly;
    /// deserialized JSON can still replace it.
    /// </summary>
    [JsonProperty(PropertyName = "paths")]
    public List<ResolveProjectPathsToAlarmDpsRequestPaths> Paths;

    public ResolveProjectPathsToAlarmDpsRequest()
    {
      this.Paths = new List<ResolveProjectPathsToAlarmDpsRequestPaths>();
    }
  }

  /// <summary>
  /// One group of path items; its Items list starts empty for the same reason as Paths.
  /// </summary>
  public class ResolveProjectPathsToAlarmDpsRequestPaths
  {
    [JsonProperty(PropertyName = "items")]
    public List<ResolveProjectPathsToAlarmDpsRequestItem> Items;

    public ResolveProjectPathsToAlarmDpsRequestPaths()
    {
      this.Items = new List<ResolveProjectPathsToAlarmDpsRequestItem>();
    }
  }

  public class ResolveProjectPathsToAlarmDpsRequestItem
  {
    [JsonProperty(PropertyName = "pathType")]
    public NotificationsPathType PathType;

    [JsonProperty(PropertyName = "path")]
    public string Path;

    /// <summary>
    /// IsNegation is passed as a plain flag and nothing here applies it.
    /// </summary>
    [JsonProperty(PropertyName = "isNegation")]
    public Boolean IsNegation;
  }
}
