/*
 * A lookless control. Its static constructor keys the default style to its own type, so a theme
 * style supplies its appearance.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf
{
	public class MonthCalendarDayHeader : Control
	{
		static MonthCalendarDayHeader()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarDayHeader), new FrameworkPropertyMetadata(typeof(MonthCalendarDayHeader)));
		}
	}
}
