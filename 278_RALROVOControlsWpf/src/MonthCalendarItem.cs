/*
 * A ListBoxItem container with its own default style key. Its empty right-button override skips
 * ListBoxItem's own handling of right presses.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALROVO.Controls.Wpf
{
	public class MonthCalendarItem : ListBoxItem
	{
		static MonthCalendarItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarItem), new FrameworkPropertyMetadata(typeof(MonthCalendarItem)));
		}

		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{

		}
	}
}
