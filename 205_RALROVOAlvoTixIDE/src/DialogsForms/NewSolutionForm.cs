/*
 * Collects what a new solution needs: three text fields, with the folder prefilled from the user's
 * recent settings, and a list of installed platform plug-ins with the first one preselected. OK
 * does not close the dialog by itself. btOK_Click checks the fields and the target folder and sets
 * DialogResult only when both checks pass; the caller then reads the internal fields.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RALROVO.AlvoTix.IDE.Automation;
using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.AlvoTix.Platforms.IDEExtension;

namespace RALROVO.AlvoTix.IDE.DialogsForms
{
	/// <summary>
	/// Asks for a new solution: its name and folder (the last one used offered), its first project's
	/// name and the project's platform (one of the installed platform plug-ins).
	/// </summary>
	public class NewSolutionForm : Form
	{
		/// <summary>
		/// Internal, like the fields below, so the caller can read the entries once the dialog
		/// returns OK.
		/// </summary>
		internal TextBox tbSolutionName;
		internal TextBox tbSolutionPath;
		internal TextBox tbProjectName;
		internal ComboBox cmbPlatform;

		public NewSolutionForm(IIDEAutomation ide_automation)
		{
			Text = "New solution";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(420, 170);

			tbSolutionName = AddField("Solution name", 12, "NewSolution");
			tbSolutionPath = AddField("Folder", 40, ide_automation.UserSettings.RecentSettings.LastCreatedSolutionPath);
			tbProjectName = AddField("Project name", 68, "NewProject");
			Label lbPlatform = new Label();
			lbPlatform.Text = "Platform";
			lbPlatform.SetBounds(12, 99, 100, 20);
			cmbPlatform = new ComboBox();
			cmbPlatform.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbPlatform.SetBounds(120, 96, 288, 21);
			// Each plug-in is wrapped in a PlatformInfo entry, in plug-in order.
			foreach (IIDEPlatformExtension platform in ide_automation.PlatformsPlugins)
				cmbPlatform.Items.Add(new PlatformInfo(platform));
			// With no plug-ins, the list stays empty and nothing is selected.
			if (cmbPlatform.Items.Count > 0)
				cmbPlatform.SelectedIndex = 0;
			Controls.Add(lbPlatform);
			Controls.Add(cmbPlatform);

			Button btOK = new Button();
			btOK.Text = "OK";
			btOK.SetBounds(252, 134, 75, 25);
			// Unlike Cancel, this button has no DialogResult, so the click handler decides whether
			// the dialog closes.
			btOK.Click += new EventHandler(btOK_Click);
			Button btCancel = new Button();
			btCancel.Text = "Cancel";
			btCancel.DialogResult = DialogResult.Cancel;
			btCancel.SetBounds(333, 134, 75, 25);
			Controls.Add(btOK);
			Controls.Add(btCancel);
			AcceptButton = btOK;
			CancelButton = btCancel;
		}

		/// <summary>
		/// Places a label and a text box at the given vertical position and returns the box. The
		/// label sits 3 pixels lower so it lines up with the box text.
		/// </summary>
		private TextBox AddField(string caption, int top, string text)
		{
			Label lb = new Label();
			lb.Text = caption;
			lb.SetBounds(12, top + 3, 100, 20);
			TextBox tb = new TextBox();
			tb.Text = text;
			tb.SetBounds(120, top, 288, 20);
			Controls.Add(lb);
			Controls.Add(tb);
			return tb;
		}

		/// <summary>Names must be given and the solution's folder must not exist yet.</summary>
		private void btOK_Click(object sender, EventArgs e)
		{
			// Blank or whitespace-only entries are refused, and the dialog stays open.
			if (tbSolutionName.Text.Trim() == "" || tbProjectName.Text.Trim() == "" || tbSolutionPath.Text.Trim() == "")
			{
				MessageBox.Show("Enter the solution's name and folder and the project's name.", "JalmeDor AlvoTix");
				return;
			}
			// The solution folder is the name under the chosen folder: Plant under Projects gives
			// Projects\Plant. If that folder exists, the dialog stays open.
			if (Directory.Exists(Path.Combine(tbSolutionPath.Text, tbSolutionName.Text)))
			{
				MessageBox.Show("The solution's folder already exists.", "JalmeDor AlvoTix");
				return;
			}
			// Setting DialogResult closes the modal dialog with OK.
			DialogResult = DialogResult.OK;
		}
	}
}
