/*
 * Launches the executable at StaticPaths.LicenceToolExecutiblePath, and enables the command only
 * while that path resolves to an existing file.
 */
namespace WpfSetup.Commands
{

    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Windows.Input;
    using WpfSetup.Controller;
    using WpfSetup.Helpers;
    using WpfSetup.Model;

    public class ShowLicenceToolCommand : ICommand
    {

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public ShowLicenceToolCommand()
        {

        }

        public bool CanExecute(object parameter)
        {
            var path = StaticPaths.LicenceToolExecutiblePath;
            // GetFullPath resolves a relative path against the process's current directory, so the
            // result depends on where the setup was started from.
            var fullPath = Path.GetFullPath(path);
            return File.Exists(fullPath);
        }

        public void Execute(object parameter)
        {
            var path = StaticPaths.LicenceToolExecutiblePath;

            if (!string.IsNullOrEmpty(path))
            {
                var fullPath = Path.GetFullPath(path);

                if (!string.IsNullOrEmpty(fullPath))
                {
                    System.Diagnostics.Process pr = new System.Diagnostics.Process();
                    var info = new ProcessStartInfo();
                    // The path is started as stored, so a relative value is also resolved against
                    // the current directory at launch.
                    info.FileName = path;
                    pr.StartInfo = info;

                    // Process.Start runs on a new separate thread, so Execute returns at once
                    // without waiting for the launch.
                    ThreadStart ths = new ThreadStart(() => pr.Start());
                    Thread th = new Thread(ths);
                    th.Start();
                }
            }
        }


    }
}
