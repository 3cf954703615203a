namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
	/// <summary>
	/// time period the modulo chart uses (to cut the data to apply modulo operation)
	/// </summary>
	public enum ModuloChartPeriod
	{
		/// <summary>
		/// One day.
		/// </summary>
		OneDay,

		/// <summary>
		/// One week.
		/// </summary>
		OneWeek,

		/// <summary>
		/// One month.
		/// </summary>
		OneMonth
	}
}
