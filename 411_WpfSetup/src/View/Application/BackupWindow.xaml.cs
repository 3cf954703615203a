/*
 * Code-behind for the backup window; closes the splash screen once loaded.
 */
namespace WpfSetup.View.Application
{
    public partial class BackupWindow : System.Windows.Window
    {
        public BackupWindow()
        {
            InitializeComponent();
            Loaded += (sender, e) => App.CloseSplashScreen();
        }
    }
}
