using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RALROVO.AlvoTix.Platforms.MiniPLC
{
    /// <summary>
    /// What a device tells about itself over UDP (ExtendedNetProperties: its DNS servers).
    /// Fields, because the configuration form edits them in place (by ref).
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GeneralInfo
    {
        public string SPLCFirmware;
        public string RuntimeAccessUserName = "";
        public string RuntimeUserPassword = "";
        public int TCPDataAccessPort;
        public string WebReadUser = "";
        public string WebReadUserPassword = "";
        public string WebWriteUser = "";
        public string WebWriteUserPassword = "";
        public int TCPIPMem;
        public int Connections;
        public int Timeout;
        public ExtendedNetProperties ExtendedNetProperties = new ExtendedNetProperties();
    }

    public class ExtendedNetProperties
    {
        public string Dns1Ip = "";
        public string Dns2Ip = "";
    }

    /// <summary>
    /// A MiniPLC found on the network (or entered by hand), shown and edited in the form's property grid;
    /// an edit marks it Changed so that reselecting it doesn't read it from the device again.
    /// </summary>
    public class DeviceDescription
    {
        internal string m_DeviceName;
        private string mIPAddress = "not configured", mIPMask = "", mIPGateway = "";
        private bool mDHCPEnabled;
        private AvailableLanguages mLanguage;
        private int mLCDDelay, mLCDContrast;

        [Browsable(false)] public bool Changed { get; set; }
        [ReadOnly(true)] public string SerialNumber { get; set; }
        [ReadOnly(true)] public string RTOS { get; set; }
        [ReadOnly(true)] public MiniPlcHwPlatform HwPlatform { get; set; }
        [Browsable(false)] public int UdpServerPort { get; set; } = UDPClient.DefaultUdpServerPort;
        [Browsable(false)] public int FtpServerPort { get; set; } = FtpUploader.DefaultFtpServerPort;
        /// <summary>Reached through an address entered by hand, not one of the local network (FTP then goes passive).</summary>
        [Browsable(false)] public bool DifferentIpRanges { get; set; }
        [ReadOnly(true)] public string Dns1 { get; set; }
        [ReadOnly(true)] public string Dns2 { get; set; }
        public GeneralInfo GeneralInfo { get; set; }

        public string DeviceName { get { return m_DeviceName; } set { m_DeviceName = value; Changed = true; } }
        public bool DHCPEnabled { get { return mDHCPEnabled; } set { mDHCPEnabled = value; Changed = true; } }
        public string IPAddress { get { return mIPAddress; } set { mIPAddress = value; Changed = true; } }
        public string IPMask { get { return mIPMask; } set { mIPMask = value; Changed = true; } }
        public string IPGateway { get { return mIPGateway; } set { mIPGateway = value; Changed = true; } }
        internal AvailableLanguages Language { get { return mLanguage; } set { mLanguage = value; Changed = true; } }
        public int LCDDelay { get { return mLCDDelay; } set { mLCDDelay = value; Changed = true; } }
        public int LCDContrast { get { return mLCDContrast; } set { mLCDContrast = value; Changed = true; } }

        /// <summary>The hardware is known to the tools when the device reports its version (RTOS).</summary>
        [Browsable(false)] public bool IsHWCompatible { get { return !string.IsNullOrEmpty(RTOS); } }
        /// <summary>The runtime firmware answered with its version.</summary>
        [Browsable(false)] public bool IsFirmwareCompatible { get { return GeneralInfo != null && GeneralInfo.SPLCFirmware != null; } }

        /// <summary>The device's drive as its FTP server shows it (the web files go to /A:/WEB/).</summary>
        public string GetRemotePath() { return "/A:/"; }
    }

    /// <summary>
    /// The MiniPLC service protocol over UDP: a request is a command word and its arguments, a reply
    /// the device's fields, both as lines of ASCII text. Detection is a broadcast every device answers;
    /// the other commands go to one device (and name it by serial number) and are acknowledged with "OK".
    /// </summary>
    class UDPClient : IDisposable
    {
        internal const int DefaultUdpServerPort = 8001;
        private const int ReplyTimeout = 1000;

        private readonly int mPort;
        private readonly UdpClient mClient;

        public UDPClient() : this(DefaultUdpServerPort) { }

        public UDPClient(int udpServerPort)
        {
            mPort = udpServerPort;
            mClient = new UdpClient(0);
            mClient.EnableBroadcast = true;
            mClient.Client.ReceiveTimeout = ReplyTimeout;
        }

        public void Dispose() { mClient.Close(); }

        private void Send(string address, params object[] fields)
        {
            byte[] request = Encoding.ASCII.GetBytes(string.Join("\n", fields));
            mClient.Send(request, request.Length, new IPEndPoint(IPAddress.Parse(address), mPort));
        }

        private string[] Receive(out IPEndPoint from)
        {
            from = null;
            try { return Encoding.ASCII.GetString(mClient.Receive(ref from)).Split('\n'); }
            catch (SocketException) { return null; }
        }

        private string[] Request(string address, params object[] fields)
        {
            Send(address, fields);
            IPEndPoint from;
            return Receive(out from);
        }

        private bool Command(string address, params object[] fields)
        {
            string[] reply = Request(address, fields);
            return reply != null && reply[0] == "OK";
        }

        /// <summary>Reply to DETECT: serial, name, DHCP (0/1), IP, mask, gateway, RTOS, HW platform, DNS 1, DNS 2.</summary>
        private DeviceDescription ReadDescription(string[] reply)
        {
            if (reply == null || reply.Length < 11 || reply[0] != "DEVICE")
                return null;
            DeviceDescription device = new DeviceDescription();
            device.SerialNumber = reply[1];
            device.DeviceName = reply[2];
            device.DHCPEnabled = reply[3] == "1";
            device.IPAddress = reply[4];
            device.IPMask = reply[5];
            device.IPGateway = reply[6];
            device.RTOS = reply[7];
            device.HwPlatform = (MiniPlcHwPlatform)Enum.Parse(typeof(MiniPlcHwPlatform), reply[8]);
            device.Dns1 = reply[9];
            device.Dns2 = reply[10];
            device.UdpServerPort = mPort;
            device.Changed = false;
            return device;
        }

        /// <summary>Every device answering the broadcast, then the ones added by hand that didn't answer it.</summary>
        public List<DeviceDescription> DetectAllDevices(List<DeviceDescription> manuallyAdded)
        {
            List<DeviceDescription> devices = new List<DeviceDescription>();
            Send(IPAddress.Broadcast.ToString(), "DETECT");
            IPEndPoint from;
            string[] reply;
            while ((reply = Receive(out from)) != null)
            {
                DeviceDescription device = ReadDescription(reply);
                if (device != null)
                    devices.Add(device);
            }
            foreach (DeviceDescription manual in manuallyAdded)
                if (!devices.Exists(d => d.SerialNumber == manual.SerialNumber))
                    devices.Add(manual);
            return devices;
        }

        /// <summary>Asks the device at the address entered by hand; null when it doesn't answer.</summary>
        public DeviceDescription GetDeviceDescriptionManually(string ipAddress, MiniPlcHwPlatform hwPlatform, List<DeviceDescription> manuallyAdded, out bool alreadyAdded)
        {
            alreadyAdded = false;
            DeviceDescription device = ReadDescription(Request(ipAddress, "DETECT"));
            if (device == null)
                return null;
            device.IPAddress = ipAddress;
            device.HwPlatform = hwPlatform;
            device.DifferentIpRanges = true;
            device.Changed = false;
            alreadyAdded = manuallyAdded.Exists(d => d.IPAddress == ipAddress && d.UdpServerPort == device.UdpServerPort);
            return device;
        }

        /// <summary>Reply to GETINFO: "INFO", then the fields of GeneralInfo in their order; null when the device doesn't answer.</summary>
        public GeneralInfo GetGeneralInformation(string ipAddress, string serialNumber)
        {
            string[] r = Request(ipAddress, "GETINFO", serialNumber);
            if (r == null || r.Length < 14 || r[0] != "INFO")
                return null;
            GeneralInfo info = new GeneralInfo();
            info.SPLCFirmware = r[1];
            info.RuntimeAccessUserName = r[2];
            info.RuntimeUserPassword = r[3];
            info.TCPDataAccessPort = int.Parse(r[4]);
            info.WebReadUser = r[5];
            info.WebReadUserPassword = r[6];
            info.WebWriteUser = r[7];
            info.WebWriteUserPassword = r[8];
            info.TCPIPMem = int.Parse(r[9]);
            info.Connections = int.Parse(r[10]);
            info.Timeout = int.Parse(r[11]);
            info.ExtendedNetProperties.Dns1Ip = r[12];
            info.ExtendedNetProperties.Dns2Ip = r[13];
            return info;
        }

        public bool SetNamePasswordAndTCPPort(string ipAddress, string serialNumber, string userName, string password, int tcpPort)
        {
            return Command(ipAddress, "SETLOGIN", serialNumber, userName, password, tcpPort);
        }

        public bool SetDeviceNameAndLanguage(string ipAddress, string serialNumber, string deviceName, string language, int lcdDelay, int lcdContrast)
        {
            return Command(ipAddress, "SETNAME", serialNumber, deviceName, language, lcdDelay, lcdContrast);
        }

        public bool Reboot(string ipAddress, string serialNumber)
        {
            return Command(ipAddress, "REBOOT", serialNumber);
        }

        public bool SetWebUserNamesAndPasswords(string ipAddress, string serialNumber, string readUser, string readPassword,
            string writeUser, string writePassword, int tcpIpMem, int connections, int timeout)
        {
            return Command(ipAddress, "SETWEB", serialNumber, readUser, readPassword, writeUser, writePassword, tcpIpMem, connections, timeout);
        }

        /// <summary>Broadcast: the device may not be reachable at its present address, so it is named by serial number only.</summary>
        public bool SetIPAddress(string serialNumber, bool dhcpEnabled, string ipAddress, string ipMask, string ipGateway)
        {
            return Command(IPAddress.Broadcast.ToString(), "SETIP", serialNumber, dhcpEnabled ? 1 : 0, ipAddress, ipMask, ipGateway);
        }

        public bool SetExtendedNetworkProperties(string ipAddress, string serialNumber, string dns1, string dns2)
        {
            return Command(ipAddress, "SETDNS", serialNumber, dns1, dns2);
        }

        public bool ClearWebDirectory(string ipAddress, string serialNumber)
        {
            return Command(ipAddress, "CLEARWEB", serialNumber);
        }
    }
}
