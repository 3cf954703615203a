/*
 * The grid writes straight into the container it is given, so changes are already applied when the
 * dialog closes, and Cancel does not undo them; PanelOK only tells the caller which button closed
 * the dialog.
 */
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;

namespace RALROVO.JalmeDor.SCADA.Prototype.Dialogs
{
	/// <summary>
	/// Sets up a new panel: the panel's own properties (name, background, image...) are edited in
	/// place on the container handed in. PanelOK tells whether the user confirmed it.
	/// </summary>
	public class NewPanelDialog : Form
	{
		private GadgetsContainer m_panel;

		private PropertyGrid pgPanel;
		private Button btOK;
		private Button btCancel;

		public NewPanelDialog(GadgetsContainer panel)
		{
			m_panel = panel;
			InitializeComponent();
			pgPanel.SelectedObject = m_panel;
		}

		public bool PanelOK
		{
			// The OK button's DialogResult closes the modal dialog with OK, so this is true only
			// after OK or Enter.
			get { return DialogResult == DialogResult.OK; }
		}

		private void InitializeComponent()
		{
			pgPanel = new PropertyGrid();
			btOK = new Button();
			btCancel = new Button();
			SuspendLayout();

			pgPanel.Location = new System.Drawing.Point(8, 8);
			pgPanel.Name = "pgPanel";
			pgPanel.Size = new System.Drawing.Size(336, 300);
			pgPanel.ToolbarVisible = false;

			btOK.Location = new System.Drawing.Point(188, 316);
			btOK.Name = "btOK";
			btOK.Size = new System.Drawing.Size(75, 23);
			btOK.DialogResult = DialogResult.OK;
			btOK.Text = "OK";

			btCancel.DialogResult = DialogResult.Cancel;
			btCancel.Location = new System.Drawing.Point(269, 316);
			btCancel.Name = "btCancel";
			btCancel.Size = new System.Drawing.Size(75, 23);
			btCancel.Text = "Cancel";

			AcceptButton = btOK;
			CancelButton = btCancel;
			ClientSize = new System.Drawing.Size(352, 347);
			Controls.Add(pgPanel);
			Controls.Add(btOK);
			Controls.Add(btCancel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "NewPanelDialog";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "New Panel";
			ResumeLayout(false);
		}
	}
}
