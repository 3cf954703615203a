/*
 * Polls numeric values from electricity meters over a client data-update channel through a
 * CosemHdlc protocol object. AssociatedChannel must be set before InitDriver, because InitDriver
 * uses the channel without a null check. InitDriver opens the channel and passes it to the
 * protocol object. UpdateItem then reads one COSEM attribute per variable and stores it as a
 * current good value, reopening the meter association with a stored password when a read times
 * out. Failures go to OnCommunicationError subscribers. WriteItem always returns false, and the
 * async members run synchronously.
 */
using System;
using System.Threading;
using System.Collections;
using System.Xml;
using System.Collections.Generic;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056
{
	public class CosemUpdateDriver : IClientUpdatesDriver, IDataUpdatingDriver
	{
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// Runs the synchronous update, then returns a task that has already completed.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new CosemDriverParams();
		public string DefaultName => "cosemUpdateDriver";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		//----------------------------------------------------------------		
		private IClientDataUpdateChannel m_client_channel;

		// imported and controled items
		private UpdaterItemsList m_registered_items;

		private static readonly char[] m_value_delimiters = new char[]{')','*','#'};
		public static readonly Guid DriverGUID = new Guid("819B58AC-8280-400E-A270-E8CB283ED0D1");


		private CosemDriverParams m_driver_params;

		private TimeSpan m_ReadTimeout = TimeSpan.FromMilliseconds(10000);
		private TimeSpan m_ByteTimeout = TimeSpan.FromMilliseconds(2000);

                        

		/// <summary>
		/// Created in the constructor. It does the protocol exchange and only gets its channel in
		/// InitDriver.
		/// </summary>
		private CosemHdlc m_Cosem;
                        
		#region Public methods
		
		public CosemUpdateDriver()
		{
			m_Cosem = new CosemHdlc();
		}

		#region IClientUpdatesDriver Members
		public bool WriteItem(UpdaterItem item_to_write)
		{
			return false;
		}
        /// <summary>
        /// Reads one item. The method tries to reopen a closed channel, makes up to three read
        /// attempts, and reports an error only when no attempt returns Result.Oper.
        /// </summary>
        public void UpdateItem(UpdaterItem item_to_update)
		{
        	// attempt to open channel if not opened
            if (!m_client_channel.Opened)
            {
                // Waits two seconds before reopening. A failed open is swallowed, so the read
                // below still runs against the channel.
                Thread.Sleep(2000);
                try
                {
                    m_client_channel.Open();
                }
                catch (ClientDataUpdateChannelException)
                {
                }
            }
				
			// A null CommVariable skips the update silently, with no log entry and no error event.
			CommunicationVariable variable = item_to_update.CommVariable;
			if (variable != null)
			{
				bool bError = false;
				m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Updating item: '" + variable.Name + "'"));

				// Parameters of any other type skip the read, and bError stays false, so no error
				// is reported.
				CosemHWAddress cosem_hw = variable.CommunicationParameters as CosemHWAddress;
				if (cosem_hw != null)
				{
					double dValue;
					int i;
					// Example: Timeout on a meter that has a password, then Oper. The association
					// is reopened and the second pass stores the value with i = 1, so there is no
					// error. Three timeouts leave i = 3, which is an error.
					for (i=0; i<3; i++)
					{
						Result res = m_Cosem.GetNumericValue(cosem_hw.DestinationAddress, cosem_hw.Class, cosem_hw.OBISIdentifier, cosem_hw.Attribute, out dValue);
						if (res == Result.Oper)
						{
							item_to_update.CommVariable.SetValue(ValueSelection.Current, dValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.Direct);
							m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Response value: '" + dValue + "'"));
							break;
						}
						else if ((res == Result.Timeout) && (m_driver_params.Passwords.ContainsKey(cosem_hw.DestinationAddress)))
						{
							m_Cosem.Open(cosem_hw.DestinationAddress, true, m_driver_params.Passwords[cosem_hw.DestinationAddress]);
						}
						else
						{
							// Setting i to 2 makes the loop increment end it at 3, which turns any
							// other result into an immediate error with no retry.
							i = 2;
						}
					}
					if (i >= 3) bError = true;
				}
				if (bError)
				{
					// The diagnostic message and the callback happen only when a handler is
					// subscribed. The message includes the protocol object's last result and error
					// states.
					if (d != null)
					{
						m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Communication error, result: '" + m_Cosem.DataAccessResult + "', StateError: '" + m_Cosem.StateError + "', ServiceError: '" + m_Cosem.ServiceError + "'"));
						d(this, item_to_update);
					}
				}
			}
		}

		/// <summary>
		/// Backing delegate for OnCommunicationError. The synchronized add and remove accessors
		/// lock on this instance.
		/// </summary>
		private CommunicationErrorDelegate d;

		public event CommunicationErrorDelegate OnCommunicationError
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				d += value;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				d -= value;
			}
		}

		/// <summary>
		/// Falls back to a new, password-less CosemDriverParams when none were loaded, and logs
		/// that to the channel. An open failure is caught and raised as an error event instead of
		/// thrown.
		/// </summary>
		public void InitDriver(IDriverInitializationData init_data)
		{
			if (m_driver_params == null)
			{
                m_driver_params = new CosemDriverParams();                
                m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Default timeouts"));
			}
            try
            {
                m_client_channel.Open();
                if (m_driver_params == null) m_driver_params = new CosemDriverParams();
                // The protocol object is given the channel whether or not the open succeeds, so a
                // later reopen in UpdateItem leaves it usable.
                m_Cosem.Channel = m_client_channel;
            }
            catch (ClientDataUpdateChannelException)
            {
                m_Cosem.Channel = m_client_channel;
                // No item is involved in this failure, so null is passed as the item.
                if (d != null) d(this, null);
            }
		}

		public Guid DriverGuid
		{
			get
			{
				return CosemUpdateDriver.DriverGUID;
			}
		}

        public string DriverDescription
		{
			get
			{
				return "Electricity metering (IEC 62056-46)";
			}
		}
		#region IDataUpdatingDriver Members

		/// <summary>
		/// Accepts exactly one channel type GUID.
		/// </summary>
		public bool SupportsChannel(Guid channel_type_guid)
		{
			return channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
		}


        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			// returned array of updater items
			ArrayList arrLinks = new ArrayList();

			switch(relation)
			{
				case ItemRelation.AllItems:
					foreach (UpdaterItem current_item in m_registered_items)
					{
					};
					break;
			}

			UpdaterItem[] retArray = new UpdaterItem[arrLinks.Count];
			arrLinks.CopyTo(retArray);
			return retArray;
		}

		/// <summary>
		/// Keeps a reference to the caller's list; it does not copy it.
		/// </summary>
		public void RegisterData(UpdaterItemsList items_list)
		{
			m_registered_items = items_list;
		}
		#endregion

		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
		{
			out_params = null;
		}

		/// <summary>
		/// Safe to call before a channel is assigned.
		/// </summary>
		public void StopDriver()
		{
			if (m_client_channel != null)
			{
				m_client_channel.Close();
			}
		}

		/// <summary>
		/// Gives a variable default COSEM address parameters. A null variable is ignored.
		/// </summary>
		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
			{
				variable.CommunicationParameters = new CosemHWAddress();
            }
		}
		#endregion
   
        public IDataUpdateChannel AssociatedChannel
		{
			get { return m_client_channel; }
			set
			{
				// A null value also fails this check, so a channel can never be cleared through
				// this setter.
				if (!(value is IClientDataUpdateChannel))
				{
					throw new System.ArgumentException("IEC62056-46 driver: Channel must implment IClientDataUpdateChannel");
				}
                m_client_channel = value as IClientDataUpdateChannel;
			}
		}

		public IDriverParameters DriverParameters
		{
			get
			{
				return m_driver_params;
			}
			set
			{
				// A parameters object of another type is stored as null.
				m_driver_params = value as CosemDriverParams;
			}
		}

		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			CosemHWAddress comm_cosem = new CosemHWAddress();
			comm_cosem.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters = comm_cosem;
		}

		/// <summary>
		/// Loads the driver parameters from an xml reader
		/// </summary>
		/// <param name="reader"></param>
		public void LoadFromXML(XmlReader reader)
		{
			// Always starts from a new object, so passwords loaded earlier are discarded rather
			// than merged.
			m_driver_params = new CosemDriverParams();
			if (m_driver_params != null)
			{
            	m_driver_params.Passwords.Clear();
            
            	// Example: <a17>secret</a17> becomes Passwords[17] = "secret". A name with a
            	// non-numeric suffix, or a repeated address (Add throws), is skipped by the empty
            	// catch, so the first entry wins. Empty elements are ignored.
            	while(Auxiliary.ReadAndMoveToContent(reader))
            	{
					if ((reader.NodeType == XmlNodeType.Element) && !reader.IsEmptyElement)
					{
						try
						{
							string strElementName = reader.LocalName;
							if (strElementName.StartsWith("a"))
							{
								int iAddress = 0;
								try
								{
									iAddress = XmlConvert.ToInt32(strElementName.Substring(1));
									string strPassword = reader.ReadString();

									m_driver_params.Passwords.Add(iAddress, strPassword);
								}
								catch
								{}
							}
						}
						catch
						{}
					}

					// Stops at the DriverParams end tag so the reader does not consume content
					// after the parameters block.
					if ((reader.LocalName == "DriverParams") && (reader.NodeType == XmlNodeType.EndElement))
					{
						return;
					}
				}
            }
		}

		/// <summary>
		/// Saves the driver parameters to an xml writer
		/// </summary>
		/// <param name="writer"></param>
		public void SaveToXML(XmlWriter writer)
		{
            // Writes one element per password in the "a" + address form that LoadFromXML parses.
            if (m_driver_params == null) m_driver_params = new CosemDriverParams();
            foreach (KeyValuePair<int, string> pair in m_driver_params.Passwords)
			{
				writer.WriteElementString("a" + XmlConvert.ToString(pair.Key), pair.Value);
			}
		}
		#endregion			
	}
}
