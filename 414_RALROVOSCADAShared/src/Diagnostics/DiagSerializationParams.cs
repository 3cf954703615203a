namespace RALROVO.SCADA.Shared.Diagnostics
{
	/// <summary>
	/// Specifies which datapoints values are serialized and back again deserialized
	/// </summary>
	public class DiagSerializationParams
	{
		/// <summary>
		/// Condensed datapoint status. Includes one special value: ANY which specifies that any status is included.
		/// </summary>
		public DiagExpectedStatus ExpectedStatus;
	    /// <summary>
	    /// When true, only problems are attached; status is returned only when not good.
	    /// </summary>
	    public bool ProblemsOnly; // if true only problems will be attached to returned result, only status will be also returned if it is not good

		/// <summary>
		/// If true, the same parameters are passed to all sublevels (of subprojects)
		/// </summary>
		public bool Recursive;

        public bool SkipSelf; // skips selfShortDiag

		/// <summary>
		/// Maximum depth of subprojects from the called project. 0 = this level, 1 = first sublevel, 2 = 2nd sublevel etc.
		/// </summary>
		public int? MaxLevel;

        /// <summary>
        /// Maximum depth of subprojects from the called project for loggin of datapoint values (sorting). 0 = this level, 1 = first sublevel, 2 = 2nd sublevel etc.
        /// </summary>
        public int? MaxLevelFromDatapoints;

        /// <summary>
        /// Internal use, for tracking what project level we are currently at.
        /// </summary>
        internal int? DatapointsCurrentLevel;
        /// <summary>
        /// True only when both limits, reduced by offset, remain above zero; an unset limit never
        /// blocks. Example: MaxLevel 2 with offset 1 gives 1 &gt; 0, true; offset 2 gives 0, false.
        /// </summary>
        internal bool CanLogThisLevel(int offset = 0)
        {
            bool canLogProjLevel = true;
            bool canLogDpLevel = true;
            if (MaxLevel.HasValue)
                canLogProjLevel = (MaxLevel.Value - offset > 0);
            // Checked separately from MaxLevel so datapoint logging can stop at a shallower level
            // than project traversal.
            if (DatapointsCurrentLevel.HasValue)
                canLogDpLevel = (DatapointsCurrentLevel.Value - offset > 0);
            return canLogProjLevel && canLogDpLevel;
        }
	}
}
