using System;


namespace RALROVO.SCADA.Shared.History
{
    /// <summary>
    /// Describes aggration parameters for evaluation
    /// </summary>
    public struct AggregationRequestParameters
    {
        /// <summary>
        /// Timezone for aggregation in format TimeZone+2 for +2, TimeZone-3 for -3 or exact name for timezone like CET or GMT
        /// </summary>
        public string TimeZone;
        /// <summary>
        /// Aggregation begin - the valid time range - from is inclusive
        /// </summary>
        public DateTime From;
        /// <summary>
        /// Aggregation end - the valid time range - to is exclusive
        /// </summary>
        public DateTime To;
        /// <summary>
        /// ISO pattern for formatting the timestamp of the interval period
        /// </summary>
        public string[] IsoPattern;
        /// <summary>
        /// Interpolation mode where DB interpolation is in constuct weighted_avg
        /// </summary>
        public RALROVO.SCADA.Shared.History.InterpolationType_CopiedFromDb Interpolation;
        /// <summary>
        /// Default value to be used by interpolation mode where no data are in the interval for aggregation
        /// </summary>
        public double DefaultValue;
        /// <summary>
        /// The maximal time between the data stored to used these data as interpolation border
        /// </summary>
        public TimeSpan MaxNeighborDistance;
        /// <summary>
        /// List of transformation entities of aggregation functions (min, max, integral...)
        /// </summary>
        public AggregationType_CopiedFromDb[] Types;
    }
}
