using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;

namespace RALROVO.JalmeDor.SCADA.Prototype.Dialogs
{
	/// <summary>
	/// Renames the variables the selected gadgets are attached to: in each variable name the text
	/// to find is replaced, and the binding moves to the variable of the new name on the same
	/// connection (made in the project's variables when it does not exist yet).
	/// </summary>
	public class NameReplaceForm : Form
	{
		private VariableSelectorDialog m_variableSelectorDialog;
		private List<AttachedVariable> m_attachedVariables;

		private Label lbFind;
		private TextBox tbFind;
		private Label lbReplace;
		private TextBox tbReplace;
		private Button btReplace;
		private Button btCancel;

		public NameReplaceForm(VariableSelectorDialog variableSelectorDialog, List<AttachedVariable> attachedVariables)
		{
			m_variableSelectorDialog = variableSelectorDialog;
			m_attachedVariables = attachedVariables;
			InitializeComponent();
		}

		private void btReplace_Click(object sender, EventArgs e)
		{
			if (tbFind.Text != "")
			{
				foreach (AttachedVariable attachedVariable in m_attachedVariables)
				{
					// The shared empty binding stands for "no variable" and is never renamed.
					if (attachedVariable != AttachedVariable.Empty && attachedVariable.VariableName.Contains(tbFind.Text))
					{
						attachedVariable.VariableSelectorDialog = m_variableSelectorDialog;
						attachedVariable.AttachVariableDescriptor(attachedVariable.ConnectionString, attachedVariable.VariableName.Replace(tbFind.Text, tbReplace.Text));
					}
				}
			}
			DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			lbFind = new Label();
			tbFind = new TextBox();
			lbReplace = new Label();
			tbReplace = new TextBox();
			btReplace = new Button();
			btCancel = new Button();
			SuspendLayout();

			lbFind.Location = new Point(8, 11);
			lbFind.Size = new Size(90, 20);
			lbFind.Text = "Find what:";
			tbFind.Location = new Point(100, 8);
			tbFind.Name = "tbFind";
			tbFind.Size = new Size(220, 20);

			lbReplace.Location = new Point(8, 39);
			lbReplace.Size = new Size(90, 20);
			lbReplace.Text = "Replace with:";
			tbReplace.Location = new Point(100, 36);
			tbReplace.Name = "tbReplace";
			tbReplace.Size = new Size(220, 20);

			btReplace.Location = new Point(164, 68);
			btReplace.Name = "btReplace";
			btReplace.Size = new Size(75, 23);
			btReplace.Text = "Replace";
			btReplace.Click += new EventHandler(btReplace_Click);

			btCancel.DialogResult = DialogResult.Cancel;
			btCancel.Location = new Point(245, 68);
			btCancel.Name = "btCancel";
			btCancel.Size = new Size(75, 23);
			btCancel.Text = "Cancel";

			AcceptButton = btReplace;
			CancelButton = btCancel;
			ClientSize = new Size(328, 99);
			Controls.AddRange(new Control[] { lbFind, tbFind, lbReplace, tbReplace, btReplace, btCancel });
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "NameReplaceForm";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Rename Variables";
			ResumeLayout(false);
		}
	}
}
