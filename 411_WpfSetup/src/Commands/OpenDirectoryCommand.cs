/*
 * Opens the log model's root folder in Windows Explorer, and enables the command only while the
 * model reports that folder as resolved.
 */
namespace WpfSetup.Commands
{

    using System;
    using System.Diagnostics;
    using System.ServiceProcess;
    using System.Windows.Input;
    using WpfSetup.Model;

    public class OpenDirectoryCommand : ICommand
    {

        /// <summary>
        /// Supplies both the IsResolvedRootFolder gate and the RootFolderPath handed to
        /// explorer.exe.
        /// </summary>
        private readonly SeviceLogModel _seviceLogModel;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public OpenDirectoryCommand(SeviceLogModel seviceLogModel)
        {
            this._seviceLogModel = seviceLogModel;
        }


        public bool CanExecute(object parameter)
        {
            return _seviceLogModel.IsResolvedRootFolder;
        }

        public void Execute(object parameter)
        {
            // The flag is checked again because Execute can also be called directly, without
            // CanExecute.
            if (_seviceLogModel.IsResolvedRootFolder)
            {

                var startInfo = new ProcessStartInfo()
                {
                    Arguments = _seviceLogModel.RootFolderPath,
                    FileName = "explorer.exe"
                };


                // Process.Start returns once Explorer is launched, and Explorer then runs on its
                // own.
                Process.Start(startInfo);
            }
        }
    }
}
