/*
 * Opens the log model's file in Notepad, and enables the command only while the model reports the
 * file as resolved.
 */
namespace WpfSetup.Commands
{

    using System;
    using System.Diagnostics;
    using System.ServiceProcess;
    using System.Windows.Input;
    using WpfSetup.Model;

    public class OpenFileInNotepadCommand : ICommand
    {

        private readonly SeviceLogModel _seviceLogModel;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public OpenFileInNotepadCommand(SeviceLogModel seviceLogModel)
        {
            this._seviceLogModel = seviceLogModel;
        }


        public bool CanExecute(object parameter)
        {
            // WPF re-evaluates this whenever it raises RequerySuggested, so the button follows
            // changes in IsResolvedFile after user input.
            return _seviceLogModel.IsResolvedFile;
        }

        public void Execute(object parameter)
        {
            // Guarded again for callers that invoke Execute without checking CanExecute.
            if (_seviceLogModel.IsResolvedFile)
            {

                // The model's FileName becomes Notepad's argument, and Process.Start returns right
                // after launching.
                var startInfo = new ProcessStartInfo()
                {
                    Arguments = _seviceLogModel.FileName,
                    FileName = "notepad.exe"
                };


                Process.Start(startInfo);
            }
        }
    }
}
