/*
 * Reads values from and writes settings to Fronius solar inverters over a client data-update
 * channel. The runtime first assigns AssociatedChannel and calls InitDriver to open it. It then
 * calls RegisterData, which creates a FroniusProtocolLayer around that channel and the current
 * parameters. After that it calls UpdateItem or WriteItem for each item. Every exchange builds a
 * telegram in the protocol layer's single buffer, sends it after a pause and reads the reply back
 * into the same buffer, then validates it in HandleCommunicationErrors and CheckResponse before
 * ParseResponse takes values at fixed offsets. The outcome of each exchange is kept in
 * m_CommunicationErrorKind, which GetRelatedItems reads.
 */
using System;
using System.Collections;
using System.Xml;
using System.Threading;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius
{

	/// <summary>
	/// Synchronous driver: SupportsAsync is false, and the async members just run UpdateItem or
	/// WriteItem and return an already completed task.
	/// </summary>
	public class FroniusDriver : IClientUpdatesDriver
	{
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// UpdateItem catches every exception itself, so this task never carries a failure; errors
		/// surface through channel events and OnCommunicationError instead.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new FroniusDriverParameters();
		public string DefaultName => "froniusDriver";
		/// <summary>
		/// Persistence goes through the shared legacy XML helper, with LoadFromXML and SaveToXML as
		/// the callbacks that handle the element content.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/// <summary>
		/// Reported by both TypeId and DriverGuid.
		/// </summary>
		public static readonly System.Guid DriverGUID = new System.Guid("1a3735bd-9ddf-4bdd-a338-b77d7449908d");

		/// <summary>
		/// Replaced by the DriverParameters setter and by LoadFromXML. The protocol layer keeps the
		/// reference it got in RegisterData, so a replacement made later does not reach it.
		/// </summary>
		private FroniusDriverParameters m_DriverParameters;
		IClientDataUpdateChannel m_ClientChannel;
		/// <summary>
		/// Set by RegisterData and scanned by GetRelatedItems when it looks for items on the same
		/// inverter address.
		/// </summary>
		UpdaterItemsList m_RegisteredItems;

		/// <summary>
		/// Null until RegisterData runs, so reads and writes need RegisterData to have been called
		/// first.
		/// </summary>
		FroniusProtocolLayer m_ProtocolLayer;

		/// <summary>
		/// Result of the last exchange: NoError after a successful HandleCommunicationErrors,
		/// LinkLayerError after timeouts, bad frames or exceptions, and
		/// UnexpectedValueEncodingError after a parse failure.
		/// </summary>
		CommunicationErrorKind m_CommunicationErrorKind;

		public FroniusDriver()
		{
			m_DriverParameters = new FroniusDriverParameters();
		}

		#region IClientUpdatesDriver Members
		/// <summary>
		/// Reopens a closed channel first; if opening fails, the item is left untouched and the
		/// method returns. Any exception during the exchange is logged and reported as a
		/// LinkLayerError when a handler is subscribed.
		/// </summary>
		public void UpdateItem(UpdaterItem itemToUpdate)
		{
			try
			{
				//if channel is not opened, try to reopen
				if (!m_ClientChannel.Opened)
				{
					try
					{
						m_ClientChannel.Open();
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel reopened.")));
					}
					catch (ClientDataUpdateChannelException ex)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel open error. {0}", ex.Message)));
						return;
					}
				}

				FroniusHWAddress item_address = itemToUpdate.CommVariable.CommunicationParameters as FroniusHWAddress;

				// No telegram is sent for WriteOnly items: the variable's own current value and
				// attributes are stored back under ValueSelection.Value, and the update ends here.
				if (item_address.ValueKind == ValueKind.WriteOnly)
				{
					CommunicationVariable variable = itemToUpdate.CommVariable;
					RuntimeValueAttributes value_attributes;
					double value = variable.GetDouble(ValueSelection.QualityOnly, out value_attributes, ValueTransformation.Standard);
					variable.SetDoubleValue(ValueSelection.Value, value, value_attributes, ValueTransformation.Standard);
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: WriteOnly variable {0}.", variable.Name)));
					return;
				}

				int bytes_received = 0;
				int bytes_to_send = 0;
				byte[] additionalData = null;
				
				if ((item_address != null))
				{
					// A DeviceID read carries one data byte, 0x01, so its length byte is 1. Every
					// other command sends an empty data part with length byte 0.
					switch (item_address.CommandId)
					{
						case CommandId.DeviceID:
							additionalData = new byte[] { 0x01 };
							break;
						default:
							additionalData = null;
							break;
					}

					// The telegram is built in the protocol layer's buffer, and only its length is
					// passed on to the send step.
					bytes_to_send = m_ProtocolLayer.BuildReadTelegram(item_address.Address, item_address.CommandId, item_address.DeviceType, additionalData);

					bytes_received = m_ProtocolLayer.SendRequestAndWaitForResponse(bytes_to_send);

					// The response is parsed only when length, checksum and header fields have
					// been validated.
					if (HandleCommunicationErrors(itemToUpdate, bytes_received))
					{
						ParseResponse(itemToUpdate, bytes_received);
					}
				}
			}
			catch (Exception ex)
			{
				this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem : Unhadled exception {0}", ex.Message)));
				if (OnCommunicationError != null)
				{
					this.m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
					OnCommunicationError(this, itemToUpdate);
				}
			}
		}

		/// <summary>
		/// Returns true when the inverter's reply passes validation, and also when the item has no
		/// Fronius address, in which case nothing is sent. Returns false for unsupported commands,
		/// a rejected power limit, a failed reply check or an exception.
		/// </summary>
		public bool WriteItem(UpdaterItem itemToWrite)
		{
			try
			{
				FroniusHWAddress item_address = itemToWrite.CommVariable.CommunicationParameters as FroniusHWAddress;

				if ((item_address != null))
				{
					RuntimeValueAttributes value_attribues;

					int bytes_to_send = 0;
					long l_CosPhi;
					byte b_PowerLimit;
					switch (item_address.CommandId)
					{
						case CommandId.WriteCosPhi:
							// The cos phi is scaled by 1000 and truncated, so 0.9 becomes 900 and
							// -0.87 becomes -870.
							l_CosPhi = (long)(itemToWrite.CommVariable.GetDouble(ValueSelection.QualityOnly, out value_attribues, ValueTransformation.Destandardize) * 1000);

							// Magnitudes below 850 are raised to 850 with the sign kept, so -0.5
							// gives -500 and then -850. A value of 0 has sign 0 and stays 0.
							if (Math.Abs(l_CosPhi) < 850)
							{
								this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong CosPhi value {0}. Allowed PowerLimit interval is <-0.99;-0.85> || <0.85;1>. Writing {1}.", (double)l_CosPhi / 1000, 0.85 * Math.Sign(l_CosPhi))));
								l_CosPhi = 850 * Math.Sign(l_CosPhi);
							}
							// Magnitudes above 999 become ±999, except exactly 1000, which is sent
							// unchanged. For example, 1.2 gives 1200 and then 999, and -1.0 gives
							// -1000 and then -999.
							if (Math.Abs(l_CosPhi) > 999 && l_CosPhi != 1000)
							{
								this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong CosPhi value {0}. Allowed PowerLimit interval is <-0.99;-0.85> || <0.85;1>.Writing {1}.", (double)l_CosPhi / 1000, 0.99 * Math.Sign(l_CosPhi))));
								l_CosPhi = 999 * Math.Sign(l_CosPhi);
							}

							// After both clamps the value fits in a short. The gradient argument
							// is always 65535.
							bytes_to_send = m_ProtocolLayer.BuildCosPhiWriteTelegram(item_address.Address, item_address.DeviceType, (short)l_CosPhi, 65535);
							break;
						case CommandId.WritePowerLimit:
							long l_PowerLimit = itemToWrite.CommVariable.GetInt64(ValueSelection.QualityOnly, out value_attribues, ValueTransformation.Destandardize);

							// Unlike cos phi, a power limit outside 0..100 is rejected without
							// sending anything, rather than clamped.
							if (l_PowerLimit < 0 || l_PowerLimit > 100)
							{
								this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong PowerLimit value {0}. Allowed PowerLimit interval is <0;100>", l_PowerLimit)));
								if (OnCommunicationError != null) OnCommunicationError(this, itemToWrite);
								return false;
							}
							b_PowerLimit = (byte)l_PowerLimit;

							bytes_to_send = m_ProtocolLayer.BuildPowerLimitationTelegram(item_address.Address, item_address.DeviceType, b_PowerLimit);
							break;
						default:
							return false;
					}

					// A write counts as done only when the reply passes the same checks as a read
					// reply.
					int bytes_recieved = m_ProtocolLayer.SendRequestAndWaitForResponse(bytes_to_send);

					if (!HandleCommunicationErrors(itemToWrite, bytes_recieved)) return false;
				}
			}
			catch (Exception ex)
			{
				this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Write Item : Unhandled exception : " + ex.Message));
				if (OnCommunicationError != null) OnCommunicationError(this, itemToWrite);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only ClientDataUpdateChannelException is caught here; it is recorded as a LinkLayerError
		/// and reported with a null item. Other exceptions propagate to the caller.
		/// </summary>
		public void InitDriver(IDriverInitializationData init_data)
		{
			try
			{
				this.m_ClientChannel.Open();
			}
			catch (ClientDataUpdateChannelException)
			{
				if (OnCommunicationError != null)
				{
					this.m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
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
		/// With NoError and InterdependencyConflict, returns every registered item that has the
		/// same inverter address, the queried item included if it is registered. After a parse
		/// failure it returns just the item, and after a LinkLayerError it returns an empty array.
		/// </summary>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			System.Collections.ArrayList res = new System.Collections.ArrayList();

			if (this.m_CommunicationErrorKind == CommunicationErrorKind.NoError)
			{
				FroniusHWAddress mbHWAddr = item.CommVariable.CommunicationParameters as FroniusHWAddress;
				switch (relation)
				{
					case ItemRelation.InterdependencyConflict:
						for (int i = 0; (i < this.m_RegisteredItems.Count); i = (i + 1))
						{
							UpdaterItem tItem = this.m_RegisteredItems[i];
							FroniusHWAddress tMbHWAddr = tItem.CommVariable.CommunicationParameters as FroniusHWAddress;

							if (tMbHWAddr.Address == mbHWAddr.Address)
							{
								res.Add(tItem);
							}
						}
						break;
				}
			}

			if (this.m_CommunicationErrorKind == CommunicationErrorKind.UnexpectedValueEncodingError)
			{
				res.Add(item);
			}

			UpdaterItem[] res_arr = new UpdaterItem[res.Count];
			res.CopyTo(res_arr);
			return res_arr;
		}

		/// <summary>
		/// Accepts exactly one channel type, identified by this GUID.
		/// </summary>
		public bool SupportsChannel(System.Guid channel_type_guid)
		{
			return ((channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE")));
		}

		/// <summary>
		/// Must run after AssociatedChannel is set, because the protocol layer captures the channel
		/// and parameter references present at this moment. Calling it again replaces the protocol
		/// layer and its buffer.
		/// </summary>
		public void RegisterData(UpdaterItemsList items_list)
		{
			m_ProtocolLayer = new FroniusProtocolLayer(m_ClientChannel, m_DriverParameters);
			m_RegisteredItems = items_list;
		}

		/// <summary>
		/// Only closes the channel; the protocol layer and the registered items are kept.
		/// </summary>
		public void StopDriver()
		{
			if (m_ClientChannel != null)
				m_ClientChannel.Close();
		}

		public event RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.CommunicationErrorDelegate OnCommunicationError;

		/// <summary>
		/// Every variable gets a fresh default FroniusHWAddress; a null variable is ignored.
		/// </summary>
		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
			{
				variable.CommunicationParameters = new FroniusHWAddress();
			}
		}

		public IDataUpdateChannel AssociatedChannel
		{
			get
			{
				return this.m_ClientChannel;
			}
			set
			{
				// A null value also fails the type test, so it raises ArgumentException as well.
				if (!(value is IClientDataUpdateChannel))
					throw new ArgumentException("Fronius driver: Channel must implement IClientDataUpdateChannel");

				m_ClientChannel = value as IClientDataUpdateChannel;
			}
		}

		/// <summary>
		/// No special functions are supported; out_params is always null.
		/// </summary>
		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
		{
			out_params = null;
		}

		#endregion


		#region As_Driver_Object
		public string DriverDescription
		{
			get { return "Fronius - solar inverters"; }
		}

		public IDriverParameters DriverParameters
		{
			get
			{
				return m_DriverParameters;
			}
			set
			{
				// The `as` cast turns parameters of any other type into null; SaveToXML later
				// recreates defaults in that case.
				m_DriverParameters = value as FroniusDriverParameters;
			}
		}
		#endregion

		#region As_Serializable_Object

		/// <summary>
		/// Starts from defaults (500 and 50) and reads child elements until the DriverParams end
		/// element. Empty elements and unknown names are skipped, and text that XmlConvert cannot
		/// turn into a UInt16 leaves the default in place.
		/// </summary>
		public void LoadFromXML(System.Xml.XmlReader reader)
		{
			m_DriverParameters = new FroniusDriverParameters();
			while (Auxiliary.ReadAndMoveToContent(reader))
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element && !reader.IsEmptyElement)
				{
					switch (reader.LocalName)
					{
						case ("ResponseTimeout"):
							try { m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16(reader.ReadString()); }
							catch { }
							break;
						case ("PauseBetweenRequests"):
							try { m_DriverParameters.PauseBetweenRequests = XmlConvert.ToUInt16(reader.ReadString()); }
							catch { }
							break;
					}
				}

				if ((reader.LocalName == "DriverParams" && reader.NodeType == System.Xml.XmlNodeType.EndElement)) break;
			}
		}

		public void SaveToXML(System.Xml.XmlWriter writer)
		{
			if (m_DriverParameters == null)
				m_DriverParameters = new FroniusDriverParameters();

			// Both values are written as decimal integer text, which XmlConvert.ToUInt16 reads
			// back in LoadFromXML.
			writer.WriteElementString("ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString());
			writer.WriteElementString("PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString());
		}

		/// <summary>
		/// Each variable gets its own new address object, filled from the given reader.
		/// </summary>
		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			FroniusHWAddress mc_address = new FroniusHWAddress();

			mc_address.LoadCommunicationParametersFromXML(comm_params_reader);

			variable.CommunicationParameters = mc_address;
		}
		#endregion

		#region As_FaltErrorHandling

		/// <summary>
		/// A length of 0 is how SendRequestAndWaitForResponse reports that no valid header arrived.
		/// </summary>
		public bool HandleCommunicationErrors(UpdaterItem updaterItem, int responseLength)
		{
			//At first check if all bytes were received
			if (responseLength == 0)
			{
				this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Receive timeout."));
				
				if (OnCommunicationError != null)
				{
					this.m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
					OnCommunicationError(this, updaterItem);
					return false;
				}
			}

			FroniusHWAddress item_address = updaterItem.CommVariable.CommunicationParameters as FroniusHWAddress;

			if (!m_ProtocolLayer.CheckResponse(item_address.Address, item_address.CommandId, item_address.DeviceType, responseLength) && OnCommunicationError != null)
			{
				this.m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
				OnCommunicationError(this, updaterItem);
				return false;
			}

			// Reached only after the reply passes validation; GetRelatedItems relies on this
			// state.
			this.m_CommunicationErrorKind = CommunicationErrorKind.NoError;
			return true;
		}

		/// <summary>
		/// The data part starts at buffer index 7, after three start bytes, the length, the device
		/// type, the address and the command. Value kinds other than the ones handled here, and
		/// Identification commands other than DeviceTypeCode and DeviceID, count as parse failures.
		/// </summary>
		public void ParseResponse(UpdaterItem itemToUpdate, int receivedLength)
		{
			FroniusHWAddress item_address = itemToUpdate.CommVariable.CommunicationParameters as FroniusHWAddress;

			bool value_received_ok = false;
			switch (item_address.ValueKind)
			{
				case ValueKind.SignedFloat16:
				case ValueKind.UnsignedFloat16:
					double res = 0.0;
					// Two big-endian bytes give the mantissa and the third byte is a signed power
					// of ten. For example, 0x01 0xF4 0xFE gives 500 × 10^-2 = 5.0.
					value_received_ok = m_ProtocolLayer.ParseRealValue((item_address.ValueKind == ValueKind.SignedFloat16), 7, out res);
					if (value_received_ok)
					{
						itemToUpdate.CommVariable.SetDoubleValue(ValueSelection.Value, res, RuntimeValueAttributes.NowAndGood, ValueTransformation.Standardize);
					}
					break;
				case ValueKind.Byte:
					long l_res = m_ProtocolLayer.ParseIntegerValue(7, 1);
					itemToUpdate.CommVariable.SetInt64Value(ValueSelection.Value, l_res, RuntimeValueAttributes.NowAndGood, ValueTransformation.Standardize);
					value_received_ok = true;
					break;
				case ValueKind.Identification:
					long ldata = 0;
					switch (item_address.CommandId)
					{
						case CommandId.DeviceTypeCode:
							ldata = m_ProtocolLayer.ParseIntegerValue(7, 1);
							value_received_ok = true;
							break;
						case CommandId.DeviceID:
							// The four bytes at indices 12..15 are read big-endian, so 00 00 30 39
							// gives 12345.
							ldata = m_ProtocolLayer.ParseIntegerValue(12, 4);
							value_received_ok = true;
							break;
					}
					if (value_received_ok)
					{
						itemToUpdate.CommVariable.SetInt64Value(ValueSelection.Value, ldata, RuntimeValueAttributes.NowAndGood, ValueTransformation.Standardize);
					}
					break;
				default:
					break;
			}

			if (!(value_received_ok))
			{
				this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error when parsing value : " + itemToUpdate.CommVariable.Name));

				// This error kind makes GetRelatedItems return the failed item itself.
				this.m_CommunicationErrorKind = CommunicationErrorKind.UnexpectedValueEncodingError;
				if (OnCommunicationError != null) OnCommunicationError(this, itemToUpdate);
			}
		}
		#endregion
	}

	/// <summary>
	/// Holds two timing settings in milliseconds: ResponseTimeout is used as the read timeout and
	/// PauseBetweenRequests as the sleep before each send.
	/// </summary>
	public class FroniusDriverParameters : IDriverParameters
	{
		/// <summary>
		/// Passes a new FroniusDriver and this instance to the shared helper, which does the actual
		/// element handling.
		/// </summary>
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new FroniusDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new FroniusDriver(), this, writer);
		public string DefaultName => "froniusDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		UInt16 m_ResponseTimeout;
		UInt16 m_PauseBetweenRequests;

		public UInt16 ResponseTimeout
		{
			get
			{
				return m_ResponseTimeout;
			}
			set
			{
				m_ResponseTimeout = value;
			}
		}

		public UInt16 PauseBetweenRequests
		{
			get
			{
				return m_PauseBetweenRequests;
			}
			set
			{
				m_PauseBetweenRequests = value;
			}
		}

		/// <summary>
		/// Defaults are a 500 ms response timeout and a 50 ms pause.
		/// </summary>
		public FroniusDriverParameters()
		{
			m_ResponseTimeout = 500;
			m_PauseBetweenRequests = 50;
		}

	}

	/// <summary>
	/// Owns one 500-byte buffer that is reused for every request and response, so building a
	/// telegram overwrites the previous reply. Callers must therefore parse a reply before starting
	/// the next exchange.
	/// </summary>
	public class FroniusProtocolLayer
	{

		FroniusDriverParameters m_DriverParameters;
		public FroniusDriverParameters DriverParamameters
		{
			get { return m_DriverParameters; }
			set { m_DriverParameters = value; }
		}
		
		IClientDataUpdateChannel m_ClientChannel;
		public IClientDataUpdateChannel ClientChannel
		{
			get { return m_ClientChannel; }
			set { m_ClientChannel = value; }
		}

		byte[] m_CommBuffer = new byte[500];


		public FroniusProtocolLayer(IClientDataUpdateChannel clientChannel, FroniusDriverParameters driverParameters)
		{
			m_ClientChannel = clientChannel;
			m_DriverParameters = driverParameters;
		}

		/// <summary>
		/// Frame layout: bytes 0..2 are start bytes, byte 3 is the data length, byte 4 the device
		/// type, byte 5 the address, byte 6 the command, followed by the data and one checksum
		/// byte. Without data the checksum covers 3..6, sits at 7, and 8 is returned. With
		/// DeviceID's single byte it covers 3..7, sits at 8, and 9 is returned.
		/// </summary>
		public int BuildReadTelegram(byte address, CommandId commandId, FroniusDeviceType deviceType, byte[] dataContent)
		{
			m_CommBuffer[0] = 0x80;
			m_CommBuffer[1] = 0x80;
			m_CommBuffer[2] = 0x80;
			m_CommBuffer[3] = 0;
			m_CommBuffer[4] = (byte)deviceType;
			m_CommBuffer[5] = address;
			m_CommBuffer[6] = (byte)commandId;
			int currentIndex = 7;
			if (dataContent != null)
			{
				m_CommBuffer[3] = (byte)dataContent.Length;
				if ((dataContent.Length + 8) <= m_CommBuffer.Length)
				{
					Array.Copy(dataContent, 0, m_CommBuffer, 7, dataContent.Length);
					currentIndex = currentIndex + dataContent.Length;
				}
			}

			m_CommBuffer[currentIndex] = CalculateCrc(m_CommBuffer, 3, currentIndex - 3);

			return currentIndex + 1;
		}

		/// <summary>
		/// Always 16 bytes, with length byte 8. The data part holds 0x02, then cos phi and gradient
		/// big-endian between 0x7F separators. For example, -850 is 0xFCAE, giving bytes FC AE, and
		/// gradient 65535 gives FF FF. The checksum covers indices 3..14.
		/// </summary>
		public int BuildCosPhiWriteTelegram(byte address, FroniusDeviceType deviceType, short cosPhi, UInt16 gradient)
		{
			m_CommBuffer[0] = 0x80;
			m_CommBuffer[1] = 0x80;
			m_CommBuffer[2] = 0x80;
			m_CommBuffer[3] = 0x08;
			m_CommBuffer[4] = (byte)deviceType;
			m_CommBuffer[5] = address;
			m_CommBuffer[6] = 0x9F;
			m_CommBuffer[7] = 0x02;

			m_CommBuffer[8] = 0x7F;
			m_CommBuffer[9] = (byte)((cosPhi >> 8) & 0xFF);
			m_CommBuffer[10] = (byte)(cosPhi & 0xFF);
			m_CommBuffer[11] = 0x7F;
			m_CommBuffer[12] = (byte)((gradient >> 8) & 0xFF);
			m_CommBuffer[13] = (byte)(gradient & 0xFF);
			m_CommBuffer[14] = 0x7F;

			m_CommBuffer[15] = CalculateCrc(m_CommBuffer, 3, 12);

			return 16;
		}

		/// <summary>
		/// Same 16-byte layout as the cos phi telegram, but with 0x01 at byte 7, the limit at byte
		/// 9 and zeros in the remaining value bytes.
		/// </summary>
		public int BuildPowerLimitationTelegram(byte address, FroniusDeviceType deviceType, byte powerLimit)
		{
			m_CommBuffer[0] = 0x80;
			m_CommBuffer[1] = 0x80;
			m_CommBuffer[2] = 0x80;
			m_CommBuffer[3] = 0x08;
			m_CommBuffer[4] = (byte)deviceType;
			m_CommBuffer[5] = address;
			m_CommBuffer[6] = 0x9F;
			m_CommBuffer[7] = 0x01;

			m_CommBuffer[8] = 0x7F;
			m_CommBuffer[9] = (byte)(powerLimit & 0xFF);
			m_CommBuffer[10] = 0x00;
			m_CommBuffer[11] = 0x7F;
			m_CommBuffer[12] = 0x00;
			m_CommBuffer[13] = 0x00;
			m_CommBuffer[14] = 0x7F;

			m_CommBuffer[15] = CalculateCrc(m_CommBuffer, 3, 12);

			return 16;
		}

		public int SendRequestAndWaitForResponse(int requestLength)
		{
			//pause
			Thread.Sleep((int)(m_DriverParameters.PauseBetweenRequests));

			//send request
			m_ClientChannel.Write(m_CommBuffer, 0, requestLength);

			//read telegram header and get datacontent length
			int response_length = m_ClientChannel.ReadBlock(m_CommBuffer, 0, 7, TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));

			//check header
			if (response_length != 7 && m_CommBuffer[0] == 0x80 && m_CommBuffer[1] == 0x80 && m_CommBuffer[2] == 0x80)//no response from inverter within timeout period
				return 0;

			// Reads the data part plus one checksum byte into index 7 onward. For example, length
			// byte 2 reads 3 more bytes, for a total of 10 = 2 + 8, which is the length
			// CheckResponse expects.
			response_length = response_length + m_ClientChannel.ReadBlock(m_CommBuffer, 7, m_CommBuffer[3] + 1, TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));

			m_CommBuffer[m_CommBuffer.Length - 1] = CalculateCrc(m_CommBuffer, 3, (int)(m_CommBuffer.Length - 4));

			return response_length;
		}

		/// <summary>
		/// Checks length, checksum, device type, address, command and a non-empty data part, in
		/// that order. The first failing check is logged to the channel and ends the method with
		/// false.
		/// </summary>
		public bool CheckResponse(byte address, CommandId commandId, FroniusDeviceType deviceType, int length)
		{
			//check length
			if ((m_CommBuffer[3] + 8) != length)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong response length. Expected {0}. Got {1}.", m_CommBuffer[3] + 8, length)));
				return false;
			}

			//CheckSum - index of byte to check
			byte checksum = CalculateCrc(m_CommBuffer, 3, length - 4);
			// The checksum covers the length byte through the last data byte. For a 10-byte reply
			// it covers indices 3..8 and is compared with index 9.
			if (checksum != m_CommBuffer[length - 1])
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong response CRC. Expected {0}. Got {1}.", checksum, m_CommBuffer[length - 1])));
				return false;
			}

			//Device type
			if ((byte)deviceType != m_CommBuffer[4])
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong device type in response. Expected {0}-{1}. Got {2}.", deviceType, deviceType.ToString(), (byte)m_CommBuffer[4])));
				return false;
			}

			//address
			if (address != m_CommBuffer[5])
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong address in response. Expected {0}. Got {1}", address, m_CommBuffer[5])));
				return false;
			}

			//Command ID
			UInt16 u16CommandId = (UInt16)(commandId);
			// Command IDs above 0xFF are compared by their high byte, so 0x1234 is matched against
			// 0x12.
			if (u16CommandId > 0xff) u16CommandId = (byte)((u16CommandId >> 8) & 0xFF);
			if ((byte)u16CommandId != m_CommBuffer[6])
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Wrong command in response. Expected {0}-{1}. Got {2}.", commandId, commandId.ToString(), m_CommBuffer[6])));
				return false;
			}

			//datacontent length
			if (m_CommBuffer[3] == 0)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Data part is empty.")));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds a big-endian integer from up to `length` bytes and stops at the end of the
		/// buffer. For example, offset 7 and length 1 returns the single byte at index 7.
		/// </summary>
		public long ParseIntegerValue(int offset, int length)
		{
			long value = 0;
			for (int i = 0; (i < Math.Min(m_CommBuffer.Length - offset, length)); i++)
			{
				value <<= 8;
				value |= m_CommBuffer[offset + i];
			}
			return value;
		}

		/// <summary>
		/// The exponent byte is read as signed, and `signed` selects an Int16 or UInt16 mantissa.
		/// False is returned only if reading the buffer throws.
		/// </summary>
		public bool ParseRealValue(bool signed, int offset, out double value)
		{
			value = 0.0;
			try
			{
				sbyte exponent = (sbyte)m_CommBuffer[offset + 2];
				if (signed)
				{
					value = (Int16)((m_CommBuffer[offset] << 8) | m_CommBuffer[offset + 1]);
				}
				else
				{
					value = (UInt16)((m_CommBuffer[offset] << 8) | m_CommBuffer[offset + 1]);
				}
				value = value * Math.Pow(10, exponent);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Byte addition wraps, so the result is the sum modulo 256; for example, 0x80 + 0x90 gives
		/// 0x10. The range is cut off at the end of the buffer.
		/// </summary>
		public byte CalculateCrc(byte[] buffer, int offset, int length)
		{
			byte crc = 0;
			for (int i = offset; i < Math.Min(buffer.Length, offset + length); i++)
			{
				crc += buffer[i];
			}
			return crc;
		}
	}
}
