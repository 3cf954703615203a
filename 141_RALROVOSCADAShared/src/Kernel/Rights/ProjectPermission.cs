namespace RALROVO.SCADA.Shared.Kernel.Rights
{
	/// <summary>
	/// Set of possible rights when accessing a project.
	/// </summary>
	public enum ProjectPermission
	{
		/// <summary> Nothing - no right to view or not to see (i.e. no access toward in the first place).	 </summary>
		Nothing,
		/// <summary> View only - no editing.	 </summary>
		View,
		/// <summary> View and edit - editing supported already. </summary>
		Edit,
		/// <summary>
		/// Values follow declaration order, so new permissions must be appended at the end to keep
		/// the existing numbers.
		/// </summary>
		Delete,
		ViewInGenericTextView,
		ViewInChartView,
		AlarmSettings

	}
}
