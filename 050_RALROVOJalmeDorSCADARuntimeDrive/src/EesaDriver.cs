/*
 * Polls heat meters for one numeric reading per item over a client data channel, sending each
 * request either as raw bytes or as colon-prefixed ASCII hex, and stores the parsed reply as the
 * variable's current value. UpdateItem opens the channel when it is closed and passes the item to
 * ASCIICommunication or BitBusCommunication, chosen by the item's EesaHWAddress. Each of those
 * makes up to three attempts of build request, write, read, CheckResponse and ParseValue, and
 * OnCommunicationError is raised when none succeeds. ASCII replies are first converted back into
 * the binary byte layout, so CheckResponse and ParseValue work on one format in the shared read
 * buffer. The channel must be assigned through AssociatedChannel before InitDriver or UpdateItem
 * runs, and EesaDriverParameters supplies the reply timeout and the pause in milliseconds.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Eesa
{
	/// <summary>
	/// Implements driver for Eesa heat meters.
	/// </summary>
	public class EesaDriver : IClientUpdatesDriver
	{
		/// <summary>
		/// The driver does no asynchronous work: SupportsAsync is false, cancellation does nothing,
		/// and the async wrappers run the synchronous UpdateItem and WriteItem and return completed
		/// tasks.
		/// </summary>
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new EesaDriverParameters();
		public string DefaultName => "eesaDriver";
		/// <summary>
		/// Persistence hands LoadFromXML and SaveToXML to the shared legacy XML serializer.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/// <summary>
		/// Replaced as a whole by LoadFromXML and by the DriverParameters setter; a setter value of
		/// another type leaves it null.
		/// </summary>
		private EesaDriverParameters m_DriverParameters;
		/// <summary>
		/// Set only through AssociatedChannel and null until then; InitDriver, UpdateItem and both
		/// exchanges use it without a null check.
		/// </summary>
		private IClientDataUpdateChannel m_ClientChannel;
		private UpdaterItemsList m_RegisteredItems;
		/// <summary>
		/// Scratch space shared by every exchange: BuildReadRequest fills m_WriteBuffer, replies
		/// land in m_ReadBuffer, and each request overwrites what the previous one left. 1024 bytes
		/// holds the largest reply, where a length byte of 255 means 5 + 508 ASCII characters.
		/// </summary>
		public StringBuilder m_AsciiBufferBuilder = new StringBuilder(50);
		public byte[] m_ReadBuffer = new byte[1024];
		public byte[] m_WriteBuffer = new byte[1024];

		public EesaDriver()
		{
			m_DriverParameters = new EesaDriverParameters();
		}

		#region Communication
		
		/// <summary>
		/// Redo the entire BitBus read/write communication.
		/// </summary>
		public bool BitBusCommunication(UpdaterItem itemToUpdate)
		{
			// A null or foreign parameter object makes hwAddress null, and BuildReadRequest then
			// throws; UpdateItem's outer catch reports that as a communication error.
			EesaHWAddress hwAddress = itemToUpdate.CommVariable.CommunicationParameters as EesaHWAddress;

			int attempts = 0;
			while (attempts < 3)
			{
				attempts++;

				// The pause runs before every attempt, including the first, so each request is
				// preceded by at least PauseBetweenRequests milliseconds of idle time.
				System.Threading.Thread.Sleep((int)m_DriverParameters.PauseBetweenRequests);

				int writeLength = BuildReadRequest(hwAddress, CommunicationType.BitBus);

				// The two IoControl calls bracket the write with fixed codes; the ASCII exchange
				// makes no such calls.
				m_ClientChannel.IoControl(1, 3);
				m_ClientChannel.Write(m_WriteBuffer, 0, writeLength);
				m_ClientChannel.IoControl(1, 4);

				// read two bytes to identity the lenght of the follow response
				int result = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 2,
					TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));

				// The reply begins with the meter address and the length byte. A short read counts
				// as a timeout, so pending input is discarded and the loop tries again.
				if (result != 2)
				{
					if (m_ClientChannel.PortMonitorActive)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(
							new TransmittedDataDescription(
							String.Format("Response timeout. Attempt no. {0}", attempts)));
					}

					m_ClientChannel.ClearInput();
					continue;
				}

				// A length byte of 0 leaves no room for a checksum, so it counts as a bad frame.
				if (m_ReadBuffer[1] < 1)
				{
					if (m_ClientChannel.PortMonitorActive)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(
							new TransmittedDataDescription(
							String.Format("Invalid response length {0}. Attempt no. {1}", m_ReadBuffer[1], attempts)));
					}

					m_ClientChannel.ClearInput();
					continue;
				}

				// Reads length - 1 more bytes starting at index 2, so a length byte of 6 fills
				// indices 2..6. The count is not checked here: a short read makes result + 1
				// differ from the length byte, and CheckResponse rejects it.
				result = m_ClientChannel.ReadBlock(m_ReadBuffer, 2,
					m_ReadBuffer[1] - 1,
					TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));

				if (CheckResponse(hwAddress, result + 1))
				{
					// A frame that passes every check but does not parse ends all attempts at
					// once. A failed CheckResponse moves on to the next attempt without clearing
					// input.
					if (!ParseValue(itemToUpdate.CommVariable))
					{
						break;
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Redo the entire two-way ASCII communication.
		/// </summary>
		public bool ASCIICommunication(UpdaterItem itemToUpdate)
		{
			int attempts = 0;

			EesaHWAddress hwAddress = itemToUpdate.CommVariable.CommunicationParameters as EesaHWAddress;

			while (attempts < 3)
			{
				System.Threading.Thread.Sleep((int)m_DriverParameters.PauseBetweenRequests);
				attempts++;

				int writeLength = BuildReadRequest(hwAddress, CommunicationType.ASCII);

				m_ClientChannel.Write(m_WriteBuffer, 0, writeLength);

				// The first five characters are ':' followed by the address and the length byte,
				// each written as two hex digits.
				int result = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 5, 
					TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));

				if (result != 5)
				{
					if (m_ClientChannel.PortMonitorActive)
					{										
						m_ClientChannel.LaunchDataTransmissionEvent(
							new TransmittedDataDescription(
							String.Format("Response timeout. Attempt no. {0}", attempts)));
					}

					m_ClientChannel.ClearInput();
					continue;
				}

				// Converts the length byte into the number of hex characters still to come,
				// because each byte after the first two takes two characters. For example '06'
				// gives 6 * 2 - 2 = 10 characters, which are the five bytes at binary indices
				// 2..6. '00' gives -2 and is rejected below.
				int length = (HexInASCIIToBinValue((char)m_ReadBuffer[3], (char)m_ReadBuffer[4]) * 2) - 2;

				if (length < 0)
				{
					if (m_ClientChannel.PortMonitorActive)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(
							new TransmittedDataDescription(
							String.Format("Invalid response length {0}. Attempt no. {1}", length, attempts)));
					}

					m_ClientChannel.ClearInput();
					continue;
				}
				
				result = m_ClientChannel.ReadBlock(m_ReadBuffer, 5, length,
					TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));

				if (result != length)
				{
					if (m_ClientChannel.PortMonitorActive)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(
							new TransmittedDataDescription(
							String.Format("Telegram body response timeout. Attempt no. {0}. Expected {1}. Got {2}.", attempts, length, result)));
					}

					m_ClientChannel.ClearInput();
					continue;
				}

				// The whole telegram, colon included, is turned into a string before the loop
				// overwrites the buffer it came from. The string holds its own copy of the
				// characters.
				string convertSource = Encoding.ASCII.GetString(m_ReadBuffer, 0,
					result + 5);

				int index = 0;
				// Starting after the colon, each pair of hex characters becomes one byte, written
				// from index 0. This rebuilds the layout a BitBus reply has. With 15 characters, i
				// runs 1, 3, ..., 13 and yields 7 bytes at indices 0..6.
				for (int i = 1; i < convertSource.Length; i += 2)
				{					
					m_ReadBuffer[index++] = HexInASCIIToBinValue(convertSource[i], convertSource[i + 1]);
				}
				// length / 2 + 1 is the expected length byte: 10 / 2 + 1 = 6 in the example above.
				if (CheckResponse(hwAddress, (length / 2) + 1))
				{
					if (!ParseValue(itemToUpdate.CommVariable))
					{
						break;
					}

					return true;
				}
			}

			return false;
		}

		#endregion
		#region Driver implementation

		/// <summary>
		/// Reports every failure through OnCommunicationError instead of throwing: a channel that
		/// cannot be opened, three failed attempts, a parse failure, or any other exception.
		/// </summary>
		public void UpdateItem(UpdaterItem itemToUpdate)
		{
			try
			{
				try
				{
					// A closed channel is reopened before the poll, and stale input is cleared.
					if (!m_ClientChannel.Opened)
					{
						m_ClientChannel.Open();
						m_ClientChannel.ClearInput();

						if (m_ClientChannel.PortMonitorActive)
						{
							m_ClientChannel.LaunchDataTransmissionEvent(
								new TransmittedDataDescription(String.Format("UpdateItem: Channel reopened.")));
						}
					}
				}
				catch (ClientDataUpdateChannelException exc)
				{
					if (m_ClientChannel.PortMonitorActive)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel open error. {0}", exc.Message)));
					}

					if (OnCommunicationError != null)
					{
						m_ClientChannel.ClearInput();
						OnCommunicationError(this, itemToUpdate);
					}

					return;
				}

				EesaHWAddress hwAddress = itemToUpdate.CommVariable.CommunicationParameters as EesaHWAddress;

				// True here means the exchange did not succeed. It stays true when CommType
				// matches neither enum member, so such an item is reported as failed.
				bool retry = true;

				if (hwAddress.CommType == CommunicationType.ASCII)
				{
					retry = !ASCIICommunication(itemToUpdate);
				}
				if (hwAddress.CommType == CommunicationType.BitBus)
				{
					retry = !BitBusCommunication(itemToUpdate);
				}

				if (retry)
				{
					if (OnCommunicationError != null)
					{
						m_ClientChannel.ClearInput();
						OnCommunicationError(this, itemToUpdate);
					}
				}
			}
			catch (Exception e)
			{
				// Unlike the other paths, this catch writes to the port monitor without checking
				// PortMonitorActive. It also clears input whether or not a handler is attached.
				m_ClientChannel.ClearInput();
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
					String.Format("UpdateItem : Unhandled exception {0}",
					e.Message)));

				if (OnCommunicationError != null)
				{
					OnCommunicationError(this, itemToUpdate);
				}

			}
		}

		public bool WriteItem(UpdaterItem itemToWrite)
		{
			return true;
		}

		/// <summary>
		/// Opens the channel at start-up. An open failure is reported with a null item, and
		/// UpdateItem tries to open the channel again on its next poll.
		/// </summary>
		public void InitDriver(IDriverInitializationData init_data)
		{
			try
			{
				m_ClientChannel.Open();
				m_ClientChannel.ClearInput();
			}
			catch (ClientDataUpdateChannelException)
			{
				if (OnCommunicationError != null)
				{
					OnCommunicationError(this, null);
				}
				return;
			}
		}

		public Guid DriverGuid { get { return DriverGUID; } }

		/// <summary>
		/// Each item stands alone: the result holds only the given item, whatever relation is asked
		/// for.
		/// </summary>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			ArrayList relatedItems = new ArrayList();
			relatedItems.Add(item);

			UpdaterItem[] retValue = new UpdaterItem[relatedItems.Count];
			relatedItems.CopyTo(retValue);
			return retValue;
		}

		/// <summary>
		/// Accepts a single channel type, the one identified by this fixed GUID.
		/// </summary>
		public bool SupportsChannel(System.Guid channel_type_guid)
		{
			return (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"));
		}

		public void RegisterData(UpdaterItemsList items_list)
		{
			m_RegisteredItems = items_list;
		}

		public void StopDriver()
		{
			if(m_ClientChannel != null) m_ClientChannel.Close();
		}

		public event CommunicationErrorDelegate OnCommunicationError;

		#endregion
		#region Communication parameters

		/// <summary>
		/// New parameters get the defaults: address 0, ValueId 0, and CommType BitBus, which is the
		/// enum's zero value.
		/// </summary>
		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (null != variable)
			{
				variable.CommunicationParameters = new EesaHWAddress();
			}
		}

		#endregion
		#region Addendum members

		public IDataUpdateChannel AssociatedChannel
		{
			get
			{
				// Yields null when the client channel does not also implement IDataUpdateChannel.
				return m_ClientChannel as IDataUpdateChannel;
			}
			set
			{
				// A null value also fails this test, so the channel cannot be cleared through the
				// setter.
				if (!(value is IClientDataUpdateChannel))
				{
					throw new ArgumentException("Eesa driver: Channel must implement IClientDataUpdateChannel");
				}

				m_ClientChannel = value as IClientDataUpdateChannel;
			}
		}

		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
		{
			out_params = null;
		}

		#endregion
		#region Properties

		public string DriverDescription
		{
			get
			{
				return "Eesa(485) - heat meters";
			}
		}

		public IDriverParameters DriverParameters
		{
			get
			{
				return this.m_DriverParameters;
			}
			set
			{
				// A value of another type becomes null here. SaveToXML recreates defaults in that
				// case, while an UpdateItem in that state ends in its outer catch and is reported
				// as a communication error.
				this.m_DriverParameters = value as EesaDriverParameters;
			}
		}

		#endregion
		#region Configuration management

		/// <summary>
		/// Loads driver parameters from XML.
		/// </summary>
		/// <param name="reader">XML reader at proper position.</param>
		public void LoadFromXML(XmlReader reader)
		{
			// Starts from defaults, so elements that are missing, empty or unparsable leave 500 ms
			// and 50 ms in place. The loop ends at the DriverParams end tag.
			m_DriverParameters = new EesaDriverParameters();

			while (Auxiliary.ReadAndMoveToContent(reader))
			{
				if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
				{
					switch (reader.LocalName)
					{
						case "ResponseTimeout":
							{
								try
								{
									m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16(reader.ReadString());
								}
								catch
								{
								}
								break;
							}
						case "PauseBetweenRequests":
							{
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
				}

				if ((reader.LocalName == "DriverParams") && (reader.NodeType == XmlNodeType.EndElement))
				{
					break;
				}
			}
		}

		/// <summary>
		/// Saves driver parameters to XML.
		/// </summary>
		/// <param name="writer">XML writer.</param>
		public void SaveToXML(XmlWriter writer)
		{
			if (m_DriverParameters == null)
			{
				m_DriverParameters = new EesaDriverParameters();
			}

			writer.WriteElementString("ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString());
			writer.WriteElementString("PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString());
		}

		/// <summary>
		/// Loads channel communication parameters from XML.
		/// </summary>
		/// <param name="variable">Parent variable.</param>
		/// <param name="comm_params_reader">XML reader at proper position.</param>
		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			// Each variable gets a fresh EesaHWAddress, so loading one variable's parameters does
			// not change another's.
			EesaHWAddress commParams = new EesaHWAddress();
			commParams.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters = commParams;
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// The binary request is five bytes: the address, the constant 4, the ValueId low byte then
		/// high byte, and a checksum over indices 1..3. Address and ValueId are truncated to bytes.
		/// ASCII mode sends the same five values as ':' plus two uppercase hex digits each, 11
		/// characters, written over the binary bytes. The return value is the number of bytes to
		/// send.
		/// </summary>
		private int BuildReadRequest(EesaHWAddress hwAddress, CommunicationType commType)
		{
			m_WriteBuffer[0] = (byte)hwAddress.Address;
			m_WriteBuffer[1] = 4;
			m_WriteBuffer[2] = (byte)(hwAddress.ValueId & 0xFF);
			m_WriteBuffer[3] = (byte)((hwAddress.ValueId >> 8) & 0xFF);
			m_WriteBuffer[4] = CalculateCrc(m_WriteBuffer, 1, 3);

			switch (commType)
			{
					// 0 1 2 3 4
					// 2 4 2 0 FA 
				case (CommunicationType.BitBus):		
					return 5;

				case (CommunicationType.ASCII):
					m_AsciiBufferBuilder.Remove(0, m_AsciiBufferBuilder.Length);

					m_AsciiBufferBuilder.AppendFormat(":{0:X2}", hwAddress.Address);
					m_AsciiBufferBuilder.AppendFormat("{0:X2}", 4);

					m_AsciiBufferBuilder.AppendFormat("{0:X2}", (byte)(hwAddress.ValueId & 0xFF));
					m_AsciiBufferBuilder.AppendFormat("{0:X2}", (byte)((hwAddress.ValueId >> 8) & 0xFF));

					// 4o bajt CRC
					m_AsciiBufferBuilder.AppendFormat("{0:X2}", CalculateCrc(m_WriteBuffer, 1, 3));

					// The checksum above is taken from the binary bytes still in m_WriteBuffer, so
					// GetBytes must run after it. For address 2 and ValueId 2 the text is
					// ':02040200FA'.
					return Encoding.ASCII.GetBytes(m_AsciiBufferBuilder.ToString(), 0,
						m_AsciiBufferBuilder.Length, m_WriteBuffer, 0);

				default:
					throw new System.NotImplementedException("Unknown communication type.");
			}
		}

		/// <summary>
		/// XORs the bytes in the range, then negates the result in two's complement. For 4, 2, 0
		/// the XOR is 6, and -6 as a byte is 0xFA, which matches the sample frame in
		/// BuildReadRequest.
		/// </summary>
		private byte CalculateCrc(byte[] buffer, int startOffset, int length)
		{
			byte crc = 0;

			for (int i = startOffset; i < startOffset + length; i++)
			{
				crc ^= buffer[i];
			}

			crc = (byte)(~crc + 1);

			return crc;
		}

		/// <summary>
		/// The value is ASCII text running from index 3 up to the length byte minus 1, stopping
		/// before the checksum; index 2 is not read. With a length byte of 6 the text is indices
		/// 3..5. A length byte below 3 gives a negative count, which throws and returns false like
		/// any other parse failure.
		/// </summary>
		private bool ParseValue(CommunicationVariable commVar)
		{
			try
			{
				if (m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(
						new TransmittedDataDescription(
						String.Format("Parsing value of '{0}' ", commVar.Name)));
				}

				string valueText = Encoding.ASCII.GetString(m_ReadBuffer, 3, m_ReadBuffer[1] - 3);

				if (m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(
						new TransmittedDataDescription(
						String.Format("String value: '{0}' ", valueText.Trim('\0'))));
				}
				// Invariant culture makes '.' the decimal separator whatever the machine's locale.
				double value = Double.Parse(valueText, CultureInfo.InvariantCulture);

				if (m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(
						new TransmittedDataDescription(
						String.Format("Converted value: {0} ", value)));
				}

				// The parsed number becomes the variable's current value, stamped as now and good.
				commVar.SetDoubleValue(ValueSelection.CurrentValue, value, RuntimeValueAttributes.NowAndGood,
					ValueTransformation.USE_ALWAYS);

				return true;
			}
			catch
			{
				if (m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(
						new TransmittedDataDescription("Cannot parse value from received buffer."));
				}

				return false;
			}
		}

		/// <summary>
		/// The check requires the address, the length byte equal to responseLength, and the
		/// checksum at index responseLength. The XOR covers indices 1..responseLength - 1. For
		/// example, a length of 6 puts the checksum at index 6 and covers indices 1..5.
		/// </summary>
		private bool CheckResponse(EesaHWAddress address, int responseLength)
		{
			// The checks run in order: address, then length, then checksum. Only the first
			// mismatch is reported.
			if (m_ReadBuffer[0] != address.Address)
			{
				if (m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(
						new TransmittedDataDescription(
						String.Format("Wrong address in response. Expected '{0}'.", address.Address)));
				}
				return false;
			}

			if (m_ReadBuffer[1] != responseLength)
			{
				if (m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(
						new TransmittedDataDescription(
						String.Format("Wrong response length. Expected '{0}'.", responseLength)));
				}
				return false;
			}

			var calculateCrc = CalculateCrc(m_ReadBuffer, 1, responseLength - 1);

			if (calculateCrc != m_ReadBuffer[responseLength])
			{
				if (m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(
						new TransmittedDataDescription(
						String.Format("Wrong CRC in response. Expected '{0}'.", calculateCrc)));
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Digits map to 0..9, and letters of either case map from 'A' upward to 10 and above. For
		/// example 'F','A' gives 15 * 16 + 10 = 250.
		/// </summary>
		public byte HexInASCIIToBinValue(char digitHi, char digitLo)
		{
			int high =
				Char.IsDigit(digitHi) ?
				digitHi - '0' : Char.ToUpper(digitHi) - 'A' + 10;

			int low =
				Char.IsDigit(digitLo) ?
				digitLo - '0' : Char.ToUpper(digitLo) - 'A' + 10;

			return (byte)(high * 16 + low);
		}

		#endregion

		#region required to init

		/// <summary>
		/// EesaHWAddress.DriverGuid returns this same value, which ties the addresses to this
		/// driver.
		/// </summary>
		public static readonly Guid DriverGUID = new Guid("B7C8D258-36B8-4c4c-805F-53246A961348");

		#endregion
	}

	#region EesaHWAddress

	/// <summary>
	/// Defines standard driver address.
	/// </summary>
	public class EesaHWAddress : ICommunicationParameters
	{
		/// <summary>
		/// Per-variable address: which meter (Address), which reading (ValueId), and how the
		/// exchange is framed (CommType). It persists through the legacy XML serializer, as the
		/// driver does.
		/// </summary>
		public string DefaultName => "eesaHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);

		private int m_Address;
		private int m_ValueId;
		private CommunicationType m_CommType;

		public int Address
		{
			get { return m_Address; }
			set { m_Address = value; }
		}

		public int ValueId
		{
			get { return m_ValueId; }
			set { m_ValueId = value; }
		}

		public CommunicationType CommType
		{
			get { return m_CommType; }
			set { m_CommType = value; }
		}



		#region Constructors

		public EesaHWAddress()
		{
			SetDefaultValues();
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Resets only Address and ValueId. CommType keeps its current value, which for a new
		/// instance is BitBus.
		/// </summary>
		private void SetDefaultValues()
		{
			m_Address = 0;
			m_ValueId = 0;
		}

		#endregion
		#region Overrides

		/// <summary>
		/// Dot-separated form: Address 2, ValueId 2 and BitBus give '2.2.BitBus'. Both the read and
		/// the write address strings use this form.
		/// </summary>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture,
				"{0}.{1}.{2}",
				m_Address,
				m_ValueId,
				m_CommType.ToString());
		}

		#endregion

		#region Addendum members

		public Guid DriverGuid { get { return EesaDriver.DriverGUID; } }

		public string ReadAddressString
		{
			get { return ToString(); }
		}

		public string WriteAddressString
		{
			get { return ToString(); }
		}

		/// <summary>
		/// Computes a pair of address strings (data representations in OPC for example)
		/// </summary>
		/// <param name="read_address">Address suitable for use with ReadItem.</param>
		/// <param name="write_address">Address suitable for use with WriteItem.</param>
		public void GetAddressStrings(out string read_address, out string write_address)
		{
			read_address = ReadAddressString;
			write_address = WriteAddressString;
		}

		/// <summary>
		/// Saves communication parameters to XML.
		/// </summary>
		/// <param name="text_writer">XML text writer at a position suitable for writing.</param>
		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
			text_writer.WriteElementString("ValueId", XmlConvert.ToString(m_ValueId));
			text_writer.WriteElementString("CommType", m_CommType.ToString());
		}

		/// <summary>
		/// Loads communication parameters from XML.
		/// </summary>
		/// <param name="comm_params_reader">XML text reader at a proper position.</param>
		public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
		{
			// Missing or unparsable elements leave Address and ValueId at 0 and CommType
			// unchanged. Enum.Parse is case-sensitive here, so 'ascii' throws and is ignored. The
			// loop stops at the CommParams end tag.
			SetDefaultValues();

			while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
			{
				if ((comm_params_reader.NodeType == XmlNodeType.Element) && (!comm_params_reader.IsEmptyElement))
				{
					string node_name = comm_params_reader.LocalName;
					switch (node_name)
					{
						case "Address":
							{
								try
								{
									m_Address = XmlConvert.ToInt32(comm_params_reader.ReadString());
								}
								catch
								{
								}
								break;
							}
						case "ValueId":
							{
								try
								{
									m_ValueId = XmlConvert.ToInt32(comm_params_reader.ReadString());
								}
								catch
								{
								}
								break;
							}
						case "CommType":
							{
								try
								{
									m_CommType = (CommunicationType)(Enum.Parse(typeof(CommunicationType), comm_params_reader.ReadString()));
								}
								catch
								{

								}
								break;
							}
					}
				}

				if ((comm_params_reader.LocalName == "CommParams") && (comm_params_reader.NodeType == XmlNodeType.EndElement))
				{
					break;
				}
			}
		}

		/// <summary>
		/// Creates independent copy of EesaHWAddress.
		/// </summary>
		/// <returns>Independent copy of EesaHWAddress of this instance.</returns>
		public ICommunicationParameters CloneCommunicationParameters()
		{
			// Copies all three fields, so the clone can be changed without affecting this
			// instance.
			EesaHWAddress clone = new EesaHWAddress();
			clone.Address = this.m_Address;
			clone.ValueId = this.m_ValueId;
			clone.CommType = this.CommType;

			return clone;
		}

		public CommunicationDataTypeDescription GetTypeDescription()
		{
			return new CommunicationDataTypeDescription();
		}

		#endregion
	}

	#endregion

	#region EesaDriverParameters

	/// <summary>
	/// BitBus is the zero value, so a fresh or unset CommType holds it.
	/// </summary>
	public enum CommunicationType
	{
		BitBus = 0,
		ASCII
	}

	public class EesaDriverParameters : IDriverParameters
	{
		/// <summary>
		/// Each call builds a new EesaDriver just to pass to the shared legacy helper.
		/// </summary>
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new EesaDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new EesaDriver(), this, writer);
		public string DefaultName => "eesaDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		private ushort m_ResponseTimeout;
		private ushort m_PauseBetweenRequests;

		public ushort ResponseTimeout
		{
			get { return m_ResponseTimeout; }
			set { m_ResponseTimeout = value; }
		}

		public ushort PauseBetweenRequests
		{
			get { return m_PauseBetweenRequests; }
			set { m_PauseBetweenRequests = value; }
		}

		/// <summary>
		/// The defaults are a 500 ms reply timeout and a 50 ms pause before each attempt. Both are
		/// ushort, so neither can exceed 65535 ms.
		/// </summary>
		public EesaDriverParameters()
		{
			m_ResponseTimeout = 500;
			m_PauseBetweenRequests = 50;
		}
	}

	#endregion

}
