/*
 * Drives a PI485 gateway over a client channel by polling devices by address. AssociatedChannel
 * must be set before InitDriver, and RegisterData must run before any read or write. RegisterData
 * stores the item list and builds a 256-slot device table with one LG_PI485Device per distinct
 * address. UpdateItem and WriteItem both go through ReadDeviceItems. It builds a read telegram for
 * one device into the shared write buffer, sends 8 bytes and expects a 16-byte reply. The device
 * then parses the reply and is handed the registered items, and the whole exchange is retried up
 * to NoOfRequestAttempts times. WriteItem reads the device, changes its cached value, sends a
 * write telegram, and can read back to compare. The buffers, device table and channel are fields
 * reused by every call.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using System.Threading;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.LG_PI485
{
    public class LG_PI485Driver : IClientUpdatesDriver, IDataUpdatingDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// The driver has no real async path; both async entry points run the synchronous methods
        /// and return already-completed tasks.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        /// <summary>
        /// New parameters carry constructor defaults.
        /// </summary>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new LG_PI485DriverParameters();
        public string DefaultName => "lG_PI485Driver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        /// <summary>
        /// Uses the fixed driver GUID rather than the reflection GUID used by the address and
        /// parameter classes.
        /// </summary>
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        // driver parametry
        private LG_PI485DriverParameters m_DriverParameters;
        // read buffer
        private byte[] m_ReadBuffer = new byte[250];
        // write buffer
        private byte[] m_WriteBuffer = new byte[250]; 
        // klientsky kanal
        /** @var IClientDataUpdateChannel m_ClientChannel
		 * @brief Communication Channel
		 */
        private IClientDataUpdateChannel m_ClientChannel;
        // polozky registrovane driverem
        /** @var UpdaterItemsList m_RegisteredItems
		 * @brief List of defined items
		 */
        private UpdaterItemsList m_RegisteredItems;
        // definovane PI485 prvky
        /** @var LG_PI485Device[] m_Devices
		 * @brief Defined devices
		 */
        private LG_PI485Device[] m_Devices;
        
    	/// <summary>
    	/// Raised with the failing item, or with null from InitDriver, when opening, reading or
    	/// writing fails.
    	/// </summary>
    	public event CommunicationErrorDelegate OnCommunicationError;

        /// <summary>
        /// Returned by TypeId, DriverGuid and LG_PI485Address.DriverGuid, tying addresses to this
        /// driver.
        /// </summary>
        public static readonly Guid DriverGUID = new System.Guid("d9cd3bd0-28c8-4b21-afc7-1d81c365cdc6");

        /// <summary>
        /// Parameters exist from construction so timeouts and retry counts are usable even if no
        /// XML is loaded; the channel and device table stay null until AssociatedChannel and
        /// RegisterData set them.
        /// </summary>
        public LG_PI485Driver()
        {
            m_DriverParameters = new LG_PI485DriverParameters();
        }

		/**
		 * @brief UpdateItem: Access the variable and updates its content in the real-time database.
		 * @param The item to update.
		 * @return Nothing.
		*/	
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            // Any exception after the open step is logged to the channel and reported as a
            // communication error instead of propagating to the caller.
            try
            {
                // klientska strana ma otevren vzdy 
                try
                {
                    // A closed channel is reopened before each update; if opening throws, the
                    // failure is only logged and the method returns without raising
                    // OnCommunicationError.
                    if (!m_ClientChannel.Opened)
                    {
                        m_ClientChannel.Open();
                        m_ClientChannel.LaunchDataTransmissionEvent(
                            new TransmittedDataDescription(String.Format("UpdateItem: Channel reopened.")));
                    }
                }
                catch (ClientDataUpdateChannelException ex)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(
                        new TransmittedDataDescription(String.Format("UpdateItem: Channel open error. {0}", ex.Message)));
                    return;
                }

                // The item's address selects the device; the read passes the full registered list
                // to that device, not just this item.
                LG_PI485Address comm_parameters = itemToUpdate.CommVariable.CommunicationParameters as LG_PI485Address;
                if (!ReadDeviceItems(comm_parameters.Address))
                {
                    OnCommunicationError?.Invoke(this, itemToUpdate);
                }

            }
            catch (Exception ex)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(
                    new TransmittedDataDescription(String.Format("UpdateItem : Unhadled exception {0}", ex.Message)));
                OnCommunicationError?.Invoke(this, itemToUpdate);
            }

        }

		/**
		 * @brief WriteItem: Write a new value in a driver variable.
		 * @param itemToWrite The item to write.
		 * @return Nothing.
		*/		
        public bool WriteItem(UpdaterItem itemToWrite)
        {
            // Any exception is logged and raised as a communication error, and the method returns
            // false.
            try
            {
                LG_PI485Address comm_parameters = itemToWrite.CommVariable.CommunicationParameters as LG_PI485Address;
                // Items whose parameters are not LG_PI485Address skip all traffic and reach the
                // final return true.
                if (comm_parameters != null)
                {
	                // je prvek zapisovatelny?
					if (comm_parameters.AccessType == AccessType.ReadOnly)
					{
                        // A write to a ReadOnly item is only logged; nothing is sent and true is
                        // returned.
                        m_ClientChannel.LaunchDataTransmissionEvent(
                            new TransmittedDataDescription(String.Format("WriteItem: Attemp to write ReadOnly variable {0}.",
                            itemToWrite.CommVariable.Name)));
                        return true;
					}                                             

                    int new_write_value;
                    int stored_value;
                    RuntimeValueAttributes temp;
                    // Only addresses populated by RegisterData have a device; otherwise execution
                    // skips to the final return true.
                    if (m_Devices[comm_parameters.Address] != null)
                    {
                        // The output value to send is taken with the variable's transformation
                        // applied, the last input value without it; both are cast from Int64 to
                        // int.
                        new_write_value = (int) itemToWrite.CommVariable.GetInt64(ValueSelection.PresentOutputValue,
                                                                                  out temp,
                                                                                  ValueTransformation.ApplyTransformation);
                        stored_value = (int) itemToWrite.CommVariable.GetInt64(ValueSelection.PresentInputValue,
                                                                               out temp,
                                                                               ValueTransformation.WithoutTransformation);
                        m_ClientChannel.LaunchDataTransmissionEvent(
                                new TransmittedDataDescription(String.Format(
                                  "WriteItem: Variable \"{0}\" Output(FUPLA) = {1} Input(LastWritten) = {2} StoredValue(LastRead) = {3}.",
	                                    itemToWrite.CommVariable.Name, new_write_value, stored_value, 
	                                    m_Devices[comm_parameters.Address].GetCurrentValue(comm_parameters.ValueKind)))); 
                        m_ClientChannel.LaunchDataTransmissionEvent(
                                new TransmittedDataDescription(String.Format("WriteItem: Read before write EXE = 0",
                                                                             itemToWrite.CommVariable.Name)));

                        // readitems used for forced cyclic read                                        
                        if (ReadDeviceItems(comm_parameters.Address))
                        {
                            // The preceding read refreshed the device's cached values; only then
                            // is the new value set in the cache and a write telegram (flag true)
                            // built into the shared write buffer.
                            m_Devices[comm_parameters.Address].SetCurrentValue(comm_parameters.ValueKind, new_write_value);
                            m_Devices[comm_parameters.Address].BuildRequestTelegram(true,
                                m_WriteBuffer,
                                m_RegisteredItems);

                            m_ClientChannel.LaunchDataTransmissionEvent(
                                new TransmittedDataDescription(String.Format("WriteItem: {0}xAttemp WriteValue = {1}. EXE = 1",
                                    m_DriverParameters.NoOfRequestAttempts, new_write_value)));

                            // A do-while, so the telegram is sent exactly NoOfRequestAttempts
                            // times and at least once. Each reply is read but not examined, and
                            // each send is followed by a pause. With defaults 3, 500 and 50 that
                            // is three sends taking up to about 3 × (500 + 50) = 1650 ms.
                            int retryCnt = 0;
                            do
                            {
                                retryCnt++;
                                m_ClientChannel.Write(m_WriteBuffer, 0, 8);
                                // cekam na odpoved
                                m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 16,
                                                            TimeSpan.FromMilliseconds(
                                                                m_DriverParameters.ResponseTimeout));
                                // a po te zase chvili pauza
                                Thread.Sleep(m_DriverParameters.PauseBetweenRequests);
                            } while (retryCnt < m_DriverParameters.NoOfRequestAttempts);

                            m_ClientChannel.LaunchDataTransmissionEvent(
                                   new TransmittedDataDescription(String.Format("WriteItem: Read after write. EXE = 0")));

                            // precteni zapsaneho prvku pro overeni
                            if (ReadDeviceItems(comm_parameters.Address))
                            {
                                // With write-on-change off, a successful read-back is enough to
                                // return true without comparing values.
                                if (!m_DriverParameters.WriteOnChangeEnabled)
                                {
                                    return true;
                                }
                                    // The write counts as confirmed only if the device value after
                                    // the read-back equals the value sent. The variable's input is
                                    // then set to it with NowAndGood and re-read for the log.
                                    if (new_write_value ==
                                            m_Devices[comm_parameters.Address].GetCurrentValue(comm_parameters.ValueKind))
                                    {
                                        // potvrzeno
                                        itemToWrite.CommVariable.SetInt64Value(ValueSelection.PresentInputValue, new_write_value,
                                                                          RuntimeValueAttributes.NowAndGood,
                                                                    ValueTransformation.WithoutTransformation);
                                        stored_value = (int)itemToWrite.CommVariable.GetInt64(ValueSelection.PresentInputValue, out temp,
                                                              ValueTransformation.WithoutTransformation);

                                        m_ClientChannel.LaunchDataTransmissionEvent(
                                            new TransmittedDataDescription(String.Format(
                                                "Successfully written. Variable \"{0}\" Output = {1} Input = {2} StoredValue = {3}.",
                                                itemToWrite.CommVariable.Name,  new_write_value, stored_value,
                                                m_Devices[comm_parameters.Address].GetCurrentValue(comm_parameters.ValueKind))));

                                        return true;
                                    }
                                    else
                                    {
                                        // nepotvrzeno
                                        stored_value = (int)itemToWrite.CommVariable.GetInt64(ValueSelection.PresentInputValue, out temp,
                                                              ValueTransformation.WithoutTransformation);

                                        // A mismatch is logged and falls through to the error
                                        // event and false.
                                        m_ClientChannel.LaunchDataTransmissionEvent(
                                            new TransmittedDataDescription(String.Format(
                                                "Write failed. Variable \"{0}\" Output = {1} Input = {2} StoredValue = {3}.",
                                                itemToWrite.CommVariable.Name, 
                                                new_write_value, stored_value, 
                                                m_Devices[comm_parameters.Address].GetCurrentValue(comm_parameters.ValueKind))));
                                    }

                            }
                        }

                        // Reached when either read fails or the read-back value differs from the
                        // value sent.
                        OnCommunicationError?.Invoke(this, itemToWrite);

                        return false;
                    }
				}
            }
            catch (Exception ex)
            {
				m_ClientChannel.LaunchDataTransmissionEvent(
					   new TransmittedDataDescription("Write Item : Unhandled exception : "+ex.Message));
                OnCommunicationError?.Invoke(this, itemToWrite);
                return false;
            }

            // Reached for non-PI485 parameters or an address with no device.
            return true;
        }

		/**
		 * @brief InitDriver: Open and init the driver for variables updating.
		 * @param init_data Initialization data.
		 * @return Nothing.
		*/	
        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                // Needs AssociatedChannel set first. An open failure only raises
                // OnCommunicationError with a null item; UpdateItem tries to open again on its
                // next call.
                m_ClientChannel.Open();
            }
            catch (ClientDataUpdateChannelException)
            {
                OnCommunicationError?.Invoke(this, null);
            }
        }

		/**
		 * @brief DriverGuid: Returns the driver's GUID.
		 * @param Nothing.
		 * @return Guid.
		*/			
        public Guid DriverGuid
        {
            get { return RALROVO.JalmeDor.SCADA.Runtime.Drivers.LG_PI485.LG_PI485Driver.DriverGUID; }
        }

		/**
		 * @brief GetRelatedItems: Returns the registered items that share the item's device address.
		 * @param item The item.
		 * @param relation The kind of relation.
		 * @return UpdaterItem[].
		*/	
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            // Only Simultaneity is handled: it returns every registered item with the same
            // address, including the item itself. Other relations give an empty array. E.g.
            // registered addresses 3, 3, 7 and a query at 3 yield the first two.
            ArrayList rel_items = new ArrayList();
            LG_PI485Address comm_params = item.CommVariable.CommunicationParameters as LG_PI485Address;
            switch (relation)
            {
                case ItemRelation.Simultaneity:
                    for (int i = 0; i < m_RegisteredItems.Count; i++)
                    {
                        UpdaterItem tested_item = m_RegisteredItems[i];
                        LG_PI485Address tested_params = tested_item.CommVariable.CommunicationParameters as LG_PI485Address;
                        if (tested_params.Address == comm_params.Address)
                        {
                            rel_items.Add(tested_item);


                        }
                    }
                    break;
                default:
                    break;
            }

            UpdaterItem[] res = new UpdaterItem[rel_items.Count];
            rel_items.CopyTo(res);
            return res;
        }

		/**
		 * @brief SupportsChannel: Control if the driver handle the channel.
		 * @param channel_type_guid A guid that specify the channel.
		 * @return bool.
		*/		
        public bool SupportsChannel(Guid channel_type_guid) 
        {
            // Exactly one channel type GUID is accepted.
            return (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"));
        }

		/**
		 * @brief RegisterData: Register a list of variable with the driver - The driver will manage this list.
		 * @param items_list Items list.
		 * @return Nothing.
		*/	
        public void RegisterData(UpdaterItemsList items_list)
        {
            // The device table is rebuilt on every call, so cached device values from an earlier
            // list are discarded; 256 slots cover every byte address.
            m_RegisteredItems = items_list;
            m_Devices = new LG_PI485Device[256];
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                LG_PI485Address comm_params = m_RegisteredItems[i].CommVariable.CommunicationParameters as LG_PI485Address;
                // Items sharing an address share one device; items with other parameter types get
                // no device.
                if ((comm_params != null) &&
                    (m_Devices[comm_params.Address] == null))
                {
                    m_Devices[comm_params.Address] = new LG_PI485Device(comm_params.Address);
                }
            }
        }

		/**
		 * @brief StopDriver: Stop the driver.
		 * @param Nothing.
		 * @return Nothing.
		*/	
        public void StopDriver()
        {
			if (m_ClientChannel != null)
			{
				m_ClientChannel.Close();
			}
        }
		
		/**
		 * @brief CreateCommunicationParameters: Create a new LG_PI485Address with default values.
		 * @param variable The variable the communication params must be created to.
		 * @return Nothing.
		*/        
		public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
            {
                // The new address carries defaults: 0, RoomTemperature, ReadOnly.
                variable.CommunicationParameters = new LG_PI485Address();
            }
        }

		/**
		 * @brief AssociatedChannel: Set the associated channel - The driver may support some kind of channels.
		 * So process its may support the channels that other process don't support.
		 * @param value The channel.
		 * @return Nothing.
		*/	
        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }
            set
            {
                // Only client channels are accepted, since the driver calls Open, Write, ReadBlock
                // and ClearInput on it.
                if ((value is IClientDataUpdateChannel))
                {
                    m_ClientChannel = value as IClientDataUpdateChannel;
                }
                else
                {
                    throw new ArgumentException("LG PI485 driver: Channel must implement IClientDataUpdateChannel");
                }
            }
        }

		/**
		 * @brief SpecialFunction: Driver special function.
		 * @param in_params IN Parameters.
		 * @param out_params OUT Parameters.
		 * @return Nothing.
		*/	
        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

		/**
		 * @brief DriverDescription: Get the string that describe the driver.
		 * @param Nothing.
		 * @return String.
		*/		
        public string DriverDescription
        {
            get { return "LG - PI485 Gateway"; }
        }

		/**
		 * @brief DriverParameters: Get or set the driver parameters.
		 * @param value The parameters.
		 * @return driver parameters.
		*/	
        public IDriverParameters DriverParameters
        {
            get
            {
                return m_DriverParameters;
            }
            set
            {
                // A value of any other type becomes null through the as cast.
                m_DriverParameters = value as LG_PI485DriverParameters;
            }
        }


		/**
		 * @brief LoadFromXML: Load driver's data from an xml file.
		 * @param reader.
		 * @return Nothing.
		*/			
        public void LoadFromXML(XmlReader reader)
        {
        // Starts from constructor defaults, so missing or unparsable elements keep 500 ms, 50 ms,
        // 3 attempts and write-on-change on.
        m_DriverParameters = new LG_PI485DriverParameters();
            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                if ((reader.NodeType == XmlNodeType.Element) && !reader.IsEmptyElement)
                {
                    switch (reader.LocalName)
                    {
                        case "ResponseTimeout":
                            try
                            {
                                m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16(reader.ReadString());
                            }
                            catch { }
                            break;
                        case "PauseBetweenRequests":
                            try
                            {
                                m_DriverParameters.PauseBetweenRequests = XmlConvert.ToUInt16(reader.ReadString());
                            }
                            catch { }
                            break;
                        // The element name NoOfRequestAttemps matches SaveToXML; changing one side
                        // alone loses the value on reload.
                        case "NoOfRequestAttemps":
                            try
                            {
                                // Parsed as UInt16 and widened to int, so a negative count cannot
                                // come from XML.
                                m_DriverParameters.NoOfRequestAttempts = XmlConvert.ToUInt16(reader.ReadString());
                            }
                            catch { }
                            break;
                        case "WriteOnChangeEnabled":
                            try
                            {
                                m_DriverParameters.WriteOnChangeEnabled = XmlConvert.ToBoolean(reader.ReadString());
                            }
                            catch { }

                            break;
                    }
                }

                // Stops on the DriverParams end tag, leaving the reader on it for the caller.
                if ((reader.LocalName == "DriverParams") && (reader.NodeType == XmlNodeType.EndElement))
                {
                    return;
                }
            }
        }

		/**
		 * @brief SaveToXML: Save driver's data into an xml file.
		 * @param writer.
		 * @return Nothing.
		*/	
        public void SaveToXML(XmlWriter writer)
        {
            // Recreates default parameters if they were cleared, e.g. by assigning a foreign type
            // to DriverParameters.
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new LG_PI485DriverParameters();
            }

            // ushort.ToString gives plain digits, which XmlConvert.ToUInt16 reads back.
            writer.WriteElementString("ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString());
            writer.WriteElementString("PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString());
            writer.WriteElementString("NoOfRequestAttemps", m_DriverParameters.NoOfRequestAttempts.ToString());
            writer.WriteElementString("WriteOnChangeEnabled", XmlConvert.ToString(m_DriverParameters.WriteOnChangeEnabled));
        }

        /**
		 * @brief LoadCommunicationParametersFromXML: Load communication parameters from an xml file.
		 * @param variable.
		 * @param comm_params_reader. XmlReader.
		 * @return Nothing.
		*/	
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            // A fresh address is filled from the reader, then attached to the variable, replacing
            // any previous parameters.
            LG_PI485Address comm_params = new LG_PI485Address();
            comm_params.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = comm_params;
        }

        /**
		 * @brief ReadDeviceItems: Updates the items by reading.
		 * @param address id.
		 * @return bool
	    */	
        private bool ReadDeviceItems(byte address)
        {
            // Counts attempts; the loop below always runs at least once, even if
            // NoOfRequestAttempts is 0.
            int retryCnt = 0;
            // posla lin. request a precte response        
            // pokud je neplatny, zkusi muj pocet opakovani
            m_ClientChannel.LaunchDataTransmissionEvent(
                   new TransmittedDataDescription(String.Format("ReadDeviceItems: Addres {0}.", address)));
            // The read telegram is built once and resent on every attempt. It overwrites the
            // shared write buffer, which is why WriteItem builds its write telegram only after
            // calling this.
            m_Devices[address].BuildRequestTelegram(false,
                                                m_WriteBuffer,
                                                m_RegisteredItems);
            do
            {
                retryCnt++;
				// pauza mezi prikazy je nutna
				Thread.Sleep(m_DriverParameters.PauseBetweenRequests);
				// protoze jsou vsechny stanice acknowlodge-only, ignoruji komunikaci
				// od jineho prvku a ctu az musim
				// volam metodu ClearInput - kanal obsahuje pouze
				// script na cisteni vstupu
				m_ClientChannel.ClearInput();
				// a jde se zase cist
				m_ClientChannel.Write(m_WriteBuffer, 0, 8);
				// rd is the byte count actually received; anything but 16, including a partial
				// reply, counts as a failed attempt.
				int rd = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 16, TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));
				// 16 byte => normalni odpoved
				if (rd != 16)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(
						new TransmittedDataDescription(String.Format(
							"ReadDevice error: Response timeout.{0} bytes transmitted. Expected 16.", rd)));
				}
				else
				{
					// parsovani
					// kontrola CRC
					if (!m_Devices[address].ParseResponseTelegram(m_ReadBuffer))
					{						
						// A reply the device rejects is logged and the loop tries again.
						m_ClientChannel.LaunchDataTransmissionEvent(
							new TransmittedDataDescription(String.Format(
							"ReadDevice error: Bad CRC.")));
					}
					else
					{
						// On a valid reply the device is given the registered items and the
						// write-on-change flag, and the method returns true.
						m_Devices[address].UpdateItems(m_RegisteredItems, m_DriverParameters.WriteOnChangeEnabled);
						// uspesne precteno
						return true;
					}

				}
			} while (retryCnt < m_DriverParameters.NoOfRequestAttempts);
			// All attempts failed; both callers then raise OnCommunicationError.
			return false;
		}

    }
}
