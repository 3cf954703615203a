/*
 * Declares a redraw callback delegate that takes the scheduler implementation as sender, plus
 * enums for addition and selection styles.
 */
namespace RALROVO.Schedulers.WeeklyScheduler
{
    public delegate void BitmapRedrawn(SchedulerImplementation sender);

	
	public enum SchedulerAdditionStyle 
	{
		Overlaping,
		Exclusive,
		StateSwitching,
		VERTICAL
	}

	public enum SchedulerSelectionType
	{
		Rectangle,
		TimeContinuous,
		TimeDaysMatrix
	}


}
