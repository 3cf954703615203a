using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.AlvoTix.DataAccess.Client;

namespace RALROVO.AlvoTix.IDE.DialogsForms
{
	public delegate void DriveChangedDelegate(object sender, string selected_drive);
	public delegate void FileItemDoubleClickDelegate(object sender, FileItem item);
	public delegate void FileItemSelectionChangedDelegate(object sender, FileItem selected_item);
	public delegate void DirectoryUpDelegate(object sender);

	/// <summary>
	/// One side of the file manager (local or the device's): a drive list, an up button, the
	/// folder shown and its files. The file manager fills it and follows its events.
	/// </summary>
	public class FileManagerPanel : UserControl
	{
		private ComboBox cmbDrives;
		private Button btUp;
		private Label lbPath;
		private ListView lvFiles;
		private ArrayList m_items = new ArrayList();

		public event DriveChangedDelegate DriveChanged;
		public event FileItemDoubleClickDelegate FileItemDoubleClick;
		public event FileItemSelectionChangedDelegate FileItemSelected;
		public event DirectoryUpDelegate DirectoryUp;

		public FileManagerPanel()
		{
			cmbDrives = new ComboBox();
			cmbDrives.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbDrives.SetBounds(0, 0, 120, 21);
			cmbDrives.SelectedIndexChanged += delegate
			{
				if (DriveChanged != null && cmbDrives.SelectedItem != null)
					DriveChanged(this, cmbDrives.SelectedItem.ToString());
			};
			btUp = new Button();
			btUp.Text = "..";
			btUp.SetBounds(124, 0, 32, 21);
			btUp.Click += delegate { if (DirectoryUp != null) DirectoryUp(this); };
			lbPath = new Label();
			lbPath.SetBounds(160, 4, 120, 17);
			lbPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lvFiles = new ListView();
			lvFiles.View = View.Details;
			lvFiles.FullRowSelect = true;
			lvFiles.MultiSelect = false;
			lvFiles.HideSelection = false;
			lvFiles.Columns.Add("Name", 140);
			lvFiles.Columns.Add("Size", 60);
			lvFiles.Columns.Add("Date", 120);
			lvFiles.SetBounds(0, 24, 150, 126);
			lvFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			lvFiles.SelectedIndexChanged += delegate
			{
				if (FileItemSelected != null && SelectedItemIndex >= 0)
					FileItemSelected(this, (FileItem)m_items[SelectedItemIndex]);
			};
			lvFiles.DoubleClick += delegate
			{
				if (FileItemDoubleClick != null && SelectedItemIndex >= 0)
					FileItemDoubleClick(this, (FileItem)m_items[SelectedItemIndex]);
			};
			Controls.Add(cmbDrives);
			Controls.Add(btUp);
			Controls.Add(lbPath);
			Controls.Add(lvFiles);
		}

		/// <summary>The selected file's index in the listing, -1 with none.</summary>
		public int SelectedItemIndex
		{
			get { return lvFiles.SelectedIndices.Count > 0 ? lvFiles.SelectedIndices[0] : -1; }
		}

		/// <summary>Lists the drives; the first one is selected (which raises DriveChanged).</summary>
		public void Initialize(string[] drives)
		{
			cmbDrives.Items.Clear();
			cmbDrives.Items.AddRange(drives);
			if (drives.Length > 0)
				cmbDrives.SelectedIndex = 0;
		}

		/// <summary>
		/// Shows the folder's items (FileItem) and selects the one at selection_index (the first
		/// when out of range); returns the selected item, an empty one for an empty folder.
		/// </summary>
		public FileItem FillFiles(ArrayList items, string path, int selection_index)
		{
			m_items = items != null ? items : new ArrayList();
			lbPath.Text = path;
			lvFiles.BeginUpdate();
			lvFiles.Items.Clear();
			foreach (FileItem item in m_items)
			{
				ListViewItem lvi = new ListViewItem(item.ItemType == FileItemType.Directory ? "[" + item.Name + "]" : item.Name);
				lvi.SubItems.Add(item.ItemType == FileItemType.Directory ? "" : item.Size.ToString());
				lvi.SubItems.Add(item.Date.ToString());
				lvFiles.Items.Add(lvi);
			}
			lvFiles.EndUpdate();
			if (m_items.Count == 0)
				return new FileItem();
			if (selection_index < 0 || selection_index >= m_items.Count)
				selection_index = 0;
			lvFiles.Items[selection_index].Selected = true;
			return (FileItem)m_items[selection_index];
		}
	}

	/// <summary>
	/// Progress of one file transfer; the transfer polls m_cancel_pressed to stop.
	/// </summary>
	public class FileProgressTransferForm : Form
	{
		private ProgressBar pbProgress;
		public bool m_cancel_pressed;

		public FileProgressTransferForm()
		{
			Text = "File transfer";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(320, 80);
			pbProgress = new ProgressBar();
			pbProgress.SetBounds(12, 12, 296, 23);
			Button btCancel = new Button();
			btCancel.Text = "Cancel";
			btCancel.SetBounds(233, 44, 75, 25);
			btCancel.Click += delegate { m_cancel_pressed = true; };
			Controls.Add(pbProgress);
			Controls.Add(btCancel);
		}

		public void SetProgress(double percent_transmitted)
		{
			pbProgress.Value = Math.Max(0, Math.Min(100, (int)percent_transmitted));
		}
	}
}

namespace RALROVO.AlvoTix.IDE.DialogsForms
{
	/// <summary>
	/// The file manager dialog: the project folder beside the connected device's folder; its
	/// function keys go to the file manager.
	/// </summary>
	public class FileManagerForm : Form
	{
		private FileManager m_file_manager;

		public FileManagerForm(RALROVO.AlvoTix.IDE.Projects.PLCProject project)
		{
			Text = "File Manager";
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(600, 420);
			KeyPreview = true;
			m_file_manager = new FileManager();
			m_file_manager.Dock = DockStyle.Fill;
			Controls.Add(m_file_manager);
			m_file_manager.Initialize(project);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			m_file_manager.KeyPressed(e.KeyCode);
			base.OnKeyDown(e);
		}
	}
}
