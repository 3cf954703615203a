/*
 * Entry point that picks a mode from the arguments: install the service, uninstall it, run as the
 * Windows service, or run the bridge in the console. The config path and instance name parsed here
 * are copied into the installer's static fields, where the installer reads them. Any exception
 * during parsing, install or uninstall prints the usage text and is traced as critical.
 */
using RALROVO.Core.Install;
using RALROVO.Domain2.Domain1Bridge.Engine;
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceProcess;

namespace RALROVO.Domain2.Domain1Bridge.Host
{
	class Program
	{
		static bool m_ConfigFileSpecified;

		static void Main(string[] args)
		{
			CmdLineOptions cmdLineOptions = new CmdLineOptions();
			try
			{
				if (args.Length != 0)
				{
					CommandLine.CommandLineParser cmdLineParser = new CommandLine.CommandLineParser();
					if (!cmdLineParser.ParseArguments(args, cmdLineOptions, Console.Error))
					{
						return;
					}

					DomainServer1ToDomainServer2BridgeWinServiceInstaller.ConfigLocation = cmdLineOptions.ConfigFile;
					if (DomainServer1ToDomainServer2BridgeWinServiceInstaller.ConfigLocation != null)
					{
						m_ConfigFileSpecified = true;
						// Redirecting APP_CONFIG_FILE makes the application configuration come
						// from the given file. It is set before the bridge is created so that the
						// configuration is read from that file.
						AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", 
							DomainServer1ToDomainServer2BridgeWinServiceInstaller.ConfigLocation);
					}

					// Without an instance name, install and uninstall are refused with the usage
					// text. Any other arguments fall through to the console host; for example,
					// passing only --configFile runs the console bridge with that configuration.
					if (cmdLineOptions.ServiceInstanceName == null)
					{
						if (cmdLineOptions.InstallService || cmdLineOptions.UninstallService)
						{
							Console.Error.Write(cmdLineOptions.GetUsage());
							return;
						}
					}
					else
					{
						DomainServer1ToDomainServer2BridgeWinServiceInstaller.InstanceName = cmdLineOptions.ServiceInstanceName;
						if (cmdLineOptions.InstallService)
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
							return;
						}
						if (cmdLineOptions.UninstallService)
						{
							ServiceSelfInstaller.UninstallMe();
							Console.Error.WriteLine("Uninstalled successfully.");
							return;
						}

						// An instance name given without install or uninstall selects service
						// mode, which is how the command line written at install time starts the
						// bridge.
						DomainServer1ToDomainServer2BridgeWinService.Lauch(cmdLineOptions.ServiceInstanceName, m_ConfigFileSpecified);
						return;
					}
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(cmdLineOptions.GetUsage());
				BridgeTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical,
														0, ex.ToString());
				return;
			}

			RunAsConsoleHost();
		}

		static void RunAsConsoleHost()
		{
			try
			{
				BridgeImplementationController bridgeImplementation;
				
				bridgeImplementation = new BridgeImplementationController();
				bridgeImplementation.Start();

				Console.WriteLine("Domain Server Bridge is running. Press enter to stop it.");
				BridgeTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Start, 0, "Zalnofen Domain Server Bridge started");

				Console.ReadLine();
				bridgeImplementation.Stop();

				BridgeTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Stop, 0, "Zalnofen Domain Server stopped");
			}
			catch (AddressAccessDeniedException e)
			{
				BridgeTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Zalnofen Domain Server Bridge cannot be started - the process must have rights for HTTP server communication: {0}", e.ToString()); ;
			}
			catch (Exception e)
			{
				BridgeTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Domain Server Bridge cannot be started: {0}", e.ToString());
			}
			finally
			{
				BridgeTraceSource.Engine.Flush();
			}


			// This line is reached after success and after failure alike, so the console stays
			// open until the user presses enter, leaving time to read the output.
			Console.WriteLine("Press enter to stop the server");
			Console.ReadLine();
		}
	}
}
