/*
 * Main menu window that acts as its own binding source. It exposes one command per menu job. The
 * commands that open another window are given this window, while the rest are built without it.
 */
using System.Windows;
using System.Windows.Input;
using WpfSetup.Commands;

namespace WpfSetup.View
{
    /// <summary>The main menu: each job opens its window and hides this one.</summary>
    public partial class MainWindow : Window
    {
        public ICommand ShowInstallationWindowCommand { get; }
        public ICommand ShowUpgradeWindowCommand { get; }
        public ICommand ShowUninstallWindowCommand { get; }
        public ICommand ShowBackupWindowCommand { get; }
        public ICommand ShowDocumentationWindowCommand { get; }
        /// <summary>
        /// These three are created in property initializers, which run before the constructor body,
        /// and need no reference to the window.
        /// </summary>
        public ICommand ShowLicenceToolCommand { get; } = new ShowLicenceToolCommand();
        public ICommand SetupIISCommand { get; } = new SetupIISCommand();
        public ICommand ApplicationExitCommand { get; } = new ApplicationExitCommand();

        public MainWindow()
        {
            // The commands are assigned before DataContext is set because these plain properties
            // raise no change notification, and bindings read them once when the context is
            // applied.
            ShowInstallationWindowCommand = new ShowInstallationWindowCommand(this);
            ShowUpgradeWindowCommand = new ShowUpgradeWindowCommand(this);
            ShowUninstallWindowCommand = new ShowUninstallWindowCommand(this);
            ShowBackupWindowCommand = new ShowBackupWindowCommand(this);
            ShowDocumentationWindowCommand = new ShowDocumentationWindowCommand();
            InitializeComponent();
            DataContext = this;
        }
    }
}
