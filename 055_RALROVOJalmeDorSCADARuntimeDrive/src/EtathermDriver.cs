/*
 * Talks to Etatherm controllers over a client channel. Each read or write builds a frame in a
 * shared write buffer, sends it up to three times, and checks the reply in a shared read buffer by
 * header, RTU address and checksum. Before an RTU's first data access, its 16 per-valve
 * temperature transformations are read and cached by RTU address, and InitDriver clears that
 * cache. UpdateItem fetches a block of valve temperatures or one set temperature and stores
 * transformed values, while WriteItem accepts only set-temperature items. Failures raise
 * OnCommunicationError with the affected item.
 */
using System;
using VariableCommunicationBlockType = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationBlockStatus;
using System.Xml;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Etatherm
{
	/// <summary>
	/// DataUpdater driver for Etatherm devices
	/// </summary>
	public class EtathermDriver : IClientUpdatesDriver
    {
		/// <summary>
		/// The async members run the synchronous operation on the caller's thread and return an
		/// already completed task, which is why SupportsAsync reports false and cancellation has
		/// nothing to do.
		/// </summary>
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new EtathermDriverParameters();
		public string DefaultName => "etathermDriver";
		/// <summary>
		/// Persistence goes through LegacyXmlSerialization with LoadFromXML and SaveToXML passed as
		/// the callbacks.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/// <summary>
		/// Channel type GUID that SupportsChannel compares against. It is distinct from DriverGUID,
		/// which identifies the driver and is also returned by EtathermHWAddress.DriverGuid.
		/// </summary>
		private static readonly Guid MyGuid = new Guid( "2974506A-1C82-4423-ACA9-761A6629E2DE");

		/// <summary>
		/// This guid identifies this driver
		/// </summary>
        public static readonly Guid DriverGUID = new Guid("E0F0010F-156C-4b08-8410-2107D8CE6CDC");
		/// <summary>
		/// Supplies ResponseTimeout for every exchange and PauseBetweenRequests for UpdateItem.
		/// LoadFromXML and the DriverParameters setter replace the whole object.
		/// </summary>
		private EtathermDriverParameters m_DriverParameters;

		private IClientDataUpdateChannel m_ClientChannel;
		/// <summary>
		/// Set by RegisterData. ParseTemperatures and GetRelatedItems iterate it, so items must be
		/// registered before the first update.
		/// </summary>
		private UpdaterItemsList m_RegisteredItems = null;
		
		/// <summary>
		/// Single request and response buffers reused by every exchange. Parsing reads straight out
		/// of m_ReadBuffer after an exchange, so driver calls must not overlap, and a reply is only
		/// valid until the next request.
		/// </summary>
		byte[] m_ReadBuffer = new byte[512];
		byte[] m_WriteBuffer = new byte[512];
        /// <summary>
        /// Maps an RTU address to 16 per-valve transformations indexed by valve address. WriteItem
        /// and UpdateItem fill it lazily through ReadTransformations, and InitDriver empties it. An
        /// RTU whose read failed is not stored, so the read is tried again on the next call.
        /// </summary>
        private Dictionary<int, TempTransformation[]> m_TransformationDictionary = new Dictionary<int,TempTransformation[]>();

        public EtathermDriver()
        {
            m_DriverParameters = new EtathermDriverParameters();
        }

        #region LowLevel operations

        /// <summary>
        /// Builds an 11-byte read frame: 0x10 0x01, unit and address big-endian, a length/command
        /// byte, 0x02, the checksum of bytes 0-7 high byte first, and a trailing 0xFF. The length
        /// nibble holds readLength/2 - 1 with command 0x8, so readLength 16 gives 0x78 and
        /// readLength 2 gives 0x08. Only even lengths from 2 to 32 fit the four bits; larger ones
        /// wrap in the mask.
        /// </summary>
        int BuildReadRequest(int unit, int address, int readLength)
        {
            m_WriteBuffer[0] = 0x10;
            m_WriteBuffer[1] = 0x01;
            SetUInt16ToBufferBE((ushort)unit, m_WriteBuffer, 2);
            SetUInt16ToBufferBE((ushort)address, m_WriteBuffer, 4);
            m_WriteBuffer[6] = (byte)(((((readLength / 2) - 1) & 0xF) << 4) | 0x8);
            m_WriteBuffer[7] = 0x02;
            UInt16 crc = CalculateCrc(m_WriteBuffer, 0, 8);
            m_WriteBuffer[8] = (byte)((crc >> 8) & 0xFF);
            m_WriteBuffer[9] = (byte)(crc & 0xFF);
            m_WriteBuffer[10] = 0xFF;
            int requestLength = 11;

            return requestLength;
        }

        /// <summary>
        /// Builds a write frame around data the caller has already placed from offset 7; this
        /// method never touches those bytes. The length nibble holds writeLength - 1 with command
        /// 0xC, the checksum covers bytes 0 to writeLength + 6, and two 0xFF bytes follow. For
        /// writeLength 1, byte 6 is 0x0C, the checksum sits at 8-9, 0xFF at 10-11, and the returned
        /// length is 12.
        /// </summary>
        int BuildWriteRequest(int unit, int address, int writeLength)
        {
            m_WriteBuffer[0] = 0x10;
            m_WriteBuffer[1] = 0x01;
            SetUInt16ToBufferBE((ushort)unit, m_WriteBuffer, 2);
            SetUInt16ToBufferBE((ushort)address, m_WriteBuffer, 4);
            m_WriteBuffer[6] = (byte)((((writeLength - 1) & 0xF) << 4) | 0xC);
            UInt16 crc = CalculateCrc(m_WriteBuffer, 0, writeLength + 7);
            SetUInt16ToBufferBE(crc, m_WriteBuffer, writeLength + 7);
            m_WriteBuffer[writeLength + 9] = 0xFF;
            m_WriteBuffer[writeLength + 10] = 0xFF;

            return writeLength + 11;
        }

        /// <summary>
        /// Checks a reply laid out as 0xFF 0xFF 0x10 0x17, a 2-byte RTU address,
        /// expectedDataPartLength data bytes from offset 6, a 2-byte command/valve field, then the
        /// checksum: 10 + expectedDataPartLength bytes in all. A header, RTU or checksum mismatch
        /// fails the check, and the reason is logged only while the port monitor is active.
        /// </summary>
        bool CheckResponse(int expectedDataPartLength, int rtuAddress, int valveAddress)
		{
            if (m_ReadBuffer[0] != 0xFF ||  m_ReadBuffer[1] != 0xFF || m_ReadBuffer[2] != 0x10 || m_ReadBuffer[3] != 0x17)
            {
                if(m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent (new TransmittedDataDescription("CheckResponse: Unexpected response header."));
                }
                return false;
            }

            int parsedRtuAddress = GetInt16FromBufferBE(m_ReadBuffer, 4);
            if (rtuAddress != parsedRtuAddress)
            {
                if(m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent (new TransmittedDataDescription(string.Format("CheckResponse: Wrong rtuAddress. Expected \"{0}\", parsed \"{1}\"", rtuAddress, parsedRtuAddress)));
                }
                return false;
            }

            // The checksum covers everything after the two 0xFF lead bytes up to the end of the
            // command/valve field and sits right after it. For a 2-byte data part it covers bytes
            // 2-9 and is read from 10-11.
            UInt16 crc = CalculateCrc(m_ReadBuffer, 2, 6 + expectedDataPartLength);
            UInt16 actualCrc = GetInt16FromBufferBE(m_ReadBuffer, 8 + expectedDataPartLength);
            if (crc != actualCrc)
            {
                if(m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent (new TransmittedDataDescription(string.Format("CheckReponse: Bad crc. Calculated \"{0:X4}\", parsed \"{1:X4}\"", crc, actualCrc)));
                }
                return false;
            }

            // A nonzero command/valve field is only reported to the port monitor; it does not
            // reject the reply.
            UInt16 commandAndValveAddress = GetInt16FromBufferBE(m_ReadBuffer, 6 + expectedDataPartLength);
            if (commandAndValveAddress != 0 && m_ClientChannel.PortMonitorActive)
            {
                m_ClientChannel.LaunchDataTransmissionEvent (new TransmittedDataDescription("CheckReponse: Wrong command or valveAddress."));
            }

			return true;
		}

        /// <summary>
        /// Two-byte checksum: the high byte is the sum of all bytes wrapped modulo 256, the low
        /// byte their XOR, each then XORed with 0xAA. For bytes 0x10 0x17 the sum is 0x27 and the
        /// XOR 0x07, giving 0x8DAD.
        /// </summary>
        UInt16 CalculateCrc(byte[] buffer, int startOffset, int length)
        {
            byte crcHi = 0;
            byte crcLo = 0;

            for (int i = 0; i < length; ++i)
            {
                crcHi += buffer[startOffset + i];
                crcLo ^= buffer[startOffset + i];
            }

            crcHi ^= 0xAA;
            crcLo ^= 0xAA;

            UInt16 retval = (ushort)((crcHi << 8) | crcLo);
            return retval;
        }

        UInt16 GetInt16FromBufferBE(byte[] buffer, int offset)
        {
            return (UInt16)((buffer[offset] << 8) | buffer[offset + 1]);
        }

        /// <summary>
        /// Writes the value high byte first and returns the offset just past it.
        /// </summary>
        int SetUInt16ToBufferBE(UInt16 value, byte[] buffer, int offset)
        {
            buffer[offset] = (byte)((value >> 8) & 0xFF);
            buffer[offset + 1] = (byte)(value & 0xFF);
            return offset + 2;
        }

		/// <summary>
		/// Sends the write frame up to three times and succeeds on the first 12-byte reply (a
		/// 2-byte data part) that passes CheckResponse. A short read is logged as a timeout even
		/// when the port monitor is off, and a reply that fails the check is simply sent again.
		/// </summary>
		bool SendWriteRequestAndReceiveResponse(int unit, int address, int writeLength)
		{
			int requestLength = BuildWriteRequest(unit, address, writeLength);

			int triesCount = 0;

			do
			{
				triesCount++;
                m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);

				// ResponseTimeout is in milliseconds and applies to each attempt, so a silent
				// device costs up to three timeouts.
				int actualLength  = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 12, TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));

				if (actualLength < 12)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(
                        new TransmittedDataDescription("Response timeout. Expected 12 bytes.")
						);
				}
				else if (CheckResponse(2, unit, address))
				{
					return true;
				}
			}
			while (triesCount < 3);

			return false;		
		}

		/// <summary>
		/// Uses the same three-attempt scheme as the write path, but reads 10 + expectedDataLength
		/// bytes. On success the data part sits in m_ReadBuffer from offset 6.
		/// </summary>
		bool SendReadRequestAndReceiveResponse(int unit, int address, int expectedDataLength)
		{
			int requestLength = BuildReadRequest(unit, address, expectedDataLength);

            int triesCount = 0;

            do
            {
                triesCount++;
                m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);

                int actualLength = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, expectedDataLength + 10, TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));
                
                if (actualLength < expectedDataLength + 10)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(
                        new TransmittedDataDescription(string.Format("Response timeout. Expected {0} bytes.", expectedDataLength + 10))
                    );
                }
                else if (CheckResponse(expectedDataLength, unit, address))
                {
                    return true;
                }
            }
            while (triesCount < 3);
			
			return false;		
		}

        /// <summary>
        /// Spreads one 16-byte block read over every registered item with this RTU and kind,
        /// skipping items flagged SkipReading, so one request refreshes all valves of the RTU. The
        /// byte for a valve is at offset 6 + valve address, which needs valve addresses 0-15 and
        /// the RTU's transformations already cached.
        /// </summary>
        private void ParseTemperatures(EtathermVariableKind temperatureKind, int rtuAddress)
        {
            for (int itemIndex = 0; itemIndex < m_RegisteredItems.Count; ++itemIndex)
            {
                UpdaterItem item = m_RegisteredItems[itemIndex];
                if ((item.CommVariable.CommunicationBlock & VariableCommunicationBlockType.SkipReading) == VariableCommunicationBlockType.SkipReading)
                {
                    continue;
                }

                EtathermHWAddress commParams = item.CommVariable.CommunicationParameters as EtathermHWAddress;

                if (rtuAddress != commParams.RtuAddress || temperatureKind != commParams.VariableKind)
                {
                    continue;
                }
                // Only the low 5 bits carry the code (0-31). For example, a byte 0x35 yields 0x15
                // = 21 before the per-valve transformation.
                int rawTemperature = m_ReadBuffer[6 + commParams.ValveAddress] & 0x1F;
                rawTemperature = (int)m_TransformationDictionary[rtuAddress][commParams.ValveAddress].DirectTransform(rawTemperature);
                // Stored as the registered value with NowAndGood attributes; the variable's own
                // multiplier and offset are applied on top.
                m_RegisteredItems[itemIndex].CommVariable.SetInt64Value(ValueSelection.RegisteredValue, rawTemperature, RuntimeValueAttributes.NowAndGood, ValueTransformation.ApplyMultiplierAndOffset);
            }
        }

        /// <summary>
        /// Reads one 16-byte block per valve at 0x1100 | valve &lt;&lt; 4, so valve 3 reads 0x1130,
        /// and parses the third data byte, m_ReadBuffer[8], into that valve's transformation. Any
        /// failed read abandons the whole set and returns null, so nothing partial gets cached.
        /// </summary>
        TempTransformation[] ReadTransformations(int rtuAddress)
        {
            TempTransformation[] retval = new TempTransformation[16];
            if(m_ClientChannel.PortMonitorActive)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(
                    new TransmittedDataDescription(string.Format("Reading temperature offsets for RTU address {0}.", rtuAddress))
                );
            }

            for (int valve = 0; valve < retval.Length; ++valve)
            {
                bool readResult = SendReadRequestAndReceiveResponse(rtuAddress, 0x1100 | (valve << 4), 16);
                if (!readResult)
                {
                    if(m_ClientChannel.PortMonitorActive)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(
                            new TransmittedDataDescription("Read of temperature offsets failed.")
                        );
                    }
                    return null;
                }
                retval[valve] = TempTransformation.Parse(m_ReadBuffer[8]);
            }

            if(m_ClientChannel.PortMonitorActive)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(
                    new TransmittedDataDescription("Read of temperature offsets done.")
                );
            }
            return retval;
        }
        #endregion


		#region IDataUpdatingDriver Members

        /// <summary>
        /// Writes a set temperature for one valve after reopening a closed channel and making sure
        /// the RTU's transformations are cached. Every failure returns false. All failures except
        /// the not-writeable refusal also raise OnCommunicationError.
        /// </summary>
        public bool WriteItem(UpdaterItem itemToWrite)
        {
            try
            {
                if (!m_ClientChannel.Opened)
                {
                    m_ClientChannel.Open();
                    m_ClientChannel.ClearInput();
                    if(m_ClientChannel.PortMonitorActive)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(
                            new TransmittedDataDescription("WriteItem: Channel reopened.")                                                        
                        );
                    }
                }

                EtathermHWAddress commParams = itemToWrite.CommVariable.CommunicationParameters as EtathermHWAddress;

                // The transformations are read before the writability check, so even an item that
                // is then refused costs the 16 reads for a new RTU.
                if (!m_TransformationDictionary.ContainsKey(commParams.RtuAddress))
                {
                    TempTransformation[] currentRtuTransformations = ReadTransformations(commParams.RtuAddress);

                    if (currentRtuTransformations != null)
                    {
                        m_TransformationDictionary.Add(commParams.RtuAddress, currentRtuTransformations);
                    }
                    else
                    {
                        if (m_OnCommunicationError != null)
                        {
                            m_OnCommunicationError(this, itemToWrite);
                        }

                        return false;
                    }
                }

                if (commParams.VariableKind != EtathermVariableKind.SetTemperature)
                {
                    if (m_ClientChannel.PortMonitorActive)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(
                            new TransmittedDataDescription(string.Format("Variable '{0}' is not writeable.", commParams))
                        );
                    }

                    return false;
                }
                
                RuntimeValueAttributes attrs;
                // The execution value is taken without the variable's multiplier and offset, then
                // cast to byte, which keeps only its low 8 bits.
                byte value = (byte) itemToWrite.CommVariable.GetInt64(ValueSelection.ExecutionValue, out attrs, ValueTransformation.RemoveMultiplierAndOffset);
                // The data byte must go into offset 7 after any ReadTransformations call, because
                // BuildReadRequest writes 0x02 there. The reverse transformation turns the value
                // back into a device code; with k 3 and q 3, 39 becomes 10.
                m_WriteBuffer[7] = (byte)m_TransformationDictionary[commParams.RtuAddress][commParams.ValveAddress].ReverseTransfrom(value);
                // Register 0x1200 + valve * 16 + 8 is the one UpdateItem reads for set
                // temperatures; valve 2 gives 0x1228.
                bool writeResult = SendWriteRequestAndReceiveResponse(commParams.RtuAddress, 0x1200 + (commParams.ValveAddress * 16 + 8), 1);

                if (!writeResult)
                {
                    if (m_OnCommunicationError != null)
                    {
                        m_OnCommunicationError(this, itemToWrite);
                    }

                    return false;
                }
                return true;
            }
            catch (Exception ex)
			{
                // Leftover input is discarded after an exception so stray bytes are not taken as
                // the start of the next reply.
                if (m_ClientChannel.Opened)
                {
                    m_ClientChannel.ClearInput();
                }
				m_ClientChannel.LaunchDataTransmissionEvent(
                    new TransmittedDataDescription(string.Format("WriteItem: Unhandled exception {0}", ex.Message))
				);
                if (m_OnCommunicationError != null)
                {
                    m_OnCommunicationError(this, itemToWrite);
                }
				return false;
			}
        }

        /// <summary>
        /// Refreshes one item. Real and transmitted temperatures come as a 16-byte block that
        /// updates every matching item of the RTU, while a set temperature is read as a 2-byte
        /// register for this item alone. Reopening a closed channel is logged here even with the
        /// port monitor off, unlike in WriteItem.
        /// </summary>
        public void UpdateItem(UpdaterItem itemToUpdate)
		{
			try
			{
				if (!m_ClientChannel.Opened)
				{
					m_ClientChannel.Open();
					m_ClientChannel.ClearInput();
                    m_ClientChannel.LaunchDataTransmissionEvent(
					    new TransmittedDataDescription(string.Format("UpdateItem: Channel reopened."))
                    );
				}

                EtathermHWAddress commParams = itemToUpdate.CommVariable.CommunicationParameters as EtathermHWAddress;

                if (!m_TransformationDictionary.ContainsKey(commParams.RtuAddress))
                {
                    TempTransformation[] currentRtuTransformations = ReadTransformations(commParams.RtuAddress);
                    
                    if (currentRtuTransformations != null)
                    {
                        m_TransformationDictionary.Add(commParams.RtuAddress, currentRtuTransformations);
                    }
                    else
                    {
                        if (m_OnCommunicationError != null)
                        {
                            m_OnCommunicationError(this, itemToUpdate);
                        }
                        
                        return;
                    }
                }
                          
                // Stays true unless the chosen read passes its checks, so a failed exchange raises
                // the error event once, after the switch.
                bool updateFailed = true;
                switch (commParams.VariableKind)
                {
                    case EtathermVariableKind.RealTemperature:
                        {
                            // RealTemperature is read from block 0x60 and TransmittedTemperature
                            // from 0x70, with 16 data bytes each.
                            if (SendReadRequestAndReceiveResponse(commParams.RtuAddress, 0x60, 0x10))
                            {
                                ParseTemperatures(EtathermVariableKind.RealTemperature, commParams.RtuAddress);
                                updateFailed = false;
                            }
                        }
                        break;
                    case EtathermVariableKind.TransmittedTemperature:
                        {
                            if (SendReadRequestAndReceiveResponse(commParams.RtuAddress, 0x70, 0x10))
                            {
                                ParseTemperatures(EtathermVariableKind.TransmittedTemperature, commParams.RtuAddress);
                                updateFailed = false;
                            }
                        }
                        break;
                    case EtathermVariableKind.SetTemperature:
                        {
                            if (SendReadRequestAndReceiveResponse(commParams.RtuAddress, 0x1200 + (commParams.ValveAddress * 16 + 8), 0x2))
                            {
                                // The code is the low 5 bits of the first data byte, transformed
                                // with this valve's own k and q.
                                int temperature = (int)(m_ReadBuffer[6] & 0x1F);
                                temperature = (int)m_TransformationDictionary[commParams.RtuAddress][commParams.ValveAddress].DirectTransform(temperature);
                                itemToUpdate.CommVariable.SetInt64Value(ValueSelection.RegisteredValue, temperature, RuntimeValueAttributes.NowAndGood, ValueTransformation.ApplyMultiplierAndOffset);
                                updateFailed = false;
                            }
                        }
                        break;
                    // Any other kind, such as a number parsed into the enum, writes back the
                    // current registered value and attributes unchanged and returns without an
                    // error event or pause.
                    default:
                        {
                            RuntimeValueAttributes attrs;
                            object obj = itemToUpdate.CommVariable.GetValue(ValueSelection.RegisteredValue, out attrs, ValueTransformation.None);
                            itemToUpdate.CommVariable.SetValue(ValueSelection.RegisteredValue, obj, attrs, ValueTransformation.None);
                        }
                        return;
                }
                if (updateFailed && m_OnCommunicationError != null)
                {
                    m_OnCommunicationError(this, itemToUpdate);
                }
                // Runs after every handled kind, whether the read succeeded or not; the ushort is
                // taken as milliseconds.
                Thread.Sleep(m_DriverParameters.PauseBetweenRequests);
			}
			catch (Exception ex)
			{                
				// Recovery matches WriteItem: clear input if the channel is still open, log the
				// exception, and raise the error event; no pause follows.
				if (m_ClientChannel.Opened)
				{
					m_ClientChannel.ClearInput();
				}
				m_ClientChannel.LaunchDataTransmissionEvent(
                    new TransmittedDataDescription(string.Format("UpdateItem: Unhandled exception {0}", ex.Message))
				);
                if (m_OnCommunicationError != null)
                {
                    m_OnCommunicationError(this, itemToUpdate);
                }
			}
		}

        /// <summary>
        /// Opens the channel, discards pending input and empties the transformation cache, so each
        /// RTU's offsets are read again on its next access. Only channel exceptions are caught, and
        /// they raise OnCommunicationError with a null item.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                m_ClientChannel.Open();
                m_ClientChannel.ClearInput();
                m_TransformationDictionary.Clear();
            }
            catch (ClientDataUpdateChannelException)
            {
                if (m_OnCommunicationError != null)
                {
                    m_OnCommunicationError(this, null);
                }
            }
        }

        public Guid DriverGuid
        {
            get 
            { 
                return DriverGUID;
            }
        }

        /// <summary>
        /// Only SameChannel is handled. It returns every registered item whose RTU address matches,
        /// including the given item if it is registered. Any other relation yields an empty array.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			ArrayList tmp = new ArrayList();
            
			EtathermHWAddress address1 = item.CommVariable.CommunicationParameters as EtathermHWAddress;
			switch (relation)
			{
				case ItemRelation.SameChannel:
                    
                    foreach (UpdaterItem tmp_item in m_RegisteredItems)
					{
						EtathermHWAddress address2 = tmp_item.CommVariable.CommunicationParameters as EtathermHWAddress;
						 if ((address2.RtuAddress == address1.RtuAddress))
						 {
							 tmp.Add(tmp_item);
						 }
					}				
					break;
				
			}
			UpdaterItem[] retval = new UpdaterItem[tmp.Count];
			tmp.CopyTo(retval);
			return retval;
		}

        public bool SupportsChannel( Guid channel_type_guid ) 
        {
            return channel_type_guid == MyGuid;
        }

        public void RegisterData( UpdaterItemsList items_list )
		{
			m_RegisteredItems = items_list;
		}

        public void StopDriver()
        {
            if (m_ClientChannel != null)
            {
                m_ClientChannel.Close();
            }
        }

        /// <summary>
        /// Backing field for OnCommunicationError. Add and remove run under the instance lock
        /// through MethodImplOptions.Synchronized, and every raise checks it for null first.
        /// </summary>
        event CommunicationErrorDelegate m_OnCommunicationError;
        public event CommunicationErrorDelegate OnCommunicationError
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                m_OnCommunicationError += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                m_OnCommunicationError -= value;
            }
        }
        #endregion

		#region IDataUpdater Members

		public void CreateCommunicationParameters( CommunicationVariable variable ) 
		{
            if (variable != null)
            {
                variable.CommunicationParameters = new EtathermHWAddress();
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
                // Rejects anything that is not an IClientDataUpdateChannel, null included, because
                // the exchanges rely on ReadBlock, ClearInput and the port monitor from that
                // interface.
                if (!(value is IClientDataUpdateChannel))
				{
					throw new ArgumentException("Etatherm driver: Channel must implement IClientDataUpdateChannel");
				}
                            
                m_ClientChannel = value as IClientDataUpdateChannel;
			}
		}
		#endregion

		#region IGenericDataDriver Members

        public void SpecialFunction(ISpecialFunctionInParameters in_params,out ISpecialFunctionOutParameters out_params)
        {
            // No special functions exist, so out_params is always null.
            out_params = null;
        }

		public string DriverDescription
		{
			get
			{
				return "Etatherm";
			}
		}
				
		
		public IDriverParameters DriverParameters
		{
			get
			{
				return m_DriverParameters;
			}
			set
			{
				// A value of another type leaves the field null; SaveToXML substitutes defaults in
				// that case.
				m_DriverParameters = value as EtathermDriverParameters;
			}
		}

		/// <summary>
		/// Starts from default parameters and reads child elements until the DriverParams end
		/// element. Unknown or empty elements are skipped, and a value XmlConvert cannot parse as
		/// ushort, such as 70000, keeps the default.
		/// </summary>
		public void LoadFromXML(XmlReader reader)
		{
			m_DriverParameters = new EtathermDriverParameters();

			while (Auxiliary.ReadAndMoveToContent(reader))
			{				
				if ((reader.NodeType == XmlNodeType.Element) && !reader.IsEmptyElement)
				{
					switch(reader.LocalName) 
					{
						case "ResponseTimeout":
							try 
							{
								m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16( reader.ReadString() );
								break;
							}
							catch 
							{
						
							}
							break;

						case "PauseBetweenRequests":
							try 
							{
								m_DriverParameters.PauseBetweenRequests =XmlConvert.ToUInt16( reader.ReadString() );
								break;
							}
							catch 
							{
						
							}
							break;
					}
				}
				if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Writes the two values under the element names LoadFromXML looks for.
		/// </summary>
		public void SaveToXML(XmlWriter writer)
		{
			if (m_DriverParameters == null)
			{
				m_DriverParameters = new EtathermDriverParameters();
			}
			
            writer.WriteElementString("ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString() );
            writer.WriteElementString("PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString() );
            
		}
        
		/// <summary>
		/// A fresh address is built, so any element missing from the XML keeps the
		/// EtathermHWAddress defaults.
		/// </summary>
		public void LoadCommunicationParametersFromXML( CommunicationVariable variable, XmlReader comm_params_reader )
		{
			EtathermHWAddress address = new EtathermHWAddress();
			address.LoadCommunicationParametersFromXML(comm_params_reader);
			(variable.CommunicationParameters) = address;
		}        
        #endregion
	}
}
