/*
 * Passes keyboard focus from a cell of the mapping editor's data grid to the
 * DeferredContentControl inside that cell, so the hosted editor takes input.
 * FocusRedirectRegistration hooks each cell's GotKeyboardFocus event, and
 * MappingCell_GotKeyboardFocus forwards focus when it arrives.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Resources
{
    public partial class ControllerEditorMappingEditor:ResourceDictionary
    {
        #region Handler Declarations

        private void FocusRedirectRegistration(object sender, RoutedEventArgs e)
        {
            var dcc = sender as DeferredContentControl;

            if(dcc != null)
            {
                var cell = VisualTreeHelpers.FindVisualParent<DataGridCell>(dcc);

                if(cell != null)
                {
                    // Removing the handler before adding it keeps a single subscription when
                    // registration runs again for the same cell.
                    cell.GotKeyboardFocus -= MappingCell_GotKeyboardFocus;
                    cell.GotKeyboardFocus += MappingCell_GotKeyboardFocus;
                }
            }
        }

        #endregion

        #region Private Methods
		
        private static void MappingCell_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var firstChild = VisualTreeHelpers.GetFirstChild<DeferredContentControl>(sender as DataGridCell);

            if(firstChild != null && !firstChild.IsKeyboardFocusWithin)
            {
                firstChild.Focus();
            }
        }

        #endregion
    }
}
