/*
 * Polls devices over a client data channel using short ASCII request telegrams, and writes
 * power-limit and reactive-power settings as text commands without reading any reply. UpdateItem
 * builds a request with BuildReadTelegram and makes up to three attempts. Each reply is checked
 * for framing and checksum by CheckResponse and its helpers according to the item's device type,
 * then split into fields, and UpdateValues sets every registered item that shares the requested
 * device address and request code. The channel, registered items, both 512-byte buffers, the
 * telegram builder and the timing parameters are per-instance state shared by every call. The
 * channel must be assigned through AssociatedChannel and the items handed over by RegisterData
 * before InitDriver, UpdateItem or WriteItem run, while LoadFromXML and SaveToXML round-trip the
 * two timing settings.
 */
using System;
using System.Collections;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Configuration;
using CommunicationBlock = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationBlockStatus;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO
{
    /// <summary>
    /// Implements driver that supports KACO inverters 
    /// </summary>
    public class KACOUpdateDriver:IClientUpdatesDriver
    {
        /// <summary>
        /// Nothing to cancel: the async members below call their synchronous counterparts and
        /// return already completed tasks.
        /// </summary>
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs UpdateItem on the calling thread and returns a completed task; failures are
        /// reported through OnCommunicationError and the transmission log rather than through the
        /// task.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        /// <summary>
        /// The task's result is simply WriteItem's return value.
        /// </summary>
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new KACODriverParams();
        public string DefaultName => "kACOUpdateDriver";
        /// <summary>
        /// Persistence passes LoadFromXML to the legacy XML helper for reading, and WriteTo mirrors
        /// this with SaveToXML.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);

        #region private members
        /// <summary>
        /// Separators for string-box replies: unlike inverter replies, which are split on spaces
        /// only, these fields may also be divided by '*', LF or CR, and the split drops the empty
        /// entries that runs of separators would produce.
        /// </summary>
        private static readonly char[] m_ArgusBoxValueDelimiters =new char[] {' ', '*', '\n', '\r' };

        /// <summary>
        /// Holds the text of the write command built by WriteItem; it is emptied before each
        /// command, and its Length is also the byte count sent, which matches because the text is
        /// pure ASCII.
        /// </summary>
        private StringBuilder m_ReadTelegramBuilder = new StringBuilder(10);

        /// <summary>
        /// Assigned through AssociatedChannel; every method that talks to the device dereferences
        /// it without a null check (StopDriver excepted), so it must be set first.
        /// </summary>
        IClientDataUpdateChannel m_ClientChannel;
        /// <summary>
        /// The channel's item list from RegisterData; UpdateValues, GetRelatedItems and the
        /// paired-write search in WriteItem scan it linearly to find items that share an address.
        /// </summary>
        UpdaterItemsList m_RegisteredItems;

        /// <summary>
        /// Holds the read request last built by BuildReadTelegram; CheckResponse compares a
        /// string-box reply header against it, so nothing may overwrite it between sending and
        /// checking.
        /// </summary>
        byte[] m_WriteBuffer;
        /// <summary>
        /// Receives one reply per attempt; a single Read fills at most its 512 bytes, and all check
        /// and parse helpers read from it directly.
        /// </summary>
        byte[] m_ReadBuffer;

        /// <summary>
        /// Timing settings in milliseconds: ResponseTimeout bounds each wait for a reply and
        /// DelayBetweenTelegrams is the pause after an attempt.
        /// </summary>
        KACODriverParams m_DriverParameters;

        #endregion
        #region static members
        /// <summary>
        /// Guid of the driver
        /// </summary>
        public static readonly Guid DriverGUID=new Guid("62c05012-4900-42fe-a145-d83972ceb3ca");
        #endregion

        /// <summary>
        /// Creates the driver with default parameters and communication buffers
        /// </summary>
        public KACOUpdateDriver()
        {
            // Defaults are in place from construction, so polling works even if LoadFromXML is
            // never called.
            m_DriverParameters = new KACODriverParams();
            m_WriteBuffer = new byte[512];
            m_ReadBuffer = new byte[512];
        }

        #region IDataUpdateDriver Members

        /// <summary>
        /// Writes item to the KACO device.
        /// </summary>
        /// <param name="itemToWrite">Item to write.</param>
        /// <returns>True if successful.</returns>
        /// 
        public bool WriteItem(UpdaterItem itemToWrite)
        {
            try
            {
                // The cast throws for a variable whose parameters are not a KACOHWAddress, and the
                // catch below turns that into a logged failure; a non-writable address returns
                // false without raising the error event.
                KACOHWAddress itemAddress = (KACOHWAddress)itemToWrite.CommVariable.CommunicationParameters;
                if (!itemAddress.IsWritable)
                {
                    return false;
                }

                RuntimeValueAttributes attributes;
                double val;
                Int64 intVal;

                // For writable items ValueOrder selects the command to send, whereas for readable
                // items UpdateValues uses it as a field index.
                switch ((WriteValueOrder)itemAddress.ValueOrder)
                {
                    case WriteValueOrder.PowerLimit:
                        {
                            // The power limit is a whole percentage; 0 and 100 are accepted, and
                            // anything outside raises the error event with nothing sent.
                            intVal = itemToWrite.CommVariable.GetInt64(ValueSelection.Raw, out attributes, ValueTransformation.Post);

                            if (intVal > 100 || intVal < 0)
                            {
                                if (OnCommunicationError != null) OnCommunicationError(this, itemToWrite);
                                return false;
                            }
                            // Emptying the builder lets its Length serve below as the sign that no
                            // paired reactive setting was appended.
                            m_ReadTelegramBuilder.Remove(0, m_ReadTelegramBuilder.Length);

                            // The Powador_390TL3 type takes both commands in one telegram, so the
                            // first writable Q_Cap or Q_Ind item holding a value in [0, 1)
                            // supplies the reactive part. Example: limit 80 and a paired item with
                            // ValueOrder 2 holding 0.95 give "b018 080" CR "b048 080 0??? i950"
                            // CR; any ValueOrder other than 2 puts 'c' instead of 'i'.
                            if (itemAddress.DeviceType == KACODeviceType.Powador_390TL3)
                            {
                                for (int j = 0; j < m_RegisteredItems.Count; j++)
                                {
                                    KACOHWAddress addr = m_RegisteredItems[j].CommVariable.CommunicationParameters as KACOHWAddress;
                                    if (addr.IsWritable && (addr.ValueOrder == (ushort)WriteValueOrder.Q_Cap || addr.ValueOrder == (ushort)WriteValueOrder.Q_Ind))
                                    {
                                        val = m_RegisteredItems[j].CommVariable.GetDouble(ValueSelection.Raw, out attributes, ValueTransformation.Post);
                                        // An out-of-range candidate is passed over and the search
                                        // moves on to the next registered item.
                                        if (val < 0 || val >= 1)
                                        {
                                            continue;
                                        }
                                        // Going through decimal makes 0.29 yield exactly 29, where
                                        // truncating the double product 28.999… would give 28; D3
                                        // pads the limit, so 5 is sent as 005.
                                        m_ReadTelegramBuilder.AppendFormat("b018 {0:D3}\rb048 {0:D3} 0??? {1}{2:D2}0\r", intVal, (addr.ValueOrder == 2) ? 'i' : 'c', (int)((decimal)val * 100));
                                        // Only the first acceptable partner is used.
                                        break;
                                    }
                                }

                                // No usable reactive item was found, so the neutral c000 setting
                                // goes out with the limit.
                                if (m_ReadTelegramBuilder.Length == 0)
                                {
                                    m_ReadTelegramBuilder.AppendFormat("b018 {0:D3}\rb048 {0:D3} 0??? c000\r", intVal);
                                }
                            }
                            else
                            {
                                // Other device types receive only the limit command, with fixed
                                // trailing fields.
                                m_ReadTelegramBuilder.AppendFormat("b018 {0:D3} 0000 c000 \r", intVal);
                            }
                        }
                        break;
                    case WriteValueOrder.Q_Cap:
                    case WriteValueOrder.Q_Ind:
                        {
                            // The reactive setting must lie in [0, 1); 1.0 would print as 100 in
                            // the two-digit field, so it is rejected along with negatives.
                            val = itemToWrite.CommVariable.GetDouble(ValueSelection.Raw, out attributes, ValueTransformation.Post);
                            if (val < 0 || val >= 1)
                            {
                                if (OnCommunicationError != null) OnCommunicationError(this, itemToWrite);
                                return false;
                            }
                            m_ReadTelegramBuilder.Remove(0, m_ReadTelegramBuilder.Length);

                            if (itemAddress.DeviceType == KACODeviceType.Powador_390TL3)
                            {
                                // Mirror of the power-limit path: the first writable PowerLimit
                                // item holding 0..100 supplies the limit sent with the new
                                // setting, and if none qualifies 100 is used. Example: 0.5 on an
                                // item whose ValueOrder is not 2, with no limit item, gives "b018
                                // 100" CR "b048 100 0??? c500" CR.
                                for (int j = 0; j < m_RegisteredItems.Count; j++)
                                {
                                    KACOHWAddress addr = m_RegisteredItems[j].CommVariable.CommunicationParameters as KACOHWAddress;
                                    if (addr.IsWritable && addr.ValueOrder == (ushort)WriteValueOrder.PowerLimit)
                                    {
                                        intVal = m_RegisteredItems[j].CommVariable.GetInt64(ValueSelection.Raw, out attributes, ValueTransformation.Post);
                                        if (intVal < 0 || intVal > 100)
                                        {
                                            continue;
                                        }
                                        // Here the 'i' or 'c' letter comes from the item being
                                        // written, not from the registered limit item found in the
                                        // scan.
                                        m_ReadTelegramBuilder.AppendFormat("b018 {0:D3}\rb048 {0:D3} 0??? {1}{2:D2}0\r", intVal, (itemAddress.ValueOrder == 2) ? 'i' : 'c', (int)((decimal)val * 100));
                                        break;
                                    }
                                }
                                if (m_ReadTelegramBuilder.Length == 0)
                                {
                                    m_ReadTelegramBuilder.AppendFormat("b018 100\rb048 100 0??? {0}{1:D2}0\r", (itemAddress.ValueOrder == 2) ? 'i' : 'c', (int)((decimal)val * 100));
                                }
                            }
                            else
                            {
                                // Other types get only the reactive command, with the limit field
                                // fixed at 100.
                                m_ReadTelegramBuilder.AppendFormat("b048 100 0000 {0}{1:D2}0 \r", (itemAddress.ValueOrder == 2) ? 'i' : 'c', (int)((decimal)val * 100));
                            }
                        }
                        break;
                }
                // Pending input is discarded before sending, and true is returned as soon as the
                // write call returns; no reply is awaited or checked.
                m_ClientChannel.ClearInput();
                m_ClientChannel.Write(Encoding.ASCII.GetBytes(m_ReadTelegramBuilder.ToString()), 0, m_ReadTelegramBuilder.Length);
                
                return true;
            }
            catch (Exception exc)
            {
                // Any exception, such as a wrong parameter type or a channel failure, is logged
                // with its message and reported like a rejected value.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Write Item : Unhandled exception : " + exc.Message));

                if (OnCommunicationError != null) OnCommunicationError(this, itemToWrite);

                return false;                
            }
        }

        /// <summary>
        /// Updates item from the KACO device.
        /// </summary>
        /// <param name="itemToUpdate">Item to update.</param>
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            try
            {
                // Conditionally open the port
                if (!m_ClientChannel.Opened)
                {
                    // A closed channel is reopened after a fixed two-second pause; if opening
                    // fails the item is reported and no request is sent.
                    System.Threading.Thread.Sleep(2000);
                    try
                    {
                        m_ClientChannel.Open();
                    }
                    catch (ClientDataUpdateChannelException)
                    {
                        if (OnCommunicationError != null) OnCommunicationError(this, itemToUpdate);
                        return;
                    }
                }

                // A null variable makes the call a no-op without an error event.
                CommunicationVariable variable = itemToUpdate.CommVariable;

                if (variable != null)
                {
                    KACOHWAddress kacoAddress = variable.CommunicationParameters as KACOHWAddress;
                    // Writable items are never polled: their last raw value is written back as the
                    // current value with NowAndGood attributes, so they receive a good-quality
                    // update without any device traffic.
                    if (kacoAddress.IsWritable)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                            string.Format("WriteOnly variable update skipped : {0} address = {1} request code = {2}", variable.Name, kacoAddress.DeviceAddress, kacoAddress.RequestCode)));
                        // Write only variable - just set to previous value and check for errors.
                        RuntimeValueAttributes attributes;
                        double val = variable.GetDouble(ValueSelection.Raw, out attributes, ValueTransformation.Post);
                        variable.SetDoubleValue(ValueSelection.Value, val, RuntimeValueAttributes.NowAndGood, ValueTransformation.Pre);

                        return;
                    }

                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                        string.Format("Update item request : {0} address = {1} request code = {2}", variable.Name, kacoAddress.DeviceAddress, kacoAddress.RequestCode)));

                    // Up to three attempts; bFailed holds the outcome of the latest one and keeps
                    // the loop going while it is true.
                    int nAttempts = 0;
                    bool bFailed = false;
                    if (kacoAddress != null)
                    do
                    {
                        // The request is rebuilt on every attempt, so m_WriteBuffer always holds
                        // exactly what was last sent when CheckResponse compares the string-box
                        // header.
                        int nLength = BuildReadTelegram(kacoAddress);
                        m_ClientChannel.ClearInput();
                        m_ClientChannel.Write(m_WriteBuffer, 0, nLength);

                        // A timeout marks the attempt failed and only logs the attempt number.
                        bFailed = !m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));
                        // Once data is signalled, the loop pauses 100 ms and takes whatever has
                        // arrived with one Read of up to 512 bytes; nothing is read a second time
                        // within the attempt.
                        System.Threading.Thread.Sleep(100);
                        if (!bFailed)
                        {
                            int readBytes = m_ClientChannel.Read(m_ReadBuffer, 0, m_ReadBuffer.Length);
                            bFailed = !CheckResponse(readBytes, kacoAddress);

                            if (!bFailed)
                            {
                                switch (kacoAddress.DeviceType)
                                {
                                    case KACODeviceType.Powador_00xi_01xi_02:
                                    case KACODeviceType.Powador_000xi:
                                        // Inverter replies are decoded from byte 3 up to one byte
                                        // before the end and split on spaces with empty entries
                                        // dropped; field i goes to items with ValueOrder i. A
                                        // count other than 12 is only logged, and UpdateValues
                                        // marks items whose index lies beyond the fields as bad.
                                        string[] responses = Encoding.ASCII.GetString(m_ReadBuffer, 3, readBytes - 4).Split(new char[] { ' ' },StringSplitOptions.RemoveEmptyEntries);
                                        if (responses.Length != 12)
                                        {
                                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                                                        string.Format("Bad response : Expected 12 values, got {0}", responses.Length)));

                                        }
                                        UpdateValues(kacoAddress, responses);
                                        break;
                                    case KACODeviceType.Powador_100k_XP:
                                        // Same layout as above, but 13 fields are expected for
                                        // this type.
                                        string[] xpResponses = Encoding.ASCII.GetString(m_ReadBuffer, 3, readBytes - 4).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (xpResponses.Length != 13)
                                        {
                                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                                                        string.Format("Bad response : Expected 13 values, got {0}", xpResponses.Length)));

                                        }
                                        UpdateValues(kacoAddress, xpResponses);
                                        break;
                                    case KACODeviceType.ArgusBox16S:
                                    case KACODeviceType.ArgusBox24S:
                                        // Convert back to string
                                        string[] fields = Encoding.ASCII.GetString(m_ReadBuffer, 0, readBytes).Split(m_ArgusBoxValueDelimiters, StringSplitOptions.RemoveEmptyEntries);
                                        // The whole string-box reply is decoded from byte 0 and
                                        // split on all the string-box separators; only the last
                                        // field is then reduced to digits and dots, so 12.5A
                                        // becomes 12.5.
                                        fields[fields.Length - 1] = Regex.Replace(fields[fields.Length - 1], "[^0-9\\.]", ""); // to avoid parsing alarms...

                                        UpdateValues(kacoAddress, fields);
                                        break;
                                    case KACODeviceType.Powador_390TL3:
                                        // This type is decoded from byte 0 with the last four
                                        // bytes left out, and 25 fields are expected; a wrong
                                        // count is only logged.
                                        string[] values = (Encoding.ASCII.GetString(m_ReadBuffer, 0, readBytes - 4)).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (values.Length != 25)
                                        {
                                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                                                        string.Format("Bad response : Expected 25 values, got {0}", values.Length)));
                                            
                                        }
                                        // Field 21 may carry a trailing i or c letter, which is
                                        // removed so the field parses as a number, e.g. 0.95i
                                        // becomes 0.95.
                                        if (values[21].EndsWith("i") || values[21].EndsWith("c"))
                                            values[21] = values[21].Substring(0, values[21].Length - 1);

                                        UpdateValues(kacoAddress, values);
                                        break;
                                    default:
                                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                                                                     string.Format("Unknown device", nAttempts)));
                                        bFailed = true;
                                        break;

                                }
                            }
                        }
                        else
                        {
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Attemp no {0}: Receive timeout", nAttempts)));
                        }
                        nAttempts++;

                        // After the third attempt a still-failed request raises the error event
                        // once and returns; with no subscriber the loop condition ends the call
                        // instead.
                        if (nAttempts == 3)
                        {
                            // Failed after 3 attemps - launch event
                            if (bFailed && OnCommunicationError != null)
                            {
                                OnCommunicationError(this, itemToUpdate);
                                return;
                            }
                        }
                        // The pause follows every attempt, successful or not, so telegrams from
                        // this driver are spaced by DelayBetweenTelegrams except when the error
                        // event has already ended the call.
                        System.Threading.Thread.Sleep(m_DriverParameters.DelayBetweenTelegrams);
                    }
                    while (nAttempts < 3 && bFailed != false) ;
                    
                }
            }
            catch (Exception exc)
            {
                // Any exception on the polling path, such as a malformed address field or a
                // failing value store, is logged and reported as a communication error for this
                // item.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                            "Update Item : Unhandled exception : " + exc.Message));

                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, itemToUpdate);
                }
            }
        }

        /// <summary>
        /// Fills the write buffer with the read telegram
        /// </summary>
        /// <param name="kacoAddress">Inverter address</param>
        /// <returns>Number of bytes</returns>
        private int BuildReadTelegram(KACOHWAddress kacoAddress)
        {
            // Inverter types use a printable request: '#', two decimal address digits, the request
            // code as one digit, then CR; address 7 with request code 0 gives #070 followed by CR.
            // The address must be 0..99 and the code 0..9 to stay within single ASCII digits.
            switch (kacoAddress.DeviceType)
            {
                case KACODeviceType.Powador_00xi_01xi_02:
                case KACODeviceType.Powador_000xi:
                case KACODeviceType.Powador_100k_XP:
                case KACODeviceType.Powador_390TL3:
                    m_WriteBuffer[0] = (byte)'#';
                    m_WriteBuffer[1] = (byte)(kacoAddress.DeviceAddress / 10 + '0');
                    m_WriteBuffer[2] = (byte)(kacoAddress.DeviceAddress % 10 + '0');
                    m_WriteBuffer[3] = (byte)(kacoAddress.RequestCode + '0');
                    m_WriteBuffer[4] = (byte)('\r');
                    return 5;
                case KACODeviceType.ArgusBox16S:
                case KACODeviceType.ArgusBox24S:
                    // String boxes take the request code as a raw byte and append a one-byte sum
                    // of the first four bytes that wraps modulo 256; address 7 with code 1 sums 35
                    // + 48 + 55 + 1 = 139.
                    m_WriteBuffer[0] = (byte)'#';
                    m_WriteBuffer[1] = (byte)(kacoAddress.DeviceAddress / 10 + '0');
                    m_WriteBuffer[2] = (byte)(kacoAddress.DeviceAddress % 10 + '0');
                    m_WriteBuffer[3] = (kacoAddress.RequestCode);
                    byte byteSum = 0;
                    // Calculate CRC
                    for (int j = 0; j < 4; j++)
                    {
                        byteSum += m_WriteBuffer[j];
                    }
                    m_WriteBuffer[4] = byteSum;
                    m_WriteBuffer[5] = (byte)'\r';
                    return 6;
                default:
                    // Unknown types produce an empty telegram.
                    return 0;
            }
        }

        /// <summary>
        /// Updates the variable values after successfully reading them from the device
        /// </summary>
        /// <param name="kacoAddress">Inverter address</param>
        /// <param name="response">Delimited values read from device</param>
        private void UpdateValues(KACOHWAddress kacoAddress, string[] response)
        {
            // Group read registration - dispatch values
            for (int j = 0; j < m_RegisteredItems.Count; j++)
            {
                // Every registered item with the same address and request code is served from this
                // one reply, not only the item that triggered the poll.
                KACOHWAddress item = (m_RegisteredItems[j].CommVariable.CommunicationParameters as KACOHWAddress);
                if (item.DeviceAddress == kacoAddress.DeviceAddress && item.RequestCode == kacoAddress.RequestCode)
                {
                    // Items in a read-only communication block, and writable items, keep their
                    // values; only a log entry is written for them.
                    if (((m_RegisteredItems[j].CommVariable.CommunicationBlock & CommunicationBlock.ReadOnly ) == CommunicationBlock.ReadOnly) || item.IsWritable)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                            string.Format("ReadBlock or WriteOnly variable - Group updating skipped : {0} address = {1} request code = {2}", m_RegisteredItems[j].CommVariable.Name, item.DeviceAddress, item.RequestCode)));

                    }
                    else
                    {
                        // ValueOrder is a zero-based field index; an index past the end stores 0
                        // with bad quality instead of throwing.
                        if (item.ValueOrder < response.Length)
                        {
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                        string.Format("Group updating item : {0} address = {1} request code = {2}", m_RegisteredItems[j].CommVariable.Name, item.DeviceAddress, item.RequestCode)));

                            // Items backed by int are parsed with XmlConvert.ToInt64, which
                            // accepts only the invariant integer form, so text such as 12.5 fails
                            // and the item is set bad.
                            if (m_RegisteredItems[j].CommVariable.UnderlyingType == typeof(int))
                            {
                                Int64 intVal=0;
                                try
                                {
                                    intVal = XmlConvert.ToInt64(response[item.ValueOrder]);
                                    m_RegisteredItems[j].CommVariable.SetInt64Value(ValueSelection.Value, intVal, RuntimeValueAttributes.NowAndGood, ValueTransformation.Pre);
                                }
                                catch
                                {
                                    // On failure intVal still holds its starting 0 unless parsing
                                    // succeeded and only the store threw; either way it is stored
                                    // as a double with NowAndBad.
                                    m_RegisteredItems[j].CommVariable.SetDoubleValue(ValueSelection.Value, intVal, RuntimeValueAttributes.NowAndBad, ValueTransformation.Pre);
                                }
                            }
                            else
                            {
                                double val=0;
                                try
                                {
                                    val = XmlConvert.ToDouble(response[item.ValueOrder]);
                                    m_RegisteredItems[j].CommVariable.SetDoubleValue(ValueSelection.Value, val, RuntimeValueAttributes.NowAndGood, ValueTransformation.Pre);
                                }
                                catch
                                {
                                    m_RegisteredItems[j].CommVariable.SetDoubleValue(ValueSelection.Value, val, RuntimeValueAttributes.NowAndBad, ValueTransformation.Pre);
                                }
                            }
                        }
                        else
                        {
                            m_RegisteredItems[j].CommVariable.SetDoubleValue(ValueSelection.Value, 0, RuntimeValueAttributes.NowAndBad, ValueTransformation.Pre);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check the inverter response
        /// </summary>
        /// <param name="length">Bytes received</param>
        /// <param name="hwAddress">Inverter address</param>
        /// <returns>true - response ok, false - response bad</returns>
        private bool CheckResponse(int length, KACOHWAddress hwAddress)
        {
            // The check depends on the device type: the three older inverter types share a framing
            // check plus a one-byte checksum, the 390TL3 uses the framing check plus a 16-bit CRC
            // sent as hex text, and string boxes must echo the request header before their
            // additive checksum is compared.
            switch (hwAddress.DeviceType)
            {
                case KACODeviceType.Powador_00xi_01xi_02:
                case KACODeviceType.Powador_000xi:
                case KACODeviceType.Powador_100k_XP:

                    if (CheckResponseStructure(length, hwAddress))
                    {
                        // The checksum is tested only after framing has passed, so it never runs
                        // on a reply with the wrong address.
                        return CheckASCIICrc(m_ReadBuffer, length);
                    }
                    return false;
                case KACODeviceType.Powador_390TL3:
                    // The && stops at the first failure, so the CRC is computed only for correctly
                    // framed replies.
                    return CheckResponseStructure(length, hwAddress) && CheckCCITTCrc(m_ReadBuffer, length);
                case KACODeviceType.ArgusBox16S:
                case KACODeviceType.ArgusBox24S:
                    // Bytes 1 to 3 of the reply must equal the address digits and request code
                    // that were sent, which is why m_WriteBuffer must still hold this poll's
                    // request.
                    if (m_WriteBuffer[1] != m_ReadBuffer[1] || m_WriteBuffer[2] != m_ReadBuffer[2] || m_WriteBuffer[3] != m_ReadBuffer[3])
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                                        "Response check error : Wrong response header"));
                        return false;
                    }
                    return CheckStringBoxCrc(m_ReadBuffer, length);
                default:
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Unknown device"));
                    return false;
            }
        }

        /// <summary>
        /// Checks the inverter response structure
        /// </summary>
        /// <param name="length">Bytes received</param>
        /// <param name="hwAddress">Inverter address</param>
        /// <returns>true - response ok, false - response bad</returns>
        private bool CheckResponseStructure(int length, KACOHWAddress hwAddress)
        {
            // Frame rule: first byte LF, second byte '*', last byte CR; a reply that starts with
            // LF, '*', '0', '7', '0' passes the checks below for address 7 and request code 0.
            if (m_ReadBuffer[0] != (byte)'\x0A' || m_ReadBuffer[length - 1] != (byte)'\x0D' || m_ReadBuffer[1] != (byte)'*')
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                                "Response check error : Wrong start or end signature <LF>* ... <CR>"));
                return false;
            }

            try
            {
                // Bytes 2 and 3 are the two-digit address. Non-numeric text throws and the catch
                // logs bytes 2 to 4, while a plain address mismatch returns false without logging.
                int deviceAddress = XmlConvert.ToInt32(Encoding.ASCII.GetString(m_ReadBuffer, 2, 2));
                if (deviceAddress != hwAddress.DeviceAddress)
                {
                    return false;
                }

                // Byte 4 is compared with the request code only when it is a digit; any other
                // character there is accepted.
                if (Char.IsDigit((char)m_ReadBuffer[4]) && (ushort)(m_ReadBuffer[4]-(byte)'0') != hwAddress.RequestCode)
                {
                    return false;
                }
            }
            catch
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                                string.Format("Response check error : Error in parsing operation {0}", Encoding.ASCII.GetString(m_ReadBuffer, 2, 3))));
                return false;
            }
            return true;
            
        }

        /// <summary>
        /// Calculates ASCII CRC of the response
        /// </summary>
        /// <param name="buffer">Buffer containing response</param>
        /// <param name="length">Buffer length</param>
        /// <returns>true - response ok, false - response bad</returns>
        private bool CheckASCIICrc(byte[] buffer, int length)
        {
            // KACOCrc.CalculateASCIICrc returns the checksum and, through crcPos, the index of the
            // received checksum byte, and only that one byte is compared. An ArgumentException
            // from the calculator is logged with its message, while other exceptions reach
            // UpdateItem's catch.
            int crcPos = 0;
            try
            {
                // Calculate CRCC0 checksum
                byte crcC0 = KACOCrc.CalculateASCIICrc(buffer, length, out crcPos);

                if (crcC0 == buffer[crcPos]) return true;
            }
            catch (ArgumentException a)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(a.Message));
                return false;
            }

            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                            "Response check error : CRC doesn't match"));
            return false;
        }

        /// <summary>
        /// Checks CCITT-type 16bit CRC of the received response
        /// </summary>
        /// <param name="buffer">Buffer containing response</param>
        /// <param name="length">Buffer length</param>
        /// <returns>true - response ok, false - reponse bad</returns>
        private bool CheckCCITTCrc(byte[] buffer, int length)
        {
            // Fewer than five bytes cannot hold the four hex digits plus the final byte, so such
            // replies are rejected before any indexing.
            if (length < 5)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                                string.Format("Response check error : CRC calculation - Too short response")));
                return false;
            }
            try
            {
                // Calculate CRC16 checksum
                ushort crc = KACOCrc.CalculateCrc16_CCITT(buffer, 1, length - 6);
                // Find received CRC value in the response
                string receivedCrcStr = Encoding.ASCII.GetString(buffer, length - 5, 4);

                // The CRC covers bytes 1 to length-6, and the received value is the four hex
                // characters just before the final byte; with length 100, bytes 1..94 are checked
                // against the text at 95..98. Non-hex text makes Parse throw, which the catch logs
                // as a calculation error.
                if (crc == UInt16.Parse(receivedCrcStr, System.Globalization.NumberStyles.HexNumber)) return true;

                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                                "Response check error : CRC doesn't match"));
                return false;

            }
            catch
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                                string.Format("Response check error : CCITT CRC calculation error")));
            }

            return false;
        }

        /// <summary>
        /// Checks 8-bit CRC of the received response
        /// </summary>
        /// <param name="buffer">Buffer containing response</param>
        /// <param name="length">Buffer length</param>
        /// <returns>true - response ok, false - reponse bad</returns>
        private bool CheckStringBoxCrc(byte[] buffer, int length)
        {
            byte calcCrc = 0;
            // Sums every byte except the last two, with byte wraparound, and compares the result
            // with the second-to-last byte; for a 10-byte reply, bytes 0..7 are checked against
            // byte 8, and the last byte takes no part.
            for (int j = 0; j < length - 2; j++)
            {
                calcCrc += buffer[j];
            }
            if (calcCrc == buffer[length - 2])  return true;

            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                                string.Format("Response check error : CRC doesn't match")));

            return false;
        }

        /// <summary>
        /// Communication error event
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError;

        /// <summary>
        /// Initializes driver after assigning a channel to it
        /// </summary>
        /// <param name="init_data">Initialization data of the driver</param>
        public void InitDriver(IDriverInitializationData init_data)
        {
            // Parameters are created only when missing, so settings loaded earlier are kept.
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new KACODriverParams();
            }

            try
            {
                // The channel must already be assigned, because only
                // ClientDataUpdateChannelException is caught here. An open failure raises the
                // error event with a null item, so handlers must accept null.
                m_ClientChannel.Open();
                if (m_DriverParameters == null)
                {
                    m_DriverParameters = new KACODriverParams();
                }
                
            }
            catch (ClientDataUpdateChannelException)
            {
                // Treat this as communication failure and notify listeners
                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, null);
                }
            }
        }

        /// <summary>
        /// Guid of the driver
        /// </summary>
        public Guid DriverGuid
        {
            get
            {
                return DriverGUID;
            }
        }

        /// <summary>
        /// Description of the driver
        /// </summary>
        public string DriverDescription
        {
            get
            {
                return "KACO - solar inverters";
            }
        }

        /// <summary>
        /// Checks if driver supports a certain type of communication channel
        /// </summary>
        /// <param name="channel_type_guid">Guid of requested channel type</param>
        /// <returns>true - channel type supported; false - channel type not supported</returns>
        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Exactly one channel type is accepted, identified by this fixed GUID.
            return (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"));
        }

        /// <summary>
        /// Returns items related to the specified item of a certain relation.
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="relation">Relation of item</param>
        /// <returns>Related items based on criteria</returns>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            // Only the SameDevice relation yields items; any other relation returns an empty
            // array.
            ArrayList retItems = new ArrayList();

            KACOHWAddress itemAddress = item.CommVariable.CommunicationParameters as KACOHWAddress;

            switch (relation)
            {
                    // all items from the same device
                case ItemRelation.SameDevice:
                    foreach (UpdaterItem itm in m_RegisteredItems)
                    {
                        KACOHWAddress curAddress = itm.CommVariable.CommunicationParameters as KACOHWAddress;
                        // Same device means same address and request code, that is, items filled
                        // from one read reply; the given item itself is included when registered,
                        // and items with other parameter types are skipped.
                        if (curAddress != null && itemAddress.DeviceAddress == curAddress.DeviceAddress && itemAddress.RequestCode == curAddress.RequestCode)
                        {
                            retItems.Add(itm);
                        }
                    }
                    break;
            }

            UpdaterItem[] ret = new UpdaterItem[retItems.Count];
            retItems.CopyTo(ret);

            return ret;
        }

        /// <summary>
        /// Registers all the items of the channel.
        /// </summary>
        /// <param name="items_list"></param>
        public void RegisterData(UpdaterItemsList items_list)
        {
            // UpdateItem, WriteItem and GetRelatedItems all index this list, so it must be
            // registered before any of them run.
            m_RegisteredItems = items_list;
        }

        /// <summary>
        /// Performs driver dependent specific function.
        /// </summary>
        /// <param name="in_params">In parameters</param>
        /// <param name="out_params">Out parameters with function results</param>
        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            // No special functions exist; callers always receive null out parameters.
            out_params = null;
        }


        /// <summary>
        /// Use this method to perform driver cleanup upon ScreenEditor exit
        /// </summary>
        public void StopDriver()
        {
            // Does nothing when no channel was ever assigned.
            if (m_ClientChannel != null)
            {
                m_ClientChannel.Close();
            }
        }

        /// <summary>
        /// Creates communication parameters for a variable after driver has been assigned to the variable.
        /// If a driver uses communication parameters then an instance of communication parameters take
        /// must be created and assigned to variable.CommunicationParameters property.
        /// Do nothing if the channel does not need a communication parameters.
        /// </summary>
        /// <param name="variable">Variable to create a parameter for</param>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable == null)
                return;

            // Every variable gets a new KACOHWAddress with its default settings, replacing any
            // previous parameters; a null variable is ignored.
            variable.CommunicationParameters = new KACOHWAddress();
        }

        /// <summary>
        /// Assigns a channel to this driver. Before that channels, is already assigned.
        /// </summary>
        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }
            set
            {
                // Any other channel type, and null, is rejected with ArgumentException, so only a
                // client channel is ever stored.
                if (!(value is IClientDataUpdateChannel))
                    throw new System.ArgumentException("KACO driver: Channel must implement IClientDataUpdateChannel");

                m_ClientChannel = value as IClientDataUpdateChannel;
            }
        }

        /// <summary>
        /// Driver parameters
        /// </summary>
        public IDriverParameters DriverParameters
        {
            get
            {
                return m_DriverParameters;
            }
            set
            {
                // A value of another type is stored as null because the as-cast yields null;
                // SaveToXML then falls back to defaults.
                m_DriverParameters = value as KACODriverParams;
            }
        }

        /// <summary>
        /// Loads variable specific settings from xml.
        /// Used for loading comm.params.
        /// </summary>
        /// <param name="variable">Variable to set parameters for</param>
        /// <param name="comm_params_reader">Reader from which settings are read</param>
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            // Parsing is left to KACOHWAddress, and the variable's parameters are replaced only
            // after loading returns.
            KACOHWAddress comm_params = new KACOHWAddress();
            comm_params.LoadCommunicationParametersFromXML(comm_params_reader);

            variable.CommunicationParameters = comm_params;
        }

        /// <summary>
        /// Loads configuration from xml
        /// </summary>
        /// <param name="reader">Configuration XML</param>
        public void LoadFromXML(System.Xml.XmlReader reader)
        {
            // Existing settings are discarded first, so elements missing from the XML leave
            // KACODriverParams defaults rather than the previous values.
            m_DriverParameters = new KACODriverParams();
            if (m_DriverParameters == null)
            {
                return;
            }
            // Reads forward until the DriverParams end tag; elements with other names and empty
            // elements are skipped.
            while (Shared.Auxiliary.ReadAndMoveToContent(reader))
            {
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    switch (reader.LocalName)
                    {
                        case "ResponseTimeout":
                            try
                            {
                                // Text that is not an integer falls back to 1500 here, and to 500
                                // for the delay below.
                                m_DriverParameters.ResponseTimeout = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch
                            {
                                m_DriverParameters.ResponseTimeout = 1500;
                            }
                            break;
                        case "DelayBetweenTelegrams":
                            try
                            {
                                m_DriverParameters.DelayBetweenTelegrams = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch
                            {
                                m_DriverParameters.DelayBetweenTelegrams = 500;
                            }
                            break;
                    }
                }

                // Returning at the DriverParams end tag leaves the reader positioned there for the
                // caller instead of consuming the content that follows.
                if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                {
                    // End of your configuration ==> return
                    return;
                }
            }
        }

        /// <summary>
        /// Stores configuration to xml
        /// </summary>
        /// <param name="writer">Configuration XML</param>
        public void SaveToXML(XmlWriter writer)
        {
            if (m_DriverParameters == null)
            { 
                m_DriverParameters = new KACODriverParams();
            }

            // Writes the two elements LoadFromXML reads back, as invariant XML integer text.
            writer.WriteElementString("ResponseTimeout", XmlConvert.ToString(m_DriverParameters.ResponseTimeout));
            writer.WriteElementString("DelayBetweenTelegrams", XmlConvert.ToString(m_DriverParameters.DelayBetweenTelegrams));
        }

        #endregion
    }
}
