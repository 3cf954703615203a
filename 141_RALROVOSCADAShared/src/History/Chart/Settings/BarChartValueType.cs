namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
	/// <summary>
	/// Mode of displaying bar ("somewhat plural columns") charts in terms of the nature of the source data.
	/// </summary>
	public enum BarChartValueType
	{
		/// <summary>
		/// Accumulated values - integral, sum - the source property is simple/integral - for example production.
		/// </summary>
		Accumulated,

		/// <summary>
		/// Current values - Average, min, max, differential - the source property is instant - for example power.
		/// </summary>
		Current
	}
}
