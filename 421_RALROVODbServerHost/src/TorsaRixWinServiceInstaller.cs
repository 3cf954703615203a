using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Security.Permissions;

namespace RALROVO.Db.Server.Host
{
    /// <summary>
    /// Found by InstallUtil and ServiceSelfInstaller through RunInstaller; it reads the statics
    /// Program set before installing.
    /// </summary>
    [RunInstaller(true)]
    public class TorsaRixWinServiceInstaller : Installer
    {
        /// <summary>
        /// Stays "default" only if Program never sets it; the service name becomes
        /// "ZalnofenDB_default".
        /// </summary>
        internal static string InstanceName = "default";
        internal static string ConfigLocation = null;
        internal static ServiceStartMode StartMode = ServiceStartMode.Automatic;

        public TorsaRixWinServiceInstaller()
        {
            InitializeComponent();
            
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            // Runs as LocalSystem, which affects file access and HTTP URL rights.
            processInstaller.Account = ServiceAccount.LocalSystem;

            // Untility to install service
            ServiceInstaller serviceInstaller = new ServiceInstaller();
            serviceInstaller.StartType = TorsaRixWinServiceInstaller.StartMode;
            // The instance name makes each service unique, so several instances can be installed
            // side by side.
            serviceInstaller.ServiceName = "ZalnofenDB_" + TorsaRixWinServiceInstaller.InstanceName;
            serviceInstaller.DisplayName = "JalmeDor DB # " + TorsaRixWinServiceInstaller.InstanceName;
            serviceInstaller.Description = "JalmeDor DB Historian Service.";

            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }

        public override void Install(IDictionary stateSaver)
        {
            // Generate instance name arguments
            List<Tuple<string, string>> instanceNameArgs = new List<Tuple<string, string>>();
            // Writes the instance name and config file into the service's command line. When the
            // service manager starts the process, Main then calls Lauch with the same name and
            // file.
            instanceNameArgs.Add(new Tuple<string, string>("--instanceName ", TorsaRixWinServiceInstaller.InstanceName));
            if(ConfigLocation != null)
                instanceNameArgs.Add(new Tuple<string, string>("--configFile" , ConfigLocation));
            
            // Append the main arguments to the main executable path
            Context.Parameters["assemblypath"] = RALROVO.Core.Install.ServiceSelfInstaller.CreatePath(
                Context.Parameters["assemblypath"],
                RALROVO.Core.Install.ServiceSelfInstaller.CreateCommandLineParamsAndEscapeThem(instanceNameArgs)
            );

            // Runs after assemblypath is rewritten, so the registered image path includes the
            // arguments.
            base.Install(stateSaver);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
