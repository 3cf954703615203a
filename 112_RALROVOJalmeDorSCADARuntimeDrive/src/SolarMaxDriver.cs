/*
 * Drives inverters over a client data channel with an ASCII framed protocol, where each frame is
 * '{' + "source;destination;length" in hex + '|' + "port:data" + '|' + a four-digit hex checksum +
 * '}' (0x7D). In active mode UpdateItem collects the due keys of one inverter address, sends them
 * in one or more "64" request frames from source 0xFB, gathers each reply's data part through
 * CheckResponseAndExtractData into m_ResponseDataStringBuilder, and ParseReceivedData turns the
 * hex values into variable updates. In passive mode UpdateItem only listens to bus traffic for
 * about five seconds, resynchronising on the 0x7D byte and parsing any inverter reply it sees.
 * WriteItem sends "C8" set frames, writing the PLR, RPR and COS keys as one group with set-up
 * frames around them. The read and write buffers and the three StringBuilders are reused by every
 * call, so the methods assume one call at a time, and RegisterData and AssociatedChannel must be
 * set before any update or write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SolarMax
{
    /// <summary>
    /// Implements the client-updates driver contract on top of the synchronous request, listen and
    /// write methods below.
    /// </summary>
    public class SolarMaxDriver : IClientUpdatesDriver
    {
        /// <summary>
        /// Nothing to cancel, because the async members below finish their work before they return.
        /// </summary>
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs UpdateItem on the calling thread and hands back a task that has already completed;
        /// WriteItemAsync does the same with the result of WriteItem.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new SolarMaxDriverParams();
        public string DefaultName => "solarMaxDriver";
        /// <summary>
        /// Persistence goes through the legacy XML adapter, which delegates to LoadFromXML on read
        /// and SaveToXML on write.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        #region Constants

        /// <summary>
        /// Returned by both TypeId and DriverGuid.
        /// </summary>
        public static readonly Guid DriverGUID
            = new Guid("b5305c86-1d46-4334-9c1b-9f22f6e14585");

        /// <summary>
        /// Framing overhead counted in the length field: '{' 1 + "FB;dd;LL" 8 + '|' 1 + "64:" 3 +
        /// '|' 1 + checksum 4 + '}' 1 = 19, so the length field equals the whole frame length; for
        /// example 11 data characters give 30, sent as "1E".
        /// </summary>
        const int FrameLengthWithoutData = 19;
        const int MaxDataPartLengthWithoutPort = 234;
        /// <summary>
        /// Splitting a frame body on these characters with empty entries removed yields header,
        /// port, data and checksum (4 parts), or header, data and checksum (3 parts) when the frame
        /// has no "port:" prefix; ';' is not a delimiter, so the header stays in one piece.
        /// </summary>
        static readonly char[] m_FrameDelimiters = new char[] { '{', '|', '}', ')', ':' };
        /// <summary>
        /// Keys that WriteItem does not write alone but as a group together with the set-up frames.
        /// </summary>
        static readonly String[] PQ_Parameters = new String[] { "PLR", "RPR", "COS" };

        #endregion // Constants


        #region Construction

        /// <summary>
        /// Parameters start at their type's defaults; LoadFromXML replaces them with its own
        /// defaults and any stored values.
        /// </summary>
        public SolarMaxDriver()
        {
            m_DriverParameters = new SolarMaxDriverParams();
            // A request frame carries at most 235 data characters plus 19 framing characters, so
            // it fits in 512 bytes.
            m_WriteBuffer = new Byte[512];
            // ReceiveSplittedResponse appends several reads into this buffer, and the passive
            // listener reads the 9-byte header and the rest of the frame into it.
            m_ReadBuffer = new Byte[2048];
        }

        #endregion // Construction


        #region Write

        /// <summary>
        /// Returns true only when the write is believed done. A key outside PQ_Parameters is sent
        /// as one "C8" frame, and success needs a checked reply whose data contains "Ok". A key
        /// inside the group is merged with the stored values of its sibling keys on the same
        /// inverter, and a fixed sequence of frames is sent without reading any reply.
        /// </summary>
        public Boolean WriteItem(UpdaterItem itemToWrite)
        {
            try
            {
                SolarMaxAddress address = itemToWrite.CommVariable.CommunicationParameters as SolarMaxAddress;
                RuntimeValueAttributes attr;
                // Takes the current value converted to communication raw units; the (int) casts
                // below truncate toward zero, so 12.9 is sent as 12.
                Double dValue = itemToWrite.CommVariable.GetDouble(ValueSelection.Current, out attr, ValueTransformation.SCADARawToCommunicationRaw);

                if (m_ClientChannel.PortMonitorActive)
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Write: Name = {0} Value = {1}",
                        itemToWrite.CommVariable.Name, dValue)));

                // Exact, case-sensitive match against the three group keys.
                Boolean isPQparameter = false;
                for (int i = 0; i < PQ_Parameters.Length; ++i)
                    if (PQ_Parameters[i] == address.Key)
                        isPQparameter = true;

                if (!isPQparameter)
                {
                    // Cleared first because CheckResponseAndExtractData appends to this builder
                    // rather than replacing it.
                    m_ResponseDataStringBuilder.Remove(0, m_ResponseDataStringBuilder.Length);
                    // The value is sent as unpadded uppercase hex, for example 1500 as "5DC"; a
                    // negative int is sent as its 32-bit two's complement, for example -1 as
                    // "FFFFFFFF".
                    WriteRequest(address.Key, (int)dValue, address.Address);
                    int responseLength = ReceiveSplittedResponse();
                    if (CheckResponseAndExtractData(responseLength, address.Address))
                    {
                        // "Ok" may appear anywhere in the accumulated data part.
                        if (m_ResponseDataStringBuilder.ToString().Contains("Ok"))
                        {
                            return true;
                        }
                    }

                    // The failure message and the error event are both inside the port-monitor
                    // branch, so with monitoring off a failed write just returns false.
                    if (m_ClientChannel.PortMonitorActive)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Write of variable '" + itemToWrite.CommVariable.Name + "' failed."));
                        if (OnCommunicationError != null)
                            OnCommunicationError(this, itemToWrite);
                    }
                    return false;
                }

                // Holds the address every frame below is sent to; the three values start at 0 and
                // are filled from the registered variables.
                Byte sourceAddress = address.Address;
                Double RPR = 0;
                Double COS = 0;
                Double PLR = 0;

                // With the broadcast option the whole group goes to address 255, while the sibling
                // lookups below still use the item's own inverter address.
                if (m_DriverParameters.WritePQLimitWithBroadcast)
                    sourceAddress = 255;

                // Writing a key whose group is disabled is refused before any frame is sent, and
                // no error event is raised.
                if (!m_DriverParameters.WriteActivePower)
                    if (address.Key == "PLR")
                        return false;

                if (!m_DriverParameters.WriteReactivePower)
                    if (address.Key == "RPR" || address.Key == "COS")
                        return false;

                // The unchanged members of the group come from the Default value of the first
                // registered variable with the same address and key; if either RPR or COS is not
                // registered, nothing is sent.
                if (m_DriverParameters.WriteReactivePower)
                {
                    if (!GetValueOfKey(address.Address, "RPR", out RPR))
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("WriteItem: Cannot find 'Reactive power' variable (RPR) for address {0}",
                                sourceAddress)));
                        if (OnCommunicationError != null)
                            OnCommunicationError(this, itemToWrite);
                        return false;
                    }
                    if (!GetValueOfKey(address.Address, "COS", out COS))
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("WriteItem: Cannot find 'Power factor' (COS) for address {0}",
                                sourceAddress)));
                        if (OnCommunicationError != null)
                            OnCommunicationError(this, itemToWrite);
                        return false;
                    }
                }

                // PLR is needed only when active power writing is enabled, so with that option off
                // PLR stays 0 and is never sent.
                if (m_DriverParameters.WriteActivePower)
                {
                    if (!GetValueOfKey(address.Address, "PLR", out PLR))
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("WriteItem: Cannot find 'Power limit' variable (PLR) for address {0}",
                                sourceAddress)));
                        if (OnCommunicationError != null)
                            OnCommunicationError(this, itemToWrite);
                        return false;
                    }
                }

                // Only the value being written replaces its stored counterpart; the other group
                // members keep their stored values.
                switch (address.Key)
                {
                    case "RPR":
                        RPR = dValue;
                        break;
                    case "COS":
                        COS = dValue;
                        break;
                    case "PLR":
                        PLR = dValue;
                        break;
                }

                // Encoding for the device: RPR is offset by +100, the inverse of the -100 in
                // ParseReceivedData, so -20 is sent as 80 ("50"); COS is scaled to 1000 + COS *
                // 1000, so 0.95 becomes 1950 ("79E") and -0.9 becomes 100 ("64").
                RPR += 100;
                COS = 1000 + COS * 1000;

                // The sequence is PSF=C8 (200) and PSR=64 (100), then the enabled values, then
                // PLF=0; each WriteRequest waits 200 ms first, and no reply is read, so true only
                // means all frames were written.
                WriteRequest("PSF", 200, sourceAddress);
                WriteRequest("PSR", 100, sourceAddress);
                if (m_DriverParameters.WriteActivePower)
                    WriteRequest("PLR", (int)PLR, sourceAddress);
                if (m_DriverParameters.WriteReactivePower)
                {
                    WriteRequest("RPR", (int)RPR, sourceAddress);
                    WriteRequest("COS", (int)COS, sourceAddress);
                }
                WriteRequest("PLF", 0, sourceAddress);

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed channel write or parameters that are not a
                // SolarMaxAddress, is logged and raised as an error for the item, and the write
                // reports false.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("WriteItem exception: Write called on '{0}'. {1}.",
                    itemToWrite.CommVariable.Name, ex.Message)));
                if (OnCommunicationError != null)
                    OnCommunicationError(this, itemToWrite);
            }
            return false;
        }

        /// <summary>
        /// Linear search of the registered items; the first item with the same address and key
        /// wins, and value stays 0 when none is found.
        /// </summary>
        Boolean GetValueOfKey(Byte inverterAddress, String key, out Double value)
        {
            value = 0;

            for (int i = 0; i < m_RegisteredItems.Count; ++i)
            {
                SolarMaxAddress address = m_RegisteredItems[i].CommVariable.CommunicationParameters as SolarMaxAddress;
                if ((address.Address == inverterAddress) && (address.Key == key))
                {
                    RuntimeValueAttributes attr;
                    value = m_RegisteredItems[i].CommVariable.GetDouble(ValueSelection.Default, out attr, ValueTransformation.SCADARawToCommunicationRaw);
                    return true;
                }
            }

            return false;
        }

        #endregion // Write


        #region Update

        /// <summary>
        /// Maps ASCII '0'..'9' (48..57) to 0..9 and uppercase 'A'..'F' (65..70) to 10..15;
        /// lowercase hex digits are not mapped.
        /// </summary>
        Byte HexToValue(Byte charValue)
        {
            if (charValue >= 48 && charValue <= 57)
                return (Byte)(charValue - 48);		// 0 - 9
            if (charValue >= 65 && charValue <= 70)
                return (Byte)(charValue - 65 + 10);	// A - F
                // we should not hit this line although to be sure we return charValue
            return charValue;
        }

        /// <summary>
        /// Combines the two hex characters at offset and offset + 1 of m_ReadBuffer into one byte;
        /// for example "2A" gives 2 * 16 + 10 = 42.
        /// </summary>
        Byte TwoBytesInASCIIToValue(Byte[] buffer, int offset)
        {
            return (Byte)(HexToValue(m_ReadBuffer[offset]) * 16 + HexToValue(m_ReadBuffer[offset + 1]));
        }

        /// <summary>
        /// Listens to traffic between other masters and the inverters for about five seconds per
        /// call. Once aligned on a '}' byte, each pass reads a 9-byte header "{SS;DD;LL", takes the
        /// total frame length from LL at offset 7, reads the rest, and then either tracks a request
        /// (source 250..255) or checks and parses a reply (source 1..249).
        /// </summary>
        private void PassiveModeUpdate()
        {

            // The five-second budget is measured from here and is checked after each frame, so a
            // call can overrun by the read timeouts of its last frame, up to 3 s for the header
            // and 3 s for the body.
            DateTime timeMarkStartUpdate = DateTime.UtcNow;

            do
            {
                // watchdog timer
                TimeSpan noUpdateForMinutes = DateTime.UtcNow - m_LastPassiveCommStamp;
                // m_LastPassiveCommStamp advances only after a reply passes the checks, so ten
                // minutes without one closes the channel; UpdateItem reopens it on its next call
                // because Opened is then false.
                if (noUpdateForMinutes.TotalMinutes > 10)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("PassiveModeUpdate: Channel watchdog. No successfully update in last 10 minutes - calling Close().")));
                    m_ClientChannel.Close();
                    System.Threading.Thread.Sleep(2000);
                    m_LastPassiveCommStamp = DateTime.UtcNow;
                    return;
                }

                // STEP 1: READ START ANSWER
                if (!m_BusScanSynced)
                {
                    // Reads one byte at a time with a 10 ms timeout until a '}' ends some frame,
                    // so that the next byte read should be the '{' of the following frame.
                    do
                    {
                        m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 1, TimeSpan.FromMilliseconds(10));
                        DateTime curTime = DateTime.UtcNow;
                        TimeSpan span = curTime.Subtract(timeMarkStartUpdate);
                        // we need loop time limitation here, because if start answer is never found then we are stuck in the loop
                        if (span.TotalSeconds > 5)
                            return;
                    }
                    while (m_ReadBuffer[0] != 0x7d);
                    // Syncing uses up this pass; the header is read on the next loop iteration or
                    // the next call.
                    m_BusScanSynced = true;
                }
                // ... {  if start answer byte has been already found in previous loop
                // ... {  then we're reading fixed length header
                else
                {
                    // Offsets in the header: 0 '{', 1-2 source, 3 ';', 4-5 destination, 6 ';', 7-8
                    // total frame length.
                    int totalReadBytes = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 9, TimeSpan.FromMilliseconds(3000));
                    if (totalReadBytes != 9)
                    {
                        if (m_ClientChannel.PortMonitorActive)
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("PassiveMode: Cannot receive header. Timeout."));
                        // A partial header means the stream is misaligned, so the next pass
                        // searches for '}' again; zero bytes only means a quiet bus, and alignment
                        // is kept.
                        if (totalReadBytes > 0)
                            m_BusScanSynced = false;
                        return;
                    }

                    // STEP 2: READ REST OF FRAME
                    // ... {  read the rest of response frame based on message length

                    Byte frameLength = TwoBytesInASCIIToValue(m_ReadBuffer, 7);
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("PassiveMode: Receiving response with expected length {0}.", frameLength)));
                    // For example LL = "2A" gives 42, so 33 more bytes are read after the 9 header
                    // bytes into the same buffer.
                    totalReadBytes += m_ClientChannel.ReadBlock(m_ReadBuffer, 9, frameLength - 9, TimeSpan.FromMilliseconds(3000));
                    if (totalReadBytes != 0)
                    {
                        Byte sourceAddress = TwoBytesInASCIIToValue(m_ReadBuffer, 1);
                        Byte destinationAddress = TwoBytesInASCIIToValue(m_ReadBuffer, 4);

                        // A request from a master: if the previously seen request's destination
                        // has not replied in the meantime, every registered item of that address
                        // gets an error event, and this request's destination becomes the pending
                        // one.
                        if ((sourceAddress >= 250) && (sourceAddress <= 255))              // broadcast message
                        {
                            if (m_LastRequestDestinationAddress != 0)
                            {
                                for (int i = 0; i < m_RegisteredItems.Count; ++i)
                                {
                                    SolarMaxAddress address = m_RegisteredItems[i].CommVariable.CommunicationParameters as SolarMaxAddress;

                                    if (address.Address == m_LastRequestDestinationAddress)
                                        if (OnCommunicationError != null)
                                            OnCommunicationError(this, m_RegisteredItems[i]);
                                }
                            }
                            m_LastRequestDestinationAddress = destinationAddress;
                        }
                        // A reply from an inverter clears the pending request when it comes from
                        // that request's destination.
                        if ((sourceAddress < 250) && (sourceAddress >= 1))		// regular message
                        {
                            if (m_LastRequestDestinationAddress == sourceAddress)
                                m_LastRequestDestinationAddress = 0;

                            if (m_ClientChannel.PortMonitorActive)
                                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("PassiveMode: Parsing response with source address {0}.", sourceAddress)));

                            m_ResponseDataStringBuilder.Remove(0, m_ResponseDataStringBuilder.Length);
                            // The frame's own source is passed as the expected address, so the
                            // check comes down to framing, checksum and a destination of 250..255;
                            // on failure the next pass searches for '}' again.
                            if (!CheckResponseAndExtractData(totalReadBytes, sourceAddress))
                                m_BusScanSynced = false;
                            else
                            {
                                m_LastPassiveCommStamp = DateTime.UtcNow;
                                // Only items whose address matches this reply's source are
                                // updated.
                                ParseReceivedData(m_ResponseDataStringBuilder.ToString(), sourceAddress);
                            }
                        }
                        else		// unknown frame
                        {
                            if (m_ClientChannel.PortMonitorActive)
                                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("PassiveMode: Unknown frame. Source address has incorrect value {0}.", sourceAddress)));
                        }

                    }
                    // ... }
                    else
                        m_BusScanSynced = false;
                }


                DateTime curTime2 = DateTime.UtcNow;
                TimeSpan span2 = curTime2.Subtract(timeMarkStartUpdate);
                if (span2.TotalSeconds > 5)
                    break;
            }
            while (true);
        }

        /// <summary>
        /// Reopens a closed channel first and gives up for this call if opening throws. In passive
        /// mode the item itself is ignored and one listening round runs. In active mode every due
        /// key of the item's inverter is requested, so one call can refresh many variables, and an
        /// error on any segment ends the call with no values parsed.
        /// </summary>
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            try
            {
                // Reconnect the closed communication channel AUTOMATIC
                if (!m_ClientChannel.Opened)
                {
                    try
                    {
                        m_ClientChannel.Open();
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel reopened.")));
                    }
                    catch (ClientDataUpdateChannelException ex)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel open error. {0}.", ex.Message)));
                        return;
                    }
                }

                // Exceptions from the listening round are only logged, with no error event,
                // because no single item is being read.
                if (m_DriverParameters.PassiveMode)
                {
                    if (m_ClientChannel.PortMonitorActive)
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("UpdateItem: Passive Update mode"));
                    try
                    {
                        PassiveModeUpdate();
                    }
                    catch (Exception ex)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("PassiveUpdateMode: Exception. {0}", ex.Message)));
                    }
                    return;
                }

                // The parameters must be a SolarMaxAddress; any other type leads to an exception
                // here, which the outer catch reports as an error for the item.
                SolarMaxAddress address = itemToUpdate.CommVariable.CommunicationParameters as SolarMaxAddress;

                /******************
                *    REQUEST
                ********************/

                // checks requests buffer (if there is something to request)
                //  builds request
                //  sends request to dedicated destination
                //  parses response in ParseReceivedData()
                BuildRequestDataPart(address.Address);
                RuntimeValueAttributes attr;
                // When nothing is due, the item's current value is written back unchanged with its
                // own attributes, and no frame is sent.
                if (m_DataPartStringBuilder.Length == 0)
                {
                    Object oValue = itemToUpdate.CommVariable.GetValue(ValueSelection.Default, out attr, ValueTransformation.NoTransformation);
                    itemToUpdate.CommVariable.SetValue(ValueSelection.Default, oValue, attr, ValueTransformation.NoTransformation);
                    System.Threading.Thread.Sleep(50);		// test delay for inverters communication
                    return;
                }

                String dataPart = m_DataPartStringBuilder.ToString();
                int lastIndex = 0;
                int dataPartIndex = 0;

                m_ResponseDataStringBuilder.Remove(0, m_ResponseDataStringBuilder.Length);

                do			// loop for case dataPart.Length > 250
                {
                    // Each segment takes a window of at most 236 characters and is cut at the last
                    // ';' inside it; the data part always ends in ';' because BuildRequestDataPart
                    // appends one after each key.
                    Int32 length = Math.Min(236, dataPart.Length - dataPartIndex);
                    // Searches backward from the last character of the window; for "KDY;KYR;PAC;"
                    // (12 characters) the window is 0..11 and lastIndex is 11.
                    lastIndex = dataPart.LastIndexOf(';', dataPartIndex + length - 1, length);

                    // for regular packets are not starting with semicolon so we dont have to check it
                    // for repeates we need to check if first char is ';'
                    if (dataPart[dataPartIndex] == ';')
                        dataPartIndex++;
                    // Continuing the example: 19 + 11 - 0 = 30, and messageData is "KDY;KYR;PAC";
                    // the window limit keeps this at 254 or less, so it always fits in two hex
                    // digits.
                    Int32 totalSegmentLength = FrameLengthWithoutData + lastIndex - dataPartIndex;
                    String messageData = dataPart.Substring(dataPartIndex, lastIndex - dataPartIndex);

                    m_RequestStringBuilder.Remove(0, m_RequestStringBuilder.Length);
                    // Produces "{FB;05;1E|64:KDY;KYR;PAC|" for destination 5; "64" is the port
                    // used for read requests, while WriteRequest uses "C8".
                    m_RequestStringBuilder.AppendFormat("{{{0:X2};{1:X2};{2:X2}|64:{3}|",
                                                        0xFB,			            // source address 0xFB
                                                        address.Address,			// destination address
                                                        totalSegmentLength,			// length
                                                        messageData		            // data
                                                        );
                    // The checksum is the 16-bit sum of the character codes from just after '{' up
                    // to and including the '|' before the checksum; it wraps modulo 65536 in the
                    // default unchecked context, and CheckResponseAndExtractData sums the reply
                    // over the same range.
                    UInt16 crc = 0;
                    for (int i = 1; i < m_RequestStringBuilder.Length; i++)
                        crc += m_RequestStringBuilder[i];
                    m_RequestStringBuilder.AppendFormat("{0:X4}", crc);				// CRC
                    // 0x7D is '}', the byte ReceiveSplittedResponse waits for.
                    m_RequestStringBuilder.Append((Char)0x7d);

                    // The next segment starts at the ';' just used; the check above skips it, so
                    // the next segment's data does not begin with ';'.
                    dataPartIndex = lastIndex;

                    String dataString = m_RequestStringBuilder.ToString();
                    Int32 writeBufferLength = Encoding.ASCII.GetBytes(dataString, 0, dataString.Length, m_WriteBuffer, 0);

                    // Drops leftover input so that the bytes read next belong to this request.
                    m_ClientChannel.ClearInput();
                    m_ClientChannel.Write(m_WriteBuffer, 0, writeBufferLength);

                    // CheckResponseAndExtractData appends each segment's reply data to
                    // m_ResponseDataStringBuilder, so after the loop it holds the data of all
                    // segments in order.
                    int responseLength = ReceiveSplittedResponse();
                    if (responseLength == 0)		// no response 
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Receive timeout or no ETX in response."));
                        if (OnCommunicationError != null)
                            OnCommunicationError(this, itemToUpdate);
                        return;
                    }

                    if (!CheckResponseAndExtractData(responseLength, address.Address))	// broken response 
                    {
                        if (OnCommunicationError != null)
                            OnCommunicationError(this, itemToUpdate);
                        return;
                    }

                    // loop ends when full response is received and real data part index == data part lenght
                }
                while ((lastIndex) < (dataPart.Length - 1));

                /****************
                *    PARSER
                ****************/
                ParseReceivedData(m_ResponseDataStringBuilder.ToString(), address.Address);
            }
            catch
            {
                // Any exception in the active path is logged and raised as an error for this item;
                // the exception text itself is not logged.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Exception: Update called on '{0}'",
                    itemToUpdate.CommVariable.Name)));
                if (OnCommunicationError != null)
                    OnCommunicationError(this, itemToUpdate);
            }
        }

        /// <summary>
        /// Sends one "C8" frame without reading a reply, for example "{FB;05;19|C8:PLR=64|xxxx}"
        /// for PLR = 100, where 6 data characters + 19 = 25 = "19".
        /// </summary>
        void WriteRequest(String key, int value, byte address)
        {
            // The value is formatted in uppercase hex without padding or sign.
            String messageData = String.Format("{0}={1:X}", key, value);

            m_RequestStringBuilder.Remove(0, m_RequestStringBuilder.Length);
            m_RequestStringBuilder.AppendFormat("{{{0:X2};{1:X2};{2:X2}|C8:{3}|",
                                                0xFB,			            // source address 0xFB
                                                address,			        // destination address
                                                messageData.Length + FrameLengthWithoutData,			// length
                                                messageData		            // data
                                                );
            UInt16 crc = 0;
            for (int i = 1; i < m_RequestStringBuilder.Length; i++)
                crc += m_RequestStringBuilder[i];
            m_RequestStringBuilder.AppendFormat("{0:X4}", crc);				// CRC
            m_RequestStringBuilder.Append((Char)0x7d);

            String dataString = m_RequestStringBuilder.ToString();
            Int32 writeBufferLength = Encoding.ASCII.GetBytes(dataString, 0, dataString.Length, m_WriteBuffer, 0);
            // Every frame is preceded by a 200 ms pause, so the six-frame group write in WriteItem
            // takes at least 1.2 s.
            System.Threading.Thread.Sleep(200);		// test delay for inverters communication
            m_ClientChannel.Write(m_WriteBuffer, 0, writeBufferLength);
        }

        /// <summary>
        /// Updates every registered item of the given address from text of the form
        /// "KEY=HEX;KEY=HEX;". The value runs from just after the key and one separator character
        /// to the next ';', is parsed as hex, and is stored as NowAndGood after conversion to SCADA
        /// raw units; for example "KDY=1F4;" gives 500.
        /// </summary>
        void ParseReceivedData(String responseData, Byte address)
        {
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                SolarMaxAddress itemAddress = m_RegisteredItems[i].CommVariable.CommunicationParameters as SolarMaxAddress;

                // Items with bit 0 of CommunicationBlock set are never parsed here, and
                // BuildRequestDataPart never requests them either.
                if (((Int32)m_RegisteredItems[i].CommVariable.CommunicationBlock & 0x01) == 1)	// skip ReadBlock 
                {
                    if (m_ClientChannel.PortMonitorActive)
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                                                        String.Format("DataParser: Variable {0}.{1}.'{2}' skipped.(ReadBlock)",
                                                                        m_RegisteredItems[i].CommVariable.Name, itemAddress.Address, itemAddress.Key))
                                                                    );
                }
                else if (itemAddress.Address == address)
                {
                    // Plain substring search, so the first occurrence of the key text anywhere in
                    // the response is used.
                    Int32 keyPositionInResponse = responseData.IndexOf(itemAddress.Key);
                    if (keyPositionInResponse == -1)
                    {
                        if (m_ClientChannel.PortMonitorActive)
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                                                            String.Format("DataParser: Cannot find value of '{0}' in response.",
                                                                            itemAddress.Key))
                                                                        );
                        // setting variable to bad if it can not be read
                        if (!m_DriverParameters.PassiveMode)
                        {
                            // In active mode a requested key missing from the reply keeps its
                            // value but is stamped bad; in passive mode a missing key leaves the
                            // variable untouched.
                            RuntimeValueAttributes attr1;
                            Object oValue = m_RegisteredItems[i].CommVariable.GetValue(ValueSelection.Default, out attr1, ValueTransformation.NoTransformation);
                            m_RegisteredItems[i].CommVariable.SetValue(
                                    ValueSelection.Default,
                                    oValue,
                                    RuntimeValueAttributes.NowAndBad,
                                    ValueTransformation.NoTransformation
                                    );
                            // The restart time passed here is now + 30 s + PenaltyBase;
                            // BuildRequestDataPart skips items whose PenaltyRestart is still in
                            // the future.
                            m_RegisteredItems[i].SetPenalties(m_RegisteredItems[i].PenaltyBase, DateTime.UtcNow + TimeSpan.FromSeconds(30) + m_RegisteredItems[i].PenaltyBase, true);
                        }
                    }
                    else
                    {
                        // searching for length of parsed value
                        Int32 start = keyPositionInResponse + itemAddress.Key.Length + 1;
                        // CheckResponseAndExtractData guarantees that the response text ends with
                        // ';', so a key that was found always has an end delimiter.
                        Int32 end = responseData.IndexOf(';', start);   //  12,7
                        String valueString = responseData.Substring(start, end - start);
                        Int64 value = 0;

                        try
                        {
                            // For SYS only the text before the last comma is kept, for example
                            // "4,0" becomes "4", and the comma index below is not applied.
                            if (itemAddress.Key == "SYS")	// odrzny bit je odkryty, dostali sme 7 vo vysledku 7,10240000,500,1,1 a teraz mame odstranit posledne vysledky za poslednou ciarkou
                            {
                                Char a = ',';
                                Int32 index = valueString.LastIndexOf(a);
                                if (index > 0)
                                    valueString = valueString.Substring(0, index);
                            }
                            else
                            // if response contains comma separated values item address contains key index (i.e. 'PAC' = 2 => PAC.0/PAC.1/PAC.2...PAC.n)
                            // if key has no comma separated values (resp. key was searched with coma) key index is 0 (i.e. KHR = 'KHR.0')
                            // if comma is in making respose more values answer is splited with comma
                            if (valueString.IndexOf(',') != -1)
                            {
                                // CommaIndex picks one element, for example "12,7" with index 1
                                // gives "7"; an index past the end leaves the commas in, so the
                                // hex parse below fails and the item takes the bad-value path.
                                String[] wordsArray = valueString.Split(',');
                                if (itemAddress.CommaIndex < wordsArray.Length)
                                    valueString = wordsArray[itemAddress.CommaIndex];
                            }
                            // For example "50" gives 80, which for RPR becomes -20 on the next
                            // line, undoing the +100 offset used by WriteItem.
                            value = Convert.ToInt64(valueString, 16);		// cause response uses hexadecimal numbers
                            if (itemAddress.Key == "RPR")		// RPR values starts down below 0
                                value = value - 100;
                        }
                        catch
                        {
                            if (m_ClientChannel.PortMonitorActive)
                                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                    String.Format("DataParser: Cannot parse value of '{0}' in response: {1}",
                                    itemAddress.Key, valueString))
                                    );
                            // setting variable to bad if it can not be read
                            if (!m_DriverParameters.PassiveMode)
                            {
                                RuntimeValueAttributes attr2;
                                Object oValue = m_RegisteredItems[i].CommVariable.GetValue(ValueSelection.Default, out attr2, ValueTransformation.NoTransformation);
                                m_RegisteredItems[i].CommVariable.SetValue(
                                        ValueSelection.Default,
                                        oValue,
                                        RuntimeValueAttributes.NowAndBad,
                                        ValueTransformation.NoTransformation
                                        );
                                m_RegisteredItems[i].SetPenalties(m_RegisteredItems[i].PenaltyBase, DateTime.UtcNow + TimeSpan.FromSeconds(30) + m_RegisteredItems[i].PenaltyBase, true);
                            }
                            // Skips the success log and the update for this item; the other items
                            // are still parsed.
                            continue;
                        }
                        if (m_ClientChannel.PortMonitorActive)
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                                                            String.Format("'{0}' = 0x{1} = {2}",
                                                                            itemAddress.Key, valueString, value))
                                                                        );

                        // update of variable
                        m_RegisteredItems[i].CommVariable.SetInt64Value(
                                ValueSelection.Default,
                                value,
                                RuntimeValueAttributes.NowAndGood,
                                ValueTransformation.CommunicationRawToSCADARaw
                                );
                    }
                }
            }
        }

        /// <summary>
        /// checks items in itemsList by their priorities and add requested items to the request in priority cycle
        /// </summary>
        /// <param name="address">source address of device (we want only items of this address to be added to request)</param>
        void BuildRequestDataPart(Byte address)
        {
            // Cleared on every call, so an empty result means no key of this address is due.
            m_DataPartStringBuilder.Remove(0, m_DataPartStringBuilder.Length);
            DateTime current = DateTime.UtcNow;

            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                SolarMaxAddress itemAddress = m_RegisteredItems[i].CommVariable.CommunicationParameters as SolarMaxAddress;
                // Items belonging to another driver's parameter type are ignored.
                if (itemAddress == null)
                    continue;

                CommunicationVariable item = m_RegisteredItems[i].CommVariable;

                // skip ReadBlock
                if (((Int32)item.CommunicationBlock & 0x01) == 1)
                    continue;
                // if item has not yet reached the update period
                if ((item.GetValueData(ValueSelection.Default).Time + item.UpdatePeriod) > current)
                    continue;
                // if item has not yet reached the penalty restart time
                if ((m_RegisteredItems[i].PenaltyRestart >= current))
                    continue;
                // Only keys of the requested inverter are collected into this data part.
                if (itemAddress.Address != address)                                         // this destination address
                    continue;
                // A substring check against the text built so far, so a key that already appears
                // inside an earlier key is not added again.
                if (m_DataPartStringBuilder.ToString().IndexOf(itemAddress.Key)  >= 0)     // this item is already in the list - incorrect device configuration?
                    continue;

                // Every key is followed by ';', which the segment splitting in UpdateItem relies
                // on.
                m_DataPartStringBuilder.AppendFormat("{0};", itemAddress.Key);
            }
        }

        /// <summary>
        /// Checks response from the solar inverter if it has correct format
        /// </summary>		
        /// <param name="address">checks response source; for active mode compares it with request destination, for passive mode checks items binding</param>
        /// <param name="length">response length</param>
        /// <returns>true if response is in correct format</returns>
        Boolean CheckResponseAndExtractData(Int32 length, Byte address)
        {
            // Walks one or more frames in the first length bytes of m_ReadBuffer: for each frame
            // it finds '{' and a terminator, verifies the checksum, splits the body, checks the
            // part count and both addresses, and appends the data part. Any failure logs a message
            // and returns false, leaving whatever was already appended in the builder.
            Int32 startPosition = 0;
            Int32 endPosition = 0;
            // ASCII decoding keeps one character per byte, so string positions equal buffer
            // offsets, which the checksum loop below relies on.
            String frame = Encoding.ASCII.GetString(m_ReadBuffer, 0, length);

            Int32 segmentIndex = 0;
            do
            {
                // Counts frames, so the active-mode part-count rule can tell the first frame from
                // the ones that follow.
                segmentIndex++;
                // checks STX
                startPosition = frame.IndexOf('{', endPosition);
                if (startPosition == -1)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("ResponseCheck: Cannot find '{' STX."));
                    return false;
                }
                // checks ETX
                endPosition = frame.IndexOf(')', startPosition);   // RPR er
                if (endPosition == -1)
                {
                    endPosition = frame.IndexOf('}', startPosition);   // pri normalnom prijme sa nepouzivaju zatvorky je tam 0x7d
                    if (endPosition == -1)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("ResponseCheck: Cannot find '}' ETX."));
                        return false;
                    }
                }
                // trys to read CRC from response and check if it's the same as calculated CRC
                Int32 crcStart = frame.LastIndexOf('|', endPosition, endPosition - startPosition + 1) + 1;
                if (crcStart == -1)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("ResponseCheck: Cannot find '|' start of CRC."));
                    return false;
                }

                UInt16 crc = 0;
                try
                {
                    // Exactly four hex digits must follow; too few characters or a non-hex
                    // character end up in the catch.
                    crc = Convert.ToUInt16(frame.Substring(crcStart, 4), 16);
                }
                catch
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("ResponseCheck: Cannot parse CRC."));
                    return false;
                }
                UInt16 calculatedCrc = 0;
                // Sums raw bytes from after '{' through the '|' before the checksum, the same
                // range and wrapping rule as the request side.
                for (Int32 i = startPosition + 1; i < crcStart; i++)
                    calculatedCrc += m_ReadBuffer[i];
                if (calculatedCrc != crc)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("ResponseCheck: Invalid CRC. Expected " + crc + ". Calculated " + calculatedCrc + "."));
                    return false;
                }

                // Splits datagram into four sections and checks addresses
                String[] datagramParts = frame.Substring(startPosition, endPosition - startPosition).Split(m_FrameDelimiters, StringSplitOptions.RemoveEmptyEntries);

                // checks frame delimiters
                if (m_DriverParameters.PassiveMode)
                {
                    // Passive mode accepts 3 or 4 parts in any frame; active mode requires 4 in
                    // the first frame and 3 in every later one.
                    if (datagramParts.Length != 4 && datagramParts.Length != 3)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("ResponseCheck: Wrong delimiters in response.")));
                        return false;
                    }
                }
                else
                    if ((segmentIndex == 1 && datagramParts.Length != 4) ||
                        ((segmentIndex > 1) && (datagramParts.Length != 3)))
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("ResponseCheck: Wrong delimiters in response.")));
                        return false;
                    }

                // Checks addresses
                try
                {
                    // In the header, characters 0-1 are the source and 3-4 the destination; the
                    // source must be the expected inverter, and the destination must be a master
                    // address from 250 to 255.
                    Byte sourceAddress = Convert.ToByte(datagramParts[0].Substring(0, 2), 16);
                    if (sourceAddress != address)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("ResponseCheck: Source address in response isn't equal to request destination address. Expected {0}. Got {1}.", address, sourceAddress)));
                        return false;
                    }
                    Byte destinationAddress = Convert.ToByte(datagramParts[0].Substring(3, 2), 16);
                    if (destinationAddress < 250 || destinationAddress > 255)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("ResponseCheck: Destination address in response is without range. Expected <FA, FF>. Got {0}.", destinationAddress)));
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("ResponseCheck: Unexpected format of Addresses. {0}", ex.Message)));
                    return false;
                }

                // check if we need to save last message part for later connection
                if (m_DriverParameters.PassiveMode)
                {
                    // Passive mode refuses to grow the accumulated data past 5000 characters.
                    if (m_ResponseDataStringBuilder.Length > 5000)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("ResponseCheck: Passive mode - buffer overflow.")));
                        return false;
                    }

                    // When this frame comes from the same address as the previously checked frame,
                    // that frame's data is prepended, so two consecutive frames from address 5
                    // with "A=1;" and "B=2;" yield "A=1;B=2;".
                    if (m_PreviousPassiveSourceAddress == address)                  // repeated string found
                        if (m_PreviousPassiveDataPart != "")                        // repeated string is not empty
                            m_ResponseDataStringBuilder.Append(m_PreviousPassiveDataPart);

                    m_PreviousPassiveSourceAddress = address;                       // save source address
                    // Stored whether or not it was merged, so that the next frame from the same
                    // address can be joined to it.
                    m_PreviousPassiveDataPart = datagramParts.Length == 4 ? datagramParts[2] : datagramParts[1];    // save data part for later addition
                }

                // puts responseDataString into responseStringBuilder
                if (datagramParts.Length == 4)
                    m_ResponseDataStringBuilder.Append(datagramParts[2]);
                else
                    m_ResponseDataStringBuilder.Append(datagramParts[1]);
            }
            while (endPosition != frame.Length - 1);			// rest of frame we are not interested in

            // Ensures a trailing ';' so that ParseReceivedData always finds the end of the last
            // value.
            if (m_ResponseDataStringBuilder[m_ResponseDataStringBuilder.Length - 1] != ';')
                m_ResponseDataStringBuilder.Append(";");

            // Checks if it's not response to request from other protocol/port.
            String condensedFrame = m_ResponseDataStringBuilder.ToString();
            if (condensedFrame.IndexOf("IPR") != -1 || condensedFrame.IndexOf("IPN") != -1)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("ResponseCheck: Invalid protocol or port number."));
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Reads response until receive ETX or timeout
        /// </summary>
        Int32 ReceiveSplittedResponse()
        {
            // The buffer is zeroed so that no bytes from an earlier exchange remain beyond the new
            // data.
            Array.Clear(m_ReadBuffer, 0, m_ReadBuffer.Length);
            DateTime startTime = DateTime.UtcNow;
            DateTime lastData = DateTime.UtcNow;
            Int32 totalLength = 0;
            Int32 segmentLength = 0;

            do
            {
                // Each read appends at the end of the data received so far and waits at most
                // ResponseTimeout milliseconds, 400 by default.
                segmentLength = m_ClientChannel.ReadBlock(m_ReadBuffer, totalLength, m_ReadBuffer.Length - totalLength, TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));
                totalLength += segmentLength;

                if (segmentLength != 0)
                {
                    // Only the last byte of the newest chunk is tested, so a '}' followed by more
                    // bytes in the same chunk does not end the read.
                    if (m_ReadBuffer[totalLength - 1] == 0x7d)
                        return totalLength;
                    lastData = DateTime.UtcNow;
                }

                DateTime curTime = DateTime.UtcNow;
                TimeSpan span = curTime.Subtract(lastData);
                // Returns 0 after 3 s without new bytes or 7 s in total, even if some bytes
                // arrived; callers treat 0 as no response.
                if (span.TotalMilliseconds >= 3000)
                    return 0;

                DateTime curTime2 = DateTime.UtcNow;
                TimeSpan span2 = curTime2.Subtract(startTime);
                if (span2.TotalMilliseconds >= 7000)
                    return 0;
            }
            while (true);
        }

        #endregion // Update


        #region IClientUpdatesDriver

        /// <summary>
        /// Raised with the item that failed, or with null when InitDriver catches a channel
        /// exception.
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError;

        #region IUpdatingDriver

        /// <summary>
        /// Only makes sure the parameters exist and restarts the passive watchdog; the channel is
        /// opened by UpdateItem on its first call.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            if (m_DriverParameters == null)
                m_DriverParameters = new SolarMaxDriverParams();

            try
            {
                m_LastPassiveCommStamp = DateTime.UtcNow;
                if (m_DriverParameters == null)
                    m_DriverParameters = new SolarMaxDriverParams();
            }
            catch (ClientDataUpdateChannelException)
            {
                if (OnCommunicationError != null)
                    OnCommunicationError(this, null);
            }
        }

        public Guid DriverGuid { get { return DriverGUID; } }
        public String DriverDescription { get { return "SolarMax - Sputnik inverters"; } }

        /// <summary>
        /// Accepts only the single channel type GUID held in ethernet.
        /// </summary>
        public Boolean SupportsChannel(Guid channel_type_guid)
        {
            Guid ethernet = new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
            if (channel_type_guid == ethernet)
                return true;
            return false;
        }

        /// <summary>
        /// For SameStation, returns every registered item with the same inverter address, including
        /// the item passed in; any other relation gives an empty array.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            ArrayList arrList = new ArrayList();
            SolarMaxAddress moduleAddress = item.CommVariable.CommunicationParameters as SolarMaxAddress;

            switch (relation)
            {
                // itemów tej istejednotki to vsetko co mame ulozene v registrovanom zozname, vsetky kluce odpovedajuce ich addr.
                case ItemRelation.SameStation:
                    foreach (UpdaterItem updaterItem in m_RegisteredItems)
                    {
                        SolarMaxAddress updaterItemAddress = updaterItem.CommVariable.CommunicationParameters as SolarMaxAddress;
                        if (updaterItemAddress != null && moduleAddress.Address == updaterItemAddress.Address)
                            arrList.Add(updaterItem);
                    }
                    break;
            }

            UpdaterItem[] result = new UpdaterItem[arrList.Count];
            arrList.CopyTo(result);
            return result;

        }

        /// <summary>
        /// A new item list also resets passive alignment and the pending-request tracking, so the
        /// listener searches for '}' again.
        /// </summary>
        public void RegisterData(UpdaterItemsList items_list)
        {
            m_BusScanSynced = false;
            m_RegisteredItems = items_list;
            m_LastRequestDestinationAddress = 0;
        }

        /// <summary>
        /// No special functions are supported; the output is always null.
        /// </summary>
        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        /// <summary>
        /// Closing is not final, because the next UpdateItem reopens a closed channel.
        /// </summary>
        public void StopDriver()
        {
            if (m_ClientChannel != null)
                m_ClientChannel.Close();
        }

        #endregion //IUpdatingDriver

        #region IDriverBase

        /// <summary>
        /// Each variable gets a fresh SolarMaxAddress with the type's defaults.
        /// </summary>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
                variable.CommunicationParameters = new SolarMaxAddress();
        }

        #endregion //IDriverBase

        #region IUpdatingDriver

        public IDataUpdateChannel AssociatedChannel
        {
            get { return m_ClientChannel; }
            set
            {
                // A null value also fails this test and throws.
                if (!(value is IClientDataUpdateChannel))
                    throw new ArgumentException("SolarMax driver: Channel must implement IClientDataUpdateChannel");
                m_ClientChannel = value as IClientDataUpdateChannel;
            }
        }

        #endregion // IUpdatingDriver

        #region IXMLStore

        public IDriverParameters DriverParameters
        {
            get { return m_DriverParameters; }
            // A parameter object of any other type is stored as null; InitDriver and SaveToXML
            // replace null with defaults.
            set { m_DriverParameters = value as SolarMaxDriverParams; }
        }

        /// <summary>
        /// Always replaces the variable's parameters with a newly loaded SolarMaxAddress.
        /// </summary>
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            SolarMaxAddress comAddr = new SolarMaxAddress();
            comAddr.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = comAddr;
        }

        /// <summary>
        /// Starts from fixed defaults (400 ms timeout, active mode, no broadcast, both power writes
        /// allowed), then overrides them with matching non-empty child elements until the
        /// DriverParams end element; a value that fails to parse is ignored and its default stays.
        /// </summary>
        public void LoadFromXML(XmlReader reader)
        {
            this.m_DriverParameters = new SolarMaxDriverParams();
            m_DriverParameters.ResponseTimeout = 400;
            m_DriverParameters.PassiveMode = false;
            m_DriverParameters.WritePQLimitWithBroadcast = false;
            m_DriverParameters.WriteActivePower = true;
            m_DriverParameters.WriteReactivePower = true;

            if (m_DriverParameters != null)
                while (Auxiliary.ReadAndMoveToContent(reader))
                {
                    // Empty elements are skipped, so they keep their defaults and ReadString is
                    // never called on them.
                    if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement == false)
                        switch (reader.LocalName)
                        {
                            case "ResponseTimeout":
                                try
                                {
                                    // Read as milliseconds by ReceiveSplittedResponse.
                                    m_DriverParameters.ResponseTimeout = XmlConvert.ToInt32(reader.ReadString());
                                }
                                catch
                                { }
                                break;
                            case "WritePQLimitWithBroadcast":
                                try
                                {
                                    m_DriverParameters.WritePQLimitWithBroadcast = XmlConvert.ToBoolean(reader.ReadString());
                                }
                                catch
                                { }
                                break;
                            case "PassiveMode":
                                try
                                {
                                    m_DriverParameters.PassiveMode = XmlConvert.ToBoolean(reader.ReadString());
                                }
                                catch
                                { }
                                break;
                            case "AllowActivePowerWrite":
                                try
                                {
                                    m_DriverParameters.WriteActivePower = XmlConvert.ToBoolean(reader.ReadString());
                                }
                                catch
                                { }
                                break;
                            case "AllowReactivePowerWrite":
                                try
                                {
                                    m_DriverParameters.WriteReactivePower = XmlConvert.ToBoolean(reader.ReadString());
                                }
                                catch
                                { }
                                break;
                        }

                    if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                        break;

                }
        }

        /// <summary>
        /// Writes the same five element names that LoadFromXML reads, using XmlConvert formats, so
        /// a saved configuration loads back unchanged.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            if (m_DriverParameters == null)
                m_DriverParameters = new SolarMaxDriverParams();

            writer.WriteElementString("ResponseTimeout", XmlConvert.ToString(m_DriverParameters.ResponseTimeout));
            writer.WriteElementString("WritePQLimitWithBroadcast", XmlConvert.ToString(m_DriverParameters.WritePQLimitWithBroadcast));
            writer.WriteElementString("PassiveMode", XmlConvert.ToString(m_DriverParameters.PassiveMode));
            writer.WriteElementString("AllowActivePowerWrite", XmlConvert.ToString(m_DriverParameters.WriteActivePower));
            writer.WriteElementString("AllowReactivePowerWrite", XmlConvert.ToString(m_DriverParameters.WriteReactivePower));
        }

        #endregion // IXMLStore

        #endregion // IClientUpdatesDriver


        #region Private data

        private IClientDataUpdateChannel m_ClientChannel;
        private UpdaterItemsList m_RegisteredItems;

        private Byte[] m_WriteBuffer;
        private Byte[] m_ReadBuffer;

        /// <summary>
        /// True once the passive listener has aligned on a '}' byte; cleared by RegisterData and by
        /// framing errors.
        /// </summary>
        private Boolean m_BusScanSynced;
        /// <summary>
        /// Destination of the last request seen on the bus that has not yet been answered; 0 means
        /// none is pending.
        /// </summary>
        private Byte m_LastRequestDestinationAddress;
        /// <summary>
        /// Source of the previous frame checked in passive mode, used with
        /// m_PreviousPassiveDataPart to join consecutive frames from one inverter.
        /// </summary>
        private int m_PreviousPassiveSourceAddress;
        /// <summary>
        /// Time of the last passive reply that passed the checks; PassiveModeUpdate closes the
        /// channel when it is more than 10 minutes old.
        /// </summary>
        private DateTime m_LastPassiveCommStamp = DateTime.UtcNow;
        private String m_PreviousPassiveDataPart = "";

        private SolarMaxDriverParams m_DriverParameters;
        /// <summary>
        /// Holds the "KEY;KEY;" list built by BuildRequestDataPart for the current active request.
        /// </summary>
        private StringBuilder m_DataPartStringBuilder = new StringBuilder(1024);
        /// <summary>
        /// Shared by UpdateItem and WriteRequest; each clears it before building a frame.
        /// </summary>
        private StringBuilder m_RequestStringBuilder = new StringBuilder(512);
        /// <summary>
        /// Accumulates extracted data parts; every caller clears it before calling
        /// CheckResponseAndExtractData.
        /// </summary>
        private StringBuilder m_ResponseDataStringBuilder = new StringBuilder(1024);

        #endregion
    }
}
