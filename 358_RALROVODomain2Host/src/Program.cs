/*
 * Entry point that chooses between service administration, running as a service, and console
 * hosting. Arguments are parsed into CmdLineOptions, and a given config file replaces the app
 * domain's configuration file. A non-null instance name leads to install, uninstall or service
 * launch, and then returns. With no arguments, or with arguments that name no instance and ask for
 * neither install nor uninstall, the server runs in the console. An exception while parsing or
 * administering prints the usage and traces the error.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using RALROVO.Core.Configuration;
using RALROVO.Core.Install;
using RALROVO.Domain2.Engine;
using RALROVO.Domain2.Shared;
using CommandLine;

namespace RALROVO.Domain2.Host {
    #region Class - Program
    internal class Program {
        #region Fields - Private
        static bool m_ConfigFileSpecified;
        #endregion

        #region Function - Main
        /// <summary>
        /// Domain2 server main program.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        private static void Main(string[] args) {
            var options = new CmdLineOptions();
            try {
                if (args.Length != 0) {
                    // When parsing fails the parser writes its output to the error stream and the
                    // program exits.
                    if (!new CommandLineParser().ParseArguments(args, options, Console.Error))
                        return;
                    Domain2ServerWinServiceInstaller.ConfigLocation = options.ConfigFile;
                    if (Domain2ServerWinServiceInstaller.ConfigLocation != null) {
                        m_ConfigFileSpecified = true;
                        // Setting APP_CONFIG_FILE points the app domain at that file, so it must
                        // happen before any configuration is read.
                        AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Domain2ServerWinServiceInstaller.ConfigLocation);
                    }
                    if (options.ServiceInstanceName != null) {
                        // Service administration
                        Domain2ServerWinServiceInstaller.InstanceName = options.ServiceInstanceName;
                        if (options.InstallService) {
                            // Installing requires a config file, so the installed command line
                            // always includes --configFile.
                            if (m_ConfigFileSpecified) {
                                ServiceSelfInstaller.InstallMe();
                                Console.Error.WriteLine("Installed successfully.");
                            }
                            else
                                Console.Error.WriteLine("Config file must be specified.");
                        }
                        else if (options.UninstallService) {
                            ServiceSelfInstaller.UninstallMe();
                            Console.Error.WriteLine("Uninstalled successfully.");
                        }
                        else
                            Domain2ServerWinService.Launch(options.ServiceInstanceName, m_ConfigFileSpecified);
                        return;
                    }
                    // Install or uninstall without an instance name is a usage error: the help
                    // text is printed and nothing is changed.
                    if (options.InstallService || options.UninstallService) {
                        Console.Error.Write(options.GetUsage());
                        return;
                    }
                }
            }
            catch (Exception ex) {
                Console.Error.WriteLine(options.GetUsage());
                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, ex.ToString());
                Domain2TraceSource.Engine.Flush();
                return;
            }
            // Reached with no arguments, or with only --configFile.
            RunAsConsoleHost();
        }
        #endregion

        #region Function - ConsoleHostMain
        /// <summary>
        /// Host of the server engine for console and development.
        /// </summary>
        private static void RunAsConsoleHost() {
            try {
                AppSettingsGetter.GetString("fileSystemStorageRoot", @"c:\vision_data\domain");
                var domainController = new Domain2Controller();
                domainController.Start();
                Console.WriteLine("RALROVO.Domain2 server is running. Press enter to stop it.");
                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Start, 0, "RALROVO.Domain2 Server started");
                // Blocks until Enter is pressed, then stops the controller.
                Console.ReadLine();
                domainController.Stop();
                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Stop, 0, "RALROVO.Domain2 Server stopped");
            }
            catch (AddressAccessDeniedException ex) {
                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "RALROVO.Domain2 Server cannot be started - the process must have rights for HTTP server communication: {0}", ex.ToString());
                Domain2TraceSource.Engine.Flush();
            }
            catch (Exception ex) {
                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "RALROVO.Domain2 server cannot be started: {0}", ex.ToString());
                Domain2TraceSource.Engine.Flush();
            }
            finally {
                Domain2TraceSource.Engine.Flush();
            }
            // Reached after both a normal stop and a failure, so the console stays open until
            // Enter is pressed again.
            Console.WriteLine("Press enter to stop the server");
            Console.ReadLine();
        }
        #endregion
    }
    #endregion
}
