namespace RALROVO.SCADA.Shared.History
{
	/// <summary>
	/// Specifies the aggregation <b>type</b> of the requested historical data.
	/// <br />
	/// The enum is mapped to external storage with the caller's code: <c>scada/value_property/history</c> method.
	/// </summary>
	public enum AggregationType_CopiedFromDb
	{
        /// <summary>
        /// Minimal value over the timestemp window
        /// </summary>
        Min,

        /// <summary>
        /// Maximal value over the timestemp window
        /// </summary>
        Max,

        /// <summary>
        /// Integral according to the timestamps
        /// </summary>
        Integral,

        /// <summary>
        /// Weighted avarage function
        /// </summary>
        WeightedAvg,

        /// <summary>
        /// Picks the first value from the timestamp window
        /// </summary>
		First,

        /// <summary>
        /// Picks the last value from the timestamp window
        /// UTC to local conversions must happen both ways!
        /// Externally provided date = local from -> To UTC
        /// history reception from storage external= UTC -> back to local (loal definition!)
        /// </summary>
        Last,

        /// <summary>
        /// Media from the defined timestamp window, the value is picked as the one in the middle of value row
        /// </summary>
        Median  
	}
}
