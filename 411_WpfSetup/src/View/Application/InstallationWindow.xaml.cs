/*
 * Code-behind that gives the installation window an Installation model and closes the splash
 * screen once loaded.
 */
namespace WpfSetup.View.Application
{
    public partial class InstallationWindow : System.Windows.Window
    {
        public InstallationWindow()
        {
            InitializeComponent();
            DataContext = new Installation();
            Loaded += (sender, e) => App.CloseSplashScreen();
        }
    }
}
