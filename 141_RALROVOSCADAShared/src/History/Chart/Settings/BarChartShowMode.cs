namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
	/// <summary>
	/// Method of for the preparation of graphs in case of the column graph "bar chart".
	/// 
	/// </summary>
	public enum BarChartShowMode
	{
		/// <summary>
		/// Clean sum of the values
		/// </summary>
		Sum,

		/// <summary>
		/// Average - avg
		/// </summary>
		Avg,

		/// <summary>
		///  Minimum (min) display (for information only)
		/// </summary>
		Min,

		/// <summary>
		/// Maximum (max) display (information only)
		/// </summary>
		Max,

		/// <summary>
		/// The "difference" between the last and the first value in the interval (means a kind of becomes a differential mode for negative values interpreted as emissions)
		/// </summary>
		Diff
	}
}
