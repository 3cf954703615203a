/*
 * Reports the outcome of alarm state change requests as one overall Result flag and a list of
 * per-data-point results.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  public class SetRequestToChangeAlarmStateResponse
  {
    [JsonProperty(PropertyName = "results")]
    public List<SetRequestToChangeAlarmStateResponseItem> Results;

    [JsonProperty(PropertyName = "result")]
    public bool Result;

    /// <summary>
    /// Results starts empty, so a response with no items enumerates without a null check.
    /// </summary>
    public SetRequestToChangeAlarmStateResponse()
    {
      this.Results = new List<SetRequestToChangeAlarmStateResponseItem>();
    }
  }

  /// <summary>
  /// One data point's result; LastError carries the error text for that point.
  /// </summary>
  public class SetRequestToChangeAlarmStateResponseItem
  {
    [JsonProperty(PropertyName = "dataPointId")]
    public Guid DataPointId;

    [JsonProperty(PropertyName = "success")]
    public bool Success;

    [JsonProperty(PropertyName = "lastError")]
    public string LastError;
  }
}
