using System;
using System.Drawing;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Application.Shared.Projects;

namespace RALROVO.JalmeDor.SCADA.Prototype.Dialogs
{
	/// <summary>
	/// Edits the project's settings (name, path, resolution, grid, alarms file...) in place on the
	/// project handed in, which the project form passes as a clone. On OK a changed resolution
	/// rescales the gadgets of every panel, and ProjectOK reports the confirmation.
	/// </summary>
	public class ProjectSettingsDialog : Form
	{
		private TouchEditProject m_project;
		private Size m_oldSize;
		private bool m_projectOK = false;

		private PropertyGrid pgProject;
		private Button btOK;
		private Button btCancel;

		public ProjectSettingsDialog(TouchEditProject project)
		{
			m_project = project;
			m_oldSize = project.Size;
			InitializeComponent();
			pgProject.SelectedObject = m_project;
		}

		public bool ProjectOK
		{
			get { return m_projectOK; }
		}

		private void btOK_Click(object sender, EventArgs e)
		{
			if (m_project.Size != m_oldSize)
			{
				m_project.Resize(m_oldSize, m_project.Size);
			}
			m_projectOK = true;
			Close();
		}

		private void InitializeComponent()
		{
			pgProject = new PropertyGrid();
			btOK = new Button();
			btCancel = new Button();
			SuspendLayout();

			pgProject.Location = new Point(8, 8);
			pgProject.Name = "pgProject";
			pgProject.Size = new Size(376, 340);
			pgProject.ToolbarVisible = false;

			btOK.Location = new Point(228, 356);
			btOK.Name = "btOK";
			btOK.Size = new Size(75, 23);
			btOK.Text = "OK";
			btOK.Click += new EventHandler(btOK_Click);

			btCancel.DialogResult = DialogResult.Cancel;
			btCancel.Location = new Point(309, 356);
			btCancel.Name = "btCancel";
			btCancel.Size = new Size(75, 23);
			btCancel.Text = "Cancel";

			AcceptButton = btOK;
			CancelButton = btCancel;
			ClientSize = new Size(392, 387);
			Controls.Add(pgProject);
			Controls.Add(btOK);
			Controls.Add(btCancel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ProjectSettingsDialog";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Project Properties";
			ResumeLayout(false);
		}
	}
}
