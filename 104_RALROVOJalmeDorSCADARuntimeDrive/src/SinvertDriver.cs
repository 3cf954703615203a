/*
 * Polls devices over an ASCII request and reply protocol through a client data-update channel and
 * turns each reply into values for the registered items. For each item, UpdateItem builds a
 * six-byte request in m_WriteBuffer and writes it. ReceiveResponse gathers the reply in
 * m_ReadBuffer until a carriage return arrives or time runs out. CheckAndProcessResponse splits
 * the reply into up to 20 numeric fields held in m_ParsedValues and m_ParsedFlag, and UpdateValues
 * copies them to every registered item with the same address and code, choosing a field by
 * ValueOrder. AssociatedChannel and RegisterData must be set before polling.
 */
using System;
using CommunicationBlock = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationBlockStatus;
using System.Collections;
using System.Text;
using System.Globalization;
using System.Threading;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Sinvert
{
	public class SinvertDriver : IClientUpdatesDriver
	{
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// Runs the blocking UpdateItem on the caller's thread and returns an already completed
		/// task, matching SupportsAsync being false.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new SinvertDriverParameters();
		public string DefaultName => "sinvertDriver";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		public static readonly Guid DriverGUID = new Guid("EB6FA749-2717-A991-4C33-225BC8F50751");
		/// <summary>
		/// Sizes m_ParsedValues and m_ParsedFlag, which are indexed by ValueOrder minus one, so
		/// only ValueOrder values from 1 to 20 address a parsed field.
		/// </summary>
		private const int MaxNoOfValuesInResponse = 20;

		#region Private members
		private SinvertDriverParameters m_DriverParameters;
		private IClientDataUpdateChannel m_ClientChannel;
		private UpdaterItemsList m_RegisteredItems;
		
		/// <summary>
		/// Both buffers are reused by every poll. BuildReadRequest fills only the first six bytes
		/// of the write buffer, and the read buffer's 300 bytes cap how much of a reply
		/// ReceiveResponse can gather.
		/// </summary>
		public byte[] m_ReadBuffer = new byte[300];
		public byte[] m_WriteBuffer = new byte[300];
		
		/// <summary>
		/// Results of the latest reply that passed the header check. Slot k holds field k+1 after
		/// the header, and its flag tells whether that field parsed.
		/// </summary>
		public long[] m_ParsedValues = new long[MaxNoOfValuesInResponse];
		public bool[] m_ParsedFlag = new bool[MaxNoOfValuesInResponse];
		#endregion

		#region Constructor
		public SinvertDriver()
		{
			m_DriverParameters = new SinvertDriverParameters();
		}
		#endregion

		#region IClientUpdatesDriver Members

		public void UpdateItem(UpdaterItem itemToUpdate)
		{
			try
			{
				try
				{
					// The channel may have closed since InitDriver, so each poll reopens it and
					// drops stale input. If the open fails, the error goes only to the port
					// monitor and this item is skipped without raising OnCommunicationError.
					if (!m_ClientChannel.Opened)
					{
						m_ClientChannel.Open();
						m_ClientChannel.ClearInput();

						if(m_ClientChannel.PortMonitorActive)
						{
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("UpdateItem: Channel reopened.")));
						}
					}	
				}
				catch (ClientDataUpdateChannelException ex)
				{
					if(m_ClientChannel.PortMonitorActive)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("UpdateItem: Channel open error. {0}", ex.Message)));
					}
					return;
				}

				// The pause is in milliseconds and delays every poll, including the first, before
				// any byte is sent.
				Thread.Sleep((int)m_DriverParameters.PauseBetweenRequests);
				// Builds the command to be sent to the device
				SinvertHWAddress hwAddress = itemToUpdate.CommVariable.CommunicationParameters as SinvertHWAddress;

				int retryCounter = 0;
				int requestLength = BuildReadRequest(hwAddress);
				// The loop makes up to three attempts. Input is cleared before each write so that
				// leftover bytes from a late earlier reply are not read as this reply's header. A
				// reply that passes the header check ends the loop even if none of its fields
				// parsed.
				while ( retryCounter < 3)
				{
					retryCounter++;

					m_ClientChannel.ClearInput();
					m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);
					// Checks the response
					int response_length = ReceiveResponse();
 					
					// Parse the received information and transfer it to the appropriate item
					if (CheckAndProcessResponse(hwAddress, response_length))
					{
						UpdateValues(itemToUpdate.CommVariable);
						return;
					}
				}

				// Reached only after all three attempts have failed. Callers learn of the failure
				// only through this event, and nothing happens if no handler is attached.
				if (OnCommunicationError != null)
				{
					m_ClientChannel.ClearInput();
					OnCommunicationError(this, itemToUpdate);
				}
			}
			catch (Exception ex)
			{
				// Any other exception, for example an item whose parameters are not a
				// SinvertHWAddress, is logged even when the port monitor is off and is reported as
				// a communication error.
				m_ClientChannel.ClearInput();

				m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription(string.Format("UpdateItem : Unhandled exception {0}", ex.Message)));
				if (OnCommunicationError != null)
				{
					OnCommunicationError(this, itemToUpdate);
				}
			}
		}

		public bool WriteItem(UpdaterItem itemToWrite)
		{
			return true; //Unknown but supported at this moment
		}

		/// <summary>
		/// AssociatedChannel must be set first, because m_ClientChannel is used here without a null
		/// check. A failed open raises OnCommunicationError with a null item, and later polls retry
		/// the open in UpdateItem.
		/// </summary>
		public void InitDriver(IDriverInitializationData init_data)
		{
			try 
			{
				m_ClientChannel.Open();
				m_ClientChannel.ClearInput();
			}
			catch( ClientDataUpdateChannelException)
			{
				if (OnCommunicationError != null)
				{
					OnCommunicationError(this, null);
				}
			}
		}

		public Guid DriverGuid
		{
			get { return DriverGUID; } 
		}

		/// <summary>
		/// SameCommunicationSegment groups items by Address only, so items with different codes at
		/// the same address count as related. Every other relation returns an empty array.
		/// RegisterData must have been called, and every registered item must carry a
		/// SinvertHWAddress.
		/// </summary>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			ArrayList RelatedItems = new ArrayList();
			SinvertHWAddress hwaddr = item.CommVariable.CommunicationParameters as SinvertHWAddress;

			switch(relation)
			{
				case ItemRelation.SameCommunicationSegment:
				{
					for(int i = 0 ; i < m_RegisteredItems.Count ; i ++)
					{
						UpdaterItem reg_item = m_RegisteredItems[i];
						SinvertHWAddress hw_ext = reg_item.CommVariable.CommunicationParameters as SinvertHWAddress;

						if (hw_ext.Address == hwaddr.Address)
						{
							RelatedItems.Add(reg_item);
						}
					}
					break;
				}
				default: break;
			}				
			UpdaterItem[] items = new UpdaterItem[RelatedItems.Count];
			RelatedItems.CopyTo(items);
			return items;
		}

		public bool SupportsChannel(Guid channel_type_guid)
		{
			// Accepts only the single channel type identified by this fixed GUID.
			return (channel_type_guid == (new System.Guid(0x2974506A, 0x1c82, 0x4423, 0xac, 0xa9, 0x76, 0x1a, 0x66, 0x29, 0xe2, 0xde)));
		}

		/// <summary>
		/// Stores the list as given. GetRelatedItems and UpdateValues read it again on every call.
		/// </summary>
		public void RegisterData(UpdaterItemsList items_list)
		{
			m_RegisteredItems = items_list;
		}

		/// <summary>
		/// Does nothing if no channel was ever assigned.
		/// </summary>
		public void StopDriver()
		{
			if  (m_ClientChannel != null)
			{
				m_ClientChannel.Close();
			}
		}

		public event CommunicationErrorDelegate OnCommunicationError;

		/// <summary>
		/// Gives a new variable the default address 0, code 0 and value order 1. A null variable is
		/// ignored.
		/// </summary>
		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if(variable != null)
			{
				variable.CommunicationParameters = new SinvertHWAddress();
			}
		}

		public IDataUpdateChannel AssociatedChannel
		{
			set
			{
				// A null value also fails the is test, so assigning null throws instead of
				// clearing the channel.
				if (!(value is IClientDataUpdateChannel))
				{
					throw (new ArgumentException("Sinvert driver: Channel must implement IClientDataUpdateChannel"));
				}
				else
				{
					m_ClientChannel = value as IClientDataUpdateChannel;
				}
			}
			
			get{return m_ClientChannel;}
		}

		public void SpecialFunction(ISpecialFunctionInParameters in_params ,
			out ISpecialFunctionOutParameters out_params)
		{
			out_params = null;	
		}

		public string DriverDescription
		{
			get {return "Sinvert - MeteoControl ASCII";} 
		}

		public IDriverParameters DriverParameters
		{
			set
			{
				// A parameters object of any other type becomes null here. SaveToXML restores
				// defaults in that case.
				m_DriverParameters =  (value as SinvertDriverParameters);
			} 
			get
			{
				return m_DriverParameters;
			}
		}
		#endregion

		#region IMLExchangable Members

		public void LoadFromXML(System.Xml.XmlReader reader)
		{
			// Loading starts from the defaults of 500 ms timeout and 50 ms pause. A missing, empty
			// or non-numeric element, or a value outside 0 to 65535, leaves its default in place.
			// Reading stops at the DriverParams end element.
			m_DriverParameters = new SinvertDriverParameters();

			while (Auxiliary.ReadAndMoveToContent(reader))
			{					
				if(reader.NodeType == System.Xml.XmlNodeType.Element && !reader.IsEmptyElement)
				{
					switch(reader.LocalName)
					{
						case "ResponseTimeout":
							try 
							{
								m_DriverParameters.ResponseTimeout = System.Xml.XmlConvert.ToUInt16(reader.ReadString());
							}
							catch{}
							break;

						case "PauseBetweenRequests":
							try 
							{
								m_DriverParameters.PauseBetweenRequests = System.Xml.XmlConvert.ToUInt16(reader.ReadString());
							}
							catch{}
							break;


						default:break;
					}
				}
					
				if(reader.LocalName == "DriverParams" && reader.NodeType == System.Xml.XmlNodeType.EndElement) 
				{
					return;
				}
			}
		}

		public void SaveToXML(System.Xml.XmlWriter writer)
		{
			if (m_DriverParameters == null) m_DriverParameters = new SinvertDriverParameters();

			writer.WriteElementString("ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString());
			writer.WriteElementString("PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString());
		}

		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, System.Xml.XmlReader comm_params_reader)
		{
			SinvertHWAddress sinvert_add = new SinvertHWAddress();
			sinvert_add.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters = sinvert_add;
		}
		#endregion

		#region Private functions

		/// <summary>
		/// Address and Code are each sent as two characters, tens digit first and then units digit.
		/// Example: Address 5 and Code 12 give '#', '0', '5', '1', '2', CR, and the method returns
		/// a length of 6.
		/// </summary>
		private int BuildReadRequest(SinvertHWAddress hwAddress)
		{
			/*
			 * # - start of frame
			 * 2 chars - address
			 * 2 chars - code
			 * \r - End char \r ( 13 )
			*/
			//Start of message
			m_WriteBuffer[0] = (byte)35;
			//Address
			m_WriteBuffer[1] = ByteToHexChar((byte)(hwAddress.Address / 10));
			m_WriteBuffer[2] = ByteToHexChar((byte)(hwAddress.Address % 10));
			//Code
			m_WriteBuffer[3] = ByteToHexChar((byte)(hwAddress.Code / 10));
			m_WriteBuffer[4] = ByteToHexChar((byte)(hwAddress.Code % 10));
			//End char
			m_WriteBuffer[5] = (byte)13;
			return 6;
		}

		/// <summary>
		/// Appends chunks read with a 100 ms block timeout until more than five bytes have arrived
		/// and the last one is a carriage return, or until ResponseTimeout milliseconds have
		/// passed. It always reads at least once. The return value is the count gathered so far: 0
		/// if the device stays silent, and possibly a partial reply on timeout. With the default
		/// 500 ms, about five empty reads end the wait if each one lasts its full 100 ms.
		/// </summary>
		private int ReceiveResponse()
		{
			/*
			 * * - Start of packet character "*"
			 * _ - Parameter delimiter '_'
			 * 
			 * Header: Address (2 chars), Code (2 chars)
			 * Message ends on \r
			*/

			DateTime StartOfWaiting = DateTime.UtcNow;
			int bytes_received = 0;
			TimeSpan waitingTime;
			do
			{
				bytes_received += m_ClientChannel.ReadBlock(m_ReadBuffer, bytes_received, m_ReadBuffer.Length-bytes_received, TimeSpan.FromMilliseconds(100));
				//Added minimal packet length check to increase performance
				if(bytes_received > 5 && m_ReadBuffer[bytes_received-1] == (byte)13) //Message ends on \r 
				{
					return bytes_received;
				}
				waitingTime = DateTime.UtcNow-StartOfWaiting;
			}while (waitingTime.TotalMilliseconds < m_DriverParameters.ResponseTimeout);

			return bytes_received;
		}

		/// <summary>
		/// One reply serves every registered item that shares the polled Address and Code, so
		/// polling one item also refreshes the others. Write-only items are skipped. Example: items
		/// with ValueOrder 1 and 3 on the same address and code take m_ParsedValues[0] and
		/// m_ParsedValues[2]. If field 3 failed to parse, that item is marked bad instead. Each
		/// stored long is passed on as a double with scaling applied.
		/// </summary>
		private void UpdateValues(CommunicationVariable commVar)
		{
			SinvertHWAddress read_hwaddr = commVar.CommunicationParameters as SinvertHWAddress;

			// Assign all parsed values
			for(int i = 0; i < m_RegisteredItems.Count; i ++ )
			{
				SinvertHWAddress hwaddr = m_RegisteredItems[i].CommVariable.CommunicationParameters as SinvertHWAddress;

				if( ((m_RegisteredItems[i].CommVariable.CommunicationBlock & CommunicationBlock.WriteOnly) == CommunicationBlock.WriteOnly) )
				{
					continue;
				}

				if((hwaddr.Address == read_hwaddr.Address) && (hwaddr.Code == read_hwaddr.Code) )
				{
					//Determine if the value was parsed
					if(!m_ParsedFlag[hwaddr.ValueOrder-1])
					{
						if(m_ClientChannel.PortMonitorActive)
						{
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Error: Parameter {0} si not available in response on position {1}.", m_RegisteredItems[i].CommVariable.Name, hwaddr.ValueOrder)));
						}
						m_RegisteredItems[i].CommVariable.SetValueData(ValueSelection.RawValue, RuntimeValueAttributes.NowAndBad);
					}
					else
					{
						long value = m_ParsedValues[hwaddr.ValueOrder-1];

						m_RegisteredItems[i].CommVariable.SetDoubleValue(ValueSelection.RawValue, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.Scale);
					}
				}
			}
		}

		/// <summary>
		/// Returns false only for an empty reply, a wrong header or a failed split. Otherwise it
		/// returns true even if no field parsed, and UpdateValues then marks the missing positions
		/// bad.
		/// </summary>
		private bool CheckAndProcessResponse(SinvertHWAddress address, int responseLength)
		{
			if (responseLength == 0)
			{
				if(m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error: Response timeout."));
				}
				return false;
			}

			// The expected header is an asterisk followed by address and code as two-digit
			// decimals. For example, Address 5 and Code 12 give *0512, so a reply for another
			// address or code is rejected.
			string sCompareResp = string.Format("*{0:D2}{1:D2}", address.Address, address.Code);
			string sReadBuffer = Encoding.ASCII.GetString(m_ReadBuffer, 0, responseLength);
			if (!sReadBuffer.StartsWith(sCompareResp))
			{
				if(m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error: Incorrect response header."));
				}
				return false;
			}

			// Flags are cleared only after the header is accepted. A rejected reply leaves the
			// previous flags in place, but UpdateValues does not run after a false result.
			for(int i = 0 ; i < m_ParsedFlag.Length; i++)
			{
				m_ParsedFlag[i] = false;
			}

			string[] data_split;
			try
			{
				// RemoveEmptyEntries drops the empty pieces between doubled underscores, so each
				// kept field has at least one character for the sign check below.
				data_split = sReadBuffer.Split(new Char[]{'_'}, StringSplitOptions.RemoveEmptyEntries);
			}
			catch (Exception ex)
			{
				if(m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error: Unexpected response format." + ex.Message));
				}
				return false;
			}

			// Field 0 is the header and is skipped, and field i goes to slot i-1. Example: the
			// reply *0512_0340_F15_7 followed by CR gives slot 0 = 3 (only "03" is taken), slot 1
			// = -15 and slot 2 = 7. The trailing CR is accepted as trailing white space by the
			// integer parse.
			for(int i = 1; i < data_split.Length ; i++)
			{
				try
				{
					bool negative = false;
					// Checks the negative values
					if(data_split[i][0] == 'F')
					{
						negative = true;
						data_split[i] = data_split[i].Substring(1);
					}
					// Only the first field is cut to its first two characters. A first field
					// shorter than two characters throws and is logged as a format error.
					if (i == 1)
					{
						m_ParsedValues[i-1] = Convert.ToInt64(data_split[i].Substring(0,2));
					}
					else
					{
						m_ParsedValues[i-1] = Convert.ToInt64(data_split[i]);
					}
					m_ParsedFlag[i-1] = true;
					// The logged value shows the magnitude only, because the sign is applied
					// afterwards.
					if(m_ClientChannel.PortMonitorActive)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("[{0}] = {1}", i, m_ParsedValues[i-1])));
					}

					if(negative)
					{
						m_ParsedValues[i-1] *= -1;
					}
				}
				catch
				{
					// A field that fails to parse, or a field beyond the 20 slots, is logged and
					// skipped, and its flag stays false.
					if(m_ClientChannel.PortMonitorActive)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Error: Format on positon [{0}] = {1} ", i, data_split[i])));
					}
					continue;
				}
			}
			return true; 

		}

		/// <summary>
		/// Maps '0' to '9' to 0 to 9, and 'A' to 'F' in either case to 10 to 15. Any other
		/// character returns 0.
		/// </summary>
		private byte HexCharToByte(char digit)
		{
			digit = char.ToUpper(digit);
			if (digit >= '0' && digit <= '9')
			{
				return (byte)(digit - '0');
			} 
			else if (digit >= 'A' && digit <= 'F')
			{
				return (byte)(digit + 10 - 'A');	
			}
			return 0;
		}
			
		/// <summary>
		/// Maps 0 to 9 to '0' to '9' and 10 to 15 to 'A' to 'F'; for example, 12 gives 'C'. Any
		/// larger value is returned unchanged.
		/// </summary>
		private byte ByteToHexChar(byte digit)
		{
			if (digit >= 0 && digit <= 9)
			{
				return (byte)(digit + '0');
			} 
			else if (digit >= 10 && digit <= 15)
			{
				return (byte)(digit + 'A' - 10);	
			}
			return (byte)digit;
		}
		#endregion
	}
	
	/// <summary>
	/// Holds the two timing settings in milliseconds, each limited by UInt16 to 0 through 65535.
	/// The constructor sets a 500 ms response timeout and a 50 ms pause.
	/// </summary>
	public class SinvertDriverParameters : IDriverParameters
	{
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new SinvertDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new SinvertDriver(), this, writer);
		public string DefaultName => "sinvertDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		private UInt16 m_ResponseTimeout;
		private UInt16 m_PauseBetweenRequests;

		public UInt16 ResponseTimeout
		{
			set{m_ResponseTimeout = value;}
			get{return m_ResponseTimeout;}
		}
		
		public UInt16 PauseBetweenRequests
		{
			set{m_PauseBetweenRequests = value;}
			get{return m_PauseBetweenRequests;}
		}

		public SinvertDriverParameters()
		{
			ResponseTimeout = 500;
			PauseBetweenRequests = 50;
		}
	}

	/// <summary>
	/// Per-item addressing. Address and Code select the request sent to the device, and ValueOrder
	/// picks the 1-based field of the reply. The defaults are 0, 0 and 1.
	/// </summary>
	public class SinvertHWAddress : ICommunicationParameters
	{
		public string DefaultName => "sinvertHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		private int m_Address;
		private int m_Code;
		private int m_ValueOrder;

		public int Address
		{
			set{m_Address = value;}
			get{return m_Address;}
		}
		
		public int Code
		{
			set{m_Code = value;}
			get{return m_Code;}
		}

		public int ValueOrder
		{
			set{m_ValueOrder = value;}
			get{return m_ValueOrder;}
		}

		public SinvertHWAddress()
		{
			SetDefaultValues();
		}

		private void SetDefaultValues()
		{
			m_Address = 0;
			m_Code = 0;
			m_ValueOrder = 1;
		}

		public override string ToString()
		{
			// The invariant culture keeps the text the same on every machine. For example, Address
			// 5, Code 12 and ValueOrder 3 give A5.C12.O3, which serves as both the read and the
			// write address string.
			return string.Format(CultureInfo.InvariantCulture,"A{0}.C{1}.O{2}", m_Address, m_Code, m_ValueOrder);
		}

		#region ICommunicationParameters Members

		public Guid DriverGuid
		{
			get { return SinvertDriver.DriverGUID;}
		}

		public string ReadAddressString
		{
			get { return ToString(); }
		}

		public string WriteAddressString
		{
			get { return ToString(); }
		}

		public void GetAddressStrings(out string read_address, out string write_address)
		{
			read_address = ReadAddressString;
			write_address = WriteAddressString;
		}

		public void SaveCommunicationParametersToXML(System.Xml.XmlWriter text_writer)
		{
			text_writer.WriteElementString("Address", System.Xml.XmlConvert.ToString(m_Address));
			text_writer.WriteElementString("Code", System.Xml.XmlConvert.ToString(m_Code));
			text_writer.WriteElementString("ValueOrder", System.Xml.XmlConvert.ToString(m_ValueOrder));
		}

		/// <summary>
		/// Resets to the defaults first, so elements that are absent or unparsable in the stored
		/// XML come back as 0, 0 and 1 rather than keeping earlier values. Reading ends at the
		/// CommParams end element.
		/// </summary>
		public void LoadCommunicationParametersFromXML(System.Xml.XmlReader comm_params_reader)
		{
			SetDefaultValues();			
			while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
			{					
				if(comm_params_reader.NodeType == System.Xml.XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
				{
					switch(comm_params_reader.LocalName)
					{
						case "Address":
							try 
							{
								m_Address = System.Xml.XmlConvert.ToInt32(comm_params_reader.ReadString());
							}
							catch{}
							break;

						case "Code":
							try 
							{
								m_Code = System.Xml.XmlConvert.ToInt32(comm_params_reader.ReadString());
							}
							catch{}
							break;

						case "ValueOrder":
							try 
							{
								m_ValueOrder = System.Xml.XmlConvert.ToInt32(comm_params_reader.ReadString());
							}
							catch{}
							break;

						default:break;
					}
				}
					
				if(comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == System.Xml.XmlNodeType.EndElement) 
				{
					return;
				}
			}
		}

		/// <summary>
		/// Makes deep clone of the list of parameters.
		/// </summary>
		/// <returns>Clone of parameters.</returns>
		public ICommunicationParameters CloneCommunicationParameters()
		{
			SinvertHWAddress newBempAddress = new SinvertHWAddress();
			newBempAddress.Address = m_Address;
			newBempAddress.Code = m_Code;
			newBempAddress.ValueOrder = m_ValueOrder;

			return newBempAddress;
		}

		/// <summary>
		/// Returns type description. 
		/// </summary>
		/// <returns>Type description.</returns>
		public CommunicationDataTypeDescription GetTypeDescription()
		{
			return new CommunicationDataTypeDescription();
		}

		#endregion
	}
}
