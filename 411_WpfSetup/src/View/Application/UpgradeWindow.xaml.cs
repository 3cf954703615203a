/*
 * Code-behind that gives the upgrade window an Upgrade model and closes the splash screen once
 * loaded.
 */
namespace WpfSetup.View.Application
{
    public partial class UpgradeWindow : System.Windows.Window
    {
        public UpgradeWindow()
        {
            InitializeComponent();
            DataContext = new Upgrade();
            Loaded += (sender, e) => App.CloseSplashScreen();
        }
    }
}
