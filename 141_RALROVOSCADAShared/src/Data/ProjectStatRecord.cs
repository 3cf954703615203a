namespace RALROVO.SCADA.Shared.Data			
{
	/// <summary>
	/// A complex structure encapsulating the project's complete static and dynamic stats. 
	/// </summary>
    public struct ProjectStatRecord
	{
		/// <summary>
		/// Project status.
		/// </summary>
        public volatile ProjectStatus Status;

		/// <summary>
		/// Current number of datapoints in the project.
		/// </summary>
		public volatile int DpCount;

		/// <summary>
		/// Complete project's stats: dynamic part..
		/// </summary>
        public DynamicProjectStats DynamicStats;
	}
}
