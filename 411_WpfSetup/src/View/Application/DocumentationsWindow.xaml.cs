/*
 * Code-behind for the documentation window; closes the splash screen once it loads.
 */
namespace WpfSetup.View.Application
{
    public partial class DocumentationsWindow : System.Windows.Window
    {
        public DocumentationsWindow()
        {
            InitializeComponent();
            Loaded += (sender, e) => App.CloseSplashScreen();
        }
    }
}
