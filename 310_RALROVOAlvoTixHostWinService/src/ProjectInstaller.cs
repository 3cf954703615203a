/*
 * Sets up installation of the executable as a Windows service. A ServiceProcessInstaller runs the
 * process under LocalSystem, and a ServiceInstaller registers it under the name "AlvoTix Service"
 * with automatic start.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using RALROVO.AlvoTix.Engine;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Configuration;

namespace RALROVO.AlvoTix.Host.WinService
{
    /// <summary>
    /// Provides installer initialization for creating alvoTix service.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        Dictionary<string, string> m_keys_and_values;

		private ServiceProcessInstaller svcInstaller;
		private System.ServiceProcess.ServiceInstaller svcAlvoTixInstaller;
		private System.ComponentModel.Container components;

        /// <summary>
        /// Service initialization.
        /// </summary>
		public ProjectInstaller()
		{
			InitializeComponent();

            m_keys_and_values = new Dictionary<string, string>();
		}
        /// <summary>
        /// Disposes service installer resources.
        /// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
        
		#region Component Designer generated code
		/// <summary>
		/// This ServiceName equals the one AlvoTixService sets on itself. Change both together when
		/// renaming.
		/// </summary>
		private void InitializeComponent()
		{
			this.svcInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.svcAlvoTixInstaller = new System.ServiceProcess.ServiceInstaller();
			// 
			// svcInstaller
			// 
			this.svcInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.svcInstaller.Password = null;
			this.svcInstaller.Username = null;
			// 
			// svcAlvoTixInstaller
			// 
			this.svcAlvoTixInstaller.ServiceName = "AlvoTix Service";
			this.svcAlvoTixInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.svcInstaller,
            this.svcAlvoTixInstaller});

		}
		#endregion

	}
}
