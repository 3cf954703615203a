namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Alarm status of a data point has been changed.
	/// </summary>
	/// <param name="dp">The data point whose alarm status has been changed.</param>
	/// <param name="alarmStatus">New alarm status.</param>
	public delegate void AlarmStatusChangedDelegate(DataPoint dp, AlarmStatus alarmStatus);
}
