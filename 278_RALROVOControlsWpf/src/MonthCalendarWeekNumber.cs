/*
 * A lookless control. Its static constructor keys the default style to its own type, so a theme
 * style supplies its template.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf
{
	public class MonthCalendarWeekNumber : Control
	{
		static MonthCalendarWeekNumber()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarWeekNumber), new FrameworkPropertyMetadata(typeof(MonthCalendarWeekNumber)));
		}
	}
}
