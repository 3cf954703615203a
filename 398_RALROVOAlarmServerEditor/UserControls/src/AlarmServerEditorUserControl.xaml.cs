/*
 * Code-behind for the alarm-server editor control: it creates the AlarmServerEditor it works on
 * and holds the Executed and CanExecute handlers of its commands. File commands go through Windows
 * Forms open and save dialogs into the editor's Open and Save. Server commands get an
 * AlarmServerClient from a connection dialog, run a download or upload worker inside a modal
 * progress dialog, and keep that client on the loaded configuration view. The stored client is
 * what later uploads reuse and what enables the start and stop refresh commands, which switch the
 * view's update cycle on and off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.AlarmServer.ApplicationModel;
using RALROVO.AlarmServer.DataModel;
using RALROVO.AlarmServer.DataModel.View;
using RALROVO.AlarmServer.ServerAccess;
using RALROVO.ApplicationModel;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.Dialogs.Wpf;
using ServerIdentity = RALROVO.Dialogs.Wpf.ServerIdentity;
using MessageBox = RALROVO.Controls.Wpf.MessageBox;

namespace RALROVO.AlarmServer.UserControls
{
    /// <summary>
    /// The alarm-server editor control (never came; written from 398's MainWindow). Its data context
    /// is an <see cref="AlarmServerEditor"/>; it handles the editor's commands: a new configuration, open and save
    /// as a file (ServerConfiguration's own format), download from and upload to the alarm server (the
    /// alarm-server workers of 341, as the messaging editor 408 runs them in the progress dialog), and the
    /// refresh of the points' states from the server the configuration came from.
    /// </summary>
    public partial class AlarmServerEditorUserControl : UserControl
    {
        /// <summary>
        /// Each display name and pattern pair is separated by '|'. The first pair is the default,
        /// so the save dialog adds .xml to names typed without an extension.
        /// </summary>
        private const string FileFilter = "Alarm server configuration|*.xml|All Files|*.*";

        public AlarmServerEditorUserControl()
        {
            InitializeComponent();
            // Editor casts DataContext, so replacing the DataContext with anything but an
            // AlarmServerEditor makes every handler throw.
            DataContext = new AlarmServerEditor();
        }

        private AlarmServerEditor Editor { get { return (AlarmServerEditor)DataContext; } }

        private void HasConfiguration_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Commands using this check stay disabled until the editor holds a configuration.
            e.CanExecute = Editor.AlarmServerConfiguration != null;
        }

        private void NewConfiguration_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Editor.NewConfiguration();
        }

        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            using (var d = new System.Windows.Forms.OpenFileDialog { Filter = FileFilter, CheckFileExists = true })
            {
                // Cancelling the file dialog leaves the current configuration as it was.
                if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                try
                {
                    Editor.Open(d.FileName);
                }
                catch (Exception exc)
                {
                    // Any exception from Open is shown to the user instead of propagating out of
                    // the command.
                    MessageBox.Show(exc.Message, "Loading error");
                }
            }
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A configuration that was never saved has no file name, and neither does one just
            // downloaded, because Download resets FileName. In both cases Save falls back to Save
            // As.
            if (Editor.FileName == null)
                SaveAs_Executed(sender, e);
            else
                Editor.Save(Editor.FileName);
        }

        private void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            using (var d = new System.Windows.Forms.SaveFileDialog { Filter = FileFilter, AddExtension = true })
            {
                if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    Editor.Save(d.FileName);
            }
        }

        private void Download_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A null client means the user cancelled the connection dialog, and nothing else
            // happens.
            var client = Connect("Download");
            if (client == null)
                return;
            var worker = new AlarmServerConfigurationDownloadWorker(client);
            // The worker runs as a single work item, and CloseWhenFinished closes the dialog when
            // it is done. A result other than true (a cancel) and a worker error both count as
            // failure. The message prefers the worker's error over the generic cancel text.
            if (new ProgressDialogV2(new GroupWorkItem(g => worker.WorkItemName, false, worker)) { Owner = Window.GetWindow(this), CloseWhenFinished = true, Width = 300 }.ShowDialog() != true
                || worker.Error != null)
            {
                MessageBox.Show(worker.Error != null ? worker.Error.Message : "Download cancelled", "Loading error");
                return;
            }
            // The downloaded data replaces the current configuration and keeps the client, so
            // later uploads and refreshes go to the same server. FileName is cleared so the next
            // Save asks for a file instead of overwriting the previous one.
            Editor.AlarmServerConfiguration = new AlarmServerConfigurationView(worker.Data) { Client = client };
            Editor.FileName = null;
        }

        private void Upload_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A configuration that was downloaded or already uploaded carries its client, so no
            // dialog appears. Only a configuration without a client asks for a connection.
            var client = Editor.AlarmServerConfiguration.Client ?? Connect("Upload");
            if (client == null)
                return;
            var worker = new AlarmServerConfigurationUploadWorker(client, Editor.AlarmServerConfiguration.Configuration);
            if (new ProgressDialogV2(new GroupWorkItem(g => worker.WorkItemName, false, worker)) { Owner = Window.GetWindow(this), CloseWhenFinished = true, Width = 300 }.ShowDialog() != true
                || worker.Error != null)
            {
                MessageBox.Show(worker.Error != null ? worker.Error.Message : "Upload cancelled", "Uploading error");
                return;
            }
            // Remembering the client after a successful upload makes later uploads skip the dialog
            // and lets StartRefresh become enabled.
            Editor.AlarmServerConfiguration.Client = client;
        }

        private void StartRefresh_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A refresh can start only against a known server, and only while no refresh is
            // running. StopRefresh below is the exact mirror.
            e.CanExecute = Editor.AlarmServerConfiguration.Client != null && !Editor.AlarmServerConfiguration.IsUpdating;
        }

        private void StartRefresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Editor.AlarmServerConfiguration.StartUpdate();
        }

        private void StopRefresh_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Editor.AlarmServerConfiguration.IsUpdating;
        }

        private void StopRefresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Editor.AlarmServerConfiguration.StopUpdate();
        }

        /// <summary>The alarm server of a connection profile the user picks (386's dialog), as 408 connects.</summary>
        private AlarmServerClient Connect(string title)
        {
            var c = new ConnectionDialog(new[] { ServerIdentity.SERVICE_AlarmServer }, new string[0])
            {
                ConnectionProfilesService = new FileConnectionProfilesService(),
                Owner = Window.GetWindow(this),
                Title = title
            };
            if (c.ShowDialog() != true)
                return null;
            // The chosen profile's alarm-server identity supplies the address, user name and
            // password.
            var asd = c.SelectedConnectionProfile.GetServerIdentity(ServerIdentity.SERVICE_AlarmServer);
            // The address must be an absolute URI, or the Uri constructor throws. The password is
            // handed over with PasswordEncoding.ClearText.
            return new AlarmServerClient("AlarmServerAccess", new Uri(asd.Address), true)
            {
                Credentials = new ServerCredentials()
                {
                    Name = asd.UserName,
                    Password = asd.Password,
                    PasswordEncoding = PasswordEncoding.ClearText
                }
            };
        }
    }
}
