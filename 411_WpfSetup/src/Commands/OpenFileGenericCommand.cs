/*
 * Opens one fixed file through Process.Start, and enables the command only while that file exists.
 */
namespace WpfSetup.Commands
{

    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Input;
    using WpfSetup.Controller;

    public class OpenFileGenericCommand : ICommand
    {

        /// <summary>
        /// Set at construction, and used by both the existence check and the launch.
        /// </summary>
        private readonly string _filePath;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public OpenFileGenericCommand(string filePath)
        {
            this._filePath = filePath;
        }


        public bool CanExecute(object parameter)
        {
            return File.Exists(_filePath);
        }

        public void Execute(object parameter)
        {
            // Any failure to start, such as a file deleted after the check, is logged as an error
            // and not passed on to the UI.
            try
            {
                var startInfo = new ProcessStartInfo()
                {
                    FileName = _filePath
                };


                Process.Start(startInfo);
            }
            catch
            {
                LogController.Error("Document opening failed.");
            }
        }
    }
}
