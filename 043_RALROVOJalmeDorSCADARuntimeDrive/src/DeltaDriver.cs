/*
 * Polls serial devices for values and writes values back, on behalf of the runtime's
 * client-updating framework. The channel must be assigned through AssociatedChannel before
 * RegisterData, because RegisterData builds the protocol layer from it. Each UpdateItem call sends
 * one request, retrying as configured, and ParseResponse passes an accepted reply to an update
 * method. That method copies values from the one reply into every registered item that shares the
 * same address and command code. Each failure records its kind in m_CommunicationErrorKind just
 * before raising CommunicationError, so a handler that calls GetRelatedItems sees why the failure
 * happened.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;
using CommunicationBlocks = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationBlockStatus;



namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Delta
{
	/// <summary>
	/// Summary description for DeltaDriver.
	/// </summary>
	public class DeltaDriver : IClientUpdatesDriver
	{
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// Runs the synchronous UpdateItem on the calling thread and returns an already completed
		/// task. SupportsAsync is false, so CancelAllAsyncOperations has nothing to cancel.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new DeltaDriverParameters();
		public string DefaultName => "deltaDriver";
		/// <summary>
		/// ReadFrom and WriteTo go through the legacy XML bridge, which calls LoadFromXML and
		/// SaveToXML.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		//-------------------------------
		// Driver GUID
		//-------------------------------
		public static readonly Guid DriverGUID = new Guid("4c210091-777c-49ea-ade9-8dd8eb93c795");
		
		//-------------------------------
		// Class members
		//-------------------------------
		DeltaDriverParameters m_DriverParameters;
		/// <summary>
		/// Assigned through AssociatedChannel, which accepts only client channels.
		/// </summary>
		IClientDataUpdateChannel m_ClientChannel;

		// List of registered updater items
		UpdaterItemsList m_RegisteredItems;

		/// <summary>
		/// Stays null until RegisterData runs, so UpdateItem and WriteItem depend on RegisterData
		/// having been called.
		/// </summary>
		DeltaProtocolLayer m_ProtocolLayer;
		/// <summary>
		/// Set to the failure kind right before each CommunicationError call, and reset when a
		/// reply passes CheckResponse. GetRelatedItems reads it to decide which items to return.
		/// </summary>
		CommunicationErrorKind m_CommunicationErrorKind = CommunicationErrorKind.NoCommunicationError;

		// Handlers of the communication error event
		CommunicationErrorDelegate CommunicationError;
		//-------------------------------
		// Class methods
		//-------------------------------

		# region DeltaDriver() constructor
		public DeltaDriver()
		{
			// Create driver parameters instance
			m_DriverParameters = new DeltaDriverParameters();
		}
		#endregion

		#region void UpdateItem(UpdaterItem itemToUpdate) method
		/// <summary>
		/// Opens the channel if needed, sends one request for the item's address and command code,
		/// and retries until a reply passes CheckResponse or RequestRepeatCount attempts are used.
		/// An accepted reply goes to ParseResponse. Any exception is reported as a link-layer error
		/// against this item.
		/// </summary>
		public void UpdateItem(UpdaterItem itemToUpdate)
		{
			try
			{
				try
				{
					// The channel is reopened on demand, so polling resumes after StopDriver or a
					// dropped link. If opening fails, the call returns early with no error event
					// and no pause.
					if (!m_ClientChannel.Opened)
					{
						// Open channel
						m_ClientChannel.Open();

						if (m_ClientChannel.PortMonitorActive)
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("UpdateItem: Channel reopened."));
					}
				}
				catch (ClientDataUpdateChannelException e)
				{
					if (m_ClientChannel.PortMonitorActive)
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("UpdateItem: Channel open error. " + e.Message));

					return;
				}

				// If the item's parameters are not a DeltaHWAddress, no request is sent, but the
				// pause below still applies.
				DeltaHWAddress deltaAddress = itemToUpdate.CommVariable.CommunicationParameters as DeltaHWAddress;

				if (deltaAddress != null)
				{
					// Retransmission (if necessary) start.
					int requestCount = 0;

					// "Request error" flag
					bool requestErrorOccured = true;
					// Declared outside the loop so ParseResponse receives the length of the reply
					// that was accepted.
					int receivedLength = 0;

					// Send Request and Wait for Response
					do
					{
						// The do-while makes at least one attempt even when RequestRepeatCount is
						// 0 or negative. With the default of 3, the loop runs attempts 1, 2 and 3
						// and stops after the third failure.
						requestCount++;

						if (m_ClientChannel.PortMonitorActive)
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("UpdateItem() Entry: " + itemToUpdate.CommVariable.Name + ". Request attempt " + requestCount + "."));

						receivedLength = m_ProtocolLayer.SendRequestAndWaitForResponse(deltaAddress.Address, deltaAddress.CommandCode);

						// If there is no response (error receiving)
						if (receivedLength == 0)
						{
							if (m_ClientChannel.PortMonitorActive)
								m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Receive timeout."));
						}
						// We've received data, so we check it
						else
						{
							// A reply that arrives but fails CheckResponse counts as a failed
							// attempt and is retried, the same as a timeout.
							if (m_ProtocolLayer.CheckResponse(deltaAddress.Address, receivedLength, deltaAddress.CommandCode))
							{
								requestErrorOccured = false;
								break;
							}
						}
					}
					while (requestCount < m_DriverParameters.RequestRepeatCount);
					
					if (requestErrorOccured)
					{
						if (CommunicationError != null)
						{
							// Recorded before the handler runs, so GetRelatedItems called from the
							// handler returns an empty array for this error kind.
							m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
							CommunicationError(this, itemToUpdate);
							return;
						}
					}
					else
					{
						// Reset before parsing, so a parse failure can replace it with
						// UnexpectedValueEncodingError.
						m_CommunicationErrorKind = CommunicationErrorKind.NoCommunicationError;
						ParseResponse(itemToUpdate, receivedLength);
					}

				} // end of if (deltaAddress != null)

				// Spaces out consecutive polls. It is skipped by every early return above.
				System.Threading.Thread.Sleep(m_DriverParameters.PauseBetweenRequests);
			}
			catch (Exception e)
			{
				 m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("UpdateItem : Unhadled exception " + e.Message));

				if (CommunicationError != null)
				{
					m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
					CommunicationError(this, itemToUpdate);
				}
			}
		}
		#endregion

		#region bool WriteItem(UpdaterItem itemToWrite) method
		/// <summary>
		/// Truncates the transformed write value to a long, so 12.7 becomes 12 and -3.9 becomes -3.
		/// It sends that value with the address's configured length, discards the device reply, and
		/// returns true whatever the outcome.
		/// </summary>
		public bool WriteItem(UpdaterItem itemToWrite)
		{
			DeltaHWAddress deltaAddress = itemToWrite.CommVariable.CommunicationParameters as DeltaHWAddress;
			RuntimeValueAttributes attrs;		
			long val = (long)itemToWrite.CommVariable.GetDouble(ValueSelection.WriteValue, out attrs, ValueTransformation.TRANSFORMED);

			m_ProtocolLayer.WriteValueAndTrashResponse(deltaAddress.Address, deltaAddress.CommandCode, val, deltaAddress.Length);

			return true;
		}
 
		#endregion
		
		#region void InitDriver(IDriverInitializationData init_data) method
		/// <summary>
		/// Opens the channel up front. An open failure is reported with a null item because no
		/// particular item is involved.
		/// </summary>
		public void InitDriver(IDriverInitializationData init_data)
		{
			try
			{
				m_ClientChannel.Open();
			}
			catch (ClientDataUpdateChannelException)
			{
				if (CommunicationError != null)
				{
					m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
					CommunicationError(this, null);
				}
			}
		}
		#endregion

		# region Guid DriverGuid  property
		public Guid DriverGuid
		{
			get { return DriverGUID; }
		}
		#endregion

		#region UpdaterItem[] GetRelatedItems method
		/// <summary>
		/// With no recorded error and IR_BROTHER_ITEMS, returns every registered item whose Address
		/// and CommandCode match the given item's, including the item itself if it is registered.
		/// Any other relation gives an empty array. After a link-layer error the result is empty,
		/// and after an encoding error it contains only the given item.
		/// </summary>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			ArrayList relatedItems = new ArrayList();

			// The related items depend on the error kind set by the most recent failure. The field
			// is reset to NoCommunicationError whenever a valid reply is received.
			if (m_CommunicationErrorKind == CommunicationErrorKind.NoCommunicationError)
			{
				DeltaHWAddress itemAddress = item.CommVariable.CommunicationParameters as DeltaHWAddress;

				UpdaterItem currentItem;
				DeltaHWAddress currentAddress;

				switch (relation)
				{
					// all items for the device
					case ItemRelation.IR_BROTHER_ITEMS :
					{
						for (int i = 0; i < m_RegisteredItems.Count; i++)
						{
							currentItem = m_RegisteredItems[i];
							currentAddress = currentItem.CommVariable.CommunicationParameters as DeltaHWAddress;

							if (
								(itemAddress.Address == currentAddress.Address)
								&&
								(itemAddress.CommandCode == currentAddress.CommandCode)
								)
							{
								relatedItems.Add(currentItem);
							}
						}
						break;
					}
				}
			}
			if (m_CommunicationErrorKind == CommunicationErrorKind.UnexpectedValueEncodingError)
			{
				relatedItems.Add(item);
			}
			UpdaterItem[] itemsArray = new UpdaterItem[relatedItems.Count];
			relatedItems.CopyTo(itemsArray);
			return itemsArray;
		}
		#endregion

		#region bool SupportsChannel(Guid channel_type_guid)
		public bool SupportsChannel(Guid channel_type_guid)
		{
			// Accepts exactly one channel type identifier.
			return (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"));
		}
		#endregion

		#region void RegisterData(UpdaterItemsList items_list) method
		public void RegisterData(UpdaterItemsList items_list)
		{
			// The protocol layer is built from the channel and parameters object present at this
			// moment. AssociatedChannel must therefore be set before this call.
			m_ProtocolLayer = new DeltaProtocolLayer(m_ClientChannel, m_DriverParameters);
			m_RegisteredItems = items_list;
		}
		#endregion

		#region void StopDriver() method
		/// <summary>
		/// After closing, a later UpdateItem reopens the channel on its own.
		/// </summary>
		public void StopDriver()
		{
			// Close the opened channel
			if (m_ClientChannel != null)
				m_ClientChannel.Close();
		}
		#endregion

		#region IDataUpdatingDriver CommunicationError event
		/// <summary>
		/// Exposes the private delegate. Every raising site checks it for null first, so with no
		/// subscribers, failures are recorded nowhere.
		/// </summary>
		public event CommunicationErrorDelegate OnCommunicationError
		{
			add { CommunicationError += value; }
			remove { CommunicationError -= value; }
		}
		#endregion
		
		# region void CreateCommunicationParameters(CommunicationVariable variable)  method
		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
			{
				variable.CommunicationParameters = new DeltaHWAddress();
			}
		}
		#endregion

		# region IDataUpdateChannel AssociatedChannel  property
		public IDataUpdateChannel AssociatedChannel 
		{ 
			get { return m_ClientChannel; } 
			set
			{
				// A null value also fails this test and throws.
				if (!(value is IClientDataUpdateChannel))
					throw new ArgumentException("Delta driver: Channel must implement IClientDataUpdateChannel");

				m_ClientChannel = value as IClientDataUpdateChannel;
			} 
		}
		#endregion

		#region void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params) method
		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
		{
			out_params = null;
		}
		#endregion
		
		#region string DriverDescription  property
		public string DriverDescription { get { return "Delta - solar inverters"; } } 
		#endregion

		#region IDriverParameters DriverParameters  property
		public IDriverParameters DriverParameters 
		{ 
			get { return m_DriverParameters; } 
			// Any other parameter type becomes null here. SaveToXML then recreates defaults, but
			// UpdateItem reads properties from this field directly.
			set  {	m_DriverParameters = value as DeltaDriverParameters;  }
			
		}
		#endregion

		#region void LoadFromXML(XmlReader reader) method
		/// <summary>
		/// Starts from defaults and overwrites only the elements it recognises. A value that is not
		/// a valid ushort, such as "70000" or "abc", is swallowed and the default stays. Unknown
		/// elements are ignored.
		/// </summary>
		public void LoadFromXML(XmlReader reader)
		{
			// Create object holding the driver parameters
			m_DriverParameters = new DeltaDriverParameters();

			// iterate trought XML file
			while (Auxiliary.ReadAndMoveToContent(reader))
			{	
				// <param>value</param> 
				if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
				{			
					switch (reader.LocalName)
					{								
			
						case "ResponseTimeout"	:
						{											
							try { m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16(reader.ReadString()); } catch {}
							break;
						}
						case "PauseBetweenRequests"	:
						{											
							try { m_DriverParameters.PauseBetweenRequests = XmlConvert.ToUInt16(reader.ReadString()); } catch {}
							break;
						}
						case "RequestRepeatCount"	:
						{	
							
							// Parsed as a ushort even though the property is an int, so values
							// from XML are limited to 0 to 65535.
							try { m_DriverParameters.RequestRepeatCount = XmlConvert.ToUInt16(reader.ReadString()); } catch {}
							break;
						}
						default	:
						{
						break;
					}
					}
				}	

				// all driver parameters are read
				if (reader.LocalName == "DriverParams"  &&  reader.NodeType == XmlNodeType.EndElement)
				{
					// Stops at the closing DriverParams tag so the reader is not advanced past the
					// driver's section.
					break; 
				}
			} 
		}
		#endregion

		#region void SaveToXML(XmlWriter writer) method
		/// <summary>
		/// Writes the same three element names that LoadFromXML recognises, so a save followed by a
		/// load round-trips the settings.
		/// </summary>
		public void SaveToXML(XmlWriter writer)
		{
			if (m_DriverParameters == null)
			{
				m_DriverParameters = new DeltaDriverParameters();
			}

			writer.WriteElementString("ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString()); 
			writer.WriteElementString("PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString());
			writer.WriteElementString("RequestRepeatCount", m_DriverParameters.RequestRepeatCount.ToString());
		}
		#endregion

		#region void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader) method
		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			// A fresh address object parses the stored parameters and then replaces the variable's
			// parameters.
			DeltaHWAddress tmpAddr = new DeltaHWAddress();
			tmpAddr.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters = tmpAddr;
		}
		#endregion

		#region void ParseResponse(UpdaterItem itemToUpdate, int receivedLength) method
		/// <summary>
		/// The request type is derived from the item's command code. Monitoring and UserDefined
		/// replies are decoded byte-wise from the buffer, while Identification and SWVersion have
		/// dedicated telegram parsers. Any other type updates nothing.
		/// </summary>
		public void ParseResponse(UpdaterItem itemToUpdate, int receivedLength)
		{
			DeltaHWAddress address = itemToUpdate.CommVariable.CommunicationParameters as DeltaHWAddress;

			RequestType reqType = DeltaProtocolLayer.ConvertCommandCodeToRequestType(address.CommandCode);

			switch (reqType)
			{
				case RequestType.Identification:
				{
					UpdateIdentificationVariables(itemToUpdate, address.Address);
					break;
				}
				case RequestType.SWVersion:
				{
					UpdateSWVersionVariables(itemToUpdate, address.Address);
					break;
				}
				case RequestType.Monitoring:
				case RequestType.UserDefined:
				{
					UpdateMonitoringVariables(address, receivedLength);
					break;
				}
			}
		}
		#endregion

		#region void UpdateMonitoringVariables(DeltaHWAddress itemToUpdateAddress, int receivedLength) method
		/// <summary>
		/// Fills every registered, non-writable item with the same address and command code from
		/// the one reply just received. Each item reads its own Offset and Length.
		/// </summary>
		public void UpdateMonitoringVariables(DeltaHWAddress itemToUpdateAddress, int receivedLength)
		{
			for (int i = 0; i < m_RegisteredItems.Count; i++)
			{
				DeltaHWAddress currentAddress = m_RegisteredItems[i].CommVariable.CommunicationParameters as DeltaHWAddress;
			
				if  ( 
					   ( currentAddress.Address == itemToUpdateAddress.Address )
					   &&
					   ( currentAddress.CommandCode == itemToUpdateAddress.CommandCode )
					   &&
					   (
						   ( m_RegisteredItems[i].CommVariable.CommunicationBlock & CommunicationBlocks.CB_WRITABLE )
						   != CommunicationBlocks.CB_WRITABLE 
					   )
					) 
				{
					// For example, an item with Offset 10 and Length 4 needs 14 bytes; a 12-byte
					// reply fails this check. The item is reported as an encoding error and
					// skipped, while the other items are still processed.
					if (currentAddress.Offset + currentAddress.Length > receivedLength)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Insufficient buffer size. (offset + length > buffer)"));

						if (CommunicationError != null)
						{
							m_CommunicationErrorKind = CommunicationErrorKind.UnexpectedValueEncodingError;
							CommunicationError(this, m_RegisteredItems[i]);
						}
						
						continue;
					}

					switch(currentAddress.ValueKind)
					{
						case ValueKind.Number	:
						{
							// length not expected - error
							if (currentAddress.Length > 8)
							{
								// A Number field longer than 8 bytes does not fit a 64-bit
								// integer. It is reported as an encoding error and the variable is
								// left unchanged.
								if (CommunicationError != null)
								{
									m_CommunicationErrorKind = CommunicationErrorKind.UnexpectedValueEncodingError;
									CommunicationError(this, m_RegisteredItems[i]);
								}
					
								break;
							}

							// 6 is data offset in buffer
							long tmpInt64 =  m_ProtocolLayer.ParseIntegerValue(currentAddress.Offset + 6, currentAddress.Length);
							// Stored as RAW with a good status. Offset 6 above is where data
							// starts within the buffer.
							m_RegisteredItems[i].CommVariable.SetInt64Value(ValueSelection.CommunicationValue, tmpInt64, RuntimeValueAttributes.NowAndGood, ValueTransformation.RAW);
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Number variable : Name = " + m_RegisteredItems[i].CommVariable.Name + " Value = " + tmpInt64.ToString()));
							break;
						}
						case ValueKind.Text	:
						{
							string tmpString =  m_ProtocolLayer.ParseStringValue(currentAddress.Offset + 6, currentAddress.Length);
							m_RegisteredItems[i].CommVariable.SetStringValue(ValueSelection.CommunicationValue, tmpString, RuntimeValueAttributes.NowAndGood, ValueTransformation.RAW);
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Text variable : Name = " + m_RegisteredItems[i].CommVariable.Name + " Value = " + tmpString));
							break;
						}
						
						case ValueKind.Version :
						{
							string tmpString =  m_ProtocolLayer.GetSWVersion(currentAddress.Offset + 6, currentAddress.Length);
							m_RegisteredItems[i].CommVariable.SetStringValue(ValueSelection.CommunicationValue, tmpString, RuntimeValueAttributes.NowAndGood, ValueTransformation.RAW);
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Version variable : Name = " + m_RegisteredItems[i].CommVariable.Name + " Value = " + tmpString));
							break;
						}
						
						default:
						{
							// A value kind this driver cannot decode marks the variable bad
							// instead of leaving a stale value.
							m_RegisteredItems[i].CommVariable.SetValueData(ValueSelection.CommunicationValue, RuntimeValueAttributes.NowAndBad);
							break;
						}
					}

				}
			}
		}
		#endregion

		#region void UpdateIdentificationVariables(UpdaterItem itemToUpdate, byte address) method
		public void UpdateIdentificationVariables(UpdaterItem itemToUpdate, byte address)
		{
			// parsing identification telegram from buffer
			byte machineKind, version;
			string serialNumber;

			// The whole telegram is parsed once. If that fails, the error is reported and no item
			// is touched.
			bool ret = m_ProtocolLayer.ParseIdentificationTelegram(out machineKind, out version, out serialNumber);
			if (!ret)
			{
				if (CommunicationError != null)
				{
					m_CommunicationErrorKind = CommunicationErrorKind.UnexpectedValueEncodingError;
					CommunicationError(this, itemToUpdate);
				}
				
				return;
			}

			for (int i = 0; i < m_RegisteredItems.Count; i++)
			{
				DeltaHWAddress currentAddress = m_RegisteredItems[i].CommVariable.CommunicationParameters as DeltaHWAddress;
				
				if  ( 
					   ( currentAddress.Address == address )
					   &&
					   ( currentAddress.CommandCode == DeltaProtocolLayer.ConvertRequestTypeToCommandCode(RequestType.Identification) )
					   &&
						( 
							( m_RegisteredItems[i].CommVariable.CommunicationBlock & CommunicationBlocks.CB_WRITABLE )
							!= CommunicationBlocks.CB_WRITABLE 
						)
					) 
				{
					// Offset selects a field of the parsed telegram here, not a byte position. It
					// picks version, machine kind or serial number.
					switch (currentAddress.Offset)
					{	
						case 0 : // offset 0 == version
						{
							m_RegisteredItems[i].CommVariable.SetInt64Value(ValueSelection.CommunicationValue, version,  RuntimeValueAttributes.NowAndGood, ValueTransformation.RAW);
							break;
						}
						case 1 : // offset 1 == machine kind
						{
							m_RegisteredItems[i].CommVariable.SetInt64Value(ValueSelection.CommunicationValue, machineKind, RuntimeValueAttributes.NowAndGood, ValueTransformation.RAW);
							break;
						}
						case 2 : // offset 2 == serial number
						{
							m_RegisteredItems[i].CommVariable.SetStringValue(ValueSelection.CommunicationValue, serialNumber, RuntimeValueAttributes.NowAndGood, ValueTransformation.RAW);
							break;
						}
						default:
						{	// driver is not able to update the associated variable
							m_RegisteredItems[i].CommVariable.SetValueData(ValueSelection.CommunicationValue, RuntimeValueAttributes.NowAndBad);
							break;
						}
					}
				}
			}
		}
		#endregion

		#region void UpdateSWVersionVariables(UpdaterItem itemToUpdate, byte address) method
		/// <summary>
		/// Parses the software version telegram once and writes the same formatted string into
		/// every matching non-writable item at this address.
		/// </summary>
		private void UpdateSWVersionVariables(UpdaterItem itemToUpdate, byte address)
		{
			byte[] swVersion = m_ProtocolLayer.ParseSWVersionTelegram();
			if (swVersion == null)
			{
				if (CommunicationError != null)
				{
					m_CommunicationErrorKind = CommunicationErrorKind.UnexpectedValueEncodingError;
					CommunicationError(this, itemToUpdate);
				}
			}

			for (int i = 0; i < m_RegisteredItems.Count; i++)
			{
				DeltaHWAddress currentAddress = m_RegisteredItems[i].CommVariable.CommunicationParameters as DeltaHWAddress;
				
				if  ( 
					( currentAddress.Address == address )
					&&
					( currentAddress.CommandCode == DeltaProtocolLayer.ConvertRequestTypeToCommandCode(RequestType.SWVersion))
					&&
					(
						( m_RegisteredItems[i].CommVariable.CommunicationBlock & CommunicationBlocks.CB_WRITABLE ) 
						!= CommunicationBlocks.CB_WRITABLE 
					)
					) 
				{
					m_RegisteredItems[i].CommVariable.SetStringValue(ValueSelection.CommunicationValue, DeltaProtocolLayer.ConvertSWVersionToString(swVersion), RuntimeValueAttributes.NowAndGood, ValueTransformation.RAW);
				}
			}
		}
		#endregion



	} // end of DeltaDriver class
} // end of namespace
