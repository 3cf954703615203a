/*
 * Code-behind for a resource dictionary; it handles hyperlink navigation by asking the Windows
 * shell to open the link's absolute URI. Any failure from the shell call is swallowed, and the
 * event is marked handled either way so the request stops routing.
 */
using System;
using System.Windows;

namespace Resources
{
	/// <summary>
	/// Interaction logic for AboutDialogOptionalContent.xaml
	/// </summary>
    public partial class AboutDialogOptionalContent : ResourceDictionary
    {
        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        public static extern IntPtr ShellExecute(
            IntPtr hwnd,
            string lpOperation,
            string lpFile,
            string lpParameters,
            string lpDirectory,
            int nShowCmd);

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                ShellExecute(IntPtr.Zero, "open", e.Uri.AbsoluteUri, "",  "", 4);
            }
            catch { }

            e.Handled = true;
        }
    }
}
