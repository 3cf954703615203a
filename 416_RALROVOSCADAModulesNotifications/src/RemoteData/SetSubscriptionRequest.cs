/*
 * Adds and removes data points in a project subscription and sets its channels and termination
 * flag, on top of RequestBase. The channel type is the one GetSubscriptionResponseItem returns.
 */
using System;

using RALROVO.SCADA.Shared.RemoteAccess;

using Newtonsoft.Json;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  public class SetSubscriptionRequest : RequestBase
  {
    [JsonProperty(PropertyName = "projectId")]
    public Guid ProjectId;

    /// <summary>
    /// DpsToAdd and DpsToRemove are separate arrays; nothing here checks whether an id appears in
    /// both.
    /// </summary>
    [JsonProperty(PropertyName = "dpsToAdd")]
    public Guid[] DpsToAdd;

    [JsonProperty(PropertyName = "dpsToRemove")]
    public Guid[] DpsToRemove;

    [JsonProperty(PropertyName = "sendOnTermination")]
    public bool SendOnTermination;

    [JsonProperty(PropertyName = "channels")]
    public SubscriptionChannel[] Channels;
  }

  /// <summary>
  /// A channel is identified only by its Key string.
  /// </summary>
  public class SubscriptionChannel
  {
    [JsonProperty(PropertyName = "key")]
    public string Key;
  }
}
