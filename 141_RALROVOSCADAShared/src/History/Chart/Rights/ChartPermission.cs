namespace RALROVO.SCADA.Shared.History.Chart.Rights
{
	/// <summary>
	/// Set of possible rights when accessing a <see cref="Chart"/>.
	/// </summary>
	public enum ChartPermission
	{
		/// <summary>
		/// Nothing - no right to view or not to see (i.e. no access toward in the first place).
		/// </summary>
		Nothing,

		/// <summary>
		/// View only - no editing.
		/// </summary>
		View,

		/// <summary>
		/// View and edit - editing supported already.
		/// </summary>
		Edit,

		/// <summary>
		/// None of the aforementioned - told explicitly - plus the ability to delete the chart.
		/// </summary>
		Delete
	}
}
