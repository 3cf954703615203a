/*
 * Static WPF event-handler helpers that dialogs wire to controls to manage text selection,
 * keyboard focus and DataGrid row selection, plus a formatter for key gestures. The DataGrid
 * selection handler looks for a named TextBox inside the ContentControl that shares the grid's
 * parent Grid. It focuses that box through SetKeyboardFocus, passing null event args, which that
 * method accepts.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

using Bindable.Linq;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    public static class CommonDialogMethods
    {
        public static void SelectAllText(object sender, RoutedEventArgs e)
        {
            // OriginalSource rather than sender, so a handler attached on a container still
            // reaches the TextBox that raised the event; other sources stay unhandled.
            var textBox = e.OriginalSource as TextBox;
            if (null != textBox)
            {
                textBox.SelectAll();
                e.Handled = true;
            }
        }

        public static void SetKeyboardFocus(object sender, RoutedEventArgs e)
        {
            var control = sender as FrameworkElement;
            if (control != null)
            {
                if (!control.IsKeyboardFocused) { Keyboard.Focus(control); }
                // The null check lets code call this directly without event args, as
                // FocusValueTextBox does.
                if (null != e) e.Handled = true;
            }
        }

        public static void SelectFirstItem(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;
            if (null != dg)
            {
                // Clearing to -1 first makes the later set to 0 a real selection change even when
                // row 0 was already selected; an empty grid ends with no selection.
                if (-1 != dg.SelectedIndex) dg.SelectedIndex = -1;
                if (0 < dg.Items.Count) dg.SelectedIndex = 0;
            }
        }

        public static void FocusValueTextBox(object sender, SelectionChangedEventArgs e, string controlName)
        {
            var dg = sender as DataGrid;
            if (null != dg)
            {
                if (1 < dg.SelectedItems.Count)
                {
                    Keyboard.Focus(dg);
                    e.Handled = true;
                    return;
                }// Otherwise an exception will be thrown when selecting muliple rows
                // Precondition: the DataGrid's parent must be a Grid or null; any other parent
                // makes this cast throw.
                Grid containerGrid = (Grid)dg.Parent;
                if (null != containerGrid)
                {
                    var cntControl = containerGrid.Children.OfType<ContentControl>().FirstOrDefault();
                    if (null != cntControl)
                        if (0 < VisualTreeHelper.GetChildrenCount(cntControl))
                        {
                            // Named template parts are found in the ContentPresenter that is the
                            // ContentControl's first visual child, which exists only once the
                            // template has been applied.
                            var cp = VisualTreeHelper.GetChild(cntControl, 0) as ContentPresenter;
                            if (null != cp)
                                if (null != cntControl.ContentTemplate)
                                {
                                    var textBox
                                        = cntControl.ContentTemplate.FindName(controlName, cp) as TextBox;
                                    if (null != textBox)
                                    {
                                        // e.Handled is set even when the box is hidden or disabled
                                        // and focus does not move.
                                        if (textBox.IsVisible && textBox.IsEnabled) { CommonDialogMethods.SetKeyboardFocus(textBox, null); }
                                        e.Handled = true;
                                    }
                                }
                        }

                }
            }
        }

        public static string GetHotKey(KeyBinding keyBinding)
        {
            if (null == keyBinding) return null;
            var gesture = keyBinding.Gesture as KeyGesture;
            if (null == gesture) return null;

            // Example: Ctrl+S gives "Control + S", Ctrl+Shift+S gives "Control, Shift + S", and a
            // key with no modifier gives "None + " followed by the key.
            return gesture.Modifiers.ToString() + " + " + gesture.Key.ToString();
        }
    }
}
