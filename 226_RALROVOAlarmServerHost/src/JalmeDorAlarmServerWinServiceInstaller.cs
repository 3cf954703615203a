/*
 * Registers the service to run as LocalSystem under a name built from the instance name. Install
 * rewrites the registered executable path so that the started service receives its instance name
 * and config file on the command line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using RALROVO.Core.Install;

namespace RALROVO.AlarmServer.Host
{
    [RunInstaller(true)]
    public partial class JalmeDorAlarmServerWinServiceInstaller : Installer
    {
        /// <summary>
        /// These static settings are read by the constructor and by Install, so they have to be
        /// assigned before the installer is created.
        /// </summary>
        internal static string InstanceName = "default";
        internal static string ConfigLocation = null;
        internal static ServiceStartMode StartMode = ServiceStartMode.Automatic;

        public JalmeDorAlarmServerWinServiceInstaller()
        {
            InitializeComponent();

            var serviceProcessInstaller = new ServiceProcessInstaller();

            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;

            var serviceInstaller = new ServiceInstaller();

            serviceInstaller.StartType = StartMode;
            // The service name includes the instance name, so several instances can be installed
            // side by side, e.g. ZalnofenAlarmServer_default.
            serviceInstaller.ServiceName = "ZalnofenAlarmServer_" + InstanceName;
            serviceInstaller.DisplayName = "Zalnofen Alarm Server # " + InstanceName;
            serviceInstaller.Description = "Zalnofen Alarm Server Service.";

            Installers.Add(serviceProcessInstaller);
            Installers.Add(serviceInstaller);
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            var commandLineArgs = new List<Tuple<string, string>>();

            commandLineArgs.Add(new Tuple<string, string>("--instanceName ", InstanceName));

            // The config switch is added only when a location was given, while the instance name
            // is always passed.
            if (ConfigLocation != null)
            {
                commandLineArgs.Add(new Tuple<string, string>("--configFile", ConfigLocation));
            }

            // Appends the escaped arguments to the executable path, so that when the service
            // control manager starts the process, Program parses them and launches the service.
            Context.Parameters["assemblypath"] = ServiceSelfInstaller.CreatePath(Context.Parameters["assemblypath"], ServiceSelfInstaller.CreateCommandLineParamsAndEscapeThem(commandLineArgs));

            base.Install(stateSaver);
        }
    }
}
