using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Collections;

using System.Xml.Serialization;
using System.Xml;
using System.IO;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Threading.Tasks;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System.Threading;
using static RALROVO.Core.Multithreading.AsyncSleep;

using RALROVO.Drivers.SscpParser;

using RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels;
using ValueQuality = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP
{
	/// <summary>
	/// Summary description for SSCPDriver.
	/// </summary>
	[SerializationGuid("ADEFB3CA-5C3C-4A71-97E1-8877844AE876")]
	public class SSCPDriver : IClientUpdatesDriver
	{
		#region Fields

		private SSCPDriverParameters m_DriverParameters;
		private IClientDataUpdateChannel m_ClientChannel;
		private UpdaterItemsList m_RegisteredItems;

		/// <summary>
		/// Maximum size of the data that can be transferred from server to client.
		/// </summary>
		public const int MaxClientDataSize = 2048;

	    private int m_LastRegisteredItemIndex;

		private byte[] m_ReadBuffer = new byte[MaxClientDataSize];
		private byte[] m_WriteBuffer = new byte[MaxClientDataSize];
		private byte[] m_SscpHeader = new byte[1];

		private int m_VariablesPerRequest;
		private ProtocolParser m_SscpProtocolParser;
		private bool IsLogged;

        /// <summary>
        /// Buffer used for storing single variable values.
        /// </summary>
		private byte[] m_ElementaryTypeDataBuffer = new byte[MaxClientDataSize]; 

		/// <summary>
		/// List of UpdaterItem instances that are in communication group for reading.
		/// </summary>
		private List<UpdaterItem> m_UpdaterItemGroup = new List<UpdaterItem>();

		/// <summary>
		/// List of SSCP variable descriptions in @see m_UpdaterItemGroup.
		/// </summary>
		private List<VariableDefinition> m_SscpVariableGroupDefinition = new List<VariableDefinition>();

		private int m_CurrentGroupIndex;
		private List<SSCPVariableGroup> m_PreallocatedGroups = new List<SSCPVariableGroup>();

		private Sleeper m_Sleeper = new Sleeper();
		#endregion
		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SSCPDriver()
		{
			m_DriverParameters = new SSCPDriverParameters();
			// The one-byte header array is shared with the parser. Later writes to m_SscpHeader[0]
			// change the address used in outgoing messages without creating a new parser.
			m_SscpProtocolParser = new ProtocolParser(MaxClientDataSize, m_SscpHeader, ProtocolParser.ChecksumType.ModbusCrc);
		}
		#endregion

		#region Public Methods and Properties

		/// <summary>
		/// Method for updating item from shark device.
		/// </summary>
		/// <param name="itemToUpdate"></param>
		/// <returns></returns>
		public void UpdateItem(UpdaterItem itemToUpdate)
		{
			try
			{
				SSCPHWAddress hwAddress = itemToUpdate.CommVariable.CommunicationParameters as SSCPHWAddress;
				// The parser was given this same array in the constructor, so setting element 0
				// here points every message built afterwards at this item's controller address. It
				// must happen before any login or request is built.
				m_SscpHeader[0] = (byte) hwAddress.Address;

				if (!InitConnection())
				{
					OnCommunicationError?.Invoke(this, itemToUpdate);
					return;
				}

				if (!Login())
				{
					OnCommunicationError?.Invoke(this, itemToUpdate);
				    return;
				}

                int messageLength = 0;

                ValueTransferFlags transferFlags = 0;

                // System rtc variable is treated as reading request during communication group gathering.
                // This special variable address can be identified by this IsSystemRtc flag.
                if (hwAddress.TimeIsSystemRtc)
				{
					// The clock item is read alone. The group is reset so UpdateValues and
					// GetRelatedItems see only this item.
					m_UpdaterItemGroup.Clear();
					m_UpdaterItemGroup.Add(itemToUpdate);
					// we only generate message for time being setup
					messageLength = m_SscpProtocolParser.CreateTimeSetupMessage(m_WriteBuffer, 0, null);
				}
				else
				{
					// This fills m_UpdaterItemGroup and m_SscpVariableGroupDefinition, and both
					// must stay in the same order. UpdateValues pairs response value i with group
					// item i.
					transferFlags = GetNextCommunicationGroup(itemToUpdate);
					messageLength = m_SscpProtocolParser.CreateReadVariablesDirectlyMessage(m_WriteBuffer, 0, transferFlags, 0, m_SscpVariableGroupDefinition);
				}

                m_ClientChannel.Write(m_WriteBuffer, 0, messageLength);

				if (ReceiveResponse())
				{
					try
					{
                        // System clock parsing
						if (hwAddress.TimeIsSystemRtc)
						{
							if (m_SscpProtocolParser.ProcessTimeSetupMessage(m_ReadBuffer, 0, out DateTime time))
							{
								itemToUpdate.CommVariable.SetValue(ValueSelection.Working, time, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
							}
							else
							{
								throw new SscpErrorException(ErrorCodes.Unknown);
							}
						}
						else
						{
							DateTime microControllerTime = DateTime.UtcNow;
							IEnumerable<RawHiLoValue> readBuffers = null;

							try
							{
								m_SscpProtocolParser.ProcessReadVariablesDirectly(m_ReadBuffer, 0, transferFlags, m_SscpVariableGroupDefinition, out microControllerTime, out readBuffers);
							}
							catch (SscpErrorException sscpException)
							{
								// in case of variables read in chunks...
								if (sscpException.ErrorCode == ErrorCodes.NoDirectRamAccess)
								{
									// On NoDirectRamAccess, the same values are fetched as the
									// "/var/direct" data through file transfer and decoded with
									// the same definitions and flags.
									using (MemoryStream stream = new MemoryStream())
									{
										ReceiveDataViaFileTransfer("/var/direct", stream, 0);
										m_SscpProtocolParser.RetrieveData(stream.ToArray(), 0, m_SscpVariableGroupDefinition, transferFlags, out microControllerTime, out readBuffers);
									}
								}
								else
								{
									throw sscpException;
								}
							}

                            // UpdateValues walks the returned values by index, so the response
                            // must not hold more values than the group has items.
                            UpdateValues(new List<RawHiLoValue>(readBuffers));
						}
					}
					catch (SscpErrorException ssspException)
					{
						// ErrorCodes.UserNotLogged
						if (ssspException.ErrorCode == ErrorCodes.UserNotLogged)
						{
							// Clearing the flag makes the next Login() call send a real login
							// instead of returning early.
							IsLogged = false;
						}

						// ErrorCodes.MessageTooBig
						if (ssspException.ErrorCode == ErrorCodes.MessageTooBig)
						{
							// Halving on MessageTooBig shrinks later groups, for example 8 to 4 to
							// 2 to 1. It never goes below 1, so a single variable is still
							// requested.
							m_VariablesPerRequest = Math.Max(1, m_VariablesPerRequest / 2);
						}

						if (m_ClientChannel.PortMonitorActive)
						{
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("UpdateItem error: " + ssspException.Message));
						}
						OnCommunicationError?.Invoke(this, itemToUpdate);
					}
				}
				else
				{
					OnCommunicationError?.Invoke(this, itemToUpdate);
				}

				// This pause runs only when no unhandled exception occurred, including after
				// protocol errors caught above.
				Thread.Sleep((int) m_DriverParameters.PauseBetweenRequests);
			}
			catch (Exception e)
			{
				// Input is flushed after an unexpected exception so a half-read response is not
				// taken as the answer to the next request.
				m_ClientChannel.ClearInput();
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription($"UpdateItem : Unhandled exception {e.Message}"));
				OnCommunicationError?.Invoke(this, itemToUpdate);
			}
		}

		/// <summary>
		/// Copies data from source buffer into destination buffer.
		/// This procedure is used to copy content of reusable large buffer, exactly with some transferred data length (toal BE variable size).
		/// </summary>
		/// <param name="buffer">Source buffer</param>
		/// <param name="length">Number of bytes The length to be coppied in destination buffer</param>
		/// <returns> byte[]</returns>
		private static byte[] CreateBufferForValue(byte[] buffer, int length)
		{
			byte[] result = new byte[length];
			// This copies the first length bytes from offset 0 into a new array, so length must
			// not exceed the source length. The result is not tied to the reusable buffer.
			Array.Copy(buffer, result, length);
			return result;
		}

		/// <summary>
		/// Method for writing content of the item to target device.
		/// </summary>
		/// <param name="itemToWrite"></param>
		/// <returns></returns>
		public bool WriteItem(UpdaterItem itemToWrite)
		{
			RuntimeValueAttributes attribs;

			try
			{
				SSCPHWAddress hwAddress = itemToWrite.CommVariable.CommunicationParameters as SSCPHWAddress;
				m_SscpHeader[0] = (byte) hwAddress.Address;

				if (!InitConnection())
				{
					OnCommunicationError?.Invoke(this, itemToWrite);
					return false;
				}

				if (!Login())
				{
					OnCommunicationError?.Invoke(this, itemToWrite);
					return false;
				}

				m_UpdaterItemGroup.Clear();
				m_UpdaterItemGroup.Add(itemToWrite);

				object valueToWrite = itemToWrite.CommVariable.GetValue(ValueSelection.Login, out attribs, ValueTransformation.ToDriverData);

				int messageLength = 0;
				if (hwAddress.TimeIsSystemRtc)
				{
				    messageLength = m_SscpProtocolParser.CreateTimeSetupMessage(m_WriteBuffer, 0, (DateTime) valueToWrite);
				}
				else
				{
					// For TPGValue items the raw buffer is not refilled here, so the buffer's
					// current contents are sent as they stand.
					if (itemToWrite.CommVariable.UnderlyingType != typeof(TPGValue))
					{
						SSCPHelpers.GetRawDataFromAlvotixValue(m_ElementaryTypeDataBuffer, 0, valueToWrite, hwAddress.ElementaryType);
					}

					// The value length comes from the address definition, not from the converted
					// value.
					RawHiLoValue valueToWriteSScp = new RawHiLoValue(hwAddress.GetVariableDefinition(),	CreateBufferForValue(m_ElementaryTypeDataBuffer, (int)hwAddress.Length));

					try
					{
					    messageLength = m_SscpProtocolParser.CreateWriteVariablesDirectlyMessage(m_WriteBuffer, 0, ValueTransferFlags.AuthorizeChange, 0, new List<RawHiLoValue> {valueToWriteSScp});
					}
					catch (SscpErrorException e)
					{
						if (e.ErrorCode == ErrorCodes.MessageTooBig)
						{
							// The stream wraps the first Length bytes of the shared buffer. It
							// does not copy them, so the buffer must not change until the transfer
							// ends.
							using (MemoryStream tempStream = new MemoryStream(m_ElementaryTypeDataBuffer, 0, (int)hwAddress.Length))
							{
								SendDataViaFileTransfer(tempStream, "/var/direct", hwAddress.Length, DateTime.Now);
							}

	                        // After the data has been uploaded as "/var/direct", the write message
	                        // is rebuilt with TryToWriteViaDirect so the controller takes the
	                        // value from that upload.
	                        messageLength = m_SscpProtocolParser.CreateWriteVariablesDirectlyMessage(m_WriteBuffer, 0, ValueTransferFlags.AuthorizeChange | ValueTransferFlags.TryToWriteViaDirect, 0, new List<RawHiLoValue> {valueToWriteSScp});
						}
					}
				}

                m_ClientChannel.Write(m_WriteBuffer, 0, messageLength);

				if (ReceiveResponse())
				{
					try
					{
						if (hwAddress.TimeIsSystemRtc)
						{
                            // Here a false result from the clock reply is ignored. Only a thrown
                            // protocol error counts as failure.
                            m_SscpProtocolParser.ProcessTimeSetupMessage(m_ReadBuffer, 0, out _);
						}
						else
						{
							m_SscpProtocolParser.ProcessWriteVariablesDirectly(m_ReadBuffer, 0);
						}
					}
					catch (SscpErrorException e)
					{
						if (e.ErrorCode == ErrorCodes.UserNotLogged)
						{
							IsLogged = false;
						}

						if (m_ClientChannel.PortMonitorActive)
						{
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("WriteItem: ProcessWriteVariablesDirectly" + e.Message));
						}

						OnCommunicationError?.Invoke(this, itemToWrite);
					    return false;
					}
				}
				else
				{
					OnCommunicationError?.Invoke(this, itemToWrite);
				    return false;
				}
			}
			catch (Exception e)
			{
				m_ClientChannel.ClearInput();
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription($"WriteItem : Unhandled exception {e.Message}"));
				OnCommunicationError?.Invoke(this, itemToWrite);
			    return false;
			}

			return true;
		}

		/// <summary>
		/// Performs driver initialization - all needed initialization for driver started from IOSystem.
		/// </summary>
		/// <param name="init_data"></param>
		public void InitDriver(IDriverInitializationData init_data)
		{
			m_VariablesPerRequest = m_DriverParameters.VariablesPerRequest;
			IsLogged = false;
		}

	    /// <summary>
		/// GUID of driver type.
		/// </summary>
		public static readonly Guid DriverGUID = new Guid("ADEFB3CA-5C3C-4A71-97E1-8877844AE876");
		public Guid DriverGuid => DriverGUID;

		/// <summary>
		/// Gets all items that are related as specified by relation parameter and to the item pointed in first parameter
		/// </summary>
		/// <param name="item"></param>
		/// <param name="relation"></param>
		/// <returns></returns>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			ArrayList result = new ArrayList();
			SSCPHWAddress baseHWaddress = item.CommVariable.CommunicationParameters as SSCPHWAddress;
			UpdaterItem[] relatedItems = new UpdaterItem[0];

			if (relation == ItemRelation.AddressCoupled)
			{
				if (IsLogged)
				{
					// While logged in, the related items are the ones from the last communication
					// group.
					relatedItems = new UpdaterItem[m_UpdaterItemGroup.Count];
					m_UpdaterItemGroup.CopyTo(relatedItems);
				}
				else
				{
					// The array is sized for every registered item, so slots past the items with
					// matching addresses stay null.
					relatedItems = new UpdaterItem[m_RegisteredItems.Count];

					for (int i = 0; i < m_RegisteredItems.Count; i++)
					{
						UpdaterItem currItem = m_RegisteredItems[i];
						// Items are related when they share the controller address byte.
						if ((currItem.CommVariable.CommunicationParameters as SSCPHWAddress).Address == baseHWaddress.Address)
						{
							result.Add(currItem);
						}
					}

					result.CopyTo(relatedItems);
				}
			}

			return relatedItems;
		}

		/// <summary>
		/// Method used to resolve channel compatibility
		/// </summary>
		/// <param name="channel_type_guid"></param>
		/// <returns></returns>
		public bool SupportsChannel(Guid channel_type_guid)
		{
			return channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE") ||
		           channel_type_guid == new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8");
		}

		/// <summary>
		/// Registers items to be updated by driver.
		/// </summary>
		/// <param name="items_list"></param>
		public void RegisterData(UpdaterItemsList items_list)
		{
			m_RegisteredItems = items_list;
		}

		/// <summary>
		/// Stops driver execution.
		/// providing implementation for a way to stop it.
		/// </summary>
		public void StopDriver()
		{
			// A logout is sent before the channel is closed. This assumes a channel has been
			// assigned.
			int len = m_SscpProtocolParser.CreateLogoutMessage(m_WriteBuffer, 0);
			m_ClientChannel.Write(m_WriteBuffer, 0, len);

			// close connection/port
			m_ClientChannel?.Close();
		}

		/// <summary>
		/// Communication error event is fired when there are communication error.
		/// this way, CommunicationMonitor client drives is notificied for connection issues.
		/// </summary>
		public event CommunicationErrorDelegate OnCommunicationError;

		/// <summary>
		/// This function is called when a variable is created
		/// In this function a set of CommunicationParameters are created for connecting the variable to a device.
		/// </summary>
		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
			{
				variable.CommunicationParameters = new SSCPHWAddress();
			}
		}

		/// <summary>
		/// AssociatedChannel.
		/// </summary>
		public IDataUpdateChannel AssociatedChannel
		{
			get => m_ClientChannel;
			set
			{
				// Only client channels are accepted, because the driver relies on ReadBlock,
				// ClearInput and the monitor event.
				if (!(value is IClientDataUpdateChannel))
				{
					throw new ArgumentException("SSCP driver: Channel must implement IClientDataUpdateChannel");
				}

				m_ClientChannel = value as IClientDataUpdateChannel;
			}
		}

		/// <summary>
		/// SpecialFunction.
		/// </summary>
		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
		{
			out_params = null;
		}

		/// <summary>
		/// Driver description.
		/// </summary>
		public string DriverDescription => "SSCP - Shark slave communication procol";

		/// <summary>
		/// DriverParameters.
		/// </summary>
		public IDriverParameters DriverParameters
		{
			get => m_DriverParameters;
			set => m_DriverParameters = value as SSCPDriverParameters;
		}

		/// <summary>
		/// LoadFromXML.
		/// </summary>
		public void LoadFromXML(XmlReader reader)
		{
			m_DriverParameters = new SSCPDriverParameters();

			// Each known element is parsed on its own. A value that fails to parse is skipped and
			// keeps the default from the new parameters object.
			while (Auxiliary.ReadAndMoveToContent(reader))
			{
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					switch (reader.LocalName)
					{
						case ("ResponseTimeout"):
							try
							{
								m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16(reader.ReadString());
							}
							catch
							{
							}

							break;

						case ("PauseBetweenRequests"):
							try
							{
								m_DriverParameters.PauseBetweenRequests = XmlConvert.ToUInt16(reader.ReadString());
							}
							catch
							{
							}

							break;

						case ("VariablesPerRequest"):
							try
							{
								m_DriverParameters.VariablesPerRequest = XmlConvert.ToUInt16(reader.ReadString());
							}
							catch
							{
							}

							break;
						case ("UserName"):
							try
							{
								m_DriverParameters.UserName = reader.ReadString();
							}
							catch
							{
							}

							break;
						case ("Password"):
							try
							{
								m_DriverParameters.Password = reader.ReadString();
							}
							catch
							{
							}

							break;
						case ("ProxyId"):
							try
							{
								m_DriverParameters.ProxyId = reader.ReadString();
							}
							catch
							{
							}

							break;
						case ("TcpTimeout"):
							try
							{
								m_DriverParameters.TcpTimeout = XmlConvert.ToInt32(reader.ReadString());
							}
							catch
							{
							}

							break;
					}
				}

				// Reading stops at the closing DriverParams element, leaving the reader there for
				// the caller.
				if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}
		}

		/// <summary>
		/// SaveToXML.
		/// </summary>
		public void SaveToXML(XmlWriter writer)
		{
			// Saving with no parameters writes the defaults.
			if (m_DriverParameters == null)
			{
				m_DriverParameters = new SSCPDriverParameters();
			}

			writer.WriteElementString("ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString());
			writer.WriteElementString("PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString());
			writer.WriteElementString("VariablesPerRequest", m_DriverParameters.VariablesPerRequest.ToString());
			writer.WriteElementString("UserName", m_DriverParameters.UserName);
			writer.WriteElementString("Password", m_DriverParameters.Password);
			writer.WriteElementString("ProxyId", m_DriverParameters.ProxyId);
			writer.WriteElementString("TcpTimeout", m_DriverParameters.TcpTimeout.ToString());
		}

		/// <summary>
		/// Loads driver specific parameters from xml for one item.
		/// </summary>
		/// <param name="variable">Variable being updated</param>
		/// <param name="comm_params_reader">xml parameters</param>
		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			SSCPHWAddress hw_address = new SSCPHWAddress();

			hw_address.LoadCommunicationParametersFromXML(comm_params_reader);

			variable.CommunicationParameters = hw_address;
		}

		private bool InitConnection()
		{
			try
			{
				if (!m_ClientChannel.Opened)
				{
					// A reopened channel has no session, so login state is reset before opening.
					IsLogged = false;
					m_ClientChannel.Open();

					// clear input not to catch data sent from attachment(telnet,md etc) earlier
					m_ClientChannel.ClearInput();
					if (m_ClientChannel.PortMonitorActive)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription($"UpdateItem: Channel reopened."));
					}
				}
			}
			catch (ClientDataUpdateChannelException e)
			{
				if (m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription($"UpdateItem: Channel open error. {e.Message}"));
				}

				return false;
			}

			return true;
		}

		private bool Login()
		{
			if (IsLogged)
			{
				return true;
			}

			// Login first tries protocol version 22. On NetMsgLostOrCorrupt it steps down one
			// version at a time to 1, and any other error, or that error at version 1, ends the
			// attempt.
			byte protocolVersion = 22;
			int msgLen;

			while (protocolVersion > 0)
			{
				try
				{
					msgLen = m_SscpProtocolParser.CreateLoginMessage(m_WriteBuffer, 0, m_DriverParameters.UserName,	m_DriverParameters.Password, m_DriverParameters.ProxyId, protocolVersion);
					m_ClientChannel.Write(m_WriteBuffer, 0, msgLen);

					if (ReceiveResponse() && m_SscpProtocolParser.ProcessLoginResponse(m_ReadBuffer, 0))
					{
						IsLogged = true;
					    return true;
					}

				    // A timeout or rejected login returns false without trying a lower version.
				    // Only the exception path retries.
				    return false;
				}
				catch (SscpErrorException ssspException)
				{
					if (ssspException.ErrorCode == ErrorCodes.NetMsgLostOrCorrupt && protocolVersion > 1)
					{
						protocolVersion--;
					}
					else
					{
						IsLogged = false;
						if (m_ClientChannel.PortMonitorActive)
						{
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("UpdateItem: Login failed " + ssspException.Message));
						}
                        return false;
                    }
				}
			}

			return false;
        }

        /// <summary>
        /// This receives SSCP command response on client side. Since it receives port or socket handle, it can be tcp, rs, direct serial connection,...
        /// </summary>
        /// <returns></returns>
        private bool ReceiveResponse()
		{
			// A response starts with the header bytes plus 4 more, and the last two of those hold
			// the big-endian payload length. With the 1-byte header, 5 bytes are read first and
			// the length sits at offsets 3 and 4.
			int headerLength = m_SscpProtocolParser.Header.Length + 4;

			int in_len = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, headerLength, TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));

			if (in_len == headerLength)
			{
				in_len = BEConverter.GetUint16FromBuffer(m_ReadBuffer, m_SscpProtocolParser.Header.Length + 2);

				// A zero-length payload is a complete response, and no second read is made.
				if (in_len == 0)
				{
					return true;
				}

				// The payload must fit behind the header in the read buffer. With a 2048-byte
				// buffer and a 5-byte prefix, anything above 2043 is refused and the input is
				// flushed, so the next read starts clean.
				if (in_len > m_ReadBuffer.Length - headerLength)
				{
					m_ClientChannel.ClearInput();
					if (m_ClientChannel.PortMonitorActive)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("ReceiveResponse: Response length exceeds buffer size"));
					}

					IsLogged = false;
					return false;
				}

				// The payload goes right after the header in m_ReadBuffer, so the parser always
				// sees one contiguous message starting at offset 0.
				int rcvDataLength = m_ClientChannel.ReadBlock(m_ReadBuffer, headerLength, in_len, TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));

				if (in_len == rcvDataLength)
				{
					return true;
				}
			}

			if (m_ClientChannel.PortMonitorActive)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("ReceiveResponse: Receive timeout"));
			}

			// Any incomplete or timed-out response clears the login flag, which forces a fresh
			// login on the next request.
			IsLogged = false;
		    return false;
        }

		/// <summary>
		/// This method receives data from remote host via SSCP file transfer channel.
		/// </summary>
		public bool ReceiveDataViaFileTransfer(string dataIdentification, Stream destinationStream, int offset)
		{
			int messageLength = m_SscpProtocolParser.CreateInitiateReceiveDataMessage(m_WriteBuffer, 0, dataIdentification);
			m_ClientChannel.Write(m_WriteBuffer, 0, messageLength);

			DataTransferProperties dataProperties = new DataTransferProperties();
			if (ReceiveResponse() && m_SscpProtocolParser.ProcessInitiateReceiveData(m_ReadBuffer, 0, out dataProperties))
			{
				uint chunkOffset = 0;
				bool lastChunk = false;

				//Positive offset: A position from the start of the file. A zero or positive value is from the first character of the file. Offset zero refers to the first character in the file.
				//Negative offset: A position from the end of the file. A -1 is the last character of the file, -2 is the next to the last character, and so on.
				if (offset > 0)
				{
					chunkOffset = (uint)offset;
				}
				else if ((offset < 0) && ((int)dataProperties.Size + offset - 1 > 0))
				{
					chunkOffset = (uint)(dataProperties.Size + offset - 1);
				}

				bool failure = false;

				do
				{
					// Each request asks for data at chunkOffset, and the parser advances that
					// offset and sets lastChunk from the reply.
					messageLength = m_SscpProtocolParser.CreateReceiveDataChunkMessage(m_WriteBuffer, 0, chunkOffset);
					m_ClientChannel.Write(m_WriteBuffer, 0, messageLength);

					if (ReceiveResponse())
					{
						if (!m_SscpProtocolParser.ProcessReceiveDataChunk(m_ReadBuffer, 0, ref chunkOffset, destinationStream, out lastChunk, ref dataProperties))
						{
							// continue jumps to the loop condition, so a chunk the parser rejects
							// ends the loop only if lastChunk was set.
							continue;
						}
					}
					else
					{
						failure = true;
					    break;
					}
				} while (!lastChunk);

			    if (failure)
			    {
			        throw new SscpErrorException(ErrorCodes.Unknown);
			    }

			    // The CRC computed over the received chunks must match the one announced when the
			    // transfer started.
			    if (dataProperties.CalculatedCrc != dataProperties.Crc)
				{
					throw new SscpErrorException(ErrorCodes.InvalidDataFormat, "Invalid CRC");
				}
			}

			// The method returns true when the initiate step fails, without reading any data.
			return true;
		}

		/// <summary>
		/// This method returns transfer mode of communication group. Group is returned through m_UpdaterItemGroup and m_SscpVariableGroupDefinition attributes.
		/// </summary>
		private ValueTransferFlags GetNextCommunicationGroup(UpdaterItem updaterItem)
		{
			m_UpdaterItemGroup.Clear();
			m_SscpVariableGroupDefinition.Clear();

			DateTime now = DateTime.UtcNow;

			SSCPHWAddress hwAddress = updaterItem.CommVariable.CommunicationParameters as SSCPHWAddress;
			ValueTransferFlags transferFlags = 0;

			bool hwAddressOffsetIsNonZero = hwAddress.Offset != 0;
			m_UpdaterItemGroup.Add(updaterItem);
			m_SscpVariableGroupDefinition.Add(hwAddress.GetVariableDefinition());

			// With 1 variable per request, the group holds only the item asked for.
			if (m_VariablesPerRequest > 1)
			{
			    int address = hwAddress.Address;
				// The scan goes round-robin over the registered items, starting after the position
				// where the last full group stopped. It ends after one full lap or when the group
				// is full. m_RegisteredItems must not be empty.
				int startIndex = m_LastRegisteredItemIndex;          

				do
				{
					startIndex++;
					startIndex %= m_RegisteredItems.Count;

					CommunicationVariable cVariable = m_RegisteredItems[startIndex].CommVariable;
					RuntimeValueAttributes attributes = cVariable.GetValueData(ValueSelection.Working);
					hwAddress = cVariable.CommunicationParameters as SSCPHWAddress;

					// Partners must share the controller address, differ from the requested item,
					// be due by their update period, and be past any penalty time.
					if ((address == hwAddress.Address) && (m_RegisteredItems[startIndex] != updaterItem) && ((attributes.Time + cVariable.UpdatePeriod) <= now) && (m_RegisteredItems[startIndex].PenaltyRestart < now))
					{
						m_UpdaterItemGroup.Add(m_RegisteredItems[startIndex]);
						m_SscpVariableGroupDefinition.Add(hwAddress.GetVariableDefinition());

						// The flag is taken from the last item added, not from all of them.
						hwAddressOffsetIsNonZero = hwAddress.Offset != 0;

						if (m_SscpVariableGroupDefinition.Count >= m_VariablesPerRequest)
						{
							// The scan position is saved only when a group fills up, so the next
							// call continues from there.
							m_LastRegisteredItemIndex = startIndex;
						    break;
						}
					}
				} while (startIndex != m_LastRegisteredItemIndex);
			}

            // A nonzero offset on the last item added selects TryToReadViaDirect for the whole
            // group.
            if (hwAddressOffsetIsNonZero)
            {
                // all variables located in one packet
                transferFlags |= ValueTransferFlags.TryToReadViaDirect;
            }

            return transferFlags;
		}

		/// <summary>
		/// This method sends data to remote host via SSCP file transfer channel.
		/// </summary>
		public bool SendDataViaFileTransfer(Stream sourceData, string dataIdentification, uint dataSize, DateTime timeStamp)
		{
			// The CRC is computed over the whole source before any chunk is sent, and it is sent
			// again in the finish message.
			ushort crc = ModbusCrc.CalculateCrcStream(sourceData);

			int messageLength = m_SscpProtocolParser.CreateInitiateSendDataMessage(m_WriteBuffer, 0, dataIdentification, new DataTransferProperties(dataSize, timeStamp, crc));

			m_ClientChannel.Write(m_WriteBuffer, 0, messageLength);

			if (ReceiveResponse() && m_SscpProtocolParser.ProcessInitiateSendData(m_ReadBuffer, 0))
			{
				uint chunkOffset = 0;
				bool lastChunk = false;

				// enable 3 attempt for sending one chunk of data
				var chunkSendAttempts = 3;

				// data transfer
				do
				{
					// The offset is saved because building a chunk message advances it by ref. A
					// retry after a timeout must resend the same chunk.
					uint tempChunkOffset = chunkOffset;
					bool chunkTransferred = false;

					//allow transfer of one chunk to be reexecuted in case of timeout
					for (int chunkSendAttempt = 0; chunkSendAttempt < chunkSendAttempts && !chunkTransferred; ++chunkSendAttempt)
					{
						try
						{
							messageLength = m_SscpProtocolParser.CreateSendDataChunkMessage(m_WriteBuffer, 0, sourceData, ref chunkOffset, out lastChunk);
							m_ClientChannel.Write(m_WriteBuffer, 0, messageLength);
							// A false ReceiveResponse does not mark the chunk done, so the loop
							// rewinds the offset and tries the same chunk again.
							if (ReceiveResponse())
							{
								m_SscpProtocolParser.ProcessSendDataChunk(m_ReadBuffer, 0, out _);
								chunkTransferred = true;
							}
							else
							{
								chunkOffset = tempChunkOffset;
							}
						}
						catch (SscpErrorException errex)
						{
                            // Only timeouts are retried, up to 3 times per chunk. Any other
                            // protocol error ends the transfer.
                            if(errex.ErrorCode != ErrorCodes.Timeout)
							    throw errex;

							chunkOffset = tempChunkOffset;
						}
					}

					if (!chunkTransferred)
						throw new SscpErrorException(ErrorCodes.Timeout);
				} while (!lastChunk);

				// finish transfer, send crc calculated offline
				messageLength = m_SscpProtocolParser.CreateFinishSendDataMessage(m_WriteBuffer, 0, crc);
				m_ClientChannel.Write(m_WriteBuffer, 0, messageLength);

				if (ReceiveResponse())
				{
					// The finish reply is processed only when a response arrives, and the method
					// returns true either way.
					m_SscpProtocolParser.ProcessFinishSendData(m_ReadBuffer, 0);
				}
			}

			return true;
		}

		/// <summary>
		/// This method updates m_UpdaterItemGroup list.
		/// </summary>
		private void UpdateValues(List<RawHiLoValue> sscpValues)
		{
			for (int i = 0; i < sscpValues.Count; i++)
			{
				// Values are matched to group items by position, so the decode order must follow
				// the order of the request definitions.
				SSCPHWAddress hwAddress = m_UpdaterItemGroup[i].CommVariable.CommunicationParameters as SSCPHWAddress;

				object dataValue = SSCPHelpers.ParseValue(sscpValues[i].Data, hwAddress.ElementaryType);
				// FixBitValue is applied to read values, while the clock value is stored without
				// transformation.
				m_UpdaterItemGroup[i].CommVariable.SetValue(ValueSelection.Working, dataValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.FixBitValue);
			}
		}

		/// <summary>
		/// Cancelling asynchronous operations is not supported by this driver.
		/// </summary>
		public void CancelAllAsyncOperations()
		{
		}

		/// <summary>
		/// SSCP driver supports async operations
		/// </summary>
		public bool SupportsAsync => true;

		private async Task LoginAsync()
		{
			// This follows the same descending-version login as Login(), but errors are thrown to
			// the caller. A successful login also rebuilds the read groups from the registered
			// items.
			byte protocolVersion = 22;
			int msgLen;

			while (protocolVersion > 0)
			{
				try
				{
					msgLen = m_SscpProtocolParser.CreateLoginMessage(m_WriteBuffer, 0, m_DriverParameters.UserName,	m_DriverParameters.Password, m_DriverParameters.ProxyId, protocolVersion);

					await m_ClientChannel.WriteAsync(m_WriteBuffer, 0, msgLen);
					await ReceiveResponseAsync();

					if (m_SscpProtocolParser.ProcessLoginResponse(m_ReadBuffer, 0))
					{
						IsLogged = true;

						// set communication group parameters
						PrepareCommunicationGroups();
						break;
					}

					throw new SscpErrorException(ErrorCodes.Unknown);
				}
				catch (SscpErrorException sscpException)
				{
					if (sscpException.ErrorCode == ErrorCodes.NetMsgLostOrCorrupt && protocolVersion > 1)
					{
						--protocolVersion;
					}
					else
					{
						throw sscpException;
					}
				}
			}
		}

		/// <summary>
		/// This receives SSCP command response on client side. Since it receives port or socket handle, it can be tcp, rs, direct serial connection,...
		/// </summary>
		/// <returns></returns>
		private async Task ReceiveResponseAsync()
		{
			int headerLength = m_SscpProtocolParser.Header.Length + 4;

			int readLength = await m_ClientChannel.ReadBlockAsync(m_ReadBuffer, 0, headerLength);

			if (readLength == headerLength)
			{
				readLength = BEConverter.GetUint16FromBuffer(m_ReadBuffer, m_SscpProtocolParser.Header.Length + 2);

				if (readLength > m_ReadBuffer.Length - headerLength)
				{
					throw new SscpErrorException(ErrorCodes.InvalidDataFormat, "Response length exceeds buffer size");
				}

				// A zero-length payload finishes with only the header read.
				if (readLength > 0)
				{
					int receivedDataLength = await m_ClientChannel.ReadBlockAsync(m_ReadBuffer, headerLength, readLength);

					if (readLength != receivedDataLength)
					{
						// A short payload read is raised as a socket error, which the general
						// catch in the callers handles by closing the channel.
						throw new SocketException(10060);
					}
				}
			}
			else
			{
				throw new SocketException(10060);
			}
		}

		/// <summary>
		/// Adjusts the item value. Item value is updated over driver.
		/// This method runs asynchronously.
		/// </summary>
		public async Task UpdateItemAsync(UpdaterItem itemToUpdate)
		{
			try
			{
				SSCPHWAddress hwAddress = itemToUpdate.CommVariable.CommunicationParameters as SSCPHWAddress;
				m_SscpHeader[0] = (byte) hwAddress.Address;

				// Like InitConnection, a closed channel means a new session, so login is forced.
				if (!m_ClientChannel.Opened)
				{
					IsLogged = false;
					await m_ClientChannel.OpenAsync();
				}

				if (!IsLogged)
				{
					await LoginAsync();
				}

				// special care - time variable
				if (hwAddress.TimeIsSystemRtc)
				{
					int messageLength = m_SscpProtocolParser.CreateTimeSetupMessage(m_WriteBuffer, 0, null);

					await m_ClientChannel.WriteAsync(m_WriteBuffer, 0, messageLength);
					await ReceiveResponseAsync();

					m_SscpProtocolParser.ProcessTimeSetupMessage(m_ReadBuffer, 0, out DateTime time);

					itemToUpdate.CommVariable.SetValue(ValueSelection.Working, time,	RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
				}
				else
				{
					RuntimeValueAttributes attributes;
					var value = itemToUpdate.CommVariable.GetValue(ValueSelection.Working, out attributes, ValueTransformation.None);
					itemToUpdate.CommVariable.SetValue(ValueSelection.Working, value, attributes, ValueTransformation.None);

					// go to next group for communication
					m_CurrentGroupIndex = (m_CurrentGroupIndex + 1)	% m_PreallocatedGroups.Count;
					SSCPVariableGroup currentVariableGroup = m_PreallocatedGroups[m_CurrentGroupIndex];


					bool isGroupErrorSolved = false;
					IEnumerable<RawHiLoValue> readBuffers = null;
					DateTime microControllerTime;
					do
					{
						// get related variables definition for current transfer flags
						List<VariableDefinition> definitions = currentVariableGroup.GetVardefinition();

						// An empty definition list returns at once, skipping the pause between
						// requests.
						if (definitions.Count == 0) return;

						int messageLength = m_SscpProtocolParser.CreateReadVariablesDirectlyMessage(m_WriteBuffer, 0, currentVariableGroup.TransferFlags, 0,	definitions);

						await m_ClientChannel.WriteAsync(m_WriteBuffer, 0, messageLength);
						await ReceiveResponseAsync();

						try
						{
							m_SscpProtocolParser.ProcessReadVariablesDirectly(m_ReadBuffer, 0, currentVariableGroup.TransferFlags, definitions,	out microControllerTime, out readBuffers);
						}
						catch (SscpNoSuchVariable noSuchVariableException)
						{
							// The group records which variables the controller reported missing.
							// The loop then rebuilds the definitions and repeats until the group
							// reports the error solved.
							currentVariableGroup.ErrorMask = noSuchVariableException.VariableMask;
						}
						catch (SscpErrorException sscpException)
						{
							if (sscpException.ErrorCode != ErrorCodes.NoDirectRamAccess)
							{
								throw sscpException;
							}

							// NoDirectRamAccess leaves the loop and switches to the file transfer
							// read below.
							isGroupErrorSolved = true;
						}

						if (currentVariableGroup.NoSuchVariableErrorSolved()) break;
						if (isGroupErrorSolved) break;

					} while (true);

					if (isGroupErrorSolved)
					{
						using (MemoryStream stream = new MemoryStream())
						{
							await ReceiveDataViaFileTransferAsync("/var/direct", stream, 0);
							m_SscpProtocolParser.RetrieveData(stream.ToArray(), 0, currentVariableGroup.GetVardefinition(),	currentVariableGroup.TransferFlags, out microControllerTime, out readBuffers);
						}
					}

					currentVariableGroup.UpdateValues(new List<RawHiLoValue>(readBuffers));
				}

				await m_Sleeper.Sleep((int)m_DriverParameters.PauseBetweenRequests);
			}
			catch (SscpErrorException sscpException)
			{
				if (sscpException.ErrorCode == ErrorCodes.UserNotLogged)
				{
					IsLogged = false;
				}

				// The channel is closed after a protocol error, so the next call reopens it and
				// logs in again.
				m_ClientChannel.Close();
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription($"UpdateItemAsync error: {sscpException.Message}"));
                }
				OnCommunicationError?.Invoke(this, itemToUpdate);
				// Every registered item is marked Bad and ErrorComm, not just the one that was
				// requested.
				SetCommErrors();
			}
			catch (Exception e)
			{
				IsLogged = false;
				m_ClientChannel.Close();
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription($"UpdateItemAsync error: ConnectionClosed. {e.Message}"));

                SetCommErrors();
			}
		}

        private void SetCommErrors()
        {
            // Each item keeps its value, only its quality changes, and an error event fires for
            // each item.
            foreach (UpdaterItem item in m_RegisteredItems)
            {
                RuntimeValueAttributes attributes;
                attributes = item.CommVariable.GetValueData(ValueSelection.Working);
                attributes.Quality = ValueQuality.Bad | ValueQuality.ErrorComm;
                item.CommVariable.SetValueData(ValueSelection.Working, attributes);

                OnCommunicationError?.Invoke(this, item);
            }
        }

		/// <summary>
		/// Writes the value of item to the communication driver. Output values are written to driver device.
		/// This method runs asynchronously.
		/// </summary>
		public async Task<bool> WriteItemAsync(UpdaterItem itemToWrite)
		{
			try
			{
				SSCPHWAddress hwAddress = itemToWrite.CommVariable.CommunicationParameters as SSCPHWAddress;
				m_SscpHeader[0] = (byte) hwAddress.Address;

				if (!m_ClientChannel.Opened)
				{
					IsLogged = false;
					await m_ClientChannel.OpenAsync();
				}

				if (!IsLogged)
				{
					await LoginAsync();
				}

				object valueToWrite = itemToWrite.CommVariable.GetValue(ValueSelection.Login, out var _, ValueTransformation.ToDriverData);

				if (hwAddress.TimeIsSystemRtc)
				{
					int messageLength = m_SscpProtocolParser.CreateTimeSetupMessage(m_WriteBuffer, 0, (DateTime)valueToWrite);

					await m_ClientChannel.WriteAsync(m_WriteBuffer, 0, messageLength);
					await ReceiveResponseAsync();

				    if (!m_SscpProtocolParser.ProcessTimeSetupMessage(m_ReadBuffer, 0, out _))
				        throw new SscpErrorException(ErrorCodes.Unknown);
				}
				else
				{
					if (itemToWrite.CommVariable.UnderlyingType != typeof(TPGValue))
					{
						SSCPHelpers.GetRawDataFromAlvotixValue(m_ElementaryTypeDataBuffer, 0, valueToWrite, hwAddress.ElementaryType);
					}

					var valueToWriteSScp = new RawHiLoValue(hwAddress.GetVariableDefinition(), CreateBufferForValue(m_ElementaryTypeDataBuffer, (int)hwAddress.Length));

					int messageLength = 0;
					bool tryBigMessage = false;
					try
					{
						messageLength = m_SscpProtocolParser.CreateWriteVariablesDirectlyMessage(m_WriteBuffer, 0, ValueTransferFlags.AuthorizeChange, 0,	new [] { valueToWriteSScp });
					}
					catch (SscpErrorException sscpEx)
					{
						if (sscpEx.ErrorCode == ErrorCodes.MessageTooBig)
						{
							tryBigMessage = true;
						}
						else
						{
							throw sscpEx;
						}
					}

					if (tryBigMessage)
					{
						using (MemoryStream tempStream = new MemoryStream(m_ElementaryTypeDataBuffer, 0, (int)hwAddress.Length))
						{
							await SendDataViaFileTransferAsync(tempStream, "/var/direct", hwAddress.Length, DateTime.Now);
						}

						messageLength = m_SscpProtocolParser.CreateWriteVariablesDirectlyMessage(m_WriteBuffer, 0, ValueTransferFlags.AuthorizeChange | ValueTransferFlags.TryToWriteViaDirect, 0, new [] { valueToWriteSScp });
					}

					await m_ClientChannel.WriteAsync(m_WriteBuffer, 0, messageLength);
					await ReceiveResponseAsync();

					m_SscpProtocolParser.ProcessWriteVariablesDirectly(m_ReadBuffer, 0);
				}

				return true;
			}
			catch (SscpErrorException sscpException)
			{
				if (sscpException.ErrorCode == ErrorCodes.UserNotLogged)
				{
					IsLogged = false;
				}

				if (m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription($"WriteItemAsync error: SSCP error:{sscpException.Message}"));
				}

				SetCommErrors();
                return false;
            }
			catch (Exception e)
			{
                IsLogged = false;
                m_ClientChannel.Close();
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription($"WriteItemAsync error: ConnectionClosed. {e.Message}"));

                SetCommErrors();
                return false;
            }
        }

		/// <summary>
		/// This method receives data from remote host via SSCP file transfer channel.
		/// This method runs asynchronously.
		/// </summary>
		private async Task ReceiveDataViaFileTransferAsync(string dataIdentification, Stream destinationStream, int offset)
		{
			int messageLength = m_SscpProtocolParser.CreateInitiateReceiveDataMessage(m_WriteBuffer, 0, dataIdentification);
			await m_ClientChannel.WriteAsync(m_WriteBuffer, 0, messageLength);

			await ReceiveResponseAsync();

			m_SscpProtocolParser.ProcessInitiateReceiveData(m_ReadBuffer, 0, out DataTransferProperties dataProperties);

			// Unlike the sync version, a failed initiate step throws instead of returning.
			var chunkOffset = 0u;
			bool lastChunk = false;
			bool failure = false;

			//Positive offset: A position from the start of the file. A zero or positive value is from the first character of the file. Offset zero refers to the first character in the file.
			//Negative offset: A position from the end of the file. A -1 is the last character of the file, -2 is the next to the last character, and so on.
			if (offset > 0)
			{
				chunkOffset = (uint)offset;
			}
			else if ((offset < 0) && ((int)dataProperties.Size + offset - 1 > 0))
			{
				chunkOffset = (uint)(dataProperties.Size + offset - 1);
			}

			do
			{
				messageLength = m_SscpProtocolParser.CreateReceiveDataChunkMessage(m_WriteBuffer, 0, chunkOffset);
				await m_ClientChannel.WriteAsync(m_WriteBuffer, 0, messageLength);
				try
				{
					await ReceiveResponseAsync();

					m_SscpProtocolParser.ProcessReceiveDataChunk(m_ReadBuffer,	0, ref chunkOffset,	destinationStream, out lastChunk, ref dataProperties);
				}
				catch (SscpErrorException sscpEx)
				{
					// A timeout stops the chunk loop and is reported as Unknown. Other protocol
					// errors pass through unchanged.
					if (sscpEx.ErrorCode != ErrorCodes.Timeout)
						throw sscpEx;

					failure = true;
				}
			} while (!lastChunk && !failure);

			if (failure)
			{
				throw new SscpErrorException(ErrorCodes.Unknown);
			}

			if (dataProperties.CalculatedCrc != dataProperties.Crc)
			{
				throw new SscpErrorException(ErrorCodes.InvalidDataFormat, "Invalid CRC");
			}
		}

		/// <summary>
		/// This method sends data to remote host via SSCP file transfer channel.
		/// This method runs asynchronously.
		/// </summary>
		private async Task SendDataViaFileTransferAsync(Stream sourceData, string dataIdentification, uint dataSize, DateTime timeStamp)
		{
			ushort crc = ModbusCrc.CalculateCrcStream(sourceData);
			int messageLength = m_SscpProtocolParser.CreateInitiateSendDataMessage(m_WriteBuffer, 0, dataIdentification, new DataTransferProperties(dataSize, timeStamp, crc));
			await m_ClientChannel.WriteAsync(m_WriteBuffer, 0, messageLength);

			await ReceiveResponseAsync();

			m_SscpProtocolParser.ProcessInitiateSendData(m_ReadBuffer, 0);
			var chunkOffset = 0u;
			bool lastChunk = false;

			// enable 3 attempt for sending one chunk of data
			var chunkSendAttempts = 3;

			// data transfer
			do
			{
				var tempChunkOffset = chunkOffset;
				bool chunkTransferred = false;

				//allow transfer of one chunk to be reexecuted in case of timeout
				for (int chunkSendAttempt = 0; chunkSendAttempt < chunkSendAttempts && !chunkTransferred; ++chunkSendAttempt)
				{
					try
					{
						messageLength = m_SscpProtocolParser.CreateSendDataChunkMessage(m_WriteBuffer, 0, sourceData, ref chunkOffset, out lastChunk);

						await m_ClientChannel.WriteAsync(m_WriteBuffer, 0, messageLength);

						await ReceiveResponseAsync();

						m_SscpProtocolParser.ProcessSendDataChunk(m_ReadBuffer, 0, out _);

						chunkTransferred = true;
					}
					catch (SscpErrorException sscpEx)
					{
						if (sscpEx.ErrorCode != ErrorCodes.Timeout)
							throw sscpEx;

						// The chunk offset is rewound to the saved value so a retried chunk
						// resends the same data.
						chunkOffset = tempChunkOffset;
					}
				}

				if (!chunkTransferred)
					throw new SscpErrorException(ErrorCodes.Timeout);
			} while (!lastChunk);

			// finish transfer, send crc calculated offline
			messageLength = m_SscpProtocolParser.CreateFinishSendDataMessage(m_WriteBuffer, 0, crc);

			await m_ClientChannel.WriteAsync(m_WriteBuffer, 0, messageLength);

			await ReceiveResponseAsync();

			m_SscpProtocolParser.ProcessFinishSendData(m_ReadBuffer, 0);
		}

		#endregion

		public IDriverParameters CreateDriverParameters()
		{
			return new SSCPDriverParameters();
		}

		public string DefaultName => "sscpDriver";
		public Guid TypeId => DriverGUID;

		/// <summary>
		/// Missing attributes fall back to the defaults given here, for example 1 variable per
		/// request, a 100 ms response timeout and a 20000 TCP timeout.
		/// </summary>
		public void ReadFrom(IReader reader)
		{
			m_DriverParameters.UserName = reader.ReadValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "userName", "admin");
			m_DriverParameters.Password = reader.ReadValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "password", "rw");
			m_DriverParameters.VariablesPerRequest = reader.ReadValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "variablesPerRequest", 1);
			m_DriverParameters.ResponseTimeout = reader.ReadValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "responseTimeout", (ushort)100);
			m_DriverParameters.PauseBetweenRequests = reader.ReadValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "pauseBetweenRequests", (ushort)0);
			m_DriverParameters.ProxyId = reader.ReadValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "proxyId", string.Empty);
			m_DriverParameters.SlaveId = reader.ReadValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "slaveId", (byte)1);
			m_DriverParameters.RouterMode = reader.ReadValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "routerMode", false);
			m_DriverParameters.TcpTimeout = reader.ReadValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "tcpTimeout", 20000);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "userName", m_DriverParameters.UserName);
			writer.WriteValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "password", m_DriverParameters.Password);
			writer.WriteValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "variablesPerRequest", m_DriverParameters.VariablesPerRequest);
			writer.WriteValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "pauseBetweenRequests", m_DriverParameters.PauseBetweenRequests);
			writer.WriteValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "responseTimeout", m_DriverParameters.ResponseTimeout);
			writer.WriteValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "proxyId", m_DriverParameters.ProxyId);
			writer.WriteValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "slaveId", m_DriverParameters.SlaveId);
			writer.WriteValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "routerMode", m_DriverParameters.RouterMode);
			writer.WriteValueAsAttribute(TcpClientUpdateChannel.AlvoTixXmlNamespace, "tcpTimeout", m_DriverParameters.TcpTimeout);
		}

		private void PrepareCommunicationGroups()
		{
			// Variables with a nonzero offset go to TryToReadViaDirect groups and the rest to
			// plain groups. Clock items are never grouped.
			var flaggedCommnicationGroup = new SSCPVariableGroup(ValueTransferFlags.TryToReadViaDirect);
			var directCommnicationGroup = new SSCPVariableGroup(ValueTransferFlags.None);

			m_PreallocatedGroups.Clear();

			for (var i = 0; i < m_RegisteredItems.Count; i++)
			{
				var hw = m_RegisteredItems[i].CommVariable.CommunicationParameters as SSCPHWAddress;

				if (!hw.TimeIsSystemRtc)
				{
					// /var/mps variables are marked for being transferred in multiple related transfers (flags) or single direct transfer
					if (hw.Offset != 0)
					{
						CheckGroupLimits(ref flaggedCommnicationGroup, hw, ValueTransferFlags.TryToReadViaDirect, m_RegisteredItems[i]);
					}
					else
					{
						CheckGroupLimits(ref directCommnicationGroup, hw, ValueTransferFlags.None, m_RegisteredItems[i]);
					}
				}
			}

			// The last partly filled group of each kind is kept only if it has items.
			if(flaggedCommnicationGroup.UpdaterItems.Count != 0) m_PreallocatedGroups.Add(flaggedCommnicationGroup);
			if(directCommnicationGroup.UpdaterItems.Count != 0) m_PreallocatedGroups.Add(directCommnicationGroup);
		}

		/// <summary>
		/// Check if variable can be added inside currentVariableGroup and also check if all variables can be read w/ one message.
		/// If variableGroup with transferFlags doesn't exist, new one is created.
		/// If hardware is changed, group is saved and new one is created.
		/// </summary>
		/// <param name="variableGroup">target variableGroup</param>
		/// <param name="hwAddress">hwAddress containing slave id and hw access type</param>
		/// <param name="transferFlags">value transfer flags</param>
		/// <param name="updaterItem">updaterItem context</param>
		private void CheckGroupLimits(ref SSCPVariableGroup variableGroup, SSCPHWAddress hwAddress, ValueTransferFlags transferFlags, UpdaterItem updaterItem)
		{
			// check max read count and max read size for direct variables after adding provided variable into group
			if (variableGroup.TotalLength + hwAddress.Length < GetMaximalVariablesSizeForDirect()
				&& variableGroup.UpdaterItems.Count < GetMaximalVariablesCountForDirect(transferFlags))
			{
				variableGroup.TotalLength += hwAddress.Length;
				variableGroup.UpdaterItems.Add(updaterItem);
			}
			else
			{
				// search already prepared group within same transferFlags if exists
				for (int i = 0; i < m_PreallocatedGroups.Count; i++)
				{
					// Before a new group is started, earlier saved groups with the same flags are
					// tried for free space.
					if (m_PreallocatedGroups[i].TotalLength + hwAddress.Length < GetMaximalVariablesSizeForDirect()
						&& m_PreallocatedGroups[i].UpdaterItems.Count < GetMaximalVariablesCountForDirect(transferFlags)
						&& m_PreallocatedGroups[i].TransferFlags == transferFlags)
					{
						m_PreallocatedGroups[i].TotalLength += hwAddress.Length;
						m_PreallocatedGroups[i].UpdaterItems.Add(updaterItem);
						return;
					}
				}

				// all variable groups with same transferFlags are full, create new group, keep the old one
				// skip saving empty groups
				if (variableGroup.TotalLength != 0)
				{
					m_PreallocatedGroups.Add(variableGroup);
					variableGroup = new SSCPVariableGroup(transferFlags);
				}

                variableGroup.TotalLength += hwAddress.Length;
                variableGroup.UpdaterItems.Add(updaterItem);
			}
		}

		/// <summary>
		/// Calculates maximal size used for variables in direct read
		/// </summary>
		/// <returns>Size in bytes</returns>
		public int GetMaximalVariablesSizeForDirect()
		{
			// 20 bytes of the server data size are kept back from the payload space for variables.
			return m_SscpProtocolParser.MaxServerDataSize - 20;
		}

		/// <summary>
		/// Calculates maximal number of variables in direct read
		/// </summary>
		/// <returns>Number of variables</returns>
		public int GetMaximalVariablesCountForDirect(ValueTransferFlags flags)
		{
			int maxVariables = 0;

			if ((flags & ValueTransferFlags.TryToReadViaDirect) == ValueTransferFlags.TryToReadViaDirect)
			{
				// Each flagged variable takes 12 bytes of the request. If MaxServerDataSize were
				// 1000, that gives 980 / 12 = 81, which is capped to 64.
				maxVariables = (m_SscpProtocolParser.MaxServerDataSize - 20) / 12; // all 12 (addr 4, size 4, crc 4) bytes
			}
			else
			{
				// Each plain variable takes 4 bytes. If MaxServerDataSize were 1000, that gives
				// 980 / 4 = 245, which is also capped to 64.
				maxVariables = (m_SscpProtocolParser.MaxServerDataSize - 20) / 4; // and 4 (addr 4, size 0) bytes
			}

			return Math.Min(64, maxVariables);
		}
	}
}
