/*
 * Wraps a System.IO.Ports.SerialPort as a client data-update channel.
 * SerialClientOpenChannelParameters holds the port names and line settings. Open uses the
 * development port name when Host is TestingModeller and the regular name otherwise, turns a
 * purely numeric name into a platform port name, and opens the port. Read, Write and WaitForData
 * then act on that port, and each transfer is reported through OnDataTransmitted while
 * PortMonitorActive is set. Settings persist either as child elements (SaveToXML/LoadFromXML) or
 * as attributes (WriteTo/ReadFrom), each with its own defaults.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Xml;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Runtime.CompilerServices;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels
{
    /// <summary>
    /// Mutable settings record; the channel reads it at each Open, so changes take effect only on
    /// the next Open.
    /// </summary>
    public class SerialClientOpenChannelParameters : IUpdateChannelOpenParameters
    {
        public enum SerialPortMode
        {
          Normal,                                     
          MiniPLCConverter                             
        };

        private string m_port_name;
        private string m_development_port_name;        
        private Handshake m_handshake;        
        private Parity m_parity;      
        private StopBits m_stopbits;
        private Int32 m_baudrate;
        private Int32 m_databits;
        /// <summary>
        /// Not a constructor argument, so every new record starts in Normal mode until a loader or
        /// the property sets it.
        /// </summary>
        private SerialPortMode mDevelopmentPortMode = SerialPortMode.Normal;        

        public String PortName
        {
            
            get { return this.m_port_name; }
            set { this.m_port_name = value; }
        }

        public String DevelopmentPortName
        {
            get { return this.m_development_port_name; }
            set { this.m_development_port_name = value; }
        }

        public SerialPortMode DevelopmentPortMode
        {
            get { return this.mDevelopmentPortMode; }
            set { this.mDevelopmentPortMode = value; }
        }

        public Handshake HandshakeProp
        {
            get { return this.m_handshake; }
            set { this.m_handshake = value; }
        }

        public Parity ParityProp
        {
            get { return this.m_parity; }
            set { this.m_parity = value; }
        }

        public StopBits StopBitsProp
        {
            get { return this.m_stopbits; }
            set { this.m_stopbits = value; }
        }

        public Int32 BaudRate
        {
            get { return this.m_baudrate; }
            set { this.m_baudrate = value; }
        }

        public Int32 DataBits
        {
            get { return this.m_databits; }
            set { this.m_databits = value; }
        }

        public SerialClientOpenChannelParameters(string port_name, string development_port_name, Handshake handshake, Parity parity, StopBits stopbits, Int32 baudrate, Int32 databits)
        {
            this.m_port_name = port_name;
            this.m_development_port_name = development_port_name;            
            this.m_handshake = handshake;
            this.m_parity = parity;
            this.m_stopbits = stopbits;
            this.m_baudrate = baudrate;
            this.m_databits = databits;
        }
    }

    [SerializationGuid("2974506A-1C82-4423-ACA9-761A6629E2DE")]
    public partial class SerialClientUpdateChannel : RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IClientDataUpdateChannel, IRalrovoSerializable    
    {
        public static readonly string AlvoTixXmlNamespace = "http://dev.jalmedor.eu/plc-drivers/splc";
        /// <summary>
        /// Request codes that IoControl accepts; it ignores any other code.
        /// </summary>
        public const int Ioctl_SetParity = 1;
        public const int Ioctl_SetBaudRate = 2;
        public const int Ioctl_SetRts = 3;
        public const int Ioctl_SetDtr = 4;
		/// <summary>
		/// Computed once when the type loads; Open uses it to pick the read timeout.
		/// </summary>
		private static readonly bool m_is_unix = (System.Environment.OSVersion.Platform == PlatformID.Unix || System.Environment.OSVersion.Platform == (PlatformID)128);
        private HostType m_host_type;		
        private SerialClientOpenChannelParameters m_serial_client_open_parameters;
        private Hashtable m_ChannelDependentGuids;
        private string m_name;
        private Guid m_instance_guid;

		/// <summary>
		/// Null until Open creates it, and set back to null by Close.
		/// </summary>
		public SerialPort m_port = null;

        /// <summary>
        /// volatile because the flag is read on every Read and Write and may be toggled from
        /// another thread without a lock.
        /// </summary>
        private volatile bool m_PortMonitorActive;    

        public readonly static Guid ChannelGUID = new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
        
        /// <summary>
        /// True whenever the host is Real, whatever the mode. Otherwise it is true unless the
        /// development mode is MiniPLCConverter, so TestingModeller with MiniPLCConverter gives
        /// false.
        /// </summary>
        private bool DoNotUseMiniPLCConverter
        {
            get { return (m_host_type == HostType.Real )|| m_serial_client_open_parameters.DevelopmentPortMode != SerialClientOpenChannelParameters.SerialPortMode.MiniPLCConverter;  }        
        }

        public SerialClientOpenChannelParameters Parameters
        {
            get
            {
                return this.m_serial_client_open_parameters;
            }
        }

        public SerialClientUpdateChannel()
        {
            // Defaults are port "3", development port "1", 9600 baud, 8 data bits, no parity, one
            // stop bit and no handshake. Open converts the numeric names.
            this.m_serial_client_open_parameters = new SerialClientOpenChannelParameters("3", "1", Handshake.None, Parity.None, StopBits.One, 9600, 8);
            this.m_name = "SerialChannel";
            this.m_host_type = HostType.Real;
            this.m_ChannelDependentGuids = new Hashtable();
            this.m_PortMonitorActive = false;
        }

        public Stream BaseStream
        {
            get
            {
                // Null before Open and after Close.
                return (m_port != null) ? m_port.BaseStream : null;
            }
        }

        /// <summary>
        /// The result of WaitForData is ignored, so after a timeout the method still reads whatever
        /// has arrived. It can therefore return fewer than max_length bytes, or 0.
        /// </summary>
        public int ReadBlock(byte[] buffer, int offset, int max_length, TimeSpan tm_out)
        {
            WaitForData(tm_out, max_length);

            return Read(buffer, offset, max_length);
        }
        /// <summary>
        /// Every exception is swallowed and turned into 0, including a read before Open or a read
        /// timeout. A return of 0 therefore means either no data or a failure.
        /// </summary>
        public int Read(byte[] buffer, int offset, int max_length)
        {		
            try
            {
                Int32 num_bytes_readed = 0;
                num_bytes_readed = m_port.Read(buffer, offset, max_length);
                if (num_bytes_readed > 0)
                {
                    // The monitor event fires only for a positive byte count, and it covers
                    // exactly the bytes that were received.
                    if (PortMonitorActive)
                        LaunchDataTransmissionEvent(new TransmittedDataDescription(TransmittedDataDirection.ReceivedData, buffer, offset, num_bytes_readed));
                }
                return num_bytes_readed;
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Errors are raised as ClientDataUpdateChannelException. The monitor event fires only
        /// after the port accepted the whole buffer.
        /// </summary>
        public void Write(byte[] buffer, int offset, int length)
        {
            try
            {
				m_port.Write(buffer, offset, length);
                if( PortMonitorActive )
                    LaunchDataTransmissionEvent(new TransmittedDataDescription(TransmittedDataDirection.SentData, buffer, offset, length));
            }
            catch (Exception ex)
            {
                throw new ClientDataUpdateChannelException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Polls BytesToRead every 200 ms for count + 1 checks, and it sleeps after each failed
        /// check, including the last one. For a 1 s timeout, count is 5: there are six checks,
        /// about 1.2 s pass before it returns false, and a zero timeout still costs one 200 ms
        /// sleep. Any exception, such as m_port being null before Open, yields false.
        /// </summary>
        public bool WaitForData(TimeSpan tm_out, int length)
        {
            try
            {
                int count = (int)Math.Ceiling(tm_out.TotalMilliseconds / 200);
                do
                {
                    if (this.m_port.BytesToRead >= length)
                        return true;

                    System.Threading.Thread.Sleep(200);

                } while (count-- > 0);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Waits until at least one byte is buffered.
        /// </summary>
        public bool WaitForData(TimeSpan tm_out)
        {
            return WaitForData(tm_out, 1);
        }

        #region IDataUpdateChannel Members

        public String Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public String Description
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

        public event ConnectDelegate OnConnect;
        public event DisconnectDelegate OnDisconnect;
        public event ErrorDelegate OnError;
        public event DataTransmittedDelegate OnDataTransmitted;

        public Hashtable ChannelDependentGuids
        {
            get { return m_ChannelDependentGuids; }
        }

        /// <summary>
        /// This channel has no set-parameters object: the getter always returns null and the setter
        /// discards its value.
        /// </summary>
        public IUpdateChannelSetParameters ChannelParameters
        {
            get
            {
                return null;
            }
            set
            {
                return;
            }
        }

        public IUpdateChannelOpenParameters OpenParameters
        {
            get
            {
                return this.m_serial_client_open_parameters;
            }
            set
            {
                // A value that is null or of another type is stored as null.
                this.m_serial_client_open_parameters = (value as SerialClientOpenChannelParameters);
            }
        }

        /// <summary>
        /// Any error while closing is ignored, and OnDisconnect fires even if the port was never
        /// opened. Clearing m_port afterwards makes Opened false.
        /// </summary>
        public void Close()
        {
			try 
			{
				if( m_port != null && m_port.IsOpen)
					m_port.Close();	
			} 
            catch
            {
            }
            
			if( OnDisconnect != null )
				OnDisconnect(this);			
			
			m_port = null;
         }

        public HostType Host
        {
            get { return this.m_host_type; }
            set { this.m_host_type = value; }
        }		

        /// <summary>
        /// Any existing port is closed and dropped first, so calling Open again reopens the port
        /// with the current parameters.
        /// </summary>
        public void Open()
        {
			if( m_port != null ) 
			{
				if( m_port.IsOpen )
					m_port.Close();

				m_port = null;
			}

			string port_name;
            // Only TestingModeller selects the development port name; every other host type uses
            // PortName.
            if (m_host_type == HostType.TestingModeller)
                port_name = this.m_serial_client_open_parameters.DevelopmentPortName;
            else
                port_name = this.m_serial_client_open_parameters.PortName;

			
            // A name that parses as an integer, such as "3", is replaced by the platform name from
            // the helper. A name like "COM3" makes ToInt32 throw, and it is then used unchanged.
            try
            {
                int port_nr = XmlConvert.ToInt32(port_name);
                port_name = Auxiliary.CreatePlatformDependentSerialPortName(port_nr, false);
            }
            catch
            {			
            }

            try
            {
                if (this.PortMonitorActive)
                    this.LaunchDataTransmissionEvent(new TransmittedDataDescription("Opening port '" + port_name + "'"));

                // The constructor only stores the settings and does not open the device. Its
                // failure is rethrown with ex.Message and ex.InnerException.
                m_port = new SerialPort(port_name, m_serial_client_open_parameters.BaudRate, m_serial_client_open_parameters.ParityProp, m_serial_client_open_parameters.DataBits, m_serial_client_open_parameters.StopBitsProp);
            }
            catch (Exception ex)
            {
                if (this.PortMonitorActive)
                    this.LaunchDataTransmissionEvent(new TransmittedDataDescription("Opening port exception: " + ex.Message));

				throw new ClientDataUpdateChannelException(ex.Message,ex.InnerException);
            }			
        	
            // Handshake is applied before the port is opened.
            m_port.Handshake = m_serial_client_open_parameters.HandshakeProp;

			// A timeout of 1 ms on Unix and 0 elsewhere makes SerialPort.Read return at once. When
			// no data is buffered it throws TimeoutException, which Read turns into 0.
			if( m_is_unix )
				m_port.ReadTimeout = 1;
			else
				m_port.ReadTimeout = 0;

            if( !m_port.IsOpen ) 
			{
				try
				{
					// OnConnect fires only after a successful open. On failure OnError fires and a
					// wrapped exception is thrown, while m_port stays assigned but closed.
					m_port.Open();

					if( OnConnect != null )
						OnConnect(this);
				}
				catch(Exception ex)
				{
					if( OnError != null )
						OnError(this,ex);

					throw new ClientDataUpdateChannelException(ex.Message,ex.InnerException);
				}
			}
        }

        public bool Opened
        {
            get
            {
                return (this.m_port != null && this.m_port.IsOpen);
            }
        }

        /// <summary>
        /// Does nothing unless the port is open, and it ignores errors from discarding.
        /// </summary>
        public void ClearInput()
        {
			if( Opened ) 
			{
				try
				{
					m_port.DiscardInBuffer();
				} 
				catch
				{}
			}
        }

        /// <summary>
        /// Changes the live port only and does not touch the stored parameters, so the next Open
        /// restores the saved settings. Calls made before Open do nothing.
        /// </summary>
        public void IoControl(int requestCode, int value)
        {
            switch (requestCode)
            {
                case Ioctl_SetParity:
                    if (m_port != null)
                    {
                        // The integer is cast directly to System.IO.Ports.Parity, so 0 through 4
                        // map to None, Odd, Even, Mark and Space.
                        m_port.Parity = (Parity)value;
                    }
                    break;
                case Ioctl_SetBaudRate:
                    if (m_port != null)
                    {
                        m_port.BaudRate = value;
                    }
                    break;
                case Ioctl_SetRts:
                    if (m_port != null)
                    {
                        // Only a value of 1 enables the line; any other value disables it.
                        m_port.RtsEnable = (value == 1);
                    }
                    break;
                case Ioctl_SetDtr:
                    if (m_port != null)
                    {
                        m_port.DtrEnable = (value == 1);
                    }
                    break;
            }
        }

        /// <summary>
        /// Enums are written as their names through ToString, which LoadFromXML parses back through
        /// Auxiliary.EnumParse.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            writer.WriteElementString("PortName", m_serial_client_open_parameters.PortName);
            writer.WriteElementString("DevelopmentPortName", m_serial_client_open_parameters.DevelopmentPortName);
            writer.WriteElementString("Handshake", m_serial_client_open_parameters.HandshakeProp.ToString());
            writer.WriteElementString("Parity", m_serial_client_open_parameters.ParityProp.ToString());
            writer.WriteElementString("StopBits", m_serial_client_open_parameters.StopBitsProp.ToString());
            writer.WriteElementString("BaudRate", XmlConvert.ToString(m_serial_client_open_parameters.BaudRate));
            writer.WriteElementString("DataBits", XmlConvert.ToString(m_serial_client_open_parameters.DataBits));
            writer.WriteElementString("DevelopmentPortMode", m_serial_client_open_parameters.DevelopmentPortMode.ToString());
        }

        public void LoadFromXML(XmlReader channel_params_reader)
        {
            // Resets to the constructor defaults first, so any element the XML lacks keeps those
            // defaults rather than earlier values, and the development mode returns to Normal.
            m_serial_client_open_parameters = new SerialClientOpenChannelParameters("3", "1", Handshake.None, Parity.None, StopBits.One, 9600, 8);            
            
            while (RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.ReadAndMoveToContent(channel_params_reader))
            {
                if (channel_params_reader.NodeType == XmlNodeType.Element && !channel_params_reader.IsEmptyElement)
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
                            m_serial_client_open_parameters.HandshakeProp = (Handshake)Auxiliary.EnumParse(typeof(Handshake), channel_params_reader.ReadString());
                            break;
                        case "Parity":
                            m_serial_client_open_parameters.ParityProp = (Parity)Auxiliary.EnumParse(typeof(Parity), channel_params_reader.ReadString());
                            break;
                        case "StopBits":
                            m_serial_client_open_parameters.StopBitsProp = (StopBits)Auxiliary.EnumParse(typeof(StopBits), channel_params_reader.ReadString());
                            break;
                        case "BaudRate":
                            m_serial_client_open_parameters.BaudRate = XmlConvert.ToInt32(channel_params_reader.ReadString());
                            break;
                        case "DataBits":
                            m_serial_client_open_parameters.DataBits = XmlConvert.ToInt32(channel_params_reader.ReadString());
                            break;
                        case "DevelopmentPortMode":
                            m_serial_client_open_parameters.DevelopmentPortMode = (SerialClientOpenChannelParameters.SerialPortMode)Auxiliary.EnumParse(typeof(SerialClientOpenChannelParameters.SerialPortMode), channel_params_reader.ReadString());
                            break;
                    }
                }

                // Stops at the end of the ChannelParams element so the caller's reader is not
                // advanced past this block.
                if (channel_params_reader.LocalName == "ChannelParams" && channel_params_reader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

        /// <summary>
        /// Does not check PortMonitorActive itself; Read, Write and Open test that flag before
        /// calling it.
        /// </summary>
        public void LaunchDataTransmissionEvent(TransmittedDataDescription dataDescription)
        {
            if (this.OnDataTransmitted != null)            
                this.OnDataTransmitted(dataDescription);
        }
        
        public bool PortMonitorActive
        {
            get
            {
                return this.m_PortMonitorActive;
            }
            set
            {
                this.m_PortMonitorActive = value;
            }
        }
        #endregion

        #region IRalrovoSerializable Members

        /// <summary>
        /// Updates the existing Parameters object in place. These defaults differ from the
        /// constructor's: "COM1" here against "3" there.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            Parameters.PortName = reader.ReadValueAsAttribute<string>(AlvoTixXmlNamespace, "portName", "COM1");
            Parameters.DataBits = reader.ReadValueAsAttribute<int>(AlvoTixXmlNamespace, "dataBits", 8);
            Parameters.HandshakeProp = reader.ReadValueAsAttribute<Handshake>(AlvoTixXmlNamespace, "handShake", Handshake.None);
            Parameters.ParityProp = reader.ReadValueAsAttribute<Parity>(AlvoTixXmlNamespace, "parity", Parity.None);
            Parameters.StopBitsProp = reader.ReadValueAsAttribute<StopBits>(AlvoTixXmlNamespace, "stopBits", StopBits.One);
            Parameters.BaudRate = reader.ReadValueAsAttribute<int>(AlvoTixXmlNamespace, "baudRate", 9600);
            Parameters.DevelopmentPortMode = reader.ReadValueAsAttribute<SerialClientOpenChannelParameters.SerialPortMode>(AlvoTixXmlNamespace, "developmentPortMode", SerialClientOpenChannelParameters.SerialPortMode.Normal);
            // The default is the PortName value just read, so this line must stay after the
            // portName read.
            Parameters.DevelopmentPortName = reader.ReadValueAsAttribute<string>(AlvoTixXmlNamespace, "developmentPortName", Parameters.PortName);
        }

        public Guid TypeId
        {
            get { return SerialClientUpdateChannel.ChannelGUID; }
        }

        /// <summary>
        /// Uses the exact attribute names that ReadFrom expects, including "handShake" with a
        /// capital S.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>(AlvoTixXmlNamespace, "portName", Parameters.PortName);
            writer.WriteValueAsAttribute<int>(AlvoTixXmlNamespace, "dataBits", Parameters.DataBits);
            writer.WriteValueAsAttribute<Handshake>(AlvoTixXmlNamespace, "handShake", Parameters.HandshakeProp);
            writer.WriteValueAsAttribute<Parity>(AlvoTixXmlNamespace, "parity", Parameters.ParityProp);
            writer.WriteValueAsAttribute<StopBits>(AlvoTixXmlNamespace, "stopBits", Parameters.StopBitsProp);
            writer.WriteValueAsAttribute<int>(AlvoTixXmlNamespace, "baudRate", Parameters.BaudRate);
            writer.WriteValueAsAttribute<SerialClientOpenChannelParameters.SerialPortMode>(AlvoTixXmlNamespace, "developmentPortMode", Parameters.DevelopmentPortMode);
            writer.WriteValueAsAttribute<string>(AlvoTixXmlNamespace, "developmentPortName", Parameters.DevelopmentPortName);
        }

        #endregion

        #region IClientDataUpdateChannel Members

        /// <summary>
        /// Only yields back to the caller and never opens the port; Open performs the actual
        /// connection.
        /// </summary>
        public async Task OpenAsync()
        {
            await Task.Yield();
        }

        public void CancelAllAsyncOperations()
        {
        }

        #endregion
    }
}
