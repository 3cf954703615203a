using System;
using System.IO;
using System.Windows.Forms;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.IDE.Automation;
using RALROVO.AlvoTix.IDE.Projects;

namespace RALROVO.AlvoTix.IDE.DialogsForms
{
	/// <summary>
	/// What the IDE does with a connected device: upload/download the project's files and the
	/// device's configuration (through the file manager's transfers, into the device's directory),
	/// send/receive the variables' values, start/stop the periodic refresh. The dialog offers the
	/// same as buttons.
	/// </summary>
	public class RemoteConfigurationForm : Form
	{
		private PLCProject m_project;
		private IIDEAutomation m_ide_automation;

		public RemoteConfigurationForm(IIDEAutomation ide_automation, PLCProject project)
		{
			m_ide_automation = ide_automation;
			m_project = project;
			Text = "Remote configuration";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new System.Drawing.Size(220, 230);
			AddButton("Upload project", 0, delegate { UploadProject(m_ide_automation, m_project); });
			AddButton("Download project", 1, delegate { DownloadProject(this, m_ide_automation, m_project); });
			AddButton("Upload configuration", 2, delegate { DoUploadConfiguration(this, m_project); });
			AddButton("Download configuration", 3, delegate { DownloadConfiguration(this, m_ide_automation, m_project); });
			AddButton("Send values", 4, delegate { SendOrReceiveValues(m_project, true); });
			AddButton("Receive values", 5, delegate { SendOrReceiveValues(m_project, false); });
			AddButton("Close", 6, delegate { Close(); });
		}

		private void AddButton(string text, int row, EventHandler click)
		{
			Button button = new Button();
			button.Text = text;
			button.SetBounds(12, 12 + row * 30, 196, 25);
			button.Click += click;
			Controls.Add(button);
		}

		private static bool Connected(PLCProject project)
		{
			if (project.RemoteDeviceSynchronizer != null)
				return true;
			MainForm.ShowNotConnectedMessage();
			return false;
		}

		/// <summary>The device's working directory and its configuration file's name.</summary>
		private static DeviceEnvironment GetDeviceEnvironment(PLCProject project)
		{
			FileManagerCommandResult result = project.RemoteDeviceSynchronizer.ExecuteFileManagerCommand(null, new FileManagerCommand(FileManagerCommandType.GetDeviceEnvironment));
			return result.DeviceEnvironment;
		}

		private static string[] ProjectFiles(PLCProject project)
		{
			return Directory.Exists(project.ProjectFolder) ? Directory.GetFiles(project.ProjectFolder) : new string[0];
		}

		/// <summary>Saves the project and sends its files into the device's directory.</summary>
		public static void UploadProject(IIDEAutomation ide_automation, PLCProject project)
		{
			if (!Connected(project))
				return;
			project.SaveToXML(false, false);
			string remote_directory = GetDeviceEnvironment(project).DeviceDirectory;
			int sent = 0;
			foreach (string file in ProjectFiles(project))
				if (FileManager.SendLocalFileToRemoteDevice(ide_automation.MainForm, project.RemoteDeviceSynchronizer, Path.GetFileName(file), project.ProjectFolder + Path.DirectorySeparatorChar, remote_directory))
					sent++;
			MessageBox.Show(String.Format("{0} project file(s) uploaded.", sent), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>Fetches the project's files from the device's directory and reloads the project.</summary>
		public static void DownloadProject(Form owner, IIDEAutomation ide_automation, PLCProject project)
		{
			if (!Connected(project))
				return;
			string remote_directory = GetDeviceEnvironment(project).DeviceDirectory;
			Directory.CreateDirectory(project.ProjectFolder);
			bool downloaded = true;
			foreach (string extension in new string[] { ".splcproj", ".fupla", ".hw" })
				downloaded &= FileManager.GetRemoteFileFromDevice(owner, project.RemoteDeviceSynchronizer, project.Name + extension, remote_directory, project.ProjectFolder + Path.DirectorySeparatorChar);
			if (downloaded)
			{
				project.LoadFromXML();
				if (ide_automation is IDEAutomation)
					(ide_automation as IDEAutomation).RefreshSolutionTree();
			}
		}

		/// <summary>Fetches the device's configuration file into the project's folder.</summary>
		public static void DownloadConfiguration(Form owner, IIDEAutomation ide_automation, PLCProject project)
		{
			if (!Connected(project))
				return;
			DeviceEnvironment environment = GetDeviceEnvironment(project);
			Directory.CreateDirectory(project.ProjectFolder);
			FileManager.GetRemoteFileFromDevice(owner, project.RemoteDeviceSynchronizer, environment.ConfigurationFile, environment.DeviceDirectory, project.ProjectFolder + Path.DirectorySeparatorChar);
		}

		/// <summary>Sends the configuration file kept in the project's folder to the device.</summary>
		public static void DoUploadConfiguration(Form owner, PLCProject project)
		{
			if (!Connected(project))
				return;
			DeviceEnvironment environment = GetDeviceEnvironment(project);
			FileManager.SendLocalFileToRemoteDevice(owner, project.RemoteDeviceSynchronizer, environment.ConfigurationFile, project.ProjectFolder + Path.DirectorySeparatorChar, environment.DeviceDirectory);
		}

		/// <summary>
		/// Turns the periodic reading of the device's values on or off: the synchronizer's thread,
		/// started on connect, reads only while DoDataRetrieval is set.
		/// </summary>
		public static void SetRemoteRefresh(PLCProject project, bool start)
		{
			if (!Connected(project))
				return;
			project.RemoteDeviceSynchronizer.DoDataRetrieval = start;
		}

		public static void SendOrReceiveValues(PLCProject project, bool send)
		{
			if (!Connected(project))
				return;
			int count = project.RemoteDeviceSynchronizer.SendOrReceiveValues(send);
			MessageBox.Show(String.Format(send ? "{0} value(s) sent." : "{0} value(s) received.", count), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
