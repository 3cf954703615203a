/*
 * Mouse handlers for the data point table grid that tell a plain left click from a drag. The
 * preview press records where the unmodified left button went down. A preview release less than
 * one unit from that point deselects every other item view of the editor. A press on a Rectangle
 * templated by the scroll viewer named DG_ScrollViewer clears the grid's selection.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Resources
{
    public partial class DataPointTableEditor
    {
        /// <summary>
        /// Grid-relative press point, updated only for left presses without modifier keys; it is
        /// (0,0) until the first such press.
        /// </summary>
        Point m_LastMouseLeftPosition;

        void TweakedDataGrid_PreviewMouseDown
            (object sender, MouseButtonEventArgs e)
        {
            DataGrid grid = sender as DataGrid;
            if (grid == null) { return; }

            if ((e.LeftButton              == MouseButtonState.Pressed)
                && (Keyboard.Modifiers     == ModifierKeys.None))
            {
                m_LastMouseLeftPosition =
                      e.GetPosition (grid);
            }
        }

        void TweakedDataGrid_PreviewMouseUp
            (object sender, MouseButtonEventArgs e)
        {
            DataGrid grid = sender as DataGrid;
            if (grid == null) { return; }

            // Example: a press at (10,10) and a release at (10.5,10.5) are about 0.71 apart, under
            // 1.0, so this counts as a click; with a modifier key held nothing is deselected.
            if ((e.LeftButton                  == MouseButtonState.Released)
                && (Keyboard.Modifiers         == ModifierKeys.None)
                && ((e.GetPosition(grid)
                     - m_LastMouseLeftPosition).Length < 1.0D))    // no drag
            {
                RALROVO.SharkPLC.IDE.Views.DataPointTableEditor SegLibEditor =
                    grid.DataContext as
                    RALROVO.SharkPLC.IDE.Views.DataPointTableEditor;
                if (SegLibEditor != null)
                {
                    // Snapshot of the selectable entries that the lookup holds for the editor view
                    // model, filtered to item views, so the loop below runs over a fixed array.
                    RALROVO.SharkPLC.IDE.Views.DataPointTableEditorItemView[]
                        selectableItems =
                        RALROVO.ApplicationModel.Infrastructure.GlobalContext.LookupManager.GetLookup(SegLibEditor)["ISelectable"]
                            .OfType
                            <RALROVO.SharkPLC.IDE.Views.
                                DataPointTableEditorItemView>
                            ().ToArray();
                    foreach (RALROVO.SharkPLC.IDE.Views.
                        DataPointTableEditorItemView item
                        in selectableItems)
                    {
                        if (item != grid.SelectedItem)
                            item.IsSelected = false;
                    }
                }
            }
        }

        void TweakedDataGrid_MouseDown
            (object sender, MouseButtonEventArgs e)
        {
            Rectangle rect = e.OriginalSource as Rectangle;
            if (rect == null) { return; }

            ScrollViewer scroll = rect.TemplatedParent
                                      as ScrollViewer;
            if (scroll == null)   { return; }
            if (scroll.Name != "DG_ScrollViewer") { return; }

            DataGrid grid = sender as DataGrid;
            if (grid == null)     { return; }

            // -1 leaves no row selected.
            grid.SelectedIndex = -1;
        }

    }
}
