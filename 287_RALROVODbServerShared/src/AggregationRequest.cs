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

    public enum AggregationType
    {
        Min,
        Max,
        Integral,
        WeightedAvg,
        First,
        Last,
        Median
    }

    /// <summary>
    /// Names pair how gaps at the range border and gaps inside the range are filled.
    /// </summary>
    public enum InterpolationType
    {
        None,
        MissingBorderDefaultInnerDefault,
        MissingBorderDefaultInnerInterpolate,
        MissingBorderInterpolateInnerInterpolate,
        MissingBorderOmittedInnerOmitted,
        MissingBorderCopyInnerCopy
    }
}
