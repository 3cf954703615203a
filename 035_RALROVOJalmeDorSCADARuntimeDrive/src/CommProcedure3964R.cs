/*
 * Provides the 3964R-style link layer for the Buderus protocols; subclasses implement DoUpdate and
 * DoWrite on top of the shared 300-byte buffers and ClientChannel, which must be assigned before
 * any exchange. Sending opens with STX (0x02) and waits for DLE (0x10), while receiving waits for
 * STX and answers DLE. A telegram ends with DLE ETX (0x10 0x03) and an XOR check byte. A DLE in
 * the data is doubled on sending by ExpandDLE and collapsed on receipt by RemoveDoubleDLE.
 */
using System;
using System.Text;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using System.Threading;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Buderus {
    abstract class CommProcedure3964R {

        protected UpdaterItemsList m_RegisteredItems;

        /// <summary>
        /// Byte 0 of the write buffer also holds the last control char sent, which
        /// WaitForControlChar compares against.
        /// </summary>
        protected byte[] m_WriteBuffer;
        protected byte[] m_ReadBuffer;

        protected IClientDataUpdateChannel m_ClientChannel;
        public const int maxTelegramLength = 300;

        public UpdaterItemsList RegisteredItems {
            get {
                return m_RegisteredItems;
            }
            set {
                m_RegisteredItems = value;
            }
        }
        public IClientDataUpdateChannel ClientChannel {
            get {
                return this.m_ClientChannel;
            }
            set {
                this.m_ClientChannel = value;
            }
        }
        public abstract bool DoUpdate(UpdaterItem itemToUpdate);

        public abstract bool DoWrite(UpdaterItem itemToUpdate);
        public CommProcedure3964R() {
            m_ReadBuffer = new byte[maxTelegramLength];
            m_WriteBuffer = new byte[maxTelegramLength];
        }
        /// <summary>
        /// Polls for up to 3 seconds in 200 ms waits, one byte at a time, and returns true only for
        /// a byte equal to controlChar and different from m_WriteBuffer[0]; a byte matching what
        /// this side just sent is passed over, and any other byte is dropped.
        /// </summary>
        protected bool WaitForControlChar(byte controlChar) {
            DateTime currentTime = DateTime.UtcNow;
            while (DateTime.UtcNow.Subtract(currentTime).TotalSeconds < 3.0) {
                bool RXDataAvailable = m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(200), 1);
                if (RXDataAvailable) {
                    m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 1, TimeSpan.FromMilliseconds(200));
                    if (m_ReadBuffer[0] != m_WriteBuffer[0] && m_ReadBuffer[0] == controlChar) {
                        return true;
                    }
                }
            }
            return false;
        }
        protected bool InitializeSending() {
             m_WriteBuffer[0] = 0x02; // Start
            m_ClientChannel.Write(m_WriteBuffer, 0, 1);
            return WaitForControlChar(0x10); //DLE
        }
        /// <summary>
        /// Waits for the peer's STX, acknowledges with DLE and pauses 20 ms before the caller
        /// reads; false means no STX came within 3 seconds.
        /// </summary>
        protected bool InitializeReceiving() {
            if (!WaitForControlChar(0x02)) { // Start
                return false;
            }
            else {
                m_WriteBuffer[0] = 0x10; // DLE
                m_ClientChannel.Write(m_WriteBuffer, 0, 1);
                Thread.Sleep(20);
            }
            return true;
        }
        /// <summary>
        /// Reads length bytes from bufferOffset as a big-endian unsigned number, so the last byte
        /// weighs 1 and the one before it weighs 256; for example 0x01 0x2C gives 1*256 + 44 = 300.
        /// The result is cached as a good double stamped now, and a monitor event carries the name,
        /// value, offset and a hex dump.
        /// </summary>
        protected void UpdateAnalogValue(UpdaterItem itemToUpdate, byte[] buffer, int length, int bufferOffset) {
            int multiplikator = 1;
            int value = 0;

            System.Text.StringBuilder ddd = new System.Text.StringBuilder();
            for (int x = 0; x < length; x++) {
                ddd.AppendFormat(" {0:X} ", buffer[x + bufferOffset]);
            }
            for (int i = bufferOffset + length - 1; i >= bufferOffset; i--) {
                value += buffer[i] * multiplikator;
                multiplikator *= 256;
            }

            itemToUpdate.CommVariable.SetDoubleValue(ValueSelection.Cached, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.User);

            this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                              string.Format("Name = {0} val = {1} off = {2} data = {3}",
                              itemToUpdate.CommVariable.Name, value, bufferOffset, ddd.ToString()))
                              );

        }
        /// <summary>
        /// Tests the masked bits of one byte and writes 1/0 to an Int64 variable or true/false to a
        /// Boolean one; for example, byte 0x05 with mask 0x04 gives 1. Other types or a zero mask
        /// leave the variable untouched.
        /// </summary>
        protected void UpdateDigitalValue(UpdaterItem itemToUpdate, byte mask, byte[] buffer, int bufferOffset) {
            Type type = itemToUpdate.CommVariable.UnderlyingType;
            if (type == typeof(System.Int64) && mask != 0) {
                if ((buffer[bufferOffset] & mask) != 0) {
                    itemToUpdate.CommVariable.SetInt64Value(ValueSelection.Cached, 1, RuntimeValueAttributes.NowAndGood, ValueTransformation.User);
                }
                else {
                    itemToUpdate.CommVariable.SetInt64Value(ValueSelection.Cached, 0, RuntimeValueAttributes.NowAndGood, ValueTransformation.User);
                }
            }

            if (type == typeof(System.Boolean) && mask != 0) {
                if ((buffer[bufferOffset] & mask) != 0) {
                    itemToUpdate.CommVariable.SetBoolValue(ValueSelection.Cached, true, RuntimeValueAttributes.NowAndGood, ValueTransformation.User);
                }
                else {
                    itemToUpdate.CommVariable.SetBoolValue(ValueSelection.Cached, false, RuntimeValueAttributes.NowAndGood, ValueTransformation.User);
                }
            }
        }

        /// <summary>
        /// The length from EnsureReceivedTelegramLength points just past the check byte, and the
        /// XOR of all earlier bytes must equal that byte. These bytes are still DLE-stuffed and
        /// include DLE ETX; for A7 05 10 03 the check must be 0xB1.
        /// </summary>
        protected bool CheckCRC(byte[] buffer) {
            int length = EnsureReceivedTelegramLength(buffer);
            if (length >= buffer.Length) {
                return false;  
            }
            byte crc_in_buffer = CalculateCRC(buffer, length - 1);
            if (crc_in_buffer == buffer[length - 1]) { 
                return true;
            }
            return false;
        }
        /// <summary>
        /// Scans from the start and steps over a DLE DLE pair as one stuffed data byte. DLE ETX
        /// returns the index past the following check byte, and a DLE before any other byte returns
        /// that DLE's index.
        /// </summary>
        private int EnsureReceivedTelegramLength(byte[] buffer) {
            int index = 0;
            // copy data
            while (buffer.Length - 1 > index) {
                if (buffer[index] == 0x10) {
                    if (buffer[index + 1] == 0x03) {
                        index += 3;
                        break;
                    }
                    else if (buffer[index + 1] == 0x10) {
                        index += 2;
                    }
                    else {
                        return index;
                    }
                }
                else {
                    index++;
                }
            }
            return index;
        }
        protected byte CalculateCRC(byte[] buffer, int length) {
            byte xor = 0x00;
            for (int i = 0; i < length; i++) {
                xor ^= buffer[i];
            }
            return xor;
        }
        /// <summary>
        /// Collapses each DLE DLE pair in place by shifting later bytes one place left, bounded by
        /// the stuffed length measured first, so payload bytes land at unstuffed offsets: A7 10 10
        /// 05 becomes A7 10 05.
        /// </summary>
        protected void RemoveDoubleDLE(byte[] buffer) {
            int finalSize = EnsureReceivedTelegramLength(buffer);
            for (int i = 0; i < buffer.Length - 1; i++) {
                if (buffer[i] == 0x10 && buffer[i + 1] == 0x10) {
                    for (int index = i + 1; index < finalSize && index + 1 < buffer.Length; index++) {
                        buffer[index] = buffer[index + 1];
                    }
                }
            }
        }
        /// <summary>
        /// Doubles each DLE in the first length bytes by shifting the rest right and returns the
        /// new length: A2 10 with length 2 becomes A2 10 10 and returns 3. The buffer needs room
        /// past length, and expansion stops once it is full.
        /// </summary>
        protected int ExpandDLE(byte[] buffer, int length) {
            for (int i = 0; i < length; i++) {
                if (buffer[i] == 0x10) {
                    for (int index = length; index > i + 1; index--) {
                        buffer[index] = buffer[index - 1];
                    }
                    buffer[i + 1] = 0x10;
                    // Skip the inserted copy so it is not doubled again.
                    i += 1;
                    length++;
                    if (length == buffer.Length) {
                        return length;
                    }
                }
            }
            return length;
        }

    }
}
