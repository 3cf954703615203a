/*
 * Chooses from the command line whether to install or remove a Windows service, run as that
 * service, or run the database server in a console. Main copies the parsed config path and
 * instance name into TorsaRixWinServiceInstaller's statics. It then calls the self-installer,
 * hands control to TorsaRixWinService.Lauch, or falls through to RunAsConsoleHost.
 */
using System;
using System.ServiceModel;

namespace RALROVO.Db.Server.Host
{
    using RALROVO.Db.Server.Engine;
    using RALROVO.Db.Server.Shared;

    class Program
    {
        static bool m_ConfigFileSpecified = false;
       
        static void Main(string[] args)
        {
            CmdLineOptions parsedArguments = new CmdLineOptions();

            try
            {
                if (args.Length > 0) // Argument have been specified
                {
                    CommandLine.CommandLineParser cmdLineParser = new CommandLine.CommandLineParser();
                    if (!cmdLineParser.ParseArguments(args, parsedArguments, Console.Error))
                        return; // Invalid argument

                    // The installer reads these statics in its constructor and in Install, so they
                    // must be set before InstallMe runs; the config path is also stored as a
                    // --configFile argument for the service.
                    TorsaRixWinServiceInstaller.ConfigLocation = parsedArguments.ConfigFile;
                    if (TorsaRixWinServiceInstaller.ConfigLocation != null)
                    {
                        m_ConfigFileSpecified = true;
                        // Points this AppDomain's configuration file at the given path;
                        // ServerImplementation learns that this was done through the
                        // m_ConfigFileSpecified flag.
                        AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", TorsaRixWinServiceInstaller.ConfigLocation);
                    }

                    if (parsedArguments.ServiceInstanceName != null)
                    {
                        TorsaRixWinServiceInstaller.InstanceName = parsedArguments.ServiceInstanceName;
                        // An instance name selects service mode: install or uninstall if
                        // requested, otherwise run under the service control manager. In each case
                        // Main returns without starting the console host.
                        if (parsedArguments.InstallService)
                        {
                            // Install service
                            if (m_ConfigFileSpecified == true)
                            {
                                RALROVO.Core.Install.ServiceSelfInstaller.InstallMe();
                                Console.Error.WriteLine("Installed successfully.");
                            }
                            else
                            {
                                Console.Error.WriteLine("Config file must be specified.");
                            }
                            return;
                        }
                        else if (parsedArguments.UninstallService)
                        {
                            // Uninstall service
                            RALROVO.Core.Install.ServiceSelfInstaller.UninstallMe();
                            Console.Error.WriteLine("Uninstalled successfully.");
                            return;
                        }

                        TorsaRixWinService.Lauch(parsedArguments.ServiceInstanceName, m_ConfigFileSpecified);
                        return;
                    }

                    // Install and uninstall both need an instance name, so usage is printed. Any
                    // other arguments without one, such as only --configFile, fall through to the
                    // console host.
                    if (parsedArguments.InstallService || parsedArguments.UninstallService)
                    {
                        // InstanceName must be specified
                        Console.Error.Write(parsedArguments.GetUsage());
                        return;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception while handling arguments, including one from the installer, prints
                // usage and logs the full exception as Critical; the console host is not started.
                Console.Error.WriteLine(parsedArguments.GetUsage());
                RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, exception.ToString());
                RalrovoDbTraceSource.Engine.Flush();
                return;
            }

            RunAsConsoleHost();
        }

        /// <summary>
        /// Runs the server under the instance name "console" until Enter is pressed, then stops it.
        /// A failed stop is logged but does not skip the final prompt.
        /// </summary>
        static void RunAsConsoleHost()
        {
            ServerImplementation dbServer = null;
            try
            {
                dbServer = new ServerImplementation("console", m_ConfigFileSpecified);

                dbServer.Start(true, true);

                RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Start, 0, "Zalnofen DB server has started.");

                System.Console.WriteLine("Press enter to stop the server");
                System.Console.ReadLine();

                try
                {
                    dbServer.Stop();
                }
                catch (Exception exception)
                {
                    RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, string.Format("Zalnofen DB server cannot be stopped: {0}", exception.ToString()));
                }
            }
            catch (TypeInitializationException exception)
            {
                Console.Error.WriteLine(string.Format("Critical: Zalnofen DB server cannot be created: {0}", exception.ToString()));
            }
            catch (AddressAccessDeniedException exception)
            {
                RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, string.Format("Zalnofen DB server cannot be started - the process must have rights for HTTP server communication: {0}", exception.ToString()));
            }
            catch (Exception exception)
            {
                RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, string.Format("Zalnofen DB server cannot be started: {0}", exception.ToString()));
            }
            finally
            {
                RalrovoDbTraceSource.Engine.Flush();
            }

            // Reached after a normal stop and after any startup failure, so the console stays open
            // until Enter is pressed again.
            System.Console.WriteLine("Stopped... Press enter to exit");
            System.Console.ReadLine();
        }
    }
}
