/*
 * Attached bool property that, when set to true on a TextBox, focuses it and selects all of its
 * text. The next SelectionChanged resets the property to false and unsubscribes, so a binding can
 * set true again to repeat the selection. Two-way binding by default lets that reset flow back to
 * the bound source.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf
{
	/// <summary>
	/// https://stackoverflow.com/a/25828489
	/// </summary>
	public static class TextBoxBehaviour
	{
		// Using a DependencyProperty as the backing store for SelectedAll.
		// This enables animation, styling, binding, etc...
		public static readonly DependencyProperty SelectedAllProperty = DependencyProperty.RegisterAttached(
			"SelectedAll",
			typeof(bool),
			typeof(TextBoxBehaviour),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => {
				// Any other kind of element is ignored.
				if (!(d is TextBox textBox)) {
					return;
				}
				if (e.NewValue is bool newValue && newValue) {
					textBox.Focus();
					textBox.SelectAll();
					// The handler is attached after SelectAll, so the selection made here does not
					// immediately reset the property.
					textBox.SelectionChanged += textBox_SelectionChanged;
				}
			})
		);

		public static bool GetSelectedAll(DependencyObject obj)
		{
			return (bool)obj.GetValue(SelectedAllProperty);
		}

		public static void SetSelectedAll(DependencyObject obj, bool value)
		{
			obj.SetValue(SelectedAllProperty, value);
		}

		private static void textBox_SelectionChanged(object sender, RoutedEventArgs e)
		{
			if (!(sender is TextBox textBox)) {
				return;
			}

			// Setting false runs the change callback again, but it does nothing for false.
			textBox.SetValue(SelectedAllProperty, false);
			textBox.SelectionChanged -= textBox_SelectionChanged;
		}
	}
}
