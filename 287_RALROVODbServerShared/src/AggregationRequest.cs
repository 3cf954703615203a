using System;

namespace RALROVO.Db.Server.Shared
{
    /// <summary>
    /// Parameters for GetTransformedData. TimeZone and IsoPattern can be rejected with
    /// InvalidTimeZone or InvalidDurationPattern.
    /// </summary>
    public struct AggregationRequest
    {
        public string TimeZone;
        public DateTime From;
        public DateTime To;
        public string[] IsoPattern;
        public InterpolationType Interpolation;
        public double DefaultValue;
        public TimeSpan MaxNeighborDistance;
        public AggregationType[] Types;
    }

    // AggregationType and InterpolationType: declared once, in 418's HistoryAccess.cs (same members and values).
}
