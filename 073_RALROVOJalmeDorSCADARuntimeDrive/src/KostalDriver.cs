/*
 * Polls devices identified by a one-byte address over a client data-update channel and writes the
 * decoded values into their communication variables, one request per UpdateItem call. UpdateItem
 * builds a 9-byte request with BuildRequestTelegram, sleeps the configured pause, sends it and
 * reads a reply of the length that telegram type is expected to return. HandleCommunicationErrors
 * then checks that reply's length and its chain of link bytes, and ParseResponse uses
 * CheckCommParams and ParseValue to decode fields at each item's configured offset. The request
 * and reply buffers and the last error kind are instance state shared by these steps, and
 * GetRelatedItems reads that error kind to decide which items a reported failure covers. Driver
 * timing parameters round-trip through SaveToXML and LoadFromXML, and writing values is not
 * supported.
 */
using System;
using System.Diagnostics;
using System.Threading;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;

using System.Text;
using System.Resources;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Threading;
using System.Runtime.CompilerServices;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Kostal
{
      /// <summary>
      /// Class properly intended for <c>RC</c> <see cref="Driver"/>.
      /// </summary> 
      public class KostalDriver : IClientUpdatesDriver
      {
          /// <summary>
          /// Nothing to cancel, because every async member here finishes its work before returning.
          /// </summary>
          public void CancelAllAsyncOperations() { }
          public bool SupportsAsync => false;
          /// <summary>
          /// Runs the blocking UpdateItem on the caller's thread and then hands back an already
          /// completed task.
          /// </summary>
          public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
          /// <summary>
          /// The completed task carries WriteItem's result, which is always false.
          /// </summary>
          public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
          public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new KostalDriverParameters();
          public string DefaultName => "kostalDriver";
          /// <summary>
          /// Adapts the legacy XML persistence to the serializer; the actual parsing is done by
          /// LoadFromXML.
          /// </summary>
          public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
          public System.Guid TypeId => DriverGUID;
          /// <summary>
          /// Adapts the legacy XML persistence to the serializer; the actual output is produced by
          /// SaveToXML.
          /// </summary>
          public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
            /// <summary>
            /// Timing settings used by every request: PauseBetweenRequests is the number of
            /// milliseconds slept before sending and ResponseTimeout the milliseconds allowed for
            /// the reply. Replaced wholesale by LoadFromXML, and set to null by the
            /// DriverParameters setter when it is given another parameter type.
            /// </summary>
            private KostalDriverParameters m_DriverParameters = null;
            /// <summary>
            /// Client channel.
            /// </summary>
            private IClientDataUpdateChannel m_ClientChannel = null;
            /// <summary>
            /// List of items registered by <c>DU Server</c>.
            /// </summary>
            private UpdaterItemsList m_RegisteredItems = null;
            /// <summary>
            /// Deifnes of communication error.
            /// </summary>
            private CommunicationErrorKind m_CommunicationErrorKind;

            /// <summary>
            /// Request and reply buffers reused by every call. 300 bytes exceeds both the 9-byte
            /// request and the longest expected reply of 74 bytes. After HandleCommunicationErrors
            /// succeeds, the link bytes in m_ReadBuffer have been zeroed, so ParseValue reads the
            /// restored reply, and the data stays readable only until the next UpdateItem call
            /// overwrites it.
            /// </summary>
            public byte[] m_ReadBuffer = new byte[300];
            public byte[] m_WriteBuffer = new byte[300];


            public KostalDriver()
            {
                  // Default parameters exist from construction, so SaveToXML and UpdateItem have
                  // values even if LoadFromXML is never called.
                  m_DriverParameters = new KostalDriverParameters();
            }

            /// <summary>
            /// Updates items.
            /// </summary>
            /// <param name="itemToUpdate">Item to update.</param>
            public void UpdateItem(UpdaterItem itemToUpdate)
            {
                  // The outer try turns any failure during the request, including exceptions
                  // thrown while ParseValue converts text, into a LinkLayerError report for this
                  // item.
                  try
                  {
                        try
                        {
                              // A channel found closed is reopened before each request, and the
                              // reopening is announced on the channel's data transmission event.
                              if (!m_ClientChannel.Opened)
                              {
                                    m_ClientChannel.Open();
                                    m_ClientChannel.LaunchDataTransmissionEvent
                                          (new TransmittedDataDescription(
                                          String.Format("UpdateItem: Channel reopened.")));
                              }
                        }
                        catch (ClientDataUpdateChannelException ex)
                        {
                              m_ClientChannel.LaunchDataTransmissionEvent
                                    (new TransmittedDataDescription(
                                    String.Format("UpdateItem: Channel open error. {0}", ex.Message)));
                              // A failed open is only announced; the item keeps its old value and
                              // OnCommunicationError is not raised for it.
                              return;
                        }
                        // ***** Create HwAddr
                        KostalHWAddress hw_addr_toUpdate = itemToUpdate.CommVariable.CommunicationParameters as KostalHWAddress;

                        // Fills m_WriteBuffer and returns the exact reply length the telegram type
                        // must produce, for example 74 bytes for BasicMetering or 12 for
                        // TotalEnergy.
                        int responseLength = BuildRequestTelegram(hw_addr_toUpdate.TelegramType, hw_addr_toUpdate.ValueKind, hw_addr_toUpdate.Address);

                        // ***** Send request

                        System.Threading.Thread.Sleep((int)m_DriverParameters.PauseBetweenRequests);

                        // Sends exactly the nine bytes BuildRequestTelegram wrote into indices 0
                        // to 8.
                        m_ClientChannel.Write(m_WriteBuffer, 0, 9);

                        // Returns how many bytes actually arrived within the timeout;
                        // HandleCommunicationErrors treats 0 as a receive timeout and any other
                        // mismatch with responseLength as a bad length.
                        int length = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, responseLength, TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));

                        // HandleCommunicationErrors must run before ParseResponse, because it
                        // validates the reply and zeroes the link bytes inside m_ReadBuffer that
                        // ParseValue then reads as data.
                        if ((hw_addr_toUpdate != null) && HandleCommunicationErrors(itemToUpdate, length, responseLength))
                        {
                              ParseResponse(itemToUpdate, length);
                        }

                  }
                  catch (Exception e)
                  {

                        // Reports the exception text on the channel's data transmission event
                        // before raising the error event.
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                              String.Format("UpdateItem : Unhadled exception {0}", e.Message)));
                        if (OnCommunicationError != null)
                        {
                              // The error kind is stored before the event is raised, so a
                              // GetRelatedItems call made while handling it returns every
                              // registered item sharing this item's address.
                              m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
                              OnCommunicationError(this, itemToUpdate);
                        }
                  }
            }

            /// <summary>
            /// Writes value to items.
            /// </summary>
            /// <param name="itemToWrite">Item to write.</param>
            /// <returns>Always false, writing is not supported.</returns>
            public bool WriteItem(UpdaterItem itemToWrite)
            {
                  // No request telegram for writing exists here, so every write request is
                  // declined.
                  return false;
            }

            /// <summary>
            /// Initialize driver before communication. 
            /// </summary>
            /// <param name="init_data"><c>IDriverInitializationData</c> derived data.</param>
            public void InitDriver(IDriverInitializationData init_data)
            {
                  // Checks that port is open and
                  // port parameters are good.
                  try
                  {
                        // Opens the channel once at start-up; init_data is not read. A failure
                        // raises OnCommunicationError with a null item, because no item is
                        // involved yet.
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

            /// <summary>
            /// When it is required driver returns value foe special functions. Void in this driver.
            /// </summary>
            /// <param name="in_params">Not used.</param>
            /// <param name="out_params">Not used.</param>
            public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
            {
                  // This driver offers no special functions, so callers always receive null.
                  out_params = null;
            }


            /// <summary>
            /// GUID of driver
            /// </summary>
            public Guid DriverGuid
            {
                  // Returns the same value as DriverGUID and TypeId.
                  get { return DriverGUID; }
            }

            /// <summary>
            /// GUID of driver
            /// </summary>
            public static readonly System.Guid DriverGUID = new Guid("211e34c1-f3e3-45c1-a923-64a460a0a042");


            /// <summary>
            /// Finds related items in <see cref="ItemRelation"/>
            /// </summary>
            /// <param name="item">An item.</param>
            /// <param name="relation">Required relation.</param>
            /// <returns></returns>
            public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
            {
                  // Collects the result before it is copied into a typed array.
                  ArrayList al = new ArrayList();

                  // After a link error, the ItemsInTransaction relation returns every registered
                  // item whose address byte equals the failed item's, the failed item itself
                  // included when it is registered, since all of them are polled from the same
                  // address.
                  if (m_CommunicationErrorKind == CommunicationErrorKind.LinkLayerError)
                  {
                        KostalHWAddress kostalhwaddr_toMatch = item.CommVariable.CommunicationParameters as KostalHWAddress;

                        switch (relation)
                        {
                              case ItemRelation.ItemsInTransaction:
                                    // Traverses list of registered items and performs all of them.
                                    for (int i = 0; i < m_RegisteredItems.Count; i++)
                                    {
                                          UpdaterItem curr_item = m_RegisteredItems[i];
                                          KostalHWAddress curr_item_kostalhwaddr = curr_item.CommVariable.CommunicationParameters as KostalHWAddress;

                                          // Checks that this item is share same HW address.
                                          if (curr_item_kostalhwaddr.Address == kostalhwaddr_toMatch.Address)
                                                al.Add(curr_item); // Yes, it is related.
                                    }
                                    break;

                              default: break;
                        }
                  }

                  // After a value encoding error only the failed item is returned; any other error
                  // kind, or a link error with another relation, yields an empty array.
                  if (m_CommunicationErrorKind == CommunicationErrorKind.UnexpectedValueEncodingError)
                        al.Add(item);

                  // Packs all the items and returns them.
                  UpdaterItem[] related_items = new UpdaterItem[al.Count];
                  // ArrayList holds untyped objects, so its contents are copied into the
                  // UpdaterItem array the interface expects.
                  al.CopyTo(related_items);

                  return related_items;
            }

            /// <summary>
            /// Determines whether driver supports channel of given type GUID.
            /// </summary>
            /// <param name="channel_type_guid">Channel type GUID.</param>
            /// <returns>True, if driver supports channel of given type GUID.</returns>
            public bool SupportsChannel(Guid channel_type_guid)
            {
                  // Only a single channel type, identified by this GUID, is accepted.
                  return channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
            }

            /// <summary>
            /// Called by <see cref="DU_ServerManager"/> when driver is loaded. Items of all clients
            /// are registered at once.
            /// </summary>
            /// <param name="items_list">List of items to be updated by this driver.</param>
            public void RegisterData(UpdaterItemsList items_list)
            {
                  // Keeps the caller's list itself, not a copy. ParseResponse and GetRelatedItems
                  // iterate it, so it has to be registered before a BasicMetering or Status reply
                  // is parsed.
                  this.m_RegisteredItems = items_list;
            }

            /// <summary>
            /// Stops driver and closes its channel.
            /// </summary>
            public void StopDriver()
            {
                  // A driver that never received a channel can still be stopped without error.
                  if (m_ClientChannel != null)
                        m_ClientChannel.Close();
            }

            /// <summary>
            /// Event is fired, when communication error occurs and driver is unable to automatically
            /// resolve it.
            /// </summary>
            public event CommunicationErrorDelegate OnCommunicationError;


            /// <summary>
            /// Creates HW address (COMMfile) <see cref="KostalHWAddress"/>.
            /// </summary>
            /// <param name="variable">Variable for communication parameters.</param>
            public void CreateCommunicationParameters(CommunicationVariable variable)
            {
		// A null variable is ignored; otherwise any existing parameters are replaced with a fresh
		// KostalHWAddress.
		if(variable != null)
                  variable.CommunicationParameters = new KostalHWAddress();
            }

            /// <summary>
            /// Holds the channel used for every request; it is stored only through this setter.
            /// </summary>
            public IDataUpdateChannel AssociatedChannel
            {
                  get
                  {
                        return m_ClientChannel;
                  }
                  set
                  {
                        // A null value is rejected too, because null fails the type test.
                        if (!(value is IClientDataUpdateChannel))
                              throw new ArgumentException("Kostal driver: Channel must implement IClientDataUpdateChannel");

                        this.m_ClientChannel = value as IClientDataUpdateChannel;
                  }
            }

            #region XML drivers parameters
            // Linking communication variable to data received <see cref="ReceivedData"/>.
            // This method is called by Du <see cref="DU_ServerManager"/> while creating new variable.
            /// <summary>
            /// <para>Assigns communication address of variable.</para>
            /// <para>This method is called ny <see cref="RS_Config.RuntimeDataModel.CommunicationVariable"/> during loading variables from file.</para>
            /// </summary>
            /// <param name="variable"><see cref="RS_Config.RuntimeDataModel.CommunicationVariable"/> to associate with address.</param>
            /// <param name="comm_params_reader"></param>
            public void LoadCommunicationParametersFromXML(CommunicationVariable variable, System.Xml.XmlReader comm_params_reader)
            {
                  // Parsing of the address fields is left to KostalHWAddress; the variable
                  // receives the result only after reading completes.
                  KostalHWAddress hw_addr = new KostalHWAddress();

                  hw_addr.LoadCommunicationParametersFromXML(comm_params_reader);

                  variable.CommunicationParameters = hw_addr;
            }

            /// <summary>
            /// Saves driver parameters.
            /// </summary>
            /// <param name="writer">XML writer, where driver should save parameters.</param>
            public void SaveToXML(XmlWriter writer)
            {
                  // Recreates defaults when the DriverParameters setter has stored null, so there
                  // is always something to write.
                  if (m_DriverParameters == null)
                        m_DriverParameters = new KostalDriverParameters();

                  // Values are written as decimal text under the same element names that
                  // LoadFromXML reads back as UInt16.
                  writer.WriteElementString("ResponseTimeout", this.m_DriverParameters.ResponseTimeout.ToString());
                  writer.WriteElementString("PauseBetweenRequests", this.m_DriverParameters.PauseBetweenRequests.ToString());
            }


            /// <summary>
            /// Loads data for this driver.
            /// </summary>
            /// <param name="reader">XML data holding driver parameters.</param>
            public void LoadFromXML(XmlReader reader)
            {
                  // Starts from fresh defaults, so any element that is missing, empty or
                  // unparsable keeps its default value.
                  m_DriverParameters = new KostalDriverParameters();

                  // Reads until the input ends or the closing DriverParams element is reached.
                  while (Runtime.Shared.Auxiliary.ReadAndMoveToContent(reader))
                  {
                        // Empty elements are skipped, so an empty ResponseTimeout element keeps
                        // the default.
                        if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                              switch (reader.LocalName)
                              {
                                    case "ResponseTimeout":
                                          try
                                          {
                                                // XmlConvert.ToUInt16 throws on text that is not a
                                                // number in 0 to 65535; the exception is swallowed
                                                // and the default stays.
                                                m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16
                                                      (reader.ReadString());
                                          }
                                          catch (Exception) { }
                                          break;

                                    case "PauseBetweenRequests":
                                          try
                                          {
                                                // Same rule as ResponseTimeout: only unsigned 16-bit
                                                // values are accepted, anything else is silently
                                                // ignored.
                                                m_DriverParameters.PauseBetweenRequests = XmlConvert.ToUInt16
                                                      (reader.ReadString());
                                          }
                                          catch (Exception) { }
                                          break;

                              }//Switch       
                        // Stops at the closing DriverParams element so that nothing after the
                        // driver's own section is consumed.
                        if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                              break;
                  }
            }
            #endregion 		

            #region Special

            /// <summary>
            /// Validates a reply in three stages: length, a chain of link bytes, and a zero last
            /// byte. m_ReadBuffer[0] gives the index of the first link byte, each link byte holds
            /// the distance to the next, and the chain must land exactly on the last index. Returns
            /// true when every check passes, leaving each visited link byte set to zero in the
            /// buffer.
            /// </summary>
            public bool HandleCommunicationErrors(UpdaterItem updaterItem, int responseLength, int expectedLength)
            {
                  // No bytes at all within ResponseTimeout is reported as a receive timeout.
                  if (responseLength == 0)
                  {
                        m_ClientChannel.LaunchDataTransmissionEvent(
                              new TransmittedDataDescription("Receive timeout."));
                        if (this.OnCommunicationError != null)
                        {
                              m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
                              this.OnCommunicationError(this, updaterItem);
                              return false;
                        }
                  }

                  // A reply shorter or longer than the telegram type requires is rejected before
                  // its contents are examined.
                  if (expectedLength != responseLength)
                  {
                        m_ClientChannel.LaunchDataTransmissionEvent(
                              new TransmittedDataDescription(String.Format
                              ("Unexpected length of response. Expected {0}, got {1}.", expectedLength, responseLength)));
                        if (this.OnCommunicationError != null)
                        {
                              m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
                              this.OnCommunicationError(this, updaterItem);
                              return false;
                        }
                  }
                  // Example with a 5-byte reply 02 xx 02 yy 00: pos starts at 2, byte 2 holds 2,
                  // so it is zeroed and pos becomes 4, the last index, and the loop ends. The last
                  // byte is zero, the result is true, and the buffer now reads 02 xx 00 yy 00.
                  int pos = m_ReadBuffer[0];

                  int increment = 0;
                  do
                  {
                        // A link that points at or beyond the reply's end means the chain is
                        // corrupt.
                        if (pos >= responseLength)
                        {
                              if (m_ClientChannel.PortMonitorActive)
                                    m_ClientChannel.LaunchDataTransmissionEvent(
                                          new TransmittedDataDescription(String.Format
                                          ("Bad integrity of response telegram. Position {0}.", pos)));
                              if (this.OnCommunicationError != null)
                              {
                                    m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
                                    this.OnCommunicationError(this, updaterItem);
                                    return false;
                              }
                        }

                        // next position
                        increment = m_ReadBuffer[pos];
                        // remove increment, we don't care about it and it won't be zero next time
                        m_ReadBuffer[pos] = 0;

                        // increment cannot be zero. it is only allowed in last byte
                        if ((increment == 0) && (pos != (responseLength - 1)))
                        {
                              // A zero link anywhere but the last byte would leave pos unchanged
                              // on every pass, so it is reported as corrupt.
                              if (m_ClientChannel.PortMonitorActive)
                                    m_ClientChannel.LaunchDataTransmissionEvent(
                                          new TransmittedDataDescription(String.Format
                                          ("Bad integrity of response telegram. Zero increment before last telegram byte.")));
                              if (this.OnCommunicationError != null)
                              {
                                    m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
                                    this.OnCommunicationError(this, updaterItem);
                                    return false;
                              }
                        }

                        // Link bytes are unsigned, so pos only moves forward, by at most 255 per
                        // step.
                        pos += increment;
                  }
                  while (pos != responseLength - 1);

                  // last byte must be zero
                  if (m_ReadBuffer[pos] != 0)
                  {
                        // The chain must end on a zero terminator; a non-zero last byte is
                        // reported as corrupt.
                        if (m_ClientChannel.PortMonitorActive)
                              m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                              "Bad integrity of response telegram. Last byte of response isn't zero."));
                        if (this.OnCommunicationError != null)
                        {
                              m_CommunicationErrorKind = CommunicationErrorKind.LinkLayerError;
                              this.OnCommunicationError(this, updaterItem);
                              return false;
                        }
                  }

                  // The reply passed every check and its link bytes are now zero.
                  return true;
            }

            /// <summary>
            /// For BasicMetering and Status one reply carries many values, so every registered item
            /// with the same address whose CommunicationBlock has bit 0 clear is decoded from the
            /// same buffer. Other telegram types update only the requested item.
            /// </summary>
            public void ParseResponse(UpdaterItem itemToUpdate, int responseLength)
            {
                  KostalHWAddress hwa = (itemToUpdate.CommVariable.CommunicationParameters as KostalHWAddress);

                  // for each updated valuekind for this inverter
                  if ((hwa.TelegramType == TelegramType.BasicMetering) ||
                        (hwa.TelegramType == TelegramType.Status))
                        for (int i = 0; i < m_RegisteredItems.Count; i++)
                        {
                              KostalHWAddress hwaddr_tomatch =
                                    (m_RegisteredItems[i].CommVariable.CommunicationParameters as KostalHWAddress);

                              // Items with bit 0 of CommunicationBlock set are skipped, even when
                              // they share the address.
                              if ((((int)m_RegisteredItems[i].
                                    CommVariable.CommunicationBlock) & 1) != 1)
                                    if (hwa.Address == hwaddr_tomatch.Address)
                                    if (CheckCommParams(m_RegisteredItems[i], responseLength))
                                          ParseValue(m_RegisteredItems[i]);
                         }
                  else
                        if (CheckCommParams(itemToUpdate, responseLength))
                        ParseValue(itemToUpdate);

            }

            /// <summary>
            /// Maps the value kind to its byte width and checks that the field ends before the
            /// reply's last byte. Example: a TotalEnergy reply is 12 bytes and Energy needs 4;
            /// offset 7 gives 11 &lt; 12 and reads bytes 7 to 10, while offset 8 gives 12 &gt;= 12
            /// and is rejected as a configuration mismatch.
            /// </summary>
            private bool CheckCommParams(UpdaterItem itemToUpdate, int responseLength)
            {
                  KostalHWAddress hwa = (itemToUpdate.CommVariable.CommunicationParameters as KostalHWAddress);

                  // some commparams are wrong!
                  int parserLength = 0;
                  // Kinds not listed count as zero bytes, so only the offset itself is checked.
                  switch (hwa.ValueKind)
                  {
                        case ValueKind.Voltage:
                        case ValueKind.Current:
                        case ValueKind.Power:
                        case ValueKind.UInt16:
                              parserLength = 2;
                              break;
                        case ValueKind.Energy:
                              parserLength = 4;
                              break;
                        case ValueKind.SerialNumberBCD:
                              parserLength = 5;
                              break;
                        case ValueKind.SerialNumberASCII:
                              parserLength = 13;
                              break;
                        case ValueKind.Name:
                              parserLength = 15;
                              break;
                        case ValueKind.Byte:
                              parserLength = 1;
                              break;
                        default:
                              break;
                  }

                  if ((hwa.Offset + parserLength) >= responseLength)
                  {
                        if (m_ClientChannel.PortMonitorActive)
                              m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription
                                    ("Configuration mismatch. Too short response."));
                        if (this.OnCommunicationError != null)
                        {
                              // This kind makes GetRelatedItems return only this item, not every
                              // item at the address.
                              m_CommunicationErrorKind = CommunicationErrorKind.UnexpectedValueEncodingError;
                              this.OnCommunicationError(this, itemToUpdate);
                              return false;
                        }
                  }
                  return true;
            }

            /// <summary>
            /// Multi-byte numbers in the reply are little-endian: the lowest byte comes first at
            /// the item's offset.
            /// </summary>
            public void ParseValue(UpdaterItem itemToUpdate)
            {
                  KostalHWAddress hwa = (itemToUpdate.CommVariable.CommunicationParameters as KostalHWAddress);

                  switch (hwa.ValueKind)
                  {
                        // Signed 16-bit value in hundredths: bytes 10 27 give 10000, stored as
                        // 100.0, and FF FF gives -1, stored as -0.01.
                        case ValueKind.Current:
                              Int16 current = (Int16)(m_ReadBuffer[hwa.Offset] |
                                    (m_ReadBuffer[hwa.Offset + 1] << 8));
                              itemToUpdate.CommVariable.SetDoubleValue(ValueSelection.Actual, (double)current / 100.0,
                                    RuntimeValueAttributes.NowAndGood, ValueTransformation.Normal);
                              break;

                        // Four bytes combined into a signed int, so a top byte of 0x80 or more
                        // produces a negative value.
                        case ValueKind.Energy:
                              int energy = m_ReadBuffer[hwa.Offset] |
                                    (m_ReadBuffer[hwa.Offset + 1] << 8);

                              energy |= (m_ReadBuffer[hwa.Offset + 2] << 16) |
                                    (m_ReadBuffer[hwa.Offset + 3] << 24);

                              itemToUpdate.CommVariable.SetDoubleValue(ValueSelection.Actual, (double)energy,
                                    RuntimeValueAttributes.NowAndGood, ValueTransformation.Normal);
                              break;

                        // Signed 16-bit value in tenths: bytes E8 03 give 1000, stored as 100.0.
                        case ValueKind.Voltage:
                              Int16 voltage = (Int16)(m_ReadBuffer[hwa.Offset] |
                                    (m_ReadBuffer[hwa.Offset + 1] << 8));
                              itemToUpdate.CommVariable.SetDoubleValue(ValueSelection.Actual, ((double)voltage) / 10.0,
                                    RuntimeValueAttributes.NowAndGood, ValueTransformation.Normal);
                              break;

                        // Signed 16-bit value in thousandths: bytes E8 03 give 1000, stored as
                        // 1.0.
                        case ValueKind.Power:
                              Int16 power = (Int16)(m_ReadBuffer[hwa.Offset] |
                                    (m_ReadBuffer[hwa.Offset + 1] << 8));
                              itemToUpdate.CommVariable.SetDoubleValue
                                    (ValueSelection.Actual, ((double)power) / 1000.0,
                                    RuntimeValueAttributes.NowAndGood, ValueTransformation.Normal);
                              break;

                        // Example with bytes 12 45 03 89 67 at the offset: digit1 is 12, digit2 is
                        // 345, digit3 is 6789, and the stored value is 123456789.
                        case ValueKind.SerialNumberBCD:
                              // bytes 44,45,46,47,48 contain serial number as bcd with 2 byte
                              // low endian ordering decile

                              int digit1 =
                                    (m_ReadBuffer[hwa.Offset + 0] >> 4) * 10 +
                                    (m_ReadBuffer[hwa.Offset + 0] & 0x0f);

                              // Only the low nibble of the third byte is used; its high nibble is
                              // ignored.
                              int digit2 =
                                    ((m_ReadBuffer[hwa.Offset + 2] & 0x0f) * 100) +
                                    (m_ReadBuffer[hwa.Offset + 1] >> 4) * 10 +
                                    (m_ReadBuffer[hwa.Offset + 1] & 0x0f);

                              int digit3 =
                                    ((m_ReadBuffer[hwa.Offset + 4] >> 4) * 1000) +
                                    ((m_ReadBuffer[hwa.Offset + 4] & 0x0f) * 100) +
                                    (m_ReadBuffer[hwa.Offset + 3] >> 4) * 10 +
                                    (m_ReadBuffer[hwa.Offset + 3] & 0x0f);


                              // Places the groups as two, three and four decimal digits: 12 × 10^7
                              // + 345 × 10^4 + 6789.
                              double serno = digit1 * Math.Pow(10, 7) + digit2 * Math.Pow(10, 4) + digit3;

                              itemToUpdate.CommVariable.SetDoubleValue
                                    (ValueSelection.Actual, serno,
                                    RuntimeValueAttributes.NowAndGood, ValueTransformation.Normal);

                              break;

                        case ValueKind.SerialNumberASCII:

                              // Thirteen ASCII characters are parsed as an integer; text that is
                              // not a number makes XmlConvert throw, and UpdateItem's catch then
                              // reports a LinkLayerError.
                              long sernoascii = XmlConvert.ToInt64(
                                    System.Text.Encoding.ASCII.GetString(
                                    m_ReadBuffer, hwa.Offset, 13));

                              itemToUpdate.CommVariable.SetInt64Value
                                    (ValueSelection.Actual, sernoascii,
                                    RuntimeValueAttributes.NowAndGood, ValueTransformation.Normal);
                              break;

                        case ValueKind.Name:
                              // Fifteen bytes are taken verbatim, with no trimming of padding or
                              // zero bytes.
                              string name = System.Text.Encoding.ASCII.GetString(
                                    m_ReadBuffer, hwa.Offset, 15);

                              itemToUpdate.CommVariable.SetStringValue
                                    (ValueSelection.Actual, name,
                                    RuntimeValueAttributes.NowAndGood, ValueTransformation.Normal);
                              break;
                        case ValueKind.Byte:
                              // A single unsigned byte, 0 to 255.
                              itemToUpdate.CommVariable.SetInt64Value
                                    (ValueSelection.Actual, m_ReadBuffer[hwa.Offset],
                                    RuntimeValueAttributes.NowAndGood, ValueTransformation.Normal);
                              break;
                        case ValueKind.UInt16:
                              // Unsigned 16-bit value with no sign extension: bytes FF FF give
                              // 65535, unlike the signed Current case.
                              itemToUpdate.CommVariable.SetInt64Value
                                    (ValueSelection.Actual
                                    , (m_ReadBuffer[hwa.Offset] |
                                    m_ReadBuffer[hwa.Offset + 1] << 8),
                                    RuntimeValueAttributes.NowAndGood, ValueTransformation.Normal);
                              break;
                  }
            }

            // some structires are better hard-coded
            // databaze struktur -> kat_structures         
            int BuildRequestTelegram(TelegramType telegramType, ValueKind valueKind, byte address)
            {
                  // Builds the 9-byte request in m_WriteBuffer and returns the reply length; a
                  // telegram type not listed leaves the length at 0.
                  int responseLength = 0;
                  byte kostalEncodedAddress = 0;
                  byte kostalAddressLength = 0;
                  // Each telegram type has its own reply length and a base value from which the
                  // one-byte address is subtracted. The byte cast wraps, so with BasicMetering,
                  // address 5 gives 216, and an address above the base gives base - address + 256.
                  switch (telegramType)
                  {
                        case TelegramType.BasicMetering:
                              responseLength = 74;
                              // basic properties of inverter, choosing by 'XML catalogue'
                              kostalEncodedAddress = (byte)(221 - (int)address);

                              break;

                        case TelegramType.TotalEnergy:
                              responseLength = 12;
                              // basic properties of inverter, choosing by 'XML catalogue'
                              kostalEncodedAddress = (byte)(219 - (int)address);
                              break;

                        case TelegramType.Status:
                              responseLength = 16;
                              // basic properties of inverter, choosing by 'XML catalogue'
                              kostalEncodedAddress = (byte)(201 - (int)address);
                              break;

                        case TelegramType.Name:
                              responseLength = 23;
                              // basic properties of inverter, choosing by 'XML catalogue'
                              kostalEncodedAddress = (byte)(220 - (int)address);
                              break;

                        case TelegramType.SerialNumber:
                              // ASCII serial number replies are 21 bytes and BCD replies 13, so
                              // the value kind must match what the device sends.
                              if (valueKind == ValueKind.SerialNumberASCII)
                                    responseLength = 21;
                              else
                                    responseLength = 13;
                              // basic properties of inverter, choosing by 'XML catalogue'
                              kostalEncodedAddress = (byte)(208 - (int)address);
                              break;

                        case TelegramType.DayEnergy:
                              responseLength = 12;
                              // basic properties of inverter, choosing by 'XML catalogue'
                              kostalEncodedAddress = (byte)(131 - (int)address);
                              break;
                  }



                  // how to recalculate address offset to 1-3 bytes ->see Kostal comm manual pg. 4.
                  if (kostalEncodedAddress == 0)
                  {
                        // When the subtraction gives zero, for example address 221 with
                        // BasicMetering, the request declares data length 2 and sends 1 in place
                        // of the zero.
                        kostalAddressLength = 2; // type + real value
                        kostalEncodedAddress = 1;
                  }
                  else
                        kostalAddressLength = 3;//type+ 2 bytes for uint16

                  // STX
                  m_WriteBuffer[0] = 5;

                  // unknown data
                  m_WriteBuffer[1] = 98;
                  m_WriteBuffer[2] = 222;
                  m_WriteBuffer[3] = 160;

                  // ID-address
                  m_WriteBuffer[4] = address;

                  // datalength
                  m_WriteBuffer[5] = kostalAddressLength;

                  // data type (registry read)
                  m_WriteBuffer[6] = (byte)(int)telegramType;

                  // offset of base - real address of data
                  m_WriteBuffer[7] = kostalEncodedAddress;

                  // telegram end
                  m_WriteBuffer[8] = 0;

                  // UpdateItem passes this to ReadBlock and HandleCommunicationErrors as the exact
                  // length required.
                  return responseLength;
            }

            #endregion

            public string DriverDescription
            {
                  // Fixed description text, independent of configuration.
                  get { return String.Format("Kostal - solar inverters"); }
            }

            public IDriverParameters DriverParameters
            {
                  get { return m_DriverParameters; }
                  // A parameter object of any other type is stored as null.
                  set { m_DriverParameters = value as KostalDriverParameters; }
            }

      }
}
