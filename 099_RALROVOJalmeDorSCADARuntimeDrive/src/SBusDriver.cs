/*
 * Polls and writes values on S-Bus devices over a serial, TCP or UDP channel, acting as a
 * data-updating driver for runtime communication variables. Each UpdateItem or WriteItem call
 * waits the configured pause and opens the channel if needed. It then builds a telegram through
 * SBusTelegrams, adds a 9-byte header for TCP and UDP, appends the CRC, sends it, and retries a
 * fixed number of times until the answer checks out. A successful read leaves the payload in the
 * shared m_RawTelegram buffer, and SetValues decodes from it the requested item and every
 * registered item inside the same address region. Failures raise OnCommunicationError and are
 * counted per station, and GetRelatedItems uses those counts to widen a poll to the whole station.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Runtime.CompilerServices;
using System.Threading;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus
{
    #region SBusDriver

    public class SBusDriver : IClientUpdatesDriver, IDataUpdatingDriver
    {
        /// <summary>
        /// No asynchronous work is ever started, so there is nothing to cancel. SupportsAsync is
        /// false, and the async wrappers below run the synchronous methods on the calling thread
        /// and return completed tasks.
        /// </summary>
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        /// <summary>
        /// WriteItem returns false on every path, so this task's result is false as well.
        /// </summary>
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new SBusDriverParameters();
        public string DefaultName => "sBusDriver";
        /// <summary>
        /// Reading and writing delegate to LoadFromXML and SaveToXML through the legacy XML
        /// serialization helper.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);

        #region Driver GUID

        /// <summary>
        /// Identifies this driver type; TypeId and DriverGuid both return it.
        /// </summary>
        public static readonly Guid DriverGUID = new Guid("0B13B74A-F686-46b0-90F0-2A2A36A01789");

        #endregion

        #region Private fields

        /// <summary>
        /// Set only through AssociatedChannel. Most methods dereference it without a null check, so
        /// the channel must be assigned before InitDriver, UpdateItem or WriteItem run.
        /// </summary>
        private IClientDataUpdateChannel m_ClientChannel = null;
        /// <summary>
        /// The list handed over by RegisterData; SetValues and GetRelatedItems scan it to find
        /// items sharing a region or a station.
        /// </summary>
        private UpdaterItemsList m_RegisteredItems = null;

        /// <summary>
        /// Chosen from the channel GUID in the AssociatedChannel setter. TCP and UDP shift every
        /// telegram and every decoded value by the 9-byte header.
        /// </summary>
        private SbusTransport m_Transport = SbusTransport.Serial;
        // Driver parameters
        private SBusDriverParameters m_DriverParameters;

        /// <summary>
        /// Default answer timeouts, overwritten from ReadTimeout and ByteTimeout in InitDriver. The
        /// first bounds the wait for the first answer bytes; the second bounds the gap between
        /// later bytes on serial lines.
        /// </summary>
        private TimeSpan m_readtimeout = TimeSpan.FromMilliseconds(2000);
        private TimeSpan m_bytetimeout = TimeSpan.FromMilliseconds(30);
        /// <summary>
        /// Attempts per telegram. UpdateItem adds two more for TPG variables, so a TPG read gets
        /// five attempts by default.
        /// </summary>
        private int m_RetryCount = 3;

        /// <summary>
        /// Incremented before each TCP or UDP telegram and written big-endian into header bytes 6
        /// and 7. As a short it wraps from 32767 to -32768, and the shifts still yield its two
        /// bytes.
        /// </summary>
        short m_SequenceId = 0;

        /// <summary>
        /// Working buffers of 384 bytes reused by every call. The value decoders read from
        /// m_RawTelegram, so overlapping read or write calls on one driver would overwrite each
        /// other's telegrams.
        /// </summary>
        byte[] m_RawTelegram;
        byte[] m_DataModeTelegram;
        byte[] m_TmpTelegram;
        /// <summary>
        /// Answer length expected for the last built telegram, set by the SBusTelegrams builders.
        /// It is used both to end the serial read loop and to judge whether a response is complete.
        /// </summary>
        int m_ExpectedLength;

        /// <summary>
        /// Failed updates per station address. The count is reset to zero on a successful read,
        /// cleared in InitDriver, and consulted by GetRelatedItems.
        /// </summary>
        private Dictionary<int, int> m_CommErrorCounters = new Dictionary<int, int>();

        /// <summary>
        /// Cache from a polled item to the registered non-TPG items inside its address region.
        /// SetValues fills it lazily up to 1000 entries, and InitDriver clears it.
        /// </summary>
        private Dictionary<UpdaterItem, UpdaterItemsList> m_RelatedItems = new Dictionary<UpdaterItem, UpdaterItemsList>();

        #endregion

        #region Object creation

        /// <summary>
        /// Creates default parameters so the driver works before LoadFromXML or the
        /// DriverParameters setter runs.
        /// </summary>
        public SBusDriver()
        {
            m_DriverParameters = new SBusDriverParameters();

            m_RawTelegram = new byte[384];
            m_DataModeTelegram = new byte[384];
            m_TmpTelegram = new byte[384];
        }

        #endregion

        #region IClientUpdatesDriver Members

        /// <summary>
        /// Writes one variable to the device. The pause between telegrams is applied once before
        /// the first attempt, not between retries. Success is judged differently per mode and
        /// transport, and on failure OnCommunicationError is raised. With QuickUpdate, a successful
        /// write is followed by a read-back through UpdateItem. The method returns false whatever
        /// the outcome, so callers learn of failures only through the event.
        /// </summary>
        public bool WriteItem(UpdaterItem item_to_write)
        {
            if (m_ClientChannel.PortMonitorActive)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Writting " + item_to_write.CommVariable.Name));
            }

            // Check if the driver params exist
            CheckDriverParams(true);

            try
            {
                if (!m_ClientChannel.Opened)
                {
                    m_ClientChannel.Open();
                }

                bool telegramOK = false;
                int i = m_RetryCount;
                while (i-- > 0 && !telegramOK)
                {
                    int telegramLength;
                    // Over TCP and UDP the builder starts the S-Bus telegram at offset 9, leaving
                    // room for the header filled in below.
                    int nextPosition = m_Transport == SbusTransport.TCP || m_Transport == SbusTransport.UDP ? 9 : 0;
                    byte[] telegram = SBusTelegrams.BuildWriteValueTelegram(
                        item_to_write.CommVariable, m_RawTelegram, m_DataModeTelegram, nextPosition,
                        this.m_DriverParameters.Mode, out telegramLength, out m_ExpectedLength);

                    if (m_Transport == SbusTransport.TCP || m_Transport == SbusTransport.UDP)
                    {
                        // Header layout: bytes 0 to 3 hold a big-endian 32-bit length, byte 4 is
                        // 0x01, byte 5 is zero, bytes 6 and 7 hold the sequence id, and byte 8 is
                        // zero. The length is the builder's telegramLength plus 2, taken before
                        // CalcCrc updates telegramLength; for example telegramLength 20 gives
                        // bytes 00 00 00 16.
                        int length = telegramLength + 2;
                        m_SequenceId++;
                        telegram[0] = (byte)((length >> 24) & 0xff);
                        telegram[1] = (byte)((length >> 16) & 0xff);
                        telegram[2] = (byte)((length >> 8) & 0xff);
                        telegram[3] = (byte)(length & 0xff);
                        telegram[4] = 0x01;
                        telegram[5] = 0;
                        telegram[6] = (byte)((m_SequenceId >> 8) & 0xff);
                        telegram[7] = (byte)(m_SequenceId & 0xff);
                        telegram[8] = 0;
                    }
                    // CalcCrc returns the number of bytes to send, which
                    // SendRequestAndReceiveResponse then replaces with the number of bytes
                    // received.
                    telegramLength = SBusTelegrams.CalcCrc(telegram, telegramLength, this.m_DriverParameters.Mode);
                    
                    if (telegram == null)
                        continue;

                    telegramOK = false;

                    // On return, telegram holds the answer and telegramLength its byte count,
                    // which is zero when nothing arrived in time.
                    SendRequestAndReceiveResponse(telegram, ref telegramLength);

                    // A short answer fails the attempt silently and the loop retries at once; no
                    // pause is taken between write attempts.
                    if (telegramLength >= m_ExpectedLength)
                    {
                        // Data mode checks the first four bytes of the answer itself. Text mode
                        // inspects m_RawTelegram instead: over TCP and UDP, byte 8 plus bytes 9
                        // and 10 combined into a value that must be zero; on a serial line, its
                        // first byte.
                        if (m_DriverParameters.Mode == DriverMode.Data)
                        {
                            telegramOK = (telegram[0] == 0xB5 && telegram[1] == 0x02 && telegram[2] == 0x00 && telegram[3] == 0x00);
                        }
                        else if (m_Transport == SbusTransport.TCP || m_Transport == SbusTransport.UDP)
                        {
                            int length = (m_RawTelegram[9] << 16) + m_RawTelegram[10];
                            telegramOK = m_RawTelegram[8] == 0x02 && length == 0;
                        }
                        else
                            telegramOK = m_RawTelegram[0] == 0x06;
                    }
                }

                // Reached when every attempt failed, including the case where the last answer was
                // rejected.
                if (!telegramOK)
                {
                    if (m_ClientChannel.PortMonitorActive)
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("CommError - wrong telegram"));

                    if (m_OnCommunicationError != null)
                        m_OnCommunicationError(this, item_to_write);
                }
                else if (this.m_DriverParameters.QuickUpdate)
                {
                    // Reads the written variable back at once so its runtime value follows the
                    // device. This costs another pause and a full read with its retries.
                    if (m_ClientChannel.PortMonitorActive)
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("### Quick update"));

                    UpdateItem(item_to_write);
                }
            }
            catch (Exception ex)
            {
                // Channel and decoding exceptions end the write without further attempts and are
                // reported like a rejected answer.
                if (m_ClientChannel.PortMonitorActive)
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("CommError - exception - " + ex.Message + "\nStack trace:" + ex.StackTrace));

                if (m_OnCommunicationError != null)
                    m_OnCommunicationError(this, item_to_write);
            }

            if (m_ClientChannel.PortMonitorActive)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Write end"));
            }

            return false;
        }

        /// <summary>
        /// Reads one variable, retrying until an answer has the expected length and passes its
        /// check. A successful read decodes not only this item but every registered item in the
        /// same region (see SetValues). Each failed attempt sleeps ten seconds, so with default
        /// settings a silent station blocks the caller about thirty seconds plus timeouts, or fifty
        /// for a TPG item. Items without an S-Bus address are skipped, apart from monitor messages.
        /// </summary>
        public void UpdateItem(UpdaterItem item_to_update)
        {
            CheckDriverParams(true);

            try
            {
                #region Checking
                if (!m_ClientChannel.Opened)
                {
                    m_ClientChannel.Open();
                }

                int telegramLength = 0;

                bool isTpgVariable = item_to_update.CommVariable.UnderlyingType == typeof(TPGValue);
                SBusHwAddress currentItem = item_to_update.CommVariable.CommunicationParameters as SBusHwAddress;

                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update item: '" + item_to_update.CommVariable.Name + "'(" + item_to_update.CommVariable.UpdatePeriod.TotalMinutes + "), Address=" + currentItem + ", TPG = " + isTpgVariable));
                }
                #endregion

                if (currentItem != null)
                {
                    bool telegramOK = false;

                    int i = isTpgVariable ? m_RetryCount + 2 : m_RetryCount;
                    while (i-- > 0 && !telegramOK)
                    {
                        int nextPosition = m_Transport == SbusTransport.TCP || m_Transport == SbusTransport.UDP ? 9 : 0;
                        byte[] telegram = SBusTelegrams.BuildValuesReadTelegram(
                            item_to_update.CommVariable, m_RawTelegram, m_DataModeTelegram, nextPosition,
                            this.m_DriverParameters.Mode, out telegramLength, out m_ExpectedLength);

                        if (m_Transport == SbusTransport.TCP || m_Transport == SbusTransport.UDP)
                        {
                            m_SequenceId++;
                            int length = telegramLength + 2;
                            telegram[0] = (byte)((length >> 24) & 0xff);
                            telegram[1] = (byte)((length >> 16) & 0xff);
                            telegram[2] = (byte)((length >> 8) & 0xff);
                            telegram[3] = (byte)(length & 0xff);
                            telegram[4] = 0x01;
                            telegram[5] = 0x00;
                            telegram[6] = (byte)((m_SequenceId >> 8) & 0xff);
                            telegram[7] = (byte)(m_SequenceId & 0xff);
                            telegram[8] = 0;
                        }

                        telegramLength = SBusTelegrams.CalcCrc(telegram, telegramLength, m_DriverParameters.Mode);
                        if (telegram != null)
                        {
                            SendRequestAndReceiveResponse(telegram, ref telegramLength);

                            // Anything shorter than the expected length counts as a failed
                            // attempt; longer answers are accepted and checked.
                            if (telegramLength >= m_ExpectedLength)
                            {
                                if (m_ClientChannel.PortMonitorActive)
                                {
                                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Received " + telegramLength + " bytes, expected " + m_ExpectedLength));
                                }

                                // if data doesnt fit correctly, there is something wrong with the device

                                if (m_DriverParameters.Mode == DriverMode.Data)
                                {
                                    // Data mode validates the answer and passes m_RawTelegram as
                                    // the second buffer, which is where the decoders later read
                                    // values; a false result fails the attempt.
                                    if (SBusTelegrams.CheckAndCompleteDataTelegram(telegram, 0, telegramLength, m_RawTelegram, 0))
                                        telegramOK = true;
                                }
                                else
                                {
                                    ushort crc;
                                    // Text mode takes the CRC from the last two bytes, high byte
                                    // first, and checks it against the answer. For a 12-byte
                                    // answer the CRC is bytes 10 and 11, and the length argument
                                    // passed to CrcCheck is 9.
                                    crc = (ushort)((telegram[telegramLength - 2] << 8) + telegram[telegramLength - 1]);
                                    telegramOK = Crc.CrcCheck(telegram, 0, telegramLength - 3, crc);
                                }
                            }
                            else
                            {
                                if (m_ClientChannel.PortMonitorActive)
                                {
                                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("CommError - Received " + telegramLength + " bytes, expected " + m_ExpectedLength));
                                }
                            }

                            if (telegramOK)
                            {
                                // The counter is reset only when the station already has an entry;
                                // a station that has never failed gets none.
                                if (m_CommErrorCounters.ContainsKey(currentItem.StationAddress))
                                {
                                    this.m_CommErrorCounters[currentItem.StationAddress] = 0;
                                }
                                SetValues(item_to_update);
                            }
                            else
                            {
                                // Ten seconds before the next attempt; this sleep is also taken
                                // after the final failed attempt.
                                Thread.Sleep(10 * 1000);
                            }
                        }
                    }

                    if (!telegramOK)
                    {
                        if (m_ClientChannel.PortMonitorActive)
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("CommError - wrong telegram"));

                        if (m_OnCommunicationError != null)
                            m_OnCommunicationError(this, item_to_update);

                        // Creates the station entry on its first failure. After three failed
                        // updates the count exceeds 2, and GetRelatedItems starts returning every
                        // item of the station.
                        if (!m_CommErrorCounters.ContainsKey(currentItem.StationAddress))
                            m_CommErrorCounters.Add(currentItem.StationAddress, 0);
                        m_CommErrorCounters[currentItem.StationAddress]++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including a failed Open or a decoding error in SetValues, end the
                // update without touching the station's error counter.
                if (m_ClientChannel.PortMonitorActive)
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("CommError - exception - " + ex.Message + "\nStack trace:" + ex.StackTrace));

                if (m_OnCommunicationError != null)
                    m_OnCommunicationError(this, item_to_update);
            }

            if (m_ClientChannel.PortMonitorActive)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update end"));
            }
        }

        /// <summary>
        /// Distributes one successful read to the variables it covers. For ordinary items, the
        /// registered items whose address lies in the read item's region are found once and cached
        /// in m_RelatedItems. Each one gets the offset of its element from the read item's first
        /// element; for example, a read starting at register 100 hands position 3 to the item at
        /// register 103. TPG items are decoded alone at position 0.
        /// </summary>
        private void SetValues(UpdaterItem item_to_update)
        {
            SBusHwAddress newItem = item_to_update.CommVariable.CommunicationParameters as SBusHwAddress;

            if (m_ClientChannel.PortMonitorActive)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("SetValues"));
            }
            RuntimeValueAttributes setAttributes = RuntimeValueAttributes.NowAndGood; // telegram was read successfully

            if (item_to_update.CommVariable.UnderlyingType != typeof(TPGValue))
            {
                // search for other variables with same common area

                if (!m_RelatedItems.ContainsKey(item_to_update) && m_RelatedItems.Count< 1000)
                {
                    // Built once per polled item, leaving out TPG items, which is the same filter
                    // the uncached branch below applies.
                    UpdaterItemsList itemList2 = new UpdaterItemsList();

                    for (int i = 0; i < m_RegisteredItems.Count; i++)
                    {
                        UpdaterItem ui = m_RegisteredItems[i];
                        CommunicationVariable cv = ui.CommVariable;
                        SBusHwAddress addr = cv.CommunicationParameters as SBusHwAddress;
                        if (newItem.RegionContainsOtherHwAddr(addr))
                        {
                            if (ui.CommVariable.UnderlyingType != typeof(TPGValue))
                            {
                                itemList2.Add(ui);
                            }
                        }
                    }

                    m_RelatedItems.Add(item_to_update, itemList2);
                }


                // Once the cache holds 1000 entries, new polled items are not cached. Every
                // registered item is then tested against the region on each read, with the same
                // filters.
                bool allItems = !m_RelatedItems.ContainsKey(item_to_update);
                UpdaterItemsList itemList = allItems ? m_RegisteredItems : m_RelatedItems[item_to_update];

                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("SetValues - allItems = " + allItems.ToString() + "/" + itemList.Count));
                }

                for (int i = 0; i < itemList.Count; i++)
                {
                    UpdaterItem ui = itemList[i];
                    CommunicationVariable cv = ui.CommVariable;
                    SBusHwAddress addr = cv.CommunicationParameters as SBusHwAddress;
                    // Offset in elements from the first element of the read. The decoders turn it
                    // into a bit offset for I/O and a 4-byte step for registers.
                    int pos = addr.ElementAddress - newItem.ElementAddress;

                    if (allItems)
                    {
                        if (newItem.RegionContainsOtherHwAddr(addr))
                        {
                            if (ui.CommVariable.UnderlyingType != typeof(TPGValue))
                            {
                                UpdateItem(cv, addr, pos, setAttributes);
                            }
                        }
                    }
                    else
                    {
                        UpdateItem(cv, addr, pos, setAttributes);
                    }
                }
            }
            else
            {
                // A TPG item is decoded on its own from the start of the payload.
                UpdateItem(item_to_update.CommVariable, item_to_update.CommVariable.CommunicationParameters as SBusHwAddress, 0, RuntimeValueAttributes.NowAndGood);
            }
        }

        /// <summary>
        /// Save data received from an S-Bus device to a variable.
        /// </summary> 
        private void UpdateItem(CommunicationVariable commVar, SBusHwAddress currentItem, int position, RuntimeValueAttributes attributes)
        {
            // Decodes the value at the given element offset from m_RawTelegram, adding 9 for the
            // TCP/UDP header, and stores it with the given attributes. The element letter picks
            // bit, register, TPG or timestamp decoding; other letters leave the variable
            // unchanged.
            bool isTpgVariable = commVar.UnderlyingType == typeof(TPGValue);
            if (m_ClientChannel.PortMonitorActive)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update single item: '" + commVar.Name + "', Address=" + currentItem + ", TPG = " + isTpgVariable));
            }

            switch (currentItem.Element)
            {
                case 'O':
                case 'I':
                case 'F':
                    #region IO
                    {
                        int IoMapStart = (m_Transport == SbusTransport.TCP || m_Transport == SbusTransport.UDP) ? 9 : 0;
                        // Digital elements are packed eight per byte, lowest bit first: position
                        // 11 reads bit 3 (mask 0x08) of byte 1 after the header offset.
                        int RealPosition = IoMapStart + position / 8;
                        int DigitalPosition = 1 << (position % 8);
                        bool DigitalValue = (m_RawTelegram[RealPosition] & DigitalPosition) > 0;
                        if (m_ClientChannel.PortMonitorActive)
                        {
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Value: '" + DigitalValue + "' (Bool)"));
                        }
                        commVar.SetBoolValue(ValueSelection.ManualIfExists, DigitalValue, attributes, ValueTransformation.ApplyTransformation);
                    }
                    #endregion
                    break;
                case 'R':
                case 'T':
                case 'C':
                    #region Register
                    if (!isTpgVariable)
                    {
                        // Registers take four bytes each, so position 3 starts at byte 12, or at
                        // byte 21 over TCP and UDP.
                        int iRegisterPos = 4 * position;

                        if (m_Transport == SbusTransport.TCP || m_Transport == SbusTransport.UDP)
                        {
                            iRegisterPos += 9;
                        }

                        // Element types other than these two fall out of the switch and leave the
                        // variable unchanged.
                        switch (currentItem.ElementType)
                        {
                            case ElementType.SignedInt32:
                                // Big-endian 32-bit value whose top byte lands in the sign bit, so
                                // bytes FF FF FF FE give -2 before widening to Int64.
                                int ivalue = (m_RawTelegram[iRegisterPos] << 24) + (m_RawTelegram[iRegisterPos + 1] << 16) + (m_RawTelegram[iRegisterPos + 2] << 8) + m_RawTelegram[iRegisterPos + 3];
                                if (m_ClientChannel.PortMonitorActive)
                                {
                                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Value: '" + ivalue + "' (Int64)"));
                                }
                                commVar.SetInt64Value(ValueSelection.ManualIfExists, ivalue, attributes, ValueTransformation.ApplyTransformation);
                                break;
                            case ElementType.Float32:
                                // The four bytes at the register offset are converted by SaiaFloat
                                // rather than read directly as an IEEE value.
                                Single fvalue = SaiaFloat.ToIEEFloat(m_RawTelegram, iRegisterPos);
                                if (m_ClientChannel.PortMonitorActive)
                                {
                                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Value: '" + fvalue + "' (Double)"));
                                }
                                commVar.SetDoubleValue(ValueSelection.ManualIfExists, fvalue, attributes, ValueTransformation.ApplyTransformation);
                                break;
                        }
                    }
                    else
                    {
                        // Only TPG types 0 and 1 are decoded; any other type leaves the variable
                        // unchanged.
                        switch (currentItem.TpgType)
                        {
                            case 0:
                            case 1:
                                {
                                    // Type 0 has one on/off pair per day, type 1 has four.
                                    int OnOffCount = currentItem.TpgType == 0 ? 1 : 4;
                                    int IoOffset = (m_Transport == SbusTransport.TCP || m_Transport == SbusTransport.UDP) ? 9 : 0;
                                    List<TPGItem> TpgItems = new List<TPGItem>();

                                    for (int day = 0; day < 7; day++)
                                    {
                                        for (int i = 0; i < OnOffCount; i++)
                                        {
                                            int index = 0, tpgword = 0;
                                            if (currentItem.TpgType == 0)
                                            {
                                                // Type 0 keeps on times in one 28-byte table of
                                                // seven 4-byte entries and off times in the
                                                // following table, using the last two bytes of each
                                                // entry. Since i is always 0 here, index steps 4
                                                // bytes per day.
                                                index = IoOffset + 4 * day + 28 * i;
                                                tpgword = (m_RawTelegram[index + 2] << 24) | (m_RawTelegram[index + 3] << 16) | (m_RawTelegram[index + 2 + 28] << 8) | m_RawTelegram[index + 3 + 28];
                                            }
                                            else
                                            {
                                                // Type 1 stores 16 bytes per day: four entries, each
                                                // with the on time in the high half and the off time
                                                // in the low half.
                                                index = IoOffset + 16 * day + 4 * i;
                                                tpgword = (m_RawTelegram[index + 0] << 24) | (m_RawTelegram[index + 1] << 16) | (m_RawTelegram[index + 2] << 8) | m_RawTelegram[index + 3];
                                            }

                                            // Each half is a time written as hours times 100 plus
                                            // minutes: 0x033A0672 gives on 826 (08:26) and off
                                            // 1650 (16:50). Entries with equal halves carry no
                                            // switch and are skipped.
                                            if (tpgword >> 16 == (tpgword & 0xffff))
                                                continue;

                                            // On times above 2359 are skipped as well.
                                            if (tpgword >> 16 > 2359)
                                                continue;

                                            // An on entry is added only when the list is empty or
                                            // ends with an off entry, so consecutive on times
                                            // without an off between them collapse into the first.
                                            if ((TpgItems.Count > 0 && TpgItems[TpgItems.Count - 1].BoolValue == false) || TpgItems.Count == 0)
                                            {
                                                // The day index becomes the days component, so each
                                                // entry is an offset from the start of the week.
                                                TPGItem tpgItem = new TPGItem(new TimeSpan(day, (tpgword >> 16) / 100, (tpgword >> 16) % 100, 0), TimeSpan.Zero, true, 1, 1.0, "1", 1);

                                                TpgItems.Add(tpgItem);
                                            }
                                            // An off half of zero adds no off entry, leaving the
                                            // output on until a later off entry.
                                            if ((tpgword & 0xffff) > 0)
                                            {
                                                TPGItem tpgItem = new TPGItem(new TimeSpan(day, (tpgword & 0xffff) / 100, (tpgword & 0xffff) % 100, 0), TimeSpan.Zero, false, 0, 0.0, "0", 0);

                                                TpgItems.Add(tpgItem);
                                            }
                                        }
                                    }

                                    // The list is in day order and, within each day, in table
                                    // order; CreateWellDefined receives it unchanged.
                                    TPGValue tPGValue = TPGValue.CreateWellDefined(TpgItems.ToArray());

                                    TPGCommunicationVariable tpgVar = commVar as TPGCommunicationVariable;
                                    tpgVar.SetTPGValue(ValueSelection.ManualIfExists, tPGValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.ApplyTransformation);
                                }
                                break;
                        }
                    }
                    #endregion
                    break;
                case 'K':
                    #region Timestamp
                    {
                        // The timestamp fields are read from bytes 2 to 7 past the header: year,
                        // month, day, hour, minute and second, each through Bcd.ToInt.
                        int RealPosition = (m_Transport == SbusTransport.TCP || m_Transport == SbusTransport.UDP) ? 9 : 0;
                        int Year = Bcd.ToInt(this.m_RawTelegram[RealPosition + 2]);
                        // Two-digit years below 80 map to the 2000s and the rest to the 1900s: 23
                        // becomes 2023, 95 becomes 1995.
                        if (Year < 80)
                            Year += 2000;
                        else
                            Year += 1900;

                        // Out-of-range fields make the DateTime constructor throw, which the
                        // calling UpdateItem reports as a communication error.
                        DateTime value = new DateTime(Year,
                            Bcd.ToInt(this.m_RawTelegram[RealPosition + 3]),
                            Bcd.ToInt(this.m_RawTelegram[RealPosition + 4]),
                            Bcd.ToInt(this.m_RawTelegram[RealPosition + 5]),
                            Bcd.ToInt(this.m_RawTelegram[RealPosition + 6]),
                            Bcd.ToInt(this.m_RawTelegram[RealPosition + 7]), DateTimeKind.Local);

                        if (m_ClientChannel.PortMonitorActive)
                        {
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Value: '" + value.ToString() + "' (DateTime)"));
                        }
                        // The timestamp is stored as local-time ticks in an Int64 value.
                        commVar.SetInt64Value(ValueSelection.ManualIfExists, value.Ticks, attributes, ValueTransformation.ApplyTransformation);

                    }
                    #endregion
                    break;
                // S and J elements are not decoded; their variables keep their value.
                case 'S':
                case 'J':
                    break;

            }
        }

        /// <summary>
        /// Sends a prepared telegram and collects the answer into the same array, replacing
        /// telegramLength with the number of bytes received. Pending input is discarded first so an
        /// old answer cannot be taken for the new one. With an Unknown transport neither branch
        /// runs and telegramLength is left unchanged.
        /// </summary>
        private void SendRequestAndReceiveResponse(byte[] telegram, ref int telegramLength)
        {
            if (m_Transport == SbusTransport.Serial)
            {
                m_ClientChannel.ClearInput();

                // Text mode sends the first byte with a different parity setting from the rest,
                // pausing ParityTimeout in between when it is positive.
                if (m_DriverParameters.Mode == DriverMode.Text)
                {
                    m_ClientChannel.IoControl(1, 0x03);     // same parity
                    m_ClientChannel.Write(telegram, 0, 1);
                    if (m_DriverParameters.ParityTimeout.TotalMilliseconds > 0)
                    {
                        Thread.Sleep(m_DriverParameters.ParityTimeout);
                    }
                    m_ClientChannel.IoControl(1, 0x04);     // clear parity
                    // The remaining bytes are copied to m_TmpTelegram so they can be written from
                    // its offset 0.
                    Array.Copy(telegram, 1, m_TmpTelegram, 0, telegramLength - 1);
                    m_ClientChannel.Write(m_TmpTelegram, 0, telegramLength - 1);    // and the rest without parity
                }
                else
                {
                    m_ClientChannel.Write(telegram, 0, telegramLength);
                }
                telegramLength = 0;

                int total = 0;
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Waiting for response"));
                }
                // The first wait uses the read timeout. After that, each pass waits only the byte
                // timeout, stops once m_ExpectedLength bytes are in, and gives up after 100 passes
                // without new bytes; every read that returns data resets that counter.
                if (m_ClientChannel.WaitForData(m_readtimeout))
                {
                    int retryCounter = 100;
                    while (total < m_ExpectedLength && m_ClientChannel.WaitForData(m_bytetimeout) && retryCounter-- > 0)
                    {
                        // Reads append after the bytes already received; if more bytes than
                        // expected arrive, they are kept.
                        int read = m_ClientChannel.Read(telegram, total, telegram.Length - total);
                        total += read;
                        if (read > 0)
                        {
                            retryCounter = 100;
                        }

                        Thread.Sleep(10);
                    }
                }
                telegramLength = total;
            }

            if (m_Transport == SbusTransport.TCP || m_Transport == SbusTransport.UDP)
            {
                m_ClientChannel.ClearInput();

                m_ClientChannel.Write(telegram, 0, telegramLength);
                telegramLength = 0;

                int total = 0;
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Waiting for response"));
                }
                // Over TCP and UDP, a single read after the first wait is taken as the whole
                // answer; when a reply arrives split across reads, only its first part is counted.
                if (m_ClientChannel.WaitForData(m_readtimeout))
                {
                    total = m_ClientChannel.Read(telegram, total, telegram.Length);
                    Thread.Sleep(10);
                }
                telegramLength = total;
            }
            if (m_ClientChannel.PortMonitorActive)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("End transmitt"));
            }
        }

        #endregion

        #region Method group TcpClientUpdatesDriver

        /// <summary>
        /// Raised with the failing item, or with null when InitDriver cannot open the channel.
        /// </summary>
        private CommunicationErrorDelegate m_OnCommunicationError;

        public event RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.CommunicationErrorDelegate OnCommunicationError
        {
            // Adding and removing handlers lock on the driver instance.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_OnCommunicationError += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_OnCommunicationError -= value;
            }
        }

        #endregion

        #region Method group IDriverFormalData

        public Guid DriverGuid
        {
            get
            {
                return DriverGUID;
            }
        }

        public string DriverDescription
        {
            get
            {
                return "SAIA S-Bus Serial/TCP";
            }
        }

        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Accepts the three channel types that the AssociatedChannel setter maps to serial,
            // TCP and UDP transport.
            return channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE") || channel_type_guid == new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8") || channel_type_guid == new Guid("E6A0EFBB-22D8-479e-8779-D7631F86B878");
        }

        #endregion

        #region Method group IDriverParameters

        /// <summary>
        /// IDriverParameters
        /// </summary>
        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }

            set
            {
                // Any other channel type throws ArgumentException; a null value fails the type
                // test and throws too.
                if (!(value is IClientDataUpdateChannel))
                    throw new ArgumentException("S-Bus driver: Channel must implment IClientDataUpdateChannel");

                m_ClientChannel = value as IClientDataUpdateChannel;
                // The channel GUID fixes the transport. An unrecognized GUID gives Unknown, for
                // which SendRequestAndReceiveResponse sends nothing.
                if (m_ClientChannel.ChannelGuid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"))
                {
                    this.m_Transport = SbusTransport.Serial;
                }
                else if (m_ClientChannel.ChannelGuid == new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8"))
                {
                    this.m_Transport = SbusTransport.TCP;
                }
                else if (m_ClientChannel.ChannelGuid == new Guid("E6A0EFBB-22D8-479e-8779-D7631F86B878"))
                {
                    this.m_Transport = SbusTransport.UDP;
                }
                else
                {
                    m_Transport = SbusTransport.Unknown;
                }
            }
        }

        public IDriverParameters DriverParameters
        {
            set
            {
                // A value that is not SBusDriverParameters throws InvalidCastException. Null is
                // accepted and replaced with defaults by CheckDriverParams at the next read or
                // write.
                m_DriverParameters = (SBusDriverParameters)value;
            }

            get
            {
                return m_DriverParameters;
            }
        }

        #endregion

        #region Method group IDriverInitializationAndTermination

        /// <summary>
        /// Copies the timeouts from the parameters, resets per-station error counts and the region
        /// cache, and opens the channel. The channel is also stored in the static
        /// SBusTelegrams.m_ClientChannel, shared by all driver instances, so the last driver
        /// initialized sets it. Only ClientDataUpdateChannelException is caught; it raises
        /// OnCommunicationError with a null item and leaves the region cache uncleared.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new SBusDriverParameters();
            }
            if (m_DriverParameters != null)
            {
                // Timeouts are taken from the parameters only here, so later changes to
                // ReadTimeout or ByteTimeout apply after the next InitDriver.
                this.m_readtimeout = TimeSpan.FromMilliseconds(m_DriverParameters.ReadTimeout);
                this.m_bytetimeout = TimeSpan.FromMilliseconds(m_DriverParameters.ByteTimeout);
            }

            m_CommErrorCounters.Clear();
            // Launches the infrastructure
            try
            {
                m_ClientChannel.Open();
                SBusTelegrams.m_ClientChannel = m_ClientChannel;
                if (m_RelatedItems != null)
                {
                    m_RelatedItems.Clear();
                }
            }
            catch (ClientDataUpdateChannelException)
            {
                if (m_OnCommunicationError != null)
                    m_OnCommunicationError(this, null);
            }
        }

        /// <summary>
        /// Closes the channel but keeps counters, cache and registered items; InitDriver clears the
        /// first two.
        /// </summary>
        public void StopDriver()
        {
            if (m_ClientChannel != null)
            {
                m_ClientChannel.Close();
            }
        }

        #endregion

        #region Method group IDataUpdatingDriver

        /// <summary>
        /// For GroupAll, once a station has more than two failed updates since its last success,
        /// every registered item with that station address is returned. The requested item is
        /// always appended last. Any other relation yields an empty array.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            ArrayList list = new ArrayList();
            SBusHwAddress currentItem = item.CommVariable.CommunicationParameters as SBusHwAddress;

            switch (relation)
            {
                case ItemRelation.GroupAll:
                    {
                        if (m_CommErrorCounters.ContainsKey(currentItem.StationAddress) && m_CommErrorCounters[currentItem.StationAddress] > 2)
                        {
                            for (int i = 0; i < m_RegisteredItems.Count; i++)
                            {
                                UpdaterItem ui = m_RegisteredItems[i];
                                SBusHwAddress addr = ui.CommVariable.CommunicationParameters as SBusHwAddress;
                                if (addr != null)
                                {
                                    if (currentItem.StationAddress == addr.StationAddress)
                                    {
                                        list.Add(ui);
                                    }
                                }
                            }
                        }
                        list.Add(item);             // Update also the single item
                        break;
                    }
            }

            UpdaterItem[] itemList = new UpdaterItem[list.Count];
            list.CopyTo(itemList);

            return itemList;
        }

        public void RegisterData(UpdaterItemsList items_list)
        {
            // Stores the given list as is; SetValues and GetRelatedItems read it at each call.
            m_RegisteredItems = items_list;
        }

        #endregion

        #region Method group ISpecialFunctionDriver

        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            // No special functions exist; out_params is always null.
            out_params = null;
        }

        #endregion


        #region Method Group ICommunicationParameters

        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            // A null variable is ignored.
            if (variable != null)
                variable.CommunicationParameters = new SBusHwAddress();
        }

        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            // Each variable gets its own address object read from the XML.
            SBusHwAddress hw = new SBusHwAddress();
            hw.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = hw;
        }

        #endregion

        #region Method group IXMLObjectWriter

        /// <summary>
        /// Replaces the parameters with defaults and reads child elements until the DriverParams
        /// end tag; unknown and empty elements are skipped. A bad ReadTimeout or ByteTimeout keeps
        /// the default, a bad ParityTimeout or PauseBetweenTelegrams falls back to its default, a
        /// bad QuickUpdate becomes false, and a bad SendAck or Mode throws to the caller. Run it
        /// before InitDriver so the timeouts take effect.
        /// </summary>
        public void LoadFromXML(XmlReader reader)
        {
            m_DriverParameters = new SBusDriverParameters();

            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                #region Elements
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    switch (reader.LocalName)
                    {
                        case "SendAck":
                            m_DriverParameters.SendAck = XmlConvert.ToBoolean(reader.ReadString());
                            break;
                        case "Mode":
                            m_DriverParameters.Mode = (DriverMode)Auxiliary.EnumParse(typeof(DriverMode), reader.ReadString());
                            break;
                        case "ParityTimeout":
                            try
                            {
                                m_DriverParameters.ParityTimeout = TimeSpan.FromMilliseconds(XmlConvert.ToDouble(reader.ReadString()));
                            }
                            catch
                            {
                                m_DriverParameters.ParityTimeout = SBusDriverParameters.ParityTimeoutDefault;
                            }
                            break;
                        case "ReadTimeout":
                            try
                            {
                                m_DriverParameters.ReadTimeout = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;
                        case "ByteTimeout":
                            try
                            {
                                m_DriverParameters.ByteTimeout = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;
                        case "PauseBetweenTelegrams":
                            try
                            {
                                m_DriverParameters.PauseBetweenTelegrams = TimeSpan.FromMilliseconds(XmlConvert.ToDouble(reader.ReadString()));
                            }
                            catch
                            {
                                m_DriverParameters.PauseBetweenTelegrams = SBusDriverParameters.PauseBetweenTelegramsDefault;
                            }
                            break;
                        case "QuickUpdate":
                            try
                            {
                                m_DriverParameters.QuickUpdate = XmlConvert.ToBoolean(reader.ReadString());
                            }
                            catch
                            {
                                m_DriverParameters.QuickUpdate = false;
                            }
                            break;
                    }
                }
                #endregion

                // Stops at the end of the DriverParams element; other end tags are passed over.
                if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

        public void SaveToXML(XmlWriter writer)
        {
            // Writes the seven elements LoadFromXML reads, with ParityTimeout and
            // PauseBetweenTelegrams in milliseconds to match its parsing; no pause is taken here.
            CheckDriverParams(false);

            writer.WriteElementString("SendAck", XmlConvert.ToString(m_DriverParameters.SendAck));
            writer.WriteElementString("Mode", m_DriverParameters.Mode.ToString());
            writer.WriteElementString("ParityTimeout", XmlConvert.ToString(m_DriverParameters.ParityTimeout.TotalMilliseconds));
            writer.WriteElementString("ReadTimeout", XmlConvert.ToString(m_DriverParameters.ReadTimeout));
            writer.WriteElementString("ByteTimeout", XmlConvert.ToString(m_DriverParameters.ByteTimeout));
            writer.WriteElementString("PauseBetweenTelegrams", XmlConvert.ToString(m_DriverParameters.PauseBetweenTelegrams.TotalMilliseconds));
            writer.WriteElementString("QuickUpdate", XmlConvert.ToString(m_DriverParameters.QuickUpdate));
        }

        #endregion

        /// <summary>
        /// Substitutes default parameters when none are set and, with waitBetweenTelegrams, sleeps
        /// PauseBetweenTelegrams. UpdateItem and WriteItem call it once per call, so the pause
        /// separates calls, not retries.
        /// </summary>
        private void CheckDriverParams(bool waitBetweenTelegrams)
        {
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new SBusDriverParameters();
            }

            if (waitBetweenTelegrams)
            {
                Thread.Sleep(m_DriverParameters.PauseBetweenTelegrams);
            }
        }
    }

    #endregion
}
