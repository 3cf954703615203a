/*
 * Adds keyboard navigation to a ListView through an attached Enable property. When Enable is set
 * on a ListView, command bindings for the ComponentCommands move and page commands are added to
 * it. MoveUp and MoveDown change SelectedIndex by one step. The page, home and end commands scroll
 * the first ScrollViewer found under the list view and leave the selection as it is.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALROVO.Controls.Wpf
{
	/// <summary>
	/// An attached property allowing a list view to be scrolled via
	/// keyboard events, which it normally does not support.
	/// </summary>
    public static class ListViewNavigationExtension
    {
        public static readonly DependencyProperty EnableProperty =
             DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(ListViewNavigationExtension),
                 new PropertyMetadata(false, (d, e) =>
                 {
                     ListView listView = d as ListView;
                     if (listView == null) return;

					 AddNavigationCommandBindings(listView);
                 }));

        public static bool GetEnable(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableProperty);
        }

        public static void SetEnable(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableProperty, value);
        }

		/// <summary>
		/// An extension method, so it can also be called directly on a ListView without the
		/// attached property.
		/// </summary>
		public static void AddNavigationCommandBindings(this ListView listView)
		{
			listView.CommandBindings.Add(new CommandBinding(ComponentCommands.MoveDown, (s, a) =>
			{
				listView.SelectedIndex++;
			}, (s, a) =>
			{
				// Enabled only while a next item exists. With 3 items at index 1, 3 > 2 enables
				// it; at index 2, 3 > 3 disables it. With no selection (-1), the test is 3 > 0, so
				// the command selects index 0.
				a.CanExecute = listView.Items != null && listView.Items.Count > listView.SelectedIndex + 1;
			}));
			listView.CommandBindings.Add(new CommandBinding(ComponentCommands.MoveUp, (s, a) =>
			{
				listView.SelectedIndex--;
			}, (s, a) =>
			{
				// Disabled at index 0, and also with no selection (-1).
				a.CanExecute = listView.Items != null && listView.SelectedIndex > 0;
			}));
			listView.CommandBindings.Add(new CommandBinding(ComponentCommands.MoveToPageDown, (s, a) =>
			{
				// If no ScrollViewer is found, for example before the template is applied, the
				// command does nothing.
				ScrollViewer scrollViewer = VisualTreeHelpers.GetFirstChild<ScrollViewer>(listView); ;
				if (scrollViewer != null)
				{
					scrollViewer.PageDown();
				}
			}, (s, a) =>
			{
				a.CanExecute = listView.Items != null;
			}));
			listView.CommandBindings.Add(new CommandBinding(ComponentCommands.MoveToPageUp, (s, a) =>
			{
				ScrollViewer scrollViewer = VisualTreeHelpers.GetFirstChild<ScrollViewer>(listView); ;
				if (scrollViewer != null)
				{
					scrollViewer.PageUp();
				}
			}, (s, a) =>
			{
				a.CanExecute = listView.Items != null;
			}));
			listView.CommandBindings.Add(new CommandBinding(ComponentCommands.MoveToEnd, (s, a) =>
			{
				ScrollViewer scrollViewer = VisualTreeHelpers.GetFirstChild<ScrollViewer>(listView); ;
				if (scrollViewer != null)
				{
					scrollViewer.ScrollToEnd();
				}
			}, (s, a) =>
			{
				a.CanExecute = listView.Items != null;
			}));
			listView.CommandBindings.Add(new CommandBinding(ComponentCommands.MoveToHome, (s, a) =>
			{
				ScrollViewer scrollViewer = VisualTreeHelpers.GetFirstChild<ScrollViewer>(listView); ;
				if (scrollViewer != null)
				{
					scrollViewer.ScrollToHome();
				}
			}, (s, a) =>
			{
				a.CanExecute = listView.Items != null;
			}));
		}
    }
}
