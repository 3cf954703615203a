/*
 * Polls Modbus devices and writes to them over an asynchronous channel provided by the base
 * driver. Each read or write builds a request with ModbusParser in one shared buffer and sends it.
 * ReadFrame then collects the reply in chunks until the length implied by its header has arrived.
 * Read replies go to the read group for decoding; a failed read marks every element of the group
 * as a communication error, while a failed write reaches the caller. The channel must already be
 * connected before any request.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Modbus
{
    [SerializationGuid("EEB52E69-5C70-4237-A6AD-081B3D30601D")]
    public class ModbusAsyncDriver : AsyncDriverWithAsyncChannel<
        ModbusDevice,
        ModbusReadGroup,
        ModbusReadElement,
        ModbusWriteElement>
    {
        #region Instance data members

        /// <summary>
        /// Holds the outgoing request and then the incoming reply, so the reply overwrites the
        /// request bytes; a frame longer than 1024 bytes makes ReadChunk throw.
        /// </summary>
        private byte[] m_CommunicationBuffer = new byte[1024];

        /// <summary>
        /// Selects TCP framing with the 7-byte MBAP header; nothing in this class changes it.
        /// </summary>
        private bool m_TcpType = true;
        /// <summary>
        /// Transaction identifier written into each MBAP header; it is incremented before every
        /// request.
        /// </summary>
        private ushort m_Sequence = 0;

        #endregion // Instance data members

        #region Class public members

        public ModbusAsyncDriver()
            : this(null)
        {
        }

        public ModbusAsyncDriver(
            IAsyncCommunicationChannel channel)
            : base(channel)
        {
        }

        #endregion // Class public members

        #region AsyncDriverWithAsyncDevices implementation

        protected override void Init()
        {
            base.Init();
        }

        protected override void Destroy()
        {
        }

        private async Task<int> ReadChunk(int offset)
        {
            // Asks for at most 512 bytes and never past the end of the buffer; e.g. at offset 800
            // only 224 bytes are requested.
            int count = Math.Min(512, m_CommunicationBuffer.Length - offset);
            if (count <= 0)
                throw new InvalidDataException("Modbus frame exceeds communication buffer.");

            int readCount = await m_Channel.ReadAsync(m_CommunicationBuffer, offset, count);
            // A zero or negative count means the channel has closed, which is raised as an error
            // rather than retried.
            if (readCount <= 0)
                throw new EndOfStreamException();

            return readCount;
        }

        private async Task<int> ReadFrame() // returns 0 when an exception response is received
        {
            int readSoFar = 0;
            int readCount;

            // Channel should be already connected and synchronization should be already done
            // at this point:

            int expectedLen;
            // For TCP, 9 bytes cover the 7-byte MBAP, the function code and the byte after it
            // (byte count or exception code), which is enough to work out the full length.
            if (m_TcpType)
                expectedLen = 9; // MBAP part is 7 + 2
            else
                expectedLen = 2;

            // ReadChunk may return fewer bytes than asked for, so reading repeats until the fixed
            // part has arrived.
            do
            {
                readCount = await ReadChunk(readSoFar);
                readSoFar += readCount;
            } while (readSoFar < expectedLen);

            int functionCode;
            if (m_TcpType)
                functionCode = m_CommunicationBuffer[7];
            else
                functionCode = m_CommunicationBuffer[0];

            // if error
            if ((functionCode & 0x80) == 0x80)
            {
                // A set high bit in the function code marks an exception reply; over TCP its
                // exception code is already inside the first 9 bytes, so nothing more is awaited.
                if (m_TcpType)
                    expectedLen += 0;
                else
                    expectedLen += 2;
            }
            else if (functionCode < 5)
            {
                // read output status values
                // read input status values
                if (m_TcpType)
                    expectedLen += m_CommunicationBuffer[8];
                else
                    expectedLen += m_CommunicationBuffer[1] + 2; // 2 CRC bytes
            }
            else
            {
                // write signle coil
                // write single register
                // write multiple coils
                // write multiple registers
                expectedLen += 3;
            }

            // Worked lengths over TCP: a read reply with byte count 4 needs 9 + 4 = 13 bytes, and
            // a write reply needs 9 + 3 = 12 bytes, that is the MBAP, the function code and a
            // 4-byte echo.
            while (readSoFar < expectedLen)
            {
                readCount = await ReadChunk(readSoFar);
                readSoFar += readCount;
            }

            // An exception reply is signalled by returning 0, which both callers test for.
            if ((functionCode & 0x80) == 0x80)
                return 0; // if error occured

            if (!m_TcpType)
                throw new NotImplementedException();

            // The count can exceed the expected length if a chunk carried extra bytes; it is the
            // limit the read group decodes up to.
            return readSoFar;
        }

        protected override async Task ReadFromDevice(
            ModbusDevice device,
            ModbusReadGroup readGroup)
        {
            try
            {
                ++m_Sequence;
                // The request is built from the start of the buffer, and writtenCount is its total
                // length.
                int writtenCount = ModbusParser.CreateReadTelegram(
                    m_TcpType,
                    m_Sequence,
                    m_CommunicationBuffer,
                    0,
                    device.Address,
                    readGroup.TelegramBase);

                await m_Channel.WriteAsync(m_CommunicationBuffer, 0, writtenCount);

                // A 0 result means an exception reply, which is handled like a failed read.
                int readCount = await ReadFrame();
                if (readCount == 0)
                {
                    // Exception response received
                    for (int i = 0; i < readGroup.ElementsCount; ++i)
                        readGroup.GetElement(i).m_ValueFromDriver.CommError = true;

                    return;
                }

                // Over TCP the data starts at offset 9, after the MBAP, the function code and the
                // byte count; readCount bounds the decoding.
                readGroup.SetValues(m_CommunicationBuffer, m_TcpType ? 9 : 2, readCount);
            }
            catch
            {
                // Any failure, including a closed channel or an oversized frame, flags every
                // element of the group instead of reaching the caller.
                for (int i = 0; i < readGroup.ElementsCount; ++i)
                    readGroup.GetElement(i).m_ValueFromDriver.CommError = true;
            }
        }

        protected override async Task WriteToDevice(
            WriteQueueItem<ModbusReadGroup, ModbusReadElement, ModbusWriteElement> elementToWrite)
        {
            try
            {
                ++m_Sequence;
                int writtenCount = ModbusParser.CreateWriteTelegram(
                    m_TcpType,
                    m_Sequence,
                    m_CommunicationBuffer,
                    0,
                    ((ModbusDevice)elementToWrite.Device).Address,
                    elementToWrite.WriteElement,
                    elementToWrite.Value);

                await m_Channel.WriteAsync(m_CommunicationBuffer, 0, writtenCount);

                // The response is read and an exception response or any failure is passed on to
                // the caller.
                if (await ReadFrame() == 0)
                    throw new InvalidDataException("Modbus exception response received.");
            }
            catch
            {
                throw;
            }
        }

        #endregion // AsyncDriverWithAsyncDevices implementation
    }
}
