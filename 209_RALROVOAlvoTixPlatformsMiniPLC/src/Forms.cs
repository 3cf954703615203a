/*
 * Holds the small dialogs of the MiniPLC platform. There is a progress window with a label and a
 * bar, a form for entering a device by address and hardware, and a window showing what a device
 * reports about itself. A message box reports a command's outcome. Each form takes the owner
 * passed to it and is centred on it. The controls that other code reads or updates are internal
 * fields.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Platforms.MiniPLC
{
    /// <summary>Progress of an FTP transfer (FtpUploader shows it over its owner and moves the bar).</summary>
    class ProgressForm : Form
    {
        /// <summary>
        /// The bar is added last, so docking lays it out first along the bottom and the label fills
        /// the space above it.
        /// </summary>
        internal ProgressBar pbProgress = new ProgressBar { Dock = DockStyle.Bottom };
        internal Label lbProgress = new Label { Dock = DockStyle.Fill };

        public ProgressForm(Form owner)
        {
            Owner = owner;
            Text = "JalmeDor AlvoTix";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 60);
            Controls.Add(lbProgress);
            Controls.Add(pbProgress);
        }
    }

    /// <summary>A device entered by hand: its address, hardware (X86, PPC, ARM) and, for a remote station, its UDP and FTP ports.</summary>
    class EnterIPForm : Form
    {
        private TextBox tbIPAddress = new TextBox { Left = 120, Top = 10, Width = 150 };
        /// <summary>
        /// DropDownList allows only the three listed platforms to be chosen, with no typed text.
        /// </summary>
        internal ComboBox cmbPlatform = new ComboBox { Left = 120, Top = 40, Width = 150, DropDownStyle = ComboBoxStyle.DropDownList };
        internal CheckBox chbAddRemoteStation = new CheckBox { Left = 10, Top = 70, Width = 260, Text = "Remote station" };
        /// <summary>
        /// Both port fields start at the default UDP and FTP server ports. They stay disabled until
        /// Remote station is checked, and they keep their values while disabled.
        /// </summary>
        internal NumericUpDown udUdpPort = new NumericUpDown { Left = 120, Top = 100, Maximum = 65535, Value = UDPClient.DefaultUdpServerPort };
        internal NumericUpDown udFtpPort = new NumericUpDown { Left = 120, Top = 130, Maximum = 65535, Value = FtpUploader.DefaultFtpServerPort };

        /// <summary>
        /// Returns the typed text trimmed; nothing here checks that it is a valid address.
        /// </summary>
        public string IPAddress { get { return tbIPAddress.Text.Trim(); } }

        public EnterIPForm(Form owner)
        {
            Owner = owner;
            Text = "Add device";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(290, 200);
            cmbPlatform.Items.AddRange(new object[] { "X86", "PPC", "ARM" });
            // Index 1 preselects PPC.
            cmbPlatform.SelectedIndex = 1;
            // Checking or unchecking Remote station enables or disables both port fields together.
            chbAddRemoteStation.CheckedChanged += delegate { udUdpPort.Enabled = udFtpPort.Enabled = chbAddRemoteStation.Checked; };
            udUdpPort.Enabled = udFtpPort.Enabled = false;
            Button ok = new Button { Text = "OK", Left = 110, Top = 165, DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", Left = 195, Top = 165, DialogResult = DialogResult.Cancel };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] {
                new Label { Text = "IP address", Left = 10, Top = 13 }, tbIPAddress,
                new Label { Text = "Hardware", Left = 10, Top = 43 }, cmbPlatform, chbAddRemoteStation,
                new Label { Text = "UDP port", Left = 10, Top = 103 }, udUdpPort,
                new Label { Text = "FTP port", Left = 10, Top = 133 }, udFtpPort, ok, cancel });
        }
    }

    /// <summary>Advanced servicing of the selected device: what it reports about itself.</summary>
    class AdvancedMiniPLCSettings : Form
    {
        public AdvancedMiniPLCSettings(Form owner, DeviceDescription device)
        {
            Owner = owner;
            Text = "Advanced servicing: " + device.DeviceName;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(400, 360);
            // The grid shows the public properties of device.GeneralInfo, with the help pane
            // hidden.
            Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = device.GeneralInfo, HelpVisible = false });
        }

        /// <summary>The outcome of a transfer, with the transfer's error when there is one.</summary>
        internal static void InformAboutResult(Form owner, bool result, Exception error)
        {
            // On failure the error's message is appended after a blank line when there is one;
            // success never shows it.
            if (result)
                MessageBox.Show(owner, "Command done.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show(owner, "The command failed." + (error != null ? "\r\n\r\n" + error.Message : ""), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
