/*
 * Implements a driver that reads and writes variables on devices speaking the SSCP protocol over a
 * client data-update channel, and loads and saves its settings as XML. The host registers items,
 * assigns the channel and calls InitDriver; after that, each UpdateItem or WriteItem call opens
 * the channel and logs in if needed. It then builds a request in the shared write buffer with the
 * protocol parser, reads the reply into the shared read buffer through ReceiveResponse, and
 * decodes it into item values. The header byte, the login flag, the buffers and the current item
 * group are shared by every call, so the calls are assumed to run one at a time. When a variable
 * group is too large for a direct message, data is moved through the protocol's file transfer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP
{
	/// <summary>
	///		Trieda realizujuca driver pre protokol SSCP
	/// </summary>
	public class SSCPDriver : IClientUpdatesDriver
	{
		/// <summary>
		///		Tato konstanta dava Guid triede SSCPDriver
		/// </summary>
        public static readonly Guid DriverGUID = new Guid("ADEFB3CA-5C3C-4A71-97E1-8877844AE876");
        /// <summary>
        ///		Parametre driveru
        /// </summary>
        private SSCPDriverParameters m_DriverParameters;
        /// <summary> Channel, na ktorom sa bud cakat alebo nadvazuje dialog
        /// </summary>
        private IClientDataUpdateChannel m_ClientChannel = null;
        /// <summary>
        ///		Registrovane items v driveri
        /// </summary>
        private UpdaterItemsList m_RegisteredItems = null;
        /// <summary>
        ///		Last used index of m_RegisteredItems array
        /// </summary>
        private int m_LastRegisteredItemIndex = 0;
        /// <summary>
        ///		Number of variable used in one request
        /// </summary>
        private int m_VariablesPerRequest = 1;
        /// <summary>
        ///		Sscp protocol parser
        /// </summary>
        private RALROVO.Drivers.SscpParser.ProtocolParser m_SscpProtocolParser = null;

        /// <summary>
        ///		Read buffer
        /// </summary>
        private byte[] m_ReadBuffer = new byte[1024];
        /// <summary>
        ///		Write buffer
        /// </summary>
        private byte[] m_WriteBuffer = new byte[1024];
        /// <summary>
        ///		Sscp header
        /// </summary>
        private byte[] m_SscpHeader = new byte[1];
        /// <summary>
        ///		Data buffer for single elementary type
        /// </summary>
        private byte[] m_ElementaryTypeDataBuffer = new byte[2048];
        /// <summary>
        ///		Set of updater items accomplished during variable transfer flags assignment
        /// </summary>
        List<UpdaterItem> m_UpdaterItemGroup = new List<UpdaterItem>();
        /// <summary>
        ///		Set of sscp variables accomplished during variable transfer flags assignment
        /// </summary>
        List<RALROVO.Drivers.SscpParser.VariableDefinition> m_SscpVariableGroupDefinition = new List<RALROVO.Drivers.SscpParser.VariableDefinition>();
        /// <summary>
        ///		Login flag
        /// </summary>
        private bool IsLogged = false;


        /// <summary>
        ///		Constructor
        /// </summary>
        public SSCPDriver()
		{
            // Starts from default parameters so that SaveToXML and InitDriver have values to use
            // even if LoadFromXML is never called.
            m_DriverParameters = new SSCPDriverParameters();

            // The parser is given m_SscpHeader, the one-byte array that UpdateItem and WriteItem
            // fill with the target device address before each message is built, and CRC16 as the
            // message checksum type.
            m_SscpProtocolParser = new RALROVO.Drivers.SscpParser.ProtocolParser(
                256, 
                m_SscpHeader, 
                RALROVO.Drivers.SscpParser.ProtocolParser.ChecksumType.Crc16);
        }


        #region IClientUpdatesDriver Members

        /// <summary>
        ///		Komunikacne triedy volaju tuto funkciu, ked chcu aktualizovat item
        /// </summary>
        /// <param name="itemToUpdate">polozka, ktora bude aktualizovana</param>
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            // Every failure path ends by raising OnCommunicationError for the requested item, so
            // the host learns of each unsuccessful update.
            try
            {
                SSCPHWAddress addr = itemToUpdate.CommVariable.CommunicationParameters as SSCPHWAddress;
                // The address byte must be set before InitConnection and Login run, because the
                // login message is built with the same parser header.
                m_SscpHeader[0] = (byte)addr.Address;

                // Makes up to three attempts to open the channel and log in. Login returns at once
                // while IsLogged is already true, so a connected driver passes on the first
                // attempt.
                for (int tries = 3; tries > 0; tries--)
                {
                    if (InitConnection() && Login())
                        break;
                }

                // The outcome is judged by IsLogged rather than by the loop: it stays false after
                // all three attempts fail.
                if (IsLogged == false)
                {
                    // Nepodari sa nadviazat spojenie
                    if (OnCommunicationError != null)
                        OnCommunicationError(this, itemToUpdate);
                    return;
                }

                // valueTransferFlags is declared out here because the read branch needs the same
                // flags later, when it parses the response.
                int requestLength = 0;
                RALROVO.Drivers.SscpParser.ValueTransferFlags valueTransferFlags = (RALROVO.Drivers.SscpParser.ValueTransferFlags)0;

                // A variable marked as the system RTC is read with a time-setup message built with
                // no time value, and the request group holds only this item.
                if (addr.TimeIsSystemRtc)
                {
                    m_UpdaterItemGroup.Clear();
                    m_UpdaterItemGroup.Add(itemToUpdate);
                    requestLength = m_SscpProtocolParser.CreateTimeSetupMessage(m_WriteBuffer, 0, null);
                    m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);
                }
                else
                {
                    // Gathers this item, plus up to m_VariablesPerRequest - 1 other due items on
                    // the same device, into m_UpdaterItemGroup and m_SscpVariableGroupDefinition.
                    // It returns UseDataLinker when any of them needs it.
                    valueTransferFlags = GetNextCommunicationGroup(itemToUpdate);
                    requestLength = m_SscpProtocolParser.CreateReadVariablesDirectlyMessage(
                        m_WriteBuffer,
                        0,
                        valueTransferFlags,
                        0,
                        m_SscpVariableGroupDefinition);
                }
                // Drops any stale bytes left from earlier exchanges, so the reply read next
                // belongs to this request.
                m_ClientChannel.ClearInput();
                m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);



                // ReceiveResponse returns false on timeout or a short frame, and it has already
                // closed the channel and cleared the login by then.
                if (ReceiveResponse())
                {
                    try
                    {
                        if (addr.TimeIsSystemRtc)
                        {
                            DateTime deviceTime = DateTime.MinValue;
                            // A false result means the reply could not be used as a time response.
                            // It is turned into a CommunicationError and handled in the catch
                            // below like any other protocol error.
                            if (m_SscpProtocolParser.ProcessTimeSetupMessage(m_ReadBuffer, 0, ref deviceTime))
                            {
                                itemToUpdate.CommVariable.SetValue(
                                    ValueSelection.Value,
                                    deviceTime,
                                    RuntimeValueAttributes.NowAndGood,
                                    ValueTransformation.RawToEngineering);
                            }
                            else
                            {
                                throw new RALROVO.Drivers.SscpParser.SscpErrorException(RALROVO.Drivers.SscpParser.ErrorCodes.CommunicationError);
                            }
                        }
                        else
                        {
                            // Both values are filled by reference, either by
                            // ProcessReadVariablesDirectly or by the RetrieveData fallback.
                            IEnumerable<RALROVO.Drivers.SscpParser.RawHiLoValue> responseRawValues = null;
                            DateTime valuesTime = DateTime.MinValue;

                            try
                            {
                                m_SscpProtocolParser.ProcessReadVariablesDirectly(
                                    m_ReadBuffer,
                                    0,
                                    valueTransferFlags,
                                    m_SscpVariableGroupDefinition,
                                    ref valuesTime,
                                    ref responseRawValues);
                            }
                            catch (RALROVO.Drivers.SscpParser.SscpErrorException ex)
                            {
                                // When the device reports that the group is too big for a direct
                                // reply, the same data is fetched as a file under the identifier
                                // /var/direct and decoded with UseDataLinker instead of the
                                // original flags.
                                if (ex.ErrorCode == RALROVO.Drivers.SscpParser.ErrorCodes.CommunicationGroupTooBig)
                                {
                                    using (MemoryStream receivedData = new MemoryStream())
                                    {
                                        ReceiveDataViaFileTransfer("/var/direct", receivedData, 0);
                                        m_SscpProtocolParser.RetrieveData(
                                            receivedData.ToArray(),
                                            0,
                                            m_SscpVariableGroupDefinition,
                                            RALROVO.Drivers.SscpParser.ValueTransferFlags.UseDataLinker,
                                            ref valuesTime,
                                            ref responseRawValues);
                                    }
                                }
                                else
                                {
                                    // Every other protocol error goes on to the outer
                                    // SscpErrorException handler.
                                    throw ex;
                                }
                            }

                            // The values are applied in order to m_UpdaterItemGroup, which was
                            // filled in the same order as the variable definitions sent.
                            UpdateValues(new List<RALROVO.Drivers.SscpParser.RawHiLoValue>(responseRawValues));
                        }
                    }
                    catch (RALROVO.Drivers.SscpParser.SscpErrorException ex)
                    {
                        // Clearing the flag makes the next call to Login send a new login message
                        // instead of returning early.
                        if (ex.ErrorCode == RALROVO.Drivers.SscpParser.ErrorCodes.UserNotLogged)
                        {
                            IsLogged = false;
                        }
                        // Shrinks the group size by two after the device rejects the variable set.
                        // For example, 5 becomes 3 and then 1, and once it is at most 1 no further
                        // items are grouped.
                        if (ex.ErrorCode == RALROVO.Drivers.SscpParser.ErrorCodes.InvalidVariablesInAccess)
                        {
                            if (m_VariablesPerRequest >= 2)
                                m_VariablesPerRequest -= 2;
                        }
                        if (m_ClientChannel.PortMonitorActive)
                        {
                            m_ClientChannel.LaunchDataTransmissionEvent
                                (new TransmittedDataDescription("UpdateItem error: " + ex.Message));
                        }
                        if (OnCommunicationError != null)
                            OnCommunicationError(this, itemToUpdate);
                    }
                }
                else
                {
                    // timeout
                    if (OnCommunicationError != null)
                        OnCommunicationError(this, itemToUpdate);
                }

                // The pause runs after every completed exchange, error or not, but not after the
                // early return when login fails or after the outer catch.
                System.Threading.Thread.Sleep((int)m_DriverParameters.PauseBetweenRequests);
            }
            catch(Exception e)
            {
                // Only these two exact exception types count as link failures. Closing the channel
                // and clearing the login forces a reopen and a new login on the next call, while
                // derived types fall into the else branch.
                if (e.GetType() == typeof(System.IO.IOException) || e.GetType() == typeof(System.Net.Sockets.SocketException))
                {
                    m_ClientChannel.Close();
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                        e.GetType().ToString() + ": " + e.Message));
                    IsLogged = false;
                }
                else
                {
                    // For any other exception the link is kept, and only pending input is
                    // discarded so it is not misread as the next reply.
                    m_ClientChannel.ClearInput();
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                        string.Format("UpdateItem : Unhandled exception {0}", e.Message)));
                }

                if (OnCommunicationError != null)
                    OnCommunicationError(this, itemToUpdate);
            }
        }

        /// <summary>
        /// Copy raw data from buffer to new buffer with proper size
        /// </summary>
        /// <param name="buffer">Buffer that contains raw data</param>
        /// <param name="length">Raw data size</param>
        /// <returns>Byte array with raw data with proper size</returns>
        private static byte[] CreateBufferForValue(byte[] buffer, int length)
        {
            // length must not exceed buffer.Length, or Array.Copy throws. WriteItem passes the
            // address Length against a 2048-byte scratch buffer.
            byte[] valueBuffer = new byte[length];
            Array.Copy(buffer, valueBuffer, length);
            return valueBuffer;
        }

        /// <summary>
        ///		Komunikacne triedy volaju tuto funkciu, ked chcu zapisat item
        /// </summary>
        /// <param name="itemToWrite">polozka, ktora bude aktualizovana</param>
        /// <returns></returns>
        public bool WriteItem(UpdaterItem itemToWrite)
        {
            // Returns true only when a reply arrives and is processed without an
            // SscpErrorException. Every other outcome raises OnCommunicationError and returns
            // false.
            try
            {
                if (InitConnection() && Login())
                {
                    // The group is reset to just this item so that GetRelatedItems, while logged
                    // in, reports exactly the written item.
                    m_UpdaterItemGroup.Clear();
                    m_UpdaterItemGroup.Add(itemToWrite);

                    SSCPHWAddress variableAddress = itemToWrite.CommVariable.CommunicationParameters as SSCPHWAddress;
                    m_SscpHeader[0] = (byte)variableAddress.Address;

                    int messageLength = 0;

                    RuntimeValueAttributes valueAttributes;
                    // The pending write value is fetched already converted from engineering to raw
                    // form, which is the form the encoders below expect.
                    object value = itemToWrite.CommVariable.GetValue(ValueSelection.WriteValue, out valueAttributes, ValueTransformation.EngineeringToRaw);

                    if (variableAddress.TimeIsSystemRtc)
                    {
                        // For the RTC variable the raw write value must be a DateTime, or this
                        // cast throws and the outer catch reports the failure.
                        DateTime timeToSet = (DateTime)value;
                        messageLength = m_SscpProtocolParser.CreateTimeSetupMessage(m_WriteBuffer, 0, timeToSet);
                    }
                    else
                    {
                        // Encodes the value into the shared scratch buffer according to the
                        // variable's elementary type. Only the first Length bytes are then copied
                        // into the value sent.
                        SSCPHelpers.GetRawDataFromAlvotixValue(m_ElementaryTypeDataBuffer, 0, value, variableAddress.ElementaryType);

                        RALROVO.Drivers.SscpParser.RawHiLoValue hiloValue = new RALROVO.Drivers.SscpParser.RawHiLoValue(
                            variableAddress.GetVariableDefinition(),
                            CreateBufferForValue(m_ElementaryTypeDataBuffer, (int)variableAddress.Length));

                        try
                        {
                            messageLength = m_SscpProtocolParser.CreateWriteVariablesDirectlyMessage(
                                m_WriteBuffer,
                                0,
                                RALROVO.Drivers.SscpParser.ValueTransferFlags.UseDataLinker,
                                0,
                                new RALROVO.Drivers.SscpParser.RawHiLoValue[] { hiloValue });
                        }
                        catch (RALROVO.Drivers.SscpParser.SscpErrorException ex)
                        {
                            // When the value does not fit a direct message, its raw bytes are
                            // first uploaded as a file under /var/direct. The write message is
                            // then rebuilt with VariableAtAddrEx and UseDataLinker added to the
                            // flags.
                            if (ex.ErrorCode == RALROVO.Drivers.SscpParser.ErrorCodes.CommunicationGroupTooBig)
                            {
                                // The stream wraps only the first Length bytes of the scratch
                                // buffer, which is the same data placed in hiloValue.
                                using (MemoryStream sendBackData = new MemoryStream(m_ElementaryTypeDataBuffer, 0, (int)variableAddress.Length))
                                {
                                    SendDataViaFileTransfer(sendBackData, "/var/direct", (uint)variableAddress.Length, DateTime.Now);
                                }
                                messageLength = m_SscpProtocolParser.CreateWriteVariablesDirectlyMessage(
                                    m_WriteBuffer,
                                    0,
                                    RALROVO.Drivers.SscpParser.ValueTransferFlags.VariableAtAddrEx | RALROVO.Drivers.SscpParser.ValueTransferFlags.UseDataLinker,
                                    0,
                                    new RALROVO.Drivers.SscpParser.RawHiLoValue[] { hiloValue });
                            }
                        }
                    }

                    // Writes the request built by whichever branch ran. For the RTC path that is
                    // the time-setup message carrying the new time.
                    m_ClientChannel.Write(m_WriteBuffer, 0, messageLength);


                    if (ReceiveResponse())
                    {
                        try
                        {
                            if (variableAddress.TimeIsSystemRtc)
                            {
                                DateTime deviceTime = DateTime.MinValue;
                                // For the time write, the returned device time is not used. Only
                                // an SscpErrorException from parsing marks the write as failed.
                                m_SscpProtocolParser.ProcessTimeSetupMessage(m_ReadBuffer, 0, ref deviceTime);
                            }
                            else
                            {
                                m_SscpProtocolParser.ProcessWriteVariablesDirectly(
                                    m_ReadBuffer,
                                    0);
                            }
                        }
                        catch (RALROVO.Drivers.SscpParser.SscpErrorException ex)
                        {
                            // A rejected login clears the flag so that the next call logs in again
                            // before writing.
                            if (ex.ErrorCode == RALROVO.Drivers.SscpParser.ErrorCodes.UserNotLogged)
                                IsLogged = false;
                            if (m_ClientChannel.PortMonitorActive)
                            {
                                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                    "WriteItem: ProcessWriteVariablesDirectly" + ex.Message));
                            }
                            if (OnCommunicationError != null)
                                OnCommunicationError(this, itemToWrite);
                            return false;
                        }
                    }
                    else
                    {
                        // timeout
                        if (OnCommunicationError != null)
                            OnCommunicationError(this, itemToWrite);
                        return false;
                    }
                }
                else
                {
                    // Nepodari sa nadviazat spojenie
                    if (OnCommunicationError != null)
                        OnCommunicationError(this, itemToWrite);
                    return false;
                }
            }
            catch(Exception e)
            {
                // Any unexpected exception, including a missing or wrongly typed address, discards
                // pending input and reports the failure without closing the channel.
                m_ClientChannel.ClearInput();
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                    string.Format("WriteItem : Unhandled exception {0}", e.Message)));
                if (OnCommunicationError != null)
                    OnCommunicationError(this, itemToWrite);
                return false;
            }

            return true;
        }

        /// <summary>
        ///		Pri inicializacii komunikacnej threadu je tato funkcia zavolana
        /// </summary>
        /// <param name="init_data">init data</param>
        public void InitDriver(IDriverInitializationData init_data)
        {
            // Restores the group size from the parameters, undoing any reductions made after
            // InvalidVariablesInAccess errors, and forces a new login on the next request.
            m_VariablesPerRequest = m_DriverParameters.VariablesPerRequest;
            IsLogged = false;
        }

        /// <summary>
        ///		Driver Guid
        /// </summary>
        public Guid DriverGuid { get { return DriverGUID; } }

        /// <summary>
        ///		Najdenie zaznamov ktore su k tomuto itemu nejako spojene
        ///		IN    - var-y s rovnakou adresou
        /// </summary>
        /// <param name="item">Item s ktorym sa maju najst dalsie</param>
        /// <param name="relation">ItemRelation typ vztahu, ktory ma byt najdeny</param>
        /// <returns>Zoznam itemov s danym vztahom</returns>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            // outList collects matching items only in the not-logged branch.
            ArrayList outList = new ArrayList();
            SSCPHWAddress addr = item.CommVariable.CommunicationParameters as SSCPHWAddress;
            UpdaterItem[] itemsArray = new UpdaterItem[0];

            switch (relation)
            {
                // Only ItemRelation.IN is handled. Any other relation returns an empty array.
                case ItemRelation.IN:
                    // While logged in, the related items are the group from the last request, so
                    // the host can treat them as updated together with the given item.
                    if (IsLogged)
                    {
                        itemsArray = new UpdaterItem[m_UpdaterItemGroup.Count];
                        m_UpdaterItemGroup.CopyTo(itemsArray);
                    }
                    else
                    {
                        // Without a login, every registered item whose device address equals the
                        // given item's address is returned. The array has one slot per registered
                        // item, and the matches fill its leading slots in registration order.
                        itemsArray = new UpdaterItem[m_RegisteredItems.Count];

                        for (int i = 0; i < m_RegisteredItems.Count; i++)
                        {
                            UpdaterItem updaterItem = m_RegisteredItems[i];
                            SSCPHWAddress testAddress = updaterItem.CommVariable.CommunicationParameters as SSCPHWAddress;
                            if (testAddress.Address == addr.Address)
                                outList.Add(updaterItem);
                        }
                        outList.CopyTo(itemsArray);
                    }
                    break;
            }

            return itemsArray;
        }

        /// <summary>
        ///		Funkcia vracia informaciu ci dany driver podporuje dany typ channelu
        /// </summary>
        /// <param name="channel_type_guid">type guid channelu, ktoreho podporu overujem</param>
        /// <returns></returns>
        public bool SupportsChannel(Guid channel_type_guid)
        {
            // The driver accepts exactly these two channel type identifiers.
            return (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE")) ||
                (channel_type_guid == new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8"));
        }

        /// <summary>
        ///		Registreuje poziadavkove polozky do driveru
        /// </summary>
        /// <param name="items_list">Poziadavkove polozky v driveri</param>
        public void RegisterData(UpdaterItemsList items_list)
        {
            // The list is kept by reference. GetNextCommunicationGroup and GetRelatedItems index
            // into it directly, so it must be registered before any update.
            m_RegisteredItems = items_list;
        }

        /// <summary>
        ///		Metoda ktora sa vola pri zastaveni driver threadu
        /// </summary>
        public void StopDriver()
        {
            // A logout message is sent only while the channel is open. The channel is closed
            // whenever it exists, open or not.
            if (m_ClientChannel != null && m_ClientChannel.Opened)
            {
                int creationLength = m_SscpProtocolParser.CreateLogoutMessage(m_WriteBuffer, 0);
                m_ClientChannel.Write(m_WriteBuffer, 0, creationLength);
            }
            if (m_ClientChannel != null)
            {
                m_ClientChannel.Close();
            }
        }

        /// <summary>
        ///		Tento event nastane, pokial sa items v update node nemohli aktualizovat kvoli chybe v komunikacií
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError;
	
        /// <summary>
        ///		Vytvori adresovaci objekt pre variablu
        /// </summary>
        /// <param name="variable">variable</param>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            // Each call replaces the variable's address with a fresh default SSCPHWAddress. A null
            // variable is ignored.
            if(variable != null)
            {
                SSCPHWAddress addr = new SSCPHWAddress();
                variable.CommunicationParameters = addr;
            }
        }

        /// <summary>
        ///		Komunikacny channel driveru
        /// </summary>
        public IDataUpdateChannel AssociatedChannel
		{
			set
			{
				// Any channel that is not an IClientDataUpdateChannel is rejected, since the
				// driver needs the client read and write calls used below.
				if( !(value is IClientDataUpdateChannel) )
				{
					throw new ArgumentException("SSCP driver: Channel must implement IClientDataUpdateChannel");
				}
				m_ClientChannel = value as IClientDataUpdateChannel;
			}
			get {return m_ClientChannel;}
		}

		/// <summary>
		///		Odosle specialnu poziadavku driveru s nejakou odpovedou v <paramref name="out_params"/>
		/// </summary>
		/// <param name="in_params">Vstupne parametre</param>
		/// <param name="out_params">Vystupne parametre</param>
		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            // Special functions are not supported, and the output is always null.
            out_params = null;
        }

        #endregion

        #region IDriverBasicMethods Members

        /// <summary>
        ///		Popis driveru
        /// </summary>
        public string DriverDescription
        {
            get { return "SSCP - Shark slave communication procol"; }
        }

        /// <summary>
        ///		Driver parametre - povinny parameter v konfiguracnom nastroji
        /// </summary>
        public IDriverParameters DriverParameters
        {
            get
            {
                return m_DriverParameters;
            }
            set
            {
                // A value of another parameter type becomes null through the as cast. SaveToXML
                // replaces a null with defaults, but the other methods read m_DriverParameters
                // without that check.
                m_DriverParameters = value as SSCPDriverParameters;
            }
        }

        /// <summary>
        ///		Objekt naplni parametrami zo XML
        /// </summary>
        /// <param name="reader">XML readear urceny na citanie parametrov drivera</param>
        public void LoadFromXML(System.Xml.XmlReader reader)
		{
			// Loading starts from fresh defaults, so settings missing from the XML keep their
			// default values.
			m_DriverParameters = new SSCPDriverParameters();
            while (RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.ReadAndMoveToContent(reader))
            {
				if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    // Empty elements are skipped and so keep their defaults.
                    if (!reader.IsEmptyElement)
                    {
                        switch (reader.LocalName)
                        {
                            case "ResponseTimeout":
                                // The numeric settings are parsed as UInt16. A value that is not a
                                // number, or is above 65535, is ignored by the empty catch and the
                                // default stays.
                                try
                                {
                                    m_DriverParameters.ResponseTimeout = System.Xml.XmlConvert.ToUInt16(reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            case "PauseBetweenRequests":
                                try
                                {
                                    m_DriverParameters.PauseBetweenRequests = System.Xml.XmlConvert.ToUInt16(reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            case "VariablesPerRequest":
                                try
                                {
                                    m_DriverParameters.VariablesPerRequest = System.Xml.XmlConvert.ToUInt16(reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            case "UserName":
                                try
                                {
                                    m_DriverParameters.UserName = reader.ReadString();
                                }
                                catch
                                {
                                }
                                break;
                            case "Password":
                                try
                                {
                                    m_DriverParameters.Password = reader.ReadString();
                                }
                                catch
                                {
                                }
                                break;
                            case "ProxyId":
                                try
                                {
                                    m_DriverParameters.ProxyId = reader.ReadString();
                                }
                                catch
                                {
                                }
                                break;
                        }
                    }
                }

                // Reading stops at the closing DriverParams element, so the reader is left on it
                // for the caller.
                if (reader.LocalName == "DriverParams" && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }

        /// <summary>
        ///		Ulozi parametre objektu do XML
        /// </summary>
        /// <param name="writer">XML writer</param>
        public void SaveToXML(System.Xml.XmlWriter writer)
        {
			// Saving with no parameters writes default values instead of failing.
			if (m_DriverParameters == null)
			{
				m_DriverParameters = new SSCPDriverParameters();
			}
            // Element names and order match those that LoadFromXML reads.
            writer.WriteElementString("ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString());
            writer.WriteElementString("PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString() );
            writer.WriteElementString("VariablesPerRequest", m_DriverParameters.VariablesPerRequest.ToString());
            writer.WriteElementString("UserName", m_DriverParameters.UserName);
            writer.WriteElementString("Password", m_DriverParameters.Password);
            writer.WriteElementString("ProxyId", m_DriverParameters.ProxyId);
        }

        /// <summary>
        ///		Nacita parametre komunikacnej variabilky z xml
        /// </summary>
        /// <param name="variable">komunikacna variabilka, ktorej parametre sa naplnia</param>
        /// <param name="comm_params_reader">XmlReader, z ktoreho sa parametre naplnia</param>
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, System.Xml.XmlReader comm_params_reader)
        {
            // Each load builds a new address object, which reads its own fields from the reader,
            // and then assigns it to the variable.
            SSCPHWAddress param = new SSCPHWAddress();
            param.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = param;
        }
        #endregion


        /// <summary>
        ///		Initializes connection
        /// </summary>
        /// <returns>True if initialization was success</returns>
        private bool InitConnection()
        {
            try
            {
                // An already open channel is used as is. A reopened channel is treated as a new
                // session, so the login flag is cleared first.
                if (m_ClientChannel.Opened == false)
                {
                    IsLogged = false;
                    m_ClientChannel.Open();
                    // Discards anything left in the input from before the reopen.
                    m_ClientChannel.ClearInput();
                    if (m_ClientChannel.PortMonitorActive)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(
                            new TransmittedDataDescription(
                                string.Format("UpdateItem: Channel reopened.")));
                    }
                }
            }
            catch (ClientDataUpdateChannelException ex)
            {
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(
                        new TransmittedDataDescription(
                            string.Format("UpdateItem: Channel open error. {0}", ex.Message)));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        ///		Login to device
        /// </summary>
        /// <returns>True if logging was OK, false otherwise</returns>
        private bool Login()
        {
            // The login state carries over between calls, so once logged in, later requests skip
            // the login exchange.
            if (IsLogged)
                return true;

            // The number of attempts left, from 4 down, is passed into each login message. Only a
            // SubsequentLoginFault leads to another attempt.
            byte maxLoginTries = 4;
            while (maxLoginTries > 0)
            {
                try
                {
                    int loginLength = m_SscpProtocolParser.CreateLoginMessage(m_WriteBuffer, 0, m_DriverParameters.UserName, m_DriverParameters.Password, m_DriverParameters.ProxyId, maxLoginTries);
                    try
                    {
                        m_ClientChannel.Write(m_WriteBuffer, 0, loginLength);
                    }
                    catch (Exception ex)
                    {
                        // A failed write closes the channel, so the next InitConnection reopens
                        // it.
                        IsLogged = false;
                        m_ClientChannel.Close();
                        if (m_ClientChannel.PortMonitorActive)
                        {
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                string.Format("UpdateItem: channel.Write() fault during login phase. " + ex.Message)));
                        }
                        return false;
                    }

                    // if timeout
                    if (ReceiveResponse() && m_SscpProtocolParser.ProcessLoginResponse(m_ReadBuffer, 0))
                    {
                        IsLogged = true;
                        return true;
                    }
                    else
                    {
                        IsLogged = false;
                        return false;
                    }
                }
                catch (RALROVO.Drivers.SscpParser.SscpErrorException ex)
                {
                    // For example, a SubsequentLoginFault on attempts 4, 3 and 2 leads to a retry
                    // each time, but one on attempt 1 ends the login with false.
                    if (RALROVO.Drivers.SscpParser.ErrorCodes.SubsequentLoginFault == ex.ErrorCode && maxLoginTries > 1)
                    {
                        maxLoginTries--;
                        continue;
                    }
                    else
                    {
                        IsLogged = false;
                        if (m_ClientChannel.PortMonitorActive)
                        {
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                "UpdateItem: Login failed " + ex.Message));
                        }
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        ///		Receive response
        /// </summary>
        /// <returns>True if received response was error-free</returns>
        private bool ReceiveResponse()
        {
            // The fixed frame part is the parser header plus four bytes. The payload length is a
            // big-endian 16-bit value in the last two of those four bytes. With a one-byte header,
            // 5 bytes are read first and the length comes from bytes 3 and 4.
            int headerLength = m_SscpProtocolParser.Header.Length + 4;

            int bytesRead = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, headerLength, new TimeSpan(0, 0, 0, 0, (int)m_DriverParameters.ResponseTimeout));
            if (bytesRead == headerLength)
            {
                bytesRead = RALROVO.Drivers.SscpParser.BEConverter.GetUint16FromBuffer(m_ReadBuffer, m_SscpProtocolParser.Header.Length + 2);
                // A zero payload length means the frame is complete after the fixed part.
                if (bytesRead == 0)
                {
                    return true;
                }
                // The payload must fit after the fixed part in the 1024-byte read buffer. With a
                // 5-byte fixed part, up to 1019 bytes are accepted, and a longer frame is treated
                // as a failed receive.
                if (bytesRead <= m_ReadBuffer.Length - headerLength)
                {
                    // Both reads use ResponseTimeout as milliseconds, and each must return exactly
                    // the requested byte count.
                    int messageLength = m_ClientChannel.ReadBlock(m_ReadBuffer, headerLength, bytesRead, new TimeSpan(0, 0, 0, 0, (int)m_DriverParameters.ResponseTimeout));
                    if (bytesRead == messageLength)
                    {
                        return true;
                    }
                }
            }

            if (m_ClientChannel.PortMonitorActive)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                    "ReceiveResponse: Receive timeout"));
            }
            // Every failed receive closes the channel and drops the login, so the next request
            // starts with a reopen and a new login.
            m_ClientChannel.Close();
            IsLogged = false;

            return false;
        }

        /// <summary>
        /// Receive data via file transfer
        /// </summary>
        /// <param name="dataIdentification">Untyped data that works as identificator of data</param>
        /// <param name="destinationStream">Stream where the received data will be written to</param>
        /// <param name="offset">Offset</param>
        /// <returns>True if data was successfully received</returns>
        bool ReceiveDataViaFileTransfer(string dataIdentification, Stream destinationStream, int offset)
        {
            // Asks the device to start sending the data named by dataIdentification. The reply
            // gives its size and CRC in dataProperties.
            int requestLength = m_SscpProtocolParser.CreateInitiateReceiveDataMessage(m_WriteBuffer, 0, dataIdentification);
            m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);
            RALROVO.Drivers.SscpParser.DataTransferProperties dataProperties = default(RALROVO.Drivers.SscpParser.DataTransferProperties);
            if (ReceiveResponse() && m_SscpProtocolParser.ProcessInitiateReceiveData(m_ReadBuffer, 0, ref dataProperties))
            {
                uint dataOffset = 0;
                bool lastChunkReceived = false;
                // A positive offset starts the transfer at that byte. A negative one counts back
                // from the end as Size + offset - 1: for a size of 100 and an offset of -10, the
                // start is 89, and a result of 0 or below leaves the start at 0.
                if (offset > 0)
                {
                    dataOffset = (uint)offset;
                }
                else if (offset < 0)
                {
                    if ((int)dataProperties.Size + offset - 1 > 0)
                        dataOffset = (uint)(dataProperties.Size + offset - 1);
                }

                bool communicationError = false;
                do
                {
                    // Each request asks for the chunk at dataOffset. ProcessReceiveDataChunk
                    // writes the data to the stream, advances dataOffset and sets
                    // lastChunkReceived.
                    requestLength = m_SscpProtocolParser.CreateReceiveDataChunkMessage(m_WriteBuffer, 0, dataOffset);
                    m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);
                    if (ReceiveResponse())
                    {
                        if (!m_SscpProtocolParser.ProcessReceiveDataChunk(
                            m_ReadBuffer,
                            0,
                            ref dataOffset,
                            destinationStream,
                            ref lastChunkReceived,
                            ref dataProperties))
                            continue;
                    }
                    else
                    {
                        communicationError = true;
                    }
                } while (!lastChunkReceived && !communicationError);

                // A receive failure at any chunk ends the transfer with a CommunicationError
                // exception instead of returning false.
                if (communicationError)
                    throw new RALROVO.Drivers.SscpParser.SscpErrorException(RALROVO.Drivers.SscpParser.ErrorCodes.CommunicationError);

                // The CRC the device announced must equal the CRC computed over the received
                // chunks, or the data is rejected with InvalidCrc.
                if (dataProperties.CalculatedCrc != dataProperties.Crc)
                    throw new RALROVO.Drivers.SscpParser.SscpErrorException(RALROVO.Drivers.SscpParser.ErrorCodes.InvalidCrc, "Invalid CRC");
            }

            return true;
        }

        /// <summary>
        /// Gets the list of variables that shoud be transfered
        /// </summary>
        /// <param name="updaterItem">Pointer to actual variable</param>
        /// <returns>Communication flags</returns>
        private RALROVO.Drivers.SscpParser.ValueTransferFlags GetNextCommunicationGroup(UpdaterItem updaterItem)
        {
            // Both lists are rebuilt on each call, and matching positions in them belong to the
            // same item. UpdateValues and the read request depend on that pairing.
            m_UpdaterItemGroup.Clear();
            m_SscpVariableGroupDefinition.Clear();

            DateTime dtNow = DateTime.UtcNow;
            SSCPHWAddress sscpAddress = updaterItem.CommVariable.CommunicationParameters as SSCPHWAddress;

            RALROVO.Drivers.SscpParser.ValueTransferFlags requestFlags = 0;
            // UseDataLinker is needed as soon as any grouped variable has a non-zero offset or a
            // non-simple parent type.
            bool useDataLinker =
                    (sscpAddress.Offset != 0) ||
                    (sscpAddress.ParentTypeFamily != ParentTypeFamilyKind.Simple);

            m_UpdaterItemGroup.Add(updaterItem);
            m_SscpVariableGroupDefinition.Add(sscpAddress.GetVariableDefinition());
            
            if (m_VariablesPerRequest > 1)
            {
                int updaterItemAddress = sscpAddress.Address;

                // The scan is round-robin: it starts just after the position where the last full
                // group ended, so successive requests share the grouping among all registered
                // items.
                int itemIndex = m_LastRegisteredItemIndex;

                do
                {
                    itemIndex++;

                    // The index wraps to 0 past the end. For example, with 8 items and a stored
                    // index of 5, the order is 6, 7, 0, 1 and so on, stopping when it comes back
                    // to 5.
                    if (itemIndex >= m_RegisteredItems.Count)
                        itemIndex = 0;

                    CommunicationVariable cv = m_RegisteredItems[itemIndex].CommVariable;

                    // Items whose CommunicationBlock value has bit 0 set are never added to a
                    // group.
                    if (((int)cv.CommunicationBlock & 1) != 1)
                    {
                        RuntimeValueAttributes attributes =
                            cv.GetValueData(ValueSelection.Value);
                        sscpAddress = cv.CommunicationParameters as SSCPHWAddress;

                        // A candidate must be on the same device address, be a different item from
                        // the one requested, be due (its last value time plus its update period is
                        // not later than now) and have its penalty time already passed.
                        if (updaterItemAddress == sscpAddress.Address &&
                            !Object.ReferenceEquals(m_RegisteredItems[itemIndex], updaterItem) &&
                            attributes.Time + cv.UpdatePeriod <= dtNow &&
                            m_RegisteredItems[itemIndex].PenaltyRestart < dtNow)
                        {
                            m_UpdaterItemGroup.Add(m_RegisteredItems[itemIndex]);
                            m_SscpVariableGroupDefinition.Add(sscpAddress.GetVariableDefinition());
                            useDataLinker = useDataLinker ||
                                (sscpAddress.Offset != 0) ||
                                (sscpAddress.ParentTypeFamily != ParentTypeFamilyKind.Simple);

                            // The stored index moves only when the group fills. If the scan wraps
                            // around first, the next call starts from the same place.
                            if (m_SscpVariableGroupDefinition.Count >= m_VariablesPerRequest)
                            {
                                m_LastRegisteredItemIndex = itemIndex;
                                break;
                            }
                        }
                    }

                }
                while (itemIndex != m_LastRegisteredItemIndex);
            }

            // The flag is added by OR on the byte value, so any other flags in requestFlags are
            // kept.
            if (useDataLinker == true)
                requestFlags = (RALROVO.Drivers.SscpParser.ValueTransferFlags)(((byte)requestFlags) | ((byte)RALROVO.Drivers.SscpParser.ValueTransferFlags.UseDataLinker));

            return requestFlags;
        }

        /// <summary>
        /// Send data via SSCP file transfer mechanism
        /// </summary>
        /// <param name="sourceData">Stream with data that should be send</param>
        /// <param name="dataIdentification">Identification of data</param>
        /// <param name="dataSize">Size of data</param>
        /// <param name="timeStamp">Timestamp</param>
        /// <returns>True if the data was successfully send</returns>
        private bool SendDataViaFileTransfer(System.IO.Stream sourceData, string dataIdentification, uint dataSize, DateTime timeStamp)
        {
            // The CRC over the whole source stream is sent up front with the size and timestamp.
            // The same CRC closes the transfer in the finish message.
            ushort crc = RALROVO.Drivers.SscpParser.ModbusCrc.CalculateCrcStream(sourceData);
            int requestLength = m_SscpProtocolParser.CreateInitiateSendDataMessage(m_WriteBuffer, 0, dataIdentification,
                new RALROVO.Drivers.SscpParser.DataTransferProperties(dataSize, timeStamp, crc));
            m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);
            if (ReceiveResponse() && m_SscpProtocolParser.ProcessInitiateSendData(m_ReadBuffer, 0))
            {
                uint dataOffset = 0;
                bool lastChunk = false;
                int maxRetry = 3;
                uint chunkOffset = 0;
                do
                {
                    // The offset before this chunk is saved so that a synchronization error can
                    // resend the same chunk from the same place.
                    uint backDataOffset = dataOffset;
                    bool chunkSent = false;
                    // Each chunk gets up to three attempts. A chunk counts as sent only when a
                    // reply arrives and ProcessSendDataChunk does not throw.
                    for (int i = 0; i < maxRetry && !chunkSent; i++)
                    {
                        try
                        {
                            requestLength = m_SscpProtocolParser.CreateSendDataChunkMessage(m_WriteBuffer, 0, sourceData, ref dataOffset, ref lastChunk);
                            m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);
                            if (ReceiveResponse())
                            {
                                m_SscpProtocolParser.ProcessSendDataChunk(m_ReadBuffer, 0, ref chunkOffset);
                                chunkSent = true;
                            }
                        }
                        catch (RALROVO.Drivers.SscpParser.SscpErrorException ex)
                        {
                            // Only a synchronization error is retried. Any other protocol error
                            // ends the transfer at once.
                            if (ex.ErrorCode != RALROVO.Drivers.SscpParser.ErrorCodes.ChunkTransmissionSynchronizationError)
                                throw ex;

                            dataOffset = backDataOffset;
                        }
                    }
                    // When all three attempts fail, the transfer ends with a synchronization error
                    // exception.
                    if (!chunkSent)
                    {
                        // data chunk transmission failed
                        throw new RALROVO.Drivers.SscpParser.SscpErrorException(RALROVO.Drivers.SscpParser.ErrorCodes.ChunkTransmissionSynchronizationError);
                    }
                } while (!lastChunk);

                // After the last chunk, the finish message repeats the CRC so the device can check
                // the whole transfer.
                requestLength = m_SscpProtocolParser.CreateFinishSendDataMessage(m_WriteBuffer, 0, crc);
                m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);
                if (ReceiveResponse())
                {
                    m_SscpProtocolParser.ProcessFinishSendData(m_ReadBuffer, 0);
                }
            }

            return true;
        }

        /// <summary>
        /// Apply raw values to their appropriate updater items.
        /// </summary>
        /// <param name="sscpValues">List of raw values to be applied</param>
        void UpdateValues(List<RALROVO.Drivers.SscpParser.RawHiLoValue> sscpValues)
        {
            // Values are matched to m_UpdaterItemGroup by position, so the value at index i
            // belongs to the item at index i. Each is parsed by its item's elementary type and
            // stored as a good value with the current time.
            for (int i = 0; i < sscpValues.Count; i++)
            {
                SSCPHWAddress sscpAddress = m_UpdaterItemGroup[i].CommVariable.CommunicationParameters as SSCPHWAddress;
                object value = SSCPHelpers.ParseValue(sscpValues[i].Data, sscpAddress.ElementaryType);
                m_UpdaterItemGroup[i].CommVariable.SetValue(ValueSelection.Value, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.RawToEngineering);
            }
        }
    }
}
