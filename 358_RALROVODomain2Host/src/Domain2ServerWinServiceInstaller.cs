/*
 * Registers the host as a Windows service when the installer framework picks it up through the
 * RunInstaller attribute. Program sets the static fields before installation. The constructor uses
 * InstanceName and StartMode to name and configure the service, so the instance "default" gives
 * "RALROVODomain2Server_default". Install rewrites the stored executable path so the service
 * starts with --instanceName and, when set, --configFile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;
using RALROVO.Core.Install;

namespace RALROVO.Domain2.Host {
    #region Class - Domain2ServerWinServiceInstaller
    [System.ComponentModel.RunInstaller(true)]
    public class Domain2ServerWinServiceInstaller : Installer {
        #region Internal constants used in the setup
        /// <summary>
        /// The constructor reads these statics, so they must be assigned before an installer
        /// instance is created.
        /// </summary>
        internal static string InstanceName = "default";
        internal static string ConfigLocation = null;
        internal static ServiceStartMode StartMode = ServiceStartMode.Automatic;
        #endregion

        #region Fields - Private
        private System.ComponentModel.IContainer components;
        #endregion

        #region Constructor
        public Domain2ServerWinServiceInstaller() {
            InitializeComponent();
            var serviceProcessInstaller = new ServiceProcessInstaller();
            // The service runs under the LocalSystem account.
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            var serviceInstaller = new ServiceInstaller();
            serviceInstaller.StartType = StartMode;
            serviceInstaller.ServiceName = "RALROVODomain2Server_" + InstanceName;
            serviceInstaller.DisplayName = "RALROVO.Domain2 Server # " + InstanceName;
            serviceInstaller.Description = "RALROVO.Domain2 Server Service.";
            this.Installers.Add(serviceProcessInstaller);
            this.Installers.Add(serviceInstaller);
        }
        #endregion

        #region Function - Install
        public override void Install(IDictionary stateSaver) {
            var commandLineArgs = new List<Tuple<string, string>>();
            commandLineArgs.Add(new Tuple<string, string>("--instanceName ", InstanceName));
            // --configFile is added only when a location was given.
            if (ConfigLocation != null)
                commandLineArgs.Add(new Tuple<string, string>("--configFile", ConfigLocation));
            // The arguments are appended to the assembly path, so the command the service is
            // started with carries them.
            Context.Parameters["assemblypath"] = ServiceSelfInstaller.CreatePath(Context.Parameters["assemblypath"],
                ServiceSelfInstaller.CreateCommandLineParamsAndEscapeThem(commandLineArgs));
            // The base install registers the service using the rewritten path, so the rewrite must
            // happen first.
            base.Install(stateSaver);
        }
        #endregion

        #region Function - Dispose
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Function - InitializeComponent
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
    #endregion
}
