/*
 * Returns one page of a user's subscriptions. Each item tells which project it covers, which data
 * points and channels it uses, whether to send on termination, and when it was created and last
 * updated. NextOffset, ServerTime and ServerState follow the same paging shape as the other
 * INextOffsetResponse types here.
 */
using System;
using System.Collections.Generic;

using RALROVO.SCADA.Shared.RemoteAccess;

using Newtonsoft.Json;


namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  public class GetSubscriptionResponse : INextOffsetResponse
  {
    [JsonProperty(PropertyName = "subscriptions")]
    public List<GetSubscriptionResponseItem> Subscriptions { get; set; }

    [JsonProperty(PropertyName = "nextOffset")]
    public Int32 NextOffset { get; set; }

    [JsonProperty(PropertyName = "serverTime")]
    public DateTime ServerTime { get; set; }

    [JsonProperty(PropertyName = "serverState")]
    public String ServerState { get; set; }

    /// <summary>
    /// An empty list, not null, lets the server append items and lets clients enumerate an empty
    /// page.
    /// </summary>
    public GetSubscriptionResponse()
    {
      this.Subscriptions = new List<GetSubscriptionResponseItem>();
    }
  }

  /// <summary>
  /// One subscription; Channels uses the same SubscriptionChannel type that SetSubscriptionRequest
  /// sends, so the channels set there can be read back here.
  /// </summary>
  public class GetSubscriptionResponseItem
  {
    [JsonProperty(PropertyName = "projectId")]
    public Guid ProjectId;

    [JsonProperty(PropertyName = "sendOnTermination")]
    public bool SendOnTermination;

    [JsonProperty(PropertyName = "created")]
    public DateTime Created;

    [JsonProperty(PropertyName = "lastUpdate")]
    public DateTime LastUpdate;

    [JsonProperty(PropertyName = "channels")]
    public SubscriptionChannel[] Channels;

    [JsonProperty(PropertyName = "dpIds")]
    public List<Guid> DpIds;

    /// <summary>
    /// Version is kept as a plain string and nothing here parses it.
    /// </summary>
    [JsonProperty(PropertyName = "version")]
    public string Version;


    /// <summary>
    /// DpIds starts as an empty list so an item built in code can collect ids directly.
    /// </summary>
    public GetSubscriptionResponseItem()
    {
      this.DpIds = new List<Guid>();
    }
  }
}
