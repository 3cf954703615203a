namespace RALROVO.SCADA.Shared.Diagnostics
{
    public class DiagSerializationParams
    {
        public DiagExpectedStatus ExpectedStatus;

        // Show only problems with current status versus expected target value, including child components
        public bool ProblemsOnly;

        // If serializing child components like getting the nuggets of all data sources from the irm
        // do not serialize irm itself like name, size etc.
        public bool Recursive;

		/// <summary>
		/// This is set after the call to SerializeRecursively to see if rootlevel offset was skipped or not.
		/// </summary>
		public bool SkipSelf;

        /// <summary>
        /// When this is set, maximum levels (generations) are restricted, so for instance if DatapointRegistry -> DataSource [level 1] -> Datapoint[level 2]
        /// are logged and if this value is set to 1, for instance only data sources are logged but datapoints will not be logged.
        /// Highly useful for datapoints, because there can be many of them.
        /// </summary>
        public int? MaxLevel;

	    public int? MaxLevelFromDatapoints; // after this level is hit only datapoint items will be skipped

	    internal int? DatapointsCurrentLevel; // gets initialized when a datapoint is hit, -1. then decreased with every child item.

	    /// <summary>
	    /// Returns true only while both depth limits still leave room at the given offset. With
	    /// MaxLevel 1, offset 0 passes (1 &gt; 0) and offset 1 fails (0 &gt; 0 is false).
	    /// </summary>
	    internal bool CanLogThisLevel( int offset = 0 )
	    {
		    // A null MaxLevel means there is no general depth limit.
		    bool maxLevelOff = MaxLevel == null || ( MaxLevel.Value - offset ) > 0;
		    // A null DatapointsCurrentLevel means no datapoint has been reached yet, so this limit
		    // does not apply.
		    bool dpMaxLevelOff = DatapointsCurrentLevel == null || ( DatapointsCurrentLevel.Value - offset ) > 0;
		    return maxLevelOff && dpMaxLevelOff;
		}
    }
}
