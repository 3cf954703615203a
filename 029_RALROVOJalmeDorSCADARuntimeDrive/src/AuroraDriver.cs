/*
 * Polls and writes inverter values over a client data channel using fixed 10-byte request
 * telegrams and CRC-checked replies. UpdateItem and WriteItem build a telegram into a shared write
 * buffer, send it through SendAndReceiveResponse, and collect the reply in a shared read buffer.
 * For reads, ParseReadTelegramAndUpdate decodes the reply and stores typed values into the item's
 * communication variable. The channel must be assigned through AssociatedChannel before
 * InitDriver, UpdateItem or WriteItem run, because each of them dereferences it. RegisterData must
 * supply the item list before StateRequest replies or GetRelatedItems are handled, because both
 * iterate that list.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Aurora
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Threading;
    using System.Xml;
    using System.Xml.Serialization;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

    /// <summary>
    /// Has no locking of its own; the two 256-byte buffers and the channel are reused by every read
    /// and write on this instance.
    /// </summary>
    public class AuroraDriver : IClientUpdatesDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs the read synchronously on the caller's thread and returns an already completed task
        /// once UpdateItem has finished.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        /// <summary>
        /// Runs the synchronous write first and wraps its boolean result in a completed task.
        /// </summary>
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new AuroraDriverParameters();
        public string DefaultName => "auroraDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// Wait for the first reply byte. InitDriver replaces it with the millisecond value from
        /// the driver parameters.
        /// </summary>
        private TimeSpan m_ReadTimeout = TimeSpan.FromMilliseconds(1500);
        /// <summary>
        /// Maximum gap between reply bytes before a partial telegram is given up. InitDriver
        /// overrides it from the parameters as well.
        /// </summary>
        private TimeSpan m_ByteTimeout = TimeSpan.FromMilliseconds(500);
        public static readonly Guid DriverGUID = new Guid("AF11C882-4A4F-4271-B5A6-B95C843C240C");

        /// <summary>
        /// Holds the timeouts, power-reduction byte and smooth time. LoadFromXML or the
        /// DriverParameters setter replace it, and InitDriver and SaveToXML create defaults when it
        /// is null.
        /// </summary>
        private AuroraDriverParameters m_DriverParameters;
        private IClientDataUpdateChannel m_ClientChannel = null;
        /// <summary>
        /// List passed in by RegisterData; a StateRequest reply fans out to its entries, and
        /// GetRelatedItems searches it.
        /// </summary>
        private UpdaterItemsList m_RegisteredItems;
        
        /// <summary>
        /// Request telegrams are built at offset 0. A telegram is 10 bytes, so most of the 256
        /// bytes stay unused.
        /// </summary>
        private byte[] m_WriteBuffer;
        /// <summary>
        /// Reply bytes accumulate here. ReadWholeTelegram treats filling all 256 bytes as a
        /// telegram that is too long.
        /// </summary>
        private byte[] m_ReadBuffer;
        private DriverState m_State;
        private DriverState m_LastState;

        public AuroraDriver()
        {
            m_ReadBuffer = new byte[256];
            m_WriteBuffer = new byte[256];
        }

        /// <summary>
        /// Records the current state as the previous one before replacing it, so m_LastState always
        /// lags one transition behind m_State.
        /// </summary>
        private void SetNewState(DriverState newState)
        {
            m_LastState = m_State;
            m_State = newState;
        }

        private DriverState GetState()
        {
            return m_State;
        }

        /// <summary>
        /// Reads bytes until a complete telegram is seen or the inter-byte wait expires. It returns
        /// the telegram length when the CRC matches, 0 if the buffer fills, and offset on timeout,
        /// which is 0 for ReceiveBuffer's call. Example: an 8-byte reply arriving in two chunks of
        /// 5 and 3 bytes fails the length test after the first chunk and is accepted after the
        /// second.
        /// </summary>
        private int ReadWholeTelegram(byte[] buffer, int offset, int maxLength)
        {
            // Latches to true once any received byte equals a defined TransmissionState value;
            // without it no CRC check is attempted.
            bool bStart = false;
            int length = offset;
            // Each pass waits at most m_ByteTimeout for more bytes, so a silent line ends the loop
            // with the partial-telegram result.
            while (m_ClientChannel.WaitForData(m_ByteTimeout))
            {
                // Appends after the bytes already held, asking only for the room left in the
                // buffer.
                int read = m_ClientChannel.Read(buffer, length, maxLength - length);
                length = length + read;
                if (read > 0)
                {
                    if (!bStart)
                    {
                        // Scans every received byte except the last one for a value the
                        // TransmissionState enum defines.
                        for (int i = offset, limit = offset + length - 1; i < limit; i++)
                        {
                            if (Enum.IsDefined(typeof(TransmissionState), (int)buffer[i]))
                            {
                                bStart = true;
                                break;
                            }
                        }
                    }

                    int telegramLength = length;
                    // Fewer than 4 bytes cannot hold at least one data byte plus the two CRC
                    // bytes, so checking is skipped until more arrive.
                    bool lengthProperToCheck = (telegramLength > 3);

                    if (bStart && lengthProperToCheck)
                    {
                        // The CRC covers everything from buffer start up to the last two bytes,
                        // which carry the received CRC.
                        int crc = CrcCalc(buffer, 0, telegramLength - 2);
                        // The received CRC is stored low byte first. Example: trailing bytes 0x34,
                        // 0x12 give 0x1234, which must equal the value computed over the preceding
                        // bytes.
                        int crcReceived = (buffer[telegramLength - 1] << 8 | buffer[telegramLength - 2]);
                        // A matching CRC alone is not enough; at least 8 bytes are required, i.e.
                        // 6 payload bytes plus the CRC.
                        bool bCorrectTelegram = (telegramLength >= 8 && crc == crcReceived);
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - ReadWholeTelegram - bCorrectTelegram = " + bCorrectTelegram + ", length = " + telegramLength));

                        if (bStart && bCorrectTelegram)
                            return telegramLength;             // telegram complete 
                    }
                }

                // Stops accumulating once the whole buffer is used; the caller sees 0 and treats
                // it like no reply.
                if (length >= buffer.Length)   // telegram too long
                    return 0;

                // Pauses briefly so more bytes of the same telegram can arrive before the next
                // read.
                System.Threading.Thread.Sleep(20);
            }
            return offset;  //no completion but timeout	
        }

        /// <summary>
        /// Discards pending input first so leftover bytes from an earlier exchange cannot be
        /// mistaken for this request's reply. It then writes and pauses 50 ms.
        /// </summary>
        private void SendBuffer(byte[] buffer, int length)
        {
            m_ClientChannel.ClearInput();
            m_ClientChannel.Write(buffer, 0, length);
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Waits up to m_ReadTimeout for the first byte, then lets ReadWholeTelegram collect the
        /// rest from offset 0. Returns 0 when nothing arrives at all.
        /// </summary>
        private int ReceiveBuffer(byte[] buffer)
        {

            bool boResult = m_ClientChannel.WaitForData(m_ReadTimeout);
            if (boResult)
                return ReadWholeTelegram(buffer, 0, buffer.Length);

            return 0;

        }

        /// <summary>
        /// Sends the request once, then tries up to five times to read a reply without resending.
        /// The reply length is reported through responseLength and stays 0 when all reads fail.
        /// Worst case per call is about five read timeouts plus 5 × 200 ms plus 50 ms.
        /// </summary>
        private int SendAndReceiveResponse(byte[] request, int length, byte[] response, ref int responseLength)
        {
            // Counts read attempts in ReadResponse. It is reset to 5 when the limit is hit, though
            // the loop stops right after.
            int nRetry = 5;
            bool boRepeat = true;
            // Cleared up front so a caller sees 0 if every read attempt fails.
            responseLength = 0;

            // Local state machine, Init → ReadResponse → Stop, or ReadResponse → Error → Stop
            // after five empty reads. It does not touch m_State.
            DriverState state = DriverState.Init;
            while (boRepeat)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - SendAndReceive, state = " + state.ToString()));
                switch (state)
                {
                    case DriverState.Init:
                        SendBuffer(request, length);
                        state = DriverState.ReadResponse;
                        break;
                    case DriverState.ReadResponse:
                        // Any non-zero length here already passed the CRC and minimum-length check
                        // in ReadWholeTelegram.
                        int nRead = ReceiveBuffer(response);
                        if (nRead > 0)
                        {
                            responseLength = nRead;
                            state = DriverState.Stop;
                        }
                        else
                        {
                            // Waits 200 ms between unsuccessful reads before the next attempt.
                            System.Threading.Thread.Sleep(200);
                            nRetry--;
                            if (nRetry == 0)
                            {
                                state = DriverState.Error;
                                nRetry = 5;
                            }
                        }
                        break;
                    // Brief pause before leaving so the line can settle after five failed reads;
                    // responseLength stays 0.
                    case DriverState.Error:
                        System.Threading.Thread.Sleep(50);
                        state = DriverState.Stop;
                        break;
                    case DriverState.Stop:
                        boRepeat = false;
                        break;
                    default:
                        break;
                }
            }

            return 0;
        }

        /// <summary>
        /// Reads one item with up to three full request/reply exchanges and stops at the first
        /// reply that parses. Every failed exchange raises OnCommunicationError, so one call can
        /// raise it three times. Exceptions are reported through the channel's transmission event
        /// and not rethrown.
        /// </summary>
        public void UpdateItem(UpdaterItem item_to_update)
        {
            try
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - UpdateItem, '" + item_to_update.CommVariable.Name + "'"));

                // Opens the channel on demand so a read works even if InitDriver's open failed
                // earlier.
                if (!m_ClientChannel.Opened)
                    m_ClientChannel.Open();

                // Items whose parameters are not an AuroraHWAddress are skipped silently, with no
                // error event.
                AuroraHWAddress address = item_to_update.CommVariable.CommunicationParameters as AuroraHWAddress;
                if (address != null)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // Rebuilt on each attempt, which rewrites identical bytes into the shared
                        // write buffer.
                        int nLength = BuildReadTelegram(item_to_update, m_WriteBuffer, 0);
                        int nResponseLength = 0;

                        // A length of 0 after this call means no valid telegram arrived within all
                        // five read attempts.
                        SendAndReceiveResponse(m_WriteBuffer, nLength, m_ReadBuffer, ref nResponseLength);

                        if (nResponseLength > 0)
                        {
                            // A false result comes back only when the variable's type is not bool,
                            // Int64, double or DateTime.
                            if (!ParseReadTelegramAndUpdate(item_to_update, m_ReadBuffer, nResponseLength))
                            {
                                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - UpdateItem, commerror - Wrong telegram"));
                                if (OnCommunicationError != null)
                                    OnCommunicationError(this, item_to_update);
                            }
                            else
                                break;
                        }
                        else
                        {
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - UpdateItem, commerror - Timeout"));
                            if (OnCommunicationError != null)
                                OnCommunicationError(this, item_to_update);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions, including a failed channel open, are turned into a transmission
                // message and the method continues to the final message.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - Exception - " + ex.Message));
            }
            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - UpdateItem done"));
        }

        /// <summary>
        /// Encodes the variable's processed value into the 6 content bytes for power reduction or
        /// cos-phi commands. It then sends the telegram and waits for a reply except when the
        /// station address is 250. Other commands are sent with all content bytes zero, and a
        /// missing reply raises OnCommunicationError.
        /// </summary>
        public bool WriteItem(UpdaterItem item_to_write)
        {
            try
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - WriteItem, '" + item_to_write.CommVariable.Name + "'"));

                if (!m_ClientChannel.Opened)
                    m_ClientChannel.Open();

                AuroraHWAddress address = item_to_write.CommVariable.CommunicationParameters as AuroraHWAddress;
                if (address != null)
                {
                    int responseLength = 0;
                    long content = 0;
                    // Content bytes map to telegram bytes 2..7, low byte first. Byte 2 is a
                    // sub-command, byte 3 the configured PowerReduction byte, bytes 4..5 a 16-bit
                    // value high byte first, and byte 7 the smooth time divided by 4.
                    switch (address.Command)
                    {
                        case Command.PowerReduction:
                            {
                                // Every write reads m_DriverParameters here, so it must be set;
                                // InitDriver creates a default when it is missing.
                                content = 0x01 | ((m_DriverParameters.PowerReduction & 0xFF) << 8);
                                ValueTransformation transformation = ValueTransformation.TransformationAndScaling;
                                RuntimeValueAttributes info;
                                long powerReduction = item_to_write.CommVariable.GetInt64(ValueSelection.Processed, out info, transformation);
                                // Clamps the percentage to 0..100. Example: 120 becomes 100 and -5
                                // becomes 0.
                                powerReduction = (powerReduction > 100) ? 100 : ((powerReduction < 0) ? 0 : powerReduction);
                                // Scales the percentage to 0..32767 with truncation. Example: 50
                                // gives 16383.5, truncated to 16383 (0x3FFF).
                                powerReduction = (long)((double)powerReduction / 100.0 * (double)Int16.MaxValue);
                                // Puts the high byte in telegram byte 4 and the low byte in byte
                                // 5. Example: 0x3FFF gives byte 4 = 0x3F and byte 5 = 0xFF.
                                content |= ((powerReduction & 0xFF) << 24) | ((powerReduction & 0xFF00) << 8);
                                // The smooth time is divided by 4 and kept to one byte. Example:
                                // SmoothTime 40 sends 10 in telegram byte 7.
                                content |= ((long)((long)m_DriverParameters.SmoothTime >> 2 & 0xFF) << 40);
                            }
                            break;
                        case Command.CosFiRequest:
                            {
                                content = 0x04 | ((m_DriverParameters.PowerReduction & 0xFF) << 8);
                                ValueTransformation transformation = ValueTransformation.TransformationAndScaling;
                                RuntimeValueAttributes info;
                                double cosFi = item_to_write.CommVariable.GetDouble(ValueSelection.Processed, out info, transformation);
                                // Only magnitudes from 0.91 to 1 are accepted, on either sign.
                                // Anything else, e.g. 0.5, is replaced by 1.
                                bool bResult = ((cosFi >= -1) && (cosFi <= -0.91)) || ((cosFi >= 0.91) && (cosFi <= 1));
                                cosFi = bResult ? cosFi : 1;

                                uint unsignedCosFi = 0;
                                // Negative values map into 0x8000..0xFFFF and positive values into
                                // 0..0x7FFF. Example: -0.95 gives 0x8000 + 32767 × 0.05 = 34406
                                // (0x8666), and 0.95 gives 31128 (0x7998).
                                if (cosFi < 0)
                                {
                                    unsignedCosFi = (uint)(0x8000 + 0x7FFF * (1 + cosFi));
                                }
                                else
                                {
                                    unsignedCosFi = (uint)(0x7FFF * cosFi);
                                }
                                // Same byte placement as the power-reduction value: high byte in
                                // telegram byte 4, low byte in byte 5.
                                content |= ((long)(unsignedCosFi & 0xFF) << 24) | ((long)(unsignedCosFi & 0xFF00) << 8);
                                content |= ((long)((long)m_DriverParameters.SmoothTime >> 2 & 0xFF) << 40);
                            }
                            break;
                    }
                    // The station address is cast to a byte, so only its low 8 bits reach the
                    // telegram.
                    int nLength = BuildTelegram((byte)address.StationAddress, m_WriteBuffer, 0, address.Command, content);

                    // For address 250 the telegram is only written, with no reply read and no
                    // error raised.
                    if (address.StationAddress != 250)
                    {
                        SendAndReceiveResponse(m_WriteBuffer, nLength, m_ReadBuffer, ref responseLength);

                        if (responseLength == 0)
                        {
                            if (OnCommunicationError != null)
                                OnCommunicationError(this, item_to_write);
                        }
                    }
                    else
                    {
                        SendBuffer(m_WriteBuffer, nLength);
                    }
                }

            }
            catch (System.Exception ex)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception - " + ex.Message));
            }

            // Sends an empty transmission description after every write, whether it succeeded or
            // failed.
            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(""));


            return false;
        }


        /// <summary>
        /// Computes a 16-bit check value byte by byte with two shifting registers that start at
        /// 0xFF. Both registers are inverted at the end. BuildTelegram and ReadWholeTelegram both
        /// rely on the packing below when placing and comparing the two CRC bytes.
        /// </summary>
        private int CrcCalc(byte[] buffer, int offset, int length)
        {
            byte xorHigh = 0xFF;
            byte xorLow = 0xFF;
            byte data = 0;

            for (int i = offset; i < offset + length; i++)
            {
                data = buffer[i];
                data ^= xorHigh;
                byte temp = (byte)(data << 4);
                data = (byte)(temp ^ data);
                temp = (byte)(data >> 5);
                xorHigh = xorLow;
                xorLow = (byte)(data ^ temp);
                temp = (byte)(data << 3);
                xorHigh ^= temp;
                temp = (byte)(data >> 4);
                xorHigh ^= temp;
            }
            xorLow = (byte)~xorLow;
            xorHigh = (byte)~xorHigh;
            // Packs the inverted low register into the high byte. The low byte of the result is
            // therefore the inverted high register, which is sent first in the telegram.
            return xorLow << 8 | xorHigh;
        }

        /// <summary>
        /// Returns 0 when the item has no AuroraHWAddress. Such a length would send nothing, but
        /// UpdateItem already filters those items out.
        /// </summary>
        private int BuildReadTelegram(UpdaterItem item, byte[] buffer, int offset)
        {
            int nLength = 0;
            AuroraHWAddress address = item.CommVariable.CommunicationParameters as AuroraHWAddress;
            if (address != null)
            {
                switch (address.Command)
                {
                    // State requests always go out with zero content; the address's Content is
                    // used later to pick a byte from the reply.
                    case Command.StateRequest:
                        return BuildTelegram((byte)address.StationAddress, buffer, offset, address.Command, 0);
                    default:
                        return BuildTelegram((byte)address.StationAddress, buffer, offset, address.Command, address.Content);
                }
            }

            return nLength;
        }

        /// <summary>
        /// Writes a fixed 10-byte telegram at offset. Byte 0 is the station and byte 1 the command,
        /// bytes 2..7 carry content bits 0..47 low byte first, and bytes 8..9 carry the CRC of the
        /// first 8 bytes. Content above bit 47 is dropped.
        /// </summary>
        private int BuildTelegram(byte stationAddress, byte[] buffer, int offset, Command cmd, long content)
        {
            int nLength = 0;

            buffer[offset] = stationAddress;
            buffer[offset + 1] = (byte)cmd;
            buffer[offset + 2] = (byte)((content >> 0) & 0xFF);
            buffer[offset + 3] = (byte)((content >> 8) & 0xFF);
            buffer[offset + 4] = (byte)((content >> 16) & 0xFF);
            buffer[offset + 5] = (byte)((content >> 24) & 0xFF);
            buffer[offset + 6] = (byte)((content >> 32) & 0xFF);
            buffer[offset + 7] = (byte)((content >> 40) & 0xFF);
            // The CRC covers the station, command and all six content bytes, i.e. everything
            // before the CRC itself.
            int crc = CrcCalc(buffer, offset, 8);
            // Low byte of the packed CRC first, matching how ReadWholeTelegram reassembles a
            // received CRC.
            buffer[offset + 8] = (byte)(crc & 0xFF);
            buffer[offset + 9] = (byte)(crc >> 8);

            nLength = 10;

            return nLength;
        }

        /// <summary>
        /// Writes one of the three supplied values as a raw, good-quality value according to the
        /// variable's type. Variables of any other type are left unchanged.
        /// </summary>
        private void SetItemValue(UpdaterItem item, long intValue, double doubleValue, bool boolValue)
        {

            if (item.CommVariable.UnderlyingType == typeof(Int64))
            {
                item.CommVariable.SetInt64Value(ValueSelection.Raw, intValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.NoTransformationNoScaling);
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - SetItemValue, Int64 = " + intValue));
            }
            else if (item.CommVariable.UnderlyingType == typeof(double))
            {
                item.CommVariable.SetDoubleValue(ValueSelection.Raw, doubleValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.NoTransformationNoScaling);
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - SetItemValue, Double = " + doubleValue));
            }
            else if (item.CommVariable.UnderlyingType == typeof(Boolean))
            {
                item.CommVariable.SetBoolValue(ValueSelection.Raw, boolValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.NoTransformationNoScaling);
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - SetItemValue, Bool = " + boolValue));
            }
        }

        /// <summary>
        /// Decodes a reply whose byte 0 is the transmission state, byte 1 the global state and
        /// bytes 2..5 a big-endian 32-bit payload. It stores the result into the item, or into
        /// several items for a state request. Returns false only for unsupported variable types. A
        /// non-OK transmission state raises OnCommunicationError but still returns true.
        /// </summary>
        private bool ParseReadTelegramAndUpdate(UpdaterItem item, byte[] buffer, int length)
        {
            AuroraHWAddress address = item.CommVariable.CommunicationParameters as AuroraHWAddress;
            if (address != null)
            {
                bool boolExpected = item.CommVariable.UnderlyingType == typeof(Boolean);
                bool intExpected = item.CommVariable.UnderlyingType == typeof(Int64);
                bool floatExpected = item.CommVariable.UnderlyingType == typeof(double);
                bool dateTimeExpected = item.CommVariable.UnderlyingType == typeof(DateTime);


                // DateTime variables pass this check, yet outside DateTimeReading SetItemValue
                // writes nothing for that type.
                if (boolExpected || intExpected || floatExpected || dateTimeExpected)
                {
                    TransmissionState transState = (TransmissionState)buffer[0];

                    if (transState == TransmissionState.Ok)
                    {

                        GlobalState gState = (GlobalState)buffer[1];
                        byte[] swappedArray = null;
                        // Bytes 2..5 arrive most significant first, so they are reversed on
                        // little-endian hosts. Example: 00 00 01 2C yields val = 300.
                        if (BitConverter.IsLittleEndian)
                        {
                            swappedArray = new byte[4];
                            swappedArray[0] = buffer[5];
                            swappedArray[1] = buffer[4];
                            swappedArray[2] = buffer[3];
                            swappedArray[3] = buffer[2];
                        }
                        else
                            swappedArray = new byte[4] { buffer[2], buffer[3], buffer[4], buffer[5] };

                        int val = BitConverter.ToInt32(swappedArray, 0);

                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - ParseAndUpdate, GlobalState = " + gState));

                        long intValue = 0;
                        double doubleValue = 0;
                        DateTime dateTime = DateTime.Now;

                        // Each command chooses how the payload is interpreted; commands without a
                        // case leave the item unchanged.
                        switch (address.Command)
                        {
                            case Command.StateRequest:
                                {
                                    // One state reply updates every registered item with the same
                                    // station and command, each taking the byte its Content
                                    // selects.
                                    for (int i = 0; i < m_RegisteredItems.Count; i++)
                                    {

                                        AuroraHWAddress adr = m_RegisteredItems[i].CommVariable.CommunicationParameters as AuroraHWAddress;
                                        if (adr.StationAddress == address.StationAddress && adr.Command == address.Command)
                                        {
                                            // Content 0..3 selects payload byte 2..5. Example: val
                                            // 0x02030405 with Content 1 shifts by 16 and yields
                                            // 0x03.
                                            intValue = (val >> (byte)((3 - adr.Content) * 8)) & 0xFF;

                                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - ParseAndUpdate, Updating '" + m_RegisteredItems[i].CommVariable.Name + "'"));

                                            switch (adr.Content)
                                            {
                                                case 0:
                                                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - ParseAndUpdate, StateRequest(Inverter) = " + (InverterState)intValue));
                                                    break;
                                                case 1:
                                                case 2:
                                                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - ParseAndUpdate, StateRequest(DcDc) = " + (DcDcState)intValue));
                                                    break;
                                                case 3:
                                                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - ParseAndUpdate, StateRequest(Alarm) = " + (AlarmState)intValue));
                                                    break;
                                            }

                                            // Int64 and double items get the byte value, and bool
                                            // items get true for any non-zero byte.
                                            SetItemValue(m_RegisteredItems[i], intValue, intValue, intValue != 0);
                                        }
                                    }
                                }
                                break;
                            case Command.MeasureRequest:
                            case Command.CumFloatEnergyReading:
                                {
                                    // Measurements are 32-bit floats sent high byte first,
                                    // reordered exactly like the integer payload.
                                    byte[] swappedFloatArray = null;
                                    if (BitConverter.IsLittleEndian)
                                    {
                                        swappedFloatArray = new byte[4];
                                        swappedFloatArray[0] = buffer[5];
                                        swappedFloatArray[1] = buffer[4];
                                        swappedFloatArray[2] = buffer[3];
                                        swappedFloatArray[3] = buffer[2];
                                    }
                                    else
                                        swappedFloatArray = new byte[4] { buffer[2], buffer[3], buffer[4], buffer[5] };

                                    doubleValue = (double)BitConverter.ToSingle(swappedFloatArray, 0);
                                    // Int64 variables get the float truncated toward zero, e.g.
                                    // 12.7 becomes 12.
                                    SetItemValue(item, (int)doubleValue, doubleValue, doubleValue != 0);
                                }
                                break;
                            case Command.FlagsSwitchReading:
                                {
                                    // Content selects one half of the payload: non-zero gives the
                                    // upper 16 bits, zero the lower 16 bits.
                                    intValue = (address.Content != 0) ? (val >> 16) : (val & 0xFFFF);
                                    SetItemValue(item, intValue, intValue, intValue != 0);
                                }
                                break;
                            case Command.DateTimeReading:
                                {
                                    DateTime d = new DateTime(2000, 1, 1);
                                    // The payload counts seconds from the DateTime built just
                                    // above.
                                    TimeSpan ts = TimeSpan.FromSeconds(val);
                                    d = d + ts;
                                    dateTime = d;
                                    if (item.CommVariable.UnderlyingType == typeof(DateTime))
                                    {
                                        item.CommVariable.SetValue(ValueSelection.Raw, dateTime, RuntimeValueAttributes.NowAndGood, ValueTransformation.NoTransformationNoScaling);
                                    }
                                    else if ((item.CommVariable.UnderlyingType == typeof(Int64)) || (item.CommVariable.UnderlyingType == typeof(double)))
                                    {
                                        DateTime network = new DateTime(1970, 1, 1);
                                        // Int64 and double variables get the time as seconds since
                                        // the Unix epoch. Example: val = 0 gives 946684800.
                                        double ut = (dateTime - network).TotalSeconds;
                                        if (item.CommVariable.UnderlyingType == typeof(Int64))
                                        {
                                            item.CommVariable.SetInt64Value(ValueSelection.Raw, (Int32)ut, RuntimeValueAttributes.NowAndGood, ValueTransformation.NoTransformationNoScaling);
                                        }
                                        else                //double
                                        {
                                            item.CommVariable.SetDoubleValue(ValueSelection.Raw, ut, RuntimeValueAttributes.NowAndGood, ValueTransformation.NoTransformationNoScaling);
                                        }

                                    }
                                    break;
                                }
                            case Command.CumEnergyReading:
                            case Command.JunctionBoxStateRequest:
                                {
                                    SetItemValue(item, val, val, val != 0);
                                }
                                break;
                            case Command.JunctionBoxDIRequest:
                                {
                                    // Takes the global-state byte 1 instead of the payload.
                                    intValue = (byte)gState;
                                    SetItemValue(item, intValue, intValue, intValue != 0);
                                }
                                break;
                            case Command.LastFourAlarms:
                            case Command.MonitorJunctionBoxStatus:

                                intValue = val;
                                SetItemValue(item, intValue, intValue, intValue != 0);
                                break;
                            case Command.ReadPartnerDeviceRam:
                                {
                                    if (item.CommVariable.UnderlyingType == typeof(Double))
                                    {
                                        // Reads bytes 2..5 in host byte order, without the
                                        // reordering used for measurements.
                                        doubleValue = (double)BitConverter.ToSingle(buffer, 2);
                                        SetItemValue(item, (int)doubleValue, doubleValue, doubleValue != 0);
                                    }
                                    else
                                    {
                                        intValue = val;
                                        SetItemValue(item, intValue, intValue, intValue != 0);
                                    }
                                }
                                break;
                            case Command.TimersCounterReadReset:
                                {
                                    intValue = val;
                                    SetItemValue(item, intValue, intValue, intValue != 0);
                                }
                                break;
                            case Command.WindTableParamRead:
                                {
                                    doubleValue = (double)BitConverter.ToSingle(buffer, 2);
                                    // The bool value comes from payload byte 2 alone, not from the
                                    // whole float.
                                    SetItemValue(item, (int)doubleValue,  doubleValue, buffer[2] != 0);
                                }
                                break;
                            case Command.NewStateRequest:
                                {
                                    // Uses byte 1, the global state, since byte 0 (the
                                    // transmission state) is always OK at this point.
                                    byte val1 = buffer[1];
                                    SetItemValue(item, val1, val1, val1 != 0);
                                }
                                break;
                            case Command.JunctionBoxValueRequest:
                                {
                                    // Reads bytes 2..5 in host byte order, like
                                    // ReadPartnerDeviceRam, not reordered like measurements.
                                    doubleValue = (double)BitConverter.ToSingle(buffer, 2);
                                    SetItemValue(item, (int)doubleValue, doubleValue, doubleValue != 0);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // A non-OK transmission state updates no value. The caller still gets true
                        // and does not retry.
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Aurora - ParseAndUpdateItem, error - " + transState));
                        if (OnCommunicationError != null)
                            OnCommunicationError(this, item);
                    }


                }
                else
                    return false;
            }
            return true;
        }

#region IClientUpdatesDriver Members

        /// <summary>
        /// Copies the parameter timeouts into the millisecond fields, creating default parameters
        /// if none were loaded, and then opens the channel. Only channel exceptions are caught;
        /// they raise OnCommunicationError with a null item. A null channel at this point throws
        /// out of the method.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                if (m_DriverParameters == null)
                    m_DriverParameters = new AuroraDriverParameters();

                if (m_DriverParameters != null)
                {
                    // Parameter values are milliseconds, e.g. 1500 gives a 1.5-second wait for the
                    // first reply byte.
                    m_ReadTimeout = System.TimeSpan.FromMilliseconds(m_DriverParameters.ReadTimeout);
                    m_ByteTimeout = System.TimeSpan.FromMilliseconds(m_DriverParameters.ByteTimeout);
                }
                else
                {
                    if (OnCommunicationError != null)
                        OnCommunicationError(this, null);
                }

                m_ClientChannel.Open();
            }
            catch (ClientDataUpdateChannelException ex)
            {
                if (OnCommunicationError != null)
                    OnCommunicationError(this, null);
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        public Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        /// <summary>
        /// For SameConnection, returns every registered item whose address has the same station,
        /// including the item itself when it is registered. Any other relation, or an item without
        /// an AuroraHWAddress, yields an empty array.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            ArrayList list = new ArrayList();
            AuroraHWAddress address = item.CommVariable.CommunicationParameters as AuroraHWAddress;
            if (address != null)
            {
                switch (relation)
                {
                    case ItemRelation.SameConnection:
                        {
                            for (int i = 0; i < m_RegisteredItems.Count; i++)
                            {
                                UpdaterItem i1 = m_RegisteredItems[i];
                                AuroraHWAddress address1 = i1.CommVariable.CommunicationParameters as AuroraHWAddress;
                                if (address1 != null && address.StationAddress == address1.StationAddress)
                                    list.Add(i1);
                            }
                            break;
                        }
                    default:
                        break;
                }

            }

            UpdaterItem[] items = new UpdaterItem[list.Count];
            list.CopyTo(items);
            return items;
        }


        /// <summary>
        /// Accepts exactly one channel type identifier and rejects every other.
        /// </summary>
        public bool SupportsChannel(Guid channel_type_guid)
        {
            return (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE")) ? true : false;
        }

        /// <summary>
        /// Keeps a reference to the caller's list rather than a copy, so later changes to that list
        /// are seen here.
        /// </summary>
        public void RegisterData(UpdaterItemsList items_list)
        {
            m_RegisteredItems = items_list;
        }

        public void StopDriver()
        {
            if (m_ClientChannel != null)
                m_ClientChannel.Close();
        }

        public event CommunicationErrorDelegate OnCommunicationError;

        /// <summary>
        /// Gives a new variable a default address; LoadCommunicationParametersFromXML replaces it
        /// when stored settings exist.
        /// </summary>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
            {
                variable.CommunicationParameters = new AuroraHWAddress();
            }
        }

        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }
            set
            {
                // Null fails the type test too, so the channel cannot be cleared through this
                // setter.
                if (!(value is IClientDataUpdateChannel))
                {
                    throw new ArgumentException("Aurora driver: Channel must implment IClientDataUpdateChannel");
                }
                m_ClientChannel = value as IClientDataUpdateChannel;
            }
        }


        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        #endregion

        #region IDataUpdatingDriver Members

        public string DriverDescription
        {
            get { return "PowerOne Aurora Inverters"; }
        }

        public IDriverParameters DriverParameters
        {
            get
            {
                return m_DriverParameters;
            }
            set
            {
                // A parameters object of any other type becomes null here; InitDriver or SaveToXML
                // later replace it with defaults.
                m_DriverParameters = value as AuroraDriverParameters;
            }
        }


        /// <summary>
        /// Starts from fresh default parameters and overrides the four known elements as they
        /// appear. A value that fails to convert is ignored and keeps its default. Reading stops at
        /// the closing DriverParams element.
        /// </summary>
        public void LoadFromXML(XmlReader reader)
        {
            m_DriverParameters = new AuroraDriverParameters();

            if (m_DriverParameters != null)
            {
                while (Auxiliary.ReadAndMoveToContent(reader))
                {
                    // Empty elements are skipped, so a self-closing element keeps the default
                    // value.
                    if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement == false)
                        switch (reader.LocalName)
                        {
                            case "ReadTimeout":
                                try
                                {
                                    m_DriverParameters.ReadTimeout = XmlConvert.ToInt32(reader.ReadString());
                                }
                                catch  { }
                                break;

                            case "ByteTimeout":
                                try
                                {
                                    m_DriverParameters.ByteTimeout = XmlConvert.ToInt32(reader.ReadString());
                                }
                                catch  { }
                                break;

                            case "PowerReductionTimeout":
                                try
                                {
                                    // The element named PowerReductionTimeout fills the
                                    // PowerReduction property; SaveToXML writes it under the same
                                    // name.
                                    m_DriverParameters.PowerReduction = XmlConvert.ToUInt32(reader.ReadString());
                                }
                                catch  { }
                                break;
                            case "SmoothTime":
                                try
                                {
                                    m_DriverParameters.SmoothTime = XmlConvert.ToUInt32(reader.ReadString());
                                }
                                catch  { }
                                break;      
                        }

                    if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the same four element names LoadFromXML reads, so saved parameters load back
        /// unchanged. Defaults are created first if none exist.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            if (m_DriverParameters == null)
                m_DriverParameters = new AuroraDriverParameters();

            writer.WriteElementString("ReadTimeout", XmlConvert.ToString(m_DriverParameters.ReadTimeout));
            writer.WriteElementString("ByteTimeout", XmlConvert.ToString(m_DriverParameters.ByteTimeout));
            writer.WriteElementString("PowerReductionTimeout", XmlConvert.ToString(m_DriverParameters.PowerReduction));
            writer.WriteElementString("SmoothTime", XmlConvert.ToString(m_DriverParameters.SmoothTime));
        }

        /// <summary>
        /// Always replaces the variable's parameters with a new address filled from the reader.
        /// </summary>
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            AuroraHWAddress address = new AuroraHWAddress();
            address.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = address;
            
        }

        #endregion
    }
}
