/*
 * Exchanges Mastervolt request and response telegrams over an IClientDataUpdateChannel and decodes
 * the replies. Everything works on the single m_CommBuffer. BuildReadTelegram writes a 9-byte
 * request into it, SendRequest or SendRequestAndWaitForResponse transmits those bytes, and the
 * reply is read back into the same buffer. The Check methods then validate the reply and the Parse
 * methods pull values from it. Calls must therefore run in the order build, send, read, check,
 * parse, and building a new request overwrites the previous response.
 */
using System;
using System.Linq;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using System.Threading;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Mastervolt
{
    public class MastervoltProtocolLayer
    {
        /// <summary>
        /// Eight header and parameter bytes followed by one checksum byte.
        /// </summary>
        private const int MastervoltRequestLength = 9;

        private MastervoltDriverParameters m_DriverParameters;
        public MastervoltDriverParameters DriverParamameters
        {
            get { return m_DriverParameters; }
            set { m_DriverParameters = value; }
        }

        public IClientDataUpdateChannel ClientChannel
        {
            get { return m_ClientChannel; }
            set { m_ClientChannel=value; }
        }

        private IClientDataUpdateChannel m_ClientChannel;

        /// <summary>
        /// Large enough for the 255-byte reads in SendRequestAndWaitForResponse; ReadResponse
        /// clamps its reads to this length.
        /// </summary>
        private byte[] m_CommBuffer = new byte[300];

        public MastervoltProtocolLayer(IClientDataUpdateChannel clientChannel, MastervoltDriverParameters driverParameters)
        {
            m_ClientChannel = clientChannel;
            m_DriverParameters = driverParameters;
        }


        public int BuildReadTelegram(ushort deviceId, byte subId, ushort sourceId, CommandId commandId)
        {
            return BuildReadTelegram(deviceId, subId, sourceId, commandId, 0, 0, 0);
        }
        
        public int BuildReadTelegram(ushort deviceId, byte subId, ushort sourceId, CommandId commandId, byte par1, byte par2, byte par3)
        {
            // Bytes 0-1 carry (deviceId << 4) | subId, low byte first: deviceId 0x123 with subId
            // 0x4 gives 0x34 then 0x12. Only the low 12 bits of deviceId and the low 4 bits of
            // subId survive. Bytes 2-3 hold sourceId, low byte first, and byte 4 holds the
            // command.
            m_CommBuffer[0] = (byte)(((deviceId << 4) & 0xF0)|(subId & 0x0F));
            m_CommBuffer[1] = (byte)((deviceId >> 4) & 0xFF);
            
            m_CommBuffer[2] = (byte)(sourceId & 0xFF);
            m_CommBuffer[3] = (byte)((sourceId >> 8) & 0xFF);
            
            m_CommBuffer[4] = (byte)commandId;

            m_CommBuffer[5] = par1;
            m_CommBuffer[6] = par2;
            m_CommBuffer[7] = par3;

            // The checksum covers bytes 0-7 and is stored in byte 8.
            m_CommBuffer[8] = CalculateCrc(m_CommBuffer, 0, 8);

            return MastervoltRequestLength;
        }

        /// <summary>
        /// Waits the configured pause before writing. It then reads up to 255 bytes into the buffer
        /// with the configured timeout and returns the count for CheckResponse to judge.
        /// </summary>
        public int SendRequestAndWaitForResponse()
        {
            Thread.Sleep((int)m_DriverParameters.PauseBetweenRequests);

            m_ClientChannel.Write(m_CommBuffer, 0, MastervoltRequestLength);
            int len = m_ClientChannel.ReadBlock(m_CommBuffer, 0, 255, TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));
            return len;
        }

        /// <summary>
        /// Reads without sending first; ReceiveAndParseDetectionFrame and CleanInputBuffer rely on
        /// this.
        /// </summary>
        public int ReadResponse(int responseLength, ushort timeout)
        {
            return m_ClientChannel.ReadBlock(m_CommBuffer, 0, Math.Min(responseLength, m_CommBuffer.Length), TimeSpan.FromMilliseconds(timeout));
        }

        public void SendRequest()
        {
            Thread.Sleep((int)m_DriverParameters.PauseBetweenRequests);
            m_ClientChannel.Write(m_CommBuffer, 0, MastervoltRequestLength);
        }

        /// <summary>
        /// The reply swaps the addresses of the request. Bytes 2-3 must hold the device's (deviceId
        /// &lt;&lt; 4) | subId and bytes 0-1 the sourceId that was sent, both low byte first. The
        /// checks run in the order length, device, source, command, checksum; the first failure is
        /// reported through LaunchDataTransmissionEvent and returns false.
        /// </summary>
        public bool CheckResponse(ushort deviceId, byte subId, ushort sourceId, CommandId commandId, int responseLength)
        {
            if (responseLength < 5)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Read timeout. Too short response {0}.", responseLength)));
                return false;
            }

            ushort responseDeviceId = (UInt16)((deviceId<<4) | subId);
            if (m_CommBuffer[3] != ((responseDeviceId >> 8) & 0xFF) || m_CommBuffer[2] != (responseDeviceId & 0xFF))
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong source ID in response. Expected {0}. Got {1}.", m_CommBuffer[2] << 8 | m_CommBuffer[3], m_CommBuffer[0] << 8 | m_CommBuffer[1] )));
                return false;
            }
            
            if (m_CommBuffer[1] != ((sourceId >> 8) & 0xFF) || m_CommBuffer[0] != (sourceId & 0xFF))
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong target ID in response. Expected {0}. Got {1}.", m_CommBuffer[0] << 8 | m_CommBuffer[1], m_CommBuffer[2] << 8 | m_CommBuffer[3])));
                return false;
            }

            if (m_CommBuffer[4] != (byte)commandId)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong command in response. Expected {0}-{1}. Got {2}.", commandId, commandId.ToString(), m_CommBuffer[4])));
                return false;
            }
            
            // Sums every byte except the last and compares the result with the last byte; for a
            // 9-byte reply, bytes 0-7 are summed and matched against byte 8.
            byte crc = CalculateCrc(m_CommBuffer, 0, responseLength-1);
            if (crc != m_CommBuffer[responseLength - 1])
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong checksum. Response length = {0}.", responseLength)));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads up to 9 bytes with a fixed 500 ms timeout and accepts a QueryAllInverters reply
        /// addressed to 0xFFFF. The responder's address is taken from bytes 2-3 and its device type
        /// from byte 5; both out values are 0 on failure.
        /// </summary>
        public bool ReceiveAndParseDetectionFrame(out ushort sourceId, out byte deviceType)
        {
            const ushort asterixSourceId = 0xFFFF;
            int responseLength = ReadResponse(9, 500);
            bool frameStatus = CheckResponseWithoutDeviceId(asterixSourceId, CommandId.QueryAllInverters, responseLength);

            if (frameStatus)
            {
                deviceType = (byte)ParseIntegerValue(5, 1);
                sourceId = (ushort)ParseIntegerValue(2, 2);
                return true;
            }

            deviceType = 0;
            sourceId = 0;
            return false;
        }

        /// <summary>
        /// Sends a SerialNumber request from source 0xFF00 and makes at most two attempts. On
        /// success, the serial number is decoded from bytes 7-12 by ParseSerialNumber at offset 6.
        /// </summary>
        public bool RequestAndParseSerialNumber(ushort deviceId, byte subId, out string serialNumber)
        {
            const ushort masterSourceId = 0xFF00;
            int retry = 0;
            do
            {
                BuildReadTelegram(deviceId, subId, masterSourceId, CommandId.SerialNumber);

                int responseLength = SendRequestAndWaitForResponse();
                
                if (CheckResponse(deviceId, subId, masterSourceId, CommandId.SerialNumber, responseLength))
                {
                    ParseSerialNumber(6, out serialNumber);
                    return true;
                }
                retry++;
            } while (retry < 2);

            serialNumber = string.Empty;
            return false;
        }

        /// <summary>
        /// Unlike CheckResponse, this compares bytes 0-1 high byte first. With the 0xFFFF used for
        /// detection, both bytes are 0xFF, so the order makes no difference there.
        /// </summary>
        public bool CheckResponseWithoutDeviceId(ushort sourceId, CommandId commandId, int responseLength)
        {
            if (responseLength < 5)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Read timeout. Too short response {0}.", responseLength)));
                return false;
            }

            //Source id is not checked.

            if (m_CommBuffer[0] != ((sourceId >> 8) & 0xFF) || m_CommBuffer[1] != (sourceId & 0xFF))
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong target ID in response. Expected {0}. Got {1}.", m_CommBuffer[0] << 8 | m_CommBuffer[1], m_CommBuffer[2] << 8 | m_CommBuffer[3])));
                return false;
            }

            if (m_CommBuffer[4] != (byte)commandId)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong command in response. Expected {0}-{1}. Got {2}.", commandId, commandId.ToString(), m_CommBuffer[4])));
                return false;
            }

            byte crc = CalculateCrc(m_CommBuffer, 0, responseLength - 1);
            if (crc != m_CommBuffer[responseLength - 1])
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong checksum. Response length = {0}.", responseLength)));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Drains incoming data by reading 9-byte blocks, each with a timeout in milliseconds. It
        /// returns true when a read returns 0, and false when maxInterval seconds pass while data
        /// keeps arriving. A maxInterval of 0 or less returns false without reading.
        /// </summary>
        public bool CleanInputBuffer(ushort timeout, int maxInterval)
        {
            DateTime startTime=DateTime.UtcNow;
            const int telegramLength = 9;

            while ((DateTime.UtcNow - startTime).TotalSeconds < maxInterval)
            {
                int responseLength = ReadResponse(telegramLength, timeout);
                
                if (responseLength == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads little-endian: bytes 0x34, 0x12 at the offset with length 2 give 0x1234. There is
        /// no range check, so an index past the buffer throws IndexOutOfRangeException; the
        /// overload below checks first.
        /// </summary>
        public long ParseIntegerValue(int offset, int length)
        {
            long value = 0;
            for (int i = 0; i < length; ++i)
            {
                value |= (long)m_CommBuffer[offset + i] << (i * 8);
            }
            return value;
        }

        public bool ParseIntegerValue(int offset, int length, out long value)
        {
            value = 0;

            if (offset + length > m_CommBuffer.Length)
                return false;
            
            for (int i = 0; i < length; ++i)
            {
                value |= (long)m_CommBuffer[offset + i] << (i * 8);
            }
            return true;
        }

        /// <summary>
        /// The byte at offset itself is skipped. Bytes offset+1, +2 and +4 become characters, and
        /// +3, +5 and +6 become two-digit hex, so 'A','B',0x07,'C',0x1F,0x02 give "AB07C1F02".
        /// Returns false with an empty string when offset+6 falls outside the buffer.
        /// </summary>
        public bool ParseSerialNumber(int offset, out string value)
        {
            value = string.Empty;

            if (offset + 6 >= m_CommBuffer.Length)
                return false;

            value=String.Format("{0}{1}{2:X2}{3}{4:X2}{5:X2}",(char)m_CommBuffer[offset+1], (char)m_CommBuffer[offset+2], m_CommBuffer[offset+3], (char)m_CommBuffer[offset+4], m_CommBuffer[offset+5], m_CommBuffer[offset+6]);

            return true;
        }

        public string ParseSerialNumber(int offset)
        {
            return String.Format("{0}{1}{2:X2}{3}{4:X2}{5:X2}", (char)m_CommBuffer[offset + 1], (char)m_CommBuffer[offset + 2], m_CommBuffer[offset + 3], (char)m_CommBuffer[offset + 4], m_CommBuffer[offset + 5], m_CommBuffer[offset + 6]);
        }

        /// <summary>
        /// A plain 8-bit sum that wraps on overflow, so 0xF0 + 0x20 gives 0x10. Bytes past the end
        /// of the buffer are ignored.
        /// </summary>
        public byte CalculateCrc(byte[] buffer, int offset, int length)
        {
            byte crc = 0;
            for (int i = offset; i < Math.Min(buffer.Length, offset + length); ++i)
            {
                crc += buffer[i];
            }
            return crc;
        }
    }
}
