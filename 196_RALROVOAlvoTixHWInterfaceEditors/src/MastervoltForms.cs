/*
 * Holds the Mastervolt editing dialogs. An inverter form edits variable names and the shared
 * device id, sub id and serial number, and two subclasses differ from it only in title. A
 * detection form queries the channel's inverters live. After OK, the inverter form's GetControls
 * writes names by index and passes the address to MastervoltCommon.SetDeviceVariablesAddresses.
 * The detection form opens the channel, runs the broadcast and serial-number queries through one
 * MastervoltProtocolLayer, closes the channel on every path, and then binds what it found to
 * dgFoundBoxes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Mastervolt;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Mastervolt
{
    /// <summary>
    /// The inverter tools' dialog (written from their EditVariables): the inverter's address (device
    /// id, sub id, serial number) and a name box per variable; GetControls, called on OK, writes the
    /// names back and stamps the address onto every variable (MastervoltCommon.SetDeviceVariablesAddresses).
    /// </summary>
    public class MastervoltInverterForm : Form
    {
        /// <summary>
        /// The caller's array itself; GetControls changes these objects in place.
        /// </summary>
        CommunicationVariable[] m_variables;
        TextBox[] m_names;
        /// <summary>
        /// The up-down ranges match the ushort and byte casts in GetControls, so those casts cannot
        /// overflow.
        /// </summary>
        NumericUpDown udDeviceId = new NumericUpDown { Name = "udDeviceId", Maximum = ushort.MaxValue, Dock = DockStyle.Top };
        NumericUpDown udSubId = new NumericUpDown { Name = "udSubId", Maximum = byte.MaxValue, Dock = DockStyle.Top };
        TextBox tbSerialNumber = new TextBox { Name = "tbSerialNumber", Dock = DockStyle.Top };

        public MastervoltInverterForm(CommunicationVariable[] variables, string title)
        {
            m_variables = variables;
            Text = title;
            Width = 480; Height = 600;
            Panel names = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            // Parallel to m_variables: box i holds the name of variable i, and GetControls assumes
            // both have the same length.
            m_names = new TextBox[variables.Length];
            for (int i = 0; i < variables.Length; i++)
                names.Controls.Add(m_names[i] = new TextBox { Text = variables[i].Name, Left = 8, Top = 8 + i * 26, Width = 420 });
            // Only the first variable's address fills the fields. With no variables or a
            // non-Mastervolt address they stay 0, 0 and empty.
            MastervoltHWAddress address = variables.Length > 0 ? variables[0].CommunicationParameters as MastervoltHWAddress : null;
            if (address != null)
            {
                udDeviceId.Value = address.DeviceId;
                udSubId.Value = address.SubId;
                tbSerialNumber.Text = address.SerialNumber;
            }
            Button btOK = new Button { Name = "btOK", Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            // Docking lays out the last-added control first. So the Fill panel, added first, gets
            // the leftover space, and each label, added after its field, sits above it.
            Controls.Add(names);
            Controls.Add(tbSerialNumber);
            Controls.Add(new Label { Text = "Serial number", Dock = DockStyle.Top });
            Controls.Add(udSubId);
            Controls.Add(new Label { Text = "Sub id", Dock = DockStyle.Top });
            Controls.Add(udDeviceId);
            Controls.Add(new Label { Text = "Device id", Dock = DockStyle.Top });
            Controls.Add(btOK);
            Controls.Add(btCancel);
            AcceptButton = btOK;
            CancelButton = btCancel;
        }

        public void GetControls()
        {
            for (int i = 0; i < m_variables.Length; i++)
                m_variables[i].Name = m_names[i].Text;
            // The address from the three fields is applied to all variables in one call, after the
            // names are written.
            MastervoltCommon.SetDeviceVariablesAddresses(m_variables, (ushort)udDeviceId.Value, (byte)udSubId.Value, tbSerialNumber.Text);
        }
    }

    /// <summary>
    /// Differs from its base only in the dialog title; the three-phase form below does likewise.
    /// </summary>
    public class Mastervolt_1PhaseForm : MastervoltInverterForm
    {
        public Mastervolt_1PhaseForm(CommunicationVariable[] variables) : base(variables, "Mastervolt QS/XS/XL") { }
    }

    public class Mastervolt_3PhaseForm : MastervoltInverterForm
    {
        public Mastervolt_3PhaseForm(CommunicationVariable[] variables) : base(variables, "Mastervolt TL") { }
    }

    /// <summary>
    /// Finds the inverters on the channel as the driver's serial-number detection does (080's
    /// ProcessDetection: a broadcast, one reply per inverter, then the serial number of its sub ids
    /// 1 and 2) and lists them in dgFoundBoxes; the special tool adds the ticked rows.
    /// </summary>
    public class MastervoltSpecialFunctionsForm : Form
    {
        /// <summary>
        /// Internal so the special tool can read the ticked rows after the dialog closes.
        /// </summary>
        internal GridEX dgFoundBoxes = new GridEX { Dock = DockStyle.Fill };
        AlvoTixChannels.ChannelInfo m_channel_info;

        public MastervoltSpecialFunctionsForm(AlvoTixChannels.ChannelInfo channel_info)
        {
            m_channel_info = channel_info;
            Text = "Mastervolt inverters";
            Width = 560; Height = 420;
            Button btDetect = new Button { Text = "Detect devices", Dock = DockStyle.Top };
            btDetect.Click += delegate { DetectDevices(); };
            Button btOK = new Button { Text = "Add devices", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(dgFoundBoxes);
            Controls.Add(btDetect);
            Controls.Add(btOK);
            Controls.Add(btCancel);
            CancelButton = btCancel;
        }

        void DetectDevices()
        {
            IClientDataUpdateChannel channel = m_channel_info.Channel as IClientDataUpdateChannel;
            MastervoltDriverParameters parameters = m_channel_info.Driver.DriverParameters as MastervoltDriverParameters;
            // Detection needs a channel that is an IClientDataUpdateChannel and Mastervolt driver
            // parameters. Without either, the click does nothing and the grid keeps its rows.
            if (channel == null || parameters == null)
                return;
            List<MastervoltDevice> found = new List<MastervoltDevice>();
            try
            {
                channel.Open();
                MastervoltProtocolLayer protocol = new MastervoltProtocolLayer(channel, parameters);
                // The queries run only when CleanInputBuffer reports success; otherwise found
                // stays empty and the grid is cleared.
                if (protocol.CleanInputBuffer(200, 10))
                {
                    protocol.BuildReadTelegram(0, 0, UInt16.MaxValue, CommandId.QueryAllInverters);
                    protocol.SendRequest();
                    // A short pause before reading gives the inverters time to start replying.
                    System.Threading.Thread.Sleep(50);
                    List<KeyValuePair<ushort, byte>> inverters = new List<KeyValuePair<ushort, byte>>();
                    ushort dev;
                    byte type;
                    // Reads detection replies until one read fails. Each reply's value is shifted
                    // right by four bits before use, e.g. 0x1230 becomes 0x123, and the reply's
                    // type is kept with it.
                    while (protocol.ReceiveAndParseDetectionFrame(out dev, out type))
                        inverters.Add(new KeyValuePair<ushort, byte>((ushort)(dev >> 4), type));
                    // Each inverter is asked for sub ids 1 and 2, and each answered request adds
                    // one row, so an inverter yields zero to two rows.
                    foreach (KeyValuePair<ushort, byte> inverter in inverters)
                        for (byte sub_id = 1; sub_id <= 2; sub_id++)
                        {
                            string serial_number;
                            if (protocol.RequestAndParseSerialNumber(inverter.Key, sub_id, out serial_number))
                                found.Add(new MastervoltDevice(inverter.Key, sub_id, serial_number, inverter.Value));
                        }
                }
            }
            catch (Exception ex)
            {
                // A failure ends detection, but rows found before it are still shown below.
                MessageBox.Show("Detection failed: " + ex.Message, "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs even when Open threw, so the channel is closed on every path.
                channel.Close();
            }
            // Replaces the grid's earlier rows on every run that gets past the early return.
            dgFoundBoxes.DataSource = found;
        }
    }
}
