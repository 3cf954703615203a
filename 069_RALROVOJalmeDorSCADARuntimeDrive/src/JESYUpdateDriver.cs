/*
 * Drives JESY devices through the associated client channel by exchanging short ASCII telegrams,
 * one item at a time and synchronously. For a read, UpdateItem sends an abort byte and
 * BuildReadTelegram fills the shared write buffer. SendAndReceive then sends it and gathers the
 * reply into the shared read buffer, and ParseAndUpdate stores the decoded value in the item's
 * variable. Writes take the same path through BuildWriteTelegram and check only the first and last
 * bytes of the reply. The channel must be set through AssociatedChannel before InitDriver opens
 * it; failures become negative codes reported as channel events and, for communication errors,
 * through OnCommunicationError.
 */
using System;
using System.Net.Sockets;
using System.Collections;
using System.Threading;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.JESY
{
	public class JESYUpdateDriver: IClientUpdatesDriver
	{
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => null;
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// Both async calls run the synchronous method on the calling thread and return a task that
		/// is already complete.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public string DefaultName => "jESYUpdateDriver";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/// <summary>
		/// Returned as TypeId and DriverGuid, and by every JESYHWAddress, which ties those
		/// parameters to this driver.
		/// </summary>
		public static readonly System.Guid DriverGUID = new Guid("EB63DC37-68E6-468A-88F0-576FCE86C01A");  
		
		#region Constants
		
		/// <summary>
		/// Zero is success and every failure is negative, so the build methods can return either a
		/// positive telegram length or EINVALID in the same int.
		/// </summary>
		const int EOK = 0;
		const int EINVALID = -1;
		const int EWRITEFAILED = -2;
		const int ECOMMERR = -3;
		const int EWRONGRESP = -4;
		
		#endregion
		
		#region Private Attributes
		
		/// <summary>
		/// Assigned only through AssociatedChannel; every send, receive and event in this class
		/// goes through it.
		/// </summary>
		private IClientDataUpdateChannel m_client_channel;
		private UpdaterItemsList m_registered_items;
		/// <summary>
		/// These 256-byte buffers are reused by every call on this instance, so a reply in
		/// m_ReadBuffer is valid only until the next exchange.
		/// </summary>
		private byte[] m_WriteBuffer;
		private byte[] m_ReadBuffer;
		
		#endregion
		/// <summary>
		/// A reply must begin within 600 ms of sending; after that each further byte must arrive
		/// within 100 ms, and a longer silence ends the reply.
		/// </summary>
		static readonly TimeSpan m_readtimeout = TimeSpan.FromMilliseconds(600);
		static readonly TimeSpan m_bytetimeout = TimeSpan.FromMilliseconds(100);
		
		#region Constructors & destructatos
		
		public JESYUpdateDriver()
		{
			m_WriteBuffer = new byte[256];
			m_ReadBuffer = new byte[256];
		}
		
		#endregion
		
		#region Private Methods
		
		/// <summary>
		/// Builds the request from byte 255, the station address in at least four digits, '?', the
		/// parameter letter, the index digits and a closing ':', and returns its length. Only
		/// parameter 'A' gets a comma and a type letter inserted before the ':'. Example: station
		/// 12, 'A', index 3, double item gives 255 "0012?A3,D:", 11 bytes; 'T', index 1 gives 255
		/// "0000?T1:", 9 bytes.
		/// </summary>
		private int BuildReadTelegram(JESYHWAddress jesy_addr, System.Type itemType)
		{
			int pos = 0;
		
			m_WriteBuffer[pos++] = 255;					// address any device
				
			// D4 pads with zeros, e.g. 7 becomes "0007"; addresses above 9999 give more digits and
			// a longer telegram.
			string val = String.Format("{0:D4}", jesy_addr.StationAddress);
			for(int i = 0; i < val.Length; i++)
				m_WriteBuffer[pos++] = (byte)val[i];
			
			m_WriteBuffer[pos++] = (byte)'?';			// read from bus
			m_WriteBuffer[pos++] = (byte)jesy_addr.Parameter;	// kennung
            
			val = jesy_addr.Index.ToString();
			for(int i = 0; i < val.Length; i++)
				m_WriteBuffer[pos++] = (byte)val[i];
            
			// An 'A' item of a type other than bool, Int64 or double gets the comma with no type
			// letter after it.
			if(jesy_addr.Parameter == 'A')
			{		
				m_WriteBuffer[pos++] = (byte)',';		// informationstyp: analogwert, lower!!!
				if(itemType == typeof(bool))
					m_WriteBuffer[pos++] = (byte)'L';
				if(itemType == typeof(System.Int64))
					m_WriteBuffer[pos++] = (byte)'N';
				if(itemType == typeof(double))
					m_WriteBuffer[pos++] = (byte)'D';
            }
					
			
			m_WriteBuffer[pos++] = (byte)':';		// end telegram
		
			return pos;
		}
        
        /// <summary>
        /// After the '#' check, finds the first ':' and requires the next byte to equal the
        /// parameter letter. It then finds the first ',' after that, skips the comma and one more
        /// byte, and takes characters up to '\r' or the end. Example: ":A3,D12.5\r" for an 'A' item
        /// gives "12.5", which a double item stores as 12.5 with good, current attributes. If no
        /// such comma exists, the result stays EWRONGRESP.
        /// </summary>
        private int ParseAndUpdate(UpdaterItem item_to_update, JESYHWAddress jesy_addr, byte[] buffer, int length)
        {
            int retval = EWRONGRESP;
			
			System.Type item_type = item_to_update.CommVariable.UnderlyingType;
			
			for(int pos = 0; pos < length; pos++)
			{            
				// A '#' anywhere in the reply keeps the current value with its previous
				// attributes, so a rejected read does not look updated.
				if(buffer[pos] == (byte)'#')
				{
					object o = item_to_update.CommVariable.GetValue(ValueSelection.Value, out RuntimeValueAttributes o_attr, ValueTransformation.None);
					item_to_update.CommVariable.SetValue(ValueSelection.Value, o, o_attr, ValueTransformation.None);						// write back the old value
					return EINVALID;	// no incompatible data
				}
			}
			// i stops at the first ':' or at length when there is none; length then fails the
			// check below.
			int i;
			for(i = 0; i < length; i++)
			{            
				if(buffer[i] == (byte)':')
					break;
			}
			
			if(i + 1 < length && buffer[i] == ':' && buffer[i + 1] == jesy_addr.Parameter)
            {
                for(int pos = i + 2; pos < length; pos++)
                {
                    switch(buffer[pos])
                    {
                        case(byte)',':
                        {
                            // These two steps pass over the comma and the type letter after it, so
                            // val starts at the first character of the value.
                            pos++;
                            pos++;
							
							string val = "";

							while (pos < length && buffer[pos] != (byte)'\r')
							{
								val += (char)buffer[pos++];
								
							}
							// Only "1" is true; any other text, including "true", stores false.
							if (item_type == typeof(bool))
							{
								bool data = (val == "1");
								item_to_update.CommVariable.SetBoolValue(ValueSelection.Value, data,
									RuntimeValueAttributes.NowAndGood,
									ValueTransformation.RawToDisplay);
							}

							if (item_type == typeof(long))
							{
								long data = 0;
								// A long item also takes decimal text: with a '.' after the first
								// character the text is parsed as a double and truncated toward
								// zero, so "12.9" stores 12 and "-3.7" stores -3.
								if (val.IndexOf('.') > 0)
									data = (long)XmlConvert.ToDouble(val);
								else
									data = XmlConvert.ToInt64(val);
								
								item_to_update.CommVariable.SetInt64Value(ValueSelection.Value, data,
									RuntimeValueAttributes.NowAndGood,
									ValueTransformation.RawToDisplay);
							}
							
							if (item_type == typeof(double))
							{
								double data = XmlConvert.ToDouble(val);
								
								item_to_update.CommVariable.SetDoubleValue(ValueSelection.Value, data, 
									RuntimeValueAttributes.NowAndGood, 
									ValueTransformation.RawToDisplay);
							}
							
							retval = EOK;
                            // Ends the scan at the first comma, so later commas are ignored. EOK
                            // is returned even for an item type that matched none of the three
                            // branches and stored nothing.
                            pos = length;	// jump out of loop
                            break;
                            
                        }
                        default:
                            break;
                    }
                }
            }
            return retval;
        }
        
        /// <summary>
        /// Like the read request, but with '!' in place of '?', an unconditional comma, a type
        /// letter and the value text, closed by '&gt;'. Bool on 'A' or 'S' uses 'L' with '1' or
        /// '0'. Int64 uses 'N' on 'A', 'D' on 'K' and 'C' on 'T'. Double uses 'D' on 'A' or 'K' and
        /// 'C' on 'T'. Any other letter for these types returns EINVALID. Example: station 5, 'K',
        /// index 2, Int64 40 gives 255 "0005!K2,D40&gt;", 13 bytes.
        /// </summary>
        private int BuildWriteTelegram(UpdaterItem item_to_write, JESYHWAddress jesy_addr)
        {
            int pos = 0;
			System.Type item_type = item_to_write.CommVariable.UnderlyingType;

            m_WriteBuffer[pos++] = 255;					// address any device
			
			string val = String.Format("{0:D4}", jesy_addr.StationAddress);
			for(int i = 0; i < val.Length; i++)
				m_WriteBuffer[pos++] = (byte)val[i];
			
			m_WriteBuffer[pos++] = (byte)'!';						// write to bus
			m_WriteBuffer[pos++] = (byte)jesy_addr.Parameter;		// kennung
			
			val = jesy_addr.Index.ToString();
			for(int i = 0; i < val.Length; i++)
				m_WriteBuffer[pos++] = (byte)val[i];
				
			m_WriteBuffer[pos++] = (byte)',';	// sperator of infos, depending on parameter

			if(item_type == typeof(bool))
			{
				if (jesy_addr.Parameter == 'A' || jesy_addr.Parameter == 'S')
				{
					m_WriteBuffer[pos++] = (byte)'L';
					// Reads the pending write value and converts it from display to raw units
					// before encoding.
					bool data = item_to_write.CommVariable.GetBool(ValueSelection.WriteValue, 
						out RuntimeValueAttributes rt_attr, ValueTransformation.DisplayToRaw);
					
					m_WriteBuffer[pos++] = (byte)(data ? '1' : '0');
				}
				else
				{
					return EINVALID; // no incompatible data
				}
			}
			
			if(item_type == typeof(System.Int64))
			{
				if (jesy_addr.Parameter == 'A')
				{
					m_WriteBuffer[pos++] = (byte)'N';	// information type
					Int64 data = item_to_write.CommVariable.GetInt64(ValueSelection.WriteValue, 
						out RuntimeValueAttributes rt_attr, ValueTransformation.DisplayToRaw);
					val = data.ToString();
                    
                    for(int i = 0; i < val.Length; i++)
						m_WriteBuffer[pos++] = (byte)val[i];
                    
                    
				}
				else if (jesy_addr.Parameter == 'K' || jesy_addr.Parameter == 'T')
				{
					m_WriteBuffer[pos++] = (byte)(jesy_addr.Parameter == 'K' ? 'D' : 'C');	
					Int64 data = item_to_write.CommVariable.GetInt64(ValueSelection.WriteValue, 
						out RuntimeValueAttributes rt_attr, ValueTransformation.DisplayToRaw);
					val = data.ToString();
                    
                    for(int i = 0; i < val.Length; i++)
						m_WriteBuffer[pos++] = (byte)val[i];    
				}
				else
				{
					return EINVALID; // no incompatible data
				}
            }
			if(item_type == typeof(double))
			{
				if (jesy_addr.Parameter == 'A' 
					|| jesy_addr.Parameter == 'K' || jesy_addr.Parameter == 'T'
					)
				{
					m_WriteBuffer[pos++] = (byte)(jesy_addr.Parameter == 'T' ? 'C' : 'D'); // information type 
					double data = item_to_write.CommVariable.GetDouble(ValueSelection.WriteValue, 
						out RuntimeValueAttributes rt_attr, ValueTransformation.DisplayToRaw);
					// XmlConvert uses the invariant format, so the separator is always '.', e.g.
					// 12.5 becomes "12.5" whatever the system locale.
					val = XmlConvert.ToString(data);
					
					for(int i = 0; i < val.Length; i++)
						m_WriteBuffer[pos++] = (byte)val[i];

				}
				else
				{
					return EINVALID; // no incompatible data
				}
			}
			
			m_WriteBuffer[pos++] = (byte)'>';		// end telegram
            
			return pos;
        }
        
        /// <summary>
        /// Tries at most three times. Each try clears pending input, sends, and waits for a first
        /// byte; the rest is then read one byte at a time until a read returns nothing or the
        /// buffer is full. The byte count is returned after a 50 ms pause. A missing first byte
        /// raises a timeout event and starts the next try; after three misses it returns 0, which
        /// callers map to ECOMMERR.
        /// </summary>
        public int SendAndReceive(JESYHWAddress hw_addr, byte[] buffer, int length)
        {
			for(int i = 0; i < 3; i++) // 3 times
			{	
				// Clearing first keeps stray bytes from an earlier exchange out of this reply.
				m_client_channel.ClearInput(); // clear before send
				m_client_channel.Write(buffer, 0, length);
				TimeSpan ts_left = m_readtimeout;
				
				int bytes_read = m_client_channel.ReadBlock
					(m_ReadBuffer, 0, 1, ts_left); // Read first

				if(bytes_read == 1)
				{
					int currentpos = 1;	// we read 1 byte already
					while(bytes_read > 0 && currentpos < m_ReadBuffer.Length)
					{
						bytes_read = m_client_channel.ReadBlock
							(m_ReadBuffer, currentpos, 1, m_bytetimeout);

						currentpos += bytes_read;
					}
					Thread.Sleep(50);
					return currentpos;
				}
				else
				{
					m_client_channel.LaunchDataTransmissionEvent(
						new TransmittedDataDescription("SendAndReceive timeout"));
				}
			}
			return 0;
        }
		
		#endregion Private Methods
		
		#region IClientUpdatesDriver Member

        /// <summary>
        /// Expects the variable's communication parameters to be a JESYHWAddress. A reply
        /// containing '#' ends as EINVALID and is reported as incompatible datatypes, and an empty
        /// reply ends as ECOMMERR.
        /// </summary>
        public void UpdateItem(UpdaterItem item_to_update)
        {	
			JESYHWAddress jesy_addr = item_to_update.CommVariable.CommunicationParameters as JESYHWAddress;
			m_client_channel.LaunchDataTransmissionEvent(
				new TransmittedDataDescription("Update item: '" + item_to_update.CommVariable.Name +"'"));
			
			m_client_channel.ClearInput();
			// The ESC byte must go out before BuildReadTelegram runs, because the telegram
			// overwrites m_WriteBuffer from index 0.
			m_WriteBuffer[0] = 27; // abort current read telegrams
			m_client_channel.Write(m_WriteBuffer, 0, 1);
			System.Threading.Thread.Sleep(10);
			int len = BuildReadTelegram(jesy_addr, item_to_update.CommVariable.UnderlyingType); // constructs telegram and returns write Buffer length
			int error = 0;
			if(len > 0) 
			{
				int telegram_len = SendAndReceive(jesy_addr, m_WriteBuffer, len);
				if(telegram_len > 0)
				{
					error = ParseAndUpdate(item_to_update, jesy_addr, m_ReadBuffer, telegram_len);
				}
				else
				{
					error = ECOMMERR;
				}
			}
			if(error < 0)
			{
				switch(error)
				{
					case EINVALID:
						m_client_channel.LaunchDataTransmissionEvent(
							new TransmittedDataDescription("JESY: '" + item_to_update.CommVariable.Name +"' incompatible datatypes"));
						break;
					// Only communication errors notify OnCommunicationError subscribers; every
					// other code only raises a channel event.
					case ECOMMERR:
						if(OnCommunicationError != null)
							OnCommunicationError(this, item_to_update);
						m_client_channel.LaunchDataTransmissionEvent(
							new TransmittedDataDescription("JESY: '" + item_to_update.CommVariable.Name +"' CommError"));
						break;
					case EWRONGRESP:
						m_client_channel.LaunchDataTransmissionEvent(
							new TransmittedDataDescription("JESY: '" + item_to_update.CommVariable.Name +"' wrong answer"));
						break;
					default:
						m_client_channel.LaunchDataTransmissionEvent(
							new TransmittedDataDescription("JESY: unspecified error"));
						break;
				}
			}
        }
        
        /// <summary>
        /// A telegram that cannot be built leaves len at EINVALID, so nothing is sent. After an
        /// exchange len holds the status: a reply starting with '&gt;' and ending with '+' is EOK,
        /// any other non-empty reply is EWRITEFAILED, and an empty one is ECOMMERR.
        /// </summary>
        public bool WriteItem(UpdaterItem item_to_write)
        {
            JESYHWAddress jesy_addr = item_to_write.CommVariable.CommunicationParameters as JESYHWAddress;
			m_client_channel.LaunchDataTransmissionEvent(
				new TransmittedDataDescription("Update item: '" + item_to_write.CommVariable.Name +"'"));

			int len = BuildWriteTelegram(item_to_write, jesy_addr);
			if(len > 0)
			{
				int telegram_len = SendAndReceive(jesy_addr, m_WriteBuffer, len);
				if(telegram_len > 0)
				{
                    if(m_ReadBuffer[0] == (byte)'>' && m_ReadBuffer[telegram_len - 1] == (byte)'+')
                        len = EOK;
					else
                        len = EWRITEFAILED;
				}
				else
				{
					len = ECOMMERR;
				}
			}
            // Failures are also reported through events; the method returns true only after a
            // confirmed write.
            if(len < 0)
			{
				switch(len)
				{
					case EINVALID:
						m_client_channel.LaunchDataTransmissionEvent(
							new TransmittedDataDescription("JESY: '" + item_to_write.CommVariable.Name +"' incompatible datatypes"));
						break;
					case EWRITEFAILED:
						m_client_channel.LaunchDataTransmissionEvent(
							new TransmittedDataDescription("JESY: '" + item_to_write.CommVariable.Name +"' failed to write value"));
						break;
					case ECOMMERR:
						if(OnCommunicationError != null)
							OnCommunicationError(this, item_to_write);
						m_client_channel.LaunchDataTransmissionEvent(
							new TransmittedDataDescription("JESY: '" + item_to_write.CommVariable.Name +"' CommError"));
						break;
					default:
						m_client_channel.LaunchDataTransmissionEvent(
							new TransmittedDataDescription("JESY: unspecified error"));
						break;
				}
			}
            return len == EOK;
        }

        /// <summary>
        /// A ClientDataUpdateChannelException from Open is reported to OnCommunicationError with a
        /// null item and not rethrown; other exceptions propagate.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                m_client_channel.Open();
            }
            catch(ClientDataUpdateChannelException)
            {
                if(OnCommunicationError != null)
						OnCommunicationError(this, null);
            }
        }

        /// <summary>
        /// Returns GUID of driver
        /// </summary>
        public Guid DriverGuid
        {
            get
            {
				return DriverGUID;
            }
        }
        
        /// <summary>
        /// For SameDevice, returns each registered item whose JESY station address matches this
        /// item's, including the item itself if it is registered; items with other parameter types
        /// are skipped. Any other relation gives an empty array.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            ArrayList retval = new ArrayList();
			JESYHWAddress jesy_addr_1 = item.CommVariable.CommunicationParameters as JESYHWAddress; // Cast the items hw-address to jesy hw-address
            switch(relation)
            {
                case ItemRelation.SameDevice:	// items from inputslist with same station address
                    foreach(UpdaterItem compare_item in m_registered_items)
                    {
                        JESYHWAddress compare_jesy_addr = compare_item.CommVariable.CommunicationParameters as JESYHWAddress;
                        if(compare_jesy_addr != null)
                        {
                            if(jesy_addr_1.StationAddress == compare_jesy_addr.StationAddress)
                            {
                                retval.Add(compare_item);
                            }
                        }
                    }
                    break;
                default:
                    break;    
            }

            UpdaterItem[] retval_array = new UpdaterItem[retval.Count];
            retval.CopyTo(retval_array);
            return retval_array;
        }
        
        /// <summary>
        /// Driver takes this event to do initial settings in protocol
        /// </summary>
        /// <param name="items_list">Items tu be updated</param>
        public void RegisterData(UpdaterItemsList items_list)
        {
            // Only the reference is kept, so later changes to the list are seen by
            // GetRelatedItems.
            m_registered_items = items_list;
        }

        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        /// <summary>
        /// Cleans up driver
        /// </summary>
        public void StopDriver()
        {
            if(m_client_channel != null)
				m_client_channel.Close();
        }
		
		/// <summary>
		/// Raised with the failing item on read or write communication errors, and with null when
		/// InitDriver cannot open the channel.
		/// </summary>
		public event RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.CommunicationErrorDelegate OnCommunicationError;
		
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if(variable != null)
            {	
                // A new variable starts at station 0, parameter 'T', index 1.
                variable.CommunicationParameters = new JESYHWAddress();
            }
        }

        /// <summary>
        /// Writes nothing, and LoadFromXML reads nothing, so WriteTo and ReadFrom carry no driver
        /// settings.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
        }

        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_client_channel;
            }
            set
            {
				// Null also fails this test and throws, so the channel cannot be cleared through
				// this setter.
				if(!(value is IClientDataUpdateChannel))
					throw new ArgumentException("JESY driver: Channel must implment IClientDataUpdateChannel");
				else
					m_client_channel = value as IClientDataUpdateChannel;
            }
        }
		
		/// <summary>
		/// DataUpdateDriver has got some special parameters - not used for JESY
		/// </summary>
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

        public string DriverDescription
        {
            get 
            { 
				return "JESY - Serial";
            }
        }

        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Exactly one channel type, named by this fixed GUID, is accepted.
            return channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
        }
        
        public void LoadFromXML(XmlReader reader)
        {
        }
        
        /// <summary>
        /// JESY - Special formatted communication parameters can be directly loaded into driver
        /// </summary>
        /// <param name="comm_params_reader"></param>
		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			// Replaces the variable's parameters with a fresh address parsed from the XML, so
			// defaults apply to any element missing there.
			JESYHWAddress comm_params = new JESYHWAddress();
			comm_params.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters = comm_params as ICommunicationParameters;
		}
        
		#endregion
	}
}
