/*
 * Implements the CommLynx update driver: it keeps the channel, the registered items and the driver
 * parameters, and turns each item's CommLynxHWAddress into request frames sent through
 * CommLynxLayer. AssociatedChannel must be set before InitDriver, because InitDriver builds the
 * layer around the current channel and then opens it. RegisterData must also be called before
 * updates run, since reply parsing and related-item lookup use that list. Each exchange writes the
 * layer's error kind into m_DriverState, and GetRelatedItems reads that state to group the items
 * of a node that did not respond. Failures are reported through OnCommunicationError, and
 * exception text goes to the channel's data transmission event.
 */
using System;
using System.Collections;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using CommBlock = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationBlockStatus;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.CommLynx
{
	public class CommLynxUpdateDriver : IClientUpdatesDriver
	{
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// Runs the synchronous update on the caller's thread and returns an already completed
		/// task, which matches SupportsAsync being false.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new CommLynxDriverParams();
		public string DefaultName => "commLynxUpdateDriver";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/// <summary>
		/// Also returned by TypeId, DriverGuid and CommLynxHWAddress.DriverGuid, so all of them
		/// identify the same driver.
		/// </summary>
		public static readonly Guid DriverGUID = new Guid("6c090b18-ebe5-4d34-b17e-8cebc5e82c0a");

		IClientDataUpdateChannel	m_ClientChannel;
		UpdaterItemsList	m_RegisteredItems;

		CommLynxDriverParams	m_DriverParameters = new CommLynxDriverParams();
		CommLynxLayer			m_CommLynxLayer;
		/// <summary>
		/// Overwritten as an out argument by every send, check or parse call on the layer, so it
		/// holds the result of the latest exchange only.
		/// </summary>
		CommLynxErrorKind		m_DriverState = CommLynxErrorKind.WithoutError;

		public CommLynxUpdateDriver()
		{
		}
		//***********************************************************************************************
		//			 Public interface
		//***********************************************************************************************
		public bool WriteItem(UpdaterItem itemToWrite)
		{
			// Writes one item and returns true only after the reply passes CheckReplyFrame, or
			// after a broadcast frame is sent. For PackedBytes it first reads the current frame,
			// copies that data into the write buffer and then places the new value at
			// PackedBytesOffset + 15. This way the other bytes of the packed block are sent back
			// as they were just read; for example, offset 2 puts the value at position 17. Other
			// types are written at position 15 with the excited flag false.
			try
			{
				CommunicationVariable	commVariable = itemToWrite.CommVariable;
				// hex Dump buffer
				string	hexDump = null;
				// get communication parameters
				CommLynxHWAddress hwAddress = commVariable.CommunicationParameters as CommLynxHWAddress;

				// Logs the variable name before the parameter check, so items without CommLynx
				// parameters are logged too.
				if(this.m_ClientChannel.PortMonitorActive)
					this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("WriteItem(): VarName = {0}", commVariable.Name)));

				// An item without CommLynx parameters fails quietly: it returns false without
				// raising OnCommunicationError.
				if(hwAddress == null)
					return false;

				if(hwAddress.WriteVariableType == CommLynxDataType.PackedBytes)
				{
					// read old value
					this.m_CommLynxLayer.BuildCanKingdomMessageFrame(hwAddress, CommDirectionFlag.ReadRequest);
					// The || stops at the first failure, so CheckReplyFrame only runs after a
					// reply arrived. Either failure leaves its error kind in m_DriverState and
					// stops the write before the new value is built.
					if(!this.m_CommLynxLayer.SendCommLynxFrameAndWaitForResponse(out this.m_DriverState) ||						
						!this.m_CommLynxLayer.CheckReplyFrame(out this.m_DriverState))
					{
						if(this.OnCommunicationError != null)
							this.OnCommunicationError(this, itemToWrite);
 						
						// gnerate hex dump
						if(hexDump != null)
							this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(hexDump));

						return false;
					}

					this.m_CommLynxLayer.BuildCanKingdomMessageFrame(hwAddress, CommDirectionFlag.WriteRequest);
					// Copies the data just read before the new value is placed over it, so the
					// unchanged packed bytes go back to the device.
					this.m_CommLynxLayer.CopyDataContentFromReadToWriteBuffer();
					// correct data write offset
					this.m_CommLynxLayer.BuildDataContent(hwAddress.PackedBytesType, 
										hwAddress.PackedBytesOffset + 15, 
										hwAddress.ExcitedFlag, commVariable);					
				}
				else
				{
						this.m_CommLynxLayer.BuildCanKingdomMessageFrame(hwAddress, CommDirectionFlag.WriteRequest);
						// Request for write
						this.m_CommLynxLayer.BuildDataContent(hwAddress.WriteVariableType, 15, 
										false, commVariable);
				}

				// special case broadcast
				if(hwAddress.IsBroadcast() == true)
				{
					// no response from this telegram
					this.m_CommLynxLayer.SendCommLynxBroadcastFrameAndTrashResponse(out this.m_DriverState);
					
					// fake real write
					object oValue = itemToWrite.CommVariable.GetValue(ValueSelection.Manipulated, out RuntimeValueAttributes attributes, ValueTransformation.None);
					// Broadcast frames get no reply to check, so the write is treated as done. The
					// manipulated value read just above is stored as the measured value with
					// NowAndGood, and the method returns true whatever m_DriverState holds.
					itemToWrite.CommVariable.SetValue(ValueSelection.Measured, oValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
				}
				else
				{
					// send request
					if(!this.m_CommLynxLayer.SendCommLynxFrameAndWaitForResponse(out this.m_DriverState) ||						
						!this.m_CommLynxLayer.CheckReplyFrame(out this.m_DriverState))
					{
						if(this.OnCommunicationError != null)
							this.OnCommunicationError(this, itemToWrite);
						// gnerate hex dump
						if(hexDump != null)
							this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(hexDump));

						return false;
					}
				}

				return true;
			}
			catch(Exception exception)
			{
				// The exception is only logged here and the method returns false. Unlike
				// UpdateItem, it does not raise OnCommunicationError.
				this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
					"WriteItem() - Unhandled exception : " + exception.Message + "\r\n" + exception.StackTrace));
			}
			return false;
		}

		/// <summary>
		/// Reads one item. Missing or foreign parameters raise OnCommunicationError, and broadcast
		/// addresses cause no bus traffic. ReadOnly and ReadWrite items get a data read, while
		/// ProductNumber and SerialNumber items get a node information request. After a failed send
		/// or check the error event fires. Otherwise the reply is parsed into the variable or into
		/// the node's information items.
		/// </summary>
		public void UpdateItem(UpdaterItem itemToUpdate) 
		{
			try
			{
				// get Comminication Variable
				CommunicationVariable commVariable = itemToUpdate.CommVariable;				
				if((commVariable.CommunicationParameters == null) ||
					!(commVariable.CommunicationParameters is CommLynxHWAddress)) 
				{
					// Inform server about error
					if(this.OnCommunicationError != null)
						this.OnCommunicationError(this, itemToUpdate);
					return ;
				}

				// get communication parameters
				CommLynxHWAddress hwAddress = commVariable.CommunicationParameters as CommLynxHWAddress;


				// special case broadcast
				if(hwAddress.IsBroadcast() == true)
				{
					// fake real read
					object value = itemToUpdate.CommVariable.GetValue(ValueSelection.Measured, out RuntimeValueAttributes attributes, ValueTransformation.None);
					// A broadcast address cannot answer a read, so the current measured value is
					// written back with its existing attributes.
					itemToUpdate.CommVariable.SetValue(ValueSelection.Measured, value, attributes, ValueTransformation.None);
					return ;
				}

				// build telegram for read data
				if((hwAddress.VariableKindFlag == CommLynxVariableKindFlag.ReadOnly) ||
					(hwAddress.VariableKindFlag == CommLynxVariableKindFlag.ReadWrite) )
				{
					// build read data request
					this.m_CommLynxLayer.BuildCanKingdomMessageFrame(hwAddress, CommDirectionFlag.ReadRequest);
				}

				// information request - none variable
				if((hwAddress.VariableKindFlag == CommLynxVariableKindFlag.ProductNumber) ||
					(hwAddress.VariableKindFlag == CommLynxVariableKindFlag.SerialNumber))
				{
					// The information request uses only network, subnet and address. Index,
					// subindex and module id do not matter for these items.
					this.m_CommLynxLayer.BuildGetInformationRequest(hwAddress.Network, hwAddress.Subnet, hwAddress.Address);
				}

				// generate hex dump string 
				string	hexDump = null;
				// send request
				if(!this.m_CommLynxLayer.SendCommLynxFrameAndWaitForResponse(out this.m_DriverState) ||
					!this.m_CommLynxLayer.CheckReplyFrame(out this.m_DriverState))
				{
					// Inform server about error
					if(this.OnCommunicationError != null)
						this.OnCommunicationError(this, itemToUpdate);

					// gnerate hex dump on request
					if(hexDump != null)
						this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(hexDump));
				}
				else	// proces reply
				{
					// sent request - variable
					if((hwAddress.VariableKindFlag == CommLynxVariableKindFlag.ReadOnly) ||
						(hwAddress.VariableKindFlag == CommLynxVariableKindFlag.ReadWrite) )
					{
						this.m_CommLynxLayer.ParseCanKingdomDataContent(hwAddress, commVariable, this.m_RegisteredItems, 
							out this.m_DriverState);
					}

					// information request - none variable
					if((hwAddress.VariableKindFlag == CommLynxVariableKindFlag.ProductNumber) ||
						(hwAddress.VariableKindFlag == CommLynxVariableKindFlag.SerialNumber))
					{
						// A single information reply fills both the product number and the serial
						// number items of the node.
						this.UpdateProductAndSerialNumber(hwAddress);
					}			
				}
			}
			catch(Exception exception)
			{
				// Adds the item name to the logged text and then reports the item as failed, so a
				// thrown exception counts as a communication error.
				this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
					"UpdateItem() - Unhandled exception : " + exception.Message + "\r\n" + exception.StackTrace + 
					" Item name : " + itemToUpdate.CommVariable.Name));

				if(this.OnCommunicationError != null)
					this.OnCommunicationError(this, itemToUpdate);
			}
		}
		//***********************************************************************************************
		// write product and serial number to variable
		//***********************************************************************************************
		private void UpdateProductAndSerialNumber(CommLynxHWAddress hwAddress)
		{
			// Parses the information reply once, then scans every registered item with the same
			// network, subnet and address. Items whose communication block includes UpdateOnly are
			// skipped. Each match receives the product or the serial number according to its own
			// kind, with NowAndGood.
			string	productNumber, serialNumber;
			this.m_CommLynxLayer.ParseNodeInformationFrame(out productNumber, out serialNumber);
			for(int i = 0; i < this.m_RegisteredItems.Count; i++)
			{
				UpdaterItem item = (UpdaterItem) this.m_RegisteredItems[i];

				// get communication parameters of actually item
				CommLynxHWAddress hwItemAddress = item.CommVariable.CommunicationParameters as CommLynxHWAddress;
				
				// find subnet address
				if((hwItemAddress != null) &&
					(hwAddress.Network == hwItemAddress.Network) &&
					(hwAddress.Subnet == hwItemAddress.Subnet) &&
					(hwAddress.Address == hwItemAddress.Address) &&
					((item.CommVariable.CommunicationBlock & CommBlock.UpdateOnly) != CommBlock.UpdateOnly))
				{
					if(hwItemAddress.VariableKindFlag == CommLynxVariableKindFlag.ProductNumber)
						item.CommVariable.SetStringValue(ValueSelection.Measured, productNumber, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);

					if(hwItemAddress.VariableKindFlag == CommLynxVariableKindFlag.SerialNumber)
						item.CommVariable.SetStringValue(ValueSelection.Measured, serialNumber, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
				}
			}
		}

		//***********************************************************************************************
		//			 Interface IClientUpdatesDriver
		//***********************************************************************************************
		public event CommunicationErrorDelegate OnCommunicationError;

		//***********************************************************************************************
		//			 Interface IDataUpdatingDriver
		//***********************************************************************************************
		public void InitDriver(IDriverInitializationData init_data) 
		{
			if(this.m_DriverParameters == null)
				this.m_DriverParameters = new CommLynxDriverParams();

			if(this.m_CommLynxLayer == null)
				this.m_CommLynxLayer = new CommLynxLayer(this.m_ClientChannel, this.m_DriverParameters);

			try
			{
				// Only ClientDataUpdateChannelException is caught, and it raises
				// OnCommunicationError with a null item. Any other exception from Open reaches the
				// caller.
				m_ClientChannel.Open();

				// load settings
				if(this.m_DriverParameters == null)
					this.m_DriverParameters = new CommLynxDriverParams();
			}
			catch(ClientDataUpdateChannelException)
			{
				if(this.OnCommunicationError != null)
					this.OnCommunicationError(this, null);
			}
		}


		public Guid DriverGuid
		{
            get { return DriverGUID; }
		}

		public string DriverDescription
		{
            get { return "Danfoss - solar inverters (CommLynx protocol)"; }
		}

		public bool SupportsChannel(Guid channel_type_guid) 
		{
			Guid guidStreamChannel = new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
			// Only this one channel type is accepted; every other GUID returns false.
			return (channel_type_guid == guidStreamChannel);
		}

		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{	
			// Returns null unless the latest exchange ended in NoResponse. In that case, for
			// SameSubnetAddress, it returns every registered item on the same network, subnet and
			// address, including the item itself. Any other relation, or an item without CommLynx
			// parameters, gives an empty array.
			ArrayList relatedItems = new ArrayList();
			CommLynxHWAddress hwAddress = item.CommVariable.CommunicationParameters as CommLynxHWAddress;
			// if driver state is communication fail -> mark all i/o types inside subnet(address)
			if(m_DriverState == CommLynxErrorKind.NoResponse) 
			{
				switch(relation)
				{
					// relation the same subnetaddress
					case ItemRelation.SameSubnetAddress:
						// An item without a CommLynx address has no related items.
						foreach(UpdaterItem current in m_RegisteredItems)
						{
							// get communication parameters of actually item
							CommLynxHWAddress hwItemAddress = current.CommVariable.CommunicationParameters as CommLynxHWAddress;
							// find subnet address
							if((hwItemAddress != null) && (hwAddress != null) &&
								(hwAddress.Network == hwItemAddress.Network) &&
								(hwAddress.Subnet == hwItemAddress.Subnet) &&
								(hwAddress.Address == hwItemAddress.Address))
							{
								relatedItems.Add(current);
							}
						}
						break;
				}
                UpdaterItem[] relitems = new UpdaterItem[relatedItems.Count];
                relatedItems.CopyTo(relitems);
                return relitems;
			}
			return null;
		}

		public void RegisterData(UpdaterItemsList items_list)
		{
			// UpdateItem, UpdateProductAndSerialNumber and GetRelatedItems read this list.
			m_RegisteredItems = items_list;
		}
		/// <summary>
		/// Method - not used
		/// </summary>
		/// <param name="in_params"></param>
		/// <param name="out_params"></param>
		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
		{
			// not used
			out_params = null;
		}

		public void StopDriver()
		{
			// Closes only the channel; the layer is kept, so a later InitDriver reuses it and
			// opens the channel again.
			if(m_ClientChannel != null)
				m_ClientChannel.Close();
		}

		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
			{
				// New parameters carry the defaults: read-only, module id 1 and every other number
				// 0.
				variable.CommunicationParameters = new CommLynxHWAddress();
			}
		}

		//***********************************************************************************************
		//			 IProtocolDriver
		//***********************************************************************************************

		public IDataUpdateChannel AssociatedChannel
		{
			get {return m_ClientChannel;} 
			set 
			{
				// A null value also fails the is test, so it throws as well.
				if(!(value is IClientDataUpdateChannel))
					throw new ArgumentException("CommLynx driver: Channel must implement IClientDataUpdateChannel");
				this.m_ClientChannel = value as IClientDataUpdateChannel;
			}  
		}

		public IDriverParameters DriverParameters 
		{ 
			get{return m_DriverParameters;} 
			// Because of the as cast, a value of any other type stores null. InitDriver and
			// SaveToXML replace a null with new default parameters.
			set{ m_DriverParameters = value as CommLynxDriverParams;} 
		}

		//***********************************************************************************************
		//			 Interface IXmlPersistable
		//***********************************************************************************************
		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			// Each variable gets its own instance, filled from the defaults and then from the XML.
			CommLynxHWAddress commParams = new CommLynxHWAddress();
			commParams.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters = commParams;
		}

		public void LoadFromXML(XmlReader reader)
		{
			// Replaces the parameters with a new object and then reads four elements by name.
			// Elements that are missing or empty keep the values the new object starts with.
			m_DriverParameters = new CommLynxDriverParams();
			if(m_DriverParameters == null)
				return;

			// read communication variable content
			while(Auxiliary.ReadAndMoveToContent(reader))
			{
				// process openned elements only
				if(reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					switch (reader.LocalName)
					{
						case "ResponseTimeout":
							try
							{
								// Each value that cannot be parsed falls back to a fixed value,
								// such as "abc" giving 1500 here. The fallbacks are 500 for the
								// delay, 1 for the source address and 0 for the source subnet. A
								// source value of "300" overflows a byte and also falls back.
								this.m_DriverParameters.ResponseTimeout = XmlConvert.ToInt32(reader.ReadString());
							}
							catch
							{
								this.m_DriverParameters.ResponseTimeout = 1500;
							}
							break;
						case "DelayBetweenTelegrams":
							try
							{
								this.m_DriverParameters.DelayBetweenTelegrams = XmlConvert.ToInt32(reader.ReadString());
							}
							catch
							{
								this.m_DriverParameters.DelayBetweenTelegrams = 500;
							}
							break;
						case "SourceAddress":
							try
							{
								this.m_DriverParameters.SourceAddress = XmlConvert.ToByte(reader.ReadString());
							}
							catch
							{
								this.m_DriverParameters.SourceAddress = 1;
							}
							break;
						case "SourceSubnet":
							try
							{
								this.m_DriverParameters.SourceSubnet = XmlConvert.ToByte(reader.ReadString());
							}
							catch
							{
								this.m_DriverParameters.SourceSubnet = 0;
							}
							break;
					}
				}

				// is end of section?
				if(reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement) 
					return ;
			}
		}

		/// <summary>
		/// Writes the four values that LoadFromXML reads back by element name.
		/// </summary>
		public void SaveToXML(XmlWriter writer)
		{
			// check initialization
			if(this.m_DriverParameters == null)
				this.m_DriverParameters = new CommLynxDriverParams();

			// write to xml 
			writer.WriteElementString("ResponseTimeout", XmlConvert.ToString(this.m_DriverParameters.ResponseTimeout));
			writer.WriteElementString("DelayBetweenTelegrams", XmlConvert.ToString(this.m_DriverParameters.DelayBetweenTelegrams));
			writer.WriteElementString("SourceAddress", XmlConvert.ToString(this.m_DriverParameters.SourceAddress));
			writer.WriteElementString("SourceSubnet", XmlConvert.ToString(this.m_DriverParameters.SourceSubnet));	
		}
	}
}
