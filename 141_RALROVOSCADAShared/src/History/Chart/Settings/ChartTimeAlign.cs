namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
	/// <summary>
	/// Possible values of the chart time-alignment.
	/// </summary>
	public enum ChartTimeAlign
	{
		/// <summary>
		/// Year, months - complete years, exact month beginnings.
		/// </summary>
		Year,

		/// <summary>
		/// Month, weeks - complete months, exact week beginnings.
		/// </summary>
		Month,

		/// <summary>
		/// Week, days - complete weeks, exact day beginnings.
		/// </summary>
		Week,

		/// <summary>
		/// Day, hours - complete days, exact hour beginnings.
		/// </summary>
		Day,

		/// <summary>
		/// One hour, minutes - complete hours, exact minute beginnings.
		/// </summary>
		Hour
	}
}
