using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using RALROVO.Core.Install;

namespace RALROVO.SCADA.Server.Host
{
    [RunInstaller(true)]
    public class JalmeDorScadaWinServiceInstaller : Installer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        internal static string InstanceName = "default";
        internal static string ConfigLocation = null;
        internal static ServiceStartMode StartMode = ServiceStartMode.Automatic;

        public JalmeDorScadaWinServiceInstaller()
        {
            InitializeComponent();
            var serviceProcessInstaller = new ServiceProcessInstaller();
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;

            var serviceInstaller = new ServiceInstaller();
            serviceInstaller.StartType = JalmeDorScadaWinServiceInstaller.StartMode;
            serviceInstaller.ServiceName = "ZalnofenSCADA_" + JalmeDorScadaWinServiceInstaller.InstanceName;
            serviceInstaller.DisplayName = "Zalnofen SCADA # " + JalmeDorScadaWinServiceInstaller.InstanceName;
            serviceInstaller.Description = "Zalnofen SCADA Service.";

            Installers.Add(serviceProcessInstaller);
            Installers.Add(serviceInstaller);
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            var arguments = new System.Collections.Generic.List<System.Tuple<string, string>>();
            arguments.Add(new Tuple<string, string>("--instanceName ", InstanceName));
            if (null != ConfigLocation)
            {
                arguments.Add(new Tuple<string, string>("--configFile", ConfigLocation));
            }
            Context.Parameters["assemblypath"] = ServiceSelfInstaller.CreatePath(Context.Parameters["assemblypath"],
                ServiceSelfInstaller.CreateCommandLineParamsAndEscapeThem(arguments));
            base.Install(stateSaver);
        }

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

        #region Component Designer generated code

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
