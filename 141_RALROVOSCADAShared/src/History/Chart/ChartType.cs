namespace RALROVO.SCADA.Shared.History.Chart
{
	/// <summary>
	/// Type of the chart.
	/// </summary>
	public enum ChartType
	{
		/// <summary>
		/// Time-based chart.
		/// </summary>
		Line,

		/// <summary>
		/// Time-based chart.
		/// </summary>
		Bar,

		/// <summary>
		/// Value-based chart.
		/// </summary>
		Modulo,

		/// <summary>
		/// Time-based chart.
		/// </summary>
		Carpet,

		/// <summary>
		/// Time-based chart.
		/// </summary>
		Differential
	}
}
