/*
 * Holds two SMA WebBox dialogs. SunnyDeviceEditorForm edits the names of a WebBox's or plant
 * device's variables. For a plant device it also edits the device key, read from the first
 * variable and written to every SunnyAddress on OK. SunnySpecialFunctionsForm asks the WebBox
 * named by the channel's driver parameters for its devices over HTTP. It binds one row for the box
 * itself plus one per device to dgFoundBoxes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.SunnyWebBox;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.SunnyWebBox
{
    /// <summary>
    /// Edits the names of a WebBox's or a plant device's variables and, for a plant device, the
    /// device key its addresses carry; GetControls, called on OK, writes them back.
    /// </summary>
    public class SunnyDeviceEditorForm : Form
    {
        CommunicationVariable[] m_variables;
        /// <summary>
        /// Parallel to m_variables: GetControls writes box i into variable i.
        /// </summary>
        TextBox[] m_names;
        TextBox tbDeviceKey = new TextBox { Dock = DockStyle.Top };

        public SunnyDeviceEditorForm(CommunicationVariable[] variables, bool plant_device)
        {
            m_variables = variables;
            Text = plant_device ? "SMA device" : "Sunny WebBox";
            Width = 480; Height = 560;
            Panel names = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            m_names = new TextBox[variables.Length];
            for (int i = 0; i < variables.Length; i++)
                names.Controls.Add(m_names[i] = new TextBox { Text = variables[i].Name, Left = 8, Top = 8 + i * 26, Width = 420 });
            Button btOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(names);
            // When plant_device is false, tbDeviceKey is set to null instead, which tells
            // GetControls to skip the key.
            if (plant_device)
            {
                // The key comes from the first variable only. An empty array or a non-Sunny
                // address leaves the box empty.
                SunnyAddress address = variables.Length > 0 ? variables[0].CommunicationParameters as SunnyAddress : null;
                tbDeviceKey.Text = address != null ? address.DeviceKey : "";
                Controls.Add(tbDeviceKey);
                Controls.Add(new Label { Text = "Device key", Dock = DockStyle.Top });
            }
            else tbDeviceKey = null;
            Controls.Add(btOK);
            Controls.Add(btCancel);
            AcceptButton = btOK;
            CancelButton = btCancel;
        }

        public void GetControls()
        {
            for (int i = 0; i < m_variables.Length; i++)
            {
                m_variables[i].Name = m_names[i].Text;
                SunnyAddress address = m_variables[i].CommunicationParameters as SunnyAddress;
                // Every variable with a SunnyAddress gets the same key; others get only their new
                // name.
                if (tbDeviceKey != null && address != null)
                    address.DeviceKey = tbDeviceKey.Text;
            }
        }
    }

    /// <summary>
    /// Asks the channel's WebBox (its driver's host and port) for its devices and lists the WebBox
    /// and each device in dgFoundBoxes; the special tool adds the ticked rows.
    /// </summary>
    public class SunnySpecialFunctionsForm : Form
    {
        /// <summary>
        /// Internal so the special tool can read the ticked rows after the dialog closes.
        /// </summary>
        internal GridEX dgFoundBoxes = new GridEX { Dock = DockStyle.Fill };
        AlvoTixChannels.ChannelInfo m_channel_info;

        public SunnySpecialFunctionsForm(IHWEditorAutomation editor_automation, AlvoTixChannels.ChannelInfo channel_info)
        {
            m_channel_info = channel_info;
            Text = "Sunny WebBox devices";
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
            SunnyDriverParameters parameters = m_channel_info.Driver.DriverParameters as SunnyDriverParameters;
            // Without Sunny driver parameters the click does nothing.
            if (parameters == null)
                return;
            bool web_box_exists;
            // The URL is built from the driver's Host and Port with the path /rpc. web_box_exists
            // reports whether anything answered there.
            ArrayList devices = JsonUtils.GetDevices(String.Format("http://{0}:{1}/rpc", parameters.Host, parameters.Port), out web_box_exists);
            if (!web_box_exists)
            {
                MessageBox.Show("No WebBox answers at " + parameters.Host + ".", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The row built without arguments always comes first and stands for the WebBox itself,
            // so it is listed even when devices is null.
            List<DetectedDevice> found = new List<DetectedDevice> { new DetectedDevice() };
            // Each device is a Hashtable read by its key and name entries; a missing entry gives a
            // null string.
            if (devices != null)
                foreach (Hashtable device in devices)
                    found.Add(new DetectedDevice((string)device["key"], (string)device["name"]));
            // Replaces earlier rows. On the no-answer path above, the grid keeps them.
            dgFoundBoxes.DataSource = found;
        }
    }
}
