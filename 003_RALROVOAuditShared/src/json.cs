/*
 * Data shapes for a reduce call: the input holds a from/to time pair and an interval, named
 * utcFrom, utcTo and interval in JSON, and the output returns removedCount.
 */
namespace RALROVO.Audit.Shared
{
    using System;
    using Newtonsoft.Json;

    public class ReduceInput
    {
        [JsonProperty("utcFrom")]
        public DateTime DateFrom;

        [JsonProperty("utcTo")]
        public DateTime DateTo;

        [JsonProperty("interval")]
        public TimeSpan Interval;
    }
    
    public class ReduceOutput
    {
        [JsonProperty("removedCount")]
        public long RemovedCount;
    }
}
