/*
 * Two-pane file manager control: the local file system is on the left, and a remote device's file
 * system is on the right, reached only through commands sent via the project's
 * RemoteDeviceSynchronizer. Initialize must run first; it loads the drive lists and the starting
 * path of each pane. Each pane keeps its current directory as a string ending in its own
 * separator, and panel events move that path up or down before the pane is refilled. Selecting an
 * item records which pane is active. The refresh, copy, make-dir and delete buttons, or their keys
 * through KeyPressed, then act on that pane's selection.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.IDE.VariablesAccess;
using RALROVO.AlvoTix.IDE.Projects;

namespace RALROVO.AlvoTix.IDE.DialogsForms
{
	/// <summary>
	/// Summary description for FileManager.
	/// </summary>
	public class FileManager : System.Windows.Forms.UserControl
	{
		FileManagerPanel localPanel;
		FileManagerPanel remotePanel;
		private System.Windows.Forms.Panel pnDown;
		private System.Windows.Forms.Button btCopy;
		private System.Windows.Forms.Button btDelete;
		private System.Windows.Forms.Button btCreateDir;
		private System.Windows.Forms.Button btRefresh;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Static so that the static transfer methods and the static progress callback share it;
		/// each transfer assigns a new form here for the span of its using block.
		/// </summary>
		static private FileProgressTransferForm m_file_transmission_progres_form;
		/// <summary>
		/// While true, FillFromLocalPath and FillFromRemotePath return without scanning, so any
		/// fill triggered while the panels receive their drive lists does nothing.
		/// </summary>
		private bool m_initializing = false;

		/// <summary>
		/// Null when the project has no remote device; FillFromRemotePath does nothing while it is
		/// null, and the upload branch of copy checks it first.
		/// </summary>
		private RemoteDeviceSynchronizer m_remote_synchronizer;

		/// <summary>
		/// Initialize replaces this with the DirectorySeparator from the synchronizer's properties
		/// when a synchronizer exists; every remote path is built and trimmed with it.
		/// </summary>
		private char m_remote_directory_separator = (char)97;

		private PLCProject m_project;
		/// <summary>
		/// Current directory of each pane, kept with a trailing separator so file and subdirectory
		/// names can be appended directly.
		/// </summary>
		private string m_local_path;
		private string m_remote_path;
		/// <summary>
		/// Item last selected in each pane, either from a panel event or from the item a refill
		/// leaves selected.
		/// </summary>
		private FileItem m_selected_local;
		private FileItem m_selected_remote;
		/// <summary>
		/// True when the last selection came from the remote pane; it decides which side copy,
		/// delete, make-dir and refresh act on. It starts false, so the local pane is the target
		/// until a remote item is selected.
		/// </summary>
		private bool m_remote_selection;

		public FileManager()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			m_remote_synchronizer = null;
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
			this.localPanel = new RALROVO.AlvoTix.IDE.DialogsForms.FileManagerPanel();
			this.remotePanel = new RALROVO.AlvoTix.IDE.DialogsForms.FileManagerPanel();
			this.pnDown = new System.Windows.Forms.Panel();
			this.btDelete = new System.Windows.Forms.Button();
			this.btCopy = new System.Windows.Forms.Button();
			this.btCreateDir = new System.Windows.Forms.Button();
			this.btRefresh = new System.Windows.Forms.Button();
			this.pnDown.SuspendLayout();
			this.SuspendLayout();
			// 
			// localPanel
			// 
			this.localPanel.Location = new System.Drawing.Point(0, 0);
			this.localPanel.Name = "localPanel";
			this.localPanel.Size = new System.Drawing.Size(288, 376);
			this.localPanel.TabIndex = 0;
			this.localPanel.DriveChanged += new RALROVO.AlvoTix.IDE.DialogsForms.DriveChangedDelegate(this.localPanel_DriveChanged);
			this.localPanel.FileItemDoubleClick += new RALROVO.AlvoTix.IDE.DialogsForms.FileItemDoubleClickDelegate(this.localPanel_FileItemDoubleClick);
			this.localPanel.FileItemSelected += new RALROVO.AlvoTix.IDE.DialogsForms.FileItemSelectionChangedDelegate(this.localPanel_FileItemSelected);
			this.localPanel.DirectoryUp += new RALROVO.AlvoTix.IDE.DialogsForms.DirectoryUpDelegate(this.localPanel_DirectoryUp);
			// 
			// remotePanel
			// 
			this.remotePanel.Location = new System.Drawing.Point(304, 0);
			this.remotePanel.Name = "remotePanel";
			this.remotePanel.Size = new System.Drawing.Size(288, 376);
			this.remotePanel.TabIndex = 1;
			this.remotePanel.DriveChanged += new RALROVO.AlvoTix.IDE.DialogsForms.DriveChangedDelegate(this.remotePanel_DriveChanged);
			this.remotePanel.FileItemDoubleClick += new RALROVO.AlvoTix.IDE.DialogsForms.FileItemDoubleClickDelegate(this.remotePanel_FileItemDoubleClick);
			this.remotePanel.FileItemSelected += new RALROVO.AlvoTix.IDE.DialogsForms.FileItemSelectionChangedDelegate(this.remotePanel_FileItemSelected);
			this.remotePanel.DirectoryUp += new RALROVO.AlvoTix.IDE.DialogsForms.DirectoryUpDelegate(this.remotePanel_DirectoryUp);
			// 
			// pnDown
			// 
			this.pnDown.Controls.Add(this.btRefresh);
			this.pnDown.Controls.Add(this.btCreateDir);
			this.pnDown.Controls.Add(this.btDelete);
			this.pnDown.Controls.Add(this.btCopy);
			this.pnDown.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnDown.Location = new System.Drawing.Point(0, 368);
			this.pnDown.Name = "pnDown";
			this.pnDown.Size = new System.Drawing.Size(600, 40);
			this.pnDown.TabIndex = 2;
			// 
			// btDelete
			// 
			this.btDelete.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.btDelete.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btDelete.Location = new System.Drawing.Point(414, 8);
			this.btDelete.Name = "btDelete";
			this.btDelete.Size = new System.Drawing.Size(96, 23);
			this.btDelete.TabIndex = 3;
			this.btDelete.TabStop = false;
			this.btDelete.Text = "Delete (Del)";
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			// 
			// btCopy
			// 
			this.btCopy.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.btCopy.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btCopy.Location = new System.Drawing.Point(186, 8);
			this.btCopy.Name = "btCopy";
			this.btCopy.Size = new System.Drawing.Size(96, 23);
			this.btCopy.TabIndex = 1;
			this.btCopy.TabStop = false;
			this.btCopy.Text = "Copy (F5)";
			this.btCopy.Click += new System.EventHandler(this.btCopy_Click);
			// 
			// btCreateDir
			// 
			this.btCreateDir.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.btCreateDir.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btCreateDir.Location = new System.Drawing.Point(300, 8);
			this.btCreateDir.Name = "btCreateDir";
			this.btCreateDir.Size = new System.Drawing.Size(96, 23);
			this.btCreateDir.TabIndex = 2;
			this.btCreateDir.TabStop = false;
			this.btCreateDir.Text = "Make dir (F7)";
			this.btCreateDir.Click += new System.EventHandler(this.btCreateDir_Click);
			// 
			// btRefresh
			// 
			this.btRefresh.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.btRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btRefresh.Location = new System.Drawing.Point(72, 8);
			this.btRefresh.Name = "btRefresh";
			this.btRefresh.Size = new System.Drawing.Size(96, 23);
			this.btRefresh.TabIndex = 0;
			this.btRefresh.TabStop = false;
			this.btRefresh.Text = "Refresh (F2)";
			this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
			// 
			// FileManager
			// 
			this.Controls.Add(this.pnDown);
			this.Controls.Add(this.remotePanel);
			this.Controls.Add(this.localPanel);
			this.Name = "FileManager";
			this.Size = new System.Drawing.Size(592, 416);
			this.Resize += new System.EventHandler(this.FileManager_Resize);
			this.pnDown.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Only a result with an error code shows a message box with the exception text; NoError
		/// results pass silently, so callers can hand over any result.
		/// </summary>
		static private void ShowErrorResult(FileOperationResult fores)
		{
			if (fores.ErrorCode != FileManagerErrorCode.NoError)
				MessageBox.Show("Action not successfull:\r\n"+fores.ExceptionMessage, "JalmeDor AlvoTix", MessageBoxButtons.OK
						, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Maps F2, F5, F7 and Delete to the same handlers as the buttons, passing null sender and
		/// args, which those handlers never read; other keys are ignored.
		/// </summary>
		internal void KeyPressed(Keys key)
		{
			switch (key)
			{
				case Keys.F2 :
					btRefresh_Click(null, null);
					break;
				case Keys.F5 :
					btCopy_Click(null, null);
					break;
				case Keys.F7 :
					btCreateDir_Click(null, null);
					break;
				case Keys.Delete :
					btDelete_Click(null, null);
					break;
				default :
					break;
			}
		}
			
		internal void Initialize(PLCProject project)
		{
			// Set before the panels get their drive lists so both fill methods are no-ops until
			// the paths below are set.
			m_initializing = true;
			localPanel.Initialize(System.Environment.GetLogicalDrives());
			m_project = project;
			m_remote_synchronizer = project.RemoteDeviceSynchronizer;
			if (m_remote_synchronizer != null)
			{
				// Asks the device for its drive list with no cancel callback; a null result leaves
				// the remote panel without drives.
				FileManagerCommand command = new FileManagerCommand (FileManagerCommandType.GetLogicalDrives);
				FileManagerCommandResult result = m_remote_synchronizer.ExecuteFileManagerCommand(null, command );
				if (result != null)
				{
					remotePanel.Initialize(result.LogicalDrives);
				}
				ProjectProperties local_properties = m_remote_synchronizer.Properties;
				m_remote_directory_separator = local_properties.DirectorySeparator;
				// Cleared here so the FillFromRemotePath call below isn't skipped by its own
				// guard.
				m_initializing = false;

				// The remote start path is the project location up to and including its last
				// separator, e.g. "/data/prj/main.x" with '/' gives "/data/prj/". With no
				// separator the remote pane stays empty.
				int ind = local_properties.Location.LastIndexOf(local_properties.DirectorySeparator);
				if (ind != -1)
				{
					m_remote_path = local_properties.Location.Substring(0, ind+1);
					FillFromRemotePath(m_remote_path, 0);
				}
			}
			m_initializing = false;
			// The local pane starts in the folder of the project file, again with a trailing
			// separator.
			m_local_path = Path.GetDirectoryName(m_project.PLCSettings.ProjectFileName) + Path.DirectorySeparatorChar;
			FillFromLocalPath(m_local_path, 0);
		}

		private void FillFromLocalPath(string path,  int selection_index)
		{
			if (m_initializing)
				return;
			
			// An empty path is skipped rather than scanned.
			if (path == "")
				return;

			// Local scanning runs in-process through FileManagerCommand.ScanFiles; the panel
			// returns the item left at selection_index, which becomes the local selection.
			System.Collections.ArrayList items = FileManagerCommand.ScanFiles(path);
			m_selected_local = localPanel.FillFiles(items, path,  selection_index); 
		}

		private void FillFromRemotePath(string path, int selection_index)
		{
			if (m_initializing == false && m_remote_synchronizer != null)
			{
				// Reset to an empty item first so a failed or null scan leaves no earlier remote
				// selection behind.
				m_selected_remote = new FileItem();
				FileManagerCommand command = new FileManagerCommand ( FileManagerCommandType.ScanFiles);
				command.CommandPath = path;
				FileManagerCommandResult result = m_remote_synchronizer.ExecuteFileManagerCommand ( null,  command);
				// On a null result or an error code the panel keeps its old listing.
				if (result != null && result.FileOperationResult.ErrorCode == FileManagerErrorCode.NoError)
				{
					m_selected_remote = remotePanel.FillFiles(result.FileItems, path,  selection_index);
				}
			}
		}

		private void localPanel_DriveChanged(object sender, string selected_drive)
		{
			try
			{
				m_local_path = selected_drive;
				FillFromLocalPath(selected_drive, 0);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			
		}

		private void FileManager_Resize(object sender, System.EventArgs e)
		{
			this.SuspendLayout();
			// Each pane takes half the width and the height above the button bar; e.g. at 600x416
			// with a 40-high bar, both panes are 300x376 and the remote one starts at x=300.
			localPanel.Size = new Size(this.Width/2, this.Height - pnDown.Height);
			remotePanel.Location = new Point(this.Width/2, 0);
			remotePanel.Size = new Size(this.Width/2, this.Height - pnDown.Height);
			this.ResumeLayout();
		}

		/// <summary>
		/// Opens the file with its shell-associated program; any failure to start is swallowed and
		/// nothing is shown.
		/// </summary>
		private void OpenFile(string file)
		{
			ProcessStartInfo inf = new ProcessStartInfo();
			inf.FileName = file;
			inf.UseShellExecute = true;
			try
			{
				(new Process() {StartInfo = inf}).Start();
			}
			catch
			{
			}
		}

		private void localPanel_FileItemDoubleClick(object sender, FileItem item)
		{
			if (item.ItemType == FileItemType.Directory)
			{
				// ".." climbs one level: e.g. "C:\a\b\" is trimmed to "C:\a\b", then cut after its
				// last separator to "C:\a\".
				if (item.Name == "..")
				{
					m_local_path = m_local_path.TrimEnd(new char [] {Path.DirectorySeparatorChar});
					m_local_path = m_local_path.Substring(0, m_local_path.LastIndexOf(Path.DirectorySeparatorChar)+1);
				}
				else
				{
					// Descending appends the name and a separator, keeping the trailing-separator
					// form.
					m_local_path = m_local_path + item.Name + Path.DirectorySeparatorChar;
				}
				FillFromLocalPath(m_local_path, 0);
			}
			else
			{
				OpenFile(m_local_path + item.Name);
			}
		}

		private void remotePanel_DriveChanged(object sender, string selected_drive)
		{
			m_remote_path = selected_drive;
			FillFromRemotePath(selected_drive, 0);
		}

		private void remotePanel_FileItemDoubleClick(object sender, FileItem item)
		{
			if (item.ItemType == FileItemType.Directory)
			{
				if (item.Name == "..")
				{
					// Same one-level climb as the local pane, but using the remote separator.
					m_remote_path = m_remote_path.TrimEnd(new char [] {m_remote_directory_separator});
					m_remote_path = m_remote_path.Substring(0, m_remote_path.LastIndexOf(m_remote_directory_separator)+1);
				}
				else
				{
					m_remote_path = m_remote_path + item.Name + m_remote_directory_separator;
				}
				FillFromRemotePath(m_remote_path, 0);
			}
			else
			{
				MessageBox.Show("You can't work directly with the remote file.\rCopy it to the local machine, make changes and copy it back to the remote machine.", "JalmeDor"
						, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
			}
		}

		/// <summary>
		/// A copyable item has a non-empty name and isn't a directory.
		/// </summary>
		private bool CheckFileItem(FileItem item)
		{
			if (item.Name == null || item.Name == "" || item.ItemType == FileItemType.Directory)
				return false;
			return true;
		}

		/// <summary>
		/// Progress callback passed to ExecuteFileManagerCommand. It updates the shared form and
		/// pumps messages with DoEvents so the form repaints and its cancel button can be clicked,
		/// then returns the cancel flag. With no form it never reports an interruption.
		/// </summary>
		static private bool FileTranserInterrupted(double percent_transmitted)
		{
			if (m_file_transmission_progres_form != null)
			{
				m_file_transmission_progres_form.SetProgress( percent_transmitted );
				Application.DoEvents();
				return m_file_transmission_progres_form.m_cancel_pressed;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Uploads one local file into remote_directory on the device, showing a progress form and
		/// disabling parent meanwhile. It returns true only for a non-null NoError result; errors
		/// are shown in a message box and give false. The finally block re-enables and refocuses
		/// parent even if the command throws.
		/// </summary>
		internal static bool SendLocalFileToRemoteDevice(Control parent,  RemoteDeviceSynchronizer remote_synchronizer, 
					string file_name, string directory, string remote_directory)
		{
			try
			{
				if (parent != null)
					parent.Enabled = false;

				// Stored in the static field so the static callback can reach it; the form is
				// disposed when the transfer ends.
				using (m_file_transmission_progres_form = new FileProgressTransferForm())
				{
					m_file_transmission_progres_form.Show();
					FileManagerCommand command = new FileManagerCommand ( FileManagerCommandType.RecvFileFromClient );
					// PrepareFileToSend builds the transfer description from the file name and
					// both directories.
					command.FileOperation = 
						FileManagerCommand.PrepareFileToSend ( file_name, directory, remote_directory, false );
					FileManagerCommandResult result = 
						remote_synchronizer.ExecuteFileManagerCommand ( new CancelFileTransferDelegate( FileTranserInterrupted ),  command );
					if (result != null)
					{
						if (result.FileOperationResult.ErrorCode != FileManagerErrorCode.NoError)
						{
							ShowErrorResult(result.FileOperationResult);
						}
						else
						{
							return true;
						}
					}				
				}
			}
			finally
			{
				if (parent != null)
				{
					parent.Enabled = true;
					parent.Focus();
				}
			}

			return false;
		}
			
		/// <summary>
		/// Downloads remote_file_name from remote_directory into local_path. It uses the same
		/// progress form, parent disabling and true-only-on-NoError result as the upload.
		/// </summary>
		internal static bool GetRemoteFileFromDevice(Control parent, RemoteDeviceSynchronizer remote_synchronizer, 
					string remote_file_name, string remote_directory, string local_path)
		{
			FileManagerCommand command = new FileManagerCommand( FileManagerCommandType.SendFileToClient );
			// Only the name and the two directories describe the request; time, size and exception
			// start blank.
			FileOperationInfo foi = new FileOperationInfo();
			foi.LastException = null;
			foi.LastWriteTime = DateTime.MinValue;
			foi.FileName = remote_file_name;
			foi.FileSize = 0;
			foi.LocalDirectory = local_path;
			foi.RemoteDirectory = remote_directory;
			command.FileOperation = foi;
			FileManagerCommandResult result;
			try
			{
				if (parent != null)
					parent.Enabled = false;

				using (m_file_transmission_progres_form = new FileProgressTransferForm())
				{
					m_file_transmission_progres_form.Show();
					result = 
						remote_synchronizer.ExecuteFileManagerCommand(new CancelFileTransferDelegate( FileTranserInterrupted ), command );	
					if (result != null)
					{
						if (result.FileOperationResult.ErrorCode != FileManagerErrorCode.NoError)
						{
							ShowErrorResult(result.FileOperationResult);
							return false;
						}
						else
						{
							return true;
						}
					}
				}
			}
			finally
			{
				if (parent != null)
				{
					parent.Enabled = true;
					parent.Focus();
				}
			}
			// Reached when the device returns a null result.
			return false;
		}

		/// <summary>
		/// Copies the selected file across panes in the direction of the last selection, after a
		/// Yes/No confirmation, then refills the destination pane. Directories are refused. The
		/// transfer's boolean result isn't checked here, because the transfer methods show their
		/// own errors.
		/// </summary>
		private void btCopy_Click(object sender, System.EventArgs e)
		{
			if (m_remote_selection )
			{	// copy file from remote device to local machine
				if (CheckFileItem(m_selected_remote) == false)
				{
					MessageBox.Show("Cannot copy a directory.");
					return;
				}
				if ( MessageBox.Show(
					string.Format("Do you wish to copy the remote file\r{0}\rto the local directory\r{1}\r?",
					m_selected_remote.Name, m_local_path), "JalmeDor AlvoTix", MessageBoxButtons.YesNo
					, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes )
				{
					GetRemoteFileFromDevice( this,  m_remote_synchronizer, 
						 m_selected_remote.Name, m_remote_path, m_local_path);
					// The destination pane is refilled and keeps its current selection index.
					FillFromLocalPath(m_local_path, localPanel.SelectedItemIndex);
				}
			}
			else
			{	// copy file from local machine to remote device
				if (m_remote_synchronizer != null)
				{
					if (CheckFileItem(m_selected_local) == false)
					{
						MessageBox.Show("Cannot copy a directory.");
						return;
					}
					if ( MessageBox.Show(
						string.Format("Do you wish to copy the local file\r{0}\rto the remote directory\r{1}\r?",
						m_selected_local.Name, m_remote_path), "JalmeDor AlvoTix", MessageBoxButtons.YesNo
						, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes )
					{
						SendLocalFileToRemoteDevice(this, m_remote_synchronizer,
							m_selected_local.Name, m_local_path, m_remote_path );
						FillFromRemotePath(m_remote_path, remotePanel.SelectedItemIndex);
					}
				}
				else
				{
					MessageBox.Show("The remote device is not connected.");
				}
			}
		}

		/// <summary>
		/// Selecting in a pane makes that pane the target of the buttons.
		/// </summary>
		private void localPanel_FileItemSelected(object sender, FileItem selected_item)
		{
			m_remote_selection = false;
			m_selected_local = selected_item;
		}

		private void remotePanel_FileItemSelected(object sender, FileItem selected_item)
		{
			m_remote_selection = true;
			m_selected_remote = selected_item;
		}

		/// <summary>
		/// Asks the device to delete one file in remote_directory, with no progress callback; a
		/// failure is reported through ShowErrorResult.
		/// </summary>
		private void DeleteRemoteFile(string remote_file_name, string remote_directory)
		{
			FileManagerCommand command = new FileManagerCommand( FileManagerCommandType.DeleteFileAtServer );
			FileOperationInfo foi = new FileOperationInfo();
			foi.LastException = null;
			foi.LocalDirectory = "";
			foi.LastWriteTime = DateTime.MinValue;
			foi.FileName = remote_file_name;
			foi.FileSize = 0;
			foi.RemoteDirectory = remote_directory;
			command.FileOperation = foi;
			FileManagerCommandResult result;
			result = m_remote_synchronizer.ExecuteFileManagerCommand( null, command );	
			if (result.FileOperationResult.ErrorCode != FileManagerErrorCode.NoError)
			{
				ShowErrorResult(result.FileOperationResult);
			}
		}

		/// <summary>
		/// Deletes the active pane's selection after confirmation; directories and files take
		/// different paths on each side.
		/// </summary>
		private void btDelete_Click(object sender, System.EventArgs e)
		{
			if (m_remote_selection )
			{	// delete the file or dir on the remote device

				if (m_selected_remote.ItemType == FileItemType.Directory)
				{
					if ( MessageBox.Show(string.Format("Do you wish to delete the remote directory?"),
						"JalmeDor AlvoTix", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)
						== DialogResult.Yes )
					{
						// Passing false makes the directory command delete rather than create.
						DoRemoteDirOperation(false, m_selected_remote.Name, m_remote_path);
						FillFromRemotePath(m_remote_path, remotePanel.SelectedItemIndex);
					}
				}
				else
				{
					if ( MessageBox.Show(string.Format("Do you wish to delete the remote file\r{0}\r?",
						m_remote_path + m_selected_remote.Name), "JalmeDor AlvoTix", MessageBoxButtons.YesNo,
						MessageBoxIcon.Question,MessageBoxDefaultButton.Button1) == DialogResult.Yes )
					{
						DeleteRemoteFile(m_selected_remote.Name, m_remote_path);
						FillFromRemotePath(m_remote_path, remotePanel.SelectedItemIndex);
					}
				}
			}
			else
			{	// delete the file or dir on the local machine
				if (m_selected_local.ItemType == FileItemType.Directory)
				{
					if ( MessageBox.Show(string.Format("Do you wish to delete the local directory\r{0}\r?",
						m_local_path + m_selected_local.Name), "JalmeDor AlvoTix", MessageBoxButtons.YesNo,
						MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes )
					{
						try
						{
							// The delete is non-recursive, so a directory that still holds entries
							// throws IOException, which is reported instead.
							Directory.Delete(m_local_path + m_selected_local.Name, false);
							FillFromLocalPath(m_local_path, localPanel.SelectedItemIndex);
						}
						catch (IOException ex)
						{
							MessageBox.Show("Cannot delete the directory: "+ex.Message);
						}
					}
				}
				else
				{
					if ( MessageBox.Show(string.Format("Do you wish to delete the local file\r{0}\r?",
						m_local_path + m_selected_local.Name), "JalmeDor AlvoTix", MessageBoxButtons.YesNo,
						MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes )
					{
						// A file that is already gone is skipped silently, and the pane isn't
						// refilled.
						if (File.Exists(m_local_path + m_selected_local.Name))
						{
							File.Delete(m_local_path + m_selected_local.Name);
							FillFromLocalPath(m_local_path, localPanel.SelectedItemIndex);
						}
					}
				}
			}
		}

		/// <summary>
		/// A path counts as below the root when its first and last separator differ, i.e. it holds
		/// two or more: "C:\" has one, so DirectoryUp does nothing there, while "C:\a\" has two. A
		/// path with no separator gives -1 for both and also counts as root.
		/// </summary>
		private bool NotInRoot( string path, char directory_separator)
		{
			if (path.IndexOf(directory_separator) == path.LastIndexOf(directory_separator))
				return false;
			else
				return true;
		}

		private void localPanel_DirectoryUp(object sender)
		{
			if ( NotInRoot(m_local_path, Path.DirectorySeparatorChar) )
			{
				m_local_path = m_local_path.TrimEnd(new char [] {Path.DirectorySeparatorChar});
				m_local_path = m_local_path.Substring(0, m_local_path.LastIndexOf(Path.DirectorySeparatorChar)+1);
				FillFromLocalPath(m_local_path, 0);
			}
		}

		private void remotePanel_DirectoryUp(object sender)
		{
			if ( NotInRoot(m_remote_path, m_remote_directory_separator) )
			{
				m_remote_path = m_remote_path.TrimEnd(new char [] {m_remote_directory_separator});
				m_remote_path = m_remote_path.Substring(0, m_remote_path.LastIndexOf(m_remote_directory_separator)+1);
				FillFromRemotePath(m_remote_path, 0);
			}
		}

		/// <summary>
		/// One command covers creating and deleting remote directories, and create_dir picks which.
		/// The info is a struct declared without new, so all three fields are set before use.
		/// </summary>
		private void DoRemoteDirOperation(bool create_dir, string remote_dir_name, string remote_directory)
		{
			FileManagerCommand command = new FileManagerCommand( FileManagerCommandType.DoDirectoryOperation );
			DirectoryOperationInfo foi;
			foi.CreateDirectory = create_dir;
			foi.DirectoryName = remote_dir_name;
			foi.RemoteDirectory = remote_directory;
			command.DirectoryOperation = foi;
			FileManagerCommandResult result;
			result = m_remote_synchronizer.ExecuteFileManagerCommand( null, command );	
			if (result.FileOperationResult.ErrorCode != FileManagerErrorCode.NoError)
			{
				ShowErrorResult(result.FileOperationResult);
			}
		}

		/// <summary>
		/// Asks for a name and creates the directory in the active pane; a cancelled dialog does
		/// nothing.
		/// </summary>
		private void btCreateDir_Click(object sender, System.EventArgs e)
		{
			using (InputBoxForm form = new InputBoxForm ("Create directory", ""))
			{
				if (form.ShowDialog() == DialogResult.OK)
				{
					string dir_name = form.tbInput.Text;
					// An existing local directory is left as is without a message, while the
					// remote request is sent without such a check.
					if (dir_name != null)
					{
						if (m_remote_selection)
						{
							this.DoRemoteDirOperation(true , dir_name, m_remote_path );
							FillFromRemotePath(m_remote_path, remotePanel.SelectedItemIndex);
						}
						else if (!Directory.Exists(m_local_path  + dir_name))
						{
							try
							{
								Directory.CreateDirectory(m_local_path + dir_name);
								FillFromLocalPath(m_local_path, localPanel.SelectedItemIndex);
							}
							catch (Exception ex)
							{
								MessageBox.Show("Cannot create directory: "+ex.Message);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Refills only the active pane and keeps its selection index.
		/// </summary>
		private void btRefresh_Click(object sender, System.EventArgs e)
		{
			if (m_remote_selection)
				FillFromRemotePath(m_remote_path, remotePanel.SelectedItemIndex);
			else
				FillFromLocalPath(m_local_path, localPanel.SelectedItemIndex);
		}

	}
}
