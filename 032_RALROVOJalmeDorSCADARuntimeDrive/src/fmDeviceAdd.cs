/*
 * A dialog for adding or editing one BACnet device by hand. The constructor lays out one labelled
 * row per control and, when it is given a device, fills the rows from that device. After OK, the
 * caller reads the combo values through the public properties and the number and text boxes
 * through the internal fields. Nothing is written back to a device here.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Editor
{
	/// <summary>
	/// The device dialog of the driver parameters (add or edit a device by hand): its network address
	/// (type, network, address; for Ethernet, the BACnet/IP one, the 6-byte MAC in hex), device
	/// instance, host name, segmentation, COV support and the largest APDU. The caller reads the
	/// controls after OK; an edited device fills them first.
	/// </summary>
	public class fmDeviceAdd : Form
	{
		readonly ComboBox cmbAddressType = Combo(typeof(BacnetNetAddressType));
		internal readonly IntUpDown udNetwork = new IntUpDown { Minimum = -1, Maximum = 65535 };
		internal readonly IntUpDown udAddress = new IntUpDown { Maximum = int.MaxValue };
		internal readonly TextBox tbMac = new TextBox();
		internal readonly IntUpDown udDeviceId = new IntUpDown { Maximum = 0x3FFFFF };
		internal readonly TextBox tbHost = new TextBox();
		readonly ComboBox cmbSegmentation = Combo(typeof(BacnetSegmentation));
		readonly CheckBox cbCOV = new CheckBox();
		readonly ComboBox cmbMaxApdu = Combo(typeof(BacnetSegmentationMaxSize));

		/// <summary>
		/// Exposes NumericUpDown's decimal Value as an int. The setter goes through the base
		/// setter, so a value outside Minimum..Maximum throws there.
		/// </summary>
		internal class IntUpDown : NumericUpDown { public new int Value { get => (int)base.Value; set => base.Value = value; } }

		static ComboBox Combo(Type values)
		{
			var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			// Distinct drops an enum value that is listed under several names, because boxed enum
			// values compare equal by value. SelectedIndex = 0 then needs the enum to have at
			// least one value.
			combo.Items.AddRange(Enum.GetValues(values).Cast<object>().Distinct().ToArray());
			combo.SelectedIndex = 0;
			return combo;
		}

		public fmDeviceAdd(BacnetDevice device)
		{
			Text = device == null ? "Add BACnet device" : "BACnet device";
			string[] labels = { "Address type", "Network", "Address", "MAC (hex)", "Device instance", "Host", "Segmentation", "COV", "Max. APDU" };
			Control[] controls = { cmbAddressType, udNetwork, udAddress, tbMac, udDeviceId, tbHost, cmbSegmentation, cbCOV, cmbMaxApdu };
			for (int i = 0; i < controls.Length; i++)
			{
				// Rows are 28 pixels apart, with each label 3 pixels below its control. Row 2
				// (Address) puts its label at 69 and its control at 66.
				Controls.Add(new Label { Text = labels[i], Left = 10, Top = 13 + 28 * i, Width = 110 });
				controls[i].SetBounds(125, 10 + 28 * i, 200, 22);
				Controls.Add(controls[i]);
			}
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 165, Top = 20 + 28 * controls.Length };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 250, Top = ok.Top };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ClientSize = new System.Drawing.Size(340, ok.Bottom + 10);
			if (device == null)
				return;
			// Boxed enums match by value; an item that is not in the list leaves the first entry
			// selected.
			cmbAddressType.SelectedItem = device.NetworkAddress.AddressType;
			cmbSegmentation.SelectedItem = device.Segmentation;
			// Uses the size's position in this list, or 0 when the size is missing: 480 selects
			// item 3, and 1000 selects item 0. This relies on cmbMaxApdu listing its items in the
			// same order as the array.
			cmbMaxApdu.SelectedIndex = Math.Max(0, Array.IndexOf(new[] { 50, 128, 206, 480, 1024, 1476 }, device.MaxApduSize));
			udNetwork.Value = device.NetworkAddress.Network;
			udAddress.Value = device.NetworkAddress.LonAddress;
			tbMac.Text = device.NetworkAddress.MacAddress.ToString("X");
			// Keeps the low 22 bits so the value stays within udDeviceId's maximum of 0x3FFFFF;
			// for example, 0x400005 becomes 5.
			udDeviceId.Value = device.DeviceId & 0x3FFFFF;
			tbHost.Text = device.Name;
			cbCOV.Checked = device.SupportCOV;
		}

		public BacnetNetAddressType AddressType => (BacnetNetAddressType)cmbAddressType.SelectedItem;
		public BacnetSegmentation Segmantation => (BacnetSegmentation)cmbSegmentation.SelectedItem;
		public bool EnableCOV => cbCOV.Checked;
		public BacnetSegmentationMaxSize MaxApduSize => (BacnetSegmentationMaxSize)cmbMaxApdu.SelectedItem;
	}
}
