/*
 * Carries SSCP frames over a serial port. Connect opens the port with the configured timeouts, and
 * SendDataSynchronously writes the shared buffer after discarding stale input.
 * ReceiveWholeFrameSynchronously reads until the length field shows the frame is complete, then
 * checks the checksum. Port errors become SscpErrorException codes, or a false receive result. The
 * port field is the connection state that CheckConnection tests and Disconnect clears.
 */
using System;
using System.IO;
using System.IO.Ports;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.Drivers.SscpClient
{
    /// <summary>
    /// (written from its caller, the IDE's controller connection, beside <see cref="SharkTcpClient"/>): the SSCP
    /// client over a serial line given by <see cref="SerialConnectionParameters"/>; frames as on TCP, the header byte
    /// being the slave address, with the checksum footer the caller chooses.
    /// </summary>
    public class SharkSerialClient : SharkClient<byte>
    {
        private SerialPort m_Port;

        public SharkSerialClient(ushort maxDataSize, TimeSpan receiveTimeout, TimeSpan sendTimeout, ProtocolParser.ChecksumType checksumType = ProtocolParser.ChecksumType.None)
            : base(maxDataSize, receiveTimeout, sendTimeout, checksumType)
        {
        }

        public override bool Connect(IConnectionParameters connectionParams)
        {
            // Any other parameter type is a caller error, so it is thrown as ArgumentException
            // rather than an SSCP error.
            var typedParams = connectionParams as SerialConnectionParameters;
            if (typedParams == null)
                throw new ArgumentException("Connect parameters must be of " + typeof(SerialConnectionParameters).Name + " type.");

            try
            {
                m_Port = new SerialPort(typedParams.Port, typedParams.Baudrate, typedParams.Parity, typedParams.DataBits, typedParams.StopBits)
                {
                    ReadTimeout = m_ReceiveTimeoutMilliseconds,
                    WriteTimeout = m_SendTimeoutMilliseconds,
                };
                m_Port.Open();
            }
            catch (Exception)
            {
                // A failed open closes and drops the half-built port, so CheckConnection reports
                // disconnected afterwards.
                Disconnect();
                throw new SscpErrorException(ErrorCodes.FailedToConnect);
            }
            return true;
        }

        public override bool Disconnect()
        {
            // Close errors are swallowed, so Disconnect always returns true, even for a port that
            // never opened.
            try { m_Port?.Close(); } catch (Exception) { }
            m_Port = null;
            return true;
        }

        protected override void Disposing()
        {
            Disconnect();
        }

        protected override void SendDataSynchronously(int msgLen)
        {
            try
            {
                // Bytes left over from an earlier or late reply are discarded, so the next read
                // starts at this request's answer.
                m_Port.DiscardInBuffer();
                m_Port.Write(m_DataBuffer, 0, msgLen);
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException || e is TimeoutException)
            {
                throw new SscpErrorException(ErrorCodes.Disconnected);
            }
        }

        protected override byte[] GetHeaderBytes(byte header)
        {
            // One byte, matching the byte type argument of the base class.
            return new byte[1] { header };
        }

        protected override bool ReceiveWholeFrameSynchronously(ref ProtocolParser parser)
        {
            // The header length comes from the parser and the footer length from the chosen
            // checksum. frameLen stays int.MaxValue until the length field has arrived.
            int headerLen = parser.Header == null ? 0 : parser.Header.Length;
            int footerLen = parser.GetFooterLength();
            int total = 0;
            int frameLen = int.MaxValue;
            while (total < frameLen)
            {
                int received;
                try
                {
                    // Until the length is known, a read may fill the whole buffer; after that, it
                    // asks only for the bytes still missing. A null port throws
                    // NullReferenceException, which is treated as a failed receive.
                    received = m_Port.Read(m_DataBuffer, total, Math.Min(frameLen, m_DataBuffer.Length) - total);
                }
                catch (Exception e) when (e is TimeoutException || e is IOException || e is InvalidOperationException || e is NullReferenceException)
                {
                    return false;
                }
                if (received == 0)
                    return false;
                total += received;
                // Once the header and four more bytes are in, the big-endian length at offset
                // headerLen+2 is read. Example: a header of 1 byte, length 10 and a footer of 2
                // give 10 + 4 + 1 + 2 = 17 bytes.
                if (frameLen == int.MaxValue && total >= 4 + headerLen)
                {
                    frameLen = BEConverter.GetUint16FromBuffer(m_DataBuffer, headerLen + 2) + 4 + headerLen + footerLen;
                    // A frame longer than the buffer is rejected rather than read in part.
                    if (frameLen > m_DataBuffer.Length)
                        throw new SscpErrorException(ErrorCodes.DataTooLong);
                }
            }
            // The checksum covers everything before the footer, and the footer begins right at
            // that offset.
            return parser.CheckChecksum(m_DataBuffer, 0, frameLen - footerLen, frameLen - footerLen);
        }

        protected override void CheckConnection()
        {
            if (m_Port == null || !m_Port.IsOpen)
                throw new SscpErrorException(ErrorCodes.Disconnected);
        }
    }
}
