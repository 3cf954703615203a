/*
 * Connects to a SCADA server over TCP and serves as a client data update channel. Open picks the
 * development or standard host and port from the open parameters, by host type. It connects a
 * stream socket and wraps it in a NetworkStream, which Read, ReadBlock, Write and BaseStream then
 * use, so Open must run first. LoadFromXML and the OpenParameters setter supply the parameters,
 * and SaveToXML writes them back. I/O errors close the channel and surface as
 * ClientDataUpdateChannelException; Read and Write also reopen an opened channel first. While
 * PortMonitorActive is set, received and sent blocks are reported through OnDataTransmitted.
 */
using System;
using System.Collections;
using System.IO;

using System.Net;
using System.Net.Sockets;

using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;


using System.Threading;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels
{
	/// <summary>
	/// TCP client data update channel.
	/// </summary>
	public class TcpClientUpdateChannel : IClientDataUpdateChannel
	{
		/// <summary>
		/// Chooses which host/port pair Open connects to; htDevelopment selects the development
		/// pair, any other value the standard pair.
		/// </summary>
		HostType m_host_type;
	
		/// <summary>
		/// Replaced as a whole by LoadFromXML; the OpenParameters setter uses "as", so assigning a
		/// different parameter type leaves this null.
		/// </summary>
		TcpClientOpenParameters		
			m_tcpclient_open_parameters;
		

		/// <summary>
		/// Shared by every instance and returned by ChannelGuid.
		/// </summary>
		public static readonly Guid ChannelGUID
			= new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8"); 
			
		/// <summary>
		/// Set only after a connected socket is confirmed and cleared by Close; while true, Open
		/// does nothing.
		/// </summary>
		bool 
			m_opened;
		

		/// <summary>
		/// Constructor.
		/// </summary>
		public TcpClientUpdateChannel()
		{
			m_name = "TCPChannel";

			// Placeholder parameters until LoadFromXML or OpenParameters supplies real ones.
			m_tcpclient_open_parameters = new TcpClientOpenParameters("",0, "", 0);

			m_opened = false;
			m_host_type = HostType.htRuntimeStandard;
			
			m_ChannelDependentGuids = new Hashtable();

			m_PortMonitorActive = false;
		}
		
		Guid m_instance_guid;
		
		string m_name;
		
		/// <summary>
		/// Get or set name.
		/// </summary>
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
		
		/// <summary>
		/// Get description.
		/// </summary>
		public string Description
		{
			get { return "TCP channel"; }
		}
		
		/// <summary>
		/// Get or set instance guid.
		/// </summary>
		public Guid InstanceGUID
		{
			get { return m_instance_guid; }
			set { m_instance_guid = value; }
		}
		
		/// <summary>
		/// This channel guid.
		/// </summary>
		public Guid ChannelGuid
		{
			get { return ChannelGUID; }
		}
		
		public event ConnectDelegate OnConnect;
		
		public event DisconnectDelegate OnDisconnect;
		
		public event ErrorDelegate OnError;

		public event DataTransmittedDelegate OnDataTransmitted;


		Socket
			m_client_socket;

		NetworkStream
			m_client_socket_stream;


		public bool Opened
		{
			get { return m_opened; }
		}

		/// <summary>
		/// Each teardown step swallows its own exceptions, so Close always finishes with m_opened
		/// false. The socket reference is kept, and a later Open sees it as not connected and
		/// builds a new one.
		/// </summary>
		public void	Close()
		{
            if (m_client_socket_stream != null)
            {
                try
                {
                    m_client_socket_stream.Close();
                }
                catch (Exception exc)
                {

                }
            }


			if( m_client_socket != null )
			{
				// Shutdown and Close run only for a socket that was opened, but OnDisconnect below
				// fires for any socket object, even one whose connect failed.
				if( m_opened )
				{
					try{ m_client_socket.Shutdown(SocketShutdown.Both); }
                    catch (Exception exc)
                    {

                    }

					try{ m_client_socket.Close(); }
                    catch (Exception exc)
                    {

                    }
					
				}


				if( OnDisconnect != null )
				{
					try{ OnDisconnect(this); }
                    catch (Exception exc)
                    {

                    }
				}
			}

			m_opened = false;
		}

		public HostType Host
		{
			get { return m_host_type; }
			set { m_host_type = value; }
		}


		public void	Open()
		{
			// Record the endpoint being tried so the error message can name it; "???" and 0 remain
			// if failure comes before a host is chosen.
			string ip_value = "???"; 
			int	tcp_value = 0;

			try
			{
				if( ! m_opened )
				{
					// A new socket is built only when none exists or the old one no longer reports
					// Connected.
					if(
						(m_client_socket == null) ||
						(! m_client_socket.Connected) 
						)
					{
						IPAddress ip;
						IPEndPoint ep = null;

						if( m_host_type == HostType.htDevelopment )
						{
							ip = ResolveHost(ip_value = m_tcpclient_open_parameters.DevelopmentHost); 
							ep = new IPEndPoint(ip, tcp_value = m_tcpclient_open_parameters.DevelopmentPort);
						}
						else
						{
							ip = ResolveHost(ip_value = m_tcpclient_open_parameters.Host); 
							ep = new IPEndPoint(ip, tcp_value = m_tcpclient_open_parameters.Port);
						}

						m_client_socket = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
					
						EndPoint remote_host_ep = ep;

						m_client_socket.Connect(remote_host_ep);


						bool is_m_client_socket_connected = m_client_socket.Connected;

						if( is_m_client_socket_connected )
						{
							m_client_socket_stream = new NetworkStream(m_client_socket);
							
							m_opened = true;

							if( OnConnect != null )
								OnConnect(this);
						}
						else
							m_opened = false;
					}
				
					// Covers an existing socket that still reports Connected while the channel is
					// marked closed: it is adopted without reconnecting.
					if(
						(! m_opened) &&
						(m_client_socket.Connected) 
						)
					{
						m_opened = true;

						if( OnConnect != null )
							OnConnect(this);
					}
				}
			}
			catch(Exception exc)
			{
				// Failure path: tear down, report the endpoint to OnError, block the calling
				// thread for 5 seconds, then throw. Read and Write reconnect through Open, so they
				// inherit this delay.
				Close();
                if (OnError != null)
                {
                    ApplicationException new_exc = new ApplicationException(string.Format("Cannot open TCP connection [Host: {0}; Port: {1}]", ip_value, tcp_value), exc);
                    OnError(this, new_exc);
                }
                Thread.Sleep(5000);
                
                // The thrown exception carries exc's message and exc's inner exception; exc itself
                // reaches only OnError.
                throw new ClientDataUpdateChannelException(exc.Message, exc.InnerException);
			}
		}
	
		/// <summary>
		/// Get or set open parameters.
		/// </summary>
		public IUpdateChannelOpenParameters OpenParameters
		{
			get { return m_tcpclient_open_parameters; }
			set { m_tcpclient_open_parameters = value as TcpClientOpenParameters; }
		}

		Hashtable m_ChannelDependentGuids;

		/// <summary>
		/// Channel dependent guids.
		/// </summary>
		public Hashtable ChannelDependentGuids
		{
			get { return m_ChannelDependentGuids; }
		}


		public IUpdateChannelSetParameters ChannelParameters
		{
			get { return null; }
			set { ; }
		}

		/// <summary>
		/// Drains what Available reports through Read, so discarded bytes still reach the port
		/// monitor.
		/// </summary>
		public void ClearInput()
		{
			if( m_client_socket.Available > 0 )
			{
				byte[] buf = new byte[m_client_socket.Available];
				Read(buf, 0, buf.Length);
			}
		}


		/// <summary>
		/// Not for this kind of channel.
		/// </summary>
        public void IoControl(int requestCode, int value) { ; }


		public void LoadFromXML(XmlReader channel_params_reader)
		{
			string
				sHost = string.Empty;

			int
				nPort = 0;


			string
				sDevelopmentHost = string.Empty;

			int
				nDevelopmentPort = 0;


			while( Auxiliary.ReadAndMoveToContent(channel_params_reader) )
			{
				if( channel_params_reader.NodeType == XmlNodeType.Element &&
					! channel_params_reader.IsEmptyElement )
				{
					switch( channel_params_reader.LocalName )
					{
						case "Host":
							sHost = channel_params_reader.ReadString();
						break;

						case "Port":
							nPort = XmlConvert.ToInt32(channel_params_reader.ReadString());
						break;


						case "DevelopmentHost":
							sDevelopmentHost = channel_params_reader.ReadString();
						break;

						case "DevelopmentPort":
							nDevelopmentPort = XmlConvert.ToInt32(channel_params_reader.ReadString());
						break;
					}
				}


				if(
					channel_params_reader.LocalName == "ChannelParams"  &&
					channel_params_reader.NodeType == XmlNodeType.EndElement )
					break;
			}


			// Discards any parameters set earlier through OpenParameters.
			m_tcpclient_open_parameters = new TcpClientOpenParameters(sHost, nPort, sDevelopmentHost, nDevelopmentPort);
		}
		/// <summary>
		/// Writes the four element names LoadFromXML reads, with no enclosing element of its own.
		/// </summary>
		public void SaveToXML(XmlWriter writer)
		{
			writer.WriteElementString("Host", m_tcpclient_open_parameters.Host); 
			writer.WriteElementString("Port", XmlConvert.ToString(m_tcpclient_open_parameters.Port));

			writer.WriteElementString("DevelopmentHost", m_tcpclient_open_parameters.DevelopmentHost); 
			writer.WriteElementString("DevelopmentPort", XmlConvert.ToString(m_tcpclient_open_parameters.DevelopmentPort));
		}

		/// <summary>
		/// Raises the event regardless of PortMonitorActive; Write checks the flag before calling
		/// it.
		/// </summary>
		public void LaunchDataTransmissionEvent(TransmittedDataDescription dataDescription)
		{
			if( OnDataTransmitted != null )
				OnDataTransmitted(dataDescription);
		}

		/// <summary>
		/// volatile so each I/O call sees the latest value set from any thread.
		/// </summary>
		volatile bool 
			m_PortMonitorActive;

		public bool PortMonitorActive
		{
			get { return m_PortMonitorActive; }
			set { m_PortMonitorActive = value; }
		}

		/// <summary>
		/// Null before the first successful Open.
		/// </summary>
		public Stream BaseStream
		{
			get { return m_client_socket_stream; }
		}


		/// <summary>
		/// A literal IP is tried first, then DNS, taking the first address. On failure it returns
		/// IPAddress.None, so the later Connect fails and Open's error path runs.
		/// </summary>
		IPAddress ResolveHost(string host)
		{
			IPAddress ip;

			try{ ip = IPAddress.Parse(host); return ip; } catch{}

			try
			{ 
				IPHostEntry host_entry = Dns.Resolve(host);
				IPAddress[] ip_list = host_entry.AddressList;

				if( ip_list.Length > 0 )
					return ip_list[0];
			}
			catch{}
			
			return IPAddress.None;
		}


		/// <summary>
		/// Accumulates bytes until max_length is reached or the timeout passes, and returns the
		/// count, which may be 0. Reads are sized from Available, so it never blocks on an empty
		/// stream.
		/// </summary>
		public int ReadBlock(
			byte[] buffer, int offset, int max_length, TimeSpan tm_out)
		{
			int nread = 0;
			
			try
			{
				DateTime wait_time = DateTime.UtcNow + tm_out;

				int nread_attempt = 0;

				do
				{
					int bytes_available = m_client_socket.Available;

					if( bytes_available > 0 )
					{
						if( bytes_available + nread <= max_length )
						{
							nread += m_client_socket_stream.Read(buffer, offset+nread, bytes_available);
						}
						else
						{
							// Caps the read so the total never exceeds max_length: with max_length
							// 100, nread 80 and 50 available, excc is 30 and 20 bytes are read.
							int excc = (bytes_available+nread)-max_length;
							nread += m_client_socket_stream.Read(buffer, offset+nread, bytes_available-excc);
						}
					}
					else
					{
						Thread.Sleep(10);
					}

					if( nread >= max_length )
						break;


					// The counter grows only once the deadline has passed, and the loop ends at 2.
					// This gives one more read pass after the timeout; then it gives up.
					if( wait_time <= DateTime.UtcNow )
						nread_attempt++;

				} while( nread_attempt < 2 );

				
				if( nread > 0 )
				{
					if( OnDataTransmitted != null && PortMonitorActive )
						OnDataTransmitted(new TransmittedDataDescription(TransmittedDataDirection.Rx, buffer, offset, nread));
				}
			
				
				return nread;
			}
			catch(Exception exc)
			{
				Close();
				throw new ClientDataUpdateChannelException("Error on ReadBlock", exc);
			}
		}



		public void Write(byte[] buffer, int offset, int length)
		{
			try
			{
				m_client_socket_stream.Write(buffer, offset, length);
				m_client_socket_stream.Flush();
				
				if(OnDataTransmitted != null && PortMonitorActive)
					OnDataTransmitted(new TransmittedDataDescription(TransmittedDataDirection.Tx, buffer, offset, length));
			}
			catch(Exception exc)
			{
				// Reconnects only a channel that was opened; if Open throws here, that exception
				// escapes and the monitor report below is skipped.
				bool resent = false;
				if(m_opened)
				{
					Close();
					Open();
					
					// A failed write is sent again only after an IOException; for other exceptions
					// Write throws after reconnecting.
					if(exc.GetType() == typeof(System.IO.IOException))
					{
						// The resend runs inside the catch block, so an error here propagates
						// uncaught and is not wrapped.
						m_client_socket_stream.Write(buffer, offset, length);
						m_client_socket_stream.Flush();
						
						// Keep-alive is enabled only on the socket used for a successful resend.
						m_client_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
						resent = true;
						
						if(OnDataTransmitted != null && PortMonitorActive)
							OnDataTransmitted(new TransmittedDataDescription(TransmittedDataDirection.Tx, buffer, offset, length));
					}
				}
				else
				{
					Close();
				}
				
				// A write error is reported to the port monitor; Write then throws unless the
				// data was sent again.
				if(PortMonitorActive)
					LaunchDataTransmissionEvent(new TransmittedDataDescription(@"Exception while write to TCP: " + exc.Message + @" / " + exc.GetType().ToString()));
				if(!resent)
					throw new ClientDataUpdateChannelException("Error on Write", exc);
			}
		}


		/// <summary>
		/// Not for this kind of channel.
		/// </summary>
		public bool WaitForData(TimeSpan tm_out, int length)
		{ 
			return false;
		}

		public bool	WaitForData(TimeSpan tm_out)
		{
			try
			{
				double milliseconds_out = tm_out.TotalMilliseconds;
				// Socket.Poll takes microseconds: 1.5 s becomes 1500 ms and then 1,500,000 µs. The
				// int result limits the timeout to about 2147 seconds.
				int micro_seconds_out = (int)(milliseconds_out*1000);

				// A SelectRead poll also reports true when the peer has closed the connection, so
				// true does not guarantee bytes.
				bool something_to_read = m_client_socket.Poll(micro_seconds_out, SelectMode.SelectRead);

				if( something_to_read )
					return true;

				return false;
			}
			catch(Exception exc)
			{
				Close();
				throw new ClientDataUpdateChannelException("Error on WaitForData", exc);
			}
		}


		/// <summary>
		/// Non-blocking: returns 0 when the stream reports no data, without waiting.
		/// </summary>
		public int Read(byte[] buffer, int offset, int max_length)
		{
			int count = 0;
			
			try
			{
				bool available = m_client_socket_stream.DataAvailable;

				if( available )
				{
					count = m_client_socket_stream.Read(buffer, offset, max_length);
				}
				
				if( count > 0 )
				{
					if( OnDataTransmitted != null && PortMonitorActive )
						OnDataTransmitted(new TransmittedDataDescription(TransmittedDataDirection.Rx, buffer, offset, count));
				}
				
				
				return count;
			}
			catch(Exception exc)
			{
				// Unlike Write, the read is not retried after reconnecting; the exception is
				// thrown either way.
				if(m_opened)
				{
					Close();
					Open();
				}
				else
				{
					Close();
				}
				
				throw new ClientDataUpdateChannelException("Error on Read", exc);
			}
		}
	}   
} 
