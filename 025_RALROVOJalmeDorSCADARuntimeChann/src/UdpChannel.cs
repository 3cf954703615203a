/*
 * Sends and receives UDP datagrams for a client data-update channel that talks to one remote
 * endpoint. Open resolves either the production or the development host and binds a local port
 * computed from a configured base plus a per-instance index. Write and Read then use that socket.
 * Reads run in one of two modes chosen by ReadWholePackets: whole-packet mode reads straight from
 * the socket, while stream mode first copies pending bytes into a UdpReceiveBuffer ring and hands
 * them out in slices of any size. Each write and each read that returns bytes raises
 * OnDataTransmitted, and the settings round-trip through LoadFromXML and SaveToXML.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Xml;
using System.Threading;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.UDPChannel
{
    public class UdpChannel : IClientDataUpdateChannel
    {
        /// <summary>
        /// The async members run the synchronous calls on the caller's thread and return already
        /// completed tasks. ReadBlockAsync passes InfiniteTimeSpan, which WaitForData turns into a
        /// single poll.
        /// </summary>
        public System.Threading.Tasks.Task<int> ReadAsync(byte[] buffer, int offset, int max_length) => System.Threading.Tasks.Task.FromResult(Read(buffer, offset, max_length));
        public System.Threading.Tasks.Task<int> ReadBlockAsync(byte[] buffer, int offset, int max_length) => System.Threading.Tasks.Task.FromResult(ReadBlock(buffer, offset, max_length, System.Threading.Timeout.InfiniteTimeSpan));
        public System.Threading.Tasks.Task WriteAsync(byte[] buffer, int offset, int length) { Write(buffer, offset, length); return System.Threading.Tasks.Task.FromResult(true); }
        /// <summary>
        /// Nothing is cancelled here, because none of the async members leaves an operation
        /// pending.
        /// </summary>
        public void CancelAllAsyncOperations() { }
        public System.Threading.Tasks.Task OpenAsync() { Open(); return System.Threading.Tasks.Task.FromResult(true); }
        public string DefaultName => "udpChannel";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        public static readonly Guid ChannelGUID = new Guid("E6A0EFBB-22D8-479e-8779-D7631F86B878");
        /// <summary>
        /// Shared by all instances. Each constructor takes the current value as its index and then
        /// increments it, so the Nth channel created in the process gets index N-1, which Open adds
        /// to the listening port base.
        /// </summary>
        private static int m_InstanceCounter = 0;
        /// <summary>
        /// Scratch space for FillBuffer; one call moves at most 2048 bytes from the socket into the
        /// ring buffer.
        /// </summary>
        private byte [] mTmpBuffer = new byte [ 2048 ];
        private int m_InstanceIndex;
        /// <summary>
        /// Used only in stream mode (ReadWholePackets false). It holds bytes that have been
        /// received but not yet handed to a caller.
        /// </summary>
        private UdpReceiveBuffer mReceiveBuffer;
        private RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.HostType m_host_type;
        private UdpClientOpenParameters m_udpclient_open_parameters;
        /// <summary>
        /// True by default, so reads go straight to the socket. False switches Read, ReadBlock and
        /// WaitForData to the ring buffer.
        /// </summary>
        private bool m_ReadWholePackets = true;
        private Guid m_instance_guid;
        private string m_name;
        private Socket m_client_socket;
        private IPEndPoint m_server_ipendpoint;
        private Hashtable m_ChannelDependentGuids;
        /// <summary>
        /// Only stored and returned in this class; volatile so that a value set on one thread is
        /// seen by reads on another.
        /// </summary>
        volatile private bool m_PortMonitorActive;
        public bool ReadWholePackets
        {
            get
            {
                return m_ReadWholePackets;
            }
            set
            {
                m_ReadWholePackets = value;
            }
        }
        public UdpChannel()
        {
            m_name = "UDPChannel";

            // Hosts stay empty and ports 0 until LoadFromXML or the OpenParameters setter supplies
            // values; both listening bases start at 10000.
            m_udpclient_open_parameters = new UdpClientOpenParameters("", 0, "", 0, 10000, 10000);

            m_host_type = HostType.PLC;

            mReceiveBuffer = new UdpReceiveBuffer(2048);
            m_ChannelDependentGuids = new Hashtable();
            m_InstanceIndex = m_InstanceCounter++;
            m_PortMonitorActive = false;
        }
        #region IDataUpdateChannel Members
        public System.IO.Stream BaseStream
        {
            // A datagram socket offers no stream here, so callers get null.
            get { return null; }
        }
        public void Write(byte[] buffer, int offset, int length)
        {
            // Writes before Open, or after Close, send nothing and raise no event.
            if (m_client_socket != null)
            {
                // Each call sends one datagram to the endpoint chosen in Open. The socket is only
                // bound, not connected, so the target is passed on every send.
                m_client_socket.SendTo(buffer, offset, length, SocketFlags.None, m_server_ipendpoint);
                LaunchDataTransmissionEvent(new TransmittedDataDescription
                    (TransmittedDataDirection.Write, buffer, offset, length, null));
            }
        }

        public int Read(byte[] buffer, int offset, int max_length)
        {
            if (m_client_socket != null)
            {
                // Stream mode pulls whatever is pending into the ring buffer, then returns up to
                // max_length bytes from it. Those bytes may span parts of several datagrams.
                if (!m_ReadWholePackets)
                {
                    FillBuffer();
                    int ret_len = mReceiveBuffer.GetData( buffer, offset, max_length );
                    if ( ret_len > 0 )
                    {
                        LaunchDataTransmissionEvent(new TransmittedDataDescription
                            (TransmittedDataDirection.Read, buffer, offset, ret_len, null));						
                    }
                    return ret_len;
                }

                // Whole-packet mode uses Available, the count of bytes queued on the socket. If
                // nothing is queued, the method returns 0 at once without blocking.
                int available_data_length = m_client_socket.Available;
                if (available_data_length > 0)
                {
                    // Caps the count at max_length.
                    if (available_data_length > max_length)
                        available_data_length = max_length;
                    // A UDP Receive takes one datagram per call, so read can be smaller than
                    // Available when several datagrams are queued.
                    int read = m_client_socket.Receive(buffer, offset, available_data_length,
						SocketFlags.None);
                    if (read > 0)
                    {
						LaunchDataTransmissionEvent(new TransmittedDataDescription
                            (TransmittedDataDirection.Read, buffer, offset, read, null));                						
                    }
                    return read;
                }
            }
            // Also reached when the socket is not open.
            return 0;
        }

        private void FillBuffer()
        {
            // Expects an open socket; it is called from Read and from WaitForData in stream mode.
            int available = m_client_socket.Available;
            if (available > 0)
            {
                // Example: with 3000 bytes pending, the request is capped at 2048, the size of
                // mTmpBuffer.
                int count = System.Math.Min(available, mTmpBuffer.Length);
                int received = m_client_socket.Receive(mTmpBuffer, 0, count, SocketFlags.None);
                // AddData stores only as many bytes as the ring has free space for; any excess
                // from this receive is not kept.
                mReceiveBuffer.AddData(mTmpBuffer, 0, received);
            }
        }

        public int ReadBlock(byte[] buffer, int offset, int max_length,
                            TimeSpan tm_out)
        {
            int read = 0;

            // Whole-packet mode ignores the wait result and reads whatever the socket holds, which
            // may be nothing.
            if (m_ReadWholePackets)
            {
                WaitForData(tm_out, max_length);
                return Read(buffer, offset, max_length);
            }

            // Stream mode returns up to max_length bytes after a successful wait. After a timeout
            // it drains everything buffered so far.
            if (WaitForData(tm_out, max_length))
            {
                read = mReceiveBuffer.GetData(buffer, offset, max_length);
            }
            else
            {
                read = mReceiveBuffer.GetData(buffer, offset, mReceiveBuffer.Length);
            }

            // The event is raised here because GetData is called directly rather than through
            // Read.
            if ( read > 0 )
            {
                LaunchDataTransmissionEvent(new TransmittedDataDescription
                    (TransmittedDataDirection.Read, buffer, offset, read, null));						
            }

            return read;
        }

        public bool WaitForData(TimeSpan tm_out)
        {
            // Ready means at least one byte.
            return WaitForData(tm_out, 1);
        }

        public bool WaitForData(TimeSpan tm_out, int length)
        {
            // Sets the number of extra 20 ms polls. Example: 100 ms gives 5, and the do-while with
            // a post-decrement runs the body six times, about 120 ms. A negative span such as
            // InfiniteTimeSpan (-1 ms) gives 0, so the body runs once.
            int tm_out_sleep = (int)System.Math.Ceiling(tm_out.TotalMilliseconds / 20);
            do
            {
                if (!m_ReadWholePackets)
                {
                    // Stream mode counts bytes already moved into the ring and refills it on every
                    // pass.
                    FillBuffer();
                    if (mReceiveBuffer.Length >= length)
                    {
                        return true;
                    }
                }
                else
                {
                    // Exactly length bytes pending counts as ready in this mode.
                    if (m_client_socket.Available >= length)
                    {
                        return true;  
                    }
                }

                Thread.Sleep(20);
            }
            while (tm_out_sleep-- > 0);
            return false;
        }

        public IUpdateChannelOpenParameters OpenParameters
        {
            get
            {
                return m_udpclient_open_parameters;
            }
            set
            {
                // The as cast stores null for any other IUpdateChannelOpenParameters type.
                m_udpclient_open_parameters = value as UdpClientOpenParameters;
            }
        }

        public Hashtable ChannelDependentGuids
        {
            get
            {
                // Created empty in the constructor; this class never adds entries to it.
                return m_ChannelDependentGuids;
            }
        }

        public IUpdateChannelSetParameters ChannelParameters
        {
            get
            {
                // No set parameters exist, and the setter discards its value.
                return null;
            }

            set
            {
            }
        }

        public event ConnectDelegate OnConnect;

        public event DisconnectDelegate OnDisconnect;

        public event ErrorDelegate OnError;

		public event DataTransmittedDelegate OnDataTransmitted;


        #endregion

        #region IClientDataUpdateChannel Members
        public HostType Host
        {
            get { return this.m_host_type; }
            set { m_host_type = value; }
        }
        public void Open()
        {
            try
            {
                // Calling Open on a channel that is already open does nothing.
                if (m_client_socket == null)
                {
                    IPAddress ip;
                    IPEndPoint local_ipendpoint;

                    // EmulationInDevelopment selects the Development settings; every other host
                    // type uses the production ones.
                    if (m_host_type == HostType.EmulationInDevelopment)
                    {
                        ip = this.ResolveHost(m_udpclient_open_parameters.DevelopmentHost);
                        m_server_ipendpoint = new IPEndPoint(ip, m_udpclient_open_parameters.DevelopmentPort);
                        // Local port = base + instance index. For example, base 10000 and the
                        // third channel created (index 2) binds port 10002, so channels sharing a
                        // base get distinct ports.
                        local_ipendpoint = new IPEndPoint(IPAddress.Any, m_udpclient_open_parameters.DevelopmentListeningPortBase + m_InstanceIndex);
                    }
                    else
                    {
                        ip = this.ResolveHost(m_udpclient_open_parameters.Host);
                        m_server_ipendpoint = new IPEndPoint(ip, m_udpclient_open_parameters.Port);
                        local_ipendpoint = new IPEndPoint(IPAddress.Any, m_udpclient_open_parameters.ListeningPortBase + m_InstanceIndex);
                    }

                    // The socket's address family follows the resolved server address.
                    m_client_socket = new Socket(m_server_ipendpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                    m_client_socket.Bind(local_ipendpoint);

                    if (m_client_socket.Connected)
                    {
                        if (OnConnect != null)
                        {
                            OnConnect(this);
                        }
                    }
                }
            }
            catch (Exception opening_exception)
            {
                // Any failure, including name resolution or Bind, closes a partly built socket so
                // that Opened stays false. The exception is reported through OnError and rethrown
                // as ClientDataUpdateChannelException carrying the original message.
                this.Close();

                if (OnError != null)
                {
                    OnError(this, opening_exception);
                }
                throw new ClientDataUpdateChannelException(opening_exception.Message,
                    opening_exception.InnerException);
            }
        }
        #endregion
        #region IDataUpdateChannel Members
        private IPAddress ResolveHost(string host)
        {
            // Takes the first address returned; an empty list yields IPAddress.None.
            IPHostEntry he = Dns.Resolve(host);
            IPAddress[] addr = he.AddressList;
            if (addr.Length > 0)
            {
                return addr[0];
            }
            return IPAddress.None;
        }
        public void Close()
        {
            if (m_client_socket != null)
            {
                // Nulling the field lets Opened report false and lets a later Open create a new
                // socket.
                m_client_socket.Close();
                m_client_socket = null;
            }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Description
        {
            get { return "UDP channel"; }
        }

        public Guid InstanceGUID
        {
            get { return m_instance_guid; }
            set { m_instance_guid = value; }
        }

        public Guid ChannelGuid
        {
            get
            {
                return UdpChannel.ChannelGUID;
            }
        }

        public bool Opened
        {
            get
            {
                // Reflects only whether a socket object exists, not whether the peer answers.
                if (m_client_socket == null)
                {
                    return false;
                }
                return true;
            }
        }


        public void ClearInput()
        {
            //Do not forget, that UDP is a datagram-oriented protocol, while TCP is stream-oriented. 
            //TCP has an advantage that you may have any number of threads reading the same connection 
            //and be sure that you do not read the same data more than once. In UDP, after you have read the 
            //datagram it is gone. Imagine connectionless (UDP) socket as a mailbox and each datagram as 
            //postal delivery. You pick mail from a mailbox, if it is there. Nobody ensures how many times mailman 
            //will peek into the mailbox before disposing its content. If you peek too late and mailman have removed 
            //the outdated mail, nobody is guilty. This is not an error. Also there is no way to resubmit letter back to the post office
            if (m_client_socket.Available > 0)
            {
                 // Needs an open socket. The discarded input goes through Read, so
                 // OnDataTransmitted still reports it, and anything beyond that one read stays
                 // queued on the socket.
                 byte[] tmpBuffer = new byte[1500];
                 this.Read(tmpBuffer, 0, tmpBuffer.Length);
             }
            // Resets head and tail, which drops bytes already moved into the ring in stream mode.
            mReceiveBuffer.Clear();
        }
        #endregion

        /// <summary>
        /// The request is accepted and ignored.
        /// </summary>
        public void IoControl(int requestCode, int value)
        {
        }

		/// <summary>
		/// Reads child elements up to the ChannelParams end tag, then replaces the open parameters
		/// with a new object. Missing elements keep the defaults set here, empty elements are
		/// skipped, and unknown names are ignored.
		/// </summary>
		public void LoadFromXML(XmlReader channel_params_reader)
		{
			string host = string.Empty;
			int port = 0;
			int listening_port_base = 10000;

			string development_host = string.Empty;
			int development_port = 0;
			int development_listening_port_base = 10000;

			while (Auxiliary.ReadAndMoveToContent(channel_params_reader))
			{
				if ((channel_params_reader.NodeType == XmlNodeType.Element) &&
					(!channel_params_reader.IsEmptyElement))
				{
					switch (channel_params_reader.LocalName)
					{
						case "Host":
							host = channel_params_reader.ReadString();
							break;
						case "Port":
							// XmlConvert.ToInt32 throws on text that is not an integer. That
							// leaves the previous parameters in place, because they are replaced
							// only at the end.
							port = XmlConvert.ToInt32(channel_params_reader.ReadString());
							break;
						case "ListeningPortBase":
							listening_port_base = XmlConvert.ToInt32(channel_params_reader.ReadString());
							break;

						case "DevelopmentHost":
							development_host = channel_params_reader.ReadString();
							break;
						case "DevelopmentPort":
							development_port = XmlConvert.ToInt32(channel_params_reader.ReadString());
							break;
						case "DevelopmentListeningPortBase":
							development_listening_port_base = XmlConvert.ToInt32(channel_params_reader.ReadString());
							break;
					}
				}
				// Checked after every node so the loop stops at the closing ChannelParams tag
				// instead of reading into the content that follows.
				if ((channel_params_reader.LocalName == "ChannelParams") &&
					(channel_params_reader.NodeType == XmlNodeType.EndElement))
				{
					break;
				}
			}

			m_udpclient_open_parameters = new UdpClientOpenParameters(host, port,
				development_host, development_port, listening_port_base, 
				development_listening_port_base);
		}

		/// <summary>
		/// Writes the six elements that LoadFromXML reads, with no enclosing element of its own.
		/// </summary>
		public void SaveToXML(XmlWriter writer)
		{
			writer.WriteElementString("Host", m_udpclient_open_parameters.Host);
			writer.WriteElementString("Port", XmlConvert.ToString(m_udpclient_open_parameters.Port));
			writer.WriteElementString("ListeningPortBase", XmlConvert.
				ToString(m_udpclient_open_parameters.ListeningPortBase));

			writer.WriteElementString("DevelopmentHost", m_udpclient_open_parameters.DevelopmentHost);
			writer.WriteElementString("DevelopmentPort", XmlConvert.
				ToString(m_udpclient_open_parameters.DevelopmentPort));
			writer.WriteElementString("DevelopmentListeningPortBase", XmlConvert.
				ToString(m_udpclient_open_parameters.DevelopmentListeningPortBase));
		}

		/// <summary>
		/// Invoked after each write and after each read that returned bytes; the null check skips
		/// the call when nobody is subscribed.
		/// </summary>
		public void LaunchDataTransmissionEvent(TransmittedDataDescription dataDescription)
		{
			if (OnDataTransmitted != null)
			{
				OnDataTransmitted(dataDescription);
			}
		}

		#region IClientDataUpdateChannel Members


		public bool PortMonitorActive
		{
			get
			{
				return m_PortMonitorActive;
			}
			set
			{
				m_PortMonitorActive = value;
			}
		}

		#endregion
    }	
	/// <summary>
	/// Circular byte queue: mHead is the next byte to read, mTail the next free slot, and head
	/// equal to tail means empty. At most bufferLength - 1 bytes are stored.
	/// </summary>
	internal class UdpReceiveBuffer
    {
		private int mBufferLength;
		private int mHead;
		private int mTail;
	    private int mAvailableDataCount;
        private byte [] mBuffer;

		public UdpReceiveBuffer(int bufferLength)
		{
			mBufferLength = bufferLength;
            mAvailableDataCount = 0;
            mHead = mTail = 0;
            mBuffer = new byte[mBufferLength];			
		}

        public int Length
        {
            get {
                // Example: with length 2048, head 2000 and tail 100, (100 - 2000 + 2048) % 2048 =
                // 148 bytes are stored.
                return (mTail - mHead + mBufferLength) % mBufferLength;
            }
        }

        public void AddData(byte[] data, int offset, int length)
        {
            // One slot stays unused to tell full from empty. With the 148 bytes above, free space
            // is 2047 - 148 = 1899, and longer input is cut to that.
            int free_space = mBufferLength - 1 - Length;
            if (length > free_space)
            {
                length = free_space;
            }
            if (length <= 0)
            {
                return;
            }

            // Copies up to the end of the array first. Example: tail 2040 and length 20 copies 8
            // bytes and moves tail to 12; the second copy then puts the remaining 12 bytes at
            // index 0.
            int first_part_len = System.Math.Min(mBufferLength - mTail, length);
            System.Array.Copy(data, offset, mBuffer, mTail, first_part_len);

            mTail = (mTail + length) % mBufferLength;

            if (first_part_len != length)
            {
                System.Array.Copy(data, offset + first_part_len, mBuffer, 0, mTail);
            }
        }

        public int GetData(byte[] data, int offset, int length)
        {
            // The data does not wrap, so one copy of at most length bytes is enough.
            if (mTail > mHead)
            {
                int ret_len = System.Math.Min(mTail - mHead, length);
                System.Array.Copy(mBuffer, mHead, data, offset, ret_len);
                mHead += ret_len;
                return ret_len;
            }
            else if (mTail < mHead)
            {
                // The data wraps: read from head to the end of the array, then, if the caller
                // wants more, from index 0 up to tail.
                int first_read_len = System.Math.Min(mBufferLength - mHead, length);
                System.Array.Copy(mBuffer, mHead, data, offset, first_read_len);

                // Reaching the end of the array sets head to 0, which the second copy relies on.
                mHead = (mHead + first_read_len) % mBufferLength;

                length -= first_read_len;
                
                int second_read_len = 0;

                if (length > 0)
                {
                    second_read_len = System.Math.Min(mTail - mHead, length);
                    System.Array.Copy(mBuffer, mHead, data, offset + first_read_len, second_read_len);
                    mHead += second_read_len;
                }

                return first_read_len + second_read_len;
            }
            // Head equals tail, so the queue is empty.
            return 0;
        }

		internal void Clear()
		{
			// Resets both indices to 0, which makes Length 0.
			this.mHead = this.mTail = 0;
		}
	}	
}
