/*
 * Code-behind for a resource dictionary holding a suggestion text box and a data grid; Loaded
 * handlers wire up keyboard, selection and double-click behavior. The text box is held in a weak
 * reference that the grid's handlers use to move its caret, so they do not keep the box alive. The
 * grid finds the box only if the box loaded first; otherwise caret updates do nothing.
 */
namespace Resources.PropertyGrid
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Definitions.Commands;

    /// <summary>
    /// Interaction logic for TypeSuggestingPropertyViewWrapper.xaml
    /// </summary>
    public partial class TypeSuggestingPropertyViewWrapper : ResourceDictionary
	{
		public TypeSuggestingPropertyViewWrapper()
		{
		}

		private WeakReference<TextBox> m_TbSingle = new WeakReference<TextBox>(null);

		private void tb_SingleLoaded(object sender, RoutedEventArgs e)
		{
			var tb = sender as TextBox;
			m_TbSingle.SetTarget(tb);
			tb.PreviewKeyDown += (s, a) =>
			{
				var sel = (s as TextBox).DataContext as ISelector<object>;
				if (sel != null)
				{
					// Backspace or Delete clears the selector's selected item; because this is
					// PreviewKeyDown, it happens before the text box handles the key.
					if (a.Key == Key.Back || a.Key == Key.Delete)
					{
						sel.SelectedItem = null;
					}
				}
			};
			tb.Focus();
		}

		private void dg_SingleLoaded(object sender, RoutedEventArgs e)
		{
			var dg = sender as DataGrid;
			if (dg != null)
			{
				object sel = dg.SelectedItem;
				if (sel != null)
					dg.ScrollIntoView(sel);

				UpdateTextBoxCaret(m_TbSingle, true);

				dg.SelectionChanged += (s, a) =>
				{
					var grid = s as DataGrid;
					if (grid == null)
						return;
					sel = grid.SelectedItem;
					if (sel == null)
						return;
					grid.ScrollIntoView(sel);
					UpdateTextBoxCaret(m_TbSingle, false);
				};

				dg.MouseDoubleClick += (s, a) =>
				{
					// A double-click runs Ok when it can execute from the clicked element,
					// otherwise Cancel, so the grid commits or dismisses the choice.
					if (BaseCommands.Ok.CanExecute(null, a.Source as IInputElement))
						BaseCommands.Ok.Execute(null, a.Source as IInputElement);
					else if (BaseCommands.Cancel.CanExecute(null, a.Source as IInputElement))
						BaseCommands.Cancel.Execute(null, a.Source as IInputElement);
				};
			}
		}

		/// <summary>
		/// Moves the caret to the end of the text; select-all applies only on the grid's first
		/// load, not on later selection changes. Empty text leaves the box untouched.
		/// </summary>
		private void UpdateTextBoxCaret(WeakReference<TextBox> weakTextBox, bool selectText = true)
		{
			TextBox tb;
			if (weakTextBox.TryGetTarget(out tb))
			{
				var len = (tb.Text ?? string.Empty).Length;
				if (len > 0)
				{
					tb.CaretIndex = len;
					if (selectText)
						tb.SelectAll();
				}
			}
		}
    }
}
