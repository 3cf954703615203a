/*
 * A ListBox whose generated item containers are MonthCalendarItem instances. Items that already
 * are MonthCalendarItem serve as their own containers.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf
{
	public class MonthCalendarContainer : ListBox
	{
		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is MonthCalendarItem;
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new MonthCalendarItem();
		}
	}
}
