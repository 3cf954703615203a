/*
 * Polls a SolarLog meteo module over a client channel with a short ASCII request and turns its
 * space-separated reply into four doubles. SolarlogMeteoDriverParameters holds the response
 * timeout, the pause between requests and the checksum option, and the driver persists them
 * through LoadFromXML and SaveToXML. The host sets AssociatedChannel and calls RegisterData before
 * UpdateItem runs. UpdateItem opens the channel if needed, waits, and then makes up to three
 * request/response exchanges. CheckAndProcessResponse validates each reply and fills the shared
 * m_ParsedValues array, and UpdateValues copies those values to every registered read item with
 * the same module address; when all attempts fail, OnCommunicationError is raised for the polled
 * item.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SolarlogMeteo
{
	using System;
	using CommunicationBlock = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationBlockStatus;
    using System.Threading;
    using System.Globalization;
    using System.Text;
	using System.Xml;
	using System.Collections;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

	#region enums
    //##################################################################
    public enum MeteoValueType: int
    //##################################################################
    {
        /// <summary>
        /// The numeric values double as indexes into m_ParsedValues, so this order must match the
        /// order of the values in the module's reply: the first value after the header is
        /// Irradiation and the fourth is WindSpeed.
        /// </summary>
        Irradiation = 0,
        PanelTemperature = 1,
        AmbientTemperature = 2,
        WindSpeed = 3
    }

    #endregion

	// ==================================================================
	/// <summary>
	/// Driver parameters.
	/// </summary>
	// ==================================================================
	public class SolarlogMeteoDriverParameters : IDriverParameters
	{
		/// <summary>
		/// Loading is delegated to the shared legacy serializer, which is given a fresh
		/// SolarlogMeteoDriver together with this object.
		/// </summary>
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new SolarlogMeteoDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new SolarlogMeteoDriver(), this, writer);
		public string DefaultName => "solarlogMeteoDriverParameters";
		/// <summary>
		/// ReadFrom and WriteTo route the newer persistence interfaces through the XML load and
		/// save methods above.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        // Driver parameters.
		private ushort m_ResponseTimeout;
		/// <summary>
		/// Milliseconds passed to Thread.Sleep before each polling cycle; ResponseTimeout is also
		/// in milliseconds and limits each ReadBlock call.
		/// </summary>
		private ushort m_PauseBetweenRequests;
        /// <summary>
        /// When true, a computed checksum below 32 is raised by 32 before it is compared with the
        /// received checksum byte.
        /// </summary>
        private bool m_FixCrc;
		
		//#####################################################################
		public ushort ResponseTimeout
		//#####################################################################
		{
			get { return m_ResponseTimeout; }
			set { m_ResponseTimeout = value; }
		}

		//#####################################################################
		public ushort PauseBetweenRequests
		//#####################################################################
		{
			get { return m_PauseBetweenRequests; }
			set { m_PauseBetweenRequests = value; }
		}

		//#####################################################################
		public bool FixCrc
		//#####################################################################
		{
			get { return m_FixCrc; }
			set { m_FixCrc = value; }
		}
        
        //#####################################################################
        public SolarlogMeteoDriverParameters()
		//#####################################################################
        {
            // Defaults, also kept for any element missing from the XML: a 500 ms read timeout, a
            // 50 ms pause and no checksum adjustment.
            m_ResponseTimeout = 500;
            m_PauseBetweenRequests = 50;
            m_FixCrc = false;
		}   
    }
    

	// ==================================================================
	/// <summary>
	/// SolarlogMeteo driver.
	/// </summary>
	// ==================================================================
    public class SolarlogMeteoDriver : IClientUpdatesDriver
	{
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs synchronously and returns an already completed task; SupportsAsync reports false to
        /// match.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new SolarlogMeteoDriverParameters();
        public string DefaultName => "solarlogMeteoDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		// ##################################################################
        public static readonly Guid DriverGUID = new Guid("6a594cf5-c5be-4a53-aad7-3362eebf12fd");
		// ##################################################################

		private SolarlogMeteoDriverParameters m_DriverParameters;
		private IClientDataUpdateChannel m_ClientChannel;

		private UpdaterItemsList m_RegisteredItems;
        
        /// <summary>
        /// Shared receive and transmit buffers reused by every poll. The request always needs 5
        /// bytes, and a reply longer than 300 bytes is cut off by the ReadBlock length limit.
        /// </summary>
        public byte[] m_ReadBuffer = new byte[300];
        public byte[] m_WriteBuffer = new byte[300];

        /// <summary>
        /// One slot per MeteoValueType member (four), indexed by the enum value. The array holds
        /// the values from the most recently parsed reply, whatever the address.
        /// </summary>
        public double[] m_ParsedValues = new double[Enum.GetNames(typeof(MeteoValueType)).Length];

        
		// ##################################################################
		public SolarlogMeteoDriver()
		// ##################################################################
        {
			m_DriverParameters = new SolarlogMeteoDriverParameters();
        }
        
        
        //#####################################################################
        public void UpdateItem(UpdaterItem itemToUpdate)
        //#####################################################################
        {
            // The outer catch turns any unexpected exception, such as a null channel or non-meteo
            // communication parameters, into a cleared input, a monitor message and an
            // OnCommunicationError call.
            try
            {
				// Open communication channel if needed.
                try
                {
                    // The channel is reopened lazily, and its input is cleared right after opening
                    // so that bytes received before the poll are not taken as a reply.
                    if (!m_ClientChannel.Opened)
                    {   
                        m_ClientChannel.Open();
                        m_ClientChannel.ClearInput();
                        if (m_ClientChannel.PortMonitorActive)
						{
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel reopened.")));
						}
                    }
                }
                catch (ClientDataUpdateChannelException chException)
                {
                    if (m_ClientChannel.PortMonitorActive)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel open error. {0}", chException.Message)));
					}
                    // An open failure ends the poll without raising OnCommunicationError; it is
                    // only reported to the port monitor.
                    return;
                }
                
				// Wait between requests.
				Thread.Sleep((int)m_DriverParameters.PauseBetweenRequests);

                // Send request.
                SolarlogMeteoHWAddress hw_address = itemToUpdate.CommVariable.CommunicationParameters as SolarlogMeteoHWAddress;
                
                // SolarLog Meteo module don't have any communication error recognition, we simply try three times.
                // If error occures, quality of all registered values for this address is set to bad.
                for (int tries = 0; tries < 3; tries++)
                {
                    // Each attempt rebuilds the request in m_WriteBuffer and clears any input left
                    // over from a previous attempt before sending.
                    int requestLength = BuildReadRequest(hw_address.Address);
                    m_ClientChannel.ClearInput();
                    m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);
                
                    // Read response.
                    int responseLength = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, m_ReadBuffer.Length, TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));
                
                    // Check and process response.
                    if (CheckAndProcessResponse(hw_address.Address, responseLength) == true)
                    {
                        // A single successful reply updates every registered read item for this
                        // module address, not just itemToUpdate.
                        UpdateValues(itemToUpdate.CommVariable);
                        return;
                    }
                }

                // Connection error.
                if (OnCommunicationError != null)
                {
                    // Reached after three rejected replies; the error is raised only when a
                    // handler is attached.
                    m_ClientChannel.ClearInput();
                    OnCommunicationError(this, itemToUpdate);
                }
            }
            catch (Exception exc)
            {
                // Unlike the other diagnostic messages, this one is sent without checking
                // PortMonitorActive.
                m_ClientChannel.ClearInput();
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem : Unhandled exception {0}", exc.Message)));
                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, itemToUpdate);
                }			
            }
        }
        
        
        //#####################################################################
        public bool WriteItem(UpdaterItem itemToWrite)
        //#####################################################################
        {
            // Reports success without sending anything to the module.
            return true;
        }


        //##################################################################
        public void InitDriver(IDriverInitializationData init_data)
        //##################################################################
        {
            // Opens the channel at start-up. A channel exception raises OnCommunicationError with
            // a null item, while any other exception propagates to the caller.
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
            }
        }

        //##################################################################
        public Guid DriverGuid
        //##################################################################
        {
            get{return DriverGUID;}
        }

        //##################################################################
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        //##################################################################
        {
            // Only ItemRelation.OwnerAndChild yields items: every registered item with the same
            // module address, including the given item itself if it is registered. Any other
            // relation returns an empty array.
            ArrayList relatedItems = new ArrayList();
            SolarlogMeteoHWAddress address = item.CommVariable.CommunicationParameters as SolarlogMeteoHWAddress;
            switch (relation)
            {
                case ItemRelation.OwnerAndChild:
                    for (int i = 0; i < this.m_RegisteredItems.Count; i++)
                    {
                        UpdaterItem tmp_item = this.m_RegisteredItems[i];
                        SolarlogMeteoHWAddress tmp_addr = tmp_item.CommVariable.CommunicationParameters as SolarlogMeteoHWAddress;
                        if (tmp_addr.Address == address.Address)
                        {
                            relatedItems.Add(tmp_item);
                        }
                    }
                    break;
            }
            UpdaterItem[] related_items = new UpdaterItem[relatedItems.Count];
            relatedItems.CopyTo(related_items);

            return related_items;
        }

        //##################################################################
        public bool SupportsChannel(Guid channel_type_guid)
        //##################################################################
        {
            // Exactly one channel type GUID is accepted.
            return channel_type_guid == Guid.Parse("2974506A-1C82-4423-ACA9-761A6629E2DE");
        }

        //##################################################################
        public void RegisterData(UpdaterItemsList items_list)
        //##################################################################
        {
            // Stores the list reference without copying it. UpdateValues and GetRelatedItems read
            // it, so it must be set before polling.
            this.m_RegisteredItems = items_list;
        }

        //##################################################################
        public void StopDriver()
        //##################################################################
        {
            if (m_ClientChannel != null)
            {
                m_ClientChannel.Close();
            }
        }

        //##################################################################
        public event CommunicationErrorDelegate OnCommunicationError;
        //##################################################################

        //##################################################################
        public void CreateCommunicationParameters(CommunicationVariable variable)
        //##################################################################
        {
            if (variable != null)
            {
                // New variables start at module address 0 with ValueType Irradiation.
                variable.CommunicationParameters = new SolarlogMeteoHWAddress();
            }
        }


        //##################################################################
        public IDataUpdateChannel AssociatedChannel
        //##################################################################
        {
            get{return m_ClientChannel;}
            set
            {
                // The is check also rejects null, so the channel can't be cleared through this
                // setter.
                if (!(value is IClientDataUpdateChannel))
                {
                    throw new ArgumentException("SolarlogMeteo driver: Channel must implement IClientDataUpdateChannel");
                }
                else
                {
                    m_ClientChannel = value as IClientDataUpdateChannel;
                }
            }
        }

        //##################################################################
        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        //##################################################################
        {
            out_params = null;
        }

        //##################################################################
        public string DriverDescription
        //##################################################################
        {
            get{return "SolarLog - Meteo module";}
        }


        //##################################################################
        public IDriverParameters DriverParameters
        //##################################################################
        {
            get{return m_DriverParameters;}
            // Assigning any other parameter type leaves null here; SaveToXML then recreates the
            // defaults.
            set{m_DriverParameters = value as SolarlogMeteoDriverParameters;}
        }

        //#####################################################################
        public void LoadFromXML(XmlReader reader)
        //#####################################################################
        {
			// Defaults are installed first, so any element that is absent or fails to parse keeps
			// its default value.
			m_DriverParameters = new SolarlogMeteoDriverParameters();
			
			while (Auxiliary.ReadAndMoveToContent(reader))
            {
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    switch (reader.LocalName)
                    {
                        case "ResponseTimeout":
                            // A value that is not a valid unsigned 16-bit number (for example
                            // "70000") is silently ignored.
                            try {m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16(reader.ReadString());} catch {}
                            break;
                            
                        case "PauseBetweenRequests":
                            try {m_DriverParameters.PauseBetweenRequests = XmlConvert.ToUInt16(reader.ReadString());} catch {}
                            break;
                        
                        case "FixCrc":
                            try {m_DriverParameters.FixCrc = XmlConvert.ToBoolean(reader.ReadString());} catch {}
                            break;
                    }
                }

				// Reading stops at the closing DriverParams element, which leaves the reader there
				// for the caller.
				if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement) break;                            
            }
        }
        
        //#####################################################################
        public void SaveToXML(XmlWriter writer)
        //#####################################################################
        {
            if (m_DriverParameters == null) m_DriverParameters = new SolarlogMeteoDriverParameters();

            writer.WriteElementString("ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString());
            writer.WriteElementString("PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString());
            writer.WriteElementString("FixCrc", XmlConvert.ToString(m_DriverParameters.FixCrc));
        }

        //#####################################################################
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        //#####################################################################
        {
            // Each load replaces the variable's parameters with a new address object instead of
            // updating the existing one.
            SolarlogMeteoHWAddress addr = new SolarlogMeteoHWAddress();
            addr.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = addr;
        }

		// ##################################################################
		// Private.
		// ##################################################################
        
        //#####################################################################
        private int BuildReadRequest(int address)
        //#####################################################################
        {
            // Request for meteo module address 0: # 0 0 d CR
            // Response: LF * 00d VAL VAL ... VAL VAL CRC CR, CRC is the byte sum of the bytes between the leading LF and the CRC.

            m_WriteBuffer[0] = 0x23;
            // The address is sent as two decimal digit characters. For example, address 7 gives
            // the request bytes '#', '0', '7', 'd', CR, and address 42 gives '#', '4', '2', 'd',
            // CR.
            m_WriteBuffer[1] = ByteToHexChar((byte)(address / 10));
            m_WriteBuffer[2] = ByteToHexChar((byte)(address % 10));
            m_WriteBuffer[3] = 0x64;
            m_WriteBuffer[4] = 0x0D;

            // Number of request bytes written, which UpdateItem passes to the channel's Write
            // call.
            return 5;
        }

        //#####################################################################
        private byte CalculateCrc(byte[] buffer, int startOffset, int length)
        //#####################################################################
        {
            // The checksum is an 8-bit sum that wraps on overflow. For example, bytes totalling
            // 0x112 give 0x12, which FixCrc would raise to 0x32.
            byte crc = 0;

            for (int i = startOffset; i < startOffset + length; i++)
            {
                crc += buffer[i];
            }
            return crc;
        }
        
        //#####################################################################
        private void UpdateValues(CommunicationVariable commVar)
        //#####################################################################
        {
            // Uses the address of the polled variable to select which registered items receive the
            // values just parsed.
            SolarlogMeteoHWAddress address = commVar.CommunicationParameters as SolarlogMeteoHWAddress;
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
				SolarlogMeteoHWAddress current_address = m_RegisteredItems[i].CommVariable.CommunicationParameters as SolarlogMeteoHWAddress;
                
                // Skip write registers.
                if ((m_RegisteredItems[i].CommVariable.CommunicationBlock & CommunicationBlock.Write) == CommunicationBlock.Write) continue;

                // Skip other addresses
                if (current_address.Address != address.Address) continue;

                // ValueType selects the matching slot: an item with WindSpeed takes
                // m_ParsedValues[3].
                double value = m_ParsedValues[(int)current_address.ValueType];

                // Update value.
                m_RegisteredItems[i].CommVariable.SetDoubleValue(ValueSelection.ValueSelection_Value, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.ValueTransformation_ClientAccess);
            }
        }

        //#####################################################################
        private bool CheckAndProcessResponse(int address, int responseLength)
        //#####################################################################
        {
            // The checks run in order (timeout, checksum, header, terminator, field count and
            // number parsing), and the first failure returns false so UpdateItem retries.
            if (responseLength == 0)
            {
                if (m_ClientChannel.PortMonitorActive) m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error: Read timeout."));
                return false;
            }
            
            // Sums bytes 1 through responseLength-3, that is, everything after the leading LF and
            // before the checksum byte at responseLength-2 and the CR at responseLength-1.
            byte crc = CalculateCrc(m_ReadBuffer, 1, responseLength-3);
            
            if (crc < 32 && m_DriverParameters.FixCrc)
            {
                crc += 32;
            }
            
            if (crc != m_ReadBuffer[responseLength-2])
            {
                if (m_ClientChannel.PortMonitorActive) m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Error: Bad CRC. Expected {0:X2}h. Received {1:X2}h.", crc, m_ReadBuffer[responseLength-2])));                
                return false;
            }

            // Response starts with module address
            string response = System.Text.Encoding.ASCII.GetString(m_ReadBuffer, 0, responseLength);
            // The header must echo the polled address as two digits: for address 5 the reply must
            // begin with LF, '*', "05d".
            if (!response.StartsWith(String.Format("\n*{0:D2}d", address)))
            {
                if (m_ClientChannel.PortMonitorActive) m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error: Incorrect telegram header."));                
                return false;
            }

            if (m_ReadBuffer[responseLength-1] != 0x0D)
            {
                if (m_ClientChannel.PortMonitorActive) m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error: Missing END (0x0D) delimiter."));                
                return false;
            }

			// Parsing part
            // Parse actual values
            string[] valueStrings = null;
            try
            {
                valueStrings = response.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
                // A valid reply splits into six tokens: the header, four values and a final token
                // that carries the checksum byte and CR. Any other count fails without a monitor
                // message.
                if (valueStrings.Length - 2 != m_ParsedValues.Length) return false;
                // Tokens 1 to 4 fill m_ParsedValues[0] to [3] in enum order. If a conversion
                // throws partway through, the slots already written keep their new values, but
                // false is returned, so UpdateValues does not run.
                for (int i = 1; i < valueStrings.Length-1; i++)
                {
                    // Parse as DOUBLE
                    m_ParsedValues[i-1] = Convert.ToDouble(valueStrings[i], CultureInfo.InvariantCulture.NumberFormat);
                }
            }
            catch (Exception exc)
            {
                if (m_ClientChannel.PortMonitorActive) m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error: Unexpected response format." + exc.Message));                                
                return false;
            }
            return true;
        }
        
		//##################################################################
		private byte HexCharToByte(char digit)
		//##################################################################
		{
            // Case-insensitive; any character that is not a hex digit maps to 0.
            digit = char.ToUpper(digit);
            if (digit >= '0' && digit <= '9')
            {
                return (byte)(digit - '0');
            }
            else if (digit >= 'A' && digit <= 'F')
            {
                return (byte)(digit - 'A' + 10);
            }
            else
            {
			    return 0;
            }
		}

		//##################################################################
		private byte ByteToHexChar(byte digit)
		//##################################################################
		{
            // Values 0 to 9 become '0' to '9' and 10 to 15 become 'A' to 'F'; any larger value is
            // returned unchanged rather than as a character.
            if (digit >=0 && digit <= 9)
            {
                return (byte)(digit + '0');
            }
            else if (digit >= 10 && digit <= 15)
            {
			    return (byte)(digit + 'A' - 10);
            }
            else
            {
                return digit;
            }
		}
   
	} // SolarlogMeteoDriver.
}
