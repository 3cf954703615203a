/*
 * Registers the host as a Windows service running under LocalSystem, named after the static
 * InstanceName and started according to StartMode. Program sets these static fields before
 * installation, because the constructor reads them. Install rewrites the service's executable path
 * so the installed service starts with --instanceName and, when one was given, --configFile.
 * Program then parses those switches to run in service mode.
 */
using RALROVO.Core.Install;
using System;
using System.Collections.Generic;
using System.Configuration.Install;

namespace RALROVO.AlarmServer.Messaging.Host
{
    using System.ComponentModel;
    using System.ServiceProcess;
    using System.Collections.Generic;

# pragma warning disable RECS0090
    [RunInstaller(true)]
    public class MessagingWinServiceInstaller : Installer
    {
        private IContainer components;

        /// <summary>
        /// Static so Program can set them before the installer is created; the constructor and
        /// Install read whatever values are in place at that time.
        /// </summary>
        internal static string InstanceName = "default";
        internal static string ConfigLocation = null;
        internal static ServiceStartMode StartMode = ServiceStartMode.Automatic;

        public MessagingWinServiceInstaller()
        {
            this.InitializeComponent();

            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            processInstaller.Account = ServiceAccount.LocalSystem;

            ServiceInstaller serviceInstaller = new ServiceInstaller();
            // The instance name is part of the service name, so several instances can be installed
            // side by side. The default value gives ZalnofenMessagingServer_default.
            serviceInstaller.StartType = StartMode;
            // The instance name goes into the service name, so several instances can be installed
            // side by side; default gives ZalnofenMessagingServer_default.
            serviceInstaller.ServiceName = "ZalnofenMessagingServer_" + InstanceName;
            serviceInstaller.DisplayName = "Zalnofen Messaging Server # " + InstanceName;
            serviceInstaller.Description = "Zalnofen Messaging Server Service.";

            this.Installers.Add(processInstaller);
            this.Installers.Add(serviceInstaller);
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // location of the configuration file(s) specified ?
            List<Tuple<string, string>> cmdLineParams = new List<Tuple<string, string>>();
            cmdLineParams.Add(new Tuple<string, string>("--instanceName ", InstanceName));

            // Without a location, only the instance name is passed to the service.
            if (ConfigLocation != null)
            {
                cmdLineParams.Add(new Tuple<string, string>("--configFile", ConfigLocation));
            }

            // assemblypath is the command line the installed service will run with. Appending the
            // escaped options makes the service start with the same instance and config file,
            // which Program treats as launch mode.
            Context.Parameters["assemblypath"] = ServiceSelfInstaller.CreatePath(Context.Parameters["assemblypath"], ServiceSelfInstaller.CreateCommandLineParamsAndEscapeThem(cmdLineParams));
            base.Install(stateSaver);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
# pragma warning restore RECS0090
}
