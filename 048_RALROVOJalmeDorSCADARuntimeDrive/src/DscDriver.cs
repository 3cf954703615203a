using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Dsc
{
    /// <summary>
    /// This class implements the data updating part of driver for DSC PowerSeries security system
    /// </summary>
    public class DscDriver : IClientUpdatesDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new DscDriverParameters();
        public string DefaultName => "dscDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        public static readonly Guid DriverGUID = new Guid("6158663f-fed5-4809-a268-31ee4656d9b1");
        #region Private fields

        /// <summary>
        /// Client communication channel reference
        /// </summary>
        private IClientDataUpdateChannel m_ClientChannel = null;

        /// <summary>
        /// Items registered at this driver
        /// </summary>
        private UpdaterItemsList m_RegisteredItems = null;

        /// <summary>
        /// Driver parameters - general parameters of the driver as a whole
        /// </summary>
        private DscDriverParameters m_DriverParameters = null;

        /// <summary>
        /// Flag indicating first cycle
        /// </summary>
        private bool m_FirstCycle = true;

        /// <summary>
        /// Flag indicatinf necessity to set no penalty
        /// </summary>
        private bool m_SetNoPenalty = false;

        private byte[] m_ReadBuffer = new byte[2048];

        private int m_ReadBufferOffset = 0;

        private byte[] m_WriteBuffer = new byte[128];

		/// <summary>
		/// Temporary string builder to use for string conversions.
		/// </summary>
		private StringBuilder m_TmpStringBuilder = new StringBuilder(256);

		private DateTime m_ExpectedResponseTimeoutStart = DateTime.MinValue;
		private DateTime m_LastValidResponseReceivedStamp = DateTime.MinValue;  
		
        #endregion

        public DscDriver()
		{
			m_DriverParameters = new DscDriverParameters();
		}

        #region IDataUpdatingDriver Members

		/// <summary>
		/// Write one item as a request from the client side
		/// </summary>
		/// <param name="itemToWrite">item to be written to the target system</param>
		/// <returns>true if writing is successful</returns>
		public bool WriteItem(UpdaterItem itemToWrite)
		{
			return true;
		}

        /// <summary>
        /// Set initial default values for all variables
        /// </summary>
        public void InitValues()
        {
            // Only Zone variables start at 0. Partition and system alarm variables keep their
            // values until a message for them arrives.
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                CommunicationVariable commVar = m_RegisteredItems[i].CommVariable;
                DscAddress commAddress = (DscAddress)commVar.CommunicationParameters;

                if (commAddress.AddressType == AddressType.Zone)
                {
                    // Init value
                    commVar.SetInt64Value(ValueSelection.Normal, 0, RuntimeValueAttributes.NowAndGood, ValueTransformation.Converted);
                }
            }
        }

        /// <summary>
        /// Update the item - driver receives the request of the client/datagate 
        /// to update the items value from the device
        /// </summary>
        /// <param name="itemToUpdate">object reference that can be used for requesting updates of the related items</param>
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            try
            {
                // This flag is set by GetRelatedItems, and the penalties are reset here on the
                // next update cycle.
                if (m_SetNoPenalty)
                {
                    for (int iItem = 0; iItem < m_RegisteredItems.Count; iItem++)
                    {
                        ((UpdaterItem)m_RegisteredItems[iItem]).SetPenalties(UpdaterItem.NO_PENALTY, DateTime.MinValue, false);
                    }
                    m_SetNoPenalty = false;
                }

                // Open comm channel if not open already
                // ====================================================
                try
                {
                    if (!m_ClientChannel.Opened)
                    {
                        // Any partial frame from before the reopen is dropped so it can't join up
                        // with new data.
                        m_ReadBufferOffset = 0;

                        m_ClientChannel.Open();
                        m_ClientChannel.ClearInput();

                        if (m_ClientChannel.PortMonitorActive)
                        {
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("UpdateItem: Channel reopened.")));
                        }
                    }
                }
                catch (ClientDataUpdateChannelException e)
                {
                    if (m_ClientChannel.PortMonitorActive)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("UpdateItem: Channel open error. {0}", 
							e.Message))); 
                   }
                    if (OnCommunicationError != null)
                    {
                        // Clear input before signalling the error
                        m_ClientChannel.ClearInput();
                        OnCommunicationError(this, itemToUpdate);
                    }
                    // If channel could not be opened, no communication is possible, good quality should not be set
                    return;
                }
                // ====================================================

				RuntimeValueAttributes attributes;
		        // Re-stores the current value in converted form before any frame is parsed in this
		        // cycle.
		        object updatedVariableValue = itemToUpdate.CommVariable.GetValue(
            		    ValueSelection.Normal, out attributes, ValueTransformation.Read);

				itemToUpdate.CommVariable.SetValue(ValueSelection.Normal, updatedVariableValue, attributes, ValueTransformation.Converted);

				if (m_FirstCycle)
				{
					InitValues();
					m_FirstCycle = false;
				}

				// Status is re-requested only after 30 seconds without a valid response and only
				// when no request is still pending. A zero timestamp (start-up, or after a 501
				// reply) makes the first check fire at once.
				if ((DateTime.UtcNow - m_LastValidResponseReceivedStamp).TotalSeconds > 30 && m_ExpectedResponseTimeoutStart == DateTime.MinValue)
				{
					SendStatusRequest();
					m_ExpectedResponseTimeoutStart = DateTime.UtcNow;
				}

                // Get communication address
				// ====================================================
				DscAddress commAddress = itemToUpdate.CommVariable.CommunicationParameters as DscAddress;
				// ====================================================

                ReadResponse();

				if (m_ExpectedResponseTimeoutStart != DateTime.MinValue)
				{
					// PollTimeout is in milliseconds, default 5000. On expiry the pending mark is
					// cleared, so the next cycle past the 30-second window sends a new request.
					if ((DateTime.UtcNow - m_ExpectedResponseTimeoutStart).TotalMilliseconds > m_DriverParameters.PollTimeout)
					{
						m_ExpectedResponseTimeoutStart = DateTime.MinValue;

						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Poll timeout, no valid response to status request."));
					
						// Communication error, indicate delegate only if defined
						// ====================================================
						if (OnCommunicationError != null)
						{
							OnCommunicationError(this, itemToUpdate);
						}
						// ====================================================
					}
				}
            }

            catch (Exception ex)
            {
                // Clear input
                m_ReadBufferOffset = 0;

                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception: " + ex.Message));

                // Communication error, indicate delegate only if defined
                // ====================================================
                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, itemToUpdate);
                }
                // ====================================================
            }
        }

        /// <summary>
        /// Initialize communication driver
        /// </summary>
        /// <param name="init_data">driver initialization data supplied by the DataGateway object</param>
        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                if (m_DriverParameters == null)
                {
                    m_DriverParameters = new DscDriverParameters();
                }

                m_ReadBufferOffset = 0;
				m_ExpectedResponseTimeoutStart = DateTime.MinValue;
				m_LastValidResponseReceivedStamp = DateTime.MinValue;
            }

            catch (ClientDataUpdateChannelException)
            {
                    if (OnCommunicationError != null)
                    {
                        OnCommunicationError(this, null);
                    }
            }
        }

        /// <summary>
        /// Global driver unique Guid
        /// </summary>
        public Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        /// <summary>
        /// Returns a driver specific array of related items with regard to the relation type and
        /// minimum penalty
        /// </summary>
        /// <param name="item">reference item container</param>
        /// <param name="relation">relation type</param>
        /// <returns>item collection</returns>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            // Define list of UpdaterItems to return
            List<UpdaterItem> theList = new List<UpdaterItem>();

            switch (relation)
            {
                case ItemRelation.OnSameDevice:

                    // Get device address
                    // ========================================================
                    DscAddress commAddress = item.CommVariable.CommunicationParameters as DscAddress;

                    // Search items on same device..
                    // ========================================================
                    for (int i = 0; i < m_RegisteredItems.Count; i++)
                    {
                        theList.Add(m_RegisteredItems[i]);
                    }

                    break;

                default:

                    break;
            }

            // Set no penalty for all
            m_SetNoPenalty = true;

            // Convert List to array and return
            // ====================================================
            return theList.ToArray();
        }

        /// <summary>
        /// Register data at driver
        /// </summary>
        /// <param name="items_list">list of the items to be updated.</param>
        public void RegisterData(UpdaterItemsList items_list)
        {
            m_RegisteredItems = items_list;
        }

        /// <summary>
        /// Send the special function request to the driver
        /// </summary>
        /// <param name="in_params">Special function input parameters</param>
        /// <param name="out_params">Special function output parameters</param>
        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        /// <summary>
        /// Stop the driver
        /// </summary>
        public void StopDriver()
        {
            // Force closing, even if IsOpen is set to true
            if (m_ClientChannel != null)
            {
                m_ClientChannel.Close();
            }
        }

        /// <summary>
        /// Communication error signalization event
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError;

        /// <summary>
        /// Create communication parameters instance for variable
        /// </summary>
        /// <param name="variable">communication variable</param>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
            {
                variable.CommunicationParameters = new DscAddress();
            }
        }

        /// <summary>
        /// Save current channel and driver configuration to the XML writer supplied
        /// </summary>
        /// <param name="writer">XML writer opened</param>
        public void SaveToXML(XmlWriter writer)
        {
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new DscDriverParameters();
            };

            // This is the only setting saved. LoadFromXML reads it back under the same element
            // name.
            writer.WriteElementString("PollTimeout", XmlConvert.ToString(m_DriverParameters.PollTimeout));
        }

        #endregion
		
        #region IClientUpdatesDriver Members

		/// <summary>
		/// Associated driver communication channel.
		/// </summary>
		public IDataUpdateChannel AssociatedChannel
		{
			get { return m_ClientChannel; }
			set { m_ClientChannel = value as IClientDataUpdateChannel; }
		}

		/// <summary>
		/// Communication driver parameters
		/// </summary>
		public IDriverParameters DriverParameters
		{
			get { return m_DriverParameters; }
			set { m_DriverParameters = value as DscDriverParameters;}
		}

		/// <summary>
		/// Description of the communication driver.
		/// </summary>
		public string DriverDescription
		{
			get { return "DSC - PowerSeries security system"; }
		}

		/// <summary>
		/// Determines if communication driver support communication channel of the type
		/// specified by its guid.
		/// </summary>
		/// <param name="channel_type_guid">Guid of the communication channel</param>
		/// <returns>True if channel is supported, false otherwise</returns>
		public bool SupportsChannel(Guid channel_type_guid)
		{
			return (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"));
		}

		/// <summary>
		/// Load configuration with supplied XML reader.
		/// </summary>
		/// <param name="reader">XML reader</param>
		public void LoadFromXML(XmlReader reader)
		{
			// Resets to defaults first, so an element that is missing or unreadable leaves
			// PollTimeout at 5000.
			m_DriverParameters = new DscDriverParameters();
			while (Auxiliary.ReadAndMoveToContent(reader))
			{
				if (reader.NodeType == XmlNodeType.Element) 
				{
					if (!reader.IsEmptyElement)
					{
						switch (reader.LocalName)
						{
							case "PollTimeout":
								try
								{ 
									m_DriverParameters.PollTimeout = XmlConvert.ToInt32(reader.ReadString());
								}
								catch (Exception)
								{
									// use default 
								}
								break;

							default:

								break;

						}
					}
				}
				// Stops at the end of the enclosing DriverParams element, so the reader is left on
				// that end tag.
				if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}
		}


		/// <summary>
		/// Load communication parameters from the XML reader
		/// </summary>
		/// <param name="variable"></param>
		/// <param name="comm_params_reader"></param>
		public void LoadCommunicationParametersFromXML(CommunicationVariable variable,
		XmlReader comm_params_reader)
		{
			DscAddress dscAddress = new DscAddress();
			dscAddress.LoadCommunicationParametersFromXML(comm_params_reader);
            
			variable.CommunicationParameters = dscAddress;
		}

		/// <summary>
		/// Clears all communication errors 			
		/// </summary>
		public void ClearCommErrors()
		{
			for(int i = 0;i < m_RegisteredItems.Count; i++)
			{
				RuntimeValueAttributes attributes = m_RegisteredItems[i].CommVariable.GetValueData(ValueSelection.Normal);
				attributes.Quality = ValueQuality.Good;

				m_RegisteredItems[i].CommVariable.SetValueData(ValueSelection.Normal, attributes);
			}
		}

		public void ReadResponse()
		{
			DateTime startTime = DateTime.UtcNow;

			do
			{
				// Keep at least two free bytes for the two-byte read below. Past that point the
				// partial frame is dropped and reading restarts at offset zero.
				if (m_ReadBufferOffset >= m_ReadBuffer.Length - 2)
				{
					m_ReadBufferOffset = 0;
				}

				// Reads at most two bytes per pass and waits up to 100 ms. The loop keeps going
				// for about 2 seconds in all, so each UpdateItem call can block that long.
				m_ReadBufferOffset += m_ClientChannel.ReadBlock(m_ReadBuffer, m_ReadBufferOffset, 2, TimeSpan.FromMilliseconds(100));

				// Assume if <CR> character is found, that start of response was correct
				if (m_ReadBufferOffset > 1 && m_ReadBuffer[m_ReadBufferOffset - 1] == 0x0D)
				{
					// Read also <LF>
					if (m_ReadBufferOffset < m_ReadBuffer.Length)
					{
						// Pulls the expected <LF> straight after a <CR> that landed at the end of
						// a two-byte read. When <CR><LF> arrive together in one read, this extra
						// read is not needed.
						m_ReadBufferOffset += m_ClientChannel.ReadBlock(m_ReadBuffer, m_ReadBufferOffset, 1, TimeSpan.FromMilliseconds(100));
					}
					else
					{
						m_ReadBufferOffset = 0;
					}
				}

				// Parse message if response detected
				if (m_ReadBufferOffset > 1 && m_ReadBuffer[m_ReadBufferOffset - 2] == 0x0D && m_ReadBuffer[m_ReadBufferOffset - 1] == 0x0A)
				{

					// Check CRC
					// ====================================================
					if (m_ReadBufferOffset >= 7 && CheckCrc())
					{
						//
						// Response OK 
						//

						m_ExpectedResponseTimeoutStart = DateTime.MinValue;
						m_LastValidResponseReceivedStamp = DateTime.UtcNow;

						// If some communication errors were set, clear them
						// ====================================================
						RuntimeValueAttributes attributes = m_RegisteredItems[0].CommVariable.GetValueData(ValueSelection.Normal);

						if ((attributes.Quality & ValueQuality.CommError) == ValueQuality.CommError)
						{
							ClearCommErrors();
						}

						ParseResponse();

					}
					else
					{
						if (m_ClientChannel.PortMonitorActive)
						{
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error: <CRLF> found, but wrong length of response (<7 bytes) or incorrect CRC"));
						}
					}
					// The buffer is reset after every complete line, valid or not, so the next
					// frame always parses from offset zero.
					m_ReadBufferOffset = 0;
				}
			} while ((DateTime.UtcNow - startTime).TotalSeconds < 2);
		}

		public void ParseResponse()
		{
			// The first three ASCII decimal digits hold the command number. A non-digit throws,
			// which is caught in UpdateItem and reported as a communication error.
			int command = GetIntFromASCIIBuffer(0, 3, 10);
			
			// Command 501 only clears the receive stamp, so the next UpdateItem sends a status
			// request at once.
			if (command == 501)
			{
				// Clear timestamp so that status is verified sooner
				m_LastValidResponseReceivedStamp = DateTime.MinValue;
				
				return;
			}
			
			if (command >= 650 && command <= 655)
			{
				// The partition number is one ASCII digit at offset 3. The value is the command's
				// offset from 650, for example 653 gives 3.
				int partitionNumber = m_ReadBuffer[3] - 48;
				int value = command - 650;

				if (m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("{0} Partition_{1:D2} = {2}", 
						command, partitionNumber, value)));
				}

				UpdateValues(AddressType.Partition, partitionNumber, value);
			}
			else if (command >= 601 && command <= 606 || command == 609 || command == 610)
			{
				int value = 0;

				switch (command)
				{
					case 601:
						value = 1;
						break;

					case 603:
						value = 2;
						break;

					case 605:
						value = 3;
						break;

					case 609:
						value = 4;
						break;
				}

				// The zone number is three ASCII decimal digits starting at offset 3, for example
				// "012" gives zone 12.
				int zoneNumber = GetIntFromASCIIBuffer(3, 3, 10);

				if (m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("{0} Zone_{1:D2} = {2}",
						command, zoneNumber, value)));
				}

				UpdateValues(AddressType.Zone, zoneNumber, value);
			}
			else if (command >= 800 && command <= 803 || command == 806 || command == 807 || command == 840 || command == 841)
			{
				int value = 0;
				if (command == 840)
				{
					// For 840 the value is the single digit after the command. Codes 841 and the
					// others give 1 when even and 0 when odd.
					value = GetIntFromASCIIBuffer(3, 1, 10);
				}
				else
				{
					value = command % 2 == 0 ? 1 : 0;
				}
				// Odd codes fold onto the even code before them, so 801 updates the same variable
				// as 800, and 841 the same as 840.
				int alarm = command % 2 == 0 ? command : command - 1;

				if (m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("{0} SystemAlarm = {1}",
						command, value)));
				}

				UpdateValues(AddressType.SystemAlarms, alarm, value);
			}
			else
			{
				if (m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription((string.Format("Unrecognized command {0}", command))));
				}
			}
		}

		public void UpdateValues(AddressType addresType, int parameter, int value)
		{
			for (int i = 0; i < m_RegisteredItems.Count; i++)
			{
				CommunicationVariable commVar = m_RegisteredItems[i].CommVariable;
				DscAddress commAddress = (DscAddress)commVar.CommunicationParameters;

				// Every registered item whose type and number match is updated, so duplicate
				// addresses all get the value. When nothing matches, nothing changes.
				if (commAddress.AddressType == addresType && commAddress.Parameter == parameter)
				{
					commVar.SetInt64Value(ValueSelection.Normal, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.Converted);
				}
			}
		}

		public bool CheckCrc()
		{
			// The checksum is the two hex ASCII digits just before <CR><LF>. It must equal the
			// byte sum of all earlier bytes, wrapping at 256. For example "50000", with byte sum
			// 245, must end in "F5".
			byte responseCrc = (byte)GetIntFromASCIIBuffer(m_ReadBufferOffset - 4, 2, 16);

			byte calcCrc = 0;

			// Calculate CRC from ASCII format (sum = sum of chars)
			// ====================================================
			for (int i = 0; i < m_ReadBufferOffset - 4; i++)
			{
				calcCrc += m_ReadBuffer[i];
			}

			return responseCrc == calcCrc;
		}

		/// <summary>
		/// This reads from the shared buffer at the given offset and throws on characters that are
		/// not digits in the given base.
		/// </summary>
		public int GetIntFromASCIIBuffer(int offset, int digitCount, int numBase)
		{
			m_TmpStringBuilder.Length = 0;

			for (int i = 0; i < digitCount; i++)
			{
				m_TmpStringBuilder.Append((char)m_ReadBuffer[i + offset]);
			}

			return Convert.ToInt32(m_TmpStringBuilder.ToString(), numBase);
		}

		private void SendStatusRequest()
		{
			// Ask for Alarm Status Request
			m_WriteBuffer[0] = 0x30;
			m_WriteBuffer[1] = 0x30;
			m_WriteBuffer[2] = 0x31;
			m_WriteBuffer[3] = 0x39;
			m_WriteBuffer[4] = 0x31;
			m_WriteBuffer[5] = 0x0D;
			m_WriteBuffer[6] = 0x0A;

			m_ClientChannel.Write(m_WriteBuffer, 0, 7);
		}

		#endregion

	}
}
