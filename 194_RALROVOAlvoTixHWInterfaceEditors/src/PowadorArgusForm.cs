/*
 * Shows a KACO Argus device's variables for editing. SetControls sets the title, the shared device
 * address and one name box per variable. GetControls runs after OK: it copies the boxes back by
 * position and writes the one address into every variable's KACO parameters. SetControls must run
 * before the dialog is shown, and GetControls must get the same array afterwards, because name
 * boxes are matched to variables only by index.
 */
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.KACO
{
    /// <summary>
    /// The Argus box tools' dialog (written from their EditVariables): the device address and a name box
    /// per variable; GetControls, called on OK, writes the names and the address into every variable.
    /// </summary>
    public class PowadorArgusForm : Form
    {
        /// <summary>
        /// The range is 0 to byte.MaxValue, so the byte cast in GetControls cannot overflow.
        /// </summary>
        NumericUpDown udDeviceAddress = new NumericUpDown { Name = "udDeviceAddress", Maximum = byte.MaxValue, Dock = DockStyle.Top };
        Panel m_names = new Panel { Dock = DockStyle.Fill, AutoScroll = true };

        public PowadorArgusForm()
        {
            Width = 480; Height = 560;
            Button btOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            // Docking lays out the last-added control first, so the Fill panel, added first, takes
            // whatever the buttons, the up-down and the label leave. The label, added after the
            // up-down, sits above it.
            Controls.Add(m_names);
            Controls.Add(udDeviceAddress);
            Controls.Add(new Label { Text = "Device address", Dock = DockStyle.Top });
            Controls.Add(btOK);
            Controls.Add(btCancel);
            AcceptButton = btOK;
            CancelButton = btCancel;
        }

        internal void SetControls(CommunicationVariable[] variables, KACODeviceType device_type)
        {
            // Any device type other than PowadorArgus16S gets the 24S title.
            Text = device_type == KACODeviceType.PowadorArgus16S ? "Powador Argus 16S" : "Powador Argus 24S";
            // Only the first variable's address is read. An empty array or non-KACO parameters
            // leave the up-down at its default 0.
            KACOHWAddress address = variables.Length > 0 ? variables[0].CommunicationParameters as KACOHWAddress : null;
            if (address != null)
                udDeviceAddress.Value = address.DeviceAddress;
            // Boxes stack 26 pixels apart, so the third (i = 2) sits at Top 60. Their order in
            // m_names.Controls is the variables' order, which GetControls relies on.
            for (int i = 0; i < variables.Length; i++)
                m_names.Controls.Add(new TextBox { Text = variables[i].Name, Left = 8, Top = 8 + i * 26, Width = 420 });
        }

        internal void GetControls(CommunicationVariable[] variables, KACODeviceType device_type)
        {
            // Stops at the shorter of the two counts, so any extra variables or boxes are left
            // unchanged.
            for (int i = 0; i < variables.Length && i < m_names.Controls.Count; i++)
            {
                variables[i].Name = m_names.Controls[i].Text;
                KACOHWAddress address = variables[i].CommunicationParameters as KACOHWAddress;
                // Every KACO variable gets the same device address. Variables with other parameter
                // types get only their new name.
                if (address != null)
                    address.DeviceAddress = (byte)udDeviceAddress.Value;
            }
        }
    }
}
