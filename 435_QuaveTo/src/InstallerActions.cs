using System;
using System.Collections;
using System.Diagnostics;
using System.Configuration.Install;
using System.IO;
using System.Windows.Forms;

namespace QuaveTo
{
    /// <summary>
    /// Summary description for InstallerActions.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class InstallerActions : System.Configuration.Install.Installer
    {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public InstallerActions()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		public override void Install(IDictionary stateSaver)
		{
			base.Install(stateSaver);
		}

		public override void Commit(IDictionary savedState)
		{
			base.Commit(savedState);
            // Registration runs in Commit, after base.Commit, so it happens only once every
            // installer step has succeeded.
            try
            {
                //Get the path
                string Path = System.IO.Path.GetDirectoryName(Context.Parameters["assemblypath"]) + "\\";

                //Register the OPC Server
                Process p = Process.Start(Path + "RALROVO.OPCServer.AlvoTix.exe", "/RegServer");
                // ExitCode can only be read after the process has exited; a non-zero code counts
                // as a failed registration.
                p.WaitForExit();

                if (p.ExitCode != 0)
                    throw new ApplicationException("Error during installation. Cannot register the OPC server.");
            }
            catch (Exception exc)
            {
                // The error is only shown, not rethrown, so a failed registration does not abort
                // the install.
                MessageBox.Show(exc.Message);
            }
		}

		public override void Uninstall(IDictionary savedState)
		{
			// Unregistration runs before base.Uninstall; as in Commit, an error is shown and
			// removal still continues.
			try
			{
				//Get the path
				string Path = System.IO.Path.GetDirectoryName(Context.Parameters["assemblypath"]) + "\\";

				//Unregister the OPC Server
				Process p = Process.Start(Path + "RALROVO.OPCServer.AlvoTix.exe", "/UnRegServer");
				p.WaitForExit();

				if (p.ExitCode != 0)
					throw new ApplicationException("Error during installation. Cannot unregister the OPC server.");
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
			}

			base.Uninstall(savedState);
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
			components=new System.ComponentModel.Container();
		}
		#endregion
	}
}
