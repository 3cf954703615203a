/*
 * Polls a weather station console over a client channel and turns fixed-layout binary responses
 * into typed values on registered communication variables. On each UpdateItem call, the driver
 * opens the channel if it is closed and sends a one-byte wake-up, retrying until the console
 * echoes it. It then sends the command text chosen by the item's VantageAddress and reads the
 * reply, checking its length and CRC. Once a reply is accepted, every registered item with the
 * same command is decoded from that one reply. Driver settings (the response timeout) and
 * per-variable addresses round-trip through XML elements.
 */
using System;
using System.Xml;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.VantageMeteo
{
	#region Driver parameters
	/// <summary>
	/// Holds the driver's only tunable setting; serialization is handed to LegacyXmlSerialization
	/// together with a fresh VantageDriver.
	/// </summary>
	public class VantageDriverParams : IDriverParameters
	{
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new VantageDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new VantageDriver(), this, writer);
		public string DefaultName => "vantageDriverParams";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/// <summary>
		/// Milliseconds: UpdateItem and WakeUpRequest pass it to TimeSpan.FromMilliseconds as the
		/// read timeout, so the default 400 waits 0.4 s per read.
		/// </summary>
		private int m_ResponseTimeout = 400;

		public int ResponseTimeout
		{
			get { return m_ResponseTimeout; }
			set { m_ResponseTimeout = value; }
		}

		public VantageDriverParams() 
		{
			m_ResponseTimeout = 400;
		}
	}
	#endregion
	/// <summary>
	/// Synchronous driver: one request/response exchange per UpdateItem, sharing the two IO buffers
	/// across calls, so calls must not overlap.
	/// </summary>
	public class VantageDriver: IClientUpdatesDriver
	{
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// Runs the synchronous update to completion and then returns an already-finished task;
		/// SupportsAsync is false for the same reason.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new VantageDriverParams();
		public string DefaultName => "vantageDriver";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		public static readonly Guid DriverGUID = new Guid( "efb4aa35-a39a-4e67-9fa5-97f320c1d583");

		/// <summary>
		/// Assigned only through AssociatedChannel; UpdateItem and StopDriver use it without
		/// creating one.
		/// </summary>
		IClientDataUpdateChannel m_ClientChannel;
		/// <summary>
		/// Set by RegisterData; UpdateVariables and GetRelatedItems iterate it, so it must be
		/// registered before the first update.
		/// </summary>
		UpdaterItemsList 		 m_RegisteredItems;
		// Buffers for IO to be used
		byte[] m_WriteBuffer;
		/// <summary>
		/// 1024 bytes comfortably holds the longest expected reply (HILOWS, 0x1B7 = 439 bytes);
		/// replies are decoded in place from this buffer.
		/// </summary>
		byte[] m_ReadBuffer;

		VantageDriverParams m_DriverParameters;

		public VantageDriver()
		{
			m_DriverParameters = new VantageDriverParams();
			m_WriteBuffer = new byte[1024];
			m_ReadBuffer = new byte[1024];
		}

        #region IClientDataUpdater Members

        /// <summary>
        /// Reports success without sending anything over the channel.
        /// </summary>
        public bool WriteItem(UpdaterItem itemToWrite)
        {
            return true;
        }

        /// <summary>
        /// Errors inside the exchange are reported by logging a transmission event and raising
        /// OnCommunicationError rather than throwing to the caller.
        /// </summary>
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            try
            {
                try
                {
                    // The channel is opened lazily here; a failed open is logged and returns
                    // without raising OnCommunicationError.
                    if (!m_ClientChannel.Opened)
                    {
                        m_ClientChannel.Open();
                        // Line states are set right after every open, so a reopened port always
                        // starts with DTR on and RTS off.
                        m_ClientChannel.IoControl(IoControlCode.DataTerminalReady, 1);		// Turn Data Terminal Ready
                        m_ClientChannel.IoControl(IoControlCode.RequestToSend, 0);			// Turn Request to Send Off
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel reopened.")));
                    }
                }
                catch (ClientDataUpdateChannelException ex)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel open error. {0}", ex.Message)));
                    return;
                }

                // An address that is not a VantageAddress becomes null, and the dereference below
                // then lands in the outer catch.
                VantageAddress address = itemToUpdate.CommVariable.CommunicationParameters as VantageAddress;

                int requestLength;
                int responseLength;

                // Build request
                if (!WakeUpRequest())
                {
                    // The wake-up must succeed before any command is sent; otherwise the item is
                    // failed without transmitting the request.
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Exception: No response to wake up request", itemToUpdate.CommVariable.Name)));
                    if (OnCommunicationError != null) OnCommunicationError(this, itemToUpdate);
                    return;

                }
                // Fills m_WriteBuffer and yields both the bytes to send and the exact reply size
                // used as the first acceptance test.
                BuildRequestTelegram(address.CommandId, m_WriteBuffer, out requestLength, out responseLength);
                // The loop resends the whole request after each bad reply and ends on a CRC match
                // or once trials exceeds 3.
                int trials = 0;
                int response = 0;
                do
                {
                    trials++;
                    m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);
                    // Reads up to the whole buffer, so an overlong reply shows up as a length
                    // mismatch rather than leaving bytes behind.
                    response = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, m_ReadBuffer.Length, TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));
                    if (response != responseLength)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Read fail 1/{0}: Response length {1} doesn't equal to expected response length {2}.", trials, response, responseLength)));
                    }
                    else
                    {
                        // The CRC covers bytes 1 through response-3, skipping byte 0; for a
                        // 100-byte LOOP reply it spans 97 bytes, indices 1..97.
                        ushort crc1 = CRC16CCIT.CalculateCrc(m_ReadBuffer, 1, response - 3);
                        // The stored CRC is big-endian in the last two bytes: index 98 is the high
                        // byte and 99 the low byte for a 100-byte reply.
                        ushort crc2 = (ushort)(m_ReadBuffer[response - 1] | (m_ReadBuffer[response - 2] << 8));
                        if (crc1 == crc2) break;
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Read fail 1/{0}: Bad CRC. Expected {1:X} got {2:X}.", trials, crc1, crc2)));
                    }
                } while (trials <= 3);

                // Only a reply accepted while trials is still 3 or fewer is decoded; otherwise the
                // item is failed.
                if (trials <= 3)
                {
                    // We have a complete response 
                    UpdateVariables(address, response);
                }
                else
                {
                    if (OnCommunicationError != null) OnCommunicationError(this, itemToUpdate);
                }
            }
            catch
            {
                // Catches everything, including a null address or a channel fault mid-exchange,
                // and logs the variable's name.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Exception : Update called on '{0}'", itemToUpdate.CommVariable.Name)));
                if (OnCommunicationError != null) OnCommunicationError(this, itemToUpdate);
            } 
        }


		/// <summary>
		/// Sends a single line feed and accepts only the two-byte reply 0x0A 0x0D, trying at most
		/// three times before giving up.
		/// </summary>
		private bool WakeUpRequest()
		{
			for (int trials = 0; trials < 3; trials++)
			{
				m_WriteBuffer[0] = 0x0A;
				// Clearing input first keeps stale bytes from an earlier exchange from being read
				// as the wake-up echo.
				m_ClientChannel.ClearInput();
				m_ClientChannel.Write(m_WriteBuffer, 0, 1);
				int rl = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 2, TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));

				if (rl == 2 && m_ReadBuffer[0] == 0x0A && m_ReadBuffer[1] == 0x0D) return true;
			}
			return false;
		}

		/// <summary>
		/// Each command is seven ASCII bytes ending in a line feed; the expected reply length is
		/// fixed per command.
		/// </summary>
		private void BuildRequestTelegram(CommandId commandId, byte[] buffer, out int requestLength, out int responseLength)
		{
			switch(commandId)
			{
				case CommandId.LOOP:
					// LOOP 1 <lf>
					m_WriteBuffer[0] = (byte)'L';
					m_WriteBuffer[1] = (byte)'O';
					m_WriteBuffer[2] = (byte)'O';
					m_WriteBuffer[3] = (byte)'P';
					m_WriteBuffer[4] = (byte)' ';
					m_WriteBuffer[5] = (byte)'1';
					m_WriteBuffer[6] = (byte)'\n';
					requestLength = 7;
					// 0x64 = 100 bytes expected for LOOP.
					responseLength = 0x64;
					break;
				case CommandId.HILOWS:
					// HILOWS <lf>
					m_WriteBuffer[0] = (byte)'H';
					m_WriteBuffer[1] = (byte)'I';
					m_WriteBuffer[2] = (byte)'L';
					m_WriteBuffer[3] = (byte)'O';
					m_WriteBuffer[4] = (byte)'W';
					m_WriteBuffer[5] = (byte)'S';
					m_WriteBuffer[6] = (byte)'\n';
					requestLength = 7;
					// 0x1B7 = 439 bytes expected for HILOWS.
					responseLength = 0x1B7;
					break;
				// An unknown command leaves both lengths at zero, so nothing is sent.
				default:
					requestLength = 0;
					responseLength = 0;
					break;
			}
		}


		/// <summary>
		/// Assembles a little-endian integer from m_ReadBuffer; for example, bytes 0x10 0x27 with
		/// length 2 give 0x2710 = 10000.
		/// </summary>
		private long ParseValue(int length, int offset, byte[] buffer, VantageDataType dataType)
		{
			long outVal = 0;
			for (int i = 0; i < length; i++)
			{
				outVal |= (long)(m_ReadBuffer[offset+i]) << (i*8);
			}
			// Sign-extends when the top byte has its high bit set: 0xFF 0xFF as Signed becomes
			// 0xFFFF | (-1L << 16) = -1.
			if (dataType == VantageDataType.Signed && m_ReadBuffer[offset + length - 1] >= 0x80)
			{
				outVal |= -1L << (length*8);
			}
			return outVal;
		}

		/// <summary>
		/// One validated reply feeds every registered item with the same command, so items that are
		/// read together are all refreshed by a single poll.
		/// </summary>
		private void UpdateVariables(VantageAddress itemAddress, int responseLength)
		{
			for (int i = 0; i < m_RegisteredItems.Count; i++)
			{
				VantageAddress address = m_RegisteredItems[i].CommVariable.CommunicationParameters as VantageAddress;
				if(address.CommandId == itemAddress.CommandId)
				{
					// Offsets count from byte 1 of the reply, so offset 7, length 2 reads indices
					// 8 and 9 and needs 10 <= responseLength; items that overrun are logged and
					// skipped.
					if (address.Offset + address.Length + 1 <= responseLength)
					{
						long value = ParseValue(address.Length, address.Offset+1, m_ReadBuffer, address.DataType);
						ValueConversion(value, address.Conversion, m_RegisteredItems[i].CommVariable);
					}
					else
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("UpdateVariables: Offset outside of array bounds."));
					}
				}
			}
		}
		/// <summary>
		/// Turns the raw integer into an engineering value and writes it to the variable as current
		/// and good.
		/// </summary>
		public void ValueConversion(long value, VantageConversion conversion, CommunicationVariable commVar)
		{
			switch(conversion)
			{
				// Whole °F: a raw value of 212 becomes 100 °C.
				case VantageConversion.F_C:
					// °C = (°F - 32) × 5/9
					double celsius = ((double)value-32)*5/9;
					commVar.SetDoubleValue(ValueSelection.Value, celsius, RuntimeValueAttributes.NowAndGood, ValueTransformation.Signal);
					break;
				// Tenths of °F: a raw 725 is 72.5 °F, which becomes 22.5 °C.
				case VantageConversion.F_C_10:
					// °C = (°F - 32) × 5/9
					double celsius_10 = (((double)value/10)-32)*5/9;
					commVar.SetDoubleValue(ValueSelection.Value, celsius_10, RuntimeValueAttributes.NowAndGood, ValueTransformation.Signal);
					break;
				// Raw value carries a 90 offset: a raw 122 becomes 32 °F, which is 0 °C.
				case VantageConversion.F_C_Extra:
					// °C = (°F - 90 - 32) × 5/9
					double celsius_extra = ((double)value - 90 - 32)*5/9;
					commVar.SetDoubleValue(ValueSelection.Value, celsius_extra, RuntimeValueAttributes.NowAndGood, ValueTransformation.Signal);
					break;
				// Thousandths of inHg: a raw 29920 is 29.92 inHg, about 1013.2 hPa.
				case VantageConversion.Hg_hPa:
					// hPa = 33.86389 × inHg
					double value_hpa = 33.86389 * ((double)value/1000);
					commVar.SetDoubleValue(ValueSelection.Value, value_hpa, RuntimeValueAttributes.NowAndGood, ValueTransformation.Signal);
					break;
				// A raw 10 becomes 16.09344 km/h.
				case VantageConversion.mph_kmh:
					// km/h = 1.609344 · mph
					double value_kmh = 1.609344 * (double)value;
					commVar.SetDoubleValue(ValueSelection.Value, value_kmh, RuntimeValueAttributes.NowAndGood, ValueTransformation.Signal);
					break;
				// HHMM packed as a decimal number: 1345 becomes 45 + 13·60 = 825 minutes after
				// today's midnight. Values above 2359 are written as DateTime.MinValue.
				case VantageConversion.TimeOfDay:
					if(value <= 2359)
					{
						DateTime time = DateTime.Today;
						time = time.AddMinutes(value % 100 + (value / 100) * 60);
						commVar.SetValue(ValueSelection.Value, time, RuntimeValueAttributes.NowAndGood, ValueTransformation.Signal);
					}
					else
					{
						DateTime noData = DateTime.MinValue;
						commVar.SetValue(ValueSelection.Value, noData, RuntimeValueAttributes.NowAndGood, ValueTransformation.Signal);
					}
					break;
				// A reading of 512 gives (512·300/512)/100 = 3.0 V.
				case VantageConversion.BatteryVoltage:
					// Battery Voltage =  ((Reading * 300)/512)/100
					double val_voltage = (((double)value * 300)/512)/100;
					commVar.SetDoubleValue(ValueSelection.Value, val_voltage, RuntimeValueAttributes.NowAndGood, ValueTransformation.Signal);
					break;
				// Direct and any unlisted conversion pass the raw integer through unchanged as a
				// double.
				default:
					commVar.SetDoubleValue(ValueSelection.Value, (double)value, RuntimeValueAttributes.NowAndGood, ValueTransformation.Signal);
					break;
			}
		}

		#endregion

		#region IDataUpdater Members

		/// <summary>
		/// Raised with the failing item, or with null from InitDriver.
		/// </summary>
		public event CommunicationErrorDelegate OnCommunicationError;

		/// <summary>
		/// Only ensures a parameter object exists; the channel is opened later, on the first
		/// UpdateItem.
		/// </summary>
		public void InitDriver(IDriverInitializationData init_data)
		{
			if (m_DriverParameters == null)
				m_DriverParameters = new VantageDriverParams();

			try
			{
				if (m_DriverParameters == null)
					m_DriverParameters = new VantageDriverParams();
			}
			catch(ClientDataUpdateChannelException)
			{
				if (OnCommunicationError != null) OnCommunicationError(this, null);
			}
		}

		public Guid DriverGuid
		{
			get { return DriverGUID; }
		}

		public string DriverDescription
		{
			get { return "VantagePro - Weather station console"; }
		}

		/// <summary>
		/// Accepts only this single channel type GUID.
		/// </summary>
		public bool SupportsChannel(Guid channel_type_guid)
		{
			// support for com channels is guaranteed
			// others channel types may be added later
			return ( channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE") );
		}

		/// <summary>
		/// For ReadTogether, returns every registered item regardless of command; any other
		/// relation gives an empty array.
		/// </summary>
		public UpdaterItem[ ] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			ArrayList retval = new ArrayList( );
			if (relation == ItemRelation.ReadTogether)
			{
				foreach (UpdaterItem i in m_RegisteredItems)
				{
					retval.Add( i );
				}
			}

			UpdaterItem[ ] ret = new UpdaterItem[ retval.Count ];
			retval.CopyTo( ret );
			return ret;
		}

		/// <summary>
		/// Keeps the caller's list by reference, so later changes to it are seen by
		/// UpdateVariables.
		/// </summary>
		public void RegisterData(UpdaterItemsList items_list)
		{
			m_RegisteredItems = items_list;
		}

		public void SpecialFunction(ISpecialFunctionInParameters in_params, out  ISpecialFunctionOutParameters out_params)
		{
			out_params = null;
		}

		/// <summary>
		/// Closing here means the next UpdateItem finds the channel closed, reopens it and resets
		/// DTR/RTS.
		/// </summary>
		public void StopDriver()
		{
			if (m_ClientChannel != null)
				m_ClientChannel.Close();
		}

		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
				variable.CommunicationParameters = new VantageAddress();
		}

        public IDataUpdateChannel AssociatedChannel
        {
            set 
			{
				// Null fails the type test too, so clearing the channel through this setter
				// throws.
				if (!(value is IClientDataUpdateChannel))
					throw new System.ArgumentException("Vantage driver: Channel must implement IClientDataUpdateChannel");
					
				m_ClientChannel = value as IClientDataUpdateChannel; 
			}
            get
            {
                return m_ClientChannel;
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
				// A value of another type is stored as null; SaveToXML and InitDriver recreate
				// defaults in that case.
				m_DriverParameters = value as VantageDriverParams; // Be ready to catch null
			}
		}		


		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			VantageAddress vantage_addr = new VantageAddress();

			vantage_addr.LoadCommunicationParametersFromXML(comm_params_reader);

			variable.CommunicationParameters = vantage_addr;
		}

			
		/// <summary>
		/// Always starts from fresh defaults, so a missing ResponseTimeout element leaves 400.
		/// </summary>
		public void LoadFromXML(XmlReader reader)
		{
			m_DriverParameters = new VantageDriverParams();

			if (m_DriverParameters != null)
			{
				while( Auxiliary.ReadAndMoveToContent( reader ) )
				{
					// Empty elements are ignored, so <ResponseTimeout/> keeps the default.
					if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
					{
						switch (reader.LocalName)
						{
							case "ResponseTimeout":
								try
								{ 
									m_DriverParameters.ResponseTimeout = XmlConvert.ToInt32( reader.ReadString() );
								}
								catch
								{ 
									// A value that is not a valid integer falls back to 400
									// instead of failing the load.
									m_DriverParameters.ResponseTimeout = 400;
								}
								break;
						}
					}
					// Stops at the closing DriverParams element so the caller's reader is left
					// positioned just past this block.
					if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement) 
						return;
				}
			}
		}

		/// <summary>
		/// Writes the only element that LoadFromXML reads back.
		/// </summary>
		public void SaveToXML(XmlWriter writer)
		{
			if (m_DriverParameters == null)
				m_DriverParameters = new VantageDriverParams();
			
			writer.WriteElementString("ResponseTimeout", XmlConvert.ToString(m_DriverParameters.ResponseTimeout));
		}



		#endregion
	}

	#region Vantage related

	/// <summary>
	/// Selects the scaling applied in ValueConversion; stored in XML by name.
	/// </summary>
	public enum VantageConversion
	{
		Direct = 0,
		F_C = 1,
		F_C_Extra = 2,
		F_C_10 = 3,
		Hg_hPa = 4,
		mph_kmh = 5,
		TimeOfDay = 6,
		BatteryVoltage = 7,
	}

	/// <summary>
	/// Signed enables sign extension of the top byte in ParseValue.
	/// </summary>
	public enum VantageDataType
	{
		Unsigned = 0,
		Signed = 1,
	}

	/// <summary>
	/// Picks the request text and expected reply length in BuildRequestTelegram; stored in XML by
	/// name.
	/// </summary>
	public enum CommandId
	{
		LOOP = 0,
		HILOWS = 1,
	}

	/// <summary>
	/// Locates one value inside a command's reply: Offset is counted from byte 1, and Length is the
	/// byte count (up to 8 fit a long).
	/// </summary>
	public class VantageAddress : ICommunicationParameters
	{
		public string DefaultName => "vantageAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		private CommandId			m_CommandId;
		private int					m_Offset;
		private int					m_Length;
		private VantageDataType		m_DataType;
		private VantageConversion 	m_Conversion;

		public CommandId CommandId
		{
			get {return m_CommandId;}
			set {m_CommandId = value;}
		}
		public int Offset
		{
			get {return m_Offset;}
			set {m_Offset = value;}
		}
		public int Length
		{
			get {return m_Length;}
			set {m_Length = value;}
		}
		public VantageDataType DataType
		{
			get {return m_DataType;}
			set {m_DataType = value;}
		}
		public VantageConversion Conversion
		{
			get {return m_Conversion;}
			set {m_Conversion = value;}
		}

		public VantageAddress()
		{
			SetDefaultParameters();
		}
        // Serialization of object to XML
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            // Enum names are written rather than numbers, matching the Enum.Parse calls used when
            // loading.
            text_writer.WriteElementString("CommandId", Enum.GetName(typeof(CommandId), m_CommandId));
            text_writer.WriteElementString("Offset", XmlConvert.ToString( m_Offset));
            text_writer.WriteElementString("Length", XmlConvert.ToString(m_Length));
            text_writer.WriteElementString("DataType", Enum.GetName(typeof(VantageDataType), m_DataType));
            text_writer.WriteElementString("Conversion", Enum.GetName(typeof(VantageConversion), m_Conversion));
        }

        #region ICommunicationParameters members


        public Guid DriverGuid
        {
            get { return VantageDriver.DriverGUID; }
        }

        /// <summary>
        /// Both strings are the same text, for example "LOOP.Of7.L2" for LOOP at offset 7, length
        /// 2.
        /// </summary>
        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString; write_address = WriteAddressString;
        }

        #endregion
        #region ICommunicationParameters members


        // for reading and writing the name of the address, used for debug and such
        public string ReadAddressString
        {
            get { return String.Format("{0}.Of{1}.L{2}", m_CommandId, m_Offset, m_Length); }
        }

        // for reading and writing the name of the address, used for debug and such
        public string WriteAddressString
        {
            get { return ReadAddressString; }
        }
        #endregion

        // Deserialization of object from XML
        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
		{
			// Fields not present in the XML keep whatever values they held before this call.
			SetDefaultParameters();

			while( Auxiliary.ReadAndMoveToContent( comm_params_reader ) )
			{
				// Each element is parsed inside its own try, so one bad value is dropped and the
				// rest of the block still loads.
				try
				{
					if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
					{
						switch(comm_params_reader.LocalName)
						{
							case "CommandId":
								m_CommandId = (CommandId) Enum.Parse(typeof(CommandId), comm_params_reader.ReadString());
								break;
							
							case "Offset":
								m_Offset = XmlConvert.ToInt32( comm_params_reader.ReadString() );
								break;
							
							case "Length":
								m_Length = XmlConvert.ToInt32( comm_params_reader.ReadString() );
								break;
							
							case "DataType":
								m_DataType = (VantageDataType) Enum.Parse(typeof(VantageDataType), comm_params_reader.ReadString());
								break;
							
							case "Conversion":
								m_Conversion = (VantageConversion) Enum.Parse(typeof(VantageConversion), comm_params_reader.ReadString());
								break;
						}
					}
				}
				catch{}

				// Returns at the closing CommParams element, leaving the reader positioned for the
				// enclosing content.
				if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
					return;
			}
		}

		private void SetDefaultParameters()
		{
			
		}

		#region ICommunicationParameters Members

		/// <summary>
		/// Copies all five address fields into a new instance, so edits to the clone do not affect
		/// this one.
		/// </summary>
		public ICommunicationParameters CloneCommunicationParameters()
		{
			VantageAddress retVal = new VantageAddress();
			retVal.CommandId = CommandId;
			retVal.Offset = Offset;
			retVal.Length = Length;
			retVal.DataType = DataType;
            retVal.Conversion = Conversion;

			return retVal;
		}

		public CommunicationDataTypeDescription GetTypeDescription()
		{
			return new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationDataTypeDescription();
		}

		#endregion
	}

	#endregion
}
