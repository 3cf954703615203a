/*
 * Implements a TCP client data channel. Settings come from an XML element list
 * (LoadFromXML/SaveToXML) or from namespaced attributes (ReadFrom/WriteTo) and are held in a
 * TcpClientOpenParameters object; Host decides whether the release or the development host and
 * port are used. Open or OpenAsync resolves the host, connects a socket and sets the shared stream
 * field that Read, ReadBlock, Write, WaitForData and the async methods all use, so one of them has
 * to succeed first. Open uses a plain network stream, while OpenAsync can wrap the stream in TLS
 * when Ssl is set. Failures in the synchronous methods close the channel, and Read and Write
 * reopen it when it was open. While PortMonitorActive is set, traffic is reported through
 * OnDataTransmitted.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;

using RALROVO.Core.Persistence;
using RALROVO.Core.Networking;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.Core.Persistence.Serialization;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels
{		
    /// <summary>
    /// Carries the same GUID value as ChannelGUID, which ChannelGuid and TypeId also return.
    /// </summary>
    [SerializationGuid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8")]
	public class TcpClientUpdateChannel: IClientDataUpdateChannel, IRalrovoSerializable
	{
        /// GUID of update channel instance
        private System.Guid m_instance_guid;
        /// Name of update channel
        private string m_name;
        /// Host type supposed for update channel (release/development)
        HostType m_host_type;
        /// TCP channel configuration
        TcpClientOpenParameters m_tcpclient_open_parameters;
        /// Indicates whether channel opened or not
        bool m_opened;        
        /// TCP socket object
        Socket m_client_socket;
        /// <summary>
        /// Volatile, so a value written on one thread is seen at once by reads on another; it gates
        /// the OnDataTransmitted reports in Read, ReadBlock and Write.
        /// </summary>
        private volatile bool m_PortMonitorActive;
        /// Channel type GUID
        public static readonly System.Guid ChannelGUID = new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8");
        /// <summary>
        /// XML namespace for the attributes that ReadFrom reads and WriteTo writes.
        /// </summary>
        public static readonly string AlvoTixXmlNamespace = @"http://dev.jalmedor.eu/plc-drivers/splc";
        /// GUIDs of supoorted communication drivers
        System.Collections.Hashtable m_ChannelDependentGuids;

        /// <summary>
        /// All reads and writes go through this stream. Open sets it to a NetworkStream, and
        /// OpenAsync sets it to an AdvancedNetworkStream that is wrapped in an SslStream when Ssl
        /// is on. It stays null until a connection succeeds.
        /// </summary>
        Stream m_client_socket_stream;

		public TcpClientUpdateChannel()
		{
            m_name = "TCPChannel";
			// Placeholder settings until LoadFromXML, ReadFrom or OpenParameters supplies real
			// values; LoadFromXML replaces this object, while ReadFrom edits it in place.
			m_tcpclient_open_parameters = new TcpClientOpenParameters("", 0, "", 0, false);
			m_opened = false;
			// Release by default, so Open and OpenAsync use Host and Port unless Host is switched
			// to Development.
			m_host_type = HostType.Release;
            // Created empty and handed out by reference from ChannelDependentGuids; nothing in
            // this class adds entries to it.
            m_ChannelDependentGuids = new System.Collections.Hashtable();
            m_PortMonitorActive = false;
		}

        #region IUpdateChannel Members
        /// <summary>
        /// Gets or sets channel name
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Gets channel type description
        /// </summary>
        public string Description
        {
            get
            {
                return "TCP channel";
            }
        }

        /// <summary>
        /// Instance GUID
        /// </summary>
        public Guid InstanceGUID
        {
            get
            {
                return m_instance_guid;
            }
            set
            {
                m_instance_guid = value;
            }
        }

        public Guid ChannelGuid
        {
            get
            {
                return ChannelGUID;
            }
        }
        

		/// <summary>
		/// Raised when channel successfully opened
		/// </summary>
		public event ConnectDelegate OnConnect;
		/// <summary>
		/// Raised when channel closed
		/// </summary>
		public event DisconnectDelegate OnDisconnect;
		/// <summary>
		/// Raised in case of unrecoverable error on channel level
		/// </summary>
		public event ErrorDelegate OnError;
		/// <summary>
		/// Raised when some data transmitted through channel
		/// </summary>
		public event DataTransmittedDelegate OnDataTransmitted;

		/// <summary>
		/// Gets indicator representing whether channel opened or not
		/// </summary>
		public bool Opened
		{
			get
			{
				return m_opened;
			}
		}

		/// <summary>
		/// Closes channel if it's still opened
		/// </summary>
		public void Close()
		{
			// The stream is closed before the socket, and an exception at any step is swallowed,
			// so Close runs to the end even when called twice in a row.
			if(m_client_socket_stream != null)
			{
				try
				{
					m_client_socket_stream.Close();
				}
				catch
				{
				}
			}

			if(m_client_socket != null)
			{
				// Shutdown and close happen only while the channel counts as open; a socket that
				// connected but was never marked open is left untouched.
				if(m_opened)
				{
					try
					{
						m_client_socket.Shutdown(SocketShutdown.Both);
					}
					catch
					{
					}

					try
					{
						m_client_socket.Close();
					}
					catch
					{
					}
				}

				// OnDisconnect fires whenever a socket object exists, even if the channel was not
				// open. Because the field is never cleared, it fires again on every later Close.
				if(OnDisconnect != null)
				{
					try
					{
						OnDisconnect(this);
					}
					catch
					{
					}
				}
			}

			// The socket field stays set; Open and OpenAsync check its Connected state to decide
			// whether they need a new socket.
			m_opened = false;
		}

		/// <summary>
		/// Gets or sets host type
		/// </summary>
		public HostType Host
		{
			get
			{
				return m_host_type;
			}
			// Chooses which host and port pair Open and OpenAsync connect to; a change takes
			// effect on the next connection.
			set
			{
				m_host_type = value;
			}
		}

		/// <summary>
		/// Opens a channel
		/// </summary>
		public void Open()
		{
			// These values appear in the error message when the failure comes before a host and
			// port are chosen; the assignments inside the calls below record each value as it is
			// read.
			string debug_host_name = "???";
			int debug_connection_port = 0;

			try
			{
				// A new connection is made only when the channel is not open and no connected
				// socket exists; calling Open on an open channel does nothing.
				if(!m_opened && (m_client_socket == null || !m_client_socket.Connected))
				{
					IPEndPoint endpoint;
					IPAddress address;

					if(m_host_type == SCADA.Runtime.Shared.Channels.HostType.Development)
					{
						// ResolveHost never throws: when lookup fails it returns IPAddress.None,
						// and the endpoint is built from that value.
						address = ResolveHost(debug_host_name = m_tcpclient_open_parameters.DevelopmentHost);
						endpoint = new IPEndPoint(address, debug_connection_port = m_tcpclient_open_parameters.DevelopmentPort);
					}
					else
					{
						address = ResolveHost(debug_host_name = m_tcpclient_open_parameters.Host);
						endpoint = new IPEndPoint(address, debug_connection_port = m_tcpclient_open_parameters.Port);
					}

					// The socket's address family follows the resolved address, so an IPv6 result
					// gives an IPv6 socket.
					m_client_socket = new Socket(endpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
					EndPoint bep = endpoint;
					// This is a blocking connect; any failure throws and goes to the catch below.
					m_client_socket.Connect(bep);
					
					bool connected = m_client_socket.Connected;
					if(connected)
					{
						// Open never wraps the stream in TLS; only OpenAsync uses the Ssl setting.
						m_client_socket_stream = new NetworkStream(m_client_socket);
						m_opened = true;

						if(OnConnect != null)
						{
							OnConnect(this);
						}
					}
					else
					{
						m_opened = false;
					}
				}
				else
				{
					// Opend may be ture even when disconnected: 
					// TCP connection may be created, but no channel open handshake yet performed
					if(!m_opened && m_client_socket.Connected)
					{
						// The existing socket and stream are reused here; only the flag is set and
						// OnConnect raised.
						m_opened = true;

						if(OnConnect != null)
						{
							OnConnect(this);
						}
					}
				}
			}
			catch(Exception ex)
			{
				// The channel is closed before OnError is raised, and the thread then blocks for 5
				// seconds before rethrowing, so a caller that retries at once waits at least that
				// long per attempt.
				Close();

				if(OnError != null)
				{
					ApplicationException nex = new ApplicationException(string.Format("Cannot open TCP connection [Host: {0}; Port: {1}]", debug_host_name, debug_connection_port), ex);
					OnError(this, nex);
				}

				System.Threading.Thread.Sleep(5000);
				// The thrown exception carries the original message and the original's inner
				// exception, not the original exception itself.
				throw new ClientDataUpdateChannelException(ex.Message, ex.InnerException);
			}
		}

		/// <summary>
		/// Gets or sets channel configuration parameters
		/// </summary>
		public IUpdateChannelOpenParameters OpenParameters
		{
			get
			{
				return m_tcpclient_open_parameters;
			}
			set
			{
				// The 'as' cast keeps only a TcpClientOpenParameters; any other type, or null,
				// leaves the field null.
				m_tcpclient_open_parameters = value as TcpClientOpenParameters;
			}
		}

        public Hashtable ChannelDependentGuids
        {
            get
            {
                return m_ChannelDependentGuids;
            }
        }

        public IUpdateChannelSetParameters ChannelParameters
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

		/// <summary>
		/// Clear all unread data from input buffer of channel
		/// </summary>
		public void ClearInput()
		{
			// Reads the byte count buffered at this moment through Read, which may take fewer;
			// bytes that arrive later stay queued. The socket must already exist, so the channel
			// must have been opened.
			if(m_client_socket.Available > 0)
			{
				byte[] clear_buffer = new byte[m_client_socket.Available];
				Read(clear_buffer, 0, clear_buffer.Length);
			}
		}

        public void IoControl(int requestCode, int value)
        {
            // do nothing
            return;
        }

		/// <summary>
		/// Loads channel information from configuration file
		/// </summary>
		/// <param name="channel_params_reader">Reader for XML file with channel parameters</param>
		public void LoadFromXML(XmlReader channel_params_reader)
		{
			// These defaults remain for any element that is missing or empty, because empty
			// elements are skipped below.
			string host = System.String.Empty;
			int port = 0;
            bool ssl = false;
			string development_host = System.String.Empty;
			int development_port = 0;

			while(Auxiliary.ReadAndMoveToContent(channel_params_reader))
			{
				// Only non-empty start elements are handled; ReadString consumes their text, and
				// unknown element names are ignored.
				if(channel_params_reader.NodeType == XmlNodeType.Element && !channel_params_reader.IsEmptyElement)
				{
					switch(channel_params_reader.LocalName)
					{
						case "Host":
							host = channel_params_reader.ReadString();
							break;
						case "Port":
							// XmlConvert parses culture-invariantly and throws FormatException on
							// non-numeric text; the exception reaches the caller before the
							// parameters object is replaced, so the previous settings stay in
							// place.
							port = XmlConvert.ToInt32(channel_params_reader.ReadString());
							break;
						case "Ssl":
							// XmlConvert.ToBoolean accepts true, false, 1 and 0.
							ssl = XmlConvert.ToBoolean(channel_params_reader.ReadString());
							break;
						case "DevelopmentHost":
							development_host = channel_params_reader.ReadString();
							break;
						case "DevelopmentPort":
							development_port = XmlConvert.ToInt32(channel_params_reader.ReadString());
							break;
					}
				}

				// Stops at the closing ChannelParams tag, leaving the reader on that end element.
				if(channel_params_reader.LocalName == "ChannelParams" && channel_params_reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}

			// Create channel open parameters using loaded configuration
			m_tcpclient_open_parameters = new TcpClientOpenParameters(host, port, development_host, development_port, ssl);
		}

		/// <summary>
		/// Stores current channel configuration to XML file
		/// </summary>
		/// <param name="writer">XML configuration file writer</param>
		public void SaveToXML(XmlWriter writer)
		{
			// Writes the same element names that LoadFromXML reads, so a saved configuration loads
			// back with the same values.
			writer.WriteElementString("Host", m_tcpclient_open_parameters.Host);
			writer.WriteElementString("Port", XmlConvert.ToString(m_tcpclient_open_parameters.Port));
            writer.WriteElementString("Ssl", XmlConvert.ToString(m_tcpclient_open_parameters.Ssl));
			writer.WriteElementString("DevelopmentHost", m_tcpclient_open_parameters.DevelopmentHost);
			writer.WriteElementString("DevelopmentPort", XmlConvert.ToString(m_tcpclient_open_parameters.DevelopmentPort));
		}

		public void LaunchDataTransmissionEvent(TransmittedDataDescription dataDescription)
		{
			// Unlike Read, ReadBlock and Write, this raises the event without checking
			// PortMonitorActive.
			if(OnDataTransmitted != null) OnDataTransmitted(dataDescription);
		}
 
		public bool PortMonitorActive
		{
			get { return m_PortMonitorActive; }
			set { m_PortMonitorActive = value; }
		}

		/// <summary>
		/// Returns the current stream; each new connection replaces it, so a reference taken
		/// earlier points to the previous connection's stream after a reconnect.
		/// </summary>
		public Stream BaseStream
		{
			get { return m_client_socket_stream; }
		}

        /// <summary>
        /// Tries a literal IP address first and then DNS, taking the first address of any family.
        /// It returns IPAddress.None instead of throwing when both attempts fail or DNS returns no
        /// addresses.
        /// </summary>
        private IPAddress ResolveHost(string host)
        {
            try
            {
                IPAddress address = IPAddress.Parse(host);
                return address;
            }
            catch
            {
            }

            try
            {
                IPHostEntry hostEntry = Dns.Resolve(host);
                IPAddress[] addresses = hostEntry.AddressList;
                if(addresses.Length > 0)
                {
                    return addresses[0];
                }
            }
            catch
            {
            }

            return IPAddress.None;
        }
        
        public int ReadBlock(byte[] buffer, int offset, int max_length, TimeSpan tm_out)
        {
            try
            {
                // The deadline is computed in UTC, so local clock changes do not shift it.
                DateTime now = DateTime.UtcNow;
                DateTime tm_toExpire = now + tm_out;

                int Read = 0;
                // Counts loop passes made after the deadline. The loop ends on the second such
                // pass, so one more read attempt always follows the first pass past the deadline;
                // with a zero timeout, exactly two passes run.
                int WasLessThanLength = 0; // calculations attempts

                do
                {
                    // Available is what the socket has buffered right now; asking for no more than
                    // that keeps the stream Read from blocking.
                    int Length = m_client_socket.Available;
                    if(Length > 0)
                    {
                        // Reads every available byte when they fit in the remaining space, and
                        // otherwise only enough to fill it. Read grows by the count the stream
                        // actually returned, which may be smaller.
                        if(Length + Read <= max_length)
                        {
                            Read += m_client_socket_stream.Read(buffer, offset + Read, Length);
                        }
                        else
                        {
                            // Read buffer can't drain all data
                            int alreadyReadData = Length + Read - max_length;
                            // Example: max_length 100, 60 bytes read so far and 70 available. The
                            // total of 130 is 30 over, so 70 - 30 = 40 bytes are requested and
                            // Read reaches 100, which ends the loop.
                            Read += m_client_socket_stream.Read(buffer, offset + Read, Length - alreadyReadData);
                        }
                    }
                    else
                    {
                        // Waits 10 ms between polls when nothing is buffered, so the loop does not
                        // spin.
                        System.Threading.Thread.Sleep(10);
                    }

                    // Read buffer can be filled, continue reading untill all data loaded from input buffer
                    if(Read >= max_length)
                    {
                        break;
                    }

                    if(tm_toExpire <= DateTime.UtcNow) // Timeout case
                    {
                        WasLessThanLength++;
                    }
                }
                while(WasLessThanLength < 2);

                // Reports only the bytes actually read, and only while the port monitor is on.
                if(Read > 0 && OnDataTransmitted != null && PortMonitorActive)
                {
                    OnDataTransmitted(new TransmittedDataDescription(TransmittedDataDirection.Input, buffer, offset, Read, null));
                }

                return Read;
            }
            catch(Exception ex)
            {
                // Any failure, including a null socket or stream before opening, closes the
                // channel and is rethrown wrapped, with the original as the inner exception.
                Close();
                throw new ClientDataUpdateChannelException("Error on ReadBlock", ex);
            }
        }

		/// <summary>
		/// Writes data to device
		/// </summary>
		/// <param name="buffer">Data buffer</param>
		/// <param name="offset">Offset within data buffer</param>
		/// <param name="length">Data length</param>
		public void Write(byte[] buffer, int offset, int length)
		{
			try
			{
				m_client_socket_stream.Write(buffer, offset, length);
				m_client_socket_stream.Flush();

				// Output is reported to the monitor only after both the write and the flush
				// succeed.
				if(OnDataTransmitted != null && PortMonitorActive)
				{
					OnDataTransmitted(new TransmittedDataDescription(TransmittedDataDirection.Output, buffer, offset, length, null));
				}
			}
			catch(Exception ex)
			{
				// Write never rethrows the original exception. A failed reopen or a failed resend
				// inside this block does propagate to the caller.
				if(m_opened)
				{
					// Anyway try to reopen channel
					Close();
					// If the reopen fails, Open throws its own exception out of this catch block,
					// and the rest of the block is skipped.
					Open();

					// The check matches the exact type: only a plain IOException, not a subclass,
					// triggers one resend on the new connection. Data that failed with any other
					// exception is not resent.
					if(ex.GetType() == typeof(IOException))
					{
						m_client_socket_stream.Write(buffer, offset, length);
						m_client_socket_stream.Flush();
						// KeepAlive is switched on only on this resend path; Open itself never
						// sets it.
						m_client_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);

						if(OnDataTransmitted != null && PortMonitorActive)
						{
							OnDataTransmitted(new TransmittedDataDescription(TransmittedDataDirection.Output, buffer, offset, length, null));
						}
					}
				}
				else
				{
					Close();
				}

				if(PortMonitorActive)
				{
					// The monitor receives the exception message and type as text, on both the
					// reopen path and the close path.
					LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception while write to TCP: " + ex.Message + " / " + ex.GetType().ToString()));
				}
			}
		}

		/// <summary>
		/// Waits while needed amount of data accumulated at device
		/// </summary>
		/// <param name="tm_out">Timeout for operation</param>
		/// <param name="length">Amount of required data in bytes</param>
		/// <returns>True in case if needed amount of data accumulated</returns>
		public bool WaitForData(TimeSpan tm_out, int length)
		{
			return false;
		}

		/// <summary>
		/// Waits while at least 1 byte of data available for reading at device
		/// </summary>
		/// <param name="tm_out">Timeout for operation</param>
		/// <returns>True in case if amount of data accumutated</returns>
		public bool WaitForData(TimeSpan tm_out)
		{
			try
			{
				// Socket.Poll takes microseconds, so 2 seconds becomes 2,000,000. The int limits
				// the timeout to about 2147 seconds.
				double tm_milis = tm_out.TotalMilliseconds;
				int tm_out_microseconds = (int)(tm_milis * 1000);
				// SelectRead also returns true when the peer has closed the connection, so a Read
				// that follows can return 0 bytes.
				bool result = m_client_socket.Poll(tm_out_microseconds, SelectMode.SelectRead);
				if(result)
				{
					return true;
				}
				else
				{
					return false;				
				}
			}
			catch(Exception ex)
			{
				Close();
				throw new ClientDataUpdateChannelException("Error on WaitForData", ex);
			}
		}

		/// <summary>
		/// Reads available from device cashed data
		/// </summary>
		/// <param name="buffer">Data buffer</param>
		/// <param name="offset">Offset within data buffer at which reader must store data</param>
		/// <param name="max_length">Maximum amount of data can be stored within data buffer</param>
		/// <returns>Amount of actualy read data</returns>
		public int Read(byte[] buffer, int offset, int max_length)
		{
			int i_read = 0;

			try
			{
				// Reads only when bytes are already buffered, so the method returns 0 at once
				// instead of blocking when none are. max_length caps the count, and the stream may
				// return fewer.
				bool notdata = (m_client_socket.Available > 0);
				if(notdata)
				{
					i_read = m_client_socket_stream.Read(buffer, offset, max_length);
				}

				if(i_read > 0 && OnDataTransmitted != null && PortMonitorActive)
				{
					OnDataTransmitted(new TransmittedDataDescription(TransmittedDataDirection.Input, buffer, offset, i_read, null));
				}
				return i_read;
			}
			catch(Exception ex)
			{
				// An open channel is reopened before the exception is rethrown, so the next call
				// can use the new connection; if Open fails, its exception replaces this one.
				if(m_opened)
				{
					Close();
					Open();
				}
				else
				{
					Close();
				}

				throw new ClientDataUpdateChannelException("Error on Read", ex);
			}
		}

		/// <summary>
		/// Cancels all asynchronous I/O operations which nowdays is in progress
		/// </summary>
		public void CancelAllAsyncOperations()
		{
			if(m_client_socket != null)
			{
				// Closing the socket makes pending operations on it fail. m_opened is not cleared
				// and OnDisconnect is not raised, so Opened still reports true until Close runs.
				m_client_socket.Close();
			}
		}

		#endregion

        /// <summary>
        /// Works like ResolveHost but uses asynchronous DNS and takes only an IPv4 address from the
        /// lookup; a name that resolves only to IPv6 gives IPAddress.None. A literal IPv6 address
        /// is still parsed and returned.
        /// </summary>
        private async Task<IPAddress> ResolveHostAsync(string host)
        {
            try
            {
                IPAddress address = IPAddress.Parse(host);
                return address;
            }
            catch
            {
            }

            try
            {
                IPHostEntry hostEntry = await Dns.GetHostEntryAsync(host);
                IPAddress[] addresses = hostEntry.AddressList;
                if(addresses.Length > 0)
                {
                    for(int i = 0; i < addresses.Length; i++)
                    {
                        if(addresses[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            return addresses[i];
                        }
                    }
                }
            }
            catch
            {
            }

            return IPAddress.None;
        }


        /// <summary>
        /// Accepts the server certificate only when there are no policy errors at all, which
        /// includes the name matching the host passed to AuthenticateAsClientAsync.
        /// </summary>
        private static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Returning null means no client certificate is offered during the handshake.
        /// </summary>
        private static X509Certificate LocalCertificateSelectionCallback(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
        {
            return null;
        }

        public async Task OpenAsync()
        {
            string debug_host_name = "???";
            int debug_connection_port = 0;

            try
            {
                if(!m_opened && (m_client_socket == null || !m_client_socket.Connected))
                {
                    IPEndPoint endpoint;
                    IPAddress address;
                    // Uses the same connect conditions as Open. The configured name is kept
                    // because the TLS handshake below needs the host name, not the resolved
                    // address.
                    string connectHostname;
                    int connectHostPort;

                    if(m_host_type == SCADA.Runtime.Shared.Channels.HostType.Development)
                    {
                        debug_host_name = connectHostname = m_tcpclient_open_parameters.DevelopmentHost;
                        address = await ResolveHostAsync(connectHostname);
                        debug_connection_port = connectHostPort = m_tcpclient_open_parameters.DevelopmentPort;

                        endpoint = new IPEndPoint(address, connectHostPort);
                    }
                    else
                    {
                        debug_host_name = connectHostname = m_tcpclient_open_parameters.Host;
                        address = await ResolveHostAsync(connectHostname);
                        debug_connection_port = connectHostPort = m_tcpclient_open_parameters.Port;

                        endpoint = new IPEndPoint(address, connectHostPort);
                    }

                    m_client_socket = new Socket(endpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    EndPoint bep = endpoint;
                    // The connect itself is synchronous; only the DNS lookup and the TLS handshake
                    // are awaited.
                    m_client_socket.Connect(bep);

                    bool connected = m_client_socket.Connected;
                    if(connected)
                    {
                        m_client_socket_stream = new AdvancedNetworkStream(m_client_socket);

                        // The SslStream is created with leaveInnerStreamOpen set to false, so
                        // closing it also closes the network stream it wraps; encryption is
                        // required.
                        if(m_tcpclient_open_parameters.Ssl)
                        {
                            m_client_socket_stream = new SslStream(m_client_socket_stream, false, RemoteCertificateValidationCallback, LocalCertificateSelectionCallback, EncryptionPolicy.RequireEncryption);

                            await ((SslStream)m_client_socket_stream).AuthenticateAsClientAsync(connectHostname);
                        }

                        // The channel counts as open only after the handshake completes; a
                        // handshake failure goes to the catch, which closes everything.
                        m_opened = true;

                        if(OnConnect != null)
                        {
                            OnConnect(this);
                        }
                    }
                    else
                    {
                        m_opened = false;
                    }
                }
                else
                {
                    // Opend may be ture even when disconnected: 
                    // TCP connection may be created, but no channel open handshake yet performed
                    if(!m_opened && m_client_socket.Connected)
                    {
                        m_opened = true;

                        if(OnConnect != null)
                        {
                            OnConnect(this);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Close();

                if(OnError != null)
                {
                    ApplicationException nex = new ApplicationException(string.Format("Cannot open TCP connection [Host: {0}; Port: {1}]", debug_host_name, debug_connection_port), ex);
                    OnError(this, nex);
                }

                // Blocks the thread for 1 second before rethrowing, compared with 5 seconds in
                // Open.
                System.Threading.Thread.Sleep(1000);
                throw new ClientDataUpdateChannelException(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Reads what the stream has, at most max_length bytes.
        /// </summary>
        public Task<int> ReadAsync(byte[] buffer, int offset, int max_length)
        {
            // Passes the call straight to the stream: no monitor event, and no close or reopen on
            // failure.
            return m_client_socket_stream.ReadAsync(buffer, offset, max_length);
        }

        /// <summary>
        /// Keeps reading until exactly max_length bytes have arrived, with no timeout, and each
        /// pass asks only for the space that remains. Example: max_length 10 with reads of 4 and
        /// then 6 ends after two passes, returning 10.
        /// </summary>
        public async Task<int> ReadBlockAsync(byte[] buffer, int offset, int max_length)
        {
            int totalLen = 0;
            do
            {
                int length = await m_client_socket_stream.ReadAsync(buffer, offset + totalLen, max_length - totalLen);

                // A zero-byte read means the peer closed the stream, and it is reported as a
                // ConnectionAborted socket error; bytes already read stay in the buffer.
                if(length == 0)
                    throw new SocketException((int)SocketError.ConnectionAborted);

                totalLen += length;
            }
            while(totalLen < max_length);

            return totalLen;
        }

        public async Task WriteAsync(byte[] buffer, int offset, int length)
        {
            // Unlike Write, there is no flush and no monitor event.
            await m_client_socket_stream.WriteAsync(buffer, offset, length);
        }

        //
        // IRalrovoSerializable
        // 

        public string DefaultName
        {
            get { return "tcpChannel"; }
        }
        public Guid TypeId
        {
            get { return ChannelGUID; }
        }

        public void ReadFrom(IReader reader)
        {
            // Edits the current parameters object in place, passing localhost and 12345 as
            // fallback values.
            m_tcpclient_open_parameters.Host = reader.ReadValueAsAttribute<String>(AlvoTixXmlNamespace, "host", "localhost");

            try
            {
                // Only the port read is guarded: if it throws, the port becomes 12345. Failures on
                // the other attributes propagate to the caller.
                m_tcpclient_open_parameters.Port = reader.ReadValueAsAttribute<int>(AlvoTixXmlNamespace, "port", 12345);
            }
            catch
            {
                m_tcpclient_open_parameters.Port = 12345;
            }
            m_tcpclient_open_parameters.Ssl = reader.ReadValueAsAttribute<bool>(AlvoTixXmlNamespace, "ssl", false);
            m_tcpclient_open_parameters.DevelopmentHost = reader.ReadValueAsAttribute<String>(AlvoTixXmlNamespace, "developmentHost", "localhost");
            m_tcpclient_open_parameters.DevelopmentPort = reader.ReadValueAsAttribute<int>(AlvoTixXmlNamespace, "developmentPort", 12345);
        }

        public void WriteTo(IWriter writer)
        {
            // Writes the same attribute names, in the same namespace, that ReadFrom reads.
            writer.WriteValueAsAttribute(AlvoTixXmlNamespace, "host", m_tcpclient_open_parameters.Host);
            writer.WriteValueAsAttribute(AlvoTixXmlNamespace, "port", m_tcpclient_open_parameters.Port);
            writer.WriteValueAsAttribute(AlvoTixXmlNamespace, "ssl", m_tcpclient_open_parameters.Ssl);
            writer.WriteValueAsAttribute(AlvoTixXmlNamespace, "developmentHost", m_tcpclient_open_parameters.DevelopmentHost);
            writer.WriteValueAsAttribute(AlvoTixXmlNamespace, "developmentPort", m_tcpclient_open_parameters.DevelopmentPort);
        }
    }
}
