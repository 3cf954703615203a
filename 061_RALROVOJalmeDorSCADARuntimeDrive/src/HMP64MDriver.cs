/*
 * Polls an HMP64M device over a client channel with small checksummed telegrams, and fills
 * registered variables from two sources: unsolicited querry telegrams that the device sends, and
 * standard read requests. UpdateItem first waits for a querry, and only after one arrives does it
 * send a standard read for variables that are not querry variables. Both paths decode bytes from
 * the shared m_ReadBuffer into every registered variable the telegram covers. WriteItem switches
 * the device into a write state, writes the value and reads it back, then switches back.
 * m_CommunicationErrorKind is set before each OnCommunicationError raise, so that GetRelatedItems
 * can report which variables the failure touches.
 */
using System;
using System.Xml;
using System.Collections;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.HMP64M
{
	/// <summary>
	/// Every call shares the one read buffer and the one write buffer, so each build, send, receive
	/// and parse sequence relies on no other call using them in between.
	/// </summary>
	public class HMP64MDriver : IClientUpdatesDriver
	{
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// Runs the update synchronously and returns an already completed task, which matches
		/// SupportsAsync being false.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new HMP64MDriverParameters();
		public string DefaultName => "hMP64MDriver";
		/// <summary>
		/// Persistence goes through the XML methods below: LoadFromXML on read and SaveToXML on
		/// write.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);

		#region IClientUpdatesDriver Members

		/// <summary>
		/// Waits for a querry first. The standard reads follow only when a querry arrives and this
		/// item is not a querry variable. If no querry arrives, no standard read is sent in this
		/// cycle.
		/// </summary>
		public void UpdateItem(UpdaterItem itemToUpdate)
		{
			try
			{
				try
				{
					// A closed channel is reopened and its stale input discarded before any
					// telegram is read. If opening fails, the item is left untouched for this
					// cycle.
					if (!m_ClientChannel.Opened)
					{
						m_ClientChannel.Open();
						m_ClientChannel.ClearInput();
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel reopened.")));
					}
				}
				catch (ClientDataUpdateChannelException e)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel open error. {0}", e.Message)));
					return;
				}
				

				// The cast yields null for parameters of another type, and the code below uses the
				// result directly, so each variable of this driver is expected to carry an
				// HMP64MHWAddress.
				HMP64MHWAddress itemAddress = itemToUpdate.CommVariable.CommunicationParameters as HMP64MHWAddress;
				int responseLength;

				// Zkusíme pøijmout querry
				// Promìnná poslaná pouze v querry se ve spoleèném pollingu neobjevuje
				if (TryToReceiveAndParseQuerry(itemToUpdate) && itemAddress.CommunicationType != CommunicationType.Querry)
				{
					// Standardní adresace
					for(int attemp = 0; attemp < 3; attemp++)
					{
						// Each of up to three attempts builds a fresh read request for the item's
						// memory address and waits one second for the reply.
						int length = BuildReadRequest(TelegramType.Standard, itemAddress.MemoryDestination, itemAddress.MemoryAddress);
						m_ClientChannel.Write(m_WriteBuffer, 0, length);
					
						// Pøijmeme odpovìï
						if (ReceiveResponseTelegram(1000, out responseLength))
						{
							// Pokud není Unit Status OK, neparsujeme
							if ((m_ReadBuffer[4] & 0xE0) != 0x20)
								continue;

							// Reached only when the top three bits of header byte 4 equal 0x20;
							// any other reply falls through to the next attempt. Parsing updates
							// every registered variable at the same memory address, not just this
							// item.
							ParseStandardResponse(itemToUpdate, responseLength);
							return;
						}

						// Zkusíme pouze pøijetí querry
						TryToReceiveAndParseQuerry(itemToUpdate);
					}

					// After three failed attempts the input is cleared and the error is flagged as
					// StandardRequest, so GetRelatedItems returns only this item.
					if (OnCommunicationError != null)
					{
						m_ClientChannel.ClearInput();
						m_CommunicationErrorKind = CommunicationErrorKind.StandardRequest;
						OnCommunicationError(this, itemToUpdate);
					}
				}

			}
			catch(Exception e)
			{
				// Any other exception is reported as a querry failure, which makes GetRelatedItems
				// return all querry variables for a group relation.
				m_ClientChannel.ClearInput();
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem : Unhandled exception {0}", e.Message)));
				if (OnCommunicationError != null)
				{
					m_CommunicationErrorKind = CommunicationErrorKind.Querry;
					OnCommunicationError(this, itemToUpdate);
				}

			}

		}

		/// <summary>
		/// Runs four steps: it sends the ROM telegram with value 0xF4, writes the value, reads the
		/// value back to compare it, and then sends the 0xF0 telegram. Each step is retried, and
		/// each one waits one second for a valid reply.
		/// </summary>
		public bool WriteItem(UpdaterItem itemToWrite)
		{
			HMP64MHWAddress itemAddress = itemToWrite.CommVariable.CommunicationParameters as HMP64MHWAddress;

			// Pøepnout do režimu zápisu
			BuildWriteTelegram(TelegramType.Standard, MemoryDestination.ROM, 0xF4, 1, 0);
			// Nastavit pùvodní šíøku bitù pro data
			BuildWriteTelegram(TelegramType.Standard, itemAddress.MemoryDestination, 0x102, itemAddress.Length, itemAddress.MemoryAddress);

			// Není to maximum kvartálu ani technologie
			if (itemAddress.VariableType != VariableType.QuarterMaxT1 &&
				itemAddress.VariableType != VariableType.QuarterMaxT2 &&
				itemAddress.VariableType != VariableType.TechnologyMaxT1 &&
				itemAddress.VariableType != VariableType.TechnologyMaxT2
				)
			{
				// Only the four quarter and technology maximum types are written. Every other type
				// returns false before anything is sent on the channel.
				return false;
			}

			// Up to three tries to get any valid reply to the 0xF4 telegram. If all three fail,
			// the failure is logged but the write still goes ahead.
			const int attempsCountNoReceive = 3;
			for(int attemp = 1; attemp <= attempsCountNoReceive ; attemp++)
			{

				// Pøepnout do režimu zápisu
				int len = BuildWriteTelegram(TelegramType.Standard, MemoryDestination.ROM, 0xF4, 1, 0);
				m_ClientChannel.Write(m_WriteBuffer, 0, len);

				int recLen1;
				if (!ReceiveResponseTelegram(1000, out recLen1))
				{
					//Zkusit znovu
					if (attemp == attempsCountNoReceive)
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("WriteItem error: Cannot switch HMP64 to EEPROM write mode. Bad response to command. Attemp no. " + attemp.ToString()));
				}
				else
				{
					// Je v režimu zápisu
					break;
				}
			}


			RuntimeValueAttributes attributes;
			// Converted from real units to the raw integer that is sent and later compared with
			// the read-back value.
			long value = itemToWrite.CommVariable.GetInt64(ValueSelection.WriteValue, out attributes, ValueTransformation.FromRealUnits);

			// Pokus zapsat hodnotu
			const int attempsCountBadValue = 3;
			// On passes 1 and 2 the value is written and, if acknowledged, read back, and a match
			// breaks out. Reaching pass 3 logs the failure, sends the 0xF0 telegram, waits for its
			// reply without checking it, and returns false.
			for(int attemp = 1; ; attemp++)
			{
				if (attemp == attempsCountBadValue)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("WriteItem error: Write of value failed. Attemp no. " + attemp.ToString()));
					// Pøepnout zpìt do režimu ètení
					int len = BuildWriteTelegram(TelegramType.Standard, MemoryDestination.ROM, 0xF0, 1, 0);
					m_ClientChannel.Write(m_WriteBuffer, 0, len);
					int recLen;
					ReceiveResponseTelegram(1000, out recLen);
					return false;
				}

                // itemAddress.Length bytes of the value go out, least significant first.
                int length = BuildWriteTelegram(TelegramType.Standard, itemAddress.MemoryDestination, value, itemAddress.Length, itemAddress.MemoryAddress);
				m_ClientChannel.Write(m_WriteBuffer, 0, length);

				int receiveLength;
				if (ReceiveResponseTelegram(1000, out receiveLength))
				{
					// Odpovìï pøijata. Pokusíme se pøeèíst hodnotu.
                    length = BuildReadRequest(TelegramType.Standard, itemAddress.MemoryDestination, itemAddress.MemoryAddress);
					m_ClientChannel.Write(m_WriteBuffer, 0, length);

					if (ReceiveResponseTelegram(1000, out receiveLength))
					{
						// Odpovìï pøijata. Porovnáme hodnotu
						long readValue = ParseValue(itemAddress.Offset + 6, itemAddress.Length, itemAddress.BitOffset, itemAddress.BitLength, m_ReadBuffer);
						if (value == readValue)
							// Hodnota v poøádku
							break;

					}
				}

			}

			// Uses the same pass counting as above. The 0xF0 telegram is sent on passes 1 and 2, a
			// valid reply to either ends the loop, and reaching pass 3 returns false even though
			// the value was already verified.
			const int attempsCountWriteMode = 3;
			for(int attemp = 1; ; attemp++)
			{
				if (attemp == attempsCountWriteMode)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("WriteItem error: Cannot switch to EEPROM readable state."));
					return false;
				}

				// Pøepnout zpìt do režimu ètení
				int length = BuildWriteTelegram(TelegramType.Standard, MemoryDestination.ROM, 0xF0, 1, 0);
				m_ClientChannel.Write(m_WriteBuffer, 0, length);

				int recLen1;
				if (ReceiveResponseTelegram(1000, out recLen1))
				{
					// Je v režimu ètení
					break;
				}

				if (attemp == attempsCountWriteMode - 1)
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("WriteItem error: Cannot switch HMP64 to EEPROM write mode. Bad response to command. Attemp no. 3"));
			}


			// Reached only after the value matched its read-back and the device answered the 0xF0
			// telegram.
			return true;
		}

		/// <summary>
		/// A channel failure here is raised as a querry error with a null item, so handlers of
		/// OnCommunicationError must accept null.
		/// </summary>
		public void InitDriver(IDriverInitializationData init_data)
		{
			try
			{
				m_ClientChannel.Open();
	            m_ClientChannel.ClearInput();			
			}
			catch(ClientDataUpdateChannelException)
			{
				if (OnCommunicationError != null)
				{
					m_CommunicationErrorKind = CommunicationErrorKind.Querry;
					OnCommunicationError(this, null);
				}
			}

		}

		public Guid DriverGuid
		{
			get { return DriverGUID; }
		}

		/// <summary>
		/// Reports the variables affected by the last raised error, using the kind stored just
		/// before OnCommunicationError. A querry failure with a group relation yields every
		/// registered querry variable. A standard request failure yields only the given item. Any
		/// other combination yields an empty array.
		/// </summary>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			ArrayList arr = new ArrayList();

			if (m_CommunicationErrorKind == CommunicationErrorKind.Querry)
			{
				// Vyøadit ze skupiny promìnných všechny ty, které se pøijímají pouze v querry.
				if (relation == ItemRelation.Group)		// Všechny promìnné z querry sady pøijímající se v querry
				{
					for(int idx = 0; idx < m_RegisteredItems.Count; idx++)
					{
						UpdaterItem itm = m_RegisteredItems[idx];
						HMP64MHWAddress currentAddr = itm.CommVariable.CommunicationParameters as HMP64MHWAddress;
						
						if (currentAddr.CommunicationType == CommunicationType.Querry)
							// Tuto promìnnou pøijímáme v querry
							arr.Add(itm);
					}
				}
			}

			if (m_CommunicationErrorKind == CommunicationErrorKind.StandardRequest)
			{
				arr.Add(item);
			}

			UpdaterItem[] retArr = new UpdaterItem[arr.Count];
			arr.CopyTo(retArr);

			return retArr;
		}

		public bool SupportsChannel(Guid channel_type_guid)
		{
			if (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Restarting the querry clock here gives the device a full 12 seconds before the first
		/// missing-querry report.
		/// </summary>
		public void RegisterData(UpdaterItemsList items_list)
		{
			m_RegisteredItems = items_list;

			m_LastReceivedQuerry = DateTime.UtcNow;

		}

		public void StopDriver()
		{
			if (m_ClientChannel != null)
				m_ClientChannel.Close();
		}

		public event CommunicationErrorDelegate OnCommunicationError;

		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
				variable.CommunicationParameters = new HMP64MHWAddress();
		}

		public IDataUpdateChannel AssociatedChannel
		{
			get
			{
				return m_ClientChannel;
			}
			set
			{
				// Null also fails the is test, so assigning null throws ArgumentException.
				if (!(value is IClientDataUpdateChannel))
					throw new ArgumentException("HMP64M driver: Channel must implement IClientDataUpdateChannel");

				m_ClientChannel = value as IClientDataUpdateChannel;
			}
		}

		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
		{
			// No-op
			out_params = null;
		}

		public string DriverDescription
		{
			get
			{
				return "HMP64M - emax controller";
			}
		}

		public IDriverParameters DriverParameters
		{
			set
			{
				// Parameters of any other type are stored as null.
				m_DriverParameters = value as HMP64MDriverParameters;
			}
			get
			{
				return m_DriverParameters;
			}
		}

		#endregion

		#region IXmlPersistable Members

		/// <summary>
		/// Starts from default parameters, so missing, empty or unparsable elements keep their
		/// defaults, and parse errors are swallowed. Reading stops at the closing DriverParams
		/// element or when the reader runs out of content.
		/// </summary>
		public void LoadFromXML(System.Xml.XmlReader reader)
		{
			m_DriverParameters = new HMP64MDriverParameters();

			while(Auxiliary.ReadAndMoveToContent(reader))
			{
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					switch(reader.LocalName)
					{
						case "ResponseTimeout":
							try
							{
								m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16(reader.ReadString());
							}
							catch
							{
							}
							break;
						case "PauseBetweenRequests":
							try
							{
								m_DriverParameters.PauseBetweenRequests = XmlConvert.ToUInt16(reader.ReadString());
							}
							catch
							{
							}
							break;
					}
				}
				if ((reader.LocalName == "DriverParams") && (reader.NodeType == XmlNodeType.EndElement))
						return;
			}
		}

		public void SaveToXML(System.Xml.XmlWriter writer)
		{
			// A null parameter set is replaced by defaults so both elements are always written.
			// Values are written in decimal, which is the form LoadFromXML reads back.
			if (m_DriverParameters == null)
				m_DriverParameters = new HMP64MDriverParameters();

			writer.WriteElementString("ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString());
			writer.WriteElementString("PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString());
		}

		/// <summary>
		/// Nahrání z konfiguraèního souboru
		/// </summary>
		/// <param name="variable"></param>
		/// <param name="comm_params_reader"></param>
		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, System.Xml.XmlReader comm_params_reader)
		{
			// A fresh address object is loaded and then assigned, replacing the variable's
			// previous parameters.
			HMP64MHWAddress commParams = new HMP64MHWAddress();
			commParams.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters = commParams;
		}

		#endregion

		#region Interní funkce
		/// <summary>
		/// Decodes the querry telegram now in m_ReadBuffer into every registered querry variable.
		/// Items with the low bit of CommunicationBlock set, and items without HMP64M querry
		/// parameters, are skipped. Offsets count from the data part, which begins after the
		/// six-byte header.
		/// </summary>
		void ParseQuerry()
		{
			for(int idx = 0; idx < m_RegisteredItems.Count; idx++)
			{
				// Nepoužívat ukládací blok
				if (((int)m_RegisteredItems[idx].CommVariable.CommunicationBlock & 1) == 1)
					continue;

				HMP64MHWAddress itemAddr = m_RegisteredItems[idx].CommVariable.CommunicationParameters as HMP64MHWAddress;

				if (itemAddr == null || itemAddr.CommunicationType != CommunicationType.Querry)
					continue;

				long value = 0;

				if (itemAddr.VariableType == VariableType.ConsumptionEstimate)
				{
					// Spotøebuju uživatel nezajímá co sekvence ale co spotøeba. PLC pošle spotøebu, ale ve špatném formátu. Pøevedu to tady
					value = ((m_ReadBuffer[itemAddr.Offset + 6] & 0xF0) << 4) | m_ReadBuffer[itemAddr.Offset + 7];
					// The 12-bit raw value takes the high nibble of the first byte as bits 8 to 11
					// and the whole second byte as bits 0 to 7. From 2048 upward each step counts
					// four. Example: bytes 0x85, 0x10 give 0x810 = 2064, then (2064 - 2048) * 4 +
					// 2048 = 2112; raw 4095 becomes 10236.
					if (value >= 2048)
					{
                        value = (value - 2048) * 4 + 2048;
					}
				}
				else
				{
					value = ParseValue(itemAddr.Offset+6, itemAddr.Length, itemAddr.BitOffset, itemAddr.BitLength, m_ReadBuffer);
				}

                // Each decoded value is stored as current and good, converted to real units.
                m_RegisteredItems[idx].CommVariable.SetInt64Value(ValueSelection.ReadValue, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.ToRealUnits);
			}
		}

		/// <summary>
		/// Decodes the reply in m_ReadBuffer into every registered variable whose memory address
		/// matches the requested one, so a single reply can update several variables.
		/// </summary>
		public void ParseStandardResponse(UpdaterItem itemToUpdate, int responseLength)
		{
			HMP64MHWAddress updateAddress = itemToUpdate.CommVariable.CommunicationParameters as HMP64MHWAddress;

			// Vyhledat promìnné pro které je v pøijatém paketu obsah
			for(int idx = 0; idx < m_RegisteredItems.Count; idx++)		// foreach nelze pou¾ít ze zpùsobu pøidávání prvkù do RegisteredItems
			{
				HMP64MHWAddress testAddress = m_RegisteredItems[idx].CommVariable.CommunicationParameters as HMP64MHWAddress;

				// Testovaný prvek má stejný index
				if (testAddress.MemoryAddress == updateAddress.MemoryAddress)
				{
					// Zkusit zaparsovat
					if (testAddress.Offset >= responseLength)
					{
						// An offset at or past the received length ends the whole scan, leaving
						// later variables untouched. The error is logged and raised only while the
						// port monitor is active.
						if (m_ClientChannel.PortMonitorActive)
						{
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Offset overflow. Offset = {0} ResponseLength = {1}", testAddress.Offset, responseLength)));

							m_CommunicationErrorKind = CommunicationErrorKind.Querry;
							if (OnCommunicationError != null)
								OnCommunicationError(this, itemToUpdate);
						}

						return;
					}

					long value = ParseValue(testAddress.Offset + 6, testAddress.Length, testAddress.BitOffset, testAddress.BitLength, m_ReadBuffer);

					m_RegisteredItems[idx].CommVariable.SetInt64Value(ValueSelection.ReadValue, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.ToRealUnits);

				}
			}

		}

		/// <summary>
		/// Sestaví telegram
		/// </summary>
		/// <param name="memoryDestination"></param>
		/// <param name="writeValue"></param>
		/// <param name="length"></param>
		/// <param name="address"></param>
		/// <returns></returns>
		int BuildWriteTelegram(TelegramType telegramType, MemoryDestination memoryDestination, long writeValue, int length, ushort address)
		{
			// In the header, bytes 0 and 1 are fixed sync bytes, byte 4 combines the telegram type
			// with length + 2 in its low five bits, and byte 5 is the checksum of bytes 1 to 4.
			m_WriteBuffer[0] = 0xFF;
			m_WriteBuffer[1] = 0xA5;
			m_WriteBuffer[2] =  0;
			m_WriteBuffer[3] = 0x3F;
			m_WriteBuffer[4] = (byte)((byte)telegramType | ((length + 2) & 0x1F));
			m_WriteBuffer[5] = CalculateCrc(1, 4, m_WriteBuffer);
			// Byte 6 carries 0x80, the memory destination in bits 5 and 6, and the data length in
			// the low five bits. The address follows in bytes 7 and 8, low byte first.
			m_WriteBuffer[6] = (byte)(0x80 | (length & 0x1F) | (byte)memoryDestination);

			m_WriteBuffer[7] = (byte)(address & 0xFF);
			m_WriteBuffer[8] = (byte)((address >> 8) & 0xFF);

			// Svá data zapíšu obráceným poøadím
			for(int i = 0; i < length; i ++)
			{
				// Example: length 2 and value 0x1234 put 0x34 at index 9 and 0x12 at index 10.
				m_WriteBuffer[9 + i] = (byte)(writeValue & 0xFF);
				writeValue >>= 8;
			}

			// The data checksum covers bytes 6 through length + 8. For length 2 that is bytes 6 to
			// 10, with the checksum at index 11 and 12 bytes returned.
			m_WriteBuffer[length + 9] = CalculateCrc(6, length + 3, m_WriteBuffer);

			return length + 10;		
		}

		/// <summary>
		/// Sestaví telegram pro požadavek na získání hodnoty
		/// </summary>
		/// <param name="memoryDestination"></param>
		/// <param name="address"></param>
		/// <returns></returns>
		int BuildReadRequest(TelegramType telegramType, MemoryDestination memoryDestination, ushort address)
		{
			// Uses the same header as BuildWriteTelegram with a data length of 2. Byte 6 has no
			// 0x80 flag and a 2 in its low bits, and the request is always 10 bytes.
			m_WriteBuffer[0] = 0xFF;
			m_WriteBuffer[1] = 0xA5;
			m_WriteBuffer[2] =  0;
			m_WriteBuffer[3] = 0x3F;
			m_WriteBuffer[4] = (byte)((byte)telegramType | 2);
			m_WriteBuffer[5] = CalculateCrc(1, 4, m_WriteBuffer);
			m_WriteBuffer[6] = (byte)(0x02 | (byte)memoryDestination);
			m_WriteBuffer[7] = (byte)(address & 0xFF);
			m_WriteBuffer[8] = (byte)((address >> 8) & 0xFF);
			m_WriteBuffer[9] = CalculateCrc(6, 3, m_WriteBuffer);

			return 10;
		}

		/// <summary>
		/// Sums the bytes modulo 256 and returns the two's complement, so the covered bytes plus
		/// the checksum add up to zero modulo 256. Example: 0xA5, 0x00, 0x3F, 0x02 sum to 0xE6,
		/// giving 0x1A.
		/// </summary>
		byte CalculateCrc(int offset, int length, byte[] buffer)
		{
			byte crc = 0;
			for(int i = 0; i < length; i++)
				crc += buffer[offset + i];

			crc = (byte)(0xFF - crc + 1);

			return crc;
		}

		/// <summary>
		/// Assembles length bytes least significant first, shifts right by bitOffset, and keeps the
		/// low bitLength bits; zero for either means no shift or no mask. Example: bytes 0x34, 0x12
		/// with bitOffset 4 and bitLength 8 give 0x1234 &gt;&gt; 4 = 0x123, masked to 0x23.
		/// </summary>
		long ParseValue(int offset, int length, int bitOffset, int bitLength, byte[] buffer)
		{
			long retvalue = 0;

			for (int i = 0; i < length; i++)
				retvalue |= buffer[offset + i] << (i * 8);

			if (bitOffset != 0)
				retvalue >>= bitOffset;

			if (bitLength != 0)
			{
				long bitMask = (1 << bitLength) - 1;
				retvalue &= bitMask;
			}

			return retvalue;
		}

		/// <summary>
		/// Keeps receiving telegrams and returns true on the first one whose top three bits of byte
		/// 4 equal 0x80; other valid telegrams are dropped. Elapsed time is checked only after each
		/// receive, so the wait can run past querryTimeout.
		/// </summary>
		bool WaitForQuerry(int querryTimeout, int receiveTimeout)
		{
			DateTime beginTime = DateTime.Now;

			do
			{
				int receivedLength;

				if (ReceiveResponseTelegram(receiveTimeout , out receivedLength))
				{
					if ((m_ReadBuffer[4] & 0xE0) == 0x80)
						return true;
				}

				DateTime endTime = DateTime.Now;
				TimeSpan timeFromBegin = endTime.Subtract(beginTime);

				if (timeFromBegin.TotalMilliseconds >= querryTimeout)
					return false;
			} while(true);
		}

		/// <summary>
		/// Reads one frame into m_ReadBuffer: sync bytes 0xFF and 0xA5, header bytes 2 to 4, the
		/// header checksum at index 5, then (byte 4 &amp; 0x1F) + 2 data bytes ending with their
		/// checksum. The timeout applies to each read separately. On success responseLength is the
		/// whole frame length.
		/// </summary>
		bool ReceiveResponseTelegram(int timeout, out int responseLength)
		{
			responseLength = 0;
			responseLength += m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 1, TimeSpan.FromMilliseconds(timeout));

			// A first byte that arrived but is not 0xFF rejects the frame at once.
			if (m_ReadBuffer[0] != 0xFF && responseLength == 1)
				return false;

			responseLength += m_ClientChannel.ReadBlock(m_ReadBuffer, 1, 1, TimeSpan.FromMilliseconds(timeout));

			if (m_ReadBuffer[1] != 0xA5 && responseLength == 2)
				return false;

			// Read HL
			int len = m_ClientChannel.ReadBlock(m_ReadBuffer, 2, 4, TimeSpan.FromMilliseconds(timeout));

			responseLength += len;

			if (len != 4)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Incorrect header or no querry. Received length {0}. Expected 4 bytes.", len)));
				return false;
			}

			if (m_ReadBuffer[5] != CalculateCrc(1, 4, m_ReadBuffer))
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Bad CRC of header."));
				return false;
			}

			// Example: low bits of 3 give 5 data bytes and an 11-byte frame, with the checksum at
			// index 10 covering bytes 6 to 9. The limit of 21 caps a frame at 27 bytes.
			int dataLength = (m_ReadBuffer[4] & 0x1F) + 2;

			if (dataLength > 21)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Data length exceed 21 bytes: {0}", dataLength)));
				return false;
			}

			int lenData = m_ClientChannel.ReadBlock(m_ReadBuffer, 6, dataLength, TimeSpan.FromMilliseconds(timeout));
			responseLength += lenData;

			if ((dataLength + 6) != responseLength)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Received data length doesn't match. Expected {0}. Got {1}.", dataLength + 6, responseLength)));
				return false;
			}

			if (m_ReadBuffer[responseLength - 1] != CalculateCrc(6, dataLength - 1, m_ReadBuffer))
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Bad CRC of data part."));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Waits up to three seconds for a querry, allowing half a second per read. On success it
		/// decodes the querry into all querry variables and restarts the querry clock. On failure
		/// it returns false; once 12 seconds have passed without a querry, it raises a querry
		/// error, copies the item's read value into its write value, and restarts the clock.
		/// </summary>
		bool TryToReceiveAndParseQuerry(UpdaterItem itemToUpdate)
		{
			if (WaitForQuerry(3000, 500))
			{
				ParseQuerry();
				m_LastReceivedQuerry = DateTime.UtcNow;
				return true;
			}
			else
			{
				// Neparsoval jsem ani vlastní telegram

				if (DateTime.UtcNow.Subtract(m_LastReceivedQuerry).TotalSeconds >= 12)	// Spouštìna interní watchdog každých 10 sekund
				{
					// Uynuly 2 watchdogy

					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("No querry in last 10 seconds."));

					if (OnCommunicationError != null)
					{
						m_CommunicationErrorKind = CommunicationErrorKind.Querry;
						OnCommunicationError(this, itemToUpdate);
					}

					RuntimeValueAttributes attrb;

					object value = itemToUpdate.CommVariable.GetValue(ValueSelection.ReadValue, out attrb, ValueTransformation.NoTransformation);
					itemToUpdate.CommVariable.SetValue(ValueSelection.WriteValue, value, attrb, ValueTransformation.NoTransformation);

					m_LastReceivedQuerry = DateTime.UtcNow;
				}

				return false;
			}
		}

		#endregion

		/// <summary>
		/// Defaults are set here so that SaveToXML and DriverParameters have a value before any
		/// load.
		/// </summary>
		public HMP64MDriver()
		{
			m_DriverParameters = new HMP64MDriverParameters();
		}

		static public readonly Guid DriverGUID = new Guid("{28b3ebe0-07b0-49d4-9b31-5a0d63ac9e85}");
		private HMP64MDriverParameters m_DriverParameters;
		private IClientDataUpdateChannel m_ClientChannel;
		/// <summary>
		/// Set by RegisterData; the parsing loops index it directly.
		/// </summary>
		private UpdaterItemsList m_RegisteredItems;
		/// <summary>
		/// Stays at MinValue until RegisterData runs or a querry arrives, so a failed wait before
		/// either reports a missing querry at once.
		/// </summary>
		private DateTime m_LastReceivedQuerry	= DateTime.MinValue;
		/// <summary>
		/// Records which path last raised OnCommunicationError and is read by GetRelatedItems. Its
		/// default is Querry, the zero member.
		/// </summary>
		private CommunicationErrorKind m_CommunicationErrorKind;

		/// <summary>
		/// Shared by every receive and parse step; its 300 bytes exceed the largest accepted frame
		/// of 27 bytes.
		/// </summary>
		public byte[] m_ReadBuffer				= new byte[300];
		/// <summary>
		/// Filled by the Build methods and sent right after. A write telegram takes Length + 10
		/// bytes, which is at most 265 for a one-byte Length.
		/// </summary>
		public byte[] m_WriteBuffer				= new byte[300];
	}

	public enum CommunicationErrorKind
	{
		Querry = 0x00,
		StandardRequest = 0x01
	}
}
