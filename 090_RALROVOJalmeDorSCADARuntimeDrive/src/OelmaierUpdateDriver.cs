/*
 * Polls Oelmaier devices over a client channel using request/reply telegrams framed by 0x02 and
 * 0x03 and checked by a 16-bit additive checksum written as four hex digits. UpdateItem builds one
 * read telegram per station that lists every letter the station's registered items ask for.
 * SendAndReceive exchanges it with up to three tries, and ParseReadAndUpdate writes each hex value
 * in the reply into every matching item. UpdateItem relies on AssociatedChannel and RegisterData
 * being set and on InitDriver having opened the channel. Failures are counted per station, and
 * after three in a row GetRelatedItems returns the whole station.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Oelmaier
{
    // ===============================================================================================

    // -----------------------------------------------------------------------------------------------

    public class OelmaierUpdateDriver : IDataUpdatingDriver, IClientUpdatesDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs the update synchronously on the caller's thread, including any 10 s failure pause,
        /// then returns an already completed task.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new OelmaierDriverParameters();
        public string DefaultName => "oelmaierUpdateDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// Driver unique identification number.
        /// </summary>
        public readonly static System.Guid DriverGUID = new System.Guid("{8FBC0153-CA3E-4078-B0BD-6398AC1AD717}");

        private IClientDataUpdateChannel m_ClientChannel;

        /// <summary>
        /// Set by RegisterData; every telegram build and every reply parse scans this whole list,
        /// not only the item being updated.
        /// </summary>
        private UpdaterItemsList m_RegisteredItems;

        /// <summary>
        /// Created only by LoadFromXML or SaveToXML; InitDriver copies its timeouts when it exists.
        /// </summary>
        private OelmaierDriverParameters m_DriverParameters;

        /// <summary>
        /// Fixed 512-byte buffers reused by every exchange, so one update has to finish before the
        /// next starts; reading also stops once the read buffer is full.
        /// </summary>
        private byte[] m_WriteBuffer;
        private byte[] m_ReadBuffer;
        private byte[] m_TmpBuffer;

        /// <summary>
        /// Used as they are when no parameters were loaded; they equal the defaults in
        /// OelmaierDriverParameters.
        /// </summary>
        private TimeSpan m_readtimeout = TimeSpan.FromMilliseconds(1500);
        private TimeSpan m_bytetimeout = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Consecutive failed updates per station address; a successful update resets the count to
        /// 0 and GetRelatedItems reads it.
        /// </summary>
        private Dictionary<int, int> m_CommErrorCounters = new Dictionary<int, int>();

        // ===============================================================================================

        public OelmaierUpdateDriver()
        {
            m_WriteBuffer = new byte[512];
            m_ReadBuffer = new byte[512];
            m_TmpBuffer = new byte[512];
        }

        // -----------------------------------------------------------------------------------------------

        /// <summary>
        /// CRC-Berechnung automatisch im SendAndReceive-Methode durchgeführt
        /// </summary>
        private short CalcCrc(byte[] buffer, int offset, int length)
        {
            // Adds the bytes into a short, which wraps on overflow in the default unchecked
            // context. For example, the bytes of "01H01a" sum to 363 = 0x016B.
            short crc = buffer[offset];
            for (int i = 1; i < length; i++)
                crc += buffer[offset + i];
            return crc;
        }

        // -----------------------------------------------------------------------------------------------
        public int SendAndReceive(OelmaierHWAddress hw_addr, Type itemType, byte[] buffer, int length)
        {
            return SendAndReceive(hw_addr, itemType, buffer, length, false, 0x00);
        }

        // -----------------------------------------------------------------------------------------------
        public int SendAndReceive(OelmaierHWAddress hw_addr, Type itemType, byte[] buffer, int length, bool tpg, byte tpgLetter)
        {
            // Each of the three attempts clears stale input, sends the telegram and waits up to
            // the read timeout for a first byte. A missing first byte logs a timeout and pauses
            // 500 ms, while a bad frame or checksum retries at once. The result is the reply
            // length, or 0 after three failures.
            for (int i = 0; i < 3; i++)
            {// 3 Anläufe wegen CRC
                m_ClientChannel.ClearInput();
                m_ClientChannel.Write(buffer, 0, length);
                int receivedLength = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 1, m_readtimeout);
                if (receivedLength == 1)
                {
                    int count = 1;
                    // Reads one byte at a time until a byte-timeout wait brings nothing or the
                    // buffer is full, so the reply's end is found by silence, not by the 0x03.
                    while (receivedLength > 0 && count < m_ReadBuffer.Length)
                    {
                        receivedLength = m_ClientChannel.ReadBlock(m_ReadBuffer, count, 1, m_bytetimeout);
                        count += receivedLength;
                    }
                    // The frame test and checksum below look at the reply in m_ReadBuffer; a reply
                    // whose framing is not 0x02...0x03 is retried like a checksum mismatch.
                    if (count > 5 && m_ReadBuffer[0] == 0x02 && m_ReadBuffer[count - 1] == 0x03)
                    {
                        // The expected layout is 0x02, data at bytes 1..count-6, four checksum
                        // characters from count-5, and 0x03 at count-1. For example, a 17-byte
                        // reply sums bytes 1..11 and compares the result with the text at bytes
                        // 12..15.
                        short crc = CalcCrc(m_ReadBuffer, 1, count - 6);
                        string crcstr = Encoding.ASCII.GetString(m_ReadBuffer, count - 5, 4);
                        // HexNumber parsing reads "FFFF" as -1, which matches a sum that wrapped
                        // negative. Non-hex text throws out of the retry loop into UpdateItem's
                        // catch.
                        short tmp = short.Parse(crcstr, System.Globalization.NumberStyles.HexNumber);
                        if (tmp != crc) continue; // wenn crc nicht passt wird versucht Nachricht neu zu empfangen
                    }
                    else continue;
                    return count;
                }
                else
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("SendAndReceive timeout"));
                    Thread.Sleep(500);
                }
            }
            return 0;
        }


        // -----------------------------------------------------------------------------------------------

        private int BuildReadTelegram(OelmaierHWAddress hwAddr, byte[] buffer)
        {
            // The telegram is 0x02, the station as two hex digits, 'H', the letter count as two
            // hex digits, the letters, the checksum of everything after 0x02 as four hex digits,
            // and 0x03. The method returns its length.
            int offset = 0;
            buffer[offset++] = 0x02;
            string sa = hwAddr.StationAddress.ToString("X2");
            buffer[offset++] = (byte)sa[0];
            buffer[offset++] = (byte)sa[1];
            buffer[offset++] = (byte)'H';
            // ermittle gleiche Ausrichtung und gleichen Befehl(nur lesend)
            int parambits = 0;
            int count = 0;
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                OelmaierHWAddress addr = m_RegisteredItems[i].CommVariable.CommunicationParameters as OelmaierHWAddress;
                if (addr.StationAddress == hwAddr.StationAddress)
                {
                    if ((parambits & 0x01 << (int)(addr.CustomParameter) - 97) == 0) count++;
                    parambits |= 0x01 << (int)(addr.CustomParameter) - 97;
                }
            }
            string tgcount = count.ToString("X2");
            buffer[offset++] = (byte)tgcount[0];
            buffer[offset++] = (byte)tgcount[1];
            // add custom parameters
            for (int i = 0; i < 0x1F; i++)
            {
                // Letters come out in bit order, so items asking for 'c' and 'a' produce "ac".
                if ((parambits & (0x01 << (int)i)) > 0)
                    buffer[offset++] = (byte)(97 + i);
            }

            //calculate data CRC
            short crc = CalcCrc(buffer, 1, offset - 1);
            // For station 1 with only 'a', bytes 1..6 are "01H01a", whose sum is 0x016B. That
            // gives the 11-byte telegram 0x02 "01H01a016B" 0x03.
            string crcstr = crc.ToString("X4");
            buffer[offset++] = (byte)crcstr[0];
            buffer[offset++] = (byte)crcstr[1];
            buffer[offset++] = (byte)crcstr[2];
            buffer[offset++] = (byte)crcstr[3];
            buffer[offset++] = 0x03;
            return offset;
        }

        private bool ParseReadAndUpdate(UpdaterItem itemToUpdate, byte[] buffer, int length)
        {
            bool success = false;
            OelmaierHWAddress itemAddress = itemToUpdate.CommVariable.CommunicationParameters as OelmaierHWAddress;
            success = true;
            // The data text starts at byte 6 and stops before the four checksum characters and the
            // 0x03; a 20-byte reply yields 9 characters. A reply under 11 bytes makes GetString
            // throw, and UpdateItem's catch reports it.
            int dataoffset = 6;
            string data = Encoding.ASCII.GetString(buffer, dataoffset, length - dataoffset - 5);
            // Every registered item at the same station is updated from this one reply, not only
            // itemToUpdate.
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                OelmaierHWAddress hwAddr = m_RegisteredItems[i].CommVariable.CommunicationParameters as OelmaierHWAddress;
                if (hwAddr.StationAddress == itemAddress.StationAddress)
                {
                    // A value is the letter followed by hex digits up to the next comma or the
                    // end. In "a1F4,b0A", 'a' gives "1F4" = 500 and 'b' gives "0A" = 10.
                    int stradr = data.IndexOf(hwAddr.CustomParameter);
                    if (stradr >= 0) // parameter contained in received string
                    {
                        int strend = data.IndexOf(',', stradr + 1);
                        if (strend < 0)
                            strend = data.Length;
                        string valuestr = data.Substring(stradr + 1, strend - stradr - 1);
                        try
                        {
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update single item: '" + m_RegisteredItems[i].CommVariable.Name + "', Address=" + hwAddr.ToString()));
                            // An unparsable value is skipped by the empty catch, so that item
                            // keeps its last value.
                            long value = long.Parse(valuestr, System.Globalization.NumberStyles.HexNumber);
                            m_RegisteredItems[i].CommVariable.SetInt64Value(ValueSelection.Runtime, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.Direct);
                        }
                        catch { }
                    }
                }
            }


            // True whenever the loop completes; failures of single items do not change it.
            return success;

        }

        /// <summary>
        /// MASTER-METHOD for sending the update request
        /// </summary>
        /// <param name="itemToUpdate"></param>
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            try
            {
                
                // Stays true unless a reply was both received and parsed.
                bool toBad = true;

                OelmaierHWAddress itemAddress = itemToUpdate.CommVariable.CommunicationParameters as OelmaierHWAddress;
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update item: '" + itemToUpdate.CommVariable.Name + "', Address=" + itemAddress.ToString()));

                int sendlen = BuildReadTelegram(itemAddress, m_WriteBuffer);
                if (sendlen > 1)
                {
                    // send and receive data
                    int receivelen = SendAndReceive(itemAddress, itemToUpdate.CommVariable.UnderlyingType, m_WriteBuffer, sendlen);
                    // A receivelen of 0 means all three attempts in SendAndReceive failed.
                    if ((receivelen > 0) && ParseReadAndUpdate(itemToUpdate, m_ReadBuffer, receivelen))
                    {
                        // ok
                        if (m_CommErrorCounters.ContainsKey(itemAddress.StationAddress))
                            m_CommErrorCounters[itemAddress.StationAddress] = 0;
                        toBad = false;
                    }
                }
                if (toBad)
                {
                    if (!m_CommErrorCounters.ContainsKey(itemAddress.StationAddress))
                        m_CommErrorCounters.Add(itemAddress.StationAddress, 0);
                    // Counts consecutive failures for the station; GetRelatedItems widens the
                    // group once the count exceeds 2.
                    m_CommErrorCounters[itemAddress.StationAddress]++;
                    // Blocks the calling thread for 10 s before reporting, so every failed update
                    // takes at least that long.
                    Thread.Sleep(10000);
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("*-*-* CommunicationError *-*-*"));
                    // Subscribers receive this driver and the item whose update failed.
                    if (m_CommunicationError != null)
                        m_CommunicationError(this, itemToUpdate);
                }
                else
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update ok"));
                }
                
            }
            catch (Exception e)
            {
                // Any exception, such as a short reply or an unparsable checksum, ends the update
                // here without counting a failure or raising OnCommunicationError.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("UpdateItem: Exception thrown '" + e.Message + "'"));
            }
        }

        private void ParseResponse(int receivedLength)
        {
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                CommunicationVariable item = m_RegisteredItems[i].CommVariable;
                OelmaierHWAddress itemHwAddress = (OelmaierHWAddress)item.CommunicationParameters;

            }
        }

        private bool CheckCRCAndParseResponse(byte[] buffer, int len)
        {
            byte crc = 0;
            for (int i = 0; i < len - 4; i++)
                crc ^= buffer[i];
            string crcstr = Encoding.ASCII.GetString(buffer, len - 4, 2);
            byte bcrc = byte.Parse(crcstr, System.Globalization.NumberStyles.HexNumber);
            if (crc == bcrc)
            {
                ParseResponse(len);
                return true;
            }
            else
                return false;
        }

        private int GetIntFromASCIIByteArray(byte[] buffer, int offset, int len)
        {
            int val = 0;
            try
            {
                string numberText = Encoding.ASCII.GetString(buffer, offset, len);
                val = XmlConvert.ToInt32(numberText);
            }
            catch
            { }
            return val;

        }

        // ===============================================================================================
        // IDataUpdatingDriver Interface

        public bool WriteItem(UpdaterItem item_to_write)
        {
            // Writing is not supported; every write reports failure.
            return false;
        }

        public void InitDriver(IDriverInitializationData init_data)
        {
            // Timeouts come from parameters created by LoadFromXML or SaveToXML. Without them the
            // 1500/500 ms defaults stay, and the error event is raised with a null item.
            if (m_DriverParameters != null)
            {
                m_readtimeout = TimeSpan.FromMilliseconds(m_DriverParameters.ReadTimeout);
                m_bytetimeout = TimeSpan.FromMilliseconds(m_DriverParameters.ByteTimeout);
            }
            else
            {// versuche erneut mit Default Parametern
                if (m_CommunicationError != null)
                    m_CommunicationError(this, null);
            }

            try
            {
                // A failure to open raises the error event with a null item instead of throwing.
                m_ClientChannel.Open();
            }
            catch (ClientDataUpdateChannelException)
            {
                if (m_CommunicationError != null)
                    m_CommunicationError(this, null);
            }

        }

        // -----------------------------------------------------------------------------------------------

        public System.Guid DriverGuid
        {
            get
            {
                return DriverGUID;
            }
        }

        // -----------------------------------------------------------------------------------------------

        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            // For UpdatingGroup, a station that has failed more than twice in a row contributes
            // all its registered items, followed by the item itself; otherwise the result is just
            // the item. Any other relation gives an empty array.
            ArrayList relatedItems = new ArrayList();
            OelmaierHWAddress adr = item.CommVariable.CommunicationParameters as OelmaierHWAddress;
            switch (relation)
            {
                case ItemRelation.UpdatingGroup:
                if ((m_CommErrorCounters.ContainsKey(adr.StationAddress)) && 
                    (m_CommErrorCounters[adr.StationAddress] > 2))
                 {//du bist ausgefallen nimm alle Mitglieder der Ausrichtung auf die Liste
                    for (int i = 0; i < m_RegisteredItems.Count; i++)
                    {
                        UpdaterItem ui = m_RegisteredItems[i];
                        OelmaierHWAddress adr2 = ui.CommVariable.CommunicationParameters as OelmaierHWAddress;
                        if (adr2 != null && adr.StationAddress == adr2.StationAddress)
                            relatedItems.Add(ui);
                    }
                 }
                relatedItems.Add(item);
                
                break;
               
            }

            UpdaterItem[] returnValue = new UpdaterItem[relatedItems.Count];
            relatedItems.CopyTo(returnValue);
            return returnValue;
        }

        // -----------------------------------------------------------------------------------------------

        public void RegisterData(UpdaterItemsList items_list)
        {
            // Must happen before UpdateItem, which scans this list for every telegram.
            m_RegisteredItems = items_list;
        }

        // -----------------------------------------------------------------------------------------------

        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            // No special functions exist; callers always get null back.
            out_params = null;
        }

        // -----------------------------------------------------------------------------------------------

        public void StopDriver()
        {
            // Closes the channel only if one was assigned.
            if (m_ClientChannel != null)
            {
                m_ClientChannel.Close();
            }
        }

        // -----------------------------------------------------------------------------------------------

        private CommunicationErrorDelegate m_CommunicationError;
        public event CommunicationErrorDelegate OnCommunicationError
        {
            add
            {
                // Locking serializes concurrent subscribe and unsubscribe calls on the delegate
                // field.
                lock (this)
                {
                    m_CommunicationError += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_CommunicationError -= value;
                }
            }
        }

        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            // A null variable is ignored. New addresses start with every field at its type
            // default, unlike loaded ones, which default to station 1 and 'a'.
            if ((variable != null))
                variable.CommunicationParameters = new OelmaierHWAddress();
        }

        // -----------------------------------------------------------------------------------------------

        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }

            set
            {
                // A null value also fails the type test and throws.
                if (!(value is IClientDataUpdateChannel)) throw new ArgumentException("Striker driver: Channel must implement IClientDataUpdateChannel");
                m_ClientChannel = value as IClientDataUpdateChannel;

            }
        }

        // -----------------------------------------------------------------------------------------------

        public IDriverParameters DriverParameters
        {
            get
            {
                return null;
            }

            set
            {
            }
        }
        // -----------------------------------------------------------------------------------------------

        public string DriverDescription
        {
            get
            {
                return "Oelmaier PAC inverters";
            }
        }
        // -----------------------------------------------------------------------------------------------

        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Only this one channel type is accepted.
            if (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"))
                return true;

            return false;
        }
        // -----------------------------------------------------------------------------------------------

        public void LoadFromXML(XmlReader reader)
        {
            // Each load starts from fresh 1500/500 ms defaults, so elements that are missing,
            // empty or not integers keep them.
            m_DriverParameters = new OelmaierDriverParameters();

            if (m_DriverParameters != null)
                while (Auxiliary.ReadAndMoveToContent(reader))
                {
                    if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                    {
                        switch (reader.LocalName)
                        {
                            case OelmaierDriverXmlSerializationConstants.ReadTimeoutXml:
                                try
                                {
                                    m_DriverParameters.ReadTimeout = XmlConvert.ToInt32(reader.ReadString());
                                }
                                catch { }
                                break;
                            case OelmaierDriverXmlSerializationConstants.ByteTimeoutXml:
                                try
                                {
                                    m_DriverParameters.ByteTimeout = XmlConvert.ToInt32(reader.ReadString());
                                }
                                catch { }
                                break;
                        }
                    }
                    // Stops at the DriverParams end tag so the caller's reader position stays
                    // correct.
                    if (reader.LocalName == OelmaierDriverXmlSerializationConstants.ConfigurationTag && reader.NodeType == XmlNodeType.EndElement)
                    {
                        //no need to read through the entire driver configuration
                        return;
                    }
                }
        }

        // -----------------------------------------------------------------------------------------------

        public void SaveToXML(XmlWriter writer)
        {
            // Saving before anything was loaded creates default parameters, which a later
            // InitDriver then uses.
            if (m_DriverParameters == null) m_DriverParameters = new OelmaierDriverParameters();
            writer.WriteElementString(OelmaierDriverXmlSerializationConstants.ReadTimeoutXml, XmlConvert.ToString(m_DriverParameters.ReadTimeout));
            writer.WriteElementString(OelmaierDriverXmlSerializationConstants.ByteTimeoutXml, XmlConvert.ToString(m_DriverParameters.ByteTimeout));
        }

        // -----------------------------------------------------------------------------------------------

        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            // The address reads its own elements up to the CommParams end tag; the result replaces
            // any parameters the variable already had.
            OelmaierHWAddress addr = new OelmaierHWAddress();
            addr.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = addr;
        }

    }


    // ===============================================================================================
}
