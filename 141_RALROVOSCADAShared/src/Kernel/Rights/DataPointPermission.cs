namespace RALROVO.SCADA.Shared.Kernel.Rights
{
	/// <summary>
	/// Set of possible rights when accessing a <see cref="DataPoint"/>.
	/// </summary>
	public enum DataPointPermission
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
		/// Values continue from View in declaration order. Inserting a member renumbers all the
		/// later ones.
		/// </summary>
		UseActionProperties,

		ExecuteAlarmActions,
		SetDataPointHistory,
		DeleteHistory
	}
}
