/*
 * Provides the WinForms dialogs for CommLynx inverters: a variable-editing dialog shared by the
 * UniLynx and TripleLynx tools, and a scanning dialog that probes a range of bus addresses. The
 * editing dialog is filled from the variables in its constructor and changes nothing until
 * GetControls is called. GetControls copies the edited names back and stamps the chosen network,
 * subnet and address onto every variable. The scanning dialog builds a CommLynxLayer over the
 * channel in the given ChannelInfo and queries each address in turn. It collects the devices that
 * answer into a list bound to the grid, and closes the channel when the scan ends.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.CommLynx;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.CommLynx
{
    /// <summary>
    /// The inverter tools' dialog (written from their EditVariables): the inverter's network, subnet
    /// and address and a name box per variable; GetControls, called on OK, writes the names back and
    /// stamps the address onto every variable (CommLynxCommon.SetDeviceVariablesAddresses).
    /// </summary>
    public class CommLynxInverterForm : Form
    {
        TextBox[] m_names;
        /// <summary>
        /// Network and subnet are limited to 0..15 and the address to 0..255, with Minimum left at
        /// 0. This keeps the byte casts in GetControls from ever overflowing.
        /// </summary>
        NumericUpDown udNetwork = new NumericUpDown { Name = "udNetwork", Maximum = 15, Dock = DockStyle.Top };
        NumericUpDown udSubnet = new NumericUpDown { Name = "udSubnet", Maximum = 15, Dock = DockStyle.Top };
        NumericUpDown udAddress = new NumericUpDown { Name = "udAddress", Maximum = byte.MaxValue, Dock = DockStyle.Top };

        public CommLynxInverterForm(CommunicationVariable[] variables, string title)
        {
            Text = title;
            Width = 480; Height = 600;
            Panel names = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            m_names = new TextBox[variables.Length];
            // One text box per variable, 26 pixels apart, so box i always belongs to variables[i].
            for (int i = 0; i < variables.Length; i++)
                names.Controls.Add(m_names[i] = new TextBox { Text = variables[i].Name, Left = 8, Top = 8 + i * 26, Width = 420 });
            // Only the first variable's parameters seed the address controls. With no variables,
            // or parameters of another type, all three stay at 0.
            CommLynxHWAddress address = variables.Length > 0 ? variables[0].CommunicationParameters as CommLynxHWAddress : null;
            if (address != null)
            {
                // The stored network and subnet must lie within 0..15, because NumericUpDown
                // throws ArgumentOutOfRangeException for a Value outside its range.
                udNetwork.Value = address.Network;
                udSubnet.Value = address.Subnet;
                udAddress.Value = address.Address;
            }
            Button btOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            // Docked controls are laid out from the last added back to the first. So each label,
            // added after its up-down, sits above it, and "Network" ends up topmost. The fill
            // panel, added first, takes whatever space is left.
            Controls.Add(names);
            Controls.Add(udAddress);
            Controls.Add(new Label { Text = "Address", Dock = DockStyle.Top });
            Controls.Add(udSubnet);
            Controls.Add(new Label { Text = "Subnet", Dock = DockStyle.Top });
            Controls.Add(udNetwork);
            Controls.Add(new Label { Text = "Network", Dock = DockStyle.Top });
            // By the same rule Cancel, added last, sits at the very bottom with OK just above it.
            Controls.Add(btOK);
            Controls.Add(btCancel);
            AcceptButton = btOK;
            CancelButton = btCancel;
        }

        public void GetControls(CommunicationVariable[] variables)
        {
            // Stops at the shorter array. If more variables are passed than the dialog was built
            // with, the extra names stay unchanged, but the address below is still applied to all
            // of them.
            for (int i = 0; i < variables.Length && i < m_names.Length; i++)
                variables[i].Name = m_names[i].Text;
            CommLynxCommon.SetDeviceVariablesAddresses(variables, (byte)udNetwork.Value, (byte)udSubnet.Value, (byte)udAddress.Value);
        }
    }

    public class UniLynxForm : CommLynxInverterForm
    {
        public UniLynxForm(CommunicationVariable[] variables) : base(variables, "UniLynx") { }
    }

    /// <summary>The TripleLynx tools' dialog; the variables of every tab are listed on one page.</summary>
    public class TripleLynxForm : CommLynxInverterForm
    {
        internal TripleLynxForm(CommunicationVariable[] variables, string title, TripleLynxVisibleTabs tabs) : base(variables, title) { }
    }

    /// <summary>
    /// Asks each address of the given network and subnet for its node information (038's Get Node
    /// Information request) and lists the inverters that answer in dgFoundBoxes, their kind taken
    /// from the product number; the special tool adds the ticked rows.
    /// </summary>
    public class CommLynxSpecialFunctionsForm : Form
    {
        /// <summary>
        /// Internal so the special tool can read the found devices and their ticked rows after OK.
        /// </summary>
        internal GridEX dgFoundBoxes = new GridEX { Dock = DockStyle.Fill };
        NumericUpDown udNetwork = new NumericUpDown { Maximum = 15, Dock = DockStyle.Top };
        NumericUpDown udSubnet = new NumericUpDown { Maximum = 15, Dock = DockStyle.Top };
        /// <summary>
        /// The default scan covers addresses 1 through 10, both inclusive.
        /// </summary>
        NumericUpDown udStartAddress = new NumericUpDown { Maximum = byte.MaxValue, Value = 1, Dock = DockStyle.Top };
        NumericUpDown udEndAddress = new NumericUpDown { Maximum = byte.MaxValue, Value = 10, Dock = DockStyle.Top };
        AlvoTixChannels.ChannelInfo m_channel_info;

        public CommLynxSpecialFunctionsForm(AlvoTixChannels.ChannelInfo channel_info)
        {
            m_channel_info = channel_info;
            Text = "CommLynx inverters";
            Width = 560; Height = 480;
            Button btDetect = new Button { Text = "Detect devices", Dock = DockStyle.Top };
            // Each click runs a whole scan on the UI thread. It then replaces the grid's data
            // source with a fresh list, dropping earlier results.
            btDetect.Click += delegate { dgFoundBoxes.DataSource = DetectDevices(); };
            Button btOK = new Button { Text = "Add devices", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(dgFoundBoxes);
            Controls.Add(btDetect);
            Controls.AddRange(new Control[] { udEndAddress, new Label { Text = "Last address", Dock = DockStyle.Top }, udStartAddress, new Label { Text = "First address", Dock = DockStyle.Top },
                udSubnet, new Label { Text = "Subnet", Dock = DockStyle.Top }, udNetwork, new Label { Text = "Network", Dock = DockStyle.Top } });
            Controls.Add(btOK);
            Controls.Add(btCancel);
            CancelButton = btCancel;
        }

        List<CommLynxDevice> DetectDevices()
        {
            List<CommLynxDevice> found = new List<CommLynxDevice>();
            // Without a client data-update channel no request is sent, and the grid is bound to an
            // empty list.
            IClientDataUpdateChannel channel = m_channel_info.Channel as IClientDataUpdateChannel;
            if (channel == null)
                return found;
            // Driver parameters of another type, or null, fall back to a default
            // CommLynxDriverParams.
            CommLynxLayer layer = new CommLynxLayer(channel, m_channel_info.Driver.DriverParameters as CommLynxDriverParams ?? new CommLynxDriverParams());
            CommLynxErrorKind error;
            try
            {
                // The range is inclusive and the bounds are re-read from the up-downs on each
                // pass. With the defaults 1 and 10, ten requests go out. A first address above the
                // last sends none.
                for (int address = (int)udStartAddress.Value; address <= (int)udEndAddress.Value; address++)
                {
                    layer.BuildGetInformationRequest((byte)udNetwork.Value, (byte)udSubnet.Value, (byte)address);
                    string product_number, serial_number;
                    // The three checks short-circuit in order. An address that does not answer,
                    // answers with a bad frame, or returns unparsable node information is skipped.
                    // error is overwritten each time and not examined.
                    if (!layer.SendCommLynxFrameAndWaitForResponse(out error) || !layer.CheckReplyFrame(out error) || !layer.ParseNodeInformationFrame(out product_number, out serial_number))
                        continue;
                    // The kind comes from the product number's prefix, ignoring case. "TLX…" or
                    // "tlx…" gives TLX, "ULX…" gives ULX, and anything else gives Unknown.
                    CommLynxDeviceType type = product_number.StartsWith("TLX", StringComparison.OrdinalIgnoreCase) ? CommLynxDeviceType.TLX
                        : product_number.StartsWith("ULX", StringComparison.OrdinalIgnoreCase) ? CommLynxDeviceType.ULX : CommLynxDeviceType.Unknown;
                    // Network and subnet are taken from the controls, not from the reply, so every
                    // found device is recorded with the values that were scanned.
                    found.Add(new CommLynxDevice { DeviceType = type, Network = (byte)udNetwork.Value, Subnet = (byte)udSubnet.Value, Address = (byte)address, ProductNumber = product_number, SerialNumber = serial_number });
                }
            }
            finally
            {
                // The channel is closed even if a request throws. The exception then leaves
                // DetectDevices and the click handler.
                channel.Close();
            }
            return found;
        }
    }
}
