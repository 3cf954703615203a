/*
 * Code-behind that gives the uninstall window an Uninstall model and closes the splash screen once
 * loaded.
 */
namespace WpfSetup.View.Application
{
    public partial class UninstallWindow : System.Windows.Window
    {
        public UninstallWindow()
        {
            InitializeComponent();
            DataContext = new Uninstall();
            Loaded += (sender, e) => App.CloseSplashScreen();
        }
    }
}
