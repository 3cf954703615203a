/*
 * Opens a folder picker from the Windows API Code Pack and, when the user confirms, writes the
 * derived path into the shared Installation object that other parts of the setup read. The command
 * is always enabled, and cancelling the dialog leaves the directory unchanged.
 */
namespace WpfSetup.Commands
{

    using Microsoft.WindowsAPICodePack.Dialogs;
    using System;
    using System.IO;
    using System.Windows.Input;

    /// <summary>
    /// Lets the user pick a parent folder and sets the installation directory to a "Zalnofen"
    /// subfolder inside it.
    /// </summary>
    public class SetInstallationDirectoryCommand : ICommand
    {

        /// <summary>
        /// The Installation object whose InstallationDirectory is overwritten; it is shared with
        /// whoever built the command.
        /// </summary>
        private Installation _InstallationContext;

        public SetInstallationDirectoryCommand(Installation installation)
        {
            _InstallationContext = installation;
        }
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Configured as a picker for one folder, with the Ensure flags asking it to accept
            // only an existing path with valid names.
            var saveFileDialog = new CommonOpenFileDialog()
            {
                IsFolderPicker = true,
                Multiselect = false,
                ShowHiddenItems = false,
                Title = "Select folder: ",
                EnsureFileExists = true,
                EnsurePathExists = true,
                EnsureReadOnly = false,
                EnsureValidNames = true,
                ShowPlacesList = true
            };

            // ShowDialog blocks until the user closes the dialog.
            var result = saveFileDialog.ShowDialog();

            if (result == CommonFileDialogResult.Ok)
            {
                // The "Zalnofen" subfolder is always appended. For example, picking C:\Programs
                // gives C:\Programs\Zalnofen.
                _InstallationContext.InstallationDirectory = Path.Combine(saveFileDialog.FileName, "Zalnofen");
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
