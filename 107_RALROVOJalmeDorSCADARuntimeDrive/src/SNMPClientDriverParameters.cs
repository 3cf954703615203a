using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using SnmpSharpNet;
using Quality = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality;
using CommunicationBlock = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationBlockStatus;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SNMPClient
{
    #region CLASS SNMPClientDriverParameters
    public class SNMPClientDriverParameters : IDriverParameters
    {
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new SNMPClientDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new SNMPClientDriver(), this, writer);
        public string DefaultName => "sNMPClientDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        #region Fields
        /// <summary>
        /// The variable to store the time for waiting response.
        /// </summary>
        int m_ReceiveTimeout;

        /// <summary>
        /// The variable to store the delay between requests.
        /// </summary>
        int m_PauseBetweenRequests;

        /// <summary>
        /// The variable to store maximum count of OIDs the update request can obtain.
        /// </summary>
        int m_MaxOIDCountInRequest;
        
        /// <summary>
        /// The variable to store the protocol version of SNMP message.
        /// </summary>
        SnmpVersion m_SnmpVersion;

        /// <summary>
        /// The variable to store the number of scans, after which signalized trap variable goes to default state.
        /// </summary>
        int m_TrapSignalRisingEdgeDuration;

        /// <summary>
        /// The variable to store the community stringof SNMP V1 or V2 message.
        /// </summary>
        string m_CommunityString;

        /// <summary>
        /// The variable to store the port of UDP socket to listen to SNMP traps on.
        /// </summary>
        int m_TrapPort;
        #endregion Fields

        #region Accessors
        /// <summary>
        /// Gets or sets the value denoting the time for waiting response.
        /// </summary>
        public int ReceiveTimeout
        {
            get { return m_ReceiveTimeout; }
            set { m_ReceiveTimeout = value; }
        }

        /// <summary>
        /// Gets or sets the value denoting the delay between requests.
        /// </summary>
        public int PauseBetweenRequests
        {
            get { return m_PauseBetweenRequests; }
            set { m_PauseBetweenRequests = value; }
        }

        /// <summary>
        /// Gets or sets the value denoting maximum count of OIDs the update request can obtain.
        /// </summary>
        public int MaxOIDCountInRequest
        {
            get { return m_MaxOIDCountInRequest; }
            set { m_MaxOIDCountInRequest = value; }
        }

        /// <summary>
        /// Gets or sets the value denoting the  protocol version of SNMP message.
        /// </summary>
        public SnmpVersion SnmpVersion
        {
            get { return m_SnmpVersion; }
            set { m_SnmpVersion = value; }
        }

        /// <summary>
        /// Gets or sets the value denoting the number of scans, after which signalized trap variable goes to default state.
        /// </summary>
        public int TrapSignalRisingEdgeDuration
        {
            get { return m_TrapSignalRisingEdgeDuration; }
            set { m_TrapSignalRisingEdgeDuration = value; }
        }

        /// <summary>
        /// Gets or sets the value denoting the community stringof SNMP V1 or V2 message.
        /// </summary>
        public string CommunityString
        {
            get { return m_CommunityString; }
            set { m_CommunityString = value; }
        }

        /// <summary>
        /// Gets or sets the value denoting the port of UDP socket to listen to SNMP traps on.
        /// </summary>
        public int TrapPort
        {
            get { return m_TrapPort; }
            set { m_TrapPort = value; }
        }
        #endregion Accessors

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the SNMPClientDriverParameters class.
        /// </summary>
        public SNMPClientDriverParameters()
        {
            m_ReceiveTimeout = 1000;
            m_PauseBetweenRequests = 50;
            m_SnmpVersion = SnmpVersion.Ver2;
            m_MaxOIDCountInRequest = 10;
            m_TrapSignalRisingEdgeDuration = 5;
            m_CommunityString = "public";
            m_TrapPort = 162;
        }
        #endregion Constructors
    }
    #endregion CLASS SNMPClientDriverParameters

    #region CLASS SNMPClientAuxiliary
    partial class SNMPClientAuxiliary
    {
        #region Methods
        /// <summary>
        /// Create hexadecimal representation of byte array.
        /// </summary>
        /// <param name="bytes">Byte array to transform.</param>
        /// <param name="offset">Starting position of byte array.</param>
        /// <param name="length">Length of byte array transformated.</param>
        /// <param name="bytesPerLine">Count of bytes representated in one line.</param>
        public static string HexDump(byte[] bytes, int offset, int length, int bytesPerLine)
        {  
            if (bytes == null)
                return "<null>";

            // if length is zero then dump entire byte[] array
            // length of the buffer is truncated if it is longer 
            // than the length of the byte[] array
            int buflength = bytes.Length;
            if (length != 0) buflength = Math.Min(length, bytes.Length);

            // hex lookup table (for speed)
            char[] hexchars =
                   { '0','1','2','3','4','5','6','7',
                     '8','9','A','B','C','D','E','F' };

            // offset of the hex values on the line - e.g. characters into the line 
            int hexoffset = 11;                                                                 

            //position in line where ascii output begins
            int asciioffset = hexoffset + (bytesPerLine * 3) + ((bytesPerLine - 1) / 8) + 2;       

            // position in the line where line ends
            int eolmarker = asciioffset + bytesPerLine + System.Environment.NewLine.Length;              

            // set up a template space padded character array to hold line output
            char[] line_template = (new string(' ', eolmarker - 2) + 
                System.Environment.NewLine).ToCharArray();

            // calculate the lines in the dump
            int lines = (buflength + bytesPerLine - 1) / bytesPerLine;      
            // create a StringBuilder with the appropiate starting size 
            // for speed
            StringBuilder sb = new StringBuilder(lines * eolmarker);

            // iterate thru the lines
            for (int l = offset; l < buflength; l += bytesPerLine)
            {   
                char[] line = (char[])line_template.Clone();

                // position integer into string ala C Runtime
                // avoids a lot of code, and the number fits the max size
                // so there is no need to repeat the buffer size check on 
                // the StringBuilder

                line[0] = hexchars[(0xF0000000 & l) >> 28];          // str_addr - first 4 bits
                line[1] = hexchars[(0x0F000000 & l) >> 24];          // str_addr - second 4 bits
                line[2] = hexchars[(0x00F00000 & l) >> 20];          // str_addr - third 4 bits
                line[3] = hexchars[(0x000F0000 & l) >> 16];          // str_addr - fourth 4 bits
                line[4] = hexchars[(0x0000F000 & l) >> 12];          // str_addr - fifth 4 bits
                line[5] = hexchars[(0x00000F00 & l) >> 8];           // str_addr - sixth 4 bits
                line[6] = hexchars[(0x000000F0 & l) >> 4];           // str_addr - seventh 4 bits
                line[7] = hexchars[(0x0000000F & l)];                // str_addr - eightth 4 bits

                int hexpos = hexoffset;
                int asciipos = asciioffset;

                for (int b = 0; b < bytesPerLine; b++)
                {
                    if( b > 0 && (b % 8) == 0 ) hexpos++;                       // add an extra space every 8 places
                    
                    if ((l + b) >= buflength)
                    {
                        // pad this position
                        line[hexpos] = ' ';
                        line[hexpos + 1] = ' ';
                        line[asciipos] = ' ';
                    }
                    else
                    {
                        byte by = bytes[l + b];

                        line[hexpos] = hexchars[(byte)(0xF0 & by) >> 4];     // first 4 bits
                        line[hexpos + 1] = hexchars[(byte)(0x0F & by)];      // second 4 bits
                       
                        // second represenation as ASCII display 
                        // ( 183 is the unicode representation of the raised dot character )
                        line[asciipos] = by >= 0x20 ? (char)by : (char)183;    

                    }
                    hexpos += 3;
                    asciipos += 1;
                }
  
                // append line to StringBuilder instance
                sb.Append(line);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Creates pooling map of SNMP variables.
        /// </summary>
        /// <param name="registeredItems">The list of registered variables.</param>
        /// <returns>Pooling map of SNMP variables.</returns>
        public static Dictionary<IPEndPoint, UpdaterItem[]> CreateChunkMap(UpdaterItemsList registeredItems)
        {
            Dictionary<IPEndPoint, UpdaterItem[]> result = new Dictionary<IPEndPoint, UpdaterItem[]>();
            Dictionary<IPEndPoint, List<UpdaterItem>> addressMap = new Dictionary<IPEndPoint, List<UpdaterItem>>();
            for (int i = 0; i < registeredItems.Count; i++)
            {
                SNMPClientAddress address = (SNMPClientAddress)(registeredItems[i].CommVariable.CommunicationParameters);
                if (!address.IsTrap)
                {
                    IPEndPoint endpoint = GetIPEndpoint(address.Host, address.Port);
                    if (endpoint != null)
                    {
                        List<UpdaterItem> variables = null;
                        if (addressMap.TryGetValue(endpoint, out variables))
                        {
                            variables.Add(registeredItems[i]);
                            addressMap[endpoint] = variables;
                        }
                        else
                        {
                            variables = new List<UpdaterItem>();
                            variables.Add(registeredItems[i]);
                            addressMap.Add(endpoint, variables);
                        }
                    }
                }
            }
            foreach (KeyValuePair<IPEndPoint, List<UpdaterItem>> keyValuePair in addressMap)
            {
                if (keyValuePair.Value.Count > 0)
                {
                    result[keyValuePair.Key] = keyValuePair.Value.ToArray();
                }
            }
            return result;
        }

        /// <summary>
        /// Creates pooling and trap map of SNMP variables.
        /// </summary>
        /// <param name="registeredItems">The list of registered variables.</param>
        /// <param name="poolingMap">Pooling map of SNMP variables.</param>
        /// <param name="trapMap">Trap map of SNMP variables.</param>
        public static void CreatePoolingAndTrapMap(UpdaterItemsList registeredItems, out Dictionary<Oid, UpdaterItem[]> poolingMap, out Dictionary<Oid, UpdaterItem[]> trapMap)
        {
            poolingMap = new Dictionary<Oid, UpdaterItem[]>();
            trapMap = new Dictionary<Oid, UpdaterItem[]>();
            Dictionary<Oid, List<UpdaterItem>> oidMap = new Dictionary<Oid, List<UpdaterItem>>();
            Dictionary<Oid, List<UpdaterItem>> trapMap_list = new Dictionary<Oid, List<UpdaterItem>>();
            for (int i = 0; i < registeredItems.Count; i++)
            {
                SNMPClientAddress address = (SNMPClientAddress)(registeredItems[i].CommVariable.CommunicationParameters);
                if (address.IsTrap)
                {
                    List<UpdaterItem> variables = null;
                    if (trapMap_list.TryGetValue(address.OID, out variables))
                    {
                        variables.Add(registeredItems[i]);
                    }
                    else
                    {
                        variables = new List<UpdaterItem>();
                        variables.Add(registeredItems[i]);
                        trapMap_list.Add(address.OID, variables);
                    }
                }
                else
                {
                    List<UpdaterItem> variables = null;
                    if (oidMap.TryGetValue(address.OID, out variables))
                    {
                        variables.Add(registeredItems[i]);
                    }
                    else
                    {
                        variables = new List<UpdaterItem>();
                        variables.Add(registeredItems[i]);
                        oidMap.Add(address.OID, variables);
                    }
                }
            }
            foreach (KeyValuePair<Oid, List<UpdaterItem>> keyValuePair in oidMap)
            {
                poolingMap.Add(keyValuePair.Key, keyValuePair.Value.ToArray());
            }
            foreach (KeyValuePair<Oid, List<UpdaterItem>> keyValuePair in trapMap_list)
            {
                trapMap.Add(keyValuePair.Key, keyValuePair.Value.ToArray());
            }
        }
        
        /// <summary>
        /// Updates the value and quaility of data item in data updater.
        /// </summary>
        /// <param name="updaterItem">The data item in data updater.</param>
        /// <param name="value">New string value.</param>
        private static void UpdateStringValue(UpdaterItem updaterItem, string value)
        {
            SNMPClientAddress address = (SNMPClientAddress)(updaterItem.CommVariable.CommunicationParameters);
            if(address.ParseStringTypeAsDouble)
            {
                StringBuilder tempValue = new StringBuilder();
                value = value.Trim();
                int startIndex = 0;
                for (; startIndex < value.Length && !char.IsDigit(value[startIndex]); startIndex++);
                if (startIndex > 0 && startIndex < value.Length && value[startIndex - 1] == '-')
                    tempValue.Append('-');
                bool pointFound = false;
                int i = startIndex;
                for (; i < value.Length; i++)
                {
                    if (char.IsDigit(value[i]))
                    {
                        tempValue.Append(value[i]);
                    }
                    if(value[i] == '.' || value[i] == ',')
                    {
                        if (pointFound || i+1 >= value.Length || !char.IsDigit(value[i + 1]))
                        {
                            break;
                        }
                        else
                        {
                            pointFound = true;
                            tempValue.Append('.');
                        }
                    }
                }
                double tempDbVal = 0;
                if (tempValue.Capacity > 0 && double.TryParse(tempValue.ToString(), System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out tempDbVal))
                    updaterItem.CommVariable.SetDoubleValue(ValueSelection.Actual, tempDbVal, RuntimeValueAttributes.NowAndGood, ValueTransformation.UserToRuntime);
                else
                    updaterItem.CommVariable.SetStringValue(ValueSelection.Actual, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.UserToRuntime);
            }
            else
            {
                updaterItem.CommVariable.SetStringValue(ValueSelection.Actual, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.UserToRuntime);
            }
        }
        
        /// <summary>
        /// Initizlize SnmpSharpNet library class, according to passed version.
        /// </summary>
        /// <param name="version">Version of SNMP.</param>
        /// <param name="communityString">Community string for SNMP version 1 or 2.</param>
        /// <param name="isTrap">Flag indicating, if it should be trap packet or not.</param>
        /// <returns>Instance of some library class, that can transfer data throug udp socket.</returns>
        public static SnmpPacket InitializeSNMPPacket(SnmpVersion version, string communityString, bool isTrap)
        {
            SnmpPacket snmpPacket;
            switch (version)
            {
                case SnmpVersion.Ver1:
                    snmpPacket = null;
                    if (isTrap)
                    {
                        snmpPacket = new SnmpV1TrapPacket();
                        ((SnmpV1TrapPacket)snmpPacket).Community.Set(communityString);
                    }
                    else
                    {
                        snmpPacket = new SnmpV1Packet();
                        ((SnmpV1Packet)snmpPacket).Community.Set(communityString);
                    }
                    return snmpPacket;
                case SnmpVersion.Ver2:
                case SnmpVersion.Ver3:
                    SnmpV2Packet packet2 = new SnmpV2Packet();
                    packet2.Community.Set(communityString);
                    return packet2;
                default:
                    SnmpV2Packet packet3 = new SnmpV2Packet();
                    packet3.Community.Set(communityString);
                    return packet3;
            }
        }
        
        /// <summary>
        /// Gets the IPEndpoint from host string name and port.
        /// </summary>
        /// <param name="host">The string denoting the named or IP address.</param>
        /// <param name="port">The port of endpoint.</param>
        /// <returns>The IPEndpoint.</returns>
        public static IPEndPoint GetIPEndpoint(string host, int port)
        {
            IPAddress retVal = null;
            if (!IPAddress.TryParse(host, out retVal))
            {
                IPAddress[] addresses = Dns.GetHostAddresses(host);
                if (addresses.Length > 0)
                    retVal = addresses[0];
                else
                    return null;
            }
            return new IPEndPoint(retVal, port);
        }
        #endregion Methods
    }
    #endregion CLASS SNMPClientAuxiliary

    #region CLASS SNMPClientTrapThread
    /// <summary>
    /// This class represents the thread listening to SNMP traps of the registered variables.
    /// </summary>
    class SNMPClientTrapThread
    {
        #region Constants
        /// <summary>
        /// Denotes the timeout in microseconds of 'Poll' method of underlying socket.
        /// </summary>
        private const int PoolingTimeoutInMicrosSeconds = 1000000;
        #endregion Constants

        #region Fields
        /// <summary>
        /// The thread that executes the listening method.
        /// </summary>
        private Thread m_TrapThread;

        /// <summary>
        /// Buffer to fill data into from socket.      
        /// </summary>
        private byte[] m_ReadBuffer = new byte[16536];

        /// <summary>
        /// Socket over which trap message is received.
        /// </summary>
        Socket m_UdpTrapSocket;

        /// <summary>
        /// The variable to store the SNMP packet (from library) to send or receive via socket.
        /// </summary>
        SnmpPacket m_SnmpPacket;

        /// <summary>
        /// The synchronized flag denoting if this thread is running.
        /// </summary>
        private volatile bool m_Running;

        /// <summary>
        /// The local copy of driver parameters.
        /// </summary>
        SNMPClientDriverParameters m_DriverParameters;

        /// <summary>
        /// Communication channel to signalize data transmission.
        /// </summary>
        IDataUpdateChannel m_CommunicationChannel;

        Dictionary<Oid, UpdaterItem[]> m_TrapMap;
        Dictionary<Oid, UpdaterItem[]> m_PoolingMap;
        #endregion Fields

        #region Constructors
        public SNMPClientTrapThread(UpdaterItemsList registeredItems, SNMPClientDriverParameters driverParameters, IDataUpdateChannel commChannel)
        {
            SNMPClientAuxiliary.CreatePoolingAndTrapMap(registeredItems, out m_PoolingMap, out m_TrapMap);
            m_TrapThread = new Thread(new ThreadStart(Execute));
            m_CommunicationChannel = commChannel;
            m_DriverParameters = driverParameters;
            m_SnmpPacket = SNMPClientAuxiliary.InitializeSNMPPacket(driverParameters.SnmpVersion, driverParameters.CommunityString, true);
            m_UdpTrapSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            m_UdpTrapSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_UdpTrapSocket.Bind(new IPEndPoint(IPAddress.Any, driverParameters.TrapPort));
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Starts the execution of thread.
        /// </summary>
        public void Start()
        {
            m_Running = true;
            m_TrapThread.Start();
        }

        /// <summary>
        /// Stops the execution of thread.
        /// </summary>
        public void Stop()
        {
            m_Running = false;
            m_TrapThread.Join();
            m_UdpTrapSocket.Close();
        }

        /// <summary>
        /// Executes the listening method on this thread.
        /// </summary>
        private void Execute()
        {
            InitQualityOfTrapVariables();
            while (m_Running)
            {
                if (m_UdpTrapSocket.Poll(PoolingTimeoutInMicrosSeconds, SelectMode.SelectRead))
                {
                    EndPoint remoteEndPoint = (EndPoint)new IPEndPoint(IPAddress.Any, m_DriverParameters.TrapPort);
                    int readLength = m_UdpTrapSocket.ReceiveFrom(m_ReadBuffer, ref remoteEndPoint);
                    Oid trapOid = ParseTrapPacket(readLength, remoteEndPoint as IPEndPoint);
                    if (trapOid != null)
                    {
                        if(m_CommunicationChannel.PortMonitorActive)
                        {
                            m_CommunicationChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Trap Oid: {0}", trapOid)));
                        }
                        SignalizeTrap(trapOid, remoteEndPoint as IPEndPoint);
                    }
                }
            }
        }

        /// <summary>
        /// Sets good quality for each trap variable with communication failure or uncertain quality.
        /// </summary>
        private void InitQualityOfTrapVariables()
        {
            foreach(UpdaterItem[] variables in m_TrapMap.Values)
            {
                for (int i = 0; i < variables.Length; i++)
                {
                    RuntimeValueAttributes attr = variables[i].CommVariable.GetValueData(ValueSelection.Actual);
                    if((attr.Quality & Quality.Comm_FAILURE) == Quality.Comm_FAILURE || (attr.Quality & Quality.Uncertain) == Quality.Uncertain)
                    {
                        variables[i].CommVariable.SetValueData(ValueSelection.Actual, RuntimeValueAttributes.NowAndGood);
                    }
                }
            }
        }
        
        /// <summary>
        /// Increase trap value of variable.
        /// </summary>
        /// <param name="trapOid">Object identifier of the received trap.</param>
        /// <param name="senderEndPoint">Endpoint of the trap sender.</param>
        private void SignalizeTrap(Oid trapOid, IPEndPoint senderEndPoint)
        {
            UpdaterItem[] variables = null;
            if (m_TrapMap.TryGetValue(trapOid, out variables))
            {
                for (int i = 0; i < variables.Length; i++)
                {
                    SNMPClientAddress address = (SNMPClientAddress)variables[i].CommVariable.CommunicationParameters;
                    IPEndPoint endPoint = SNMPClientAuxiliary.GetIPEndpoint(address.Host, address.Port);
                    if (endPoint != null && endPoint.Address.Equals(senderEndPoint.Address))
                    {
                        RuntimeValueAttributes attributes;
                        long temp = variables[i].CommVariable.GetInt64(ValueSelection.Actual, out attributes, ValueTransformation.NoChange);
                        variables[i].CommVariable.SetInt64Value(ValueSelection.Actual, (temp + 1), RuntimeValueAttributes.NowAndGood, ValueTransformation.UserToRuntime);
                    }
                }
            }
            else
            {
                if (m_CommunicationChannel.PortMonitorActive)
                {
                    m_CommunicationChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Received trap {0} is not in registered items.", trapOid)));
                }
            }
        }

        /// <summary>
        /// Parses incoming packet from internal buffer m_ReadBuffer.
        /// </summary>
        /// <param name="readLength">Length of valid data in m_ReadBuffer.</param>
        /// <param name="agentEndPoint">Endpoint of the agent that sent the packet.</param>
        /// <returns>Object identifier of the trap, or null.</returns>
        private Oid ParseTrapPacket(int readLength, IPEndPoint agentEndPoint)
        {
            if (m_DriverParameters.SnmpVersion != SnmpVersion.Ver1)
            {
                m_SnmpPacket.Pdu.Reset();
            }
            try
            {
                if (m_DriverParameters.SnmpVersion == SnmpVersion.Ver1)
                {
                    ((SnmpV1TrapPacket)m_SnmpPacket).decode(m_ReadBuffer, readLength);
                }
                else
                {
                    m_SnmpPacket.decode(m_ReadBuffer, readLength);
                }
            }
            catch (Exception ex)
            {
                if (m_CommunicationChannel.PortMonitorActive)
                {
                    m_CommunicationChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Trap packet from: {0}. Packet decoding error: {1}", agentEndPoint.ToString(), ex.Message)));
                }
                return null;
            }   
            Oid ret = null;
            switch (m_DriverParameters.SnmpVersion)
            {
                case SnmpVersion.Ver1:
                    SnmpV1TrapPacket variable = m_SnmpPacket as SnmpV1TrapPacket;
                    if (variable != null)
                    {
                        ret = variable.TrapPdu.Enterprise;
                        UpdateBoundVariables(variable.TrapPdu.VbList, agentEndPoint);
                    }
                    else
                    {
                        if (m_CommunicationChannel.PortMonitorActive)
                        {
                            m_CommunicationChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("TrapThread: Unsupported packet type. Expected V1Trap."));
                        }
                        return null;
                    }
                    break;

                case SnmpVersion.Ver2:
                    if (m_SnmpPacket.Pdu.Type == PduType.V2Trap)
                    {
                        ret = m_SnmpPacket.Pdu.TrapObjectID;
                        UpdateBoundVariables(m_SnmpPacket.Pdu.VbList, agentEndPoint);
                    }
                    else
                    {
                        if (m_CommunicationChannel.PortMonitorActive)
                        {
                            m_CommunicationChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("TrapThread: Unsupported packet type. Expected V2Trap. Received packet type: {0}", m_SnmpPacket.Pdu.Type.ToString())));
                        }
                        return null;
                    }
                    break;
            }
            return ret;
        }

        public void UpdateBoundVariables(VbCollection snmpItems, IPEndPoint endPoint)
        {
            for (int i = 0; i < snmpItems.Count; i++)
            {
                Oid oid = snmpItems[i].Oid;
                UpdaterItem[] variables = null;
                if (m_PoolingMap.TryGetValue(oid, out variables))
                {
                    if (variables.Length == 1)
                    {
                        SNMPClientAddress address = (SNMPClientAddress)variables[0].CommVariable.CommunicationParameters;
                        IPEndPoint endpointVariable = SNMPClientAuxiliary.GetIPEndpoint(address.Host, address.Port);
                        if (endpointVariable != null && endPoint != null && endpointVariable.Address.Equals(endPoint.Address) && (((variables[0].CommVariable.CommunicationBlock & CommunicationBlock.Read) != CommunicationBlock.Read) && !SNMPClientAuxiliary.ParseVariable(snmpItems[i], variables[0])) && m_CommunicationChannel.PortMonitorActive)
                        {
                            m_CommunicationChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Update trap variables: {0}. Unsupported variable type: {1}.", variables[0].CommVariable.Name, SnmpConstants.GetTypeName(snmpItems[i].Value.Type))));
                        }
                    }
                    else
                    {
                        for (int j = 0; j < variables.Length; j++)
                        {
                            SNMPClientAddress address = (SNMPClientAddress)variables[j].CommVariable.CommunicationParameters;
                            IPEndPoint endpointVariable = SNMPClientAuxiliary.GetIPEndpoint(address.Host, address.Port);
                            if (endpointVariable != null && endPoint != null && endpointVariable.Address.Equals(endPoint.Address) && (((variables[j].CommVariable.CommunicationBlock & CommunicationBlock.Read) != CommunicationBlock.Read) && !SNMPClientAuxiliary.ParseVariable(snmpItems[i], variables[j])) && m_CommunicationChannel.PortMonitorActive)
                            {
                                m_CommunicationChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Update trap variables: {0}. Unsupported variable type: {1}.", variables[j].CommVariable.Name, SnmpConstants.GetTypeName(snmpItems[i].Value.Type))));
                            }
                        }
                    }
                }
            }
        }
        #endregion Methods
    };
    #endregion CLASS SNMPClientTrapThread
}
