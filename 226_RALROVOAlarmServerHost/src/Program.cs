/*
 * Acts as the entry point and picks one of three modes from the command line: install or uninstall
 * the service, run as a service, or run in the console. With no arguments, or with arguments that
 * give no instance name and no install or uninstall switch, the server runs in the console until
 * Enter is pressed. A given config file replaces the application configuration file before either
 * mode reads its settings. It is also recorded for the installer, so the installed service starts
 * with the same file.
 */
using System;
using System.Diagnostics;
using CommandLine;
using RALROVO.Core.Install;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Storage.FileSystemStorage;
using RALROVO.Core.Persistence.Storage;
using RALROVO.AlarmServer;
using System.ServiceModel;
using RALROVO.Core.Configuration;
using RALROVO.AlarmServer.History;

namespace RALROVO.AlarmServer.Host
{
    class Program
    {
        /// <summary>
        /// True only when --configFile was given, and installing requires it.
        /// </summary>
        static bool m_ConfigFileSpecified;

        static void Main(string[] args)
        {
            var options = new CmdLineOptions();
            var runAsConsoleHost = false;

            try
            {
                if (args.Length > 0)
                {
                    var parser = new CommandLineParser();

                    // When parsing fails, the parser writes its errors to standard error and
                    // nothing else runs, so Main returns without starting anything.
                    if (parser.ParseArguments(args, options, Console.Error))
                    {
                        JalmeDorAlarmServerWinServiceInstaller.ConfigLocation = options.ConfigFile;

                        if (JalmeDorAlarmServerWinServiceInstaller.ConfigLocation != null)
                        {
                            m_ConfigFileSpecified = true;
                            // Setting APP_CONFIG_FILE points this domain's configuration at the
                            // given file, so it has to happen before AppSettingsGetter first reads
                            // a setting.
                            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", JalmeDorAlarmServerWinServiceInstaller.ConfigLocation);
                        }

                        // When an instance name is given, install, uninstall and service mode are
                        // checked in that order, so --installService wins if both switches are
                        // present.
                        if (options.ServiceInstanceName != null)
                        {
                            JalmeDorAlarmServerWinServiceInstaller.InstanceName = options.ServiceInstanceName;

                            if (options.InstallService)
                            {
                                if (m_ConfigFileSpecified)
                                {
                                    ServiceSelfInstaller.InstallMe();
                                    Console.Error.WriteLine("Installed successfully.");
                                }
                                else
                                {
                                    Console.Error.WriteLine("Config file must be specified.");
                                }
                            }
                            else if (options.UninstallService)
                            {
                                ServiceSelfInstaller.UninstallMe();
                                Console.Error.WriteLine("Uninstalled successfully.");
                            }
                            else
                            {
                                JalmeDorAlarmServerWinService.Lauch(options.ServiceInstanceName, m_ConfigFileSpecified);
                            }
                        }
                        else
                        {
                            // Install or uninstall without an instance name only prints the usage
                            // text, and any other argument set without one falls through to the
                            // console host.
                            if (options.InstallService || options.UninstallService)
                            {
                                Console.Error.Write(options.GetUsage());
                            }
                            else
                            {
                                runAsConsoleHost = true;
                            }
                        }
                    }
                }
                else
                {
                    runAsConsoleHost = true;
                }
            }
            catch (Exception e)
            {
                // Any exception from parsing, installing or launching prints the usage text and is
                // traced as critical, and the console host is then skipped.
                Console.Error.WriteLine(options.GetUsage());
                AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, e.ToString());
                return;
            }

            if (runAsConsoleHost)
            {
                RunAsConsoleHost();
            }
        }

        /// <summary>
        /// Builds the same server as the service path from the same two settings, then runs it
        /// between two presses of Enter.
        /// </summary>
        static void RunAsConsoleHost()
        {
            // Create a new server instance.
            var historyDb = AppSettingsGetter.GetString("historyDatabaseFile", null);
            var fileStorage = AppSettingsGetter.GetString("fileSystemStorageRoot", null);
            SQLiteAccess historyStorage = new SQLiteAccess(historyDb, AlarmsTraceSource.Engine);
            var server = new ServerImplementation(new SlotStorage(new FileSystemPersistentStore(fileStorage)), historyStorage);

            try
            {
                AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Start, 0, "Zalnofen Alarm Server started");

                server.Start();

                Console.WriteLine("Server is running - press Enter to stop it.");
                Console.ReadLine();

                // Stop runs only after the first Enter, and the second prompt waits before control
                // falls through to the final exit prompt.
                server.Stop();

                AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Stop, 0, "Zalnofen Alarm Server stopped");

                Console.WriteLine("Server saved current values - press Enter to stop it.");
                Console.ReadLine();
            }
            catch (AddressAccessDeniedException addrDeniedEx)
            {
                AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0,
                    "Zalnofen Alarm Server cannot be started - the process must have rights for HTTP server communication: {0}", addrDeniedEx.ToString());
            }
            catch (Exception e)
            {
                AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Zalnofen Alarm Server cannot be started: {0}", e.ToString());
            }
            finally
            {
                // Flushed on every path so that the start, stop or failure trace reaches its
                // listeners before the exit prompt.
                AlarmsTraceSource.Engine.Flush();
            }

            Console.WriteLine("Stopped... Press enter to exit");
            Console.ReadLine();
        }
    }
}
