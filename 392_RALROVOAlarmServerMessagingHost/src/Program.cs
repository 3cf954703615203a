/*
 * Entry point that picks a mode from the command line: install, uninstall, run as a service, or
 * run in the console. With --instanceName, the install or uninstall switch selects that action;
 * otherwise the service is launched. With no arguments, or with parsed arguments that carry
 * neither an instance name nor an install switch, the engine runs in the console until Enter is
 * pressed. A given --configFile replaces the process's configuration file before any mode is
 * chosen.
 */
namespace RALROVO.AlarmServer.Messaging.Host
{
	using System;
	using System.ServiceProcess;
	using CommandLine;
	using RALROVO.AlarmServer.Messaging.EngineV2;
	using RALROVO.Core.Access.Client;
	using RALROVO.Core.Access.Server;
	using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Core.Install;
	using System.Diagnostics;
    using System.Threading;


    class Program
    {
        /// <summary>
        /// Set once a config file is given. Install refuses to proceed without it, and the value is
        /// passed on to the service.
        /// </summary>
        private static bool m_ConfigFileSpecified;

        static void Main(string[] args)
        {
            var options = new CmdLineOptions();

	        try
	        {
		        if (args.Length > 0)
		        {
                    // parse cmd line arguments
			        if (new CommandLine.CommandLineParser().ParseArguments(args, options, Console.Error))
			        {
                        // config file location was specified ? configure the service installer to reference the correct configuration file
                        MessagingWinServiceInstaller.ConfigLocation = options.ConfigFile;
                        if (MessagingWinServiceInstaller.ConfigLocation != null)
                        {
                            m_ConfigFileSpecified = true;
                            // Setting APP_CONFIG_FILE points ConfigurationManager at the given
                            // file. This must happen before any appSettings are read, which is why
                            // it comes before the mode is chosen.
                            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", MessagingWinServiceInstaller.ConfigLocation);
                        }

				        if (options.ServiceInstanceName != null)
				        {
							// we are going to install | uninstall a Windows service
							MessagingWinServiceInstaller.InstanceName = options.ServiceInstanceName;

					        // installation or lauch ?
					        if (options.InstallService)
					        {
						        // inslation, config file must be specified !
						        if (m_ConfigFileSpecified)
						        {
							        ServiceSelfInstaller.InstallMe();
							        Console.Error.WriteLine("Installed successfully.");
						        }
						        else
						        {
							        Console.Error.WriteLine("Config file must be specified.");
						        }
						        // Installing never starts the engine; the process exits after
						        // reporting the result.
						        return;
					        }
					        else if (options.UninstallService)
					        {
						        // uninstallation
						        ServiceSelfInstaller.UninstallMe();
						        Console.Error.WriteLine("Uninstalled successfully.");
						        return;
					        }
					        else
					        {
						        // lauch service
						        MessagingWinService.Lauch(options.ServiceInstanceName, m_ConfigFileSpecified);
						        return;
					        }
				        }
						else if (options.InstallService || options.UninstallService)
				        {
					        Console.Error.Write(options.GetUsage());
					        return;
				        }
		        }
			        else
			        {
				        // Parse failures end here; the parser was given Console.Error for its own
				        // messages.
				        return;
			        }
			}
		}
		catch (Exception exc)
		{
			// Any exception during mode selection, install, uninstall or service launch prints the
			// usage screen and is logged as critical. The console host is not started.
			Console.Error.WriteLine(options.GetUsage());
			MessagingEngineTrace.LogEvent(TraceEventType.Critical, "ENGINE_HOST", exc.ToString());
			return;
		}

			// if not running as a service, show a message asking the user to exit
            RunAsConsoleHost();
        }

        /// <summary>
        /// Builds the engine on the calling thread, so the running message appears only after
        /// construction succeeds or the settings turn out to be missing.
        /// </summary>
        private static void RunAsConsoleHost()
        {
            EngineOrchestrator engine2 = null;
            try
            {
                engine2 = MessagingWinService.CreateAndStartEngine2();

                // monitor for unknown errors
                var engineRunCheck = new Timer(delegate
                {
                    // Same ten-second watchdog as the service. A null engine from missing settings
                    // is simply never checked.
                    if (engine2 == null)
                    {
                        return;
                    }
                    if (engine2.CurrentState == EngineState.Error)
                    {
                        throw new ApplicationException("the engine has exited unexpectedly");
                    }
                }, null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));

                Console.WriteLine("Server is running - press Enter to stop it.");
                Console.ReadLine();

                using (var waitForSignal = new AutoResetEvent(false))
                {
                    // Dispose with a wait handle signals the event once any pending callback has
                    // finished. Waiting for it keeps a running check from overlapping StopServer
                    // below.
                    engineRunCheck.Dispose(waitForSignal);
                    waitForSignal.WaitOne();
                }

                if (engine2 != null)
                {
                    engine2.StopServer();
                    engine2 = null;
                    MessagingEngineTrace.LogEvent(TraceEventType.Stop, "ENGINE_HOST", "Server stopped");
                }
            }
            catch (Exception exc)
            {
                // Any failure, including one raised while starting the engine, is logged as
                // critical, and the console still waits for Enter before exiting.
                MessagingEngineTrace.LogEvent(TraceEventType.Critical, "ENGINE_HOST", "Zalnofen Alarm Server cannot be started: {0}", exc.ToString());
            }

            Console.WriteLine("Stopped... Press enter to exit");
            Console.ReadLine();
        }
    }
}
