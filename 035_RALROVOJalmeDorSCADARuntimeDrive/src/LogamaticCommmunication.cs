/*
 * Runs the Logamatic exchange in two modes over the 3964R base. In normal mode the device pushes
 * single telegrams, and NormalModeCommunication takes one per call and updates items whose
 * address, code and offset match. In direct mode, entered with 0xDD and left with 0xDC,
 * ReadAllDataFromAddress asks one bus address for all its data and gathers six-byte blocks into
 * m_DataBuffer by offset before mapping them to items. DoUpdate chooses the mode from a table of
 * addresses still due a full read, refilled on the first call and 50 seconds after the last good
 * direct read.
 */
using System;
using System.Threading;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Buderus {
    class LogamaticCommmunication : CommProcedure3964R {
        /// <summary>
        /// Direct-mode data indexed by register offset; it is not cleared between reads, so offsets
        /// absent from a pass keep earlier bytes.
        /// </summary>
        private byte[] m_DataBuffer;
        /// <summary>
        /// One flag per bus address; true means that address still waits for a direct-mode full
        /// read.
        /// </summary>
        private bool[] m_AdressBuffer;

        private bool firstRun;

        private DateTime lastUpdate;

        public LogamaticCommmunication() {
            m_DataBuffer = new byte[100];
            m_AdressBuffer = new bool[256];
            firstRun = true;
        }

        /// <summary>
        /// The passed item only triggers a cycle; every registered item matched by the received
        /// data is updated, not just this one.
        /// </summary>
        public override bool DoUpdate(UpdaterItem itemToUpdate) {
            BuderusHWAddress itemAddress = itemToUpdate.CommVariable.CommunicationParameters as BuderusHWAddress;
            if (firstRun) {
                this.InitializeAddressArray();
                lastUpdate = DateTime.UtcNow;
                firstRun = false;
            }

            RuntimeValueAttributes rva;
            itemToUpdate.CommVariable.GetValue(ValueSelection.Requested, out rva, ValueTransformation.Raw);
            TimeSpan ts = DateTime.UtcNow.Subtract(lastUpdate);
            // Flags clear one at a time and lastUpdate moves only on success, so this re-marks
            // every address 50 seconds after the last good direct read.
            if (ts.TotalSeconds >= 50.0) {
                this.InitializeAddressArray();
            }

            // read data from registers
            Int32 RegAddress;
            // The lowest flagged address is read in direct mode, and its flag clears only on
            // success, so a failed address is retried next call; with none flagged the call
            // listens in normal mode.
            if ((RegAddress = GetAddressToDirectCommunication()) >= 0) {
                if (ReadAllDataFromAddress((byte)RegAddress) == false) {
                    if (m_ClientChannel.PortMonitorActive) {
                        m_ClientChannel.LaunchDataTransmissionEvent(
                        new TransmittedDataDescription("Err: Read all data fault"));
                    }
                    return false;
                }
                lastUpdate = DateTime.UtcNow;
                m_AdressBuffer[RegAddress] = false;
            }
            else if (NormalModeCommunication() == false) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Each step is retried until its seventh failure, since tryCount++ == 6 is first true
        /// then. Telegrams carry the kind at byte 0 (0xAB data), the address at 1, a type code at
        /// 2, a data offset at 3 and six data bytes from 4.
        /// </summary>
        private bool ReadAllDataFromAddress(byte address) {
            int tryCount = 0;

            // Switch to DIRECT mode: byte 0xDD
            while (this.SwitchMode(0xDD) == false) {
                if (tryCount++ == 6) {
                    if (m_ClientChannel.PortMonitorActive) {
                        m_ClientChannel.LaunchDataTransmissionEvent(
                        new TransmittedDataDescription("Err: Switch mode to direct."));
                    }
                    return false;
                }
            }

            // Send DIRECT DATA REQUEST FOR EACH ADDRESS
            tryCount = 0;
            while (this.SendDirectDataRequest(address) == false) {
                if (tryCount++ == 6) {
                    if (m_ClientChannel.PortMonitorActive) {
                        m_ClientChannel.LaunchDataTransmissionEvent(
                        new TransmittedDataDescription("Err: Send direct data request."));
                    }
                    return false;
                }
            }
            // Receive all responses
            byte currentTypeCode = 0;
            int MAXdataPackets = 5000;
            int dataPackets = 0;
            do {
                tryCount = 0;
                while (this.ReadNextSixBytes() == false) {
                    if (tryCount++ == 6) {
                        if (m_ClientChannel.PortMonitorActive) {
                            m_ClientChannel.LaunchDataTransmissionEvent(
                            new TransmittedDataDescription("Err: Read six bytes (CAN data)."));
                        }
                        return false;
                    }
                }
                this.RemoveDoubleDLE(m_ReadBuffer);
                // Collection stops at the 0xAC telegram from this address or at any telegram from
                // another address; that telegram is consumed without being stored.
                if ((m_ReadBuffer[0] == 0xAC) && (m_ReadBuffer[1] == address)) {
                    // Time from CAN!!
                    break;
                }
                if (m_ReadBuffer[1] != address) {
                    break;
                }
                if (m_ReadBuffer[0] == 0xAB) {
                    // The first data telegram sets the code; when the code changes, the bytes
                    // gathered so far are mapped under the old code before collecting goes on.
                    if (currentTypeCode == 0) {
                        currentTypeCode = m_ReadBuffer[2];
                    }
                    if (currentTypeCode != m_ReadBuffer[2]) {
                        this.ParseDirectModeResponse(currentTypeCode, address);
                        currentTypeCode = m_ReadBuffer[2];
                    }
                    // Bytes land at offset+i, so offset 12 fills indices 12 to 17; positions at or
                    // past 100 are dropped.
                    for (int i = 0; i < 6; i++) {
                        int dataIndex = m_ReadBuffer[3] + i;
                        if (dataIndex < m_DataBuffer.Length) {
                            m_DataBuffer[dataIndex] = m_ReadBuffer[4 + i];
                        }
                    }
                }
                dataPackets++;
            } while (dataPackets < MAXdataPackets);
            // Maps the last group; if no 0xAB telegram came, the code passed is 0.
            this.ParseDirectModeResponse(currentTypeCode, address);

            // Switch to NORMAL mode 0xDC
            tryCount = 0;
            while (this.SwitchMode(0xDC) == false) {
                if (tryCount++ == 6) {
                    if (m_ClientChannel.PortMonitorActive) {
                        m_ClientChannel.LaunchDataTransmissionEvent(
                        new TransmittedDataDescription("Err: Switch to normal mode"));
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// After the STX/DLE handshake reads up to 30 bytes, answers DLE when the check byte
        /// matches and NAK (0x15) when it does not, and then returns false so the caller retries.
        /// </summary>
        private bool ReadNextSixBytes() {
            if (InitializeReceiving() == false) {
                return false;
            }
            else {
                m_ClientChannel.Read(m_ReadBuffer, 0, 30);
                if (CheckCRC(m_ReadBuffer)) {
                    m_WriteBuffer[0] = 0x10;
                    m_ClientChannel.Write(m_WriteBuffer, 0, 1);
                }
                else {
                    m_WriteBuffer[0] = 0x15;
                    m_ClientChannel.Write(m_WriteBuffer, 0, 1);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Updates each registered item with this address and code whose Offset lies inside
        /// m_DataBuffer. A nonzero Mask tests bits of the byte at Offset; otherwise Double
        /// variables take Length big-endian bytes from Offset.
        /// </summary>
        private void ParseDirectModeResponse(byte typeCode, byte address) {
            for (int index = 0; index < m_RegisteredItems.Count; index++) {
                UpdaterItem itemToUpdate = m_RegisteredItems[index];
                BuderusHWAddress itemAddress = itemToUpdate.CommVariable.CommunicationParameters as BuderusHWAddress;
                if (itemAddress.Address == address && itemAddress.Code == typeCode && itemAddress.Offset < m_DataBuffer.Length) {
                    if (itemAddress.Mask != 0) {
                        UpdateDigitalValue(itemToUpdate, itemAddress.Mask, m_DataBuffer, itemAddress.Offset);
                    }
                    else {
                        Type type = itemToUpdate.CommVariable.UnderlyingType;
                        if (type == typeof(System.Double)) {
                            UpdateAnalogValue(itemToUpdate, m_DataBuffer, itemAddress.Length, itemAddress.Offset);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends 0xA2 and the address, DLE-stuffed, then DLE ETX and the XOR of everything before
        /// it; address 0x10 goes out as A2 10 10 10 03 plus check. The 10 ms pause precedes the
        /// wait for the DLE acknowledgement.
        /// </summary>
        private bool SendDirectDataRequest(byte address) {
            if (InitializeSending() == false) {
                return false;
            }
            m_WriteBuffer[0] = 0xa2;
            m_WriteBuffer[1] = address;
            int writingIndex = ExpandDLE(m_WriteBuffer, 2);
            m_WriteBuffer[writingIndex] = 0x10;
            m_WriteBuffer[writingIndex + 1] = 0x03;
            m_WriteBuffer[writingIndex + 2] = CalculateCRC(m_WriteBuffer, writingIndex + 2);

            m_ClientChannel.Write(m_WriteBuffer, 0, writingIndex + 3);
            Thread.Sleep(10);
            if (WaitForControlChar(0x10) == false) { // DLE
                return false;
            }
                return true;
        }

        /// <summary>
        /// After the handshake sends mode, DLE ETX and the check byte; the callers' mode bytes 0xDD
        /// and 0xDC need no stuffing, so the frame stays four bytes.
        /// </summary>
        private bool SwitchMode(byte mode) {
            if (InitializeSending() == false) {
                return false;
            }

            m_WriteBuffer[0] = mode;
            m_WriteBuffer[1] = 0x10;
            m_WriteBuffer[2] = 0x03;
            m_WriteBuffer[3] = CalculateCRC(m_WriteBuffer, 3);
            m_ClientChannel.Write(m_WriteBuffer, 0, 4);
            if (WaitForControlChar(0x10) == false) { // DLE
                return false;
            }
            return true;
        }

        /// <summary>
        /// A missing STX is reported but still returns true, so an idle device does not fail the
        /// update. Otherwise waits up to 200 ms, reads up to a full telegram, acknowledges with DLE
        /// and parses m_ReadBuffer.
        /// </summary>
        private bool NormalModeCommunication() {
            if (InitializeReceiving() == false) {
                if (m_ClientChannel.PortMonitorActive) {
                    m_ClientChannel.LaunchDataTransmissionEvent(
                                        new TransmittedDataDescription("Err: InitializeReceiving in normal mode - no data or fault.")
                                        );
                }
                return true;
            }
            bool RXDataAvailable = m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(200));
            if (RXDataAvailable) {
                m_ClientChannel.Read(m_ReadBuffer, 0, maxTelegramLength);
                Thread.Sleep(10);
            }
            m_WriteBuffer[0] = 0x10;
            m_ClientChannel.Write(m_WriteBuffer, 0, 1);

            bool isOk = ParseNormalModeResponse(m_ReadBuffer);
            if (m_ClientChannel.PortMonitorActive && !isOk) {
                 m_ClientChannel.LaunchDataTransmissionEvent(
                                     new TransmittedDataDescription("Err: ParseNormalModeResponse()")
                                     );
            }
            return isOk;
        }
       /// <summary>
       /// A bad check byte fails, while a first byte other than 0xA7 is ignored and counts as
       /// success. After unstuffing, bytes 1 to 3 give address, code and offset, and only items
       /// matching all three exactly are updated from data at byte 4.
       /// </summary>
       private bool ParseNormalModeResponse(byte[] buffer) {
            if (CheckCRC(buffer) == false) {
                if (m_ClientChannel.PortMonitorActive) {
                    m_ClientChannel.LaunchDataTransmissionEvent(
                                       new TransmittedDataDescription("Err: CRC")
                                       );
                }
                return false;
            }
            if (buffer[0] != 0xa7) { //byte 0xa7 - CAN->BUS
                if (m_ClientChannel.PortMonitorActive) {
                    m_ClientChannel.LaunchDataTransmissionEvent(
                                      new TransmittedDataDescription("Err: buffer[0] != 0xA7")
                                      );
                }
                return true;
            }
            RemoveDoubleDLE(buffer);

            byte bufferTypeAddress = buffer[1];
            byte bufferTypeCode = buffer[2];
            byte bufferRegisterOffset = buffer[3];

            for (int index = 0; index < m_RegisteredItems.Count; index++) {
                UpdaterItem itemToUpdate = m_RegisteredItems[index];
                BuderusHWAddress itemAddress = itemToUpdate.CommVariable.CommunicationParameters as BuderusHWAddress;
                if (itemAddress.Address == bufferTypeAddress && itemAddress.Code == bufferTypeCode && itemAddress.Offset == bufferRegisterOffset) {
                    if (itemAddress.Mask != 0) {
                        UpdateDigitalValue(itemToUpdate, itemAddress.Mask, buffer, 4);
                    }
                    else {
                        // Multi-byte analog items are not filled from normal-mode telegrams, and
                        // returning here also ends the scan for every later item.
                        if (itemAddress.Length > 1) {
                            return true;
                        }
                        if (buffer.Length < 4 + itemAddress.Length) {
                            if (m_ClientChannel.PortMonitorActive) {
                                 m_ClientChannel.LaunchDataTransmissionEvent(
                                                     new TransmittedDataDescription("Err: buffer.Length < 4 + updaterAddress.Length")
                                                     );
                            }
                            return false;
                        }
                        Type type = itemToUpdate.CommVariable.UnderlyingType;
                        if (type == typeof(System.Double)) {
                            UpdateAnalogValue(itemToUpdate, buffer, itemAddress.Length, 4);
                        }
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Clears all 256 flags, then sets the flag for each registered item's byte Address.
        /// </summary>
        private void InitializeAddressArray() {
            for (int index = 0; index < m_AdressBuffer.Length; index++) {
                m_AdressBuffer[index] = false;
            }
            for (int i = 0; i < m_RegisteredItems.Count; i++) {
                UpdaterItem itemToUpdate = m_RegisteredItems[i];
                BuderusHWAddress itemAddress = itemToUpdate.CommVariable.CommunicationParameters as BuderusHWAddress;
                m_AdressBuffer[itemAddress.Address] = true;
            }
        }

        /// <summary>
        /// Returns the lowest flagged address, or -1 when none is due.
        /// </summary>
        public int GetAddressToDirectCommunication() {
            for (int i = 0; i < m_AdressBuffer.Length; i++) {
                if (m_AdressBuffer[i]) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Takes the requested value and makes up to five attempts; each switches to direct mode,
        /// does the handshake and sends a 0xB0 telegram, stopping at the first DLE acknowledgement.
        /// </summary>
        public override bool DoWrite(UpdaterItem item_to_write) {
            BuderusHWAddress ubbWActionUpdaterAddress = item_to_write.CommVariable.CommunicationParameters as BuderusHWAddress; ;
            CommunicationVariable writeVariable = item_to_write.CommVariable;
            if (writeVariable != null) {
                RuntimeValueAttributes rvaWrite;
                double d_to_write = writeVariable.GetDouble(ValueSelection.Requested, out rvaWrite, ValueTransformation.Raw);

                if (m_ClientChannel.PortMonitorActive) {
                     m_ClientChannel.LaunchDataTransmissionEvent(
                                         new TransmittedDataDescription(string.Format("Writing data : {0} = {1}", writeVariable.Name, d_to_write))
                                         );
                }
                int i = 0;
                for (; i < 5; i++) {
                    if (m_ClientChannel.PortMonitorActive) {
                        m_ClientChannel.LaunchDataTransmissionEvent(
                                            new TransmittedDataDescription(string.Format("Attempt {0}. \r\n Switching to direct mode.", i + 1))
                                            );
                    }

                    if (SwitchMode(0xDD)) {
                        if (m_ClientChannel.PortMonitorActive) {
                            m_ClientChannel.LaunchDataTransmissionEvent(
                                                new TransmittedDataDescription(string.Format("Init sending (->STX (0x02) <-DLE (0x10))"))
                                                );
                        }
                        if (InitializeSending()) {
                            m_WriteBuffer[0] = 0xB0;
                            m_WriteBuffer[1] = ubbWActionUpdaterAddress.Address;
                            m_WriteBuffer[2] = ubbWActionUpdaterAddress.Code;
                            m_WriteBuffer[3] = ubbWActionUpdaterAddress.WriteOffset;
                            // The six data bytes are prefilled with 0x65, and only the slot at
                            // Offset gets the value, so Offset 0 to 5 picks the position. The cast
                            // drops any fraction, so 21.7 is sent as 21.
                            for (int index = 4; index < 4 + 6; index++) {
                                m_WriteBuffer[index] = 0x65;
                            }
                            m_WriteBuffer[ubbWActionUpdaterAddress.Offset + 4] = (byte)d_to_write;

                            // Stuffing, DLE ETX and the XOR check build the frame the same way
                            // SendDirectDataRequest does.
                            int writingIndex = ExpandDLE(m_WriteBuffer, 4 + 6);
                            m_WriteBuffer[writingIndex] = 0x10;
                            m_WriteBuffer[writingIndex + 1] = 0x03;
                            m_WriteBuffer[writingIndex + 2] = CalculateCRC(m_WriteBuffer, writingIndex + 2);

                            m_ClientChannel.Write(m_WriteBuffer, 0, writingIndex + 3);
                            Thread.Sleep(20);
                            if (m_ClientChannel.PortMonitorActive) {
                                 m_ClientChannel.LaunchDataTransmissionEvent(
                                                     new TransmittedDataDescription(string.Format("Waiting for DLE"))
                                                     );
                            }
                            if (WaitForControlChar(0x10)) { //DLE
                                break;
                            }

                        }
                    }
                }
                // i reaches 5 only when no attempt was acknowledged; the fetched cached attributes
                // then get a write-not-supported quality and the current time.
                if (i == 5) {
                    if (m_ClientChannel.PortMonitorActive) {
                       m_ClientChannel.LaunchDataTransmissionEvent(
                                            new TransmittedDataDescription(string.Format("Attempt == 5. Write error", i))
                                            );
                    }
                    RuntimeValueAttributes runtimeValueAttributes;
                    writeVariable.GetValue(ValueSelection.Cached, out runtimeValueAttributes, ValueTransformation.Raw);
                    runtimeValueAttributes.Quality = ValueQuality.RWriteIsNotSupported;
                    runtimeValueAttributes.Time = System.DateTime.UtcNow;

                    return false;
                }
                else {
                    if (m_ClientChannel.PortMonitorActive) {
                      m_ClientChannel.LaunchDataTransmissionEvent(
                                           new TransmittedDataDescription(string.Format("Switching to normal mode.", i))
                                           );
                    }
                    // The result of returning to normal mode is not checked, and the written value
                    // is cached as good right away.
                    SwitchMode(0xDC);

                    writeVariable.SetDoubleValue(ValueSelection.Cached, d_to_write, RuntimeValueAttributes.NowAndGood, ValueTransformation.User);
                    return true;
                }

            }

            return false;
        }

    }
}
