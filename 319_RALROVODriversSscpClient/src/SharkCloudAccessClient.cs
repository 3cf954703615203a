/*
 * Opens a TCP connection, optionally over SSL, asks the remote side to bind it to a channel using
 * a user name and password, and then sends and receives SSCP frames on that connection. Connect
 * creates a blocking IPv4 socket, wraps it in a SocketStream and waits for the asynchronous
 * channel handshake to finish. Only after that do the base class's send and receive overrides use
 * m_Stream and the shared m_DataBuffer. Disconnect and Disposing close the stream before the
 * socket, ignore errors while closing and null both fields, so repeated calls do nothing.
 */
using System;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.IO;
using RALROVO.Drivers.SscpParser;
using RALROVO.Core.Networking;
using System.Net.Security;
using RALROVO.DataSpy.Server.Shared;
using System.Net;

namespace RALROVO.Drivers.SscpClient
{
    /// <summary>
    /// Adds the channel id and credentials that HandleCloudAccess sends in its channel request to
    /// the plain TCP parameters.
    /// </summary>
    public class CloudAccessConnectionParameters : TcpConnectionParameters
    {
        public string ChannelId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public CloudAccessConnectionParameters(string host, int port, bool sslEnabled, bool certificateValidation, string channelId, string username, string password)
            : base(host, port, sslEnabled, certificateValidation)
        {
            ChannelId = channelId;
            Username = username;
            Password = password;
        }
    }

    public class SharkCloudAccessClient : SharkClient<byte>
    {
        private Socket m_Socket;
        private bool m_SslEnabled;                      /**<Zda komunikujeme pres SSL(TLS) nebo ne.*/
        private bool m_CertificateValidation;           /**<Zda bere v potaz platnost (validitu) certifikatu na strane serveru. Nema smysl, pokud soubezne neni zapnuty SSL, tj. m_SslEnabled*/
        private SocketStream m_Stream;                  /**<Bezpecny (pripadne SSL) stream*/

        public SharkCloudAccessClient(ushort maxDataSize, TimeSpan receiveTimeout, TimeSpan sendTimeout, ProtocolParser.ChecksumType checksumType)
            : base(maxDataSize, receiveTimeout, sendTimeout, checksumType)
        {
            m_SslEnabled = false;
        }

        /// <summary>
        /// Initializes the stream before anything is written, nests the credentials inside a
        /// channel request and serializes it into a buffer. It then writes the request and reads a
        /// single signaling frame in reply; if parsing reports an error, it throws, which Connect
        /// turns into an SscpErrorException.
        /// </summary>
        private async Task HandleCloudAccess(SocketStream socketStream, CloudAccessConnectionParameters connectionParameters)
        {
            await socketStream.Initialize();

            ExtendedByteArrayBufferWriter<byte> buffer = new ExtendedByteArrayBufferWriter<byte>();
            ChannelCredentials credentials = new ChannelCredentials
            {
                User = connectionParameters.Username,
                Password = connectionParameters.Password
            };
            ChannelIdAndCredentials channelAndCredentials = new ChannelIdAndCredentials
            {
                ChannelId = connectionParameters.ChannelId,
                Credentials = credentials
            };
            UseChannelIdRequest useChannelIdRequest = new UseChannelIdRequest
            {
                ChannelAndCredentials = channelAndCredentials

            };

            DataSpyProtocolParser.CreateUseChannelIdRequest(buffer, useChannelIdRequest);
            SignalingFrame frame = await DataSpyProtocolParser.WriteRequestAndReadSignalingFrame(socketStream, buffer);

            UseChannelIdResponse useChannelIdResponse = DataSpyProtocolParser.ParseUseChannelIdResponse(frame, out bool error);
            if (error)
                throw new InvalidOperationException("Channel request was not accepted.");
        }

		#region DriverBase Members
		/// <summary>
		/// Throws ArgumentException for any other parameter type; any failure after that, including
		/// a rejected channel request, surfaces as GeneralReceiveFailed.
		/// </summary>
		public override bool Connect(IConnectionParameters connectionParams)
		{
			CloudAccessConnectionParameters typedParams = connectionParams as CloudAccessConnectionParameters;
			if (typedParams == null)
				throw new ArgumentException("Connect parameters must be of " + typeof(CloudAccessConnectionParameters).Name + " type.");

			// vytvoreni socketu
			m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			m_Socket.Blocking = true;		// implicitni nastaveni
			m_SslEnabled = typedParams.SslEnabled;
			m_CertificateValidation = typedParams.CertificateValidation;

			// nastaveni timeoutu, aby to zahlasilo chybu, kdyz nedojde k prijmu/odeslani v daném čase
			m_Socket.ReceiveTimeout = m_SslEnabled ? this.m_ReceiveTimeoutMilliseconds : this.m_ReceiveTimeoutMilliseconds / 10;
			m_Socket.SendTimeout = m_SslEnabled ? this.m_ReceiveTimeoutMilliseconds : this.m_ReceiveTimeoutMilliseconds / 10;

			// zkus se pripojit
			try
			{
				m_Socket.Connect(typedParams.Host, typedParams.Port);
				// ulozeni remote endpointu
				m_PlcEndpoint = new PlcIPEndpoint(m_Socket.RemoteEndPoint, typedParams.SslEnabled);

				SslOptions sslOptions = new SslOptions { Ssl = m_SslEnabled, ValidateCertificate = m_CertificateValidation };
				m_Stream = new SocketStream(m_Socket, sslOptions, TimeSpan.FromMilliseconds(this.m_ReceiveTimeoutMilliseconds));

				// Task.Run lets the awaits inside continue on the thread pool rather than on the
				// caller's synchronization context, while GetResult blocks Connect until the
				// handshake ends.
				Task.Run(async () =>
				{
					await HandleCloudAccess(m_Stream, typedParams!);
				}).GetAwaiter().GetResult();
			}
			catch (Exception)
			{
				throw new SscpErrorException(ErrorCodes.GeneralReceiveFailed);
			}
			return true;
		}

		/// <summary>
		/// Null before Connect and after Disconnect or disposal.
		/// </summary>
		public EndPoint? RemoteEndPoint
		{
			get { return m_Socket != null ? m_Socket.RemoteEndPoint : null; }
		}

		/// <summary>
		/// Shutdown is attempted only while the socket still reports Connected; the method returns
		/// true even if closing failed.
		/// </summary>
		public override bool Disconnect()
		{
			if (m_Stream != null)
			{
				try
				{
					m_Stream.Close();
				}
				catch (Exception)
				{
				}
				m_Stream = null;
			}
			if (m_Socket != null)
			{
				try
				{
					if (m_Socket.Connected)
					{
						m_Socket.Blocking = true;
						m_Socket.Shutdown(SocketShutdown.Both);
					}
					m_Socket.Close();
				}
				catch (Exception)
				{
				}
				m_Socket = null;
			}
			return true;
		}

		/// <summary>
		/// Same release order as Disconnect but without a Shutdown of the socket.
		/// </summary>
		protected override void Disposing()
		{
			if (this.m_Stream != null)
			{
				try
				{
					m_Stream.Close();
				}
				catch (Exception)
				{
				}
				m_Stream = null;
			}
			if (this.m_Socket != null)
			{
				try
				{
					this.m_Socket.Close();
				}
				catch (Exception)
				{
				}
				m_Socket = null;
			}
		}

        #endregion

        /// <summary>
		/// Osetruje virtualni funkci v rodici.
		/// </summary>
		protected override void SendDataSynchronously(int msgLen)
		{
			// Writes the first msgLen bytes of m_DataBuffer; with no stream it silently sends
			// nothing, and only socket and IO errors become GeneralSendFailed.
			try
			{
				if (m_Stream != null)
                    m_Stream.Write(m_DataBuffer, 0, msgLen);
			}
			catch (SocketException)
			{
				throw new SscpErrorException(ErrorCodes.GeneralSendFailed);
			}
			catch (IOException)
			{
				throw new SscpErrorException(ErrorCodes.GeneralSendFailed);
			}
		}

		protected override byte[] GetHeaderBytes(byte header)
		{
			return new byte[1] { header };
		}

		/// <summary>
		/// A frame is the header, four bytes whose last two hold a big-endian payload length, the
		/// payload and a footer, e.g. header 1, length 10, footer 2 gives 17 bytes; reads repeat
		/// until exactly that many have arrived.
		/// </summary>
		protected override bool ReceiveWholeFrameSynchronously(ref ProtocolParser parser)
		{
			int receivedBytes = 0;
			int bytesCountTotal = 0;		// celkovy pocet bajtu, ktere mam precist, nez budu vedet, obsah ramce

			byte[] expectedHeader = parser.Header;
			int expectedHeaderLen = expectedHeader == null ? 0 : expectedHeader.Length;
			int expectedFooterLen = parser.GetFooterLength();

			while (true)
			{
				receivedBytes = 0;
				try
				{
					if (m_Socket != null)
					{
						// Restores the full timeout on every read, because Connect may have set
						// only a tenth of it for non-SSL connections.
						m_Socket.ReceiveTimeout = m_ReceiveTimeoutMilliseconds;		// obnovit zde
						// Each read appends after the bytes already received, into whatever room
						// is left in the buffer.
						if (m_Stream != null)
							receivedBytes = m_Stream.Read(m_DataBuffer, bytesCountTotal, m_DataBuffer.Length - bytesCountTotal);
					}
					else
						return false;
				}
				catch (ObjectDisposedException) { return false; }
				catch (IOException) { return false; }
				catch (SocketException) { return false; }
				bytesCountTotal += receivedBytes;				// prictu
				// The length can only be read once the header and the four-byte prefix are in the
				// buffer.
				if (bytesCountTotal >= 4 + expectedHeaderLen)
				{
					ushort msgLen = (ushort)(BEConverter.GetUint16FromBuffer(m_DataBuffer, expectedHeaderLen + 2) + 4 + expectedHeaderLen + expectedFooterLen);
					if (msgLen > m_DataBuffer.Length)
					{
						// Receiving more than the computed frame length, or a frame that cannot
						// fit in the buffer, is treated as a protocol error and thrown, not
						// returned as false.
						throw new SscpErrorException(ErrorCodes.WTF, "server chce poslat data delsi nez mam buffer (coz by se nemelo stavat, protoze server vi, kolik mam maximum)");
					}
					else if (msgLen < bytesCountTotal)
					{
						throw new SscpErrorException(ErrorCodes.WTF, "divny - prislo vic znaku nez jsem chtel");
					}
					else if (msgLen == bytesCountTotal)
					{
						// nejaka specificka hlavicka?
						if (expectedHeader != null)
						{
							// shrn me, jestli jsou v headeru z Parseru same nuly
							bool bHeaderEmpty = true;
							// Stops at the first nonzero byte; an empty header array counts as all
							// zeros.
							for (int i = 0; i < expectedHeader.Length & bHeaderEmpty/*tady je cilem list ukoncit co nejdrive*/; i++)
								bHeaderEmpty = (expectedHeader[i] == 0);

							// nemam uvedenu hlavicku (nebo je v parseru same nulama), takze mi staci overit checksum
							if (!bHeaderEmpty)
							{
								// porovnat header
								for (int i = 0; i < expectedHeader.Length; i++)
								{
									// A set header must match byte for byte; a zero-filled header
									// instead lets the first received byte choose the parser.
									if (m_DataBuffer[i] != expectedHeader[i])
										return false;
								}
							}
							else
								parser = this.GetOrCreateParser(m_DataBuffer[0]);
						}
						// The checksum covers everything before the footer, and the footer itself
						// begins at that same offset.
						return parser.CheckChecksum(m_DataBuffer, 0, msgLen - expectedFooterLen, msgLen - expectedFooterLen);
					}
				}
				// Reached only while the frame is incomplete; a read returning no bytes ends the
				// wait with false.
				if (receivedBytes == 0)
					return false;											// preruseni cekani - pryc s tim
			}
		}

		/// <summary>
		/// Performs no check, so a lost connection shows up only as a failed read or write.
		/// </summary>
		protected override void CheckConnection()
		{

		}
	}
}
