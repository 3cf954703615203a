// Description:    Realization of client update channnel over serial RS232/RS485 port

using System;
using System.Xml;
using System.Text;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using System.Threading;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.UDPChannel;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels
{
    /// <summary>
    /// Data channel that moves raw bytes either through a local serial port or, on non-DataServer
    /// hosts set to MiniPLCConverter mode, through UDP broadcast datagrams to port 8002. In
    /// converter mode, incoming datagrams are drained into a growable ring buffer and read from
    /// there. Open must run before Read, Write or WaitForData, and Close releases both transports
    /// and raises OnDisconnect.
    /// </summary>
    public class SerialClientUpdateChannel : IClientDataUpdateChannel
    {
        /// <summary>
        /// Request codes for IoControl; each one only changes the open serial port, so in converter
        /// mode they have no effect.
        /// </summary>
        public const int Ioctl_SetParity    = 1;
        public const int Ioctl_SetBaudRate  = 2;
        public const int Ioctl_SetRts       = 3;
        public const int Ioctl_SetDtr       = 4;

        /// <summary>
        /// True when the platform reports PlatformID.Unix or the raw value 128; Open uses it to
        /// choose the serial ReadTimeout.
        /// </summary>
        private static readonly bool m_is_unix = ((System.Environment.OSVersion.Platform == PlatformID.Unix) || ((int)System.Environment.OSVersion.Platform == 128));

        HostType m_host_type;
        SerialClientOpenChannelParameters m_serial_client_open_parameters;
        Hashtable m_ChannelDependentGuids;
        string m_name;
        Guid m_instance_guid;

        /// <summary>
        /// Null until Open succeeds in serial mode, and also whenever the converter is in use;
        /// Close sets it back to null.
        /// </summary>
        public System.IO.Ports.SerialPort m_port;
        /// <summary>
        /// UDP socket used only in converter mode; Opened treats a non-null socket as an open
        /// channel.
        /// </summary>
        private Socket mMiniPLCConverterSocket;
        /// <summary>
        /// Holds received converter bytes until Read or WaitForData takes them; it starts at 1024
        /// bytes and grows in AddData when data would not fit.
        /// </summary>
        private UdpReceiveBuffer mUdpReceiveBuffer;
        private System.Net.EndPoint mDestinationEndPoint;
        private System.Net.EndPoint mReceiveEndPoint;
        /// <summary>
        /// Shared 384-byte scratch array, created in converter mode, used both for outgoing frames
        /// (prefix byte plus payload) and as the receive target in FillMiniPLCConverterBuffer.
        /// </summary>
        private byte[] mTmpBuffer;

        public SerialClientUpdateChannel()
        {
            // Defaults are PortName "3", DevelopmentPortName "1", no handshake, no parity, one
            // stop bit, 9600 baud and 8 data bits; LoadFromXML starts from the same values.
            m_serial_client_open_parameters = new SerialClientOpenChannelParameters("3", "1",
                                               System.IO.Ports.Handshake.None, System.IO.Ports.Parity.None,
                                               System.IO.Ports.StopBits.One, 9600, 8);
            Name = "SerialChannel";
            // With the DataServer host type the channel always takes the serial path, whatever the
            // mode setting is.
            m_host_type = HostType.DataServer;
            m_ChannelDependentGuids = new Hashtable();
            m_PortMonitorActive = false;
        }

        private bool DoNotUseMiniPLCConverter
        {
            get
            {
                // Converter mode needs both a host type other than DataServer and
                // DevelopmentPortMode set to MiniPLCConverter; either condition alone keeps the
                // serial port path. Every transport branch in the class reads this property, so
                // Host and OpenParameters should not change between Open and Close.
                return ((m_host_type == HostType.DataServer) ||
                        (m_serial_client_open_parameters.DevelopmentPortMode != SerialClientOpenChannelParameters.SerialPortMode.MiniPLCConverter));
            }
        }

        //IClientDataUpdateChannel implementation
        public System.IO.Stream BaseStream
        {
            get
            {
                // Only the serial path has a stream; in converter mode, or before Open, this
                // returns null.
                if (m_port != null)
                    return m_port.BaseStream;
                return (System.IO.Stream)null;
            }
        }

        public int ReadBlock(byte[] buffer, int offset, int max_length, TimeSpan tm_out)
        {
            // The result of the wait is not checked, so Read runs after the timeout either way and
            // may return fewer bytes than max_length, or 0.
            WaitForData(tm_out, max_length);
            return Read(buffer, offset, max_length);
        }

        public int Read(byte[] buffer, int offset, int max_length)
        {
            try
            {
                int count = 0;
                if (DoNotUseMiniPLCConverter)
                {
                    // Any exception from the port, such as a timeout with no data or a null port
                    // before Open, is caught below and turns into a return value of 0.
                    count = m_port.Read(buffer, offset, max_length);
                }
                else
                {
                    // The socket's pending bytes are first moved into the ring buffer, then served
                    // from there; mTmpBuffer is used as scratch space, so this must not be called
                    // while Write is using that buffer.
                    FillMiniPLCConverterBuffer(mTmpBuffer);
                    count = mUdpReceiveBuffer.GetData(buffer, offset, max_length);
                }
                // Monitor events are raised only for a positive count, and they carry the caller's
                // buffer slice that was just filled.
                if (count > 0)
                    if (PortMonitorActive)
                        LaunchDataTransmissionEvent(new TransmittedDataDescription(TransmittedDataDirection.In, buffer, offset, count));
                return count;
            }
            catch
            {
            }
            return 0;
        }

        private void FillMiniPLCConverterBuffer(byte[] buffer)
        {
            // Available is polled so that Receive is called only when data is pending; at most
            // min(Available, 384) bytes are moved into the ring buffer per call.
            int length = mMiniPLCConverterSocket.Available;
            if (length > 0)
            {
                int received = mMiniPLCConverterSocket.Receive(buffer, 0, Math.Min(length, buffer.Length), SocketFlags.None);
                // Received bytes go into the ring buffer as they are, with no prefix byte
                // stripped, unlike the outgoing frames built in Write.
                mUdpReceiveBuffer.AddData(buffer, 0, received);
            }
        }

        public void Write(byte[] buffer, int offset, int length)
        {
            try
            {
                if (DoNotUseMiniPLCConverter)
                {
                    // Serial path writes the bytes unchanged; exceptions from either path are
                    // caught and dropped, so the caller gets no error signal.
                    m_port.Write(buffer, offset, length);
                }
                else
                {
                    // Data frames to the converter start with byte 2, while the configuration
                    // frames sent in Open start with byte 1. For example, 5 payload bytes go out
                    // as a 6-byte datagram to the broadcast address on port 8002.
                    mTmpBuffer[0] = 2;
                    Array.Copy(buffer, offset, mTmpBuffer, 1, length);
                    mMiniPLCConverterSocket.SendTo(mTmpBuffer, 0, length + 1, SocketFlags.None, mDestinationEndPoint);
                }
                // The Out event reports the caller's payload without the prefix byte.
                if (PortMonitorActive)
                	LaunchDataTransmissionEvent(new TransmittedDataDescription(TransmittedDataDirection.Out, buffer, offset, length));
            }
            catch
            {
            }
        }

        public bool WaitForData(TimeSpan tm_out, int length)
        {
            try
            {
                //   проверить поступление весети байт на вход.
                int tout = (int)System.Math.Ceiling(tm_out.TotalMilliseconds / 200.0);
                do
                {
                    if (DoNotUseMiniPLCConverter)
                    {
                        if (m_port.BytesToRead >= length)
                            return true;
                    }
                    else
                    {
                        // In converter mode each poll first pulls pending datagrams into the ring
                        // buffer, so the length test below sees data that has arrived since the
                        // last call.
                        FillMiniPLCConverterBuffer(mTmpBuffer);
                        if (mUdpReceiveBuffer.Length >= length)
                            return true;
                    }
                    Thread.Sleep(200);
                }
                while (tout-- > 0);
            }
            catch (Exception)
            {
            }
            // Returns false on timeout and also when any exception occurs, for example if the
            // channel is not open.
            return false;
        }

        public bool WaitForData(TimeSpan tm_out)
        {
            // Waits for at least one byte.
            return WaitForData(tm_out, 1);
        }

        //IDataUpdateChannel implementation
        public string Name
        {
            get { return this.m_name; }
            set { this.m_name = value; }
        }

        public string Description
        {
            get { return "Serial channel (RS232/RS485)"; }
        }

        public Guid InstanceGUID
        {
            get { return m_instance_guid; }
            set { m_instance_guid = value; }
        }

        public Guid ChannelGuid
        {
			get { return ChannelGUID; }
        }

        /// <summary>
        /// Identifies the channel type, and is the same for every instance; InstanceGUID is the
        /// value that distinguishes one configured instance from another.
        /// </summary>
        public static readonly Guid ChannelGUID = new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");

        private ConnectDelegate m_OnConnect;
        public event ConnectDelegate OnConnect
        {
            // Synchronized add and remove lock on this instance, so subscribers can be added or
            // removed from different threads; the same pattern is used for the other events.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_OnConnect += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_OnConnect -= value; }
        }

        private DisconnectDelegate m_OnDisconnect;
        public event DisconnectDelegate OnDisconnect
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_OnDisconnect += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_OnDisconnect -= value; }
        }

        private ErrorDelegate m_OnError;
        public event ErrorDelegate OnError
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_OnError += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_OnError -= value; }
        }

        private DataTransmittedDelegate m_OnDataTransmitted;
        public event DataTransmittedDelegate OnDataTransmitted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_OnDataTransmitted += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_OnDataTransmitted -= value; }
        }

        public Hashtable ChannelDependentGuids
        {
            get { return m_ChannelDependentGuids; }
        }

        public IUpdateChannelSetParameters ChannelParameters
        {
            // This channel has no settable parameters: the getter returns null and the setter
            // ignores its value.
            get { return null; }
            set { }
        }

        public IUpdateChannelOpenParameters OpenParameters
        {
            get
            {
                return m_serial_client_open_parameters;
            }
            // The as cast stores null when the value is not a SerialClientOpenChannelParameters,
            // and later use of the field would then fail.
            set { m_serial_client_open_parameters = value as SerialClientOpenChannelParameters; }
        }

        public void Close()
        {
            try
            {
                // Each transport is closed in its own try block, so a failure closing the port
                // still lets the socket close and OnDisconnect fire.
                if ((m_port != null) && (m_port.IsOpen))
                    m_port.Close();
            }
            catch
            {
            }
            try
            {
                if (mMiniPLCConverterSocket != null)
                    mMiniPLCConverterSocket.Close();
            }
            catch
            {
            }

            // OnDisconnect is raised even if nothing was open.
            if (m_OnDisconnect != null)
                m_OnDisconnect(this);
            // Clearing the references makes Opened false. mTmpBuffer and the endpoints are kept,
            // and Open recreates them in converter mode.
            m_port = null;
            mMiniPLCConverterSocket = null;
            mUdpReceiveBuffer = null;
        }

        public HostType Host
        {
            get { return m_host_type; }
            set { m_host_type = value; }
        }

        public void Open()
        {
            // Any earlier socket or port is released first, so Open can be called again to
            // reconnect with new parameters.
            if (mMiniPLCConverterSocket != null)
            {
                mMiniPLCConverterSocket.Close();
                mMiniPLCConverterSocket = null;
            }
            if (m_port != null)
            {
                if (m_port.IsOpen)
                    m_port.Close();
                m_port = null;
            }

            if (DoNotUseMiniPLCConverter)
            {
                // A DataDevelopment host uses DevelopmentPortName; every other host uses PortName.
                String _port_name = (m_host_type == HostType.DataDevelopment) ? m_serial_client_open_parameters.DevelopmentPortName : m_serial_client_open_parameters.PortName;
                try
                {
                    // A purely numeric name, such as the default "3", is turned into a
                    // platform-specific name by Auxiliary. A non-numeric name makes XmlConvert
                    // throw, and the empty catch keeps that name as given.
                    int port_number = System.Xml.XmlConvert.ToInt32(_port_name);
                    _port_name = Auxiliary.CreatePlatformDependentSerialPortName(port_number, false);
                }
                catch
                {
                }

                try
                {
                	if (PortMonitorActive)
                    	LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Opening port '{0}'", _port_name)));
                    m_port = new System.IO.Ports.SerialPort(_port_name, m_serial_client_open_parameters.BaudRate,
                                                                          m_serial_client_open_parameters.ParityProp, m_serial_client_open_parameters.DataBits,
                                                                          m_serial_client_open_parameters.StopBitsProp);
                }
                catch (Exception e)
                {
                	if (PortMonitorActive)
                    	LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Opening port exception: {0}", e.Message)));
                    // Only the message and the inner exception of the constructor failure are
                    // passed on to the caller.
                    throw new ClientDataUpdateChannelException(e.Message, e.InnerException);
                }

                m_port.Handshake = m_serial_client_open_parameters.HandshakeProp;
                if (m_is_unix)
                {
                    // ReadTimeout is 1 ms on Unix and 0 elsewhere, so Read returns almost at once
                    // instead of blocking.
                    m_port.ReadTimeout = 1;
                }
                else
                {
                    m_port.ReadTimeout = 0;
                }
                if (!m_port.IsOpen)
                {
                    try
                    {
                        // OnConnect fires only after a successful Open. On failure, OnError
                        // receives the original exception before the wrapped one is thrown.
                        m_port.Open();
                        if (m_OnConnect != null)
                            m_OnConnect(this);
                    }
                    catch (Exception e)
                    {
                        if (m_OnError != null)
                            m_OnError(this, e);
                        throw new ClientDataUpdateChannelException(e.Message, e.InnerException);
                    }
                }
            }
            else
            {
                mMiniPLCConverterSocket = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
                // Broadcast must be enabled before SendTo can target IPAddress.Broadcast.
                mMiniPLCConverterSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

                mUdpReceiveBuffer = new UdpReceiveBuffer(1024 * 1);
                mDestinationEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Broadcast, 8002);
                // This receive endpoint is not used by any method shown here.
                mReceiveEndPoint = new System.Net.IPEndPoint(0, 0);
                mTmpBuffer = new byte[384];

                // The configuration frame is sent three times, 500 ms apart, so Open blocks for
                // about 1.5 s. With the defaults, the frame is byte 1 followed by "1,9600,8,0,1"
                // (DevelopmentPortName, baud rate, data bits, parity and stop bits as integers).
                for (int i = 0; i < 3; i++)
                {
                    mTmpBuffer[0] = 1;
                    // The converter always gets DevelopmentPortName, whatever the host type,
                    // because this branch runs only for non-DataServer hosts.
                    byte[] data = Encoding.ASCII.GetBytes(string.Format("{0},{1},{2},{3},{4}",
                                    m_serial_client_open_parameters.DevelopmentPortName,
                                    m_serial_client_open_parameters.BaudRate,
                                    m_serial_client_open_parameters.DataBits,
                                    (int)m_serial_client_open_parameters.ParityProp,
                                    (int)m_serial_client_open_parameters.StopBitsProp
                                    ));
                    Array.Copy(data, 0, mTmpBuffer, 1, data.Length);
                    mMiniPLCConverterSocket.SendTo(mTmpBuffer, 0, data.Length + 1, SocketFlags.None, mDestinationEndPoint);
                    System.Threading.Thread.Sleep(500);
                }

                // OnConnect fires with no reply from the converter, because UDP sending gives no
                // confirmation.
                if (m_OnConnect != null)
                    m_OnConnect(this);
            }
        }

        public bool Opened
        {
            get
            {
                // The converter path counts as open once the socket exists, because datagram
                // sockets have no connection state.
                if (DoNotUseMiniPLCConverter)
                    return ((m_port != null) && (m_port.IsOpen));
                return mMiniPLCConverterSocket != null;
            }
        }

        public void ClearInput()
        {
            if (Opened)
            {
                try
                {
                    if (DoNotUseMiniPLCConverter)
                    {
                        m_port.DiscardInBuffer();
                    }
                    else
                    {
                        // Pending datagrams are received into a throwaway array so they don't
                        // reach the ring buffer, and the ring buffer is then emptied. Exceptions
                        // are swallowed, like in Read and Write.
                        int len = mMiniPLCConverterSocket.Available;
                        if (len > 0)
                        {
                            byte[] a = new byte[len];
                            mMiniPLCConverterSocket.Receive(a);
                        }
                        mUdpReceiveBuffer.Clear();
                    }
                }
                catch
                {
                }
            }
        }

        public void IoControl(int requestCode, int value)
        {
            switch (requestCode)
            {
                // The integer is cast directly to System.IO.Ports.Parity, so the caller must pass
                // a valid enum value.
                case Ioctl_SetParity:
                    if (m_port != null)
                        m_port.Parity = (System.IO.Ports.Parity)value;
                    break;
                case Ioctl_SetBaudRate:
                    if (m_port != null)
                        m_port.BaudRate = value;
                    break;
                case Ioctl_SetRts:
                    // Only 1 enables RTS; any other value disables it. DTR below follows the same
                    // rule, and unknown request codes are ignored.
                    if (m_port != null)
                        m_port.RtsEnable = (value == 1);
                    break;
                case Ioctl_SetDtr:
                    if (m_port != null)
                        m_port.DtrEnable = (value == 1);
                    break;
            }
        }

        public void SaveToXML(System.Xml.XmlWriter writer)
        {
            // The element names here must match the case labels in LoadFromXML. The enums are
            // written by their names, and LoadFromXML parses them back by name.
            writer.WriteElementString("PortName", m_serial_client_open_parameters.PortName);
            writer.WriteElementString("DevelopmentPortName", m_serial_client_open_parameters.DevelopmentPortName);
            writer.WriteElementString("Handshake", m_serial_client_open_parameters.HandshakeProp.ToString());
            writer.WriteElementString("Parity", m_serial_client_open_parameters.ParityProp.ToString());
            writer.WriteElementString("StopBits", m_serial_client_open_parameters.StopBitsProp.ToString());
            writer.WriteElementString("BaudRate", System.Xml.XmlConvert.ToString(m_serial_client_open_parameters.BaudRate));
            writer.WriteElementString("DataBits", System.Xml.XmlConvert.ToString(m_serial_client_open_parameters.DataBits));
            writer.WriteElementString("DevelopmentPortMode", m_serial_client_open_parameters.DevelopmentPortMode.ToString());
        }

        public void LoadFromXML(System.Xml.XmlReader channel_params_reader)
        {
            // Resetting to defaults first means an element missing from the XML keeps its default
            // value instead of a value from an earlier load.
            m_serial_client_open_parameters = new SerialClientOpenChannelParameters("3", "1",
                                                                                    System.IO.Ports.Handshake.None, System.IO.Ports.Parity.None,
                                                                                    System.IO.Ports.StopBits.One, 9600, 8);

            while (Auxiliary.ReadAndMoveToContent(channel_params_reader))
            {
                // Empty elements are skipped, so such a setting keeps its default.
                if ((channel_params_reader.NodeType == XmlNodeType.Element) && !channel_params_reader.IsEmptyElement)
                {
                    switch (channel_params_reader.LocalName)
                    {
                        case "PortName":
                            m_serial_client_open_parameters.PortName = channel_params_reader.ReadString();
                            break;
                        case "DevelopmentPortName":
                            m_serial_client_open_parameters.DevelopmentPortName = channel_params_reader.ReadString();
                            break;
                        case "Handshake":
                            m_serial_client_open_parameters.HandshakeProp = (System.IO.Ports.Handshake)Auxiliary.EnumParse(typeof(System.IO.Ports.Handshake), channel_params_reader.ReadString());
                            break;
                        case "Parity":
                            m_serial_client_open_parameters.ParityProp = (System.IO.Ports.Parity)Auxiliary.EnumParse(typeof(System.IO.Ports.Parity), channel_params_reader.ReadString());
                            break;
                        case "StopBits":
                            m_serial_client_open_parameters.StopBitsProp = (System.IO.Ports.StopBits)Auxiliary.EnumParse(typeof(System.IO.Ports.StopBits), channel_params_reader.ReadString());
                            break;
                        case "BaudRate":
                            // A non-numeric BaudRate or DataBits makes XmlConvert throw a
                            // FormatException, which is not caught here and stops the load.
                            m_serial_client_open_parameters.BaudRate = System.Xml.XmlConvert.ToInt32(channel_params_reader.ReadString());
                            break;
                        case "DataBits":
                            m_serial_client_open_parameters.DataBits = System.Xml.XmlConvert.ToInt32(channel_params_reader.ReadString());
                            break;
                        case "DevelopmentPortMode":
                            m_serial_client_open_parameters.DevelopmentPortMode = (SerialClientOpenChannelParameters.SerialPortMode)Auxiliary.EnumParse(typeof(SerialClientOpenChannelParameters.SerialPortMode), channel_params_reader.ReadString());
                            break;
                    }
                }
                // Reading stops at the closing ChannelParams element, or earlier if
                // ReadAndMoveToContent returns false, so the reader is left at that end tag for
                // the caller.
                if ((channel_params_reader.LocalName == "ChannelParams") && (channel_params_reader.NodeType == XmlNodeType.EndElement))
                    break;
            }
        }

        /// <summary>
        /// Read, Write and Open call this only when PortMonitorActive is true; it calls the
        /// subscribers on the current thread.
        /// </summary>
        public void LaunchDataTransmissionEvent(TransmittedDataDescription dataDescription)
        {
            if (m_OnDataTransmitted != null)
                m_OnDataTransmitted(dataDescription);
        }

        /// <summary>
        /// Volatile, so a monitor switch made on another thread is seen by the reading and writing
        /// code.
        /// </summary>
        private volatile bool m_PortMonitorActive;
        public bool PortMonitorActive
        {
            get { return m_PortMonitorActive; }
            set { m_PortMonitorActive = value; }
        }
    }

    #region SerialClientOpenChannelParameters

    /// <summary>
    /// Holds the open settings. PortName is used by DataServer hosts and DevelopmentPortName by
    /// development hosts or the converter, and the mode chooses between the serial and UDP
    /// transports.
    /// </summary>
    public class SerialClientOpenChannelParameters : IUpdateChannelOpenParameters
    {
        string m_port_name;
        string m_development_port_name;
        System.IO.Ports.Handshake m_handshake;
        System.IO.Ports.Parity m_parity;
        System.IO.Ports.StopBits m_stopbits;
        int m_baudrate;
        int m_databits;
        private SerialPortMode mDevelopmentPortMode;

        public string PortName
        {
            get { return m_port_name; }
            set { m_port_name = value; }
        }

        public string DevelopmentPortName
        {
            get { return m_development_port_name; }
            set { m_development_port_name = value; }
        }

        public SerialPortMode DevelopmentPortMode
        {
            get { return mDevelopmentPortMode; }
            set { mDevelopmentPortMode = value; }
        }

        public System.IO.Ports.Handshake HandshakeProp
        {
            get { return m_handshake; }
            set { m_handshake = value; }
        }

        public System.IO.Ports.Parity ParityProp
        {
            get { return m_parity; }
            set { m_parity = value; }
        }

        public System.IO.Ports.StopBits StopBitsProp
        {
            get { return m_stopbits; }
            set { m_stopbits = value; }
        }

        public int BaudRate
        {
            get { return m_baudrate; }
            set { m_baudrate = value; }
        }

        public int DataBits
        {
            get { return m_databits; }
            set { m_databits = value; }
        }

        public SerialClientOpenChannelParameters(string port_name, string development_port_name, System.IO.Ports.Handshake handshake,
                                                        System.IO.Ports.Parity parity, System.IO.Ports.StopBits stopbits, int baudrate, int databits)
        {
            // Every new instance starts in Normal mode, and only the DevelopmentPortMode setter or
            // LoadFromXML switches it to MiniPLCConverter.
            mDevelopmentPortMode = SerialPortMode.Normal;
            m_port_name = port_name;
            m_development_port_name = development_port_name;
            m_handshake = handshake;
            m_parity = parity;
            m_stopbits = stopbits;
            m_baudrate = baudrate;
            m_databits = databits;
        }

        #region Nested type: SerialPortMode

        /// <summary>
        /// The integer values are not written to XML; SaveToXML stores the names Normal or
        /// MiniPLCConverter.
        /// </summary>
        public enum SerialPortMode
        {
            Normal = 0,
            MiniPLCConverter = 1
        }

        #endregion
    };

    #endregion
}
