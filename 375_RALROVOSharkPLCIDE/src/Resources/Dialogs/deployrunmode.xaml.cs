/*
 * When the dialog's grid loads, this code finds the button in the enclosing window that is bound
 * to the Close command and gives it keyboard focus.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.Controls.Wpf;

namespace Resources.Dialogs
{
    /// <summary>
    /// Interaction logic for deployrunmode.xaml
    /// </summary>
    public partial class DeployRunMode
    {
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            var grida = sender as FrameworkElement;
            if (grida == null)
                return;
            var window = grida.GetParentWindow();
            if (window == null)
                return;
            // Searches the window's whole visual tree and takes the first button with that
            // command; if there is no window or no such button, focus is left unchanged.
            var btn1 = window.EnumerateVisualTree<FrameworkElement>(_ => true)
                .OfType<Button>()
                .FirstOrDefault(b => b.Command == BaseCommands.Close);
            if (btn1 != null)
                btn1.Focus();
        }
    }
}
