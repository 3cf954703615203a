/*
 * Names the timer and counter codes 0 to 10. Code 3 has no member, so a cast from 3 gives an
 * unnamed value.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Aurora
{
	public enum TimerCounter
	{
		TotalRunningTime            = 0,
		PartialRunningTime          = 1,
		TotalTimeOfOperationInGrid  = 2,
		NumberOfExecGridConn        = 4,
		StartOfTheLastWeek          = 5,
		StartOfTheLastDay           = 6,
		MonthSinceStartOfLastYear   = 7,
		YearFrom2000                = 8,
		EepromPointer               = 9,
		ClockSettings               = 10
	}
}
