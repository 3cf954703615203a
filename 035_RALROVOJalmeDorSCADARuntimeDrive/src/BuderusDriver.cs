using System;
using System.Collections;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Buderus
{
	/// <summary>
	/// Runtime entry point. The communication routine is created in InitDriver, so RegisterData,
	/// UpdateItem and WriteItem must not run before it.
	/// </summary>
	public class BuderusDriver : IClientUpdatesDriver
	{
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new BuderusDriverParameters();
		public string DefaultName => "buderusDriver";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		#region Data members
		private BuderusDriverParameters m_DriverParameters;
		private IClientDataUpdateChannel m_ClientChannel;
		private UpdaterItemsList m_RegisteredItems;
		private CommProcedure3964R m_communicationRoutine;
		#endregion

		#region Class implementation
		/// <summary>
		/// Constructor.
		/// </summary>
		public BuderusDriver()
		{
			m_DriverParameters = new BuderusDriverParameters();
		}

		#endregion
		#region IDataUpdatingDriver Members
		/// <summary>
		/// Function that is called periodically to update particular value.
		/// </summary>
		/// <param name="itemToUpdate">Data of item that is to be updated.</param>
		public void UpdateItem(UpdaterItem itemToUpdate)
		{
			try
			{
				bool result = m_communicationRoutine.DoUpdate(itemToUpdate);
				if(!result)
				{
					// The port monitor message is optional. The error event is raised regardless,
					// and the runtime decides the item quality.
					if(m_ClientChannel.PortMonitorActive)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("UpdateItem: DoUpdate() fault."));
					}
					
					BuderusHWAddress hw_address = (BuderusHWAddress)itemToUpdate.CommVariable.CommunicationParameters;

					if(OnCommunicationError != null)
					{
						OnCommunicationError(this, itemToUpdate);
					}
				}
			}
			catch(Exception ex)
			{
				// Exceptions are reported to the channel without checking PortMonitorActive and
				// also raise OnCommunicationError.
				if(OnCommunicationError != null)
				{
					OnCommunicationError(this, itemToUpdate);
				}
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Unhandled exception {0}",ex.Message)));
			}
		}
		/// <summary>
		/// Function that is called periodically to if write variable to server is needed
		/// </summary>
		/// <param name="itemToWrite">Data of item that is to be updated.</param>
		public bool WriteItem(UpdaterItem itemToWrite)
		{
			try
			{
				return m_communicationRoutine.DoWrite(itemToWrite);
			}
			catch(Exception ex)
			{
				if(m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("WriteItem: Unhandled exception {0}",ex.Message)));
				}
				return false;
			}
		}
		
		/// <summary>
		/// Function for initializing of driver. No items can be updated yet. 
		/// Here the driver should do all one-time tasks, that can be done right 
		/// after the driver has been opened. (ex. Send parameters to a device that 
		/// is connected through serial port.)
		/// </summary>
		/// <param name="init_data"></param>
		public void InitDriver(IDriverInitializationData init_data)
		{			
			try
			{
				
				// Uses the device type from the driver parameters loaded by LoadFromXML, not from
				// any individual point address.
				if(m_DriverParameters.DeviceType == BuderusDeviceType.Logamatic)
				{
					m_communicationRoutine = new LogamaticCommmunication();
				}
				if(m_DriverParameters.DeviceType == BuderusDeviceType.EMS)
				{
					m_communicationRoutine = new EMSCommunication();
				}

				// The routine gets the channel only after Open succeeds. If Open throws, the
				// routine has no channel.
				m_ClientChannel.Open();
				m_communicationRoutine.ClientChannel = m_ClientChannel;
			}
			catch(ClientDataUpdateChannelException)
			{
				if(OnCommunicationError != null)
				{
					// communication went wrong. UpdateItem could not have been called at all.
					// ie we do not have any UpdateItem to set quality for.
					// Therefore operation mode of CommunicationErrorDelegate is not used.
					OnCommunicationError(this, null);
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
		/// This function is called at runtime start. Driver is supposed to seek among given items and 
		/// identify which items have relation with given item. Driver is than expected to write pointers to
		/// the related items to the items_list array. Usually value updating driver organizes its 
		/// loop in some way and cannot get more than one particular item at a time. This method helps solve
		/// this problem by returning an items_list. Items_list usually contains pkinetic and all its special
		/// properties. These can be filled in for example when a bit of some 16 bit variables is being updated and 
		/// all other bits of the same variable could be updated along. The array will be of the same length 
		/// as the whole runtime list. Therefore those items will not be contained in the array
		/// that were not asked for or have no relation with given item. 
		/// This saves us time in the UpdateItem phase, becouse we did not have to update those items now obviously
		/// because they have been updated already.
		/// Relation is given by the second argument which explains
		/// what relation are we asking for. Driver is supposed to return only items with relation defined by the
		/// second argument. Value null is allowed, if no references to related items is to be returned.
		/// </summary>
		/// <param name="item">UpdaterItem, for which releated items are sought.</param>
		/// <param name="relation">Relation between itemToFind and returned items.</param>
		/// <returns>Array of related items.</returns>

		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			ArrayList values = new ArrayList();

			BuderusHWAddress actual_address = (item.CommVariable.CommunicationParameters as BuderusHWAddress);
			// Write-only points are never polled, so they have no related items; null is returned
			// instead of an empty array.
			if(actual_address.VariableAccess == BuderusVariableAccess.WriteOnly)
			{
				return null;
			}
			

			switch(relation)
			{
				case ItemRelation.Parent:
					
					foreach(UpdaterItem actual_item in m_RegisteredItems)
					{
						
						BuderusHWAddress temp_address = (actual_item.CommVariable.CommunicationParameters as BuderusHWAddress);
						
						if(temp_address == null){continue;}
						
						// Parent relation groups points only by equal Address. This is wider than
						// the Address, DataType and Code match that UpdateRelatedItems uses.
						if((actual_address.Address == temp_address.Address) && (temp_address.VariableAccess != BuderusVariableAccess.WriteOnly))
						{
							values.Add(actual_item);
						}
					}
					break;

			}
			UpdaterItem[] rel_items = new UpdaterItem[values.Count];
			values.CopyTo(rel_items);
			return rel_items;
		}

		public bool SupportsChannel(Guid channel_type_guid)
		{
			// The only accepted channel type. The driver casts to a serial channel only for RTS
			// control.
			return channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
		}

		/// <summary>
		/// This function is called before whole update starts. Driver is supposed to recieve
		/// list of items (UpdaterItem) and save pointer to that array for further use within the driver.
		/// </summary>
		/// <param name="items_list"></param>
		public void RegisterData(UpdaterItemsList items_list)
		{
			m_RegisteredItems =  items_list;
			// Shares the same list with the routine so UpdateRelatedItems can see every point.
			// InitDriver must already have run.
			m_communicationRoutine.RegisteredItems = items_list;
		}
		public void StopDriver()
		{
			if(m_ClientChannel != null)
			{
				m_ClientChannel.Close();
			}
			
		}

		public event CommunicationErrorDelegate OnCommunicationError;
		
		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if(variable != null)
			{
				variable.CommunicationParameters = new BuderusHWAddress();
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
				if(!(value is IClientDataUpdateChannel))
				{
					throw new ArgumentException("Buderus driver: Channel must implement IClientDataUpdateChannel");
				}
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
				return "Buderus Logamatic 4211/EMS";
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
				// A parameters object of another type becomes null here. SaveToXML then recreates
				// defaults.
				m_DriverParameters = value as BuderusDriverParameters;
			}
		}
		public void LoadFromXML(XmlReader reader)
		{
			m_DriverParameters = new BuderusDriverParameters();

			// Reads until the end of DriverParams. Only DeviceType is recognised, and a bad value
			// keeps Logamatic.
			while(Auxiliary.ReadAndMoveToContent(reader))
			{
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					switch(reader.LocalName)
					{
						case "DeviceType":
							try
							{
								m_DriverParameters.DeviceType = (BuderusDeviceType)Enum.Parse(typeof(BuderusDeviceType), reader.ReadString());
							}
							catch{}	
							break;
					}
				}
				if(reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
				{
					return;
				}
			}
		}
		public void SaveToXML(XmlWriter writer)
		{
			
			if(m_DriverParameters == null)
			{
				m_DriverParameters = new BuderusDriverParameters();
			}
			writer.WriteElementString("DeviceType", m_DriverParameters.DeviceType.ToString());
			
		}
		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			BuderusHWAddress comm_params = new BuderusHWAddress();
			comm_params.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters = comm_params;
		}
		#endregion

		#region Consts
		/// <summary>
		/// GUID of driver
		/// </summary>
		public readonly static Guid DriverGUID = new Guid("b5e50b54-2035-4132-a46e-89ea513f2d82");
		#endregion

	}

}
