using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.IO;

namespace RALROVO.AlvoTix.WebServer.WinService
{
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Runs as LocalSystem, so no account or password is requested during install.
		/// </summary>
		private System.ServiceProcess.ServiceProcessInstaller svcProcessInstaller;
		/// <summary>
		/// ServiceName must stay equal to WebServerService.ServiceName ("AlvoTixWebPanel"), or the
		/// installed service cannot be started.
		/// </summary>
		private System.ServiceProcess.ServiceInstaller svcInstaller;
		private System.ComponentModel.Container components = null;

		public ProjectInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.svcProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.svcInstaller = new System.ServiceProcess.ServiceInstaller();
			// 
			// svcProcessInstaller
			// 
			this.svcProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.svcProcessInstaller.Password = null;
			this.svcProcessInstaller.Username = null;
			// 
			// svcInstaller
			// 
			this.svcInstaller.DisplayName = "AlvoTix WebPanel Service";
			this.svcInstaller.ServiceName = "AlvoTixWebPanel";
			this.svcInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {this.svcProcessInstaller, this.svcInstaller});
		}
		#endregion

		private void DeleteFile(string file_name)
		{
			// Resolves the name against the installed assembly's folder; delete errors are caught
			// so installation continues.
			file_name = Path.GetDirectoryName(Context.Parameters["assemblypath"]) + Path.DirectorySeparatorChar + file_name;
			using (StreamWriter writer = new StreamWriter(new FileStream(@"c:\abc.txt", FileMode.Create)))
			{
				writer.WriteLine(file_name);
			}
			try
			{
				if (File.Exists(file_name))
				{
					File.Delete(file_name);
				}
			}
			catch (Exception exc)
			{
				using (StreamWriter writer = new StreamWriter(new FileStream(@"c:\abd.txt", FileMode.Create)))
				{
					writer.WriteLine(exc.ToString());
				}
			}
		}

		public override void Commit(System.Collections.IDictionary savedState)
		{
			base.Commit(savedState);
		}
	}
}
