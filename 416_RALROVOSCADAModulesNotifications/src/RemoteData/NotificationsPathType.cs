namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
	/// <summary>
	/// Values are numbered explicitly because they may be sent over the wire.
	/// </summary>
	public enum NotificationsPathType : int
	{
		//
		// Summary:
		//     Absolute path containing names, separated by '/' for every data path of group.
		GroupPath = 0,
		//
		// Summary:
		//     Looks for simple group name (GroupPath were split by '/' characters).
		GroupSimpleName = 1,
		//
		// Summary:
		//     Looks for name of data point, given by dp(number).
		DataPointName = 2
	}
}
