using System.Windows;
using WpfSetup.Controller;
using WpfSetup.View;

namespace WpfSetup
{
    /// <summary>
    /// The installer's start: checks the requirements once (RequirementsController, read by every
    /// job window) and shows the main menu. A job window is preceded by a splash window that closes
    /// when the job window has loaded.
    /// </summary>
    public partial class App : Application
    {
        private static Window _SplashScreen;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LogController.Info("Setup started");
            new RequirementsController();
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        public static void ShowSplashScreen()
        {
            _SplashScreen = new Window
            {
                Content = "Loading ...",
                Width = 240,
                Height = 80,
                WindowStyle = WindowStyle.None,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            _SplashScreen.Show();
        }

        public static void CloseSplashScreen()
        {
            _SplashScreen?.Close();
            _SplashScreen = null;
        }
    }
}
