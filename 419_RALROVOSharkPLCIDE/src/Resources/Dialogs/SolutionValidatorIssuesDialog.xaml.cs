/*
 * Caps the issues grid's height at the shortest screen's working area minus 220, falling back to
 * 500 if reading the screens throws.
 */
namespace Resources.Dialogs
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Screen = System.Windows.Forms.Screen;

    public partial class SolutionValidatorIssuesDialog : ResourceDictionary
    {
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg != null)
            {
                try
                {
                    // Screens with working areas 1040 and 1400 high give 1040 - 220 = 820.
                    var height = Screen.AllScreens.Select(screen => screen.WorkingArea.Height).Min() - 220;
                    dg.MaxHeight = height;
                }
                catch
                {
                    // Oops, failed to update the height
                    dg.MaxHeight = 500;
                }
            }
        }
    }

}
