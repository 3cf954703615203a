/*
 * Parses the arguments, checks that the host and config files exist, then installs, uninstalls or
 * runs the Windows service. The instance name and both paths are copied into the installer's
 * static fields before any of those actions, because the installer reads them there. Any failure,
 * including an empty argument list, prints the usage text to the error stream and logs a critical
 * trace.
 */
using System;
using CommandLine;
using RALROVO.Core.Extensions;

using RALROVO.Core.Install;

namespace NetCoreServiceShell
{
    internal class Program
    {
        static void Main(string[] args)
        {
            CmdLineOptions cmdLineOptions = new CmdLineOptions();
            ProgramWinService.ServiceHostFileType serviceHostFileType = ProgramWinService.ServiceHostFileType.autodetect;

            try
            {
                if (args.Length == 0) throw new ArgumentException("Arguments not found");

                if (new CommandLineParser().ParseArguments(args, cmdLineOptions, Console.Error))
                {
                    // Both files are checked before a mode is chosen, so install, uninstall and
                    // service launch all need them to exist.
                    if(!System.IO.File.Exists(cmdLineOptions.ServiceHostFilePath))
                        throw new ArgumentException("Invalid service host file location.");

                    // Parsing is case-sensitive and null input fails: for example "DLL" or a
                    // missing switch both end as autodetect, while "dll" gives dll.
                    if(!Enum.TryParse(cmdLineOptions.ServiceHostFileType, out serviceHostFileType))
                        serviceHostFileType = ProgramWinService.ServiceHostFileType.autodetect;

                    if (!System.IO.File.Exists(cmdLineOptions.ConfigFile))
                        throw new ArgumentException("Invalid config file specification.");

                    AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", cmdLineOptions.ConfigFile);

                    // Without an instance name nothing is installed or launched; only the usage
                    // text is written.
                    if (cmdLineOptions.ServiceInstanceName != null)
                    {
                        ProgramWinServiceInstaller.InstanceName = cmdLineOptions.ServiceInstanceName;
                        ProgramWinServiceInstaller.ConfigLocation = cmdLineOptions.ConfigFile;
                        ProgramWinServiceInstaller.ServiceHostFilePath = cmdLineOptions.ServiceHostFilePath;

                        // Install wins when both flags are set; with neither, LaunchAsService
                        // blocks in the service dispatcher until the service stops.
                        if (cmdLineOptions.InstallService)
                        {
                            ServiceSelfInstaller.InstallMe();
                            Console.Error.WriteLine("Installed successfully.");
                        }
                        else if (cmdLineOptions.UninstallService)
                        {
                            ServiceSelfInstaller.UninstallMe();
                            Console.Error.WriteLine("Uninstalled successfully.");
                        }
                        else
                            ProgramWinService.LaunchAsService(cmdLineOptions.ServiceInstanceName, new System.IO.FileInfo(cmdLineOptions.ServiceHostFilePath), serviceHostFileType);
                    }
                    else
                        Console.Error.Write(cmdLineOptions.GetUsage());
                }
            }
            catch (Exception x)
            {
                Console.Error.WriteLine(cmdLineOptions.GetUsage());
                ProgramTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, x.ToString());
                ProgramTraceSource.Engine.Flush();
            }
        }
    }
}
