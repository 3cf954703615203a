/*
 * Dialog that edits the names and shared address of a solar inverter's communication variables.
 * The constructor fills the node id and device id from the first variable's address, and fills
 * each label and text box from the device variable definitions and the variable names. Text boxes
 * are linked to variables by their Tag, which is a 1-based index. GetControls writes the edits
 * back, and FormClosing keeps OK from closing while DeviceId isn't an integer.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero;


namespace RALROVO.AlvoTix.HW.Interface.Editors.Talnero
{
	internal partial class TalneroInverterForm: Form
	{
		private CommunicationVariable[] m_CommVars;

		public TalneroInverterForm(CommunicationVariable[] comm_vars)
		{
			InitializeComponent();
			m_CommVars = comm_vars;
			SetControls();
			FormClosing += TalneroInverterForm_FormClosing;
		}

		private void SetControls()
		{
			// Requires a non-empty array whose first element carries a TalneroAddress.
			TalneroAddress cvCommParam = m_CommVars[0].CommunicationParameters as TalneroAddress;
			udNodeId.Value = (decimal)cvCommParam.NodeId;
			tbDeviceId.Text = cvCommParam.DeviceId.ToString();

			TalneroVariableDefinitionItem[] vars=TalneroVariableDefinition.GetDeviceVariables(DeviceType.SolarInverter);
			// The same index i reads m_CommVars, so the array needs at least as many entries as
			// there are definitions; definitions past the nineteenth box are skipped.
			for (int i = 0; i < vars.Length; i++)
			{
				Label l = gbVariables.Controls["lbValue" + (i + 1).ToString()] as Label;
				TextBox tb = gbVariables.Controls["tbValue" + (i + 1).ToString()] as TextBox;
				if ((l != null) && (tb != null))
				{
					l.Text = vars[i].Name;
					tb.Text = m_CommVars[i].Name;
				}
			}
		}

		private void DoActionOnTextBoxes(ActionOnTextBox action)
		{
			foreach (Control c in gbVariables.Controls)
			{
				TextBox tb = c as TextBox;
				if (tb != null)
				{
					try
					{
						// Tag "1" maps to m_CommVars[0]; a missing or non-numeric Tag throws, and
						// the empty catch skips that box.
						int index = Convert.ToInt32(tb.Tag) - 1;
						if ((tb != null) && (index < m_CommVars.Length))
						{
							action(tb, m_CommVars[index]);
						}
					}
					catch { }
				}
			}
		}

		internal void GetControls()
		{
			DoActionOnTextBoxes((tb, comm_var) =>
			{
				try
				{
                    // FormClosing keeps OK from closing the form while DeviceId isn't numeric.
                    TalneroCommon.SetDeviceVariableAddress(comm_var, (int)(udNodeId.Value), Convert.ToInt32(tbDeviceId.Text));
					comm_var.Name = tb.Text;
				}
				catch { }
			}
			);
		}

		private void TalneroInverterForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			int device_id;
			if (DialogResult == DialogResult.OK && !int.TryParse(tbDeviceId.Text, out device_id))
			{
				MessageBox.Show(this, "DeviceId must be an integer.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				e.Cancel = true;
			}
		}

		private void AddPrefix(TextBox tb, CommunicationVariable comm_var)
		{
			// An empty prefix matches any name, so nothing changes.
			if (!tb.Text.StartsWith(tbPrefix.Text))
			{
				tb.Text = tbPrefix.Text + tb.Text;
			}
		}

		private void btAddPrefixToNames_Click(object sender, EventArgs e)
		{
			DoActionOnTextBoxes(AddPrefix);
		}

		private void RemovePrefix(TextBox tb, CommunicationVariable comm_var)
		{
			// The length check stops a name that equals the prefix from being stripped to empty.
			if (tb.Text.StartsWith(tbPrefix.Text)&&(tbPrefix.Text.Length<tb.Text.Length))
			{
				tb.Text = tb.Text.Substring(tbPrefix.Text.Length);
			}
		}

		private void btRemovePrefixFromNames_Click(object sender, EventArgs e)
		{
			DoActionOnTextBoxes(RemovePrefix);
		}
	}
}
