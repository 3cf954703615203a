/*
 * Describes how the service is registered with Windows: under the LocalSystem account, with a
 * start mode that defaults to automatic and a name built from the instance name. Program fills the
 * static fields before installing or uninstalling, and the constructor reads InstanceName and
 * StartMode, so they must be set before an instance is created. At install time the registered
 * executable path is extended with the arguments the service needs at launch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.ServiceProcess;

using RALROVO.Core.Install;

namespace NetCoreServiceShell
{
    [RunInstaller(true)]
    public class ProgramWinServiceInstaller : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Gives the service name NetCoreServiceShell_default when no instance name was assigned.
        /// </summary>
        internal static string InstanceName = "default";
        internal static string ConfigLocation = null;
        internal static string ServiceHostFilePath = null;
        internal static System.ServiceProcess.ServiceStartMode StartMode = System.ServiceProcess.ServiceStartMode.Automatic;
                
        private System.ComponentModel.IContainer components;

        public ProgramWinServiceInstaller()
        {
            InitializeComponent();

            var serviceProcessInstaller =
                               new System.ServiceProcess.ServiceProcessInstaller();

            //# service account
            serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;

            var serviceInstaller = new System.ServiceProcess.ServiceInstaller();

            //# service start mode
            serviceInstaller.StartType = StartMode;

            serviceInstaller.ServiceName = "NetCoreServiceShell_" + InstanceName;
            serviceInstaller.DisplayName = @"Zalnofen.NetCoreServiceShell Server # " + InstanceName;
            serviceInstaller.Description = @"Zalnofen.NetCoreServiceShell Service for encapsulate net.core service.";

            Installers.Add(serviceProcessInstaller);
            Installers.Add(serviceInstaller);
        }


        /// <summary>
        /// Main rejects an empty argument list, so the stored path must carry the instance name,
        /// config file and host path; the helper result, built from the original path and the three
        /// pairs, replaces assemblypath before base.Install runs.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            List<Tuple<string,string>> commandParams = new List<Tuple<string,string>>();
            commandParams.Add(new Tuple<string, string>("--instanceName ", InstanceName));
            commandParams.Add(new Tuple<string, string>("--configFile", ConfigLocation));
            commandParams.Add(new Tuple<string, string>("--serviceHostFilePath", ServiceHostFilePath));

            Context.Parameters["assemblypath"] =
            RALROVO.Core.Install.ServiceSelfInstaller.CreatePath(Context.Parameters["assemblypath"],
                RALROVO.Core.Install.ServiceSelfInstaller.CreateCommandLineParamsAndEscapeThem(commandParams));


            base.Install(stateSaver);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }


    }
}
