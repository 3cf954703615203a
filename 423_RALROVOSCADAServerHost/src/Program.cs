/*
 * Entry point that chooses between installing, uninstalling or running the SCADA host as a Windows
 * service and running it as a console program. Arguments are parsed only when present, and a
 * config file argument redirects the application configuration before the appSettingsNetCore
 * section and logging are set up. The static m_ConfigFileSpecified flag records that choice and is
 * passed to the kernel in both service and console mode. With no arguments, or with arguments that
 * name no instance and request no install action, the kernel runs in the console until Enter is
 * pressed.
 */
using CommandLine;
using RALROVO.SCADA.Shared.Diagnostics;
using System;
using System.Diagnostics;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.Core.License;
using Microsoft.Extensions.Configuration;
using RALROVO.SCADA.Shared;
using System.ServiceModel;
using System.ServiceProcess;
using System.Configuration.Install;
using RALROVO.Core.Install;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using RALROVO.SCADA.Server.Kernel;

namespace RALROVO.SCADA.Server.Host
{
    class Program
    {
        static bool m_ConfigFileSpecified;

        static void Main(string[] args)
        {
            var param = new CmdLineOptions();
            IConfigurationSection appSettingsNetCoreConfigSection = null;
            bool configOk = false;
            try
            {
                // With no arguments, parsing is skipped and configOk stays false, which leads to
                // the console host below; arguments that fail to parse also leave it false and end
                // at the return in the else branch.
                if ((0 != args.Length) && new CommandLineParser().ParseArguments(args, param, Console.Error))
                {
                    configOk = true;
                    JalmeDorScadaWinServiceInstaller.ConfigLocation = param.ConfigFile;
                    if (null != JalmeDorScadaWinServiceInstaller.ConfigLocation)
                    {
                        m_ConfigFileSpecified = true;
                        // Must come before loading the section, because NetCoreConfigUtils reads
                        // the file named by the AppDomain's configuration setting.
                        AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", JalmeDorScadaWinServiceInstaller.ConfigLocation);
                    }
                    appSettingsNetCoreConfigSection = NetCoreConfigUtils.GetAppSettingsNetCoreConfigSectionAndSetupLogging();
                }
                if (configOk)
                {
                    if (null != param.ServiceInstanceName)
                    {
                        // Set before InstallMe because the installer's constructor reads this
                        // static to name the service, and its Install writes it into the service
                        // command line.
                        JalmeDorScadaWinServiceInstaller.InstanceName = param.ServiceInstanceName;
                        if (param.InstallService)
                        {
                            // Install needs a config file: "--installService --instanceName A"
                            // prints the message and installs nothing, while adding "--configFile
                            // x.config" installs a service named with suffix A whose command line
                            // carries both arguments.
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
                        else if (param.UninstallService)
                        {
                            ServiceSelfInstaller.UninstallMe();
                            Console.Error.WriteLine("Uninstalled successfully.");
                        }
                        else
                        {
                            // The installed service takes this path, since Install writes
                            // --instanceName and, when given, --configFile into its command line.
                            JalmeDorScadaWinService.Lauch(param.ServiceInstanceName, m_ConfigFileSpecified, appSettingsNetCoreConfigSection);
                        }
                        return;
                    }
                    else if (param.InstallService || param.UninstallService)
                    {
                        // Install or uninstall without an instance name only prints the usage
                        // text.
                        Console.Error.Write(param.GetUsage());
                        return;
                    }
                    // else run default console
                }
                else if (0 != args.Length)
                {
                    // Arguments were given but did not parse, so the process exits without
                    // starting anything.
                    return;
                }
            }
            catch (Exception exc)
            {
                // Any exception during parsing, config loading or installing prints the usage and
                // ends the process without running the console host.
                Console.Error.WriteLine("Exception parsing config file or installing service: {0}", exc.ToString());
                Console.Error.WriteLine(param.GetUsage());
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, exc.ToString());
                return;
            }
            try
            {
                // Still null when no arguments were given, so the default config file is read
                // here.
                if(appSettingsNetCoreConfigSection==null)
                {
                    appSettingsNetCoreConfigSection = NetCoreConfigUtils.GetAppSettingsNetCoreConfigSectionAndSetupLogging();
                }
                RunAsConsoleHost(appSettingsNetCoreConfigSection);
            }
            finally
            {
                ScadaServerTraceSource.Engine.Flush();
            }
        }

        /// <summary>
        /// Runs the kernel under the instance name "console" until Enter is pressed, then shuts it
        /// down and waits for a second Enter before returning.
        /// </summary>
        static void RunAsConsoleHost(IConfigurationSection appSettingsNetCoreConfigSection)
        {
            KernelImplementation server = null;
            bool failed = true;
            
            DiagScada diagScada = null;

            try
            {
                diagScada = new DiagScada(
                    ScadaServerTraceSource.LoggerFactory,
                    "SCADA-console");
                diagScada.SetStatus(DiagStatus.Configure);

                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Start, 0, "Starting SCADA Server.");
                server = new KernelImplementation(
                    new KernelInitializationParameters
                    {
                        DpDataPointCorePluginsPath = "Cores",
                        DpPropertyPluginsPath = "Properties",
                        ModulesPath = "Modules",
                        InstanceName = "console",
                        ConfigFileSpecified = m_ConfigFileSpecified,
                    },
                    diagScada,
                    appSettingsNetCoreConfigSection);
                server.Start();
                failed = false;
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Start, 0, "SCADA Server has started.");
                diagScada.SetStatus(DiagStatus.Running);
                diagScada.Log("SCADA started");

                Console.WriteLine("Press enter to stop the server");
                Console.ReadLine();
            }
            catch (AddressAccessDeniedException exc)
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0,
                    "Zalnofen SCADA server cannot be started - the process must have rights for HTTP server communication: {0}", exc.ToString());
                diagScada.SetStatus(DiagStatus.ConfigurationError, exc);
                diagScada.Log("SCADA start error");
            }
            catch (Exception exc)
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0,
                    "Zalnofen SCADA server cannot be started: {0}", exc.ToString());
                diagScada.SetStatus(DiagStatus.ConfigurationError, exc);
                diagScada.Log("SCADA start error");
            }
            // Shutdown is attempted whenever the kernel object was created, even if its Start
            // threw.
            if (null != server)
            {
                try
                {
                    diagScada.SetStatus(DiagStatus.Stopping);
                    server.Shutdown();
                    diagScada.SetStatus(DiagStatus.Stopped);
                }
                catch (Exception exc)
                {
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0,
                        "Zalnofen SCADA server cannot be stopped: {0}", exc.ToString());
                    diagScada.SetStatus(DiagStatus.StopError, exc);
                }
            }
            // failed is cleared only after Start returns, so a start error leads to the failure
            // message even when shutdown succeeds.
            if (failed)
            {
                Console.WriteLine("Failed... Press enter to exit");
                diagScada.Log("SCADA stop error");
            }
            else
            {
                Console.WriteLine("Stopped... Press enter to exit");
                diagScada.Log("SCADA stoped");
            }
            Console.ReadLine();
        }
    }
}
