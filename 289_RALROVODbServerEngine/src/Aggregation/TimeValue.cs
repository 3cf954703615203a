using System;

using RALROVO.Db.Server.Shared;


namespace RALROVO.Db.Server.Engine.Aggregation
{
    // Mode    Description
    // Lin     Linear interpolation of straight line between two consecutive samples.
    // Lin+    Linear interpolation between two consecutive samples with no default after prolongation limit, but approxite in extend.
    // Copy    Directly tyransfers a sample from outside the time interval into the query area.

    // Query       From    ------------------------------------------            To
    // Samples     1           2     3                                       4

    // Lin         1         * +     + * *    *                              4
    // Lin with    1         *       * * *    *                              4

    // Lin+        1         *       *        *                     * *  *   4
    // Copy        1  *         * *  *        *                     *        4

    // Df+-        +-----+*****+*****+*****+******************************+


    // Legend:
    // Sample at begin/end (ends with asterisk *):
    // (Actual) sample data starting and ending at the begin and end of the query time range.
    // No interpolation is required at all and no default value is used.
    // All interpolation modes produce similar results.

    // Lin:
    // Result is interpolated linearily between two samples nicely.
    // Default value is used in othe areas (left begin or right end time not inside a sampled time figure.)
    // Result covers the complete time range without lines beginning or ending below 0 or above 100.
    // Interpolation takes place between two samples no further distant than their constant time shift.
    // When samples do not (no longer) exist, the default value is used until the limit is reached.
    // The limit is reached when the sample has been doubled by its 110% sampling interval.

    // Lin+:
    // Like linear interpolation, however, instead of using a default value outside
    // of a slightly longer sample time distance, interpolation is performed
    // using the last (or next) sample.

    // Copy:
    // Only directly adjacent samples are joined.
    // Value outside around the query time range are directly transferred into it.
    // When there is an interruption within the sampling values, default values are used in between
    // and concatented nicely.

    // Df:
    // When there are no samples at all, the default value is used.
    // The default value is used at parts of the time range on the left and right hand side,
    // where no samples data is availabe.

    // When there is no aggregation the original data is shown.
    // With aggregation such as minimum the minimum value of a time range returned
    // as a reprensentative for the time interval.


    internal struct TimeValue
    {
        internal readonly InterpolationState State;
        internal readonly DateTime Stamp;
        internal readonly double Value;
        internal readonly TimeSpan Interval;
        /// <summary>
        /// Set 10% past one interval after Stamp; a next sample before this limit counts as
        /// continuous data.
        /// </summary>
        internal readonly DateTime StampProlongationLimit;

        /// <summary>
        /// Create time-value item for real and 
        /// default values that may be clipped or have other timestamps due to interpolation.
        /// </summary>
        internal TimeValue( InterpolationState state, DateTime stamp, double value, TimeSpan interval )
        {
            this.State = state;
            this.Stamp = stamp;
            this.Value = value;
            this.Interval = interval;
            this.StampProlongationLimit = CalculateProlongationLimit( stamp, interval );
        }


        /// <summary>
        /// For example, a 60 s interval gives a limit 66 s after the stamp.
        /// </summary>
        public static DateTime CalculateProlongationLimit( DateTime stamp, TimeSpan interval )
        {
            return stamp + TimeSpan.FromSeconds( (double)1.1 * interval.TotalSeconds );
        }


        /// <summary>
        /// Linear value at stamp on the line through pre and post. The early returns handle the
        /// endpoints exactly, and a stamp outside the two points extrapolates.
        /// </summary>
        internal static double GetIntersection( TimeValue pre, DateTime stamp, TimeValue post )
        {
            if ( stamp == pre.Stamp ) return pre.Value;
            if ( stamp == post.Stamp ) return post.Value;

            double seconds = ( stamp - pre.Stamp ).TotalSeconds / ( post.Stamp - pre.Stamp ).TotalSeconds;
            return pre.Value + seconds * ( post.Value - pre.Value );
        }
    }
}
