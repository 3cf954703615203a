namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
	/// <summary>
	/// Possible values of data range.
	/// </summary>
	public enum ChartDataRange
	{
		/// <summary>
		/// Any.
		/// </summary>
		None,

		/// <summary>
		/// All available data from now and to the past.
		/// </summary>
		AllData,

		/// <summary>
		/// Only the shown data.
		/// </summary>
		ShownOnly
	}
}
