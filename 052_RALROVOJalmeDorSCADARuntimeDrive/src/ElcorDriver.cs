/*
 * Polls a gas-volume converter over a client data channel and writes the decoded readings into
 * communication variables. Each read builds a framed telegram in m_WriteBuffer with a three-byte
 * checksum and byte escaping, then sends it. It collects the reply into m_ReadBuffer up to a
 * carriage return, unescapes it and checks it, then parses big-endian integers, floats or BCD
 * dates at fixed offsets. Derived values combine several such reads, so each parse must finish
 * before the next read overwrites the shared reply buffer. RegisterData builds one archive storage
 * per device address, and each UpdateItem advances those storages through an initialization,
 * whole-archive and incremental state machine before reading the requested item. UpdateItem uses
 * the channel assigned through AssociatedChannel.
 */
using System;
using System.Collections;
using System.Diagnostics;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System.Collections.Generic;
using System.Threading;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elcor94
{
	public partial class ElcorDriver : IClientUpdatesDriver
	{
		/// <summary>
		/// The async members run the synchronous path and return already-completed tasks, because
		/// SupportsAsync reports false.
		/// </summary>
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new ElcorDriverParameters();
		public string DefaultName => "elcorDriver";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/// <summary>
		/// True when at least one registered item has a non-zero PriorityRefresh; false when
		/// nothing is registered yet.
		/// </summary>
		private bool GetPriorityRefreshStatus() => m_RegisteredItems != null && System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<UpdaterItem>(m_RegisteredItems), item => item.PriorityRefresh != 0);
		// Drivers GUID
		public static readonly System.Guid DriverGUID = new System.Guid("872EBB32-7542-4d04-B851-7E3449B4EA1A");

		// No of attepmts to communicate with Elcor after a communication error
		const int AttempsAfterCommFault = 5;
		/// <summary>
		/// Minimum number of seconds between two meter-time reads in the incremental archive branch
		/// of CheckArchive.
		/// </summary>
		const int MeterTimeCheckPeriode = 15;
		const int WholeArchiveUpdateGroup = 15;
		/// <summary>
		/// Replies carry five header bytes before the data, so values are parsed from index 5 plus
		/// the variable offset.
		/// </summary>
		const int DataContentOffset = 5;

		private IClientDataUpdateChannel    m_ClientChannel;

		/// <summary>
		/// Set by RegisterData; read by GetPriorityRefreshStatus and GetRelatedItems.
		/// </summary>
		private UpdaterItemsList            m_RegisteredItems;

		/// <summary>
		/// One storage per distinct device address, replaced wholesale on each RegisterData.
		/// </summary>
		private List<ElcorArchiveStorage>     m_ArchiveList;
		/// <summary>
		/// Scratch area for the ten records that ParseArchiveRecord decodes from one archive reply;
		/// each archive read overwrites it.
		/// </summary>
		private ElcorArchiveRecord[]          m_ArchiveRecords	= new ElcorArchiveRecord[10];

		/// <summary>
		/// Both buffers are shared by every exchange; DoTransformation shifts bytes toward the end
		/// of the write buffer when it inserts escapes.
		/// </summary>
		private byte[]                      m_WriteBuffer;
		private byte[]                      m_ReadBuffer;
	    
		/// <summary>
		/// Four-byte scratch used only by GetFloatFromBuffer to reorder float bytes for
		/// BitConverter.
		/// </summary>
		private byte[]                      m_ppcConvertBuffer;

		/// <summary>
		/// The last MeterTime item seen by RegisterData; archive checks also push the meter time
		/// into it when its address matches the archive being checked.
		/// </summary>
		private CommunicationVariable       m_MeterTimeCommVariable;

		private ElcorDriverParameters       m_DriverParameters;
		/// <summary>
		/// Holds the previous priority-refresh state so UpdateItem reacts only when it rises from
		/// false to true.
		/// </summary>
		private bool                        m_LastPriorityRefreshState;

		/// <summary>
		/// Constructor
		/// </summary>
		public ElcorDriver()
		{
			m_ReadBuffer			= new byte[500];
			m_WriteBuffer			= new byte[500];

			m_ppcConvertBuffer      = new byte[4];

			m_DriverParameters		= new ElcorDriverParameters();
			m_ArchiveList			= new List<ElcorArchiveStorage>();

			m_LastPriorityRefreshState = false;
		}

		/// <summary>
		/// This case is for one only item updation, all other methods
		/// are for updating Elcor by using grouping and so on...
		/// </summary>
		public  void      UpdateItem(UpdaterItem itemToUpdate)
		{
			// The channel is reopened lazily here. With EnableRTS set, the line is switched back
			// to receive right after opening, as InitDriver does.
			try
			{
				// Check if channel has been closed
				if (!m_ClientChannel.Opened)
				{
					m_ClientChannel.Open();
					if (m_DriverParameters.EnableRTS)
					{
						m_ClientChannel.IoControl(ChannelIoControlFeatures.CommunicationWayControl, 
							ChannelIoControlOptions.SwitchToReceive);
					}
				}

			    // Check, if it is necessary to refresh archive
				// Important first ! priorityRefreshStatus could be set by this method
				bool priorityRefreshStatus = GetPriorityRefreshStatus();

				// Only the false-to-true transition forces every archive to refresh. A state that
				// stays true does not re-trigger on later calls.
				if (m_LastPriorityRefreshState != priorityRefreshStatus)
				{
					if (priorityRefreshStatus == true)
					{
						for (int cnt=0;cnt<m_ArchiveList.Count;cnt++)
						{
							m_ArchiveList[cnt].ForceRefresh();
						}
					}
				}

				m_LastPriorityRefreshState = priorityRefreshStatus;


				// Perform archive check only if it it is in the parameters
				if (m_DriverParameters.ReadArchive)
					for (int cnt=0;cnt<m_ArchiveList.Count;cnt++)
				{
					// Each call advances every archive by one step of its state machine, so
					// archive work is spread across many UpdateItem calls.
					CheckArchive(m_ArchiveList[cnt]);
				}

				// Process variables
				ProcessVariable(itemToUpdate);
			}
			catch(Exception exc)
			{
				// Any failure, including the exception ProcessOneItem throws after its retries, is
				// reported on the channel. Only the archives sharing the failed item's address are
				// forced to refresh, and listeners get the item that failed.
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("UpdateItem fault:  "+exc.Message));

				ElcorHWAddress hwAddress = itemToUpdate.CommVariable.CommunicationParameters as ElcorHWAddress;

				if (hwAddress != null)
				{
					for (int cnt=0;cnt<m_ArchiveList.Count;cnt++)
					{
						if (m_ArchiveList[cnt].Address == hwAddress.Address)
							m_ArchiveList[cnt].ForceRefresh();
					}
				}

				if (OnCommunicationError != null)
					OnCommunicationError(this, itemToUpdate);
			}

			return;
		}

		/// <summary>
		/// Advances one storage by one step. In Initialization it reads the meter clock, and when
		/// the storage then asks for the whole archive it reads the index and start offset. In
		/// ReadWholeArchive it reads up to fifteen record blocks. Otherwise, at most every
		/// MeterTimeCheckPeriode seconds, it compares the meter clock with the storage and either
		/// appends the newest hourly record or falls back to Initialization.
		/// </summary>
		private void CheckArchive(ElcorArchiveStorage archiveStorage)
		{
			if (archiveStorage.UpdateMode == ElcorArchiveUpdateMode.Initialization)
			{
				// Read meter's time
				ReadElcorVariable(archiveStorage.Address, 39);
                // The date and time sit at data offset 5 of the group 39 reply, as BCD year,
                // month, day, hour, minute, second.
                System.DateTime meterTime = GetDateTimeFromBuffer(5);

				// Initialize sttistics about time difference between
				// meter and PC
				if (m_MeterTimeCommVariable != null && ((ElcorHWAddress)m_MeterTimeCommVariable.CommunicationParameters).Address == archiveStorage.Address)
					m_MeterTimeCommVariable.SetValue(ValueSelection.PrimaryValue, 
						                             meterTime, 
						                             RuntimeValueAttributes.NowAndGood, 
						                             ValueTransformation.GOT_As_Source);

				// Initialize archive storage
				archiveStorage.Initialization(meterTime);

				// If we need to read the whole archive -> read it
				if (archiveStorage.UpdateMode == ElcorArchiveUpdateMode.ReadWholeArchive)
				{
					ReadElcorVariable(archiveStorage.Address, 56);
					// Both values must be parsed before the next ReadElcorVariable, because each
					// read overwrites m_ReadBuffer.
					int maxIndex = GetInt16FromBuffer(5);
					ReadElcorVariable(archiveStorage.Address, 63);
					int startOffset = GetInt32FromBuffer(5);

					archiveStorage.PrepareStorage(meterTime, startOffset, maxIndex);
				}
			}
			else
			{
				// Do we need to read the whole archive
				if (archiveStorage.UpdateMode == ElcorArchiveUpdateMode.ReadWholeArchive)
				{
					// Reads at most fifteen blocks per call and stops early once UpdateArchive
					// moves the storage out of ReadWholeArchive.
					for (int cnt=0;cnt<15;cnt++)
					{		
						ReadElcorArchiveRecord(archiveStorage.Address, archiveStorage.CurrentArchiveOffset);
						ParseArchiveRecord();
						archiveStorage.UpdateArchive(m_ArchiveRecords);

						if (archiveStorage.UpdateMode != ElcorArchiveUpdateMode.ReadWholeArchive)
							break;
					}
				}
				else // Thick check and maybe increment values
				{
					// Perform meters time check periodically
					if ((DateTime.UtcNow - archiveStorage.LastMeterTimeCheckStamp).TotalSeconds > MeterTimeCheckPeriode)
					{
						// The stamp is taken before the read, so a failed read still delays the
						// next check by the full period.
						archiveStorage.LastMeterTimeCheckStamp = DateTime.UtcNow;

						// Read meter's time
						ReadElcorVariable(archiveStorage.Address, 39);
						System.DateTime meterTime = GetDateTimeFromBuffer(5);

						// Update statistics about time difference betweeb meter and PC
            if (m_MeterTimeCommVariable != null && ((ElcorHWAddress)m_MeterTimeCommVariable.CommunicationParameters).Address == archiveStorage.Address)
            {
              m_MeterTimeCommVariable.SetValue(ValueSelection.PrimaryValue,
                meterTime,
                RuntimeValueAttributes.NowAndGood,
                ValueTransformation.GOT_As_Source);
            }

					    ConsistencyKind consistencyKind = archiveStorage.CheckArchiveConsistency(meterTime);

						if (consistencyKind == ConsistencyKind.NextHour)
						{
							ReadElcorVariable(archiveStorage.Address, 56);
							int maxIndex = GetInt16FromBuffer(5);

							// Records come ten per block. For example, maxIndex 25 reads block
							// (25-1)/10 = 2 and uses entry (25-1)%10 = 4. With maxIndex 0, block 0
							// is read but the offset is -1, so the guard below skips the update.
							ReadElcorArchiveRecord(archiveStorage.Address, (maxIndex-1)/10);
							ParseArchiveRecord();
							int addressOffset = (maxIndex-1)%10;

							if (addressOffset >= 0)
								archiveStorage.UpdateIncrementaly(m_ArchiveRecords[addressOffset], meterTime);
						}

						// Resetting the mode makes the next call reinitialize this storage from
						// the meter clock.
						if (consistencyKind == ConsistencyKind.NotConsistent)
							archiveStorage.UpdateMode = ElcorArchiveUpdateMode.Initialization;
					}
				}
			}
		}
		public  bool      WriteItem(UpdaterItem item_to_write)
		{
			return true;
		}

		public  void      InitDriver(IDriverInitializationData init_data)
		{
			try
			{
				// Unlike UpdateItem, this switches to receive regardless of EnableRTS. Only
				// channel exceptions are caught, and they are reported with a null item.
				m_ClientChannel.Open();

				m_ClientChannel.IoControl(ChannelIoControlFeatures.CommunicationWayControl, 
				                          ChannelIoControlOptions.SwitchToReceive);
			}
			catch (ClientDataUpdateChannelException)
			{
				if (OnCommunicationError != null)
					OnCommunicationError(this, null);			
			}

			return;
		}

		public System.Guid DriverGuid
		{
			get
			{
				return DriverGUID;
			}
		}

		/// <summary>
		/// Only ItemRelation.AllItems is handled; it returns every registered item with the same
		/// device address, including the item itself. Any other relation returns an empty array.
		/// </summary>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			ArrayList relatedItemsList = new ArrayList();

			ElcorHWAddress      hwAddress = item.CommVariable.CommunicationParameters as ElcorHWAddress;

			switch(relation)
			{
				case ItemRelation.AllItems:
					
					// Add all items with joint address
					for(int cnt=0;cnt<m_RegisteredItems.Count;cnt++)
					{
						UpdaterItem TmpItem = m_RegisteredItems[cnt];
						ElcorHWAddress tmpHWAddress = TmpItem.CommVariable.CommunicationParameters as ElcorHWAddress;

						if (hwAddress.Address == tmpHWAddress.Address)
							relatedItemsList.Add(TmpItem);
					}

					break;
			}

			UpdaterItem[] retRelatedItems = new UpdaterItem[relatedItemsList.Count];
			relatedItemsList.CopyTo(retRelatedItems);

			return retRelatedItems;
		}


		public  bool      SupportsChannel(System.Guid channel_type_guid)
		{
			// Only a channel whose type id equals this exact GUID is accepted.
			if (channel_type_guid == new System.Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"))
				return true;
			else 
				return false;
		}

		/// <summary>
		/// Groups items by device address so that each address gets one archive storage.
		/// PairCommVariables receives the whole list, not just the items of that address. If
		/// several items are MeterTime, the last one in the list becomes m_MeterTimeCommVariable.
		/// </summary>
		public  void      RegisterData(UpdaterItemsList itemsList)
		{
			// Here we sepereate items to separate srtuctures according
			// to their HW addresses

			// Storage for archivs to be updated
			Dictionary<byte, ElcorArchiveStorage>	 storageDictionary = new Dictionary<byte,ElcorArchiveStorage>();

			// Slave address filter
			ElcorArchiveStorage                      tmpStorage = null;

			for(int cnt=0;cnt<itemsList.Count;cnt++)
			{
				ElcorHWAddress hwAddress = itemsList[cnt].CommVariable.CommunicationParameters as ElcorHWAddress;

				// Reading meter's time is initialized with reading archive, 
				// The second meter's time is gotted by priority refresh (RD's attribute)
                if (hwAddress.ElcorVariableType == ElcorVariableTypes.MeterTime)
                {
                    // One channel could control only one device
                    m_MeterTimeCommVariable = itemsList[cnt].CommVariable;
                }

				// TryGetValue sets tmpStorage to null when the address is new, so the value left
				// over from the previous item does not carry over.
				storageDictionary.TryGetValue(hwAddress.Address, out tmpStorage);

				if (tmpStorage == null)
				{
					// New Address -> new archive
				    tmpStorage = new ElcorArchiveStorage(hwAddress.Address, m_DriverParameters.StartHour);

					// Variables initialization
					tmpStorage.PairCommVariables(itemsList);

					// Update archive storage dictionary
					storageDictionary.Add(hwAddress.Address, tmpStorage);
			 	}
			}

			// Set List of archives
			m_ArchiveList = new List<ElcorArchiveStorage>(storageDictionary.Values);

			m_RegisteredItems = itemsList;
		}



		public  void	  StopDriver()
		{
			if (m_ClientChannel != null)
				m_ClientChannel.Close();
		}

		public event CommunicationErrorDelegate		OnCommunicationError;


		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
			{
				variable.CommunicationParameters = new ElcorHWAddress();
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
				// Any channel that is not an IClientDataUpdateChannel is rejected, so
				// m_ClientChannel is only ever a client channel or null.
				if (!(value is IClientDataUpdateChannel))
					throw new ArgumentException("Elcor driver: Channel must implment IClientDataUpdateChannel");

				m_ClientChannel = value as IClientDataUpdateChannel;
			}
		}

		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
		{
			out_params = null;
		}

		public string DriverDescription
		{
			get
			{
				return "Elcor gas-volume conversion";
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
				// A value of another parameter type becomes null through the cast; LoadFromXML and
				// SaveToXML recreate default parameters in that case.
				m_DriverParameters = value as ElcorDriverParameters;
			}
		}

		public void LoadFromXML(XmlReader reader)
		{
			// Create DriverParameters if organisation does not exist
			if (m_DriverParameters == null)
				m_DriverParameters = new ElcorDriverParameters();

			// Reads until the closing DriverParams element. Unknown or empty elements are skipped,
			// and a value that fails to convert is ignored, so the current parameter value stays.
			while(Auxiliary.ReadAndMoveToContent(reader))
			{
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					switch(reader.LocalName)
					{
                        case "ResponseTimeout":
							try { m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16(reader.ReadString());}
							catch{}
							break;
						case "EnableRTS":
							try { m_DriverParameters.EnableRTS = XmlConvert.ToBoolean(reader.ReadString()); }
							catch{}
							break;
						case "ReadArchive":
							try { m_DriverParameters.ReadArchive = XmlConvert.ToBoolean(reader.ReadString()); }
							catch{}
							break;
                        case "StartHour":
                            try { m_DriverParameters.StartHour = XmlConvert.ToInt32(reader.ReadString()); }
                            catch { }
                            break;
					}
				}

				if (reader.LocalName == "DriverParams" && 
					reader.NodeType == XmlNodeType.EndElement)
					break;
			}

			return;
		}

		/// <summary>
		/// Writes the four parameters as plain elements that LoadFromXML reads back by name, in any
		/// order.
		/// </summary>
		public void SaveToXML(XmlWriter writer)
		{
			// Create new driver parameters
			if (m_DriverParameters == null)
				m_DriverParameters = new ElcorDriverParameters();

			// Save parameters
			writer.WriteElementString("ResponseTimeout", XmlConvert.ToString(m_DriverParameters.ResponseTimeout));
			writer.WriteElementString("EnableRTS", XmlConvert.ToString(m_DriverParameters.EnableRTS));
            writer.WriteElementString("StartHour", XmlConvert.ToString(m_DriverParameters.StartHour));
			writer.WriteElementString("ReadArchive", XmlConvert.ToString(m_DriverParameters.ReadArchive));

			return;
		}

		public  void							LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			// Each variable gets its own address object, loaded from that variable's XML.
			ElcorHWAddress hwAddress = new ElcorHWAddress();

			hwAddress.LoadCommunicationParametersFromXML(comm_params_reader);

			// Set communication parameters
			variable.CommunicationParameters = (ICommunicationParameters)hwAddress;
		}

		/// <summary>
		/// Polls every 50 ms and appends whatever has arrived, succeeding as soon as the last
		/// received byte is a carriage return. ResponseTimeout is compared with the elapsed
		/// milliseconds; for example, 1000 allows up to 20 polls, and 0 still allows one poll.
		/// </summary>
		private bool ReceiveResponse(ref int responseLength)
		{
			int bytesWaited = 0;
			responseLength  = 0;

			do
			{
				bytesWaited += 50;
				Thread.Sleep(50);

				// Read bytes
				responseLength += m_ClientChannel.Read(m_ReadBuffer, responseLength, m_ReadBuffer.Length-responseLength);
				
				// Check if we have <CR> in the last byte, if end of buffer reached
				if (responseLength > 0 && m_ReadBuffer[responseLength-1] == (byte)13)
					return true;


			}while (bytesWaited < m_DriverParameters.ResponseTimeout);

			return false;
		}

		private void ReadElcorArchiveRecord(byte address, int offset)
		{
			// The returned length counts the escaped bytes plus the trailing carriage return, so
			// it is exactly what must be written.
			int writeLength = BuildArchiveReadTelegram(address, offset);
			ProcessOneItem(address, writeLength);
			ParseArchiveRecord();

			return;
		}
        // Reads specified variable - part of all variables in this group...
		private void ReadElcorVariable(byte address, byte group)
		{
			// After this returns, the checked reply for the group is in m_ReadBuffer, with data
			// starting at DataContentOffset.
			int writeLength = BuildReadTelegram(address, group);
			ProcessOneItem(address, writeLength);
		}

        //编码电子体积修正仪
        private int BuildReadTelegram(byte address, byte group)
		{
			// Frame: start byte, address, zero, group, variable count, three checksum bytes from
			// index 5, then a carriage return. The checksum covers indices 1 to 4.
			m_WriteBuffer[0] = 2;       //帧开始标识
			m_WriteBuffer[1] = address; //地址
			m_WriteBuffer[2] = (byte) 0;          // ignore
			m_WriteBuffer[3] = group; 
			m_WriteBuffer[4] = 8;                           // Number of variables to read
			InsertCRC(5);

			// Lenght of read telegram is allways 10
			// Perform characters transformation if needed
			int writeLength = DoTransformation(9);
			m_WriteBuffer[writeLength] = 13;
			writeLength ++;

			return writeLength;
		}

		private int BuildArchiveReadTelegram(byte address, int offset)
		{
			m_WriteBuffer[0] = 2;       //帧开始标识
			m_WriteBuffer[1] = address; //地址
			m_WriteBuffer[2] = (byte) 0;          // ignore
			
			// The fixed group value 13 selects the archive request, and the two bytes after the
			// count carry the block offset high byte first. For example, offset 300 is sent as
			// 0x01, 0x2C.
			m_WriteBuffer[3] = 13; 
			m_WriteBuffer[4] = 10;                           // Number of variables to read
			
			m_WriteBuffer[5] = (byte)((offset>>8) & 0xFF);
			m_WriteBuffer[6] = (byte)(offset & 0xFF);

			InsertCRC(7);

			// Perform characters transformation if needed
			int writeLength = DoTransformation(11);
			m_WriteBuffer[writeLength] = 13;
			writeLength ++;

			return writeLength;
		}

		/// <summary>
		/// Sends the prepared telegram until a valid reply arrives. Input is cleared before each
		/// write so that stale bytes are not taken as the reply. A reply that is byte-for-byte
		/// identical to the request is not accepted, which leads to another attempt. The attempt
		/// check runs before the loop condition, so the sixth pass throws whatever its result.
		/// </summary>
		private void ProcessOneItem(byte address, int writeLength)
		{
			int attemptCounter = 0;
			bool responseReceived = false;

			// try to send and receive data
			do
			{
				attemptCounter++;
				m_ClientChannel.ClearInput();
				Thread.Sleep(50); // wait to get all data in input buffer before clearing and gerring waiting for a new response

                //由于电子体积修正仪速向其发送传输格式错误的数据，该仪表不会响应，所以设置尝试次数
				m_ClientChannel.Write(m_WriteBuffer, 0, writeLength);

				int responseLength = 0;

				// wait for response
				if (!ReceiveResponse(ref responseLength))
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("\n Response timeout."));
					responseReceived = false;
				}
                else
                {
                    // Comparing lengths first means only a same-length reply can be the request
                    // itself. The first differing byte sends it to CheckResponse.
                    if (responseLength == writeLength)
                    {
                        for (int idx = 0; idx < Math.Min(m_ReadBuffer.Length, responseLength); idx++)
                        {
                            if (m_ReadBuffer[idx] != m_WriteBuffer[idx])
                            {
                                responseReceived = CheckResponse(responseLength, address);
                                break;
                            }
                        }
                    }
                    else
                    {
                        responseReceived = CheckResponse(responseLength, address);
                    }
                }

				Thread.Sleep(50); // wait some time before new atteempt

				if (attemptCounter > AttempsAfterCommFault)
					throw new ArgumentException("Communication error after "+AttempsAfterCommFault+" attemps.");
			}
			while (responseReceived == false);
		}

		/// <summary>
		/// Unescapes the reply in place, then requires byte 4 to equal the unescaped length minus
		/// one, the checksum to match, and byte 1 to equal the requested address. A failure is
		/// reported on the channel and returns false, so ProcessOneItem retries.
		/// </summary>
		private bool CheckResponse(int responseLength, byte address)
		{
			int inputLength = DoReverseTransformation(responseLength);

			if ((inputLength-1) != m_ReadBuffer[4])
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("\nBad response : Length"));
				return false;
			}

			// Check CRC
            if (!CheckCRC(inputLength - 4))
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("\nBad response : CRC"));
                return false;
            }

            if (address != m_ReadBuffer[1])
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("\nBad response : Address"));
                return false;
            }

			return true;
		}

		/// <summary>
		/// Decodes a BCD year byte: 0x24 has nibbles 2 and 4, so it becomes 24 and 2000 is added.
		/// If either nibble is above 9, the raw byte value plus 2000 is used instead.
		/// </summary>
		public int ParseYear(byte encodedYear)
		{
			int Unit = encodedYear&0x0F;
			int Decimal = (encodedYear>>4)&0x0F;

			if (Unit > 9 || Decimal > 9)
				return encodedYear+2000;

			return (Decimal*10+Unit)+2000;
		}

		/// <summary>
		/// The archive reply holds ten 20-byte records starting at index 7. Within a record, the
		/// BCD hour is at +0, the big-endian Int32 volume at +5, and the BCD year, month and day at
		/// +10, +11 and +12. For example, an hour byte of 0x23 gives 2*10+3 = 23.
		/// </summary>
		public void ParseArchiveRecord()
		{
			for (int cnt=0;cnt<10;cnt++)
			{
				int recordOffset = cnt*20+7;

				int hour = ((m_ReadBuffer[recordOffset]>>4)&0x0F)*10+(m_ReadBuffer[recordOffset]&0x0F);
				int year = ParseYear(m_ReadBuffer[recordOffset+10]);
				int month= ((m_ReadBuffer[recordOffset+11]>>4)&0x0F)*10+(m_ReadBuffer[recordOffset+11]&0x0F);
				int day	= ((m_ReadBuffer[recordOffset+12]>>4)&0x0F)*10+(m_ReadBuffer[recordOffset+12]&0x0F);

				m_ArchiveRecords[cnt].TimeStamp		= new DateTime(year, month, day, hour, 0, 0);
				m_ArchiveRecords[cnt].VolumeState	= GetInt32FromBuffer(recordOffset+5);
			}
		}

		/// <summary>
		/// This method parses answer based on database variables type...
		/// Offset has to be included because of Rd where one database variables
		/// could have 3 bytes length
		/// </summary>
		/// <param name="varOffset">Offset of required variable inside database variables</param>
		public double ParseAnalogResponse(ElcorValueTypes type, byte varOffset)
		{
			// Index depends on content offset
			int index = DataContentOffset + varOffset;

			double retValue = 0.0;

			// Value types without a case here, such as Archive, leave the result at 0.0.
			switch(type)
			{
				case ElcorValueTypes.Byte:
					retValue = m_ReadBuffer[index];
					break;
				case ElcorValueTypes.Int16:
					retValue = GetInt16FromBuffer(index);
					break;
				case ElcorValueTypes.Int32:
					retValue = GetInt32FromBuffer(index);
					break;
				case ElcorValueTypes.Real:
					retValue = GetFloatFromBuffer(index);
					break;
			}

			return retValue;
		}
        public System.DateTime GetDateTimeFromBuffer(byte offset)
        {
            int year = ParseYear(m_ReadBuffer[offset]);
            int month = ((m_ReadBuffer[offset + 1] >> 4) & 0x0F) * 10 + (m_ReadBuffer[offset + 1] & 0x0F);
            int day = ((m_ReadBuffer[offset + 2] >> 4) & 0x0F) * 10 + (m_ReadBuffer[offset + 2] & 0x0F);
            int hour = ((m_ReadBuffer[offset + 3] >> 4) & 0x0F) * 10 + (m_ReadBuffer[offset + 3] & 0x0F);
            int minute = ((m_ReadBuffer[offset + 4] >> 4) & 0x0F) * 10 + (m_ReadBuffer[offset + 4] & 0x0F);
            int second = ((m_ReadBuffer[offset + 5] >> 4) & 0x0F) * 10 + (m_ReadBuffer[offset + 5] & 0x0F);

            return new DateTime(year, month, day, hour, minute, second);
        }

		private int GetInt16FromBuffer(int offset)
		{
			// Big-endian: bytes 0x01, 0x2C give 256*1+44 = 300.
			return (256*m_ReadBuffer[offset]+m_ReadBuffer[offset+1]);
		}

		private int GetInt32FromBuffer(int offset)
		{
			int retValue = 0;
			retValue = 256*m_ReadBuffer[offset]+m_ReadBuffer[offset+1];

			// The high word is shifted into the top 16 bits, so a first byte of 0x80 or more gives
			// a negative int.
			retValue <<= 16;

			retValue |= 256*m_ReadBuffer[offset+2]+m_ReadBuffer[offset+3];

			return retValue;
		}

		private double GetFloatFromBuffer(int offset)
		{
			// BitConverter reads in host order. Copying unchanged on little-endian hosts and
			// reversing on big-endian hosts means the wire float is read least-significant byte
			// first, unlike the big-endian integers.
			if (BitConverter.IsLittleEndian)
			{
				m_ppcConvertBuffer[0]	= m_ReadBuffer[offset];
				m_ppcConvertBuffer[1]	= m_ReadBuffer[offset+1];
				m_ppcConvertBuffer[2]	= m_ReadBuffer[offset+2];
				m_ppcConvertBuffer[3]	= m_ReadBuffer[offset+3];
			}
			else
			{
				m_ppcConvertBuffer[0]	= m_ReadBuffer[offset+3];
				m_ppcConvertBuffer[1]	= m_ReadBuffer[offset+2];
				m_ppcConvertBuffer[2]	= m_ReadBuffer[offset+1];
				m_ppcConvertBuffer[3]	= m_ReadBuffer[offset];
			}

			return BitConverter.ToSingle(m_ppcConvertBuffer, 0);
		}

		private void ProcessVariable(UpdaterItem updaterItem)
		{
			CommunicationVariable commVariable = updaterItem.CommVariable;

			ElcorHWAddress hwAddress = commVariable.CommunicationParameters as ElcorHWAddress;

			// Archive Handling !!
			if (hwAddress.ElcorValueType == ElcorValueTypes.Archive)
			{
				// Archive-typed items send no telegram; their current primary value and attributes
				// are read and written back unchanged.
				RuntimeValueAttributes attr;
				object readValue = commVariable.GetValue(ValueSelection.PrimaryValue,
					out attr, ValueTransformation.No_Transformation);

				commVariable.SetValue(ValueSelection.PrimaryValue, readValue, attr, ValueTransformation.No_Transformation);
				return;
			}

			switch(hwAddress.ElcorVariableType)
			{
				case ElcorVariableTypes.TransformedVolume:

					// 1.) Read transformed volume
					ReadElcorVariable(hwAddress.Address, hwAddress.Group);
					// Each ParseAnalogResponse must run before the next ReadElcorVariable, because
					// every read overwrites m_ReadBuffer.
					double transformedVolume = ParseAnalogResponse(hwAddress.ElcorValueType, 0);

					// 2.) Reat remainder from integer
					ReadElcorVariable(hwAddress.Address, 70);
					double remainderFromInt = ParseAnalogResponse(ElcorValueTypes.Real, 0);

					// 2a, 2b.) Read 0.001m3 and 0.001 m3 (HI part) - could be transformed to one group
					ReadElcorVariable(hwAddress.Address, 37);
					double overflow_0001m3 = ParseAnalogResponse(ElcorValueTypes.Byte, 0); 
					
					// 3.) Read Ko factor
					ReadElcorVariable(hwAddress.Address, 30);
					double koFactor = ParseAnalogResponse(ElcorValueTypes.Real, 0);

					// For example, a main value of 1234, a remainder of 0.5, an overflow byte of 1
					// and a factor of 0.001 give (1234 + 0.5 + 1000000000) * 0.001 = 1000001.2345.
					double kVolume1 = (transformedVolume+remainderFromInt+1000000000.0*overflow_0001m3) * koFactor;

                    commVariable.SetDoubleValue(ValueSelection.PrimaryValue, kVolume1, RuntimeValueAttributes.NowAndGood, ValueTransformation.GOT_As_Source);
					break;
				case ElcorVariableTypes.ImmediatePressure:

					// 1.) Read pressure
					ReadElcorVariable(hwAddress.Address, hwAddress.Group);
					double pressure = ParseAnalogResponse(hwAddress.ElcorValueType, 0);

					// 2.) Read overpressure factor
					ReadElcorVariable(hwAddress.Address, 29);
					double overpressureFactor = ParseAnalogResponse(ElcorValueTypes.Real, 0);

					// The group 29 value scales the reading multiplicatively, with no offset.
					double kPressure = (pressure) * overpressureFactor;

                    commVariable.SetDoubleValue(ValueSelection.PrimaryValue, kPressure, RuntimeValueAttributes.NowAndGood, ValueTransformation.GOT_As_Source);
					break;
				
				case ElcorVariableTypes.ImmediateTemperature:

					// 1.) Read count of temperature
					ReadElcorVariable(hwAddress.Address, hwAddress.Group);
					double temp = ParseAnalogResponse(hwAddress.ElcorValueType, 0);

					// 2.) Read factor to degrees Celsiuses
					ReadElcorVariable(hwAddress.Address, 27);
					double kelvinFactor = ParseAnalogResponse(ElcorValueTypes.Real, 0);

					// 3.) Read offset
					ReadElcorVariable(hwAddress.Address, 28);
					double kelvinOffset = ParseAnalogResponse(ElcorValueTypes.Real, 0);

					// This is a linear conversion: the value from group 27 is the slope and the
					// value from group 28 is the intercept.
					double kTemp = temp*kelvinFactor + kelvinOffset;

                    commVariable.SetDoubleValue(ValueSelection.PrimaryValue, kTemp, RuntimeValueAttributes.NowAndGood, ValueTransformation.GOT_As_Source);
					break;
				case ElcorVariableTypes.RawVolume:

					// 1.) Read raw volume
					ReadElcorVariable(hwAddress.Address, hwAddress.Group);
					double rawVolume = ParseAnalogResponse(hwAddress.ElcorValueType, 0);

					// 2.) Read Ko factor
					ReadElcorVariable(hwAddress.Address, 30);
					double koFactor1 = ParseAnalogResponse(ElcorValueTypes.Real, 0);
					double kVolume2 = rawVolume*koFactor1;

                    commVariable.SetDoubleValue(ValueSelection.PrimaryValue, kVolume2, RuntimeValueAttributes.NowAndGood, ValueTransformation.GOT_As_Source);
					break;
				case ElcorVariableTypes.ArchiveLast:

					// 1.) Read raw volume
					ReadElcorVariable(hwAddress.Address, hwAddress.Group);
					double rawVolume2 = ParseAnalogResponse(hwAddress.ElcorValueType, 0);

					// 2.) Reat remainder from integer
					ReadElcorVariable(hwAddress.Address, 70);
					double remainderFromInt2 = ParseAnalogResponse(ElcorValueTypes.Real, 0);

					// 2a, 2b.) Read 0.001m3 and 0.001 m3 (HI part) - could be transformed to one group
					ReadElcorVariable(hwAddress.Address, 37);
					double overflow_0001m32 = ParseAnalogResponse(ElcorValueTypes.Byte, 0); 
					
					// 3.) Read Ko factor
					ReadElcorVariable(hwAddress.Address, 30);
					double koFactor2 = ParseAnalogResponse(ElcorValueTypes.Real, 0);

					// Same composition as TransformedVolume, except the main value comes from the
					// item's own group and value type.
					double kVolume3 = (rawVolume2+remainderFromInt2+1000000000.0*overflow_0001m32) * koFactor2;

                    commVariable.SetDoubleValue(ValueSelection.PrimaryValue, kVolume3, RuntimeValueAttributes.NowAndGood, ValueTransformation.GOT_As_Source);
					break;

				case ElcorVariableTypes.MeterTime:
					ReadElcorVariable(hwAddress.Address, 39);
			        System.DateTime meterTime = GetDateTimeFromBuffer(5);
					// This writes to the meter-time variable of the item being processed.
					commVariable.SetValue(ValueSelection.PrimaryValue, (Object)meterTime, 
						RuntimeValueAttributes.NowAndGood, ValueTransformation.GOT_As_Source);
					break;

				default:
					// Any other variable type is read from its own group and stored with no
					// further scaling.
					ReadElcorVariable(hwAddress.Address, hwAddress.Group);
					double plainValue = ParseAnalogResponse(hwAddress.ElcorValueType, 0);
                    commVariable.SetDoubleValue(ValueSelection.PrimaryValue, plainValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.GOT_As_Source);
					break;
			}
		}

        //循环检测是否匹配
		private bool CheckCRC(int offset)
		{
			byte LR, CH, DR;

			CalculateCRC(out LR, out CH, out DR, offset, m_ReadBuffer);

			if (m_ReadBuffer[offset] == LR &&
				m_ReadBuffer[offset+1] == CH &&
				m_ReadBuffer[offset+2] == DR)
				return true;

			return false;
		}

		/// <summary>
		/// Writes the checksum at offset and a carriage return right after it. For a read telegram
		/// the carriage return is overwritten by the same value after escaping.
		/// </summary>
		private void InsertCRC(int offset)
		{
			byte LR, CH, DR;

			CalculateCRC(out LR, out CH, out DR, offset, m_WriteBuffer);

			m_WriteBuffer[offset] = LR;
			m_WriteBuffer[offset+1] = CH;
			m_WriteBuffer[offset+2] = DR;
			m_WriteBuffer[offset+3] = 13;
		}
        //CRC校验计算
        private void CalculateCRC(out byte LR, out byte CH, out byte DR, int offset, byte[] buffer)
        {
            byte retVal;
            int cnt;

            retVal = (byte)0x00;
            DR = retVal;
            CH = retVal;
            LR = retVal;

            for (cnt = 1; cnt < offset; cnt++)
            {
                // LR calculation
                LR ^= buffer[cnt];
            }

            for (cnt = 1; cnt < offset; cnt++)
            {
                // CH calculation
                CH += buffer[cnt];
            }

            // DR is rotated left by one bit before each XOR, so it depends on byte order, while LR
            // and CH do not.
            for (cnt = 1; cnt < offset; cnt++)
            {
                // DR calculation                
                DR = (byte)((DR << 1) | (DR >> 7));
                DR ^= buffer[cnt];
            }

            return;
        }

        //发送传输编码处理
        private int DoTransformation(int inputByteCount)
		{
			int retLength = 0;

			int wPos = 0;

			for (int Pos = 1; Pos < inputByteCount; Pos++)
			{
				// Check, if REPLACEMENT is needed
				if (m_WriteBuffer[wPos] == 13 || 
					m_WriteBuffer[wPos] == 141 || 
					m_WriteBuffer[wPos] == 27)
				{
					// Move behinds bytes 1 place backward. Example: 0123[3]5 -> 0123[27]35
					// we move data to position wPos+1, set value at position wPos to 27
					// and value at position wPos+1 to 13, 141 or 27 (39)
					
					int movePos = m_WriteBuffer.Length-1;
					// The shift runs from the buffer end down to wPos+1, so all bytes from wPos
					// onward move one place right, and this works no matter where the telegram
					// ends.
					do
					{
						m_WriteBuffer[movePos] = m_WriteBuffer[movePos-1];
						movePos --;
					}
					while(movePos != wPos);

					// Substitution
					switch(m_WriteBuffer[wPos])
					{
						case 13:
							m_WriteBuffer[wPos] = 27;
							m_WriteBuffer[wPos+1] = 14;
							break;
						case 141:
							m_WriteBuffer[wPos] = 27;
							m_WriteBuffer[wPos+1] = 15;
							break;
						case 27:
							m_WriteBuffer[wPos] = 27;
							m_WriteBuffer[wPos+1] = 27;
							break;
					}

					retLength+=2;

					// The extra increment skips the inserted second byte so that it is not
					// examined again.
					wPos++;
				}
				else
					retLength++;

				wPos++;
			}

			return retLength;
		}

		/// <summary>
		/// Undoes the escaping in place: each pair 27 14, 27 15 or 27 27 becomes 13, 141 or 27,
		/// everything after it moves left one byte, and the returned length drops by one. A 27
		/// followed by any other byte is left as it is.
		/// </summary>
		private int DoReverseTransformation(int length)
		{
			int retLength = length;

			for (int cnt=0;cnt<length; cnt++)
			{
				// Check , if 27 was found character meand that it is a symbol conversion
				if (m_ReadBuffer[cnt] == 27)
				{
					if (m_ReadBuffer[cnt+1] == (byte)14 ||
						m_ReadBuffer[cnt+1] == (byte)27 ||
						m_ReadBuffer[cnt+1] == (byte)15)
					{
						// If the next character contains symbol to convert, do it
						switch(m_ReadBuffer[cnt+1])
						{
							case 14:
								m_ReadBuffer[cnt] = (byte)13;
								break;
							case 15:
								m_ReadBuffer[cnt] = (byte)141;
								break;
							case 27:
								m_ReadBuffer[cnt] = (byte)27;
								break;
						}

						// All afterwards move 1 byte back
						int movePos = cnt+1;
						do
						{
							m_ReadBuffer[movePos] = m_ReadBuffer[movePos+1];
							movePos ++;
						}
						while(movePos < retLength);

						retLength--;
					}

					// Skip one character - it is handled with the next 27
				}
			}

			return retLength;
		} 
	}
}
