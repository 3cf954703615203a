/*
 * Runs a polling driver for Mastervolt Sunmaster inverters on a client data channel: each
 * UpdateItem call sends one read request through MastervoltProtocolLayer, and ParseResponse
 * spreads the answer over every registered variable with the same inverter address and command.
 * Inverters are addressed either by configured device and sub id, or, when serial number
 * addressing is on, through a map that ProcessDetection fills by broadcasting a query and asking
 * each answering device for its serial numbers. Detection is a state machine kept in fields, so it
 * can stop on a timeout and resume on a later UpdateItem call. AssociatedChannel must be set
 * before RegisterData, which creates the protocol layer and must run before any update or write.
 * Failures are reported through OnCommunicationError, and the kind recorded then decides which
 * items GetRelatedItems returns.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Mastervolt
{
	/// <summary>
	/// Recorded in m_CommunicationErrorKind before OnCommunicationError is raised. LinkLayerError
	/// is 0, so it is also the field's starting value, and GetRelatedItems widens to neighbour
	/// items only for it.
	/// </summary>
	public enum CommunicationErrorKind
	{
		LinkLayerError = 0,
		UnexpectedValueEncodingError = 1,
	}

	/// <summary>
	/// Selects how ParseResponse reads a value at the item's offset: Byte, UInt16, UInt24 and
	/// UInt48 read 1, 2, 3 and 6 bytes as an integer, and SerialNumber reads a string.
	/// </summary>
	public enum ValueKind
	{
		Byte = 0,
		UInt16 = 1,
		UInt24 = 2,
		UInt48 = 3,
		SerialNumber = 4,
		// The Mastervolt device tools' (196) names, by their offsets in the monitor data: 1, 2 and 3 bytes, the serial number text
		Hex8 = Byte,
		UnsignedChar = UInt16,
		Hex32 = UInt24,
		ASCIIZStr = SerialNumber,
	}

	/// <summary>
	/// Phases of ProcessDetection, which moves AfterRun to ID_Phase to SN_Phase to Done and falls
	/// back to AfterRun when no usable inverter is found.
	/// </summary>
	public enum DetectionState
	{
		AfterRun = 0,
		Reqeust = 1,
		ID_Phase = 2,
		SN_Phase = 3,
		Done = 4,
	}

	/// <summary>
	/// Command codes stored in MastervoltHWAddress.CommandId and passed to the protocol layer when
	/// telegrams are built.
	/// </summary>
	public enum CommandId
	{
		PowerManagment = 150,
		DailyProfits = 154,
		SerialNumber = 180,
		CurrentSetpoints = 181,
		CurrentMonitorData = 182,
		AdditionalSetpoints = 185,
		QueryAllInverters = 193,
		// The Mastervolt device tools' (196) names: the monitor data (Par1 selects average or phase), the day's yield, the serial number
		Measurement = CurrentMonitorData,
		SpotParameter = DailyProfits,
		DeviceInfo = SerialNumber,
	}

	public class MastervoltDriver : IClientUpdatesDriver
	{
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new MastervoltDriverParameters();
		public string DefaultName => "mastervoltDriver";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		public static readonly Guid DriverGUID = new Guid("686d9f5b-bd3c-4ea1-8e99-de9cd8a335c6");

		private MastervoltDriverParameters m_DriverParameters;
		private IClientDataUpdateChannel m_ClientChannel;
		private UpdaterItemsList m_RegisteredItems;
		public event RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.CommunicationErrorDelegate OnCommunicationError;
		private MastervoltProtocolLayer m_ProtocolLayer;
		private CommunicationErrorKind m_CommunicationErrorKind;

		/// <summary>
		/// Detected serial number text mapped to the packed address (device id &lt;&lt; 4) | sub
		/// id. For example, device 5, sub 2 is stored as 0x52.
		/// </summary>
		private Dictionary<string, UInt16> m_SerialNumbersMap = new Dictionary<string, ushort>();
		/// <summary>
		/// Device ids reported during ID_Phase that still have to be asked for their serial
		/// numbers. It persists across calls, so SN_Phase resumes where a timeout stopped it.
		/// </summary>
		private Stack<ushort> m_DeviceIdStack = new Stack<UInt16>();
		/// <summary>
		/// Starts as AfterRun, its zero value, and RegisterData resets it to AfterRun, which forces
		/// a fresh detection.
		/// </summary>
		private DetectionState m_DetectionState;

		public MastervoltDriver()
		{
			m_DriverParameters = new MastervoltDriverParameters();
		}

		public void UpdateItem(UpdaterItem itemToUpdate)
		{
			try
			{
				//Notes:
				//
				//If the UpdateItem() failed once due to some comm errors, we try
				// a round with GetRelatedItems(). This may select items of same bundle or same
				// device.
				//Solution:
				//List of variables are stretched to all variables of a device

				//Open the channel if it is closed
				try
				{
					// The channel is checked on every poll. If reopening fails, the item is
					// skipped without raising OnCommunicationError.
					if (!m_ClientChannel.Opened)
					{
						m_ClientChannel.Open();
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel reopened.")));
					}
				}
				catch (ClientDataUpdateChannelException e)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel open error. {0}", e.Message)));
					return;
				}

				//Check if we have to detect serial number addresses
				if (m_DriverParameters.SerialNumberAddressing && m_DetectionState != DetectionState.Done)
				{
					ProcessDetection();
					if (m_DetectionState != DetectionState.Done)
					{
						return;
					}
				}

				MastervoltHWAddress curr_adr = itemToUpdate.CommVariable.CommunicationParameters as MastervoltHWAddress;

				// Power management variables are never read from the bus: the downloaded value is
				// copied to the current value, so the item reads back what was last written.
				if ((CommandId)curr_adr.CommandId == CommandId.PowerManagment)
				{
					CommunicationVariable cv = itemToUpdate.CommVariable;
					object val = cv.GetValue(ValueSelection.DownloadedValue, out RuntimeValueAttributes attr, ValueTransformation.NoTransformation);//P/P have ONLY one item
					cv.SetValue(ValueSelection.CurrentValue, val, attr, ValueTransformation.NoTransformation);//this makes quality good
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: WriteOnly variable {0}.", cv.Name)));
					return;
				}

				UInt16 _device_id = 0;
				Byte _sub_id = 0;

				if (m_DriverParameters.SerialNumberAddressing)
				{
					UInt16 dev_id = 0;
					// An unknown serial number means detection found no inverter with that number
					// on this channel, so the item is reported as a link layer failure.
					if (!m_SerialNumbersMap.TryGetValue(curr_adr.SerialNumber, out dev_id))//If not find
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: S/N {0} isn't available on channel.", curr_adr.SerialNumber)));
						if (OnCommunicationError != null)
						{
							m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
							OnCommunicationError(this, itemToUpdate);
							return;
						}
					}

					// The detection map packs device id and sub id as (id << 4) | sub, so shifting
					// right by 4 recovers the device id; e.g. 0x0032 gives device 3, sub 2. The
					// sub id sent on the wire is the one detected with the serial number, from the
					// map.
					_device_id = (UInt16)(dev_id >> 4);
					_sub_id = (Byte)(dev_id & 0x0F);
				}
				else
				{
					// Without serial number addressing, the device and sub id configured on the
					// variable are sent unchanged.
					_device_id = curr_adr.DeviceId;
					_sub_id = curr_adr.SubId;
				}


				int response_length = 0;

				//Build request telegram
				//CurentMonitoring and SerialNumebr use a PARAM
				m_ProtocolLayer.BuildReadTelegram(_device_id, _sub_id, m_DriverParameters.SourceId, curr_adr.CommandId, (Byte)curr_adr.Par1, 0, 0);
				//SendRequest
				response_length = m_ProtocolLayer.SendRequestAndWaitForResponse();
				// The response must match the device, sub id, source id and command just sent.
				// Otherwise the item is reported as a link layer error and nothing is stored.
				if (m_ProtocolLayer.CheckResponse(_device_id, _sub_id, m_DriverParameters.SourceId, curr_adr.CommandId, response_length))
				{
					ParseResponse(itemToUpdate);
				}
				else
				{
					if (OnCommunicationError != null)
					{
						m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
						OnCommunicationError(this, itemToUpdate);
						return;
					}
				}
			}
			catch (Exception e)
			{
				// Any other exception, including one from a missing address or protocol layer, is
				// treated as a link layer error for this item.
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem : Unhadled exception {0}", e.Message)));
				if (OnCommunicationError != null)
				{
					m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
					OnCommunicationError(this, itemToUpdate);
				}
			}
		}

		/// <summary>
		/// Only power management items cause bus traffic. Writes to any other command, or to a
		/// variable without a Mastervolt address, return true without sending anything.
		/// </summary>
		public bool WriteItem(UpdaterItem itemToWrite)
		{
			try
			{
				MastervoltHWAddress curr_adr = itemToWrite.CommVariable.CommunicationParameters as MastervoltHWAddress;
				if (curr_adr != null && (CommandId)curr_adr.CommandId == CommandId.PowerManagment)
				{
					// The value is read with sign inversion and factor applied, then cast to a
					// byte, which keeps the low 8 bits; for example, 300 becomes 44.
					Byte val = (Byte)itemToWrite.CommVariable.GetInt64(ValueSelection.DownloadedValue, out RuntimeValueAttributes attr, ValueTransformation.InvertSignAndApplyFactor);
					// Sent with device id 0 and sub id 0 whatever the variable's address is.
					// SendRequest does not wait for a reply, so a lost write is not detected.
					m_ProtocolLayer.BuildReadTelegram(0, 0, m_DriverParameters.SourceId, CommandId.PowerManagment, 0, val, 0);
					m_ProtocolLayer.SendRequest();
				}
			}
			catch (Exception ex)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Write Item: Unhandled exception: " + ex.Message));
				if (OnCommunicationError != null)
				{
					OnCommunicationError(this, itemToWrite);
				}
				return false;
			}
			return true;
		}

		public void InitDriver(IDriverInitializationData init_data)
		{
			try
			{
				// A failure to open here is only reported. UpdateItem tries to reopen the channel
				// on every poll.
				m_ClientChannel.Open();
			}
			catch (ClientDataUpdateChannelException)
			{
				if (OnCommunicationError != null)
				{
					m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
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
		/// For link layer errors with NeighbourItems, every registered item on the same inverter is
		/// returned, including the failed item itself. That is the same serial number in serial
		/// mode, or the same device and sub id otherwise. For a value encoding error, only the
		/// failed item is returned. Any other relation gives an empty array.
		/// </summary>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			ArrayList arr = new ArrayList();

			if (m_CommunicationErrorKind == CommunicationErrorKind.LinkLayerError)
			{
				//Link layer error happenes. We can try to recover the
				//information from items
				// that are close to it.
				MastervoltHWAddress curr_adr = item.CommVariable.CommunicationParameters as MastervoltHWAddress;
				if (relation == ItemRelation.NeighbourItems)
				{
					//using old hs_addr to extract a list of devices that have the same address as old hs_addr 
					for (int i = 0; i < m_RegisteredItems.Count; i++)
					{
						UpdaterItem u = m_RegisteredItems[i];
						MastervoltHWAddress v = u.CommVariable.CommunicationParameters as MastervoltHWAddress;
						if (m_DriverParameters.SerialNumberAddressing)
						{
							if (v.SerialNumber == curr_adr.SerialNumber)
							{
								arr.Add(u);
							}
						}
						else
						{
							if (v.DeviceId == curr_adr.DeviceId && v.SubId == curr_adr.SubId)
							{
								arr.Add(u);
							}
						}
					}
				}
			}
			if (m_CommunicationErrorKind == CommunicationErrorKind.UnexpectedValueEncodingError)
			{
				arr.Add(item);
			}

			RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem[] _ret = new RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem[arr.Count];
			arr.CopyTo(_ret);
			return _ret;
		}

		public bool SupportsChannel(Guid channel_type_guid)
		{
			// Only this single channel type is accepted.
			return channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
		}

		public void RegisterData(UpdaterItemsList items_list)
		{
			// Resetting the state makes the first poll after registration run a new detection when
			// serial number addressing is on.
			m_DetectionState = DetectionState.AfterRun;
			// The protocol layer receives the channel and parameters objects current at this
			// moment. Assigning a new channel or parameters object later does not reach it until
			// RegisterData runs again.
			m_ProtocolLayer = new MastervoltProtocolLayer(m_ClientChannel, m_DriverParameters);
			m_RegisteredItems = items_list;
		}

		public void StopDriver()
		{
			if (m_ClientChannel != null)
			{
				m_ClientChannel.Close();
			}
		}

		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
			{
				variable.CommunicationParameters = new MastervoltHWAddress();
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
				// A null value also fails this test, so setting a null channel throws.
				if (value is IClientDataUpdateChannel == false)
				{
					throw new System.ArgumentException("Mastervolt driver: Channel must implement IClientDataUpdateChannel");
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
				return "Mastervolt - Sunmaster inverters";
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
				// A parameters object of another type becomes null here. SaveToXML then replaces
				// it with defaults, but UpdateItem would fail on it.
				m_DriverParameters = value as MastervoltDriverParameters;
			}
		}

		public void LoadFromXML(XmlReader reader)
		{
			// Starting from a fresh object means any element that is absent, empty or unparsable
			// keeps its default value. The empty catch blocks leave that default in place.
			m_DriverParameters = new MastervoltDriverParameters();

			while (Auxiliary.ReadAndMoveToContent(reader))
			{
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					switch (reader.LocalName)
					{
						case "ResponseTimeout":
							try
							{
								m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16(reader.ReadString());
							}
							catch
							{
							}
							break;
						case "PauseBetweenRequests":
							try
							{
								m_DriverParameters.PauseBetweenRequests = XmlConvert.ToUInt16(reader.ReadString());
							}
							catch
							{
							}
							break;
						case "SourceId":
							try
							{
								m_DriverParameters.SourceId = (XmlConvert.ToUInt16(reader.ReadString()));
							}
							catch
							{
							}
							break;

						case "SerialNumbersAddressing":
							try
							{
								m_DriverParameters.SerialNumberAddressing = (XmlConvert.ToBoolean(reader.ReadString()));
							}
							catch
							{
							}
							break;
					}
				}

				// Reading stops at the closing DriverParams element, so elements after it are left
				// for the caller.
				if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}
		}

		public void SaveToXML(XmlWriter writer)
		{
			if (m_DriverParameters == null)
			{
				m_DriverParameters = new MastervoltDriverParameters();
			}
			// These element names match the cases read by LoadFromXML, including the plural
			// SerialNumbersAddressing, so a saved driver loads back the same four settings.
			writer.WriteElementString("ResponseTimeout", XmlConvert.ToString(m_DriverParameters.ResponseTimeout));
			writer.WriteElementString("PauseBetweenRequests", XmlConvert.ToString(m_DriverParameters.PauseBetweenRequests));
			writer.WriteElementString("SourceId", XmlConvert.ToString(m_DriverParameters.SourceId));
			writer.WriteElementString("SerialNumbersAddressing", XmlConvert.ToString(m_DriverParameters.SerialNumberAddressing));
		}

		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			MastervoltHWAddress ma = new MastervoltHWAddress();
			ma.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters = ma;
		}

		/// <summary>
		/// One response can refresh many variables: every registered item on the same inverter with
		/// the same command is read from the response buffer, at its own offset. For monitor data,
		/// Par1 must match as well, because it selects which block was returned. In serial mode,
		/// the match uses the configured serial number and SubId, not the detected sub id.
		/// </summary>
		public void ParseResponse(UpdaterItem itemToUpdate)
		{
			MastervoltHWAddress hw_incomming = itemToUpdate.CommVariable.CommunicationParameters as MastervoltHWAddress;

			for (int i = 0; i < m_RegisteredItems.Count; i++)
			{
				MastervoltHWAddress hw_registred = m_RegisteredItems[i].CommVariable.CommunicationParameters as MastervoltHWAddress;
				bool isSameInverter = false;
				if (m_DriverParameters.SerialNumberAddressing)
				{
					isSameInverter = hw_registred.SerialNumber == hw_incomming.SerialNumber && hw_registred.SubId == hw_incomming.SubId;
				}
				else
				{
					isSameInverter = hw_registred.DeviceId == hw_incomming.DeviceId && hw_registred.SubId == hw_incomming.SubId;
				}

				if (isSameInverter && hw_registred.CommandId == hw_incomming.CommandId)//Problems of duplicated serial number in ID_Phase are handled in ProcessDetection().
				{
					// For example, two monitor data items with Par1 0 and 1 on the same inverter
					// are updated only by the request whose Par1 they share. A day's yield item
					// matches regardless of Par1.
					if (hw_registred.CommandId != CommandId.CurrentMonitorData || hw_registred.Par1 == hw_incomming.Par1)
					{
						long value = 0;
						bool result = false;

						switch ((ValueKind)hw_registred.ValueKind)
						{
							case ValueKind.Byte:
								result = m_ProtocolLayer.ParseIntegerValue(hw_registred.Offset, 1, out value);
								// The value is written with good quality even when
								// ParseIntegerValue returned false; the check below only reports
								// the failure.
								m_RegisteredItems[i].CommVariable.SetInt64Value(ValueSelection.CurrentValue, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.ApplyFactor);
								break;
							case ValueKind.UInt16:
								result = m_ProtocolLayer.ParseIntegerValue(hw_registred.Offset, 2, out value);
								m_RegisteredItems[i].CommVariable.SetInt64Value(ValueSelection.CurrentValue, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.ApplyFactor);
								break;
							case ValueKind.UInt24:
								result = m_ProtocolLayer.ParseIntegerValue(hw_registred.Offset, 3, out value);
								m_RegisteredItems[i].CommVariable.SetInt64Value(ValueSelection.CurrentValue, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.ApplyFactor);
								break;
							case ValueKind.UInt48:
								result = m_ProtocolLayer.ParseIntegerValue(hw_registred.Offset, 6, out value);
								m_RegisteredItems[i].CommVariable.SetInt64Value(ValueSelection.CurrentValue, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.ApplyFactor);
								break;
							case ValueKind.SerialNumber:
								string s = string.Empty;
								result = m_ProtocolLayer.ParseSerialNumber(hw_registred.Offset, out s);
								m_RegisteredItems[i].CommVariable.SetStringValue(ValueSelection.CurrentValue, s, RuntimeValueAttributes.NowAndGood, ValueTransformation.ApplyFactor);
								break;
						}

						// A failed parse marks the error as a value encoding problem, so
						// GetRelatedItems will return only the polled item rather than its
						// neighbours.
						if (!result)
						{
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error when parsing value : " + m_RegisteredItems[i].CommVariable.Name));
							m_CommunicationErrorKind = CommunicationErrorKind.UnexpectedValueEncodingError;
							if (OnCommunicationError != null)
							{
								OnCommunicationError(this, itemToUpdate);
							}
						}
					}
				}
			}
		}

		private void ProcessDetection()
		{
			// AfterRun starts a fresh detection: earlier results are discarded and a broadcast
			// query is sent. If the input buffer cannot be cleaned, the state stays AfterRun and
			// the broadcast is retried on the next call.
			if (m_DetectionState == DetectionState.AfterRun)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Detection: Broadcast request."));
				m_SerialNumbersMap.Clear();
				m_DeviceIdStack.Clear();
				if (!m_ProtocolLayer.CleanInputBuffer(200, 10))
				{
					return;
				}

				m_ProtocolLayer.BuildReadTelegram(0, 0, UInt16.MaxValue, CommandId.QueryAllInverters);
				m_ProtocolLayer.SendRequest();
				// Gives devices time to start answering before the receive loop reads detection
				// frames.
				System.Threading.Thread.Sleep(50);

				m_DetectionState = DetectionState.ID_Phase;
			}

			//----------------------------ID_Phase---------------------------------
			DateTime start_timeout = DateTime.UtcNow;
			if (m_DetectionState == DetectionState.ID_Phase)
			{
				UInt16 dev = 0;
				Byte seq = 0;
				while (m_ProtocolLayer.ReceiveAndParseDetectionFrame(out dev, out seq))
				{
					// Only the bits above the low four are kept as the device id; for example,
					// 0x0035 is stacked as device 3. The same device can be pushed more than once.
					m_DeviceIdStack.Push((UInt16)(dev >> 4));

					TimeSpan expired = DateTime.UtcNow - start_timeout;

					// Leaving here keeps ID_Phase, so the next call continues reading frames
					// instead of broadcasting again.
					if (expired.TotalSeconds > 5)
						return;
				}


				m_DetectionState = DetectionState.SN_Phase;
			}

			//--------------------------SN_Phase-----------------------
			if (m_DetectionState == DetectionState.SN_Phase)
			{
				while (m_DeviceIdStack.Count != 0)
				{
					UInt16 dev_id = m_DeviceIdStack.Pop();
					string SerialNumber1 = string.Empty;
					// Each device is asked for the serial numbers of sub ids 1 and 2. Either may
					// be missing without affecting the other.
					if (m_ProtocolLayer.RequestAndParseSerialNumber(dev_id, 1, out SerialNumber1))
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
							String.Format("Detection: Inverter found {0}.1 {1}.", dev_id, SerialNumber1)));
						// The first device to report a serial number keeps it. A later device with
						// the same number is only logged, so it is never polled.
						if (!m_SerialNumbersMap.ContainsKey(SerialNumber1))
						{
							m_SerialNumbersMap.Add(SerialNumber1, (UInt16)((dev_id << 4) | 1));
						}
						else
						{
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
								String.Format("Detection: Colision {0}.1 has same address {1}.1 and S/N {2}.", dev_id, m_SerialNumbersMap[SerialNumber1] >> 4, SerialNumber1)));
						}
					}


					string SerialNumber2 = string.Empty;
					if (m_ProtocolLayer.RequestAndParseSerialNumber(dev_id, 2, out SerialNumber2))
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
							String.Format("Detection: Inverter found {0}.2 {1}.", dev_id, SerialNumber2)));
						if (!m_SerialNumbersMap.ContainsKey(SerialNumber2))
						{
							m_SerialNumbersMap.Add(SerialNumber2, (UInt16)((dev_id << 4) | 2));
						}
						else
						{
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
								String.Format("Detection: Colision {0}.2 has same address {1}.2 and S/N {2}.", dev_id, m_SerialNumbersMap[SerialNumber2] >> 4, SerialNumber2)));
						}
					}

					TimeSpan expired = DateTime.UtcNow - start_timeout;

					// The current device is already popped, so a timeout here does not retry it.
					// The remaining stack is resumed on the next call.
					if (expired.TotalSeconds > 5)
						return;
				}

				// Finding nothing sends detection back to AfterRun, so the next poll broadcasts
				// again from scratch.
				if (m_SerialNumbersMap.Count == 0)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Detection: Fail. No inverter found."));
					m_DetectionState = DetectionState.AfterRun;
				}
				else
				{
					// Detection counts as successful once at least one registered item's serial
					// number was found. Items whose serial number is missing are reported later by
					// UpdateItem.
					for (int i = 0; i < m_RegisteredItems.Count; i++)
					{
						string regi_sn = (m_RegisteredItems[i].CommVariable.CommunicationParameters as MastervoltHWAddress).SerialNumber;

						UInt16 incoming_addr = 0;
						if (m_SerialNumbersMap.TryGetValue(regi_sn, out incoming_addr))
						{
							m_DetectionState = DetectionState.Done;
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
							String.Format("Detection: Done. {0} inverters found.", m_SerialNumbersMap.Count)));
							break;
						}
					}
					if (m_DetectionState != DetectionState.Done)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
							String.Format("Detection: Fail. {0} inverters found, but none in registred items.", m_SerialNumbersMap.Count)));
						m_DetectionState = DetectionState.AfterRun;
					}
				}
			}
		}
	}
}
