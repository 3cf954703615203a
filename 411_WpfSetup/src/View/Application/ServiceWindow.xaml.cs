/*
 * Code-behind for the service window; it only loads its markup.
 */
namespace WpfSetup.View.Application
{
    public partial class ServiceWindow : System.Windows.Window
    {
        public ServiceWindow()
        {
            InitializeComponent();
        }
    }
}
