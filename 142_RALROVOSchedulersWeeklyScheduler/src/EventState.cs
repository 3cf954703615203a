/*
 * Declares the four states an event can be in.
 */
namespace RALROVO.Schedulers.WeeklyScheduler
{
	public enum EventState
	{
		Normal,
		MouseOver,
		Selected,
		Editing
	}
}
