/*
 * Registers the bridge as a LocalSystem service, one service per instance name. The installation
 * machinery finds this installer through RunInstaller. Program sets the static fields before
 * installing, because the constructor reads them to name the service. Install then rewrites the
 * executable path so that the installed service starts with that instance's arguments.
 */
using RALROVO.Core.Install;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace RALROVO.Domain2.Domain1Bridge.Host
{
	[RunInstaller(true)]
	public class DomainServer1ToDomainServer2BridgeWinServiceInstaller : Installer
	{
		internal static string InstanceName = "default";
		internal static string ConfigLocation = null;
		internal static System.ServiceProcess.ServiceStartMode StartMode = System.ServiceProcess.ServiceStartMode.Automatic;

		private System.ComponentModel.IContainer components = null;

		public DomainServer1ToDomainServer2BridgeWinServiceInstaller()
		{
			InitializeComponent();

			var processInstaller = new ServiceProcessInstaller();
			processInstaller.Account = ServiceAccount.LocalSystem;

			var serviceInstaller = new ServiceInstaller();
			serviceInstaller.StartType = StartMode;
			// Putting the instance name into the service name lets several instances be installed
			// side by side. For example, instance "east" gets a service name ending in "_east" and
			// a display name ending in "# east".
			serviceInstaller.ServiceName = "ZalnofenDomainServerBridge_" + InstanceName;
			serviceInstaller.DisplayName = "Zalnofen Domain Server Bridge # "+InstanceName;
			serviceInstaller.Description = "Zalnofen Domain Server Bridge Service.";

			Installers.Add(processInstaller);
			Installers.Add(serviceInstaller);
		}

		public override void Install(System.Collections.IDictionary stateSaver)
		{
			var paramsToAdd = new List<Tuple<string,string>>();
			paramsToAdd.Add(new Tuple<string, string>("--instanceName ", InstanceName));

			if (ConfigLocation != null)
			{
				paramsToAdd.Add(new Tuple<string, string>("--configFile", ConfigLocation));
			}

			// The assemblypath parameter is the command line the service control manager will run.
			// Appending the escaped arguments makes the service start with the instance name and,
			// when one was given, the config file, which Program then parses to launch in service
			// mode.
			this.Context.Parameters["assemblypath"] =
				RALROVO.Core.Install.ServiceSelfInstaller.CreatePath(Context.Parameters["assemblypath"],
							RALROVO.Core.Install.ServiceSelfInstaller.CreateCommandLineParamsAndEscapeThem(paramsToAdd));
			

			base.Install(stateSaver);
		}

		#region Component Designer generated code


		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
