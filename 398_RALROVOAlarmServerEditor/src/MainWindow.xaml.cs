/*
 * Handles the ribbon commands for the main editor window. The file, network and refresh commands
 * forward both their enable test and their execution to the matching member of Commands, passing
 * alarmServerEditorControl as the target, so the enabling rules live there rather than in this
 * window. Connection profiles and About open modal dialogs owned by this window, and Exit shuts
 * the application down. When the window closes, it stops the configuration updates behind the
 * editor control before the base closing logic runs.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using RALROVO.AlarmServer.DataModel;
using RALROVO.AlarmServer.DataModel.View;
using RALROVO.Controls.Wpf;
using System.Windows.Controls.Ribbon;
using RALROVO.Dialogs.Wpf;

namespace RALROVO.AlarmServer.Editor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow
    {
        #region Commands CanExecute and Executed
        // File menu
        private void NewConfigurationCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The sender and the editor control go to the shared command, which answers from the
            // control's state. WPF re-queries CanExecute whenever command state may have changed,
            // so this check should stay cheap.
            e.CanExecute = Commands.NewConfiguration.CanExecute(sender, alarmServerEditorControl);
        }

        private void NewConfigurationCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Execution is delegated with the same target that the CanExecute test used.
            Commands.NewConfiguration.Execute(sender, alarmServerEditorControl);
        }

        private void OpenCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Commands.Open.CanExecute(sender, alarmServerEditorControl);
        }

        private void OpenCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Commands.Open.Execute(sender, alarmServerEditorControl);

        }

        private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Commands.Save.CanExecute(sender, alarmServerEditorControl);

        }

        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Commands.Save.Execute(sender, alarmServerEditorControl);

        }

        private void SaveAsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Commands.SaveAs.CanExecute(sender, alarmServerEditorControl);

        }

        private void SaveAsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Commands.SaveAs.Execute(sender, alarmServerEditorControl);

        }

        // Network commands
        private void DownloadCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Commands.Download.CanExecute(sender, alarmServerEditorControl);

        }

        private void DownloadCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Commands.Download.Execute(sender, alarmServerEditorControl);

        }

        private void UploadCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Commands.Upload.CanExecute(sender, alarmServerEditorControl);

        }

        private void UploadCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Commands.Upload.Execute(sender, alarmServerEditorControl);
        }



        // Refresh commands
        private void StartRefreshCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Commands.StartRefresh.CanExecute(sender, alarmServerEditorControl);

        }

        private void StartRefreshCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Commands.StartRefresh.Execute(sender, alarmServerEditorControl);

        }

        private void StopRefreshCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Commands.StopRefresh.CanExecute(sender, alarmServerEditorControl);

        }

        private void StopRefreshCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Commands.StopRefresh.Execute(sender, alarmServerEditorControl);

        }

        // Other commands
        private void ConnectionProfilesEditorCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // No precondition applies here, so the command is always enabled.
            e.CanExecute = true;
        }

        private void ConnectionProfilesEditorCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Owner is set so the modal dialog stays above the main window and is centred and
            // minimised with it.
            // The profiles editor is 386's ConnectionProfilesEditor (the services and the profile store
            // as the connection dialog gives them)
            var dlg = new ConnectionProfilesEditor(new[] { ServerIdentity.SERVICE_AlarmServer }) { ConnectionProfilesService = new FileConnectionProfilesService(), Owner = this };
            // The editor receives only the alarm server service identity and a file-backed profile
            // store. ShowDialog blocks until the user closes the editor.
            dlg.ShowDialog();
        }

        private void MessageLogCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MessageLogCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void AboutCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void AboutCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Owning the About box keeps it above this window while it is shown modally.
            var dlg = new AboutBox
            {
                Owner = this,
                ProductSlogan = "Zalnofen SCADA",
                CompanyWWW = "www.zalnofen.example"
            };
            dlg.ShowDialog();
        }

        private void ExitCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ExitCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Shutdown ends the whole application, not just this window.
            Application.Current.Shutdown();
        }
        #endregion

        public MainWindow()
        {
            // InitializeComponent builds the XAML tree, including alarmServerEditorControl. Every
            // command handler above depends on that control, so nothing that uses it may run
            // before this call.
            InitializeComponent();
            // The skin dictionary is merged after InitializeComponent, so it joins any resources
            // the XAML already declared.
            // The framework's Ribbon has no skins (PopularApplicationSkins was the CTP ribbon's); it takes the system theme
            // Resources.MergedDictionaries.Add(PopularApplicationSkins.Office2007Black);
        }

        /// <summary>
        /// The editor control's DataContext is expected to be an AlarmServerEditor. The updates of
        /// its AlarmServerConfiguration are stopped before the window finishes closing.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            ((alarmServerEditorControl.DataContext as AlarmServerEditor).AlarmServerConfiguration).StopUpdate();

            // The base implementation raises the Closing event to any subscribers.
            base.OnClosing(e);
        }
    }
}
