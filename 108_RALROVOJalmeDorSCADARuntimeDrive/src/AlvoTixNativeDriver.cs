/*
 * Polls and writes AlvoTix variables through an AlvoTixNativeChannel for the SCADA runtime's
 * updater. RegisterData indexes the registered items by the GUID in their AlvoTixHWAddress and
 * splits those GUIDs into groups of VariableCount. Each UpdateItem call then fetches only the next
 * group in turn and passes each returned value to every item sharing its GUID. Writes send one
 * item's desired raw value. Parameters must exist, through InitDriver, LoadFromXML or the setter,
 * before RegisterData, and the channel must be assigned before any update or write.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Channels.AlvoTixChannel;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using System;
using System.Collections;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix
{
	public partial class AlvoTixNativeDriver : IClientUpdatesDriver
	{
		#region Private data members

		AlvoTixNativeChannel m_alvotix_channel;
		UpdaterItemsList m_registered_items;
		/// <summary>
		/// Maps an address GUID to an ArrayList of every UpdaterItem carrying it, so one read value
		/// can reach several items.
		/// </summary>
		Hashtable m_guid_to_updater_item_mapping;
		/// <summary>
		/// Polling groups of GUIDs built by RegisterData; each UpdateItem call reads one row.
		/// </summary>
		Guid[][] m_guids_to_update;
		AlvoTixDriverParameters m_DriverParameters;
		/// <summary>
		/// Index of the group read last; RegisterData resets it to 0 and UpdateItem advances it
		/// before reading.
		/// </summary>
		int m_group_switch;

		#endregion

		#region SetCommErrors private method
		/// <summary>
		/// Sets every registered item's current quality to COMM_ERROR, keeping its other
		/// attributes, and raises OnCommunicationError once per item.
		/// </summary>
		private void SetCommErrors()
		{
			foreach (UpdaterItem item in m_registered_items)
			{
				RuntimeValueAttributes attribs = item.CommVariable.GetValueData(ValueSelection.Current);
				attribs.Quality = ValueQuality.COMM_ERROR;
				item.CommVariable.SetValueData(ValueSelection.Current, attribs);

				if (m_OnCommunicationError != null)
					m_OnCommunicationError(this as IDataUpdatingDriver, item);
			}
		}
		#endregion 

		#region IDataUpdatingDriver Members

		#region ConnectIfNotConnected private method
		/// <summary>
		/// Returns true when the channel is already open or opens now; on failure it blocks the
		/// calling thread for ten seconds before flagging all items COMM_ERROR.
		/// </summary>
		private bool ConnectIfNotConnected()
		{
			if (!m_alvotix_channel.Opened)
			{
				m_alvotix_channel.Open();
				if (!m_alvotix_channel.Opened)
				{
					System.Threading.Thread.Sleep(10*1000);
					SetCommErrors();
					return false;
				}
			}
			return true;
		}
		#endregion

		/// <summary>
		/// The passed item is not used; each call refreshes one whole group instead.
		/// </summary>
		public void UpdateItem(UpdaterItem item_to_update)
		{
			if (ConnectIfNotConnected())
			{
				// find next group of variables to update
				m_group_switch++;
				// With 3 groups the index goes 1, 2, 0, 1 from the reset value 0, so the first
				// poll after RegisterData reads group 1; with one group it stays 0.
				m_group_switch %= m_guids_to_update.Length;
				// get values of variables
				VariableImageList images = m_alvotix_channel.GetValues(m_guids_to_update[m_group_switch]);
				// if could not get values, then update all items with COMM_ERROR
				if (images == null)
				{
					SetCommErrors();
					return;
				}
				// prepare variables for new date and time
				DateTime timestamp = DateTime.UtcNow;
				// assign values to runtime variables
				for (int i = 0; i < images.Count; i++)
				{
					// The pause is slept before every returned value, so with the default 100 a
					// group of 10 values takes at least one second.
					System.Threading.Thread.Sleep(m_DriverParameters.Pause);
					VariableImage image = images[i];

					// Returned GUIDs that no registered item carries give null and are skipped.
					ArrayList updater_items = m_guid_to_updater_item_mapping[image.GUID] as ArrayList;
					if (updater_items != null)
						for (int j = 0; j < updater_items.Count; j++)
						{
							UpdaterItem u_item = updater_items[j] as UpdaterItem;
							if (u_item != null)
							{
								try
								{
									// Port monitor output is best effort: any exception from
									// building or raising the event is swallowed so the value is
									// still applied.
									if(m_alvotix_channel.PortMonitorActive == true)
									{
										m_alvotix_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription(TransmittedDataDirection.Input, u_item.CommVariable.Name + " " + image.Value.ToString(), null));
									}
								}
								catch {}
								// All values from one poll share the timestamp taken before the
								// loop and get GOOD quality.
								u_item.CommVariable.SetValue(ValueSelection.Current, image.Value, new RuntimeValueAttributes(timestamp, ValueQuality.GOOD), ValueTransformation.Scaled);
							}
						}
				}
			}
		}

		public bool WriteItem(UpdaterItem item_to_write)
		{
			// check, if item exists
			if (item_to_write == null || item_to_write.CommVariable == null)
				return false;

			// connect if neccessary
			if (ConnectIfNotConnected())
			{
				// try cast comm address
				AlvoTixHWAddress hw_address = item_to_write.CommVariable.CommunicationParameters as AlvoTixHWAddress;
				// Items whose parameters are not an AlvoTixHWAddress are not written and give
				// false.
				if (hw_address != null)
				{
					// prepare variables for writing
					RuntimeValueAttributes attribs;
					// The desired value is read raw, unlike the scaled form used when reading, and
					// its attributes travel with the image.
					object val = item_to_write.CommVariable.GetValue(ValueSelection.Desired, out attribs, ValueTransformation.Raw);

					// make image list
					VariableImageList images = new VariableImageList();
					VariableImage new_image = new VariableImage(hw_address.GUID, val, VariableImage.GetVariableType(item_to_write.CommVariable), new RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes(attribs));
					// add image to list
					images.AddVariable(new_image);
					try
					{
						if (m_alvotix_channel.PortMonitorActive == true)
						{
							m_alvotix_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription(TransmittedDataDirection.Output, item_to_write.CommVariable.Name + " " + val.ToString(), null));
						}
					}
					catch {}
					// set values
					return m_alvotix_channel.SetValues(images);
				}
			}
			return false;
		}

		/// <summary>
		/// Error event member
		/// </summary>
		private CommunicationErrorDelegate m_OnCommunicationError;

		/// <summary>
		/// OnCommunicationError event member
		/// </summary>
		public event CommunicationErrorDelegate OnCommunicationError
		{
			// Synchronized accessors lock on the instance, so concurrent subscriptions and
			// removals do not overlap.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_OnCommunicationError += value;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_OnCommunicationError -= value;
			}
		}

		/// <summary>
		/// Only supplies default parameters when none were set or loaded; init_data is not read.
		/// </summary>
		public void InitDriver(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverInitializationData init_data)
		{
			if (m_DriverParameters == null)
				m_DriverParameters = new AlvoTixDriverParameters();
			
		}

		public Guid DriverGuid
		{
			get { return AlvoTixNativeDriver.DriverGUID; }
		}

		/// <summary>
		/// Ignores both arguments and returns a new array of all registered items in registration
		/// order.
		/// </summary>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			UpdaterItem[] items = new UpdaterItem[m_registered_items.Count];
			int i = 0;
			foreach (UpdaterItem local_item in m_registered_items)
			{
				items[i] = local_item;
				i++;
			}
			return items;
		}


		/// <summary>
		/// Replaces any earlier registration and reads VariableCount, so m_DriverParameters must
		/// already be set.
		/// </summary>
		public void RegisterData(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItemsList items_list)
		{
			m_group_switch = 0;
			// register all items for update
			m_registered_items = items_list;
			// create map of runtime GUIDs to driver items
			m_guid_to_updater_item_mapping = new Hashtable();
			for (int i = 0; i < m_registered_items.Count; i++)
			{
				// Every item must carry a AlvoTixHWAddress. Any other type gives a null address
				// here and throws.
				AlvoTixHWAddress hw_address = m_registered_items[i].CommVariable.CommunicationParameters as AlvoTixHWAddress;
				// Items sharing a GUID share one list, yet the GUID still appears once per item in
				// the polling groups.
				ArrayList u_items = m_guid_to_updater_item_mapping[hw_address.GUID] as ArrayList;
				if (u_items == null)
				{
					u_items = new ArrayList();
					m_guid_to_updater_item_mapping.Add(hw_address.GUID, u_items);
				}
				u_items.Add(m_registered_items[i]);
			}
			// create array of groups of GUIDs
			ArrayList temp_array = new ArrayList();
			// configuration is in one single array
			if (m_DriverParameters.VariableCount == 0)
			{
				// VariableCount 0 puts every GUID into one group that is read on every poll.
				for (int i = 0; i < m_registered_items.Count; i++)
				{
					AlvoTixHWAddress hw_address = m_registered_items[i].CommVariable.CommunicationParameters as AlvoTixHWAddress;
					temp_array.Add(hw_address.GUID);
				}
				m_guids_to_update = new Guid[1][];
				m_guids_to_update[0] = temp_array.ToArray(typeof(Guid)) as Guid[];
			}
			else	// configuration is split into groups
			{
				// create basic number of groups
				int number_of_groups = m_registered_items.Count / m_DriverParameters.VariableCount;
				// add one more group, if the basic does not cover all GUIDs
				if (m_registered_items.Count % m_DriverParameters.VariableCount > 0)
					number_of_groups++;
				// create array of arrays
				m_guids_to_update = new Guid[number_of_groups][];
				// for all the items, fill the array
				for (int i = 0; i < m_registered_items.Count; i++)
				{
					// if number of items is the maximal number, then save array of existing GUIDs
					if (i != 0 && i % m_DriverParameters.VariableCount == 0)
					{
						// With 7 items and VariableCount 3 there are 3 groups: at i=3 the first
						// three GUIDs go to group 0, at i=6 the next three go to group 1, and the
						// last GUID is stored after the loop in group 2.
						m_guids_to_update[(i / m_DriverParameters.VariableCount) - 1] = temp_array.ToArray(typeof(Guid)) as Guid[];
						temp_array.Clear();
					}
					AlvoTixHWAddress hw_address = m_registered_items[i].CommVariable.CommunicationParameters as AlvoTixHWAddress;
					temp_array.Add(hw_address.GUID);
				}
				if (temp_array.Count > 0)
					m_guids_to_update[number_of_groups - 1] = temp_array.ToArray(typeof(Guid)) as Guid[];
			}
		}


		public void SpecialFunction(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.ISpecialFunctionInParameters in_params, out RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.ISpecialFunctionOutParameters out_params)
		{
			out_params = null;
		}

		/// <summary>
		/// Closes the channel only; the registered items and GUID mapping stay as they were.
		/// </summary>
		public void StopDriver()
		{
			m_alvotix_channel.Close();
		}

		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			variable.CommunicationParameters = new AlvoTixHWAddress();
		}

		public IDataUpdateChannel AssociatedChannel
		{
			set
			{
				// Any channel that is not a AlvoTixNativeChannel becomes null.
				m_alvotix_channel = value as AlvoTixNativeChannel; 
			}
		
			get
			{
				return m_alvotix_channel;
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
				m_DriverParameters = value as AlvoTixDriverParameters;
			}
		}

		public string DriverDescription
		{
			get 
			{
				return "AlvoTix Native communication V1.0";
			}
		}

		/// <summary>
		/// Accepts only the single channel type GUID written here.
		/// </summary>
		public bool SupportsChannel(Guid channel_type_guid)
		{
			return channel_type_guid == new Guid("BE810838-29BE-448d-A15B-F972A5D1E561");
		}

		/// <summary>
		/// Builds a fresh address for the variable from the reader, replacing whatever parameters
		/// it had.
		/// </summary>
		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, System.Xml.XmlReader comm_params_reader)
		{
			AlvoTixHWAddress hw_address = new AlvoTixHWAddress();
			hw_address.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters = hw_address;
		}

		#endregion

		#region IXmlSerializable Members

		/// <summary>
		/// Always starts from default parameters, so missing or unparsable elements keep
		/// VariableCount 0 and Pause 100; reading ends at the closing DriverParams element.
		/// </summary>
		public void LoadFromXML(System.Xml.XmlReader reader)
		{
			m_DriverParameters = new AlvoTixDriverParameters();

			while (RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.ReadAndMoveToContent(reader) == true)
			{
				if (reader.NodeType == XmlNodeType.Element &&
					reader.IsEmptyElement == false)
				{
					switch (reader.LocalName)
					{
						case "VariableCount":
							try
							{
								m_DriverParameters.VariableCount = XmlConvert.ToInt32(reader.ReadString());
							}
							catch {}
							break;

						case "Pause":
							try
							{
								m_DriverParameters.Pause = XmlConvert.ToInt32(reader.ReadString());
							}
							catch { }
							break;
					}
				}
				if (reader.LocalName == "DriverParams" &&
					reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Writes both parameters as plain integer text, which LoadFromXML reads back with
		/// XmlConvert.ToInt32; missing parameters are first replaced by defaults.
		/// </summary>
		public void SaveToXML(System.Xml.XmlWriter writer)
		{
			if (m_DriverParameters == null)
				m_DriverParameters = new AlvoTixDriverParameters();
			writer.WriteElementString("VariableCount", m_DriverParameters.VariableCount.ToString());
			writer.WriteElementString("Pause", m_DriverParameters.Pause.ToString());
		}

		#endregion

		#region DriverGUID property
		/// <summary>
		/// Returned as DriverGuid by both this driver and every AlvoTixHWAddress.
		/// </summary>
		public readonly static Guid DriverGUID = new Guid("4C0D0305-0AFB-4fd1-BA99-52C4B885723A");
		#endregion
	}
}
