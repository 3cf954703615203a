/*
 * Two small Eesa editor dialogs and the layout they share. Each form copies its object's values
 * into its controls when it is built, and EditorControls.Layout adds the labels and the OK and
 * Cancel buttons. After OK, the caller invokes GetData or GetControls to write the controls back
 * into the object the form was given. Cancel leaves that object untouched.
 */
using System;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Eesa.Editor
{
	/// <summary>
	/// Edits one meter reading's address: the meter's bus address, the reading (from the editor's
	/// list of readings) and the framing. GetData writes the controls back into the address; the
	/// editor calls it after OK.
	/// </summary>
	public class EesaAddressEditorForm : Form
	{
		private readonly EesaHWAddress m_Address;
		internal readonly NumericUpDown AddressBox = new NumericUpDown { Minimum = 0, Maximum = 255, Left = 120, Top = 10 };
		internal readonly ComboBox ValueBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name", Left = 120, Top = 40, Width = 200 };
		internal readonly ComboBox CommTypeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 120, Top = 70 };

		public EesaAddressEditorForm(EesaHWAddress address)
		{
			m_Address = address;
			Text = "Eesa address";
			ValueBox.Items.AddRange(EesaVariableDefinition.VariableItems);
			CommTypeBox.Items.AddRange(new object[] { CommunicationType.BitBus, CommunicationType.ASCII });
			// Clamped because setting a NumericUpDown value outside 0..255 throws. An address of
			// 300 shows as 255 and -4 as 0, and GetData then saves the clamped number.
			AddressBox.Value = Math.Max(0, Math.Min(255, address.Address));
			// Array.Find gives null when no reading has this ValueId, which leaves no selection;
			// GetData then keeps the old ValueId.
			ValueBox.SelectedItem = Array.Find(EesaVariableDefinition.VariableItems, v => v.ValueId == address.ValueId);
			CommTypeBox.SelectedItem = address.CommType;
			EditorControls.Layout(this, new[] { "Address", "Reading", "Framing" }, AddressBox, ValueBox, CommTypeBox);
		}

		public void GetData()
		{
			m_Address.Address = (int)AddressBox.Value;
			if (ValueBox.SelectedItem is EesaVariableItem item)
				m_Address.ValueId = item.ValueId;
			// An unknown framing likewise leaves CommTypeBox empty, and CommType stays unchanged.
			if (CommTypeBox.SelectedItem != null)
				m_Address.CommType = (CommunicationType)CommTypeBox.SelectedItem;
		}
	}

	/// <summary>Edits the response timeout and the pause between requests (ms); GetControls writes them back.</summary>
	public class EesaDriverParametersForm : Form
	{
		private readonly EesaDriverParameters m_Parameters;
		/// <summary>
		/// The ushort maximum keeps the casts in GetControls from overflowing.
		/// </summary>
		internal readonly NumericUpDown TimeoutBox = new NumericUpDown { Minimum = 0, Maximum = ushort.MaxValue, Left = 160, Top = 10 };
		internal readonly NumericUpDown PauseBox = new NumericUpDown { Minimum = 0, Maximum = ushort.MaxValue, Left = 160, Top = 40 };

		public EesaDriverParametersForm(EesaDriverParameters parameters)
		{
			m_Parameters = parameters;
			Text = "Eesa driver";
			TimeoutBox.Value = parameters.ResponseTimeout;
			PauseBox.Value = parameters.PauseBetweenRequests;
			EditorControls.Layout(this, new[] { "Response timeout [ms]", "Pause [ms]" }, TimeoutBox, PauseBox);
		}

		public void GetControls()
		{
			m_Parameters.ResponseTimeout = (ushort)TimeoutBox.Value;
			m_Parameters.PauseBetweenRequests = (ushort)PauseBox.Value;
		}
	}

	static class EditorControls
	{
		/// <summary>Labels beside the controls, OK and Cancel below them.</summary>
		internal static void Layout(Form form, string[] labels, params Control[] controls)
		{
			for (int i = 0; i < controls.Length; i++)
			{
				// Each label sits 3 pixels below its control and ends 5 pixels before it. The
				// labels array needs at least as many entries as there are controls, and there
				// must be at least one control.
				form.Controls.Add(new Label { Text = labels[i], Left = 10, Top = controls[i].Top + 3, Width = controls[i].Left - 15 });
				form.Controls.Add(controls[i]);
			}
			// The buttons sit 40 pixels below the last control's top. For the address form that is
			// 70 + 40 = 110, which gives a client height of 150.
			int top = controls[controls.Length - 1].Top + 40;
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 120, Top = top };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 200, Top = top };
			form.Controls.Add(ok);
			form.Controls.Add(cancel);
			form.AcceptButton = ok;
			form.CancelButton = cancel;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.ClientSize = new System.Drawing.Size(340, top + 40);
		}
	}
}
