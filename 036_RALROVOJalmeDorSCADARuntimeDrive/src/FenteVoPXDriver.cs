/*
 * Polls FenteVo PX controllers over a client data channel and writes parameter values to them.
 * RegisterData packs the registered items into groups per controller and stamps each address with
 * a GroupId. UpdateItem then reads one whole group per request telegram through
 * FenteVoPXProtocolLayer, and WriteItem sends one value. The AssociatedChannel setter must run
 * before InitDriver, UpdateItem or WriteItem, because it stores the channel and creates the
 * protocol layer. RegisterData must run before polling so that the group lists exist. When the
 * optional configuration check is on, each controller's configuration CRC and firmware version are
 * read once and the outcome is cached per controller address.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.FenteVoPX
{
	public class FenteVoPXDriver : IClientUpdatesDriver
	{
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// Runs the synchronous UpdateItem on the calling thread and returns an already completed
		/// task, consistent with SupportsAsync being false.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new FenteVoPXDriverParameters();
		public string DefaultName => "fenteVoPXDriver";
		/// <summary>
		/// Hands LoadFromXML to the legacy XML helper as the callback that reads the driver
		/// parameters.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		private FenteVoPXDriverParameters m_DriverParameters;
		private IClientDataUpdateChannel m_ClientChannel;
		private UpdaterItemsList m_RegisteredItems;
		private FenteVoPXProtocolLayer m_ProtocolLayer;
		/// <summary>
		/// Maps each group id to the variables read together in one telegram; key 0 collects
		/// variables whose data type is NOT_IMPLEMENTED. RegisterData rebuilds it from scratch.
		/// </summary>
		private Dictionary<int, List<CommunicationVariable>> m_VariableGroupDictionary = new Dictionary<int, List<CommunicationVariable>>();
		/// <summary>
		/// Maps a controller address to the cached configuration-check result. A missing key means
		/// the controller is unchecked or its last check got no answer.
		/// </summary>
		private Dictionary<int, bool> m_AllowedHosts = new Dictionary<int, bool>();

		public static readonly Guid DriverGUID = new Guid("48fa7d35-8290-4437-ae6f-425d08499122");

		public FenteVoPXDriver()
		{
			m_DriverParameters = new FenteVoPXDriverParameters();
		}

		#region IDataUpdatingDriver Members
		/// <summary>
		/// Channel-open failures are only logged and do not raise OnCommunicationError. Every later
		/// failure raises it with this item, and the outer catch keeps any exception from reaching
		/// the polling thread.
		/// </summary>
		public void UpdateItem(UpdaterItem itemToUpdate)
		{
			try
			{
				try
				{
					if (m_ClientChannel.Opened == false)
					{
						m_ClientChannel.Open();
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel reopened.")));
					}
				}
				catch (ClientDataUpdateChannelException ex)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel open error. {0}", ex.Message)));
					return;
				}

				FenteVoPXHWAddress fenteVoPXHWAddress = itemToUpdate.CommVariable.CommunicationParameters as FenteVoPXHWAddress;

				// GroupId 0 is given by RegisterData to NOT_IMPLEMENTED variables and is the
				// default before registration, so such items are never polled.
				if (fenteVoPXHWAddress.GroupId == 0)
				{
					// Group Id was not allocated
					if (OnCommunicationError != null)
					{
						OnCommunicationError(this, itemToUpdate);
					}

					return;
				}

				if (m_DriverParameters.CheckConfigurationIntegrity && !CheckConfigurationIntegrity(fenteVoPXHWAddress))
				{
					if (OnCommunicationError != null)
					{
						OnCommunicationError(this, itemToUpdate);
					}
					return;
				}

				// The GroupId must come from the latest RegisterData run. Otherwise the lookup
				// throws KeyNotFoundException, which the outer catch reports.
				List<CommunicationVariable> variableGroup = m_VariableGroupDictionary[fenteVoPXHWAddress.GroupId];

				// This lookup assumes the address is already in m_AllowedHosts; with checking off
				// nothing adds it, so the lookup is made only when checking is on.
				if (m_DriverParameters.CheckConfigurationIntegrity && m_AllowedHosts[fenteVoPXHWAddress.Address] == false)
				{
					// For a controller whose CRC or firmware did not match, each variable in the
					// group has its current value and attributes written back unchanged, and no
					// telegram is sent.
					for (int i = 0; i < variableGroup.Count; i++)
					{
						CommunicationVariable cv = variableGroup[i];
						RuntimeValueAttributes attribs;
						object value = cv.GetValue(ValueSelection.Current, out attribs, ValueTransformation.None);
						cv.SetValue(ValueSelection.Current, value, attribs, ValueTransformation.None);
					}

					System.Threading.Thread.Sleep(10);
					return;
				}

				// The returned id is the one just placed in the protocol layer's shared request
				// buffer, so the build and the send must stay paired with nothing in between.
				int requestId = m_ProtocolLayer.BuildRequestTelegram(variableGroup);

				System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(m_DriverParameters.PauseBetweenRequests));

				// ParseResponse works on the receive buffer filled by this send, so it is only
				// called after a reply with a matching control sum.
				if (m_ProtocolLayer.SendRequestAndWaitForResponse(requestId))
				{
					m_ProtocolLayer.ParseResponse(variableGroup);
				}
				else
				{
					if (OnCommunicationError != null)
					{
						OnCommunicationError(this, itemToUpdate);
					}
				}
			}
			catch (Exception ex) // All exceptions must be trapped
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Unhadled exception {0}.", ex.Message)));

				if (OnCommunicationError != null)
				{
					OnCommunicationError(this, itemToUpdate);
				}
			}
		}

		/// <summary>
		/// Returns false, without throwing, when the channel cannot be opened, when GroupId is 0,
		/// when the category is not Parameter, or when the send or reply fails. An
		/// OverflowException from converting an out-of-range value in BuildWriteTelegram is not
		/// caught here.
		/// </summary>
		public bool WriteItem(UpdaterItem itemToWrite)
		{
			try
			{
				if (m_ClientChannel.Opened == false)
				{
					m_ClientChannel.Open();
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel reopened.")));
				}
			}
			catch (ClientDataUpdateChannelException ex)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel open error. {0}", ex.Message)));
				return false;
			}

			FenteVoPXHWAddress fenteVoPXHWAddress = itemToWrite.CommVariable.CommunicationParameters as FenteVoPXHWAddress;

			if (fenteVoPXHWAddress.GroupId == 0)
			{
				// Group Id was not allocated
				if (OnCommunicationError != null)
				{
					OnCommunicationError(this, itemToWrite);
				}

				return false;
			}

			// Only Parameter variables are written; Value and History variables return false
			// without raising an error event.
			if (fenteVoPXHWAddress.VariableCategory == PXVariableCategory.Parameter)
			{
				int requestId = m_ProtocolLayer.BuildWriteTelegram(itemToWrite.CommVariable);

				if (m_ProtocolLayer.SendRequestAndWaitForResponse(requestId))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A failed open raises OnCommunicationError with a null item, so handlers must accept
		/// null. UpdateItem and WriteItem retry the open later.
		/// </summary>
		public void InitDriver(IDriverInitializationData init_data)
		{
			try
			{
				m_ClientChannel.Open();
			}
			catch (ClientDataUpdateChannelException)
			{
				// Startup error
				if (OnCommunicationError != null)
				{
					OnCommunicationError(this, null);
				}
			}
		}

		public Guid DriverGuid
		{
			get { return FenteVoPXDriver.DriverGUID; }
		}

		/// <summary>
		/// For the HardwareAddress relation, a grouped item relates to every registered item with
		/// the same controller Address, including NOT_IMPLEMENTED ones. An item with GroupId 0
		/// relates to all GroupId 0 items whatever their address. Any other relation yields an
		/// empty array.
		/// </summary>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			ArrayList resultList = new ArrayList();

			FenteVoPXHWAddress itemAddress = item.CommVariable.CommunicationParameters as FenteVoPXHWAddress;

			switch (relation)
			{
				/// <summary>
				/// Return all items related with a controller address
				/// </summary>
				case ItemRelation.HardwareAddress:
					if (itemAddress.GroupId != 0)
					{
						for (int i = 0; i < m_RegisteredItems.Count; i++)
						{
							UpdaterItem relatedItem = m_RegisteredItems[i];
							FenteVoPXHWAddress relatedAddress = relatedItem.CommVariable.CommunicationParameters as FenteVoPXHWAddress;
							if (relatedAddress.Address == itemAddress.Address)
							{
								resultList.Add(relatedItem);
							}
						}
					}
					else
					{
						// All not implemented IDs
						for (int i = 0; i < m_RegisteredItems.Count; i++)
						{
							UpdaterItem relatedItem = m_RegisteredItems[i];
							FenteVoPXHWAddress relatedAddress = relatedItem.CommVariable.CommunicationParameters as FenteVoPXHWAddress;
							if (relatedAddress.GroupId == 0)
							{
								resultList.Add(relatedItem);
							}
						}

					}
					break;
			}

			UpdaterItem[] resultItems = new UpdaterItem[resultList.Count];
			resultList.CopyTo(resultItems);

			return resultItems;
		}

		/// <summary>
		/// Only the one channel type identified by this GUID is accepted.
		/// </summary>
		public bool SupportsChannel(Guid channel_type_guid)
		{
			return (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"));
		}

		/// <summary>
		/// Groups are filled in registration order. For example, variables of Length 4 cost 6 bytes
		/// each, so ten of them fill one group to 60 bytes; the eleventh would reach 66, over 62,
		/// so it opens a new group.
		/// </summary>
		public void RegisterData(UpdaterItemsList items_list)
		{
			m_RegisteredItems = items_list;
			m_AllowedHosts.Clear();
			m_VariableGroupDictionary.Clear();

			// groupMappingDictionary holds each controller's currently open group, and
			// groupLengthDictionary holds the bytes already used per group.
			Dictionary<int, int> groupMappingDictionary = new Dictionary<int, int>();
			Dictionary<int, int> groupLengthDictionary = new Dictionary<int, int>();
			int groupIDGenerator = 0;

			// Group 0 exists even when no item needs it, so the Add calls below never collide with
			// it.
			m_VariableGroupDictionary.Add(0, new List<CommunicationVariable>());

			for (int i = 0; i < m_RegisteredItems.Count; i++)
			{
				UpdaterItem item = m_RegisteredItems[i];
				FenteVoPXHWAddress address = item.CommVariable.CommunicationParameters as FenteVoPXHWAddress;

				if (address.CommObjectDataType == FenteVoCommObjectDataType.NOT_IMPLEMENTED)
				{
					// I haven't CommId, I can nor register this variable
					address.GroupId = 0;
					m_VariableGroupDictionary[0].Add(item.CommVariable);
					continue;
				}

				if (!groupMappingDictionary.ContainsKey(address.Address))
				{
					// Group ids ascend from 1 across all controllers, so they stay unique and
					// every group belongs to exactly one address.
					groupMappingDictionary.Add(address.Address, ++groupIDGenerator);
					groupLengthDictionary.Add(groupIDGenerator, 0);
					m_VariableGroupDictionary.Add(groupIDGenerator, new List<CommunicationVariable>());
				}

				int groupID = groupMappingDictionary[address.Address];

				// Each variable costs its Length plus 2 bytes; a group accepts it while the total
				// stays at most 62 and the group has fewer than 20 members.
				if (groupLengthDictionary[groupID] + address.Length + 2 <= 62 &&
					m_VariableGroupDictionary[groupID].Count < 20)
				{
					groupLengthDictionary[groupID] += address.Length + 2;
				}
				else
				{
					//Start new group
					groupMappingDictionary[address.Address] = ++groupIDGenerator;
					groupLengthDictionary.Add(groupIDGenerator, (address.Length + 2));
					m_VariableGroupDictionary.Add(groupIDGenerator, new List<CommunicationVariable>());
					groupID = groupIDGenerator;
				}

				address.GroupId = groupID;
				m_VariableGroupDictionary[groupID].Add(item.CommVariable);
			}
		}

		public void StopDriver()
		{
			if (m_ClientChannel != null)
			{
				m_ClientChannel.Close();
			}
		}

		public event CommunicationErrorDelegate OnCommunicationError;
		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
				variable.CommunicationParameters = new FenteVoPXHWAddress();
		}

		public IDataUpdateChannel AssociatedChannel
		{
			get { return m_ClientChannel; }
			// Anything other than an IClientDataUpdateChannel throws ArgumentException. Each set
			// creates a fresh protocol layer, restarting its telegram id counter.
			set
			{
				if (value is IClientDataUpdateChannel == false)
				{
					throw new ArgumentException("FenteVoPX driver: Channel must implement IClientDataUpdateChannel");
				}
				m_ClientChannel = value as IClientDataUpdateChannel;

				// The layer keeps the parameters object current at this moment. If the
				// DriverParameters setter or LoadFromXML later replaces m_DriverParameters, the
				// layer is not updated, so set the channel after the parameters.
				m_ProtocolLayer = new FenteVoPXProtocolLayer(m_ClientChannel, m_DriverParameters);
			}
		}

		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
		{
			out_params = null;
		}

		public string DriverDescription
		{
			get { return "FenteVo PX controller"; }
		}

		public IDriverParameters DriverParameters
		{
			get
			{
				return m_DriverParameters;
			}
			set
			{
				// A value of another type becomes null here; SaveToXML then recreates the
				// defaults.
				m_DriverParameters = value as FenteVoPXDriverParameters;
			}
		}

		/// <summary>
		/// Starts from default parameters and reads until the closing DriverParams tag. Empty
		/// elements are skipped, and text that fails to parse, such as 70000 for a ushort, silently
		/// keeps the default.
		/// </summary>
		public void LoadFromXML(XmlReader reader)
		{
			m_DriverParameters = new FenteVoPXDriverParameters();

			while (Auxiliary.ReadAndMoveToContent(reader))
			{
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					switch (reader.LocalName)
					{
						case "ResponseTimeout":
							try { m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16(reader.ReadString()); }
							catch { }
							break;

						case "PauseBetweenRequests":
							try { m_DriverParameters.PauseBetweenRequests = XmlConvert.ToUInt16(reader.ReadString()); }
							catch { }
							break;

						case "CheckConfiguration":
							try { m_DriverParameters.CheckConfigurationIntegrity = XmlConvert.ToBoolean(reader.ReadString()); }
							catch { }
							break;
					}
				}

				if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
				{
					// End of DriverParams element
					return;
				}
			}
		}

		/// <summary>
		/// Writes the same three element names that LoadFromXML reads, so a saved configuration
		/// loads back unchanged.
		/// </summary>
		public void SaveToXML(XmlWriter writer)
		{
			if (m_DriverParameters == null)
			{
				m_DriverParameters = new FenteVoPXDriverParameters();
			}

			writer.WriteElementString("ResponseTimeout", XmlConvert.ToString(m_DriverParameters.ResponseTimeout));
			writer.WriteElementString("PauseBetweenRequests", XmlConvert.ToString(m_DriverParameters.PauseBetweenRequests));
			writer.WriteElementString("CheckConfiguration", XmlConvert.ToString(m_DriverParameters.CheckConfigurationIntegrity));
		}

		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			// A new address object replaces the old one, so GroupId is 0 until RegisterData runs
			// again.
			FenteVoPXHWAddress address = new FenteVoPXHWAddress();
			address.LoadCommunicationParametersFromXML(comm_params_reader);

			variable.CommunicationParameters = address;
		}

		#endregion

		/// <summary>
		/// Only the first call for a controller talks to the device; after that the stored result
		/// is returned. The controller is entered as allowed before the reads; a failed read
		/// removes the entry, so it is checked again on a later poll.
		/// </summary>
		private bool CheckConfigurationIntegrity(FenteVoPXHWAddress hwAddress)
		{
			// Checking the first variable in each controller
			if (!m_AllowedHosts.ContainsKey(hwAddress.Address))
			{
				// The address is entered as allowed before any reads, so either mismatch below can
				// turn it to false.
				m_AllowedHosts.Add(hwAddress.Address, true);

				ushort commObjDataReceived;

				// Both reads run even after a CRC mismatch; only a missing answer ends the check
				// early and leaves nothing cached.
				if (m_ProtocolLayer.ReadUInt16CommObject(hwAddress.Address, 6, out commObjDataReceived))
				{
					// Configuration CRC
					if (commObjDataReceived != hwAddress.ConfigurationCrc)
					{
						m_AllowedHosts[hwAddress.Address] = false;
					}
				}
				else
				{
					// Answer not received, controller not connected
					m_AllowedHosts.Remove(hwAddress.Address);
					return false;
				}


				if (m_ProtocolLayer.ReadUInt16CommObject(hwAddress.Address, hwAddress.VersionCommId, out commObjDataReceived))
				{
					// Firmware version
					if (commObjDataReceived != hwAddress.FirmwareVersion)
					{
						m_AllowedHosts[hwAddress.Address] = false;
					}
				}
				else
				{
					// Answer not received, controller not connected
					m_AllowedHosts.Remove(hwAddress.Address);
					return false;
				}
			}

			// True only when both the CRC and the firmware version matched; for example, a
			// matching CRC with firmware 12 against an expected 13 caches false.
			return m_AllowedHosts[hwAddress.Address];
		}
	}
}
