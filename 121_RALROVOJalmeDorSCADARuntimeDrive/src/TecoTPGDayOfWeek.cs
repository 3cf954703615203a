namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Teco
{
	/// <summary>
	/// The weekday of a time-program slot; TecoAddress numbers its seven slots by this value, in the
	/// order of .NET's DayOfWeek that TecoDriver sends (0 = Sunday).
	/// </summary>
	public enum TecoTPGDayOfWeek
	{
		Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday
	}
}
