/*
 * Restores keyboard focus when a DataGrid is left with no selected row, by focusing the first
 * focusable element inside the enclosing Grid.
 */
namespace RALROVO.SharkPLC.IDE.Resources
{
    using System.Windows;
    using System.Windows.Controls;
    using RALROVO.Controls.Wpf;

    public partial class AlarmLogView : System.Windows.ResourceDictionary
    {

        private void Dg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // on second and further item deletion the focus was lost, not sure why yet.
            if ((sender is DataGrid dg) && (dg.SelectedIndex == -1))
            {
                // SelectedIndex -1 means no row is selected. The nearest Grid ancestor is
                // searched, and if one is found its first focusable child takes focus.
                var grid = VisualTreeHelpers.FindVisualParent<Grid>(dg);
                if (grid != null)
                {
                    var focusable = VisualTreeHelpers.GetFirstFocusableChild(grid);
                    focusable?.Focus();
                }
            }
        }
    }
}
