/*
 * Limits the height of the dialog's PLC grid so it fits on the smallest screen, and makes a
 * double-click in the grid run the Next command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.Commands;
using System.Linq;

namespace Resources.Dialogs
{
    /// <summary>
    /// Interaction logic for DetectingHwPlcDialog.xaml
    /// </summary>
    public partial class DetectingHwPlcDialog
    {
        #region methods

        private void dgPLCs_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is DataGrid dg)
            {
                try
                {
                    // The limit is the smallest working-area height of all screens minus 220, so a
                    // 1040-pixel screen gives 820; if the query throws, the fixed 500 below is
                    // used instead.
                    dg.MaxHeight =
                        (from screen in System.Windows.Forms.Screen.AllScreens select screen.WorkingArea.Height).Min() -
                        (2 * 100 + 20);
                }
                catch
                {
                    dg.MaxHeight = 500;
                }

                dg.MouseDoubleClick += (object s, MouseButtonEventArgs a) =>
                {
                    // Next is routed from the clicked element, so a double-click does nothing
                    // while Next cannot execute.
                    if (BaseCommands.Next.CanExecute(null, a.Source as System.Windows.IInputElement))
                    {
                        BaseCommands.Next.Execute(null, a.Source as System.Windows.IInputElement);
                    }
                };
            }
        }

        #endregion
    }
}
