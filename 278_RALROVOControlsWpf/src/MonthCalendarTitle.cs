/*
 * A lookless control whose static constructor keys the default style to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf
{
	public class MonthCalendarTitle : Control
	{
		static MonthCalendarTitle()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarTitle), new FrameworkPropertyMetadata(typeof(MonthCalendarTitle)));
		}
	}
}
