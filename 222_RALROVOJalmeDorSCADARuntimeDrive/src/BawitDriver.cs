/*
 * Polls the latest value of each data point from the PPUService web service and writes it into the
 * runtime variable. Misses and failures are reported through the port monitor and
 * OnCommunicationError. Settings in BawitDriverParameters are loaded and saved as XML and copied
 * to the proxy timeout in InitDriver. UpdateItem also reads them on every call for the credentials
 * and the pause. The channel set through AssociatedChannel carries no data; it is used only for
 * monitor messages, clearing input after errors, and closing in StopDriver.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;






using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Bawit.eu.bawit.www;





namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Bawit
{
	// PUBLIC CLASS BawitDriver	

	public class BawitDriver : IClientUpdatesDriver
	{
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// The async path runs the blocking UpdateItem, including its pause, on the caller's thread
		/// and then returns an already completed task.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new BawitDriverParameters();
		public string DefaultName => "bawitDriver";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		// private fields

		private byte[] m_ReadBuffer = new byte[512];
        private byte[] m_WriteBuffer = new byte[512];

		
		// Driver specific   
		PPUService m_PPUService = new PPUService();

		// Drivers info
		public static readonly Guid DriverGUID = new Guid("6C4FC11C-B349-4a0f-BD96-6AF8A591B613");

		// Drivers configurable parameters
		BawitDriverParameters m_DriverParameters;
		
		// For communicating with dispatcher via comm. channel
		private IDataUpdateChannel m_ClientChannel;


		// owner updater items list
		private UpdaterItemsList m_RegisteredItems = null;


		// PUBLIC constructor

		public BawitDriver()
		{
			m_DriverParameters = new BawitDriverParameters();
		}
		

		// Methods from IDataUpdatingDriver interface

		public bool WriteItem(UpdaterItem itemToWrite)
		{
			return false;	
		}		
		
		public void UpdateItem(UpdaterItem itemToUpdate)
		{
			// Each call makes one blocking request for one item and then sleeps, so a cycle over N
			// items takes at least N times PauseBetweenRequests; for example, 20 items at the
			// default 500 take at least 10 seconds.
			try
			{

				// Obainig rtu adress from item
				BawitHWAddress rtuAdr = itemToUpdate.CommVariable.CommunicationParameters as BawitHWAddress;

				// If the item's parameters are not a BawitHWAddress, rtuAdr is null and the
				// resulting exception is handled below as a communication error. Credentials are
				// read on every call, so changes apply to the next request.
				System.Data.DataSet data = m_PPUService.PPUGetValuesLast
					(m_DriverParameters.User, m_DriverParameters.Password, rtuAdr.ObjectId, true, rtuAdr.DataPointId, true);

				// Only the first row of the first table is used; a null result, no tables or no
				// rows all count as no response.
				if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
				{
					// Getting value from response
					object val = data.Tables[0].Rows[0]["Value"];

					// The cell is passed as-is, whatever its type, with current-time and
					// good-quality attributes.
					itemToUpdate.CommVariable.SetValue(ValueSelection.CurrentValue, val, RuntimeValueAttributes.NowAndGood, ValueTransformation.StrictRaw);

				}
				else 
				{

					// The channel is used without a null check, so AssociatedChannel must be set
					// before items are polled.
					if (m_ClientChannel.PortMonitorActive)
					{
                        m_ClientChannel.LaunchDataTransmissionEvent
                            (new TransmittedDataDescription(String.Format("UpdateItem: \"{0}\". No response.", itemToUpdate.CommVariable.Name)));
					}

					// firing communication error event for tag balancing
					if (this.OnCommunicationError != null)
					{
						// Raised for both empty responses and exceptions, so subscribers get one
						// signal for either failure.
						this.OnCommunicationError(this, itemToUpdate);
					}
				}

	
				// Thread.Sleep takes milliseconds, and the ushort caps the pause at 65535 ms. The
				// pause is skipped after an exception, because the catch does not sleep.
				Thread.Sleep((int)m_DriverParameters.PauseBetweenRequests);

			}
			catch (Exception ex)
			{
				// clear input buffer of communication channel on exception
				if (m_ClientChannel.Opened)
				{
					m_ClientChannel.ClearInput();
				}

				if (m_ClientChannel.PortMonitorActive)
				{
                    m_ClientChannel.LaunchDataTransmissionEvent
						(new TransmittedDataDescription(String.Format("UpdateItem: \"{0}\" Exception {1}", itemToUpdate.CommVariable.Name, ex.Message)));
				}


				// firing communication error event for tag balancing
				if (this.OnCommunicationError != null)
				{
					this.OnCommunicationError(this, itemToUpdate);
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

		public void InitDriver(IDriverInitializationData init_data)
		{
			// The timeout is copied only here, so parameters must be loaded before this call, and
			// later changes need another InitDriver.
			m_PPUService.Timeout = (int)m_DriverParameters.ResponseTimeout;
		}


		/// <summary>
		/// Gets array of address data (usually linked variables) updater items from items list 
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			return null;
		}

		/// <summary>
		/// Supports channel - Yes only bawit.eu channel
		/// </summary>
		/// <param name="channel_type_guid"></param>
		/// <returns></returns>
		public bool SupportsChannel(Guid channel_type_guid)
		{
			if ( channel_type_guid == new Guid("EB9C2243-CF38-466b-9EB1-25705D79B8A1"))
			{
				return true;
			}
			else
			{
			    return false;
			}
		}
		
		/// <summary>
		/// Saves the owner's updater items list
		/// </summary>
		/// <param name="items_list">Owners items list</param>
		public void RegisterData(UpdaterItemsList items_list)
		{
			m_RegisteredItems = items_list;
		}


		/// <summary>
		/// Stops driver - closes driver communication channel
		/// </summary>		
		public void StopDriver()
		{
			if (m_ClientChannel != null)
			{
				m_ClientChannel.Close();
			}
		}


		public event CommunicationErrorDelegate OnCommunicationError;
		

		/// <summary>
		/// Creates communication parameters
		/// </summary>
		/// <param name="variable"></param>
		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
			{
				// Any existing parameters are replaced by a default BawitHWAddress; a null
				// variable is ignored.
				variable.CommunicationParameters = new BawitHWAddress();	

			}
		}
	
		/// <summary>
		/// Associated channel. For plug and play driver configurator.
		/// </summary>
		public IDataUpdateChannel AssociatedChannel
		{
			get
			{
				return m_ClientChannel;
			}

			set
			{
				m_ClientChannel = value;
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
				return "Bawit.eu - energy portal";
			}
		}

		/// <summary>
		/// Driver parameters
		/// </summary>
		public IDriverParameters DriverParameters
		{
			get
			{
				return m_DriverParameters;
			}

			set
			{
				// Parameters of any other type are stored as null; SaveToXML then falls back to
				// fresh defaults.
				m_DriverParameters = value as BawitDriverParameters;
			}
		}




		/// <summary>
		/// Loads Driver paramaters from Xml
		/// </summary>
		/// <param name="reader"></param>
		public void LoadFromXML(XmlReader reader)
		{
			// A fresh default object means missing, empty or unparseable elements keep constructor
			// defaults rather than values from an earlier load.
			m_DriverParameters = new BawitDriverParameters();

			while(Auxiliary.ReadAndMoveToContent(reader) == true)
			{
				// Self-closing empty elements are skipped, so they cannot clear a value.
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					switch(reader.LocalName)
					{
						case "ResponseTimeout":
							try
							{
								// Text that is not a number, or that exceeds 65535, makes ToUInt16
								// throw; the empty catch drops it and the default stays.
								m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16(reader.ReadString());

							}
							catch{}

							break;
						case "PauseBetweenRequests":
							try
							{
								m_DriverParameters.PauseBetweenRequests = XmlConvert.ToUInt16(reader.ReadString());

							}
							catch{}

							break;

						case "User":
							try
							{
								m_DriverParameters.User = reader.ReadString();

							}
							catch{}

							break;

						case "Password":
							try
							{
								m_DriverParameters.Password = reader.ReadString();

							}
							catch{}

							break;
					}
				}

				// Reading stops at the closing DriverParams element; elements with other names are
				// passed over.
				if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
				{
					return;
				}
			}
		}

		public void SaveToXML(XmlWriter writer)
		{

			if (m_DriverParameters == null)
			{
				m_DriverParameters = new BawitDriverParameters();
			}

			// These names must match the cases in LoadFromXML, but their order does not matter
			// because loading dispatches by name.
			writer.WriteElementString("ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString());
			writer.WriteElementString("PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString());
			writer.WriteElementString("User", m_DriverParameters.User);
			writer.WriteElementString("Password", m_DriverParameters.Password);
		}



		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			BawitHWAddress rtuvariable = new BawitHWAddress();

			rtuvariable.LoadCommunicationParametersFromXML(comm_params_reader);

			// communication variable
            variable.CommunicationParameters = rtuvariable;
		}

	
	
	}





}
