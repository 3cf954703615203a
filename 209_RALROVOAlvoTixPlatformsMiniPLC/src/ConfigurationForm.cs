/*
 * Shows a modal dialog that finds controller devices on the network over UDP, lists them beside a
 * property grid, and sends settings or uploads files to the one the user selects. Discovery fills
 * the list with DeviceDescription objects kept in each item's Tag, and selecting an item makes
 * that object the shared current device that the command handlers read. Settings go out through
 * UDPClient calls. Compiled programs, variable tables, LCD menus, web files and the binary
 * messaging and Modbus definitions are built in memory or read from disk and sent with
 * FtpUploader. Device commands first pass CheckUserCommandAccessibility, which makes sure a device
 * is selected before any of its fields are read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using RALROVO.AlvoTix.Platforms.IDEExtension;
using RALROVO.AlvoTix.Platforms.MiniPLC;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using System.Xml;
using RALROVO.AlvoTix.AlarmsRepository.Configuration;
using System.Collections;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.CommServer.Engine;
using System.Xml.Xsl;
using System.Reflection;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;
using RALROVO.AlvoTix.CommServer.SerialChannel;
using RALROVO.AlvoTix.CommServer.Shared.ServerChannel;
using RALROVO.AlvoTix.CommServer.ModbusParser;
using System.Threading;

namespace RALROVO.AlvoTix.Platforms.MiniPLC
{
    /// <summary>
    /// Dialog form that owns the device list and the selected-device state, and routes every button
    /// to a UDP command or an FTP transfer against that device. Its platform-specific text boxes
    /// are read back by GetPlatformParameters when the caller collects the result.
    /// </summary>
    public class ConfigurationForm : Form
    {
        /// <summary>
        /// Device currently selected in lvDevices, or null. It is set by the selection handler and
        /// cleared by DetectDevices. Handlers dereference it only after
        /// CheckUserCommandAccessibility has returned true.
        /// </summary>
        private DeviceDescription m_selected_device;
        /// <summary>
        /// Parameters passed in by the caller. They seed the text boxes, and their
        /// CompiledProjectImage is what the project upload sends. May be null, in which case the
        /// controls keep their designer defaults.
        /// </summary>
        private MiniPLCIDEPlatformParameters m_platform_parameters;
        /// <summary>
        /// Extension used only by the Compile button; a null value makes that button do nothing.
        /// </summary>
        private IDEPlatformExtension m_platform_extension;
        /// <summary>
        /// Devices the user added by IP address. The list is passed to every discovery call, so
        /// these entries survive each re-detection of the list.
        /// </summary>
        private List<DeviceDescription> m_ManuallyAddedDescriptions;
        /// <summary>
        /// Parser manager loaded once for all instances from the ServerParsers folder beside the
        /// executing assembly, and used when Modbus server definitions are loaded.
        /// </summary>
        private static ParsersManipulation mServerChannelParsers;
        /// <summary>
        /// Channel manager loaded once from the ServerChannels folder beside the executing
        /// assembly, and passed with the parsers to LoadServerEngines.
        /// </summary>
        private static ServerChannelsManipulation mServerChannels;

        private IContainer components;
        private Button btOK;
        private Button btDetect;
        private ListView lvDevices;
        private ColumnHeader clSerialNumber;
        private ColumnHeader clIP;
        private ColumnHeader clDHCP;
        private ColumnHeader clIPMask;
        private ColumnHeader clGateway;
        private ColumnHeader clName;
        private PropertyGrid pgProperties;
        private Button btSetNameAndPassw;
        private Button btSetDeviceNameAndTCPPort;
        private Button btReboot;
        private Button btSetWebUsersAndPasswords;
        private GroupBox gbSetters;
        private Button btSetIP;
        private Button btAdvancedServicing;
        private GroupBox gbPlatformSpecific;
        private CheckBox chkGenerateOnlyUsedVariables;
        private Button btFindFile;
        private TextBox tbLCDDefinitionFile;
        private Label label1;
        /// <summary>
        /// A single open-file dialog shared by the LCD, messaging and Modbus pickers; each picker
        /// resets its Title and Filter before showing it.
        /// </summary>
        private OpenFileDialog dgOpen;
        private Button btUploadLCDDefinition;
        private Button btUploadProject;
        private Button btUploadWebDirectory;
        private Button btSelectWebFilesDirectory;
        private TextBox tbWebFilesDirectory;
        private Label label2;
        private FolderBrowserDialog fbWebDirectory;
        private Button btCompile;
        /// <summary>
        /// Image list whose index 1 (OK) and index 2 (exclamation) are used as device state icons,
        /// and whose other indexes decorate the buttons.
        /// </summary>
        private ImageList ilIcons;
        private ColumnHeader clFirmware;
        private ColumnHeader clRTOS;
        private Button btAddDeviceManually;
        private Button btFindMessagingDescription;
        private TextBox tbMessagingFile;
        private Label label3;
        private Button btUploadMessagingDefinition;
        private Button btFindModbusServerSettings;
        private TextBox tbModbusServerFile;
        private Label label4;
        private Button btUploadModbusServerDefinition;
        private Button btRemoveModbusServerDefinition;
        private Button btRemoveMessagingDefinition;
        private Button btRemoveWebFiles;
        private Button btRemoveLCDDefinition;
        /// <summary>
        /// Column showing the hardware platform enum name, with the header text CPU.
        /// </summary>
        private ColumnHeader clShark;

        /// <summary>
        /// Runs once per process, before any instance is created. It appends a directory separator
        /// to the assembly's folder, so the two subfolder paths are formed by plain concatenation.
        /// </summary>
        static ConfigurationForm()
        {
            string app_dir = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar;
            mServerChannelParsers = new ParsersManipulation(app_dir + "ServerParsers");
            mServerChannels = new ServerChannelsManipulation(app_dir + "ServerChannels");
        }

        /// <summary>
        /// Order matters here. InitializeComponent must create the controls before FillControls
        /// writes to them, and the manual device list must exist before DetectDevices passes it to
        /// discovery, or that call would receive null.
        /// </summary>
        public ConfigurationForm(Form owner, IDEPlatformExtension platform_extension, MiniPLCIDEPlatformParameters platform_parameters)
        {
            this.Owner = owner;
            InitializeComponent();
            m_platform_extension = platform_extension;
            m_platform_parameters = platform_parameters;
            FillControls();
            m_ManuallyAddedDescriptions = new List<DeviceDescription>();
            DetectDevices();
        }

        /// <summary>
        /// Copies the stored parameters into the controls. The upload button starts disabled as
        /// "Project not compiled" from the designer and is enabled here only when a compiled image
        /// already exists. With null parameters nothing changes.
        /// </summary>
        private void FillControls()
        {
            if (m_platform_parameters != null)
            {
                chkGenerateOnlyUsedVariables.Checked = m_platform_parameters.GenerateOnlyUsedVariables;
                tbLCDDefinitionFile.Text = m_platform_parameters.LCDDefinitionFileLocation;
                tbMessagingFile.Text = m_platform_parameters.MessagingDefinitionFile;
                tbModbusServerFile.Text = m_platform_parameters.ModbusServerDefinitionFile;
                tbWebFilesDirectory.Text = m_platform_parameters.WebFilesDirectory;

                if (m_platform_parameters.CompiledProjectImage != null)
                {
                    btUploadProject.Text = "Upload compiled program";
                    btUploadProject.Enabled = true;
                }
            }
        }

        private void btDetect_Click(object sender, EventArgs e)
        {
            DetectDevices();
        }

        /// <summary>
        /// Rebuilds the device list from scratch. It drops the selection and clears the grid first,
        /// then asks UDPClient for all devices, including the manually added ones. Any exception is
        /// swallowed, so the list can stay empty or partly filled with no message shown.
        /// </summary>
        private void DetectDevices()
        {
            try
            {
                m_selected_device = null;
                pgProperties.SelectedObject = null;
                lvDevices.Items.Clear();
                using (UDPClient udpClient = new UDPClient())
                {
                    // Discovery result; each entry becomes one row whose sub-items must keep the
                    // column order set in InitializeComponent.
                    List<DeviceDescription> deviceList = udpClient.DetectAllDevices(m_ManuallyAddedDescriptions);
                    foreach (DeviceDescription deviceDescription in deviceList)
                    {
                        ListViewItem item = new ListViewItem(deviceDescription.SerialNumber);
                        // Called with showErrorMessage true, so each incompatible or unreachable
                        // device pops up its own message box while the list is being built.
                        SetStateImageOfCompatibility(deviceDescription, item, false, true);
                        item.SubItems.Add(deviceDescription.DeviceName);
                        item.SubItems.Add(deviceDescription.DHCPEnabled ? "Yes" : "No");
                        item.SubItems.Add(deviceDescription.IPAddress);
                        item.SubItems.Add(deviceDescription.IPMask);
                        item.SubItems.Add(deviceDescription.IPGateway);
                        // Column 6 shows the firmware text from GeneralInfo, or "unknown" when no
                        // general information was received.
                        if (deviceDescription.GeneralInfo != null && deviceDescription.GeneralInfo.SPLCFirmware != null)
                        {
                            item.SubItems.Add(deviceDescription.GeneralInfo.SPLCFirmware);
                        }
                        else
                        {
                            item.SubItems.Add("unknown");
                        }
                        item.SubItems.Add(deviceDescription.RTOS != null ? deviceDescription.RTOS : "");
                        // Enum.GetName gives the enum member name for the CPU column, for example
                        // the member name of MiniPlcHwPlatform.ARM.
                        string hwName = Enum.GetName(typeof(MiniPlcHwPlatform), deviceDescription.HwPlatform);
                        item.SubItems.Add(hwName);
                        // The selection handler reads the description back from Tag, so the row
                        // and the object must stay paired.
                        item.Tag = deviceDescription;

                        lvDevices.Items.Add(item);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Checks the device in three exclusive steps. First, incompatible hardware gives a message
        /// ending with the RTOS text, or "unknown" when that is null or empty. Otherwise, when
        /// GeneralInfo is present, an incompatible firmware asks for an upgrade. Otherwise the
        /// device is treated as unreachable. The icon is set to index 1 (OK) and switched to index
        /// 2 when a message was built. The item may be null when only the message is wanted.
        /// </summary>
        private static void SetStateImageOfCompatibility(DeviceDescription dd, ListViewItem item, bool includeCannotProceedText, bool showErrorMessage)
        {
            string errorMessage = "";
            if (item != null)
            {
                item.StateImageIndex = 1;
            }

            string deviceName = dd.DeviceName != null ? dd.DeviceName : "unknown";
            if (!dd.IsHWCompatible)
            {
                // The optional prefix is used when a command is being refused, so the same text
                // serves both the list refresh and the command checks.
                errorMessage = string.Format("{0}The hardware of the device \"{1}\" is not compatible with current version of the AlvoTix Runtime and other engeneering tools.\r\nCompiled programs will probably not run on this hardware.\r\n\r\nPlease consult this issue with your distributor.\r\n\r\nYour HW version is: ", 
                    includeCannotProceedText? "You cannot proceed with the command. ": "", deviceName);
                if (dd.RTOS == null || dd.RTOS == "")
                {
                    errorMessage += "unknown";
                }
                else
                {
                    errorMessage += dd.RTOS;
                }
            }
            else if (dd.GeneralInfo != null)
            {
                if (!dd.IsFirmwareCompatible)
                {
                    errorMessage = string.Format("{0}The device \"{1}\" needs to be updated. Please go to \"Advanced servicing\" section and upgrade the device.",
                        includeCannotProceedText ? "You cannot proceed with the command. " : "", deviceName);
                }
            }
            else
            {
                // Reached only when the hardware is compatible but no GeneralInfo was ever
                // obtained, so the firmware check cannot run.
                errorMessage = string.Format("The device with specified IP address {0} cannot be reached.\r\n\r\nChange its IP address and network mask so that it's reachable from your computer.", dd.IPAddress);
            }

            if (errorMessage != "")
            {
                if (item != null)
                {
                    item.StateImageIndex = 2;
                }
                if (showErrorMessage)
                {
                    MessageBox.Show(errorMessage, "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Makes the selected row's description the current device. It refreshes the firmware
        /// column (sub-item 6: serial, name, DHCP, IP, mask, gateway, then firmware) and the icon
        /// without popping up messages. When the description's Changed flag is false it reloads the
        /// data from the device. The grid is assigned last, so it shows any freshly loaded
        /// GeneralInfo.
        /// </summary>
        private void lvDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lvDevices.SelectedItems.Count > 0)
            {
                ListViewItem item = lvDevices.SelectedItems[0];
                if (item != null)
                {
                    m_selected_device = item.Tag as DeviceDescription;
                    if (m_selected_device != null)
                    {
                        if (m_selected_device.GeneralInfo != null && m_selected_device.GeneralInfo.SPLCFirmware != null)
                        {
                            lvDevices.SelectedItems[0].SubItems[6].Text = m_selected_device.GeneralInfo.SPLCFirmware;
                        }
                        else
                        {
                            lvDevices.SelectedItems[0].SubItems[6].Text = "unknown";
                        }
                        // Runs before the reload below, so the icon reflects the information held
                        // before this selection's query.
                        SetStateImageOfCompatibility(m_selected_device, item, false, false);
                        // When Changed is true the reload is skipped, so the values currently in
                        // the description are not replaced by the device's own.
                        if (!m_selected_device.Changed)
                        {
                            RetrieveAllParametersFromTheDevice();
                        }
                    }
                }
                pgProperties.SelectedObject = m_selected_device;
            }
            else
            {
                m_selected_device = null;
                pgProperties.SelectedObject = null;
            }
        }

        /// <summary>
        /// Queries the device over UDP on its own server port, addressed by IP and serial number.
        /// On failure it stores an empty GeneralInfo instead of leaving null, so afterwards the
        /// description always has a GeneralInfo object, and it tells the user how to make the
        /// device reachable.
        /// </summary>
        private void RetrieveAllParametersFromTheDevice()
        {
            if (m_selected_device != null)
            {
                using (UDPClient udpClient = new UDPClient(m_selected_device.UdpServerPort))
                {
                    GeneralInfo info = udpClient.GetGeneralInformation(m_selected_device.IPAddress, m_selected_device.SerialNumber);
                    if (info != null)
                    {
                        m_selected_device.GeneralInfo = info;
                    }
                    else
                    {
                        m_selected_device.GeneralInfo = new GeneralInfo();
                        MessageBox.Show("The information cannot be obtained. You must set the IP Address of the device so that it is reachable from your computer.\r\n\r\nIf you already\r\n 1) set the IP address\r\n 2) it's correctly detected\r\n 3) you already tried to reboot the device remotely\r\n\r\n you have to reboot the device manually (disconnect it from the power source).", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }

        /// <summary>
        /// The &amp;&amp; chain runs left to right. The device is checked before its GeneralInfo is
        /// touched, and the user name is cleaned before the password. A "No" answer on either stops
        /// the command. The values are passed by ref, so the replacements stay in the description
        /// and show in the grid.
        /// </summary>
        private void btSetNameAndPassw_Click(object sender, EventArgs e)
        {
            if (CheckUserCommandAccessibility(true) &&
                StringWithoutSpaces("user name", ref m_selected_device.GeneralInfo.RuntimeAccessUserName) &&
                StringWithoutSpaces("password", ref m_selected_device.GeneralInfo.RuntimeUserPassword))
            {
                using (UDPClient udpClient = new UDPClient(m_selected_device.UdpServerPort))
                {
                    // The TCP data access port is sent as currently stored; it is not checked for
                    // spaces because it is not a string.
                    ShowResult(udpClient.SetNamePasswordAndTCPPort(m_selected_device.IPAddress,
                        m_selected_device.SerialNumber,
                        m_selected_device.GeneralInfo.RuntimeAccessUserName,
                        m_selected_device.GeneralInfo.RuntimeUserPassword,
                        m_selected_device.GeneralInfo.TCPDataAccessPort));
                }
            }
        }

        /// <summary>
        /// Shared result box for UDP commands. Success always carries a reminder that the device
        /// must reboot before the change applies.
        /// </summary>
        private void ShowResult(bool command_result)
        {
            if (!command_result)
            {
                MessageBox.Show("The command failed.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show("Command done. It is necessary to reboot the device to take changes into account.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Only the device name is checked for spaces. Language is sent as its ToString text, and
        /// the LCD delay and contrast are sent as stored.
        /// </summary>
        private void btSetDeviceNameAndTCPPort_Click(object sender, EventArgs e)
        {
            // The backing field is passed by ref because a property cannot be passed by ref; the
            // replaced name is then read back through DeviceName.
            if (CheckUserCommandAccessibility(true) && StringWithoutSpaces("device name", ref m_selected_device.m_DeviceName))
            {
                using (UDPClient udpClient = new UDPClient(m_selected_device.UdpServerPort))
                {
                    ShowResult(udpClient.SetDeviceNameAndLanguage(m_selected_device.IPAddress,
                        m_selected_device.SerialNumber,
                        m_selected_device.DeviceName,
                        m_selected_device.Language.ToString(),
                        m_selected_device.LCDDelay,
                        m_selected_device.LCDContrast));
                }
            }
        }

        private static bool StringWithoutSpaces(string what, ref string str)
        {
            if(str.Contains(" "))
            {
                if (MessageBox.Show(string.Format("The {0} contains not allowed (space) character(s). Do you want them to be replaced and the command should proceed? If you choose\"No\" the command will not be executed.", what),
                    "JalmeDor AlvoTix", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                {
                    str = str.Replace(' ', '_');
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reboot skips the compatibility check, so it works on devices that other commands refuse.
        /// </summary>
        private void btReboot_Click(object sender, EventArgs e)
        {
            if (CheckUserCommandAccessibility(false))
            {
                using (UDPClient udpClient = new UDPClient(m_selected_device.UdpServerPort))
                {
                    udpClient.Reboot(m_selected_device.IPAddress, m_selected_device.SerialNumber);
                    // Blocks the UI thread for 2000 ms before re-detecting. DetectDevices then
                    // clears the current selection and the grid.
                    Thread.Sleep(2000);
                    DetectDevices();
                }
            }
        }

        /// <summary>
        /// Gate for device commands. It fails with a message when no device is selected. When
        /// asked, it also fails on incompatible firmware or hardware, showing the same text as the
        /// list icon with the "cannot proceed" prefix. It also fails when the IP text equals the
        /// literal "not configured". Only a true result lets callers dereference m_selected_device.
        /// </summary>
        private bool CheckUserCommandAccessibility(bool checkCompatibility)
        {
            if (m_selected_device != null)
            {
                if (checkCompatibility)
                {
                    if (!m_selected_device.IsFirmwareCompatible || !m_selected_device.IsHWCompatible)
                    {
                        // No list item is passed, so only the message is shown and the row icon is
                        // left as it is.
                        SetStateImageOfCompatibility(m_selected_device, null, true, true);
                        return false;
                    }
                }

                if (m_selected_device.IPAddress == "not configured")
                {
                    MessageBox.Show("IP address of the device is not configured.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                return true;
            }
            else
            {
                MessageBox.Show("You must select a device to proceed with the command.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }

        /// <summary>
        /// Only the read user and its password are checked for spaces. The write user, its password
        /// and the TCP/IP memory, connection and timeout values are sent unchanged.
        /// </summary>
        private void btSetWebUsersAndPasswords_Click(object sender, EventArgs e)
        {
            if (CheckUserCommandAccessibility(true) &&
                StringWithoutSpaces("web user name", ref m_selected_device.GeneralInfo.WebReadUser) &&
                StringWithoutSpaces("web password", ref m_selected_device.GeneralInfo.WebReadUserPassword))
            {
                using (UDPClient udpClient = new UDPClient(m_selected_device.UdpServerPort))
                {
                    ShowResult(udpClient.SetWebUserNamesAndPasswords(m_selected_device.IPAddress, m_selected_device.SerialNumber,
                        m_selected_device.GeneralInfo.WebReadUser,
                        m_selected_device.GeneralInfo.WebReadUserPassword,
                        m_selected_device.GeneralInfo.WebWriteUser,
                        m_selected_device.GeneralInfo.WebWriteUserPassword,
                        m_selected_device.GeneralInfo.TCPIPMem,
                        m_selected_device.GeneralInfo.Connections,
                        m_selected_device.GeneralInfo.Timeout));
                }
            }
        }

        /// <summary>
        /// Skips the compatibility check so a device can be readdressed before anything else works.
        /// It is refused when the connection goes through a manually entered IP in a different
        /// range.
        /// </summary>
        private void btSetIP_Click(object sender, EventArgs e)
        {
            if (CheckUserCommandAccessibility(false))
            {
                if (m_selected_device.DifferentIpRanges)
                {
                    MessageBox.Show("You cannot set IP address because you are connected through manually entered IP\r\nand the local address and the address used for the connection do not match.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                using (UDPClient udpClient = new UDPClient(m_selected_device.UdpServerPort))
                {
                    // The address change is sent by serial number together with the new DHCP flag,
                    // address, mask and gateway held in the description.
                    if (udpClient.SetIPAddress(m_selected_device.SerialNumber,
                        m_selected_device.DHCPEnabled, m_selected_device.IPAddress,
                        m_selected_device.IPMask, m_selected_device.IPGateway))
                    {
                        // DNS servers are sent only after the address change succeeded, to the new
                        // IP. The result of this call is not checked.
                        udpClient.SetExtendedNetworkProperties(m_selected_device.IPAddress, m_selected_device.SerialNumber,
                            m_selected_device.GeneralInfo.ExtendedNetProperties.Dns1Ip,
                            m_selected_device.GeneralInfo.ExtendedNetProperties.Dns2Ip);
                        // Waits 2000 ms on the UI thread and then rediscovers, because the
                        // device's address may have changed. A failed SetIPAddress shows no
                        // message and leaves the list as it was.
                        Thread.Sleep(2000);
                        DetectDevices();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the servicing dialog modally for the current device. Compatibility is not
        /// required, since this dialog is where an incompatible firmware is upgraded.
        /// </summary>
        private void btAdvancedServicing_Click(object sender, EventArgs e)
        {
            if (CheckUserCommandAccessibility(false))
            {
                using (AdvancedMiniPLCSettings advSettings = new AdvancedMiniPLCSettings(this, m_selected_device))
                {
                    advSettings.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Builds a new parameter object from the current control values. It reads the controls, so
        /// it must be called before the form is disposed.
        /// </summary>
        internal IIDEPlatformExtensionParameters GetPlatformParameters()
        {
            return new MiniPLCIDEPlatformParameters(chkGenerateOnlyUsedVariables.Checked, tbLCDDefinitionFile.Text, tbWebFilesDirectory.Text, tbMessagingFile.Text, tbModbusServerFile.Text);
        }

        /// <summary>
        /// Sets the LCD menu title and filter on the shared dialog and copies the chosen path into
        /// the text box only on OK.
        /// </summary>
        private void btFindFile_Click(object sender, EventArgs e)
        {
            dgOpen.Title = "LCD menu definition file";
            dgOpen.Filter = "LCD definition files (*.lcdmenu)|*.lcdmenu|All files (*.*)|*.*";
            if (dgOpen.ShowDialog() == DialogResult.OK)
            {
                tbLCDDefinitionFile.Text = dgOpen.FileName;
            }
        }

        /// <summary>
        /// Sends the menu configuration found in the .lcdmenu XML to the device as lcd.cfg. Any
        /// exception in loading, parsing or uploading ends in the catch below, which reports a
        /// format problem. A missing file or a missing or oversized section gets its own message.
        /// </summary>
        private void btUploadLCDDefinition_Click(object sender, EventArgs e)
        {
            if (CheckUserCommandAccessibility(true))
            {
                try
                {
                    if (File.Exists(tbLCDDefinitionFile.Text))
                    {
                        string cmd_cfg = null;
                        XmlDocument doc = new XmlDocument();
                        // With a null resolver, XmlDocument does not fetch external DTDs or
                        // entities while loading.
                        doc.XmlResolver = null;
                        doc.Load(tbLCDDefinitionFile.Text);

                        // Only direct children of the root named menu-cfg are searched, and only
                        // their CDATA children count; when there are several, the last one wins.
                        foreach (XmlNode item in doc.DocumentElement.ChildNodes)
                        {
                            if (item.LocalName == "menu-cfg")
                            {
                                foreach (XmlNode cfg in item.ChildNodes)
                                {
                                    if (cfg.NodeType == XmlNodeType.CDATA)
                                    {
                                        cmd_cfg = cfg.Value;
                                    }
                                }
                            }
                        }

                        // The text must exist and be under 50000 characters. A section of exactly
                        // 50000 characters is already rejected.
                        if(cmd_cfg != null && cmd_cfg.Length < 50000)
                        {
                            try
                            {
                                // The form is disabled during the transfer. The finally block
                                // re-enables it through MakeVisible even when the upload throws.
                                Enabled = false;
                                using (MemoryStream fs = new MemoryStream())
                                {
                                    byte[] buffer = new byte[1];
                                    // Writes one byte per character, keeping only the low 8 bits
                                    // of each UTF-16 char. For example, 'A' (0x41) becomes byte
                                    // 0x41.
                                    for (int i = 0; i < cmd_cfg.Length; i++)
                                    {
                                        buffer[0] = (byte)cmd_cfg[i];
                                        fs.Write(buffer, 0, 1);
                                    }
                                    fs.Position = 0;

                                    string user_name;
                                    string password;
                                    string server_url = string.Format("ftp://{0}:{1}", m_selected_device.IPAddress,
                                        m_selected_device.FtpServerPort);
                                    // Credentials are looked up for this FTP URL before the
                                    // uploader is built; the same pattern is repeated for every
                                    // FTP transfer in this form.
                                    FtpUploader.DetectUserNameAndPassword(server_url, out user_name, out password,
                                        m_selected_device.DifferentIpRanges);
                                    using (FtpUploader ftpUploader = new FtpUploader(this, server_url,
                                        user_name, password, m_selected_device.DifferentIpRanges))
                                    {
                                        // The upload must finish within one minute from now (UTC).
                                        // InformAboutResult shows the outcome and the uploader's
                                        // last transfer error.
                                        AdvancedMiniPLCSettings.InformAboutResult(this, ftpUploader.UploadFromStream(fs, "lcd.cfg",
                            m_selected_device.GetRemotePath(),
                            DateTime.UtcNow + TimeSpan.FromMinutes(1), "Uploading LCD definition file..."),
                                            ftpUploader.LastTransferError);
                                    }
                                }
                            }
                            finally
                            {
                                MakeVisible();
                            }
                        }
                        else
                        {
                            MessageBox.Show(string.Format("The information in the .lcdmenu file is missing. Please make sure that you saved the file with JalmeDor HMI Editor - version later than 0.9.7.120.", tbLCDDefinitionFile.Text), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    else
                    {
                        MessageBox.Show(string.Format("The LCD definition file {0} does not exist.", tbLCDDefinitionFile.Text), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                catch
                {
                    MessageBox.Show(string.Format("The format of the file is invalid. Be sure you selected a .lcdmenu file stored by the JalmeDor HMI Editor.", tbLCDDefinitionFile.Text), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Undoes the Enabled = false set before a transfer and brings the form back in front of
        /// the progress UI.
        /// </summary>
        private void MakeVisible()
        {
            this.Enabled = true;
            BringToFront();
            Activate();
        }

        private bool CheckFileLength(string file_name, int max_len)
        {
            FileInfo fi = new FileInfo(file_name);
            if (fi.Length > max_len)
            {
                MessageBox.Show(string.Format("The file {0} is too bog and cannot be uploaded to the device.", file_name), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Replaces the program on the device. It needs compatibility, a compiled image in
        /// m_platform_parameters and the user's confirmation. The form is disabled for the whole
        /// sequence and restored in finally.
        /// </summary>
        private void btUploadProject_Click(object sender, EventArgs e)
        {
            if (CheckUserCommandAccessibility(true))
            {
                if(m_platform_parameters != null && m_platform_parameters.CompiledProjectImage != null)
                {
                    if(MessageBox.Show(string.Format("Are you sure you want to upload compiled project to the device\n\n{0} ({1})?\n\nNote that the old project will be overwritten.", m_selected_device.DeviceName, m_selected_device.IPAddress),
                    "Upload confirmation",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        try
                        {
                            // The remote path is computed once and used for the deletes and the
                            // final program upload; the variable files compute it again inside
                            // UploadVariablesDefinition.
                            string remote_path = m_selected_device.GetRemotePath();

                            Enabled = false;

                            string user_name;
                            string password;
                            string server_url = string.Format("ftp://{0}:{1}", m_selected_device.IPAddress,
                                m_selected_device.FtpServerPort);
                            FtpUploader.DetectUserNameAndPassword(server_url, out user_name, out password, m_selected_device.DifferentIpRanges);
                            using (FtpUploader ftpUploader = new FtpUploader(this, server_url,
                                user_name, password, m_selected_device.DifferentIpRanges))
                            {
                                // The stream wraps the compiled image bytes held in the parameters
                                // object.
                                using (MemoryStream fs = new MemoryStream(m_platform_parameters.CompiledProjectImage))
                                {
                                    fs.Position = 0;
                                    // Upload sequence: delete ALVOTIX.VAR, delete ALVOTIX.PRG,
                                    // upload the four variable files, and upload ALVOTIX.PRG last.
                                    // Each step runs only when the previous one succeeded, and a
                                    // single result is reported at the end.
                                    bool result = ftpUploader.DeleteFile(remote_path, "ALVOTIX.VAR", "Deleting the old project...");
                                    if (result)
                                    {
                                        result = ftpUploader.DeleteFile(remote_path, "ALVOTIX.PRG", "Deleting the old project...");
                                        if (result)
                                        {
                                            result = UploadVariablesDefinitions(ftpUploader);
                                            if (result)
                                            {
                                                // The program file gets the longest deadline, four
                                                // minutes. A failure in any earlier step leaves the
                                                // old .VAR and .PRG files already deleted.
                                                result = ftpUploader.UploadFromStream(fs, "ALVOTIX.PRG",
                                                remote_path,
                                                DateTime.UtcNow + TimeSpan.FromMinutes(4), "Uploading the AlvoTix program...");
                                            }
                                        }
                                    }
                                    // A single report covers the whole chain, using the last
                                    // transfer error of the one uploader.
                                    AdvancedMiniPLCSettings.InformAboutResult(this, result, ftpUploader.LastTransferError);
                                }
                            }
                        }
                        finally
                        {
                            MakeVisible();
                        }
                    }
                }
                else
                {
                    MessageBox.Show("The generated code is not valid. You cannot upload the project to the device.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
           }
        }

        /// <summary>
        /// Serializes the variable list for one selection into memory through Send and rewinds the
        /// stream. It then uploads the stream under file_name to the device's remote path, with a
        /// deadline of now plus timeout.
        /// </summary>
        private bool UploadVariablesDefinition(FtpUploader ftp_uploader, VariableSelection selection, string file_name, TimeSpan timeout, string description)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    VariableDescriptionList list_of_variables = m_platform_parameters.GetVariablesDescriptionList(selection);
                    list_of_variables.Send(bw);
                    ms.Position = 0;
                    if (list_of_variables != null)
                    {
                        return ftp_uploader.UploadFromStream(ms, file_name,
                                m_selected_device.GetRemotePath(),
                                DateTime.UtcNow + timeout, description);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uploads the four variable tables in a fixed order: OPCVariables to .VALR in 1 min,
        /// AllVariables to .VALL in 2 min, OPC to .VOPC in 1.5 min, and Used to .VUSE in 2 min. The
        /// &amp;&amp; chain stops at the first failure, so the later files are not sent.
        /// </summary>
        private bool UploadVariablesDefinitions(FtpUploader ftp_uploader)
        {
            if(UploadVariablesDefinition(ftp_uploader, VariableSelection.OPCVariables, "ALVOTIX.VALR", TimeSpan.FromMinutes(1), "Uploading variables definition 1/4...") &&
            UploadVariablesDefinition(ftp_uploader, VariableSelection.AllVariables, "ALVOTIX.VALL", TimeSpan.FromMinutes(2), "Uploading variables definition 2/4...") &&
            UploadVariablesDefinition(ftp_uploader, VariableSelection.OPC, "ALVOTIX.VOPC", TimeSpan.FromMinutes(1.5), "Uploading variables definition 3/4...") &&
            UploadVariablesDefinition(ftp_uploader, VariableSelection.Used, "ALVOTIX.VUSE", TimeSpan.FromMinutes(2), "Uploading variables definition 4/4..."))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts the folder browser at the current text when there is one, and writes the chosen
        /// folder back only on OK.
        /// </summary>
        private void btSelectWebFilesDirectory_Click(object sender, EventArgs e)
        {
            if (tbWebFilesDirectory.Text != null)
            {
                fbWebDirectory.SelectedPath = tbWebFilesDirectory.Text;
            }
            if (this.fbWebDirectory.ShowDialog() == DialogResult.OK)
            {
                tbWebFilesDirectory.Text = fbWebDirectory.SelectedPath;
            }
        }

        /// <summary>
        /// Checks the local folder first. Then it clears the device's web directory over UDP, and
        /// only when that reports success does it upload the files. A failed clear ends the command
        /// with no message.
        /// </summary>
        private void btUploadWebDirectory_Click(object sender, EventArgs e)
        {
            if (CheckUserCommandAccessibility(true) && CheckDirectory(true))
            {
                using (UDPClient udpClient = new UDPClient(m_selected_device.UdpServerPort))
                {
                    bool detected_cleared = udpClient.ClearWebDirectory(m_selected_device.IPAddress, m_selected_device.SerialNumber);

                    if (detected_cleared)
                    {
                        try
                        {
                            Enabled = false;
                            ShowResult(UploadWebFiles());
                        }
                        finally
                        {
                            MakeVisible();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads in two passes. The top-level files go to /A:/WEB/, then the files of the images
        /// subfolder go to /A:/WEB/IMAGES/; a missing images folder gives an empty second pass.
        /// Each file uses a fresh uploader with a two-minute deadline. The method returns false at
        /// the first failed file or on any exception, and true when every file was sent.
        /// </summary>
        private bool UploadWebFiles()
        {
            try
            {
                string user_name;
                string password;
                string server_url = string.Format("ftp://{0}:{1}", m_selected_device.IPAddress,
                    m_selected_device.FtpServerPort);
                FtpUploader.DetectUserNameAndPassword(server_url, out user_name, out password, m_selected_device.DifferentIpRanges);

                // Two passes: index 0 is the folder root, index 1 is its images subfolder.
                for (int index = 0; index < 2; index++)
                {
                    string[] files;
                    string remote_directory;
                    if (index == 0)
                    {
                        files = Directory.GetFiles(tbWebFilesDirectory.Text);
                        remote_directory = "/A:/WEB/";
                    }
                    else
                    {
                        string imagesDir = tbWebFilesDirectory.Text + Path.DirectorySeparatorChar + "images";
                        files = Directory.Exists(imagesDir) ? Directory.GetFiles(imagesDir) : new string[0];
                        remote_directory = "/A:/WEB/IMAGES/";
                    }

                    foreach (string file in files)
                    {
                        // The local file is opened read-only and closed after its upload, before
                        // the next file is opened.
                        using (FileStream fs = new FileStream(file,
                            FileMode.Open, FileAccess.Read))
                        {
                            using (FtpUploader ftpUploader = new FtpUploader(this, server_url,
                                    user_name, password, m_selected_device.DifferentIpRanges))
                            {
                                try
                                {
                                    // Enabled is switched off and back on around each file, so the
                                    // form is briefly re-enabled between files.
                                    Enabled = false;
                                    if (!ftpUploader.UploadFromStream(fs, Path.GetFileName(file),
                            remote_directory,
                            DateTime.UtcNow + TimeSpan.FromMinutes(2), "Uploading web files: " + Path.GetFileName(file)))
                                    {

                                        return false;
                                    }
                                }
                                finally
                                {
                                    MakeVisible();
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the web folder before an upload. The folder must exist. Files with unexpected
        /// names are listed and need a confirmation whose default answer is No. The top folder and
        /// the images folder together must fit the size limit. Errors while reading the images
        /// folder for the name check are ignored.
        /// </summary>
        private bool CheckDirectory(bool checkImagesDir)
        {
            if(!Directory.Exists(tbWebFilesDirectory.Text))
            {
                MessageBox.Show("Selected directory for web files does not exist.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            string[] files = Directory.GetFiles(tbWebFilesDirectory.Text);
            List<string> wrongFiles = CheckFiles(files);

            if (checkImagesDir)
            {
                try
                {
                    string[] files2 = Directory.GetFiles(tbWebFilesDirectory.Text + Path.DirectorySeparatorChar + "images");
                    wrongFiles.AddRange(CheckFiles(files2));
                }
                catch
                {
                }
            }
            // The list is joined with CRLF after each name and shown in the question; answering No
            // cancels the upload.
            if(wrongFiles.Count > 0)
            {
                string par = "";
                foreach (string file in wrongFiles)
                {
                    par += file + "\r\n";
                }

                if (MessageBox.Show("The directory contains suspicious or unexpected files. Are you sure you want to continue with the upload?\r\n\r\nThe suspicious files are:\r\n" + par, "JalmeDor AlvoTix", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                {
                    return false;
                }
            }

            string imagesDir = tbWebFilesDirectory.Text + Path.DirectorySeparatorChar + "images";
            // The size check always counts the images folder when it exists, whatever
            // checkImagesDir says.
            if (!CheckFilesLength(files, Directory.Exists(imagesDir) ? Directory.GetFiles(imagesDir) : new string[0]))
            {
                MessageBox.Show("Files occupy too much space and do not fit on the target device. Try to use smaller images or less detailed schemas.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes only when the combined size is under 3000000 bytes. For example, 2,000,000 bytes
        /// in the root plus 1,200,000 bytes in images makes 3,200,000, and the upload is refused.
        /// </summary>
        private bool CheckFilesLength(string[] files, string[] images)
        {
            long totalLength = GetFilesLength(files);
            totalLength += GetFilesLength(images);

            return totalLength < 3000000 ? true : false;
        }

        /// <summary>
        /// Sums FileInfo.Length over the given paths; an empty array gives 0.
        /// </summary>
        private long GetFilesLength(string[] files)
        {
            long length = 0;
            foreach (string file in files)
            {
                FileInfo fi = new FileInfo(file);
                length += fi.Length;
            }
            return length;
        }

        /// <summary>
        /// Returns the file names that look wrong: any name containing a space, and any extension
        /// outside the accepted list. The extension check is case-insensitive. A name is listed
        /// once. For example, "my pic.bmp" is added for the space and then not again for .bmp,
        /// "logo.PNG" passes, and "notes.txt" is listed.
        /// </summary>
        private List<string> CheckFiles(string[] files)
        {
            List<string> result = new List<string>();
            foreach (string file in files)
            {
                string extension = Path.GetExtension(file);
                if(Path.GetFileName(file).Contains(" "))
                {
                    result.Add(Path.GetFileName(file));
                }
                // The listed extensions are accepted; the default branch flags all others,
                // including files with no extension.
                switch (extension.ToLower())
                {
                    case ".gif":
                        break;
                    case ".jpg":
                        break;
                    case ".png":
                        break;
                    case ".js":
                        break;
                    case ".htm":
                        break;
                    case ".html":
                        break;
                    case ".svg":
                        break;
                    case ".svgz":
                        break;
                    case ".css":
                        break;
                    case ".config":
                        break;
                    default:
                        if(!result.Contains(Path.GetFileName(file)))
                        {
                            result.Add(Path.GetFileName(file));
                        }
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Asks the IDE extension to compile and switches the upload button to match the result. On
        /// failure it disables the button and points the user back to the editor.
        /// </summary>
        private void btCompile_Click(object sender, EventArgs e)
        {
            if (m_platform_extension != null)
            {
                if (m_platform_extension.CompileProject())
                {
                    btUploadProject.Text = "Upload compiled program";
                    btUploadProject.Enabled = true;
                }
                else
                {
                    btUploadProject.Text = "Project not compiled";
                    btUploadProject.Enabled = false;
                    MessageBox.Show("Cannot compile the project. Return to the editor and fix the problems.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Adds a device by IP address from the entry form. The platform list index maps 0 to X86,
        /// 1 to PPC, 2 to ARM, and anything else to PPC. A remote station uses the entered UDP
        /// port; otherwise port 8001 is used.
        /// </summary>
        private void btAddDeviceManually_Click(object sender, EventArgs e)
        {
            using (EnterIPForm innerForm = new EnterIPForm(this))
            {
                if (innerForm.ShowDialog() == DialogResult.OK)
                {
                    string ipAddress = innerForm.IPAddress;
                    MiniPlcHwPlatform hwPlatform;
                    switch (innerForm.cmbPlatform.SelectedIndex)
                    {
                        case 0:
                            hwPlatform = MiniPlcHwPlatform.X86;
                            break;
                        case 1:
                            hwPlatform = MiniPlcHwPlatform.PPC;
                            break;
                        case 2:
                            hwPlatform = MiniPlcHwPlatform.ARM;
                            break;
                        default:
                            hwPlatform = MiniPlcHwPlatform.PPC;
                            break;
                    }
                    bool remoteStation = innerForm.chbAddRemoteStation.Checked;
                    int udpPort = remoteStation ? (int)innerForm.udUdpPort.Value : 8001;
                    using (UDPClient client = new UDPClient(udpPort))
                    {
                        bool alreadyAdded = false;
                        // The manual list is passed in so the client can report, through
                        // alreadyAdded, that this address is already known.
                        DeviceDescription device = client.GetDeviceDescriptionManually(ipAddress, hwPlatform, m_ManuallyAddedDescriptions, out alreadyAdded);
                        if (device != null)
                        {
                            // For a remote station, the entered UDP and FTP ports replace the
                            // detected ones, and the gateway, mask and DNS fields are shown as
                            // "---".
                            if (remoteStation)
                            {
                                device.UdpServerPort = udpPort;
                                device.FtpServerPort = (int)innerForm.udFtpPort.Value;
                                device.IPGateway = "---";
                                device.IPMask = "---";
                                device.Dns1 = "---";
                                device.Dns2 = "---";
                            }
                            if (alreadyAdded)
                            {
                                MessageBox.Show(this, string.Format("Device \"{0}\" with IP {1}:{2} has been already added.", device.DeviceName, ipAddress, device.UdpServerPort), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                // The device is kept in the manual list and the list is rebuilt,
                                // so it appears alongside the devices found by broadcast.
                                m_ManuallyAddedDescriptions.Add(device);
                                DetectDevices();
                            }
                        }
                        else
                        {
                            MessageBox.Show(this, string.Format("No reachable device at:  {0}:{1}", ipAddress, udpPort), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the messaging title and filter on the shared dialog and copies the chosen path only
        /// on OK.
        /// </summary>
        private void btFindMessagingDescription_Click(object sender, EventArgs e)
        {
            dgOpen.Title = "Messaging definition";
            dgOpen.Filter = "Messaging definition files (*.config)|*.config|All files (*.*)|*.*";
            if (dgOpen.ShowDialog() == DialogResult.OK)
            {
                tbMessagingFile.Text = dgOpen.FileName;
            }
        }

        /// <summary>
        /// Loads the messaging XML, serializes it with ExportReactionConfiguration into memory and
        /// uploads it as the .MSG file with a one-minute deadline. Errors from loading, export or
        /// transfer all end in the generic error message. The form is not disabled here, but
        /// MakeVisible still runs in finally.
        /// </summary>
        private void btUploadMessagingDefinition_Click(object sender, EventArgs e)
        {
            if (CheckUserCommandAccessibility(true))
            {
                try
                {
                    if (File.Exists(tbMessagingFile.Text))
                    {
                        ReactionConfiguration msgConfig = ReactionConfiguration.LoadFromXML(tbMessagingFile.Text, null, true);
                        try
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                using (BinaryWriter bw = new BinaryWriter(ms))
                                {
                                    ExportReactionConfiguration(msgConfig, bw);
                                    ms.Position = 0;
                                    string user_name;
                                    string password;
                                    string server_url = string.Format("ftp://{0}:{1}", m_selected_device.IPAddress,
                                        m_selected_device.FtpServerPort);
                                    FtpUploader.DetectUserNameAndPassword(server_url, out user_name, out password, m_selected_device.DifferentIpRanges);
                                    using (FtpUploader ftpUploader = new FtpUploader(this, server_url,
                                        user_name, password, m_selected_device.DifferentIpRanges))
                                    {
                                        AdvancedMiniPLCSettings.InformAboutResult(this, ftpUploader.UploadFromStream(ms, "ALVOTIX.MSG",
                            m_selected_device.GetRemotePath(),
                            DateTime.UtcNow + TimeSpan.FromMinutes(1), "Uploading messaging definition file..."),
                                            ftpUploader.LastTransferError);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            MakeVisible();
                        }
                    }
                    else
                    {
                        MessageBox.Show(string.Format("The messaging definition file {0} does not exist.", tbMessagingFile.Text), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                catch
                {
                    MessageBox.Show("There was an error during processing of the messaging definition file.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Writes the messaging file in a fixed order: raw ASCII header bytes, short version 3,
        /// then the GSM rights, the mail server block, the GSM modem block, the reactions and the
        /// user texts. Counts are written as ints before each list. Texts shown to users go through
        /// RemoveDiacriticalMarks first. The field order is the file layout, so any reordering
        /// changes the bytes the device receives.
        /// </summary>
        private void ExportReactionConfiguration(ReactionConfiguration msgConfig, BinaryWriter bw)
        {
            // header
            bw.Write(System.Text.Encoding.ASCII.GetBytes("MiniPLC messaging configuration file"));
            // version
            bw.Write((short)3);

            // gsm users
            bw.Write(msgConfig.CommonGsmModemSettings.Rights.Count);
            // Each GSM right is written as a phone number string followed by its rights value cast
            // to short.
            foreach (GSMRight right in msgConfig.CommonGsmModemSettings.Rights)
            {
                MiniPLCCodeGenerator.SaveString(bw, right.Number);
                bw.Write((short)right.Rights);
            }

            // Mail server name, then the fixed port value 25 as a short, then the authentication
            // user and password.
            MiniPLCCodeGenerator.SaveString(bw, msgConfig.CommonMailServerSettings.Server);
            // port
            bw.Write((short)25);
            MiniPLCCodeGenerator.SaveString(bw, msgConfig.CommonMailServerSettings.AuthenticationUser);
            MiniPLCCodeGenerator.SaveString(bw, msgConfig.CommonMailServerSettings.AuthenticationPassword);

            // Modem settings: COM port as short, baud rate, PIN string and the modem kind value.
            bw.Write((short)msgConfig.CommonGsmModemSettings.ComPort);
            bw.Write(msgConfig.CommonGsmModemSettings.BaudRate);
            MiniPLCCodeGenerator.SaveString(bw, msgConfig.CommonGsmModemSettings.Pin);
            bw.Write(msgConfig.CommonGsmModemSettings.ModemKindShort);

            bw.Write(msgConfig.Items.Count);
            // Each reaction is written as its connection ID, the 16-byte GUID of its variable,
            // then the mail block and the SMS block, in that order.
            foreach (ReactionDefinition reaction in msgConfig.Items)
            {
                MiniPLCCodeGenerator.SaveString(bw, reaction.ConnectionID);
                bw.Write(reaction.Variable.AccessGUID.ToByteArray());

                ExportMailSettings(bw, msgConfig, reaction);
                ExportSmsSettings(bw, msgConfig, reaction);
            }

            bw.Write(msgConfig.MessagingUserTexts.Count);
            // For each user text: the keyword, then its parts (int type, text, C# format, C++
            // format), then its variables. Each variable is written as connection name, 16-byte
            // GUID, int representation and its state mappings.
            foreach (DictionaryEntry entry in msgConfig.MessagingUserTexts)
            {
                UserText ut = entry.Value as UserText;
                if (ut != null)
                {
                    MiniPLCCodeGenerator.SaveString(bw, SMSSettings.RemoveDiacriticalMarks(ut.Keyword));
                    bw.Write(ut.TextParts.Count);
                    foreach (UserTextPart utp in ut.TextParts)
                    {
                        bw.Write((int)utp.TextPartType);
                        MiniPLCCodeGenerator.SaveString(bw, SMSSettings.RemoveDiacriticalMarks(utp.Text));
                        MiniPLCCodeGenerator.SaveString(bw, utp.CSFormattingString);
                        MiniPLCCodeGenerator.SaveString(bw, utp.CPPFormattingString);
                    }
                    bw.Write(ut.Variables.Count);
                    foreach (VariableDefinition vd in ut.Variables)
                    {
                        MiniPLCCodeGenerator.SaveString(bw, vd.ConnectionName);

                        // Save Variable GUID

                        bw.Write(vd.GUID.ToByteArray());

                        bw.Write((int)vd.Representation);

                        // number of state mappings
                        bw.Write(vd.StateMappings.Count);
                        // Each state mapping is written as its text without diacritical marks,
                        // then its value.
                        foreach (VariableDefinition.StateMask m in vd.StateMappings)
                        {
                            MiniPLCCodeGenerator.SaveString(bw, SMSSettings.RemoveDiacriticalMarks(m.Text));
                            bw.Write(m.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the mode as an int. Common mode then writes the shared SMS settings and
        /// Individual mode writes the reaction's own. For any other mode only the int is written,
        /// so the reader must use the mode to know whether a block follows.
        /// </summary>
        private void ExportSmsSettings(BinaryWriter bw, ReactionConfiguration config, ReactionDefinition reaction)
        {
            bw.Write((int)reaction.SMSSettings.Mode);

            if (reaction.SMSSettings.Mode == UsedSettings.Common)
            {
                ExportSmsSettings(bw, config.CommonSMSSettings);
            }
            else if (reaction.SMSSettings.Mode == UsedSettings.Individual)
            {
                ExportSmsSettings(bw, reaction.SMSSettings);
            }
        }

        /// <summary>
        /// SMS block: the number as stored, then the text with diacritical marks removed.
        /// </summary>
        private void ExportSmsSettings(BinaryWriter bw, SMSSettings smsSettings)
        {
            MiniPLCCodeGenerator.SaveString(bw, smsSettings.Number);
            MiniPLCCodeGenerator.SaveString(bw, SMSSettings.RemoveDiacriticalMarks(smsSettings.Text));
        }

        /// <summary>
        /// Same pattern as the SMS variant: an int mode, then the common or the individual mail
        /// block, or nothing for other modes.
        /// </summary>
        private void ExportMailSettings(BinaryWriter bw, ReactionConfiguration config, ReactionDefinition reaction)
        {
            bw.Write((int)reaction.MailSettings.Mode);

            if (reaction.MailSettings.Mode == UsedSettings.Common)
            {
                ExportMailSettings(bw, config.CommonMailSettings);
            }
            else if (reaction.MailSettings.Mode == UsedSettings.Individual)
            {
                ExportMailSettings(bw, reaction.MailSettings);
            }
        }

        /// <summary>
        /// Mail block: sender and address as stored, then subject, text, header and footer with
        /// diacritical marks removed.
        /// </summary>
        private void ExportMailSettings(BinaryWriter bw, MailSettings mailSettings)
        {
            MiniPLCCodeGenerator.SaveString(bw, mailSettings.From);
            MiniPLCCodeGenerator.SaveString(bw, mailSettings.MailAddress);
            MiniPLCCodeGenerator.SaveString(bw, SMSSettings.RemoveDiacriticalMarks(mailSettings.Subject));
            MiniPLCCodeGenerator.SaveString(bw, SMSSettings.RemoveDiacriticalMarks(mailSettings.Text));
            MiniPLCCodeGenerator.SaveString(bw, SMSSettings.RemoveDiacriticalMarks(mailSettings.MailHeader));
            MiniPLCCodeGenerator.SaveString(bw, SMSSettings.RemoveDiacriticalMarks(mailSettings.MailFooter));
        }

        /// <summary>
        /// Sets the Modbus title and filter on the shared dialog and copies the chosen path only on
        /// OK.
        /// </summary>
        private void btFindModbusServerSettings_Click(object sender, EventArgs e)
        {
            dgOpen.Title = "Modbus server definition";
            dgOpen.Filter = "Modbus server definition files (*.mmc)|*.mmc|All files (*.*)|*.*";
            if (dgOpen.ShowDialog() == DialogResult.OK)
            {
                tbModbusServerFile.Text = dgOpen.FileName;
            }
        }

        /// <summary>
        /// Loads the server XML through a read-only stream, builds the server engines with the
        /// shared parser and channel managers, and serializes them. It uploads the result as the
        /// .CMS file with a one-minute deadline. When no engines are produced it does nothing and
        /// shows no message.
        /// </summary>
        private void btUploadModbusServerDefinition_Click(object sender, EventArgs e)
        {
            if (CheckUserCommandAccessibility(true))
            {
                try
                {
                    if (File.Exists(tbModbusServerFile.Text))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        using (FileStream fs = new FileStream(tbModbusServerFile.Text, FileMode.Open, FileAccess.Read))
                        {
                            doc.Load(fs);
                        }
                        List<ServerEngine> engines = CommunicationServer.LoadServerEngines(null, doc, mServerChannelParsers, mServerChannels, null);
                        if (engines != null && engines.Count > 0)
                        {
                            try
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    using (BinaryWriter bw = new BinaryWriter(ms))
                                    {
                                        // PPC and ARM devices get the multi-device layout. X86 and
                                        // any other platform get the single-device layout. The
                                        // true default applies only if no device is selected.
                                        bool ppc = true;
                                        if (m_selected_device != null)
                                        {
                                            ppc = m_selected_device.HwPlatform == MiniPlcHwPlatform.PPC || m_selected_device.HwPlatform == MiniPlcHwPlatform.ARM;
                                        }
                                        ExportCommunicationServerSettings(ppc, engines, bw);
                                        ms.Position = 0;
                                        string user_name;
                                        string password;
                                        string server_url = string.Format("ftp://{0}:{1}", m_selected_device.IPAddress,
                                            m_selected_device.FtpServerPort);
                                        FtpUploader.DetectUserNameAndPassword(server_url, out user_name, out password, m_selected_device.DifferentIpRanges);
                                        using (FtpUploader ftpUploader = new FtpUploader(this, server_url,
                                            user_name, password, m_selected_device.DifferentIpRanges))
                                        {
                                            AdvancedMiniPLCSettings.InformAboutResult(this, ftpUploader.UploadFromStream(ms, "ALVOTIX.CMS",
                                    m_selected_device.GetRemotePath(),
                                    DateTime.UtcNow + TimeSpan.FromMinutes(1), "Uploading modbus server definition file..."),
                                                ftpUploader.LastTransferError);
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                MakeVisible();
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(string.Format("The communication server definition file {0} does not exist.", tbModbusServerFile.Text), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                catch
                {
                    MessageBox.Show("There was an error during processing of the communication definition file.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Writes the header string and a short version, 2 for the multi-device layout and 1
        /// otherwise. Then it reserves an int for the parser count. Only engines whose parser is a
        /// ModbusParser are written. The stream then seeks back to patch the real count and returns
        /// to the end. For example, three engines of which two use ModbusParser give a count of 2.
        /// </summary>
        private void ExportCommunicationServerSettings(bool ppc, List<ServerEngine> engines, BinaryWriter bw)
        {
            // header
            MiniPLCCodeGenerator.SaveString(bw, "Communication server definition file");
            // version
            bw.Write(ppc ? (short)2 : (short)1);

            int atPos = (int)bw.BaseStream.Position;
            // Placeholder count, overwritten once the loop knows how many parsers were written.
            bw.Write(0);
            int parserToSave = 0;
            foreach (ServerEngine engine in engines)
            {
                ModbusParser mp = engine.FactoryParser as ModbusParser;
                if (mp != null)
                {
                    ExportParserParameters(ppc, bw, mp);
                    ExportServerChannels(bw, engine.Channels);
                    ++parserToSave;
                }
            }
            bw.Seek(atPos, SeekOrigin.Begin);
            bw.Write(parserToSave);
            // Returns to the end so any later writes append after the data rather than overwrite
            // it.
            bw.Seek(0, SeekOrigin.End);
        }

        /// <summary>
        /// In the multi-device layout it writes int 1 and a short device count. Each device is then
        /// written as a byte channel, a short server address, and the coil/input and register
        /// variable lists. A null device is replaced by new ModbusDevice(0, 1). The single-device
        /// layout keeps only the last device the enumeration yields, and warns when there were
        /// more.
        /// </summary>
        private void ExportParserParameters(bool ppc, BinaryWriter bw, ModbusParser modbusParser)
        {
            ModbusDevice modbusDevice = null;
            if (ppc)
            {
                bw.Write(1);
                bw.Write((short)modbusParser.Devices.Count);
                foreach (KeyValuePair<int, ModbusDevice> device in modbusParser.Devices)
                {
                    modbusDevice = device.Value;
                    if (modbusDevice == null)
                    {
                        modbusDevice = new ModbusDevice(0, 1);
                    }

                    bw.Write((byte)modbusDevice.Channel);
                    bw.Write((short)modbusDevice.ServerAddress);
                    ExportVariableProperties(bw, modbusDevice.InputsAndCoils.AssociatedVariables);
                    ExportVariableProperties(bw, modbusDevice.Registers.AssociatedVariables);
                }
            }
            else
            {
                foreach (KeyValuePair<int, ModbusDevice> device in modbusParser.Devices)
                {
                    modbusDevice = device.Value;
                }
                if (modbusDevice == null)
                {
                    modbusDevice = new ModbusDevice(0, 1);
                }
                if (modbusParser.Devices.Count > 1)
                {
                    MessageBox.Show(string.Format("Only one logical device is supported by MiniPLC. Server with address {0} will be used.", modbusDevice.ServerAddress), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                    // In the single-device layout the channel byte is left out: the data is int 1,
                    // a short server address, then the two variable lists.
                    bw.Write(1);
                    bw.Write((short)modbusDevice.ServerAddress);
                    ExportVariableProperties(bw, modbusDevice.InputsAndCoils.AssociatedVariables);
                    ExportVariableProperties(bw, modbusDevice.Registers.AssociatedVariables);
            }
        }

        /// <summary>
        /// Counts the valid entries first, because the count precedes the data. An entry is valid
        /// when its GUID is not empty and its connection name is not "". Each valid entry is
        /// written as address, name, 16-byte GUID, then a transformation tag. The tag is 0 for none
        /// or an unknown type, and 1 followed by K and Q for a linear transformation. For example,
        /// four entries with one empty GUID write a count of 3 and three records.
        /// </summary>
        private static void ExportVariableProperties(BinaryWriter bw, List<AssociatedVariableProperties> variables)
        {
            // find valid properties
            int index;
            int valid_avpCount = 0;
            for (index = 0; index < variables.Count; index++)
            {
                if (variables[index].VariableGuid != Guid.Empty && variables[index].VariableConnectionName != "")
                {
                    ++valid_avpCount;
                }
            }

            bw.Write(valid_avpCount);
            foreach (AssociatedVariableProperties avp in variables)
            {
                if (avp.VariableGuid != Guid.Empty && avp.VariableConnectionName != "")
                {
                    bw.Write(avp.Address);
                    MiniPLCCodeGenerator.SaveString(bw, avp.VariableConnectionName);
                    bw.Write(avp.VariableGuid.ToByteArray());

                    if (avp.Tranformation == null)
                    {
                        // No transformation class, no parameters values, just 0
                        bw.Write(0);
                    }
                    else
                    {
                        ModbusLinearTransformation mlt = avp.Tranformation as ModbusLinearTransformation;
                        if (mlt != null)
                        {
                            // integer identification
                            bw.Write(1);
                            bw.Write(mlt.K);
                            bw.Write(mlt.Q);
                        }
                        else
                        {
                            bw.Write(0); // no transformation class
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same reserve-and-patch count as the parser list, but writes only serial
        /// channels. Each one is written as int type 1, the port name parsed as a short, the baud
        /// rate, and data bits, parity and stop bits as shorts. XmlConvert.ToInt16 throws
        /// FormatException for a non-numeric port name, and the upload handler's catch then reports
        /// the error.
        /// </summary>
        private void ExportServerChannels(BinaryWriter bw, IServerChannel[] serverChannels)
        {
            int validSerialCount = 0;
            int atPos = (int)bw.BaseStream.Position;
            bw.Write(0);
            foreach (IServerChannel channel in serverChannels)
            {
                SerialServerChannel serialChannel = channel as SerialServerChannel;
                if (serialChannel != null)
                {
                    ++validSerialCount;
                    // server channel type
                    bw.Write(1);
                    bw.Write(XmlConvert.ToInt16(serialChannel.SerialChannelOpenParameters.PortName));
                    bw.Write(serialChannel.SerialChannelOpenParameters.BaudRate);
                    bw.Write((short)serialChannel.SerialChannelOpenParameters.DataBits);
                    bw.Write((short)serialChannel.SerialChannelOpenParameters.ParityProp);
                    bw.Write((short)serialChannel.SerialChannelOpenParameters.StopBitsProp);
                }
            }
            bw.Seek(atPos, SeekOrigin.Begin);
            bw.Write(validSerialCount);
            bw.Seek(0, SeekOrigin.End);
        }

        /// <summary>
        /// Deletes the LCD.CFG file from the device's remote path after confirmation.
        /// </summary>
        private void btRemoveLCDDefinition_Click(object sender, EventArgs e)
        {
            if (CheckUserCommandAccessibility(true))
            {
                RemoveRemoteFile("LCD menu definition", "LCD.CFG");
            }
        }

        /// <summary>
        /// Asks for confirmation and then deletes one file in the device's remote path over FTP,
        /// reporting the result with the last transfer error. It reads m_selected_device without
        /// checking it, so callers must pass CheckUserCommandAccessibility first.
        /// </summary>
        private void RemoveRemoteFile(string message, string fileName)
        {
            if (MessageBox.Show(message + " will be removed.\r\n\r\nAre you sure you want to proceed?",
                    "JalmeDor AlvoTix", MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                string user_name;
                string password;
                string server_url = string.Format("ftp://{0}:{1}", m_selected_device.IPAddress,
                        m_selected_device.FtpServerPort);
                FtpUploader.DetectUserNameAndPassword(server_url, out user_name, out password,
                    m_selected_device.DifferentIpRanges);
                using (FtpUploader ftpUploader = new FtpUploader(this, server_url,
                                user_name, password, m_selected_device.DifferentIpRanges))
                {
                    AdvancedMiniPLCSettings.InformAboutResult(this,
                        ftpUploader.DeleteFile(
                            m_selected_device.GetRemotePath(), fileName, 
                            "Deleting " + message + "..."), ftpUploader.LastTransferError);
                }
            }
        }

        /// <summary>
        /// Deletes the .MSG messaging file after confirmation.
        /// </summary>
        private void btRemoveMessagingDefinition_Click(object sender, EventArgs e)
        {
            if (CheckUserCommandAccessibility(true))
            {
                RemoveRemoteFile("Messaging definition (Emails, SMS)", "ALVOTIX.MSG");
            }
        }

        /// <summary>
        /// Deletes the .CMS Modbus server file after confirmation.
        /// </summary>
        private void btRemoveModbusServerDefinition_Click(object sender, EventArgs e)
        {
            if (CheckUserCommandAccessibility(true))
            {
                RemoveRemoteFile("Modbus server definition", "ALVOTIX.CMS");
            }
        }

        /// <summary>
        /// Removes the web files with the same UDP ClearWebDirectory call used before a web upload,
        /// not with FTP deletes, and reports it with the reboot reminder.
        /// </summary>
        private void btRemoveWebFiles_Click(object sender, EventArgs e)
        {
            if (CheckUserCommandAccessibility(true))
            {
                if (MessageBox.Show("Web files will be removed.\r\n\r\nAre you sure you want to proceed?",
                    "JalmeDor AlvoTix", MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    using (UDPClient udpClient = new UDPClient(m_selected_device.UdpServerPort))
                    {
                        ShowResult(udpClient.ClearWebDirectory(
                            m_selected_device.IPAddress,
                            m_selected_device.SerialNumber));
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns the image list, then lets the base form
        /// release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The column order here (serial, name, DHCP, IP, mask, gateway, firmware,
        /// RTOS, CPU) fixes the sub-item indexes the list code relies on, such as index 6 for
        /// firmware. The upload button starts disabled as "Project not compiled". The OK button
        /// returns DialogResult.OK and is the accept button.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigurationForm));
            this.btOK = new Button();
            this.btDetect = new Button();
            this.lvDevices = new ListView();
            this.clSerialNumber = new ColumnHeader();
            this.clName = new ColumnHeader();
            this.clDHCP = new ColumnHeader();
            this.clIP = new ColumnHeader();
            this.clIPMask = new ColumnHeader();
            this.clGateway = new ColumnHeader();
            this.clFirmware = new ColumnHeader();
            this.clRTOS = new ColumnHeader();
            this.clShark = new ColumnHeader();
            this.ilIcons = new ImageList(this.components);
            this.pgProperties = new PropertyGrid();
            this.btSetNameAndPassw = new Button();
            this.btSetDeviceNameAndTCPPort = new Button();
            this.btReboot = new Button();
            this.btSetWebUsersAndPasswords = new Button();
            this.gbSetters = new GroupBox();
            this.btRemoveModbusServerDefinition = new Button();
            this.btRemoveMessagingDefinition = new Button();
            this.btRemoveWebFiles = new Button();
            this.btRemoveLCDDefinition = new Button();
            this.btUploadModbusServerDefinition = new Button();
            this.btUploadMessagingDefinition = new Button();
            this.btCompile = new Button();
            this.btUploadWebDirectory = new Button();
            this.btUploadProject = new Button();
            this.btUploadLCDDefinition = new Button();
            this.btAdvancedServicing = new Button();
            this.btSetIP = new Button();
            this.gbPlatformSpecific = new GroupBox();
            this.btFindModbusServerSettings = new Button();
            this.tbModbusServerFile = new TextBox();
            this.label4 = new Label();
            this.btFindMessagingDescription = new Button();
            this.tbMessagingFile = new TextBox();
            this.label3 = new Label();
            this.btSelectWebFilesDirectory = new Button();
            this.tbWebFilesDirectory = new TextBox();
            this.label2 = new Label();
            this.btFindFile = new Button();
            this.tbLCDDefinitionFile = new TextBox();
            this.label1 = new Label();
            this.chkGenerateOnlyUsedVariables = new CheckBox();
            this.dgOpen = new OpenFileDialog();
            this.fbWebDirectory = new FolderBrowserDialog();
            this.btAddDeviceManually = new Button();
            this.gbSetters.SuspendLayout();
            this.gbPlatformSpecific.SuspendLayout();
            this.SuspendLayout();
            // 
            // btOK
            // 
            this.btOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btOK.DialogResult = DialogResult.OK;
            this.btOK.Location = new Point(886, 489);
            this.btOK.Name = "btOK";
            this.btOK.Size = new Size(75, 23);
            this.btOK.TabIndex = 10;
            this.btOK.Text = "OK";
            this.btOK.UseVisualStyleBackColor = true;
            // 
            // btDetect
            // 
            this.btDetect.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btDetect.Location = new Point(12, 489);
            this.btDetect.Name = "btDetect";
            this.btDetect.Size = new Size(622, 23);
            this.btDetect.TabIndex = 6;
            this.btDetect.Text = "Detect devices";
            this.btDetect.UseVisualStyleBackColor = true;
            this.btDetect.Click += new EventHandler(this.btDetect_Click);
            // 
            // lvDevices
            // 
            this.lvDevices.Columns.AddRange(new ColumnHeader[] {
                this.clSerialNumber,
                this.clName,
                this.clDHCP,
                this.clIP,
                this.clIPMask,
                this.clGateway,
                this.clFirmware,
                this.clRTOS,
                this.clShark});
            this.lvDevices.FullRowSelect = true;
            this.lvDevices.GridLines = true;
            this.lvDevices.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.lvDevices.HideSelection = false;
            this.lvDevices.Location = new Point(18, 12);
            this.lvDevices.MultiSelect = false;
            this.lvDevices.Name = "lvDevices";
            this.lvDevices.Size = new Size(707, 124);
            this.lvDevices.Sorting = SortOrder.Ascending;
            this.lvDevices.StateImageList = this.ilIcons;
            this.lvDevices.TabIndex = 0;
            this.lvDevices.UseCompatibleStateImageBehavior = false;
            this.lvDevices.View = View.Details;
            this.lvDevices.SelectedIndexChanged += new EventHandler(this.lvDevices_SelectedIndexChanged);
            // 
            // clSerialNumber
            // 
            this.clSerialNumber.Text = "Serial number";
            this.clSerialNumber.Width = 77;
            // 
            // clName
            // 
            this.clName.Text = "Device name";
            this.clName.Width = 108;
            // 
            // clDHCP
            // 
            this.clDHCP.Text = "DHCP";
            this.clDHCP.Width = 46;
            // 
            // clIP
            // 
            this.clIP.Text = "IP Address";
            this.clIP.Width = 95;
            // 
            // clIPMask
            // 
            this.clIPMask.Text = "IP Mask";
            this.clIPMask.Width = 95;
            // 
            // clGateway
            // 
            this.clGateway.Text = "Gateway";
            this.clGateway.Width = 95;
            // 
            // clFirmware
            // 
            this.clFirmware.Text = "RT version";
            this.clFirmware.Width = 86;
            // 
            // clRTOS
            // 
            this.clRTOS.Text = "RTOS";
            // 
            // clShark
            // 
            this.clShark.Text = "CPU";
            // 
            // ilIcons
            // 
            this.ilIcons.ImageStream = ((ImageListStreamer)(resources.GetObject("ilIcons.ImageStream")));
            this.ilIcons.TransparentColor = Color.Magenta;
            this.ilIcons.Images.SetKeyName(0, "");
            this.ilIcons.Images.SetKeyName(1, "OK.bmp");
            this.ilIcons.Images.SetKeyName(2, "Excalmation.bmp");
            this.ilIcons.Images.SetKeyName(3, "upload.bmp");
            this.ilIcons.Images.SetKeyName(4, "advanced_servicing.bmp");
            this.ilIcons.Images.SetKeyName(5, "reset.bmp");
            this.ilIcons.Images.SetKeyName(6, "settings.bmp");
            // 
            // pgProperties
            // 
            this.pgProperties.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.pgProperties.HelpVisible = false;
            this.pgProperties.Location = new Point(731, 12);
            this.pgProperties.Name = "pgProperties";
            this.pgProperties.Size = new Size(230, 469);
            this.pgProperties.TabIndex = 4;
            this.pgProperties.ToolbarVisible = false;
            // 
            // btSetNameAndPassw
            // 
            this.btSetNameAndPassw.ImageAlign = ContentAlignment.MiddleLeft;
            this.btSetNameAndPassw.ImageIndex = 6;
            this.btSetNameAndPassw.ImageList = this.ilIcons;
            this.btSetNameAndPassw.Location = new Point(331, 77);
            this.btSetNameAndPassw.Name = "btSetNameAndPassw";
            this.btSetNameAndPassw.Size = new Size(285, 23);
            this.btSetNameAndPassw.TabIndex = 8;
            this.btSetNameAndPassw.Text = "Set user name, password and TCP access port";
            this.btSetNameAndPassw.UseVisualStyleBackColor = true;
            this.btSetNameAndPassw.Click += new EventHandler(this.btSetNameAndPassw_Click);
            // 
            // btSetDeviceNameAndTCPPort
            // 
            this.btSetDeviceNameAndTCPPort.ImageAlign = ContentAlignment.MiddleLeft;
            this.btSetDeviceNameAndTCPPort.ImageIndex = 6;
            this.btSetDeviceNameAndTCPPort.ImageList = this.ilIcons;
            this.btSetDeviceNameAndTCPPort.Location = new Point(331, 48);
            this.btSetDeviceNameAndTCPPort.Name = "btSetDeviceNameAndTCPPort";
            this.btSetDeviceNameAndTCPPort.Size = new Size(285, 23);
            this.btSetDeviceNameAndTCPPort.TabIndex = 5;
            this.btSetDeviceNameAndTCPPort.Text = "Set device name, language and LCD decay time";
            this.btSetDeviceNameAndTCPPort.UseVisualStyleBackColor = true;
            this.btSetDeviceNameAndTCPPort.Click += new EventHandler(this.btSetDeviceNameAndTCPPort_Click);
            // 
            // btReboot
            // 
            this.btReboot.ImageAlign = ContentAlignment.MiddleLeft;
            this.btReboot.ImageIndex = 5;
            this.btReboot.ImageList = this.ilIcons;
            this.btReboot.Location = new Point(8, 167);
            this.btReboot.Name = "btReboot";
            this.btReboot.Size = new Size(308, 23);
            this.btReboot.TabIndex = 14;
            this.btReboot.Text = "Reboot";
            this.btReboot.UseVisualStyleBackColor = true;
            this.btReboot.Click += new EventHandler(this.btReboot_Click);
            // 
            // btSetWebUsersAndPasswords
            // 
            this.btSetWebUsersAndPasswords.ImageAlign = ContentAlignment.MiddleLeft;
            this.btSetWebUsersAndPasswords.ImageIndex = 6;
            this.btSetWebUsersAndPasswords.ImageList = this.ilIcons;
            this.btSetWebUsersAndPasswords.Location = new Point(331, 106);
            this.btSetWebUsersAndPasswords.Name = "btSetWebUsersAndPasswords";
            this.btSetWebUsersAndPasswords.Size = new Size(285, 23);
            this.btSetWebUsersAndPasswords.TabIndex = 11;
            this.btSetWebUsersAndPasswords.Text = "Set web user name and password";
            this.btSetWebUsersAndPasswords.UseVisualStyleBackColor = true;
            this.btSetWebUsersAndPasswords.Click += new EventHandler(this.btSetWebUsersAndPasswords_Click);
            // 
            // gbSetters
            // 
            this.gbSetters.Controls.Add(this.btRemoveModbusServerDefinition);
            this.gbSetters.Controls.Add(this.btRemoveMessagingDefinition);
            this.gbSetters.Controls.Add(this.btRemoveWebFiles);
            this.gbSetters.Controls.Add(this.btRemoveLCDDefinition);
            this.gbSetters.Controls.Add(this.btUploadModbusServerDefinition);
            this.gbSetters.Controls.Add(this.btUploadMessagingDefinition);
            this.gbSetters.Controls.Add(this.btCompile);
            this.gbSetters.Controls.Add(this.btUploadWebDirectory);
            this.gbSetters.Controls.Add(this.btUploadProject);
            this.gbSetters.Controls.Add(this.btUploadLCDDefinition);
            this.gbSetters.Controls.Add(this.btAdvancedServicing);
            this.gbSetters.Controls.Add(this.btSetIP);
            this.gbSetters.Controls.Add(this.btSetNameAndPassw);
            this.gbSetters.Controls.Add(this.btSetWebUsersAndPasswords);
            this.gbSetters.Controls.Add(this.btSetDeviceNameAndTCPPort);
            this.gbSetters.Controls.Add(this.btReboot);
            this.gbSetters.Location = new Point(13, 142);
            this.gbSetters.Name = "gbSetters";
            this.gbSetters.Size = new Size(621, 195);
            this.gbSetters.TabIndex = 3;
            this.gbSetters.TabStop = false;
            this.gbSetters.Text = "Settings of the selected MiniPLC";
            // 
            // btRemoveModbusServerDefinition
            // 
            this.btRemoveModbusServerDefinition.Location = new Point(280, 135);
            this.btRemoveModbusServerDefinition.Name = "btRemoveModbusServerDefinition";
            this.btRemoveModbusServerDefinition.Size = new Size(36, 23);
            this.btRemoveModbusServerDefinition.TabIndex = 13;
            this.btRemoveModbusServerDefinition.Text = "X";
            this.btRemoveModbusServerDefinition.UseVisualStyleBackColor = true;
            this.btRemoveModbusServerDefinition.Click += new EventHandler(this.btRemoveModbusServerDefinition_Click);
            // 
            // btRemoveMessagingDefinition
            // 
            this.btRemoveMessagingDefinition.Location = new Point(280, 106);
            this.btRemoveMessagingDefinition.Name = "btRemoveMessagingDefinition";
            this.btRemoveMessagingDefinition.Size = new Size(36, 23);
            this.btRemoveMessagingDefinition.TabIndex = 10;
            this.btRemoveMessagingDefinition.Text = "X";
            this.btRemoveMessagingDefinition.UseVisualStyleBackColor = true;
            this.btRemoveMessagingDefinition.Click += new EventHandler(this.btRemoveMessagingDefinition_Click);
            // 
            // btRemoveWebFiles
            // 
            this.btRemoveWebFiles.Location = new Point(280, 77);
            this.btRemoveWebFiles.Name = "btRemoveWebFiles";
            this.btRemoveWebFiles.Size = new Size(36, 23);
            this.btRemoveWebFiles.TabIndex = 7;
            this.btRemoveWebFiles.Text = "X";
            this.btRemoveWebFiles.UseVisualStyleBackColor = true;
            this.btRemoveWebFiles.Click += new EventHandler(this.btRemoveWebFiles_Click);
            // 
            // btRemoveLCDDefinition
            // 
            this.btRemoveLCDDefinition.Location = new Point(280, 48);
            this.btRemoveLCDDefinition.Name = "btRemoveLCDDefinition";
            this.btRemoveLCDDefinition.Size = new Size(36, 23);
            this.btRemoveLCDDefinition.TabIndex = 4;
            this.btRemoveLCDDefinition.Text = "X";
            this.btRemoveLCDDefinition.UseVisualStyleBackColor = true;
            this.btRemoveLCDDefinition.Click += new EventHandler(this.btRemoveLCDDefinition_Click);
            // 
            // btUploadModbusServerDefinition
            // 
            this.btUploadModbusServerDefinition.ImageAlign = ContentAlignment.MiddleLeft;
            this.btUploadModbusServerDefinition.ImageIndex = 3;
            this.btUploadModbusServerDefinition.ImageList = this.ilIcons;
            this.btUploadModbusServerDefinition.Location = new Point(8, 135);
            this.btUploadModbusServerDefinition.Name = "btUploadModbusServerDefinition";
            this.btUploadModbusServerDefinition.Size = new Size(270, 23);
            this.btUploadModbusServerDefinition.TabIndex = 12;
            this.btUploadModbusServerDefinition.Text = "Upload modbus server definition - BETA";
            this.btUploadModbusServerDefinition.UseVisualStyleBackColor = true;
            this.btUploadModbusServerDefinition.Click += new EventHandler(this.btUploadModbusServerDefinition_Click);
            // 
            // btUploadMessagingDefinition
            // 
            this.btUploadMessagingDefinition.ImageAlign = ContentAlignment.MiddleLeft;
            this.btUploadMessagingDefinition.ImageIndex = 3;
            this.btUploadMessagingDefinition.ImageList = this.ilIcons;
            this.btUploadMessagingDefinition.Location = new Point(8, 106);
            this.btUploadMessagingDefinition.Name = "btUploadMessagingDefinition";
            this.btUploadMessagingDefinition.Size = new Size(270, 23);
            this.btUploadMessagingDefinition.TabIndex = 9;
            this.btUploadMessagingDefinition.Text = "Upload messaging definition (Email - BETA)";
            this.btUploadMessagingDefinition.UseVisualStyleBackColor = true;
            this.btUploadMessagingDefinition.Click += new EventHandler(this.btUploadMessagingDefinition_Click);
            // 
            // btCompile
            // 
            this.btCompile.ImageAlign = ContentAlignment.MiddleLeft;
            this.btCompile.ImageIndex = 0;
            this.btCompile.ImageList = this.ilIcons;
            this.btCompile.Location = new Point(185, 19);
            this.btCompile.Name = "btCompile";
            this.btCompile.Size = new Size(131, 23);
            this.btCompile.TabIndex = 1;
            this.btCompile.Text = "Compile";
            this.btCompile.UseVisualStyleBackColor = true;
            this.btCompile.Click += new EventHandler(this.btCompile_Click);
            // 
            // btUploadWebDirectory
            // 
            this.btUploadWebDirectory.ImageAlign = ContentAlignment.MiddleLeft;
            this.btUploadWebDirectory.ImageIndex = 3;
            this.btUploadWebDirectory.ImageList = this.ilIcons;
            this.btUploadWebDirectory.Location = new Point(8, 77);
            this.btUploadWebDirectory.Name = "btUploadWebDirectory";
            this.btUploadWebDirectory.Size = new Size(270, 23);
            this.btUploadWebDirectory.TabIndex = 6;
            this.btUploadWebDirectory.Text = "Upload web interface files to the device";
            this.btUploadWebDirectory.UseVisualStyleBackColor = true;
            this.btUploadWebDirectory.Click += new EventHandler(this.btUploadWebDirectory_Click);
            // 
            // btUploadProject
            // 
            this.btUploadProject.Enabled = false;
            this.btUploadProject.ImageAlign = ContentAlignment.MiddleLeft;
            this.btUploadProject.ImageIndex = 3;
            this.btUploadProject.ImageList = this.ilIcons;
            this.btUploadProject.Location = new Point(8, 19);
            this.btUploadProject.Name = "btUploadProject";
            this.btUploadProject.Size = new Size(171, 23);
            this.btUploadProject.TabIndex = 0;
            this.btUploadProject.Text = "Project not compiled";
            this.btUploadProject.UseVisualStyleBackColor = true;
            this.btUploadProject.Click += new EventHandler(this.btUploadProject_Click);
            // 
            // btUploadLCDDefinition
            // 
            this.btUploadLCDDefinition.ImageAlign = ContentAlignment.MiddleLeft;
            this.btUploadLCDDefinition.ImageIndex = 3;
            this.btUploadLCDDefinition.ImageList = this.ilIcons;
            this.btUploadLCDDefinition.Location = new Point(8, 48);
            this.btUploadLCDDefinition.Name = "btUploadLCDDefinition";
            this.btUploadLCDDefinition.Size = new Size(270, 23);
            this.btUploadLCDDefinition.TabIndex = 3;
            this.btUploadLCDDefinition.Text = "Upload LCD menu definition to the device";
            this.btUploadLCDDefinition.UseVisualStyleBackColor = true;
            this.btUploadLCDDefinition.Click += new EventHandler(this.btUploadLCDDefinition_Click);
            // 
            // btAdvancedServicing
            // 
            this.btAdvancedServicing.ImageAlign = ContentAlignment.MiddleLeft;
            this.btAdvancedServicing.ImageIndex = 4;
            this.btAdvancedServicing.ImageList = this.ilIcons;
            this.btAdvancedServicing.Location = new Point(331, 167);
            this.btAdvancedServicing.Name = "btAdvancedServicing";
            this.btAdvancedServicing.Size = new Size(285, 23);
            this.btAdvancedServicing.TabIndex = 15;
            this.btAdvancedServicing.Text = "Advanced servicing";
            this.btAdvancedServicing.UseVisualStyleBackColor = true;
            this.btAdvancedServicing.Click += new EventHandler(this.btAdvancedServicing_Click);
            // 
            // btSetIP
            // 
            this.btSetIP.ImageAlign = ContentAlignment.MiddleLeft;
            this.btSetIP.ImageIndex = 6;
            this.btSetIP.ImageList = this.ilIcons;
            this.btSetIP.Location = new Point(331, 19);
            this.btSetIP.Name = "btSetIP";
            this.btSetIP.Size = new Size(285, 23);
            this.btSetIP.TabIndex = 2;
            this.btSetIP.Text = "Set IP Address and other network properties";
            this.btSetIP.UseVisualStyleBackColor = true;
            this.btSetIP.Click += new EventHandler(this.btSetIP_Click);
            // 
            // gbPlatformSpecific
            // 
            this.gbPlatformSpecific.Controls.Add(this.btFindModbusServerSettings);
            this.gbPlatformSpecific.Controls.Add(this.tbModbusServerFile);
            this.gbPlatformSpecific.Controls.Add(this.label4);
            this.gbPlatformSpecific.Controls.Add(this.btFindMessagingDescription);
            this.gbPlatformSpecific.Controls.Add(this.tbMessagingFile);
            this.gbPlatformSpecific.Controls.Add(this.label3);
            this.gbPlatformSpecific.Controls.Add(this.btSelectWebFilesDirectory);
            this.gbPlatformSpecific.Controls.Add(this.tbWebFilesDirectory);
            this.gbPlatformSpecific.Controls.Add(this.label2);
            this.gbPlatformSpecific.Controls.Add(this.btFindFile);
            this.gbPlatformSpecific.Controls.Add(this.tbLCDDefinitionFile);
            this.gbPlatformSpecific.Controls.Add(this.label1);
            this.gbPlatformSpecific.Controls.Add(this.chkGenerateOnlyUsedVariables);
            this.gbPlatformSpecific.Location = new Point(12, 343);
            this.gbPlatformSpecific.Name = "gbPlatformSpecific";
            this.gbPlatformSpecific.Size = new Size(622, 138);
            this.gbPlatformSpecific.TabIndex = 5;
            this.gbPlatformSpecific.TabStop = false;
            this.gbPlatformSpecific.Text = "Platform specific settings";
            // 
            // btFindModbusServerSettings
            // 
            this.btFindModbusServerSettings.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btFindModbusServerSettings.Location = new Point(591, 111);
            this.btFindModbusServerSettings.Name = "btFindModbusServerSettings";
            this.btFindModbusServerSettings.Size = new Size(25, 23);
            this.btFindModbusServerSettings.TabIndex = 8;
            this.btFindModbusServerSettings.Text = "...";
            this.btFindModbusServerSettings.UseVisualStyleBackColor = true;
            this.btFindModbusServerSettings.Click += new EventHandler(this.btFindModbusServerSettings_Click);
            // 
            // tbModbusServerFile
            // 
            this.tbModbusServerFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbModbusServerFile.Location = new Point(147, 112);
            this.tbModbusServerFile.Name = "tbModbusServerFile";
            this.tbModbusServerFile.Size = new Size(438, 20);
            this.tbModbusServerFile.TabIndex = 7;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(6, 116);
            this.label4.Name = "label4";
            this.label4.Size = new Size(116, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Modbus server settings";
            // 
            // btFindMessagingDescription
            // 
            this.btFindMessagingDescription.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btFindMessagingDescription.Location = new Point(591, 88);
            this.btFindMessagingDescription.Name = "btFindMessagingDescription";
            this.btFindMessagingDescription.Size = new Size(25, 23);
            this.btFindMessagingDescription.TabIndex = 6;
            this.btFindMessagingDescription.Text = "...";
            this.btFindMessagingDescription.UseVisualStyleBackColor = true;
            this.btFindMessagingDescription.Click += new EventHandler(this.btFindMessagingDescription_Click);
            // 
            // tbMessagingFile
            // 
            this.tbMessagingFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbMessagingFile.Location = new Point(147, 89);
            this.tbMessagingFile.Name = "tbMessagingFile";
            this.tbMessagingFile.Size = new Size(438, 20);
            this.tbMessagingFile.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(6, 93);
            this.label3.Name = "label3";
            this.label3.Size = new Size(103, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Messaging definition";
            // 
            // btSelectWebFilesDirectory
            // 
            this.btSelectWebFilesDirectory.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btSelectWebFilesDirectory.Location = new Point(591, 65);
            this.btSelectWebFilesDirectory.Name = "btSelectWebFilesDirectory";
            this.btSelectWebFilesDirectory.Size = new Size(25, 23);
            this.btSelectWebFilesDirectory.TabIndex = 4;
            this.btSelectWebFilesDirectory.Text = "...";
            this.btSelectWebFilesDirectory.UseVisualStyleBackColor = true;
            this.btSelectWebFilesDirectory.Click += new EventHandler(this.btSelectWebFilesDirectory_Click);
            // 
            // tbWebFilesDirectory
            // 
            this.tbWebFilesDirectory.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbWebFilesDirectory.Location = new Point(147, 66);
            this.tbWebFilesDirectory.Name = "tbWebFilesDirectory";
            this.tbWebFilesDirectory.Size = new Size(438, 20);
            this.tbWebFilesDirectory.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(6, 70);
            this.label2.Name = "label2";
            this.label2.Size = new Size(135, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Web interface files location";
            // 
            // btFindFile
            // 
            this.btFindFile.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btFindFile.Location = new Point(591, 42);
            this.btFindFile.Name = "btFindFile";
            this.btFindFile.Size = new Size(25, 23);
            this.btFindFile.TabIndex = 2;
            this.btFindFile.Text = "...";
            this.btFindFile.UseVisualStyleBackColor = true;
            this.btFindFile.Click += new EventHandler(this.btFindFile_Click);
            // 
            // tbLCDDefinitionFile
            // 
            this.tbLCDDefinitionFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbLCDDefinitionFile.Location = new Point(147, 43);
            this.tbLCDDefinitionFile.Name = "tbLCDDefinitionFile";
            this.tbLCDDefinitionFile.Size = new Size(438, 20);
            this.tbLCDDefinitionFile.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(6, 47);
            this.label1.Name = "label1";
            this.label1.Size = new Size(118, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "LCD menu definition file";
            // 
            // chkGenerateOnlyUsedVariables
            // 
            this.chkGenerateOnlyUsedVariables.AutoSize = true;
            this.chkGenerateOnlyUsedVariables.Location = new Point(6, 19);
            this.chkGenerateOnlyUsedVariables.Name = "chkGenerateOnlyUsedVariables";
            this.chkGenerateOnlyUsedVariables.Size = new Size(163, 17);
            this.chkGenerateOnlyUsedVariables.TabIndex = 0;
            this.chkGenerateOnlyUsedVariables.Text = "Generate only used variables";
            this.chkGenerateOnlyUsedVariables.UseVisualStyleBackColor = true;
            // 
            // btAddDeviceManually
            // 
            this.btAddDeviceManually.Location = new Point(640, 142);
            this.btAddDeviceManually.Name = "btAddDeviceManually";
            this.btAddDeviceManually.Size = new Size(45, 23);
            this.btAddDeviceManually.TabIndex = 2;
            this.btAddDeviceManually.Text = "+";
            this.btAddDeviceManually.UseVisualStyleBackColor = true;
            this.btAddDeviceManually.Click += new EventHandler(this.btAddDeviceManually_Click);
            // 
            // ConfigurationForm
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(967, 515);
            this.Controls.Add(this.btAddDeviceManually);
            this.Controls.Add(this.gbPlatformSpecific);
            this.Controls.Add(this.gbSetters);
            this.Controls.Add(this.pgProperties);
            this.Controls.Add(this.lvDevices);
            this.Controls.Add(this.btDetect);
            this.Controls.Add(this.btOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigurationForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "MiniPLC Configuration";
            this.gbSetters.ResumeLayout(false);
            this.gbPlatformSpecific.ResumeLayout(false);
            this.gbPlatformSpecific.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
