/*
 * Builds Delta request telegrams in one shared 500-byte buffer, sends them over the client channel
 * and collects the reply into the same buffer, where the checking and parsing methods read it. The
 * methods must be called in order: SendRequestAndWaitForResponse, then CheckResponse with the
 * count it returned, then a parse method. Any later send overwrites the reply. A telegram holds
 * STX, a type byte, the address, a length byte counting the two command bytes plus the data, the
 * command high and low bytes, the data, a CRC stored low byte first, and a closing byte. The
 * static methods convert between RequestType and command codes.
 */
using System;
using System.Text;
using System.Threading;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Delta
{
    public class DeltaProtocolLayer
    {
        #region Поля класса

        private DeltaDriverParameters m_DriverParameters = null;
        private IClientDataUpdateChannel m_ClientChannel = null;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the driver's working parameters.
        /// </summary>
        public DeltaDriverParameters DriverParamameters
        {
            get { return this.m_DriverParameters; }
            set { this.m_DriverParameters = value; }
        }
        /// <summary>
        /// Gets or sets the channel connecting to the device.
        /// </summary>
        public IClientDataUpdateChannel ClientChannel
        {
            get { return this.m_ClientChannel; }
            set { this.m_ClientChannel = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of <see cref="DeltaProtocolLayer"/> class.
        /// </summary>
        /// <param name="clientChannel">The channel to used to connect to device.</param>
        /// <param name="driverParameters">The driver's working parameters.</param>
        public DeltaProtocolLayer(IClientDataUpdateChannel clientChannel, DeltaDriverParameters driverParameters)
        {
            this.ClientChannel = clientChannel;
            this.DriverParamameters = driverParameters;
        }
        #endregion


        #region Общие функции обработки пакетов

        /// <summary>
        /// Holds the outgoing telegram and then the reply; every offset passed to the parse methods
        /// indexes the reply in this buffer.
        /// </summary>
        private byte[] m_CommBuffer = new byte[500];

        /// <summary>
        /// A read request carries no data, so its length byte is 2 (just the command bytes) and the
        /// telegram is 9 bytes.
        /// </summary>
        private int BuildReadTelegram(byte address, ushort commandCode)
        {
            m_CommBuffer[0] = 2; // STX
            m_CommBuffer[1] = 5; // Regular command     
            m_CommBuffer[2] = address;
            m_CommBuffer[3] = 2; // length
            m_CommBuffer[4] = (byte)(commandCode >> 8); 
            m_CommBuffer[5] = (byte)(commandCode & 0xFF);
            // The CRC covers indices 1 through 5, which leaves out STX.
            ushort crc = Crc16.CalculateCrc(m_CommBuffer, 1, 5);
            // The CRC is stored low byte first; CheckResponse reads received CRCs in the same
            // order.
            m_CommBuffer[6] = (byte)(crc & 0xFF);
            m_CommBuffer[7] = (byte)((crc >> 8) & 0xFF);
            m_CommBuffer[8] = 3;
            return 9;
        }

        /// <summary>
        /// Example: with length 2, the length byte is 4, the value fills bytes 6-7, the CRC bytes
        /// 8-9 and the closing byte 10, and 11 is returned.
        /// </summary>
        private int BuildWriteTelegram(byte address, ushort commandCode, long value, int length)
        {
            m_CommBuffer[0] = 2; // STX
            m_CommBuffer[1] = 5; // Regular command     
            m_CommBuffer[2] = address;
            m_CommBuffer[3] = (byte)(length + 2); // length
            m_CommBuffer[4] = (byte)(commandCode >> 8); 
            m_CommBuffer[5] = (byte)(commandCode & 0xFF);
            SetIntegerValue(6, length, value);
            ushort crc = Crc16.CalculateCrc(m_CommBuffer, 1, length + 5);
            m_CommBuffer[length + 6] = (byte)(crc & 0xFF);
            m_CommBuffer[length + 7] = (byte)((crc >> 8) & 0xFF);
            m_CommBuffer[length + 8] = 3;
            return length+9;
        }

        public int SendRequestAndWaitForResponse(byte address, ushort commandCode)
        {
            int size = BuildReadTelegram(address, commandCode);
            // Discarding earlier input makes the reply start at index 0, where it overwrites the
            // request.
            m_ClientChannel.ClearInput();
            m_ClientChannel.Write(m_CommBuffer, 0, size);
            int readBytes = 0;
            int i = 0;
            // The first phase collects the 6 header bytes up to the command code, polling every
            // 100 ms. With ResponseTimeout 1000 the limit is 10, and on the 11th poll the method
            // returns 0 before testing the byte count.
            do
            {
                i++;
                Thread.Sleep(100);
                readBytes += m_ClientChannel.Read(m_CommBuffer, readBytes, 6 - readBytes);
                if (i > this.m_DriverParameters.ResponseTimeout / 100)
                {
                    return 0;
                }
            } while (readBytes != 6);

            // The length byte counts the command and data bytes, so data plus CRC plus closing
            // byte is length+1. Example: a length byte of 20 gives 6+21 = 27 bytes in all.
            int responseSizeWithoutCRC = (int)m_CommBuffer[3] + 1;
            // Rejects a reply that would not fit the buffer, returning 0 as on a timeout.
            if (responseSizeWithoutCRC + 6 > m_CommBuffer.Length)
            {
                return 0;
            }

            // The poll counter is reset, so the body gets its own timeout budget; reading
            // continues at readBytes, after the header.
            i = 0;
            do
            {
                i++;
                Thread.Sleep(100);
                readBytes += m_ClientChannel.Read(m_CommBuffer, readBytes, responseSizeWithoutCRC + 6 - readBytes);
                if (i > this.m_DriverParameters.ResponseTimeout / 100)
                {
                    return 0;
                }
            } while (readBytes != 6 + responseSizeWithoutCRC);

            // The total is always the length byte plus 7, which CheckResponse tests.
            return readBytes;
        }

        /// <summary>
        /// Any reply is not parsed: the method waits PauseBetweenRequests milliseconds, then
        /// discards the input so those bytes cannot mix with the next request's reply.
        /// </summary>
        public void WriteValueAndTrashResponse(byte address, ushort commandCode, long value, int length)
        {
            int size = BuildWriteTelegram(address, commandCode, value, length);
            m_ClientChannel.ClearInput();
            m_ClientChannel.Write(m_CommBuffer, 0, size);
            Thread.Sleep((int)m_DriverParameters.PauseBetweenRequests);
            m_ClientChannel.ClearInput();
        }


        /// <summary>
        /// Checks in order: total length, CRC, address, ACK type byte, and the echoed command code.
        /// The first failure returns false and, only while the port monitor is active, raises a
        /// diagnostic event.
        /// </summary>
        public bool CheckResponse(byte address, int length, ushort commandCode)
        {
            // Expected length is the length byte plus 7; a count of 0 from a timed-out send fails
            // here unless the stale buffer happens to match.
            if (m_CommBuffer[3] - 2 + 9 != length)
            {
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                        $"Wrong response length. Expected {m_CommBuffer[3] - 2 + 9}. Got {length}."
                        ));
                }
                
                return false;
            }

            // Index of the CRC. Example: a length byte of 4 puts the CRC at 8 and computes it over
            // indices 1 to 7.
            int offset = m_CommBuffer[3] - 2 + 6;
            ushort crcCalculated = Crc16.CalculateCrc(m_CommBuffer, 1, offset - 1);
            ushort crcReceived = (ushort)((m_CommBuffer[offset]) | (m_CommBuffer[offset + 1] << 8));
            if (crcCalculated != crcReceived)
            {
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                        $"Wrong response CRC. Expected {crcCalculated}. Got {crcReceived}."
                        ));
                }

                return false;
            }

            // check address
            if (address != m_CommBuffer[2])
            {
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                        $"Wrong address in response. Expected {address}. Received {m_CommBuffer[2]}."
                        ));
                }

                return false;
            }

            //check response type
            if (m_CommBuffer[1] != 6)
            {
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                        $"Missing ACK (06) in response."
                        ));
                }

                return false;
            }

            //check command code
            ushort code = (ushort)((m_CommBuffer[4] << 8) | m_CommBuffer[5]);
            if (code != commandCode)
            {
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                        $"Bad response command/subcommand code. Expected Com={commandCode >> 8} Sub={commandCode & 0xFF}."
                        ));
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads big-endian: bytes 0x01 0x2C give 300. Lengths above 8 shift the leading bytes out
        /// of the long.
        /// </summary>
        public long ParseIntegerValue(int offset, int length)
        {
            long value = 0;
            for (int i = 0; i < length; i++)
            {
                value <<= 8;
                value |= m_CommBuffer[offset + i];
            }
            return value;
        }

        /// <summary>
        /// Записывает в комент буфер целое значение. BE-формат.
        /// </summary>
        public void SetIntegerValue(int offset, int length, long value)
        {
            // Writes the lowest byte last, giving big-endian order; only the low `length` bytes of
            // value are kept.
            for (int i = 0; i < length; i++)
            {
                m_CommBuffer[offset + length - i - 1] = (byte)(value & 0xFF);
                value >>= 8;
            }
        }

        #endregion

        #region Identification response parsing functions

        /// <summary>
        /// Identification data: byte 6 is the type, byte 7 the variant, and the name starts at 8
        /// and runs for the length byte minus 4 (two command bytes plus those two). On failure the
        /// outputs stay 0 and empty.
        /// </summary>
        public bool ParseIdentificationTelegram(out byte variant, out byte type, out string inverterName)
        {
            type = variant = 0;
            inverterName = string.Empty;
            if (m_CommBuffer[3] < 4)
            {
                // <----------------- Diag
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Identification parser error : short buffer"));
                }
                // ------------------>
                return false;
            }
            type = m_CommBuffer[6];
            variant = m_CommBuffer[7];
            int length = m_CommBuffer[3] - 4;
            inverterName = ParseStringValue(8, length);
            // Only the text before the first comma is kept: "ABC,12" gives "ABC".
            int offsetOfComma = inverterName.IndexOf(',');
            if (offsetOfComma != -1)
            {
                inverterName = inverterName.Substring(0, offsetOfComma);
            }

            // <----------------- Diag
            if (m_ClientChannel.PortMonitorActive)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                    $"Identification response parser: type = {type} variant = {variant} inverterName = {inverterName}"));
            }
            // ------------------>
            return true;
        }
        #endregion

        #region SW response parsing functions

        public byte[] ParseSWVersionTelegram()
        {
            // Only length bytes 4 and 5 are accepted, which means 2 or 3 version bytes after the
            // command code.
            if (m_CommBuffer[3] != 4 && m_CommBuffer[3] != 5)
            {
                // <----------------- Diag
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                        "Unexpected length of SW version response : " + m_CommBuffer[3]));
                }
                // ------------------>
                return null;
            }

            byte[] version = new byte[m_CommBuffer[3] - 2];
            Array.Copy(m_CommBuffer, 6, version, 0, m_CommBuffer[3] - 2);

            return version;
        }
        #endregion

        #region Парсинг полей целевого пакета
        /// <summary>
        /// Получает из комент буфера стринг. MBE-формат.
        /// </summary>
        public string ParseStringValue(int offset, int length)
        {
            // Encoding.ASCII turns bytes above 127 into '?', so only control characters and DEL
            // reach the '*' replacement below. Example: 'A', 0x01, 'B', 0 gives "A*B".
            string result = Encoding.ASCII.GetString(m_CommBuffer, offset, length);
            StringBuilder sb = new StringBuilder(result);
            for (int i = 0; i < sb.Length; i++)
            {
                if (sb[i] == 0)
                {
                    if (i == 0)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        // ToString(0, i) returns the i characters before the NUL.
                        return sb.ToString(0, i);
                    }
                }
                else
                {
                    if (sb[i] < ' ' || sb[i] > '~')
                    {
                        sb[i] = '*';
                    }
                }
            }

            // Reached when no NUL occurs; the full length is returned, with replacements applied.
            return sb.ToString();
        }


        public string GetSWVersion(int offset, int length)
        {
            return ParseSWVersion(m_CommBuffer, offset, length);
        }

        /// <summary>
        /// Only 2- or 3-byte versions are formatted: [2,5,1] gives "V2.5.1", and any other length
        /// gives "Unknown".
        /// </summary>
        static string ParseSWVersion(byte[] buffer, int offset, int length)
        {
            if (length == 2)
            {
                return $"V{buffer[offset]}.{buffer[offset + 1]}";
            }
            else if (length == 3)
            {
                return $"V{buffer[offset]}.{buffer[offset + 1]}.{buffer[offset + 2]}";
            }
            else
            {
                return "Unknown";
            }
        }

        public static string ConvertSWVersionToString(byte[] version)
        {
            // Formats the array returned by ParseSWVersionTelegram; a null argument throws
            // NullReferenceException on version.Length.
            return ParseSWVersion(version, 0, version.Length);
        }


        #endregion


        #region Static Convertors

        /// <summary>
        /// Uses the same mapping as DeltaHWAddress uses when loading a RequestType element;
        /// UserDefined and unlisted values give 0.
        /// </summary>
        public static ushort ConvertRequestTypeToCommandCode(RequestType requestType)
        {
            switch (requestType)
            {
                case RequestType.Identification:
                    return 0x0000;
                case RequestType.Monitoring:
                    return 0x6001;
                case RequestType.SWVersion:
                    return 0x40;
                default:
                    return 0x0000;
            }
        }

        /// <summary>
        /// Unlisted codes map to UserDefined. Because UserDefined converts to 0, which maps back to
        /// Identification, that value does not survive a round trip.
        /// </summary>
        public static RequestType ConvertCommandCodeToRequestType(ushort commandType)
        {
            switch (commandType)
            {
                case 0x0000:
                    return RequestType.Identification;
                case 0x6001:
                    return RequestType.Monitoring;
                case 0x40:
                    return RequestType.SWVersion;
                default:
                    return RequestType.UserDefined;
            }
        }
        #endregion
    }

    public enum CommunicationErrorKind
    {
        LinkLayerError = 0,
        UnexpectedValueEncodingError = 1,
        // The state before any failure, which the driver tests for.
        NoCommunicationError = 2,
    }
}
