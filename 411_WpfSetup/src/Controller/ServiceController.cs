/*
 * Manages Windows services and external processes for the setup: existence and status checks,
 * start, stop and restart with logging, uninstall through ServiceInstaller, failure recovery
 * through the sc tool, and running an executable with its output captured. No state is shared;
 * each call builds a fresh System.ServiceProcess.ServiceController by name. RebootService combines
 * the checks with StopService and StartService. The dictionary overload of RunServiceExecutable
 * builds a command line and delegates to the string overload. Progress goes to LogController, and
 * failures are either logged, returned as bool or text, or thrown.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Text;

namespace WpfSetup.Controller
{
    /// <summary>
    /// This class name hides System.ServiceProcess.ServiceController, so the framework type is
    /// always written fully qualified here.
    /// </summary>
    public static class ServiceController
    {
        /// <summary>
        /// Skontroluje, či Windows službu existuje a či je spustená.
        /// </summary>
        /// <param name="ServiceName">Názov služby.</param>
        /// <returns></returns>
        public static bool IsServiceExists(String ServiceName)
        {
            // Matches the internal service name, not the display name, using ordinal
            // case-sensitive equality, so "myservice" does not match "MyService".
            return System.ServiceProcess.ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals(ServiceName));
        }

        /// <summary>
        /// Zistí či Windows služba beží.
        /// </summary>
        /// <param name="ServiceName">Meno služby.</param>
        /// <returns></returns>
        public static bool IsServiceRunning(String ServiceName)
        {
            System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController();
            sc.ServiceName = ServiceName;

            // Reading Status throws InvalidOperationException when no service has this name;
            // RebootService checks IsServiceExists before calling this.
            if (sc.Status == ServiceControllerStatus.Running)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Vráti zobraziteľný názov služby.
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static string GetServiceDisplayName(string serviceName)
        {
            System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController();
            sc.ServiceName = serviceName;
            // DisplayName also throws InvalidOperationException for an unknown service name.
            return sc.DisplayName;
        }

        /// <summary>
        /// Vráti službu.
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static System.ServiceProcess.ServiceController GetService(string serviceName)
        {
            System.ServiceProcess.ServiceController serviceController = null;
            // Returns null when no service has this name, so callers must check the result.
            if (IsServiceExists(serviceName)) serviceController = new System.ServiceProcess.ServiceController(serviceName);

            return serviceController;
        }

        /// <summary>
        /// Rozbehne službu.
        /// </summary>
        /// <param name="ServiceName"></param>
        public static void StartService(String ServiceName)
        {
            System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController();
            sc.ServiceName = ServiceName;
            LogController.Info(string.Format("The {0} service status is currently set to {1}", ServiceName, sc.Status.ToString()));
            // Only Stopped leads to a start; states such as StartPending or Paused fall through to
            // the "already running" warning.
            if (sc.Status == ServiceControllerStatus.Stopped)
            {
                // Start the service if the current status is stopped.

                LogController.Info(string.Format("Starting the {0} service ...", ServiceName));
                try
                {
                    // Start the service, and wait until its status is "Running".
                    sc.Start();
                    // WaitForStatus without a timeout blocks until the service reports Running,
                    // however long that takes.
                    sc.WaitForStatus(ServiceControllerStatus.Running);

                    // Display the current service status.
                    LogController.Info(string.Format("The {0} service status is now set to {1}.", ServiceName, sc.Status.ToString()));

                }
                catch (InvalidOperationException ex)
                {
                    // Only InvalidOperationException is caught and logged; any other exception
                    // reaches the caller.
                    LogController.Error(string.Format("Could not start the {0} service.", ServiceName), ex);
                }

            }
            else
            {
                LogController.Warning(string.Format("Service {0} already running.",ServiceName));
            }
        }

        /// <summary>
        /// Zastaví službu.
        /// </summary>
        /// <param name="ServiceName"></param>
        public static void StopService(String ServiceName)
        {
            System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController();
            sc.ServiceName = ServiceName;
            LogController.Info(string.Format("The {0} service status is currently set to {1}", ServiceName, sc.Status.ToString()));

            // Only Running leads to a stop; StopPending or Paused get the "already inactive"
            // warning.
            if (sc.Status == ServiceControllerStatus.Running)
            {
                // Stop the service if it is running.
                LogController.Info(string.Format("Stopping the {0} service ...", ServiceName));

                try
                {
                    // Stop the service, and wait until its status is "Stopped".
                    sc.Stop();
                    // This blocks without a timeout until the service reports Stopped.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);

                    // Display the current service.status.
                    LogController.Info(string.Format("The {0} service status is now set to {1}.", ServiceName, sc.Status.ToString()));
                }
                catch (InvalidOperationException ex)
                {
                    LogController.Error(string.Format("Could not stop the {0} service.", ServiceName), ex);
                    Console.WriteLine(ex.Message);
                }
            }
            else
            {
                LogController.Warning(string.Format("Cannot stop service {0} because it's already inactive.",ServiceName));
            }
        }

        /// <summary>
        /// Reštartuje službu.
        /// </summary>
        /// <param name="ServiceName"></param>
        public static void RebootService(String ServiceName)
        {
            LogController.Info(string.Format("Rebooting service: {0}", ServiceName));
            if (IsServiceExists(ServiceName))
            {
                 // StopService waits until the service is Stopped, so the StartService that
                 // follows sees Stopped and really starts it.
                 if (IsServiceRunning(ServiceName)) // Ak IsServiceRunning -> ak reštarujem tak by mala biť spustená
                 {
                     StopService(ServiceName);
                     StartService(ServiceName);
                 }
                 else
                {
                    // A service that is not Running but is also not Stopped, for example
                    // StartPending, only produces the warning in StartService.
                    StartService(ServiceName);
                }
            }
            else
            {
                LogController.Error(string.Format("The given service {0} doesn't exists", ServiceName));
            }
        }

        /// <summary>
        /// Odinštaluje službu
        /// </summary>
        /// <param name="ServiceName"></param>
        /// <param name="logFilePath"></param>
        public static bool UninstallService(String ServiceName, string logFilePath)
        {
            LogController.Info(string.Format("Uninstalling service: {0}", ServiceName));
            try
            {
                ServiceInstaller ServiceInstallerObj = new ServiceInstaller();
                // The context gets the log file path and no command-line arguments.
                System.Configuration.Install.InstallContext Context = new System.Configuration.Install.InstallContext(logFilePath, null);

                ServiceInstallerObj.Context = Context;
                ServiceInstallerObj.ServiceName = ServiceName;

                // A null saved state is passed, so the uninstall relies only on ServiceName and
                // the context.
                ServiceInstallerObj.Uninstall(null);
                LogController.Info(String.Format("Uninstalling service: {0} Complete", ServiceName));
                return true;
            }
            catch (Exception exc)
            {
                LogController.Error(string.Format("Could not uninstall the {0} service.", ServiceName), exc );
                return false;
            }
        }

        /// <summary>
        /// Sets the service's failure recovery through the sc tool and throws when sc reports
        /// failure.
        /// </summary>
        public static void SetRecovery(string serviceName)
        {            
            var exitCode = 0;
            using (var process = new Process())
            {
                var startInfo = process.StartInfo;
                startInfo.FileName = "sc";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Quotes are removed so the name stays one quoted token: the name My "Svc" gives
                // failure "My Svc" reset= 0 actions= restart/60000, meaning a restart 60000 ms (60
                // s) after a failure.
                startInfo.Arguments = String.Format("failure \"{0}\" reset= 0 actions= restart/60000", serviceName == null ? null : serviceName.Replace("\"", String.Empty));

                process.Start();
                process.WaitForExit();
                exitCode = process.ExitCode;                
            }

            // Any nonzero exit code from sc becomes an InvalidOperationException with no message,
            // so the caller learns only that it failed.
            if (exitCode != 0)
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Spustí executable súbor na pozadí ako proces.
        /// </summary>
        /// <param name="workingDirectory"></param>
        /// <param name="executableFile"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static string RunServiceExecutable(string workingDirectory, string executableFile, string arguments)
        {          
            LogController.Info("Installing from: " + executableFile);

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                // Path.Combine with a single argument returns it unchanged.
                startInfo.WorkingDirectory = System.IO.Path.Combine(workingDirectory);
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
                startInfo.CreateNoWindow = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.FileName = Path.Combine(workingDirectory, executableFile);
                startInfo.UseShellExecute = false;
                startInfo.Arguments = arguments;
                startInfo.Verb = "runas";

                LogController.Info(String.Format("Running {0} with arguments {1}", executableFile, arguments));
                
                Process proc = new Process();
                proc.StartInfo = startInfo;
                proc.Start();
                // Output is read while the process runs, so a long output cannot fill the pipe.
                var output = proc.StandardOutput.ReadToEndAsync();

                // After 30 s the process is killed; the method still logs success and returns
                // whatever output was read.
                if (!proc.WaitForExit(30000))
                {
                    proc.Kill();
                }

                LogController.Info(String.Format("Success from {0}", executableFile));
                // Result blocks until ReadToEndAsync finishes, which happens once the process
                // exits or is killed and the pipe closes.
                return output.Result;
            }
            catch (Exception exc)
            {
                LogController.Error(String.Format("Error from: {0}", executableFile));
                // On an exception the message text is returned in place of the process output,
                // through the same string result.
                return exc.Message;
            }
        }

        /// <summary>
        /// Spustí executable súbor na pozadí ako proces s parametrami ako slovník kľúč - hodnota.
        /// </summary>
        /// <param name="workingDirectory"></param>
        /// <param name="executableFile"></param>
        /// <param name="arguments"></param>
        /// <param name="argumentKeyPrefix"></param>
        /// <param name="argumentSeparator"></param>
        /// <returns></returns>
        public static string RunServiceExecutable(string workingDirectory, string executableFile, Dictionary<string, string> arguments, string argumentKeyPrefix="--", string argumentSeparator=" ")
        {
            // Example with defaults: {"port":"80","silent":""} gives " --port 80 --silent ". The
            // key and value are always joined by one space whatever argumentSeparator is, and
            // values are not quoted, so a value with spaces becomes several tokens.
            StringBuilder args = new StringBuilder(" ");
            foreach (var keyValuePair in arguments)
            {
                if (keyValuePair.Value != string.Empty)
                    args.Append(argumentKeyPrefix + keyValuePair.Key + " " + keyValuePair.Value + argumentSeparator);
                else
                    args.Append(argumentKeyPrefix + keyValuePair.Key + argumentSeparator);
            }

            // The built string is passed unchanged to the string overload, which logs it, runs the
            // process and returns its output.
            return RunServiceExecutable(workingDirectory, executableFile, args.ToString());
        }
    }
}
