/*
 * Drives an electronic load over a client channel with fixed 26-byte telegrams. The layout is a
 * start byte, the device address, a command byte, 22 data bytes and an 8-bit sum check.
 * RegisterData must be called before any other method here that uses the item list, because those
 * methods scan every registered item. That call also records a baseline value for each CommandOnly
 * item, which is later used for rising-edge detection. UpdateItem and WriteItem send a request and
 * check the 26-byte reply. UpdateValues then decodes the reply held in the shared m_ReadBuffer
 * into every registered variable with a matching command number. Both sending paths reuse the one
 * m_WriteBuffer, so calls must not overlap. The driver parameters hold the device address, the
 * receive timeout and the pause between requests. They are loaded from XML and saved back to it.
 */
using System.Threading;
using System.Xml;
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BKPrecision
{
    public class BKPrecisionDriver : IClientUpdatesDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// The async members run the synchronous calls to completion before returning an already
        /// finished task. This matches SupportsAsync being false.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new BKPrecisionDriverParameters();
        public string DefaultName => "bKPrecisionDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        #region DEFINICE

        /// <summary>
        /// The driver's identity, returned by both TypeId and DriverGuid.
        /// </summary>
        public static readonly Guid DriverGUID = new Guid("34BE7C6A-9E66-91BA-48C3-7CFFC5F16F2D");

        // Spojení k zařízení
        private IClientDataUpdateChannel m_ClientChannel = null;

        // Seznam položek
        private UpdaterItemsList m_RegisteredItems = null;

        // Systémové proměnné
        private BKPrecisionDriverParameters m_DriverParameters = null;

        // Buffery
        private Dictionary<CommunicationVariable, bool> m_LastSimpleCommandValues = new Dictionary<CommunicationVariable, bool>();
        private CommunicationVariable[] m_LastCommandStateIndicators = null;
        /// <summary>
        /// Only the first 26 bytes are used per telegram. m_ReadBuffer keeps the last response, and
        /// BuildWriteTelegram and UpdateValues both rely on it. A read must therefore complete
        /// before a write is built from it.
        /// </summary>
        private byte[] m_ReadBuffer = new byte[128];
        private byte[] m_WriteBuffer = new byte[128];
        private byte[] m_FloatConversionTmp = new byte[4];

        // Jiné
        private byte m_UID = 0;

        /// <summary>
        /// Comm error event
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError;

        #endregion DEFINICE

        /// <summary>
        /// Konstruktor
        /// </summary>
        public BKPrecisionDriver()
        {
            // Default parameters are created here so that a driver that is never loaded from XML
            // still has a device address and timeouts.
            m_DriverParameters = new BKPrecisionDriverParameters();
        }

        #region FUNKCE PRO IThidPartyDataUpdatingServer

        /// <summary>
        /// Zápis jedné proměnné
        /// </summary>
        /// <param name="itemToWrite">Položka k zápisu</param>
        /// <returns>Úspěšnost operace</returns>
        public bool WriteItem(UpdaterItem itemToWrite)
        {
            // The write path runs in order: reject read-only items, gate CommandOnly items on a
            // rising edge, read the block first for RW items, then send the write and check the
            // reply. An exception anywhere is reported through OnCommunicationError and returns
            // false.
            try
            {
                // Vypiš info do debug okénka
                if (m_ClientChannel.PortMonitorActive)
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Write request: " + itemToWrite.CommVariable.Name + " " +
                        itemToWrite.CommVariable.CommunicationParameters.WriteAddressString));

                // Kanál otevřít
                if (!m_ClientChannel.Opened)
                    m_ClientChannel.Open();

                // Zjisti je zda existuje
                BKPrecisionAddress addr = (BKPrecisionAddress)itemToWrite.CommVariable.CommunicationParameters;

                // Na tyhle neco poslat nemuzu
                if (addr.CommunicationType == CommunicationType.StructR)
                    return false;

                // CommandOnly items have no device state to read. The previous SetValue stored in
                // m_LastSimpleCommandValues is compared with the new one to detect a change. The
                // indexer throws for a variable that was not registered as CommandOnly in
                // RegisterData, and the catch below reports that as a communication error.
                if (addr.CommunicationType == CommunicationType.CommandOnly)
                {
                    // Prebrat stare hodnoty
                    bool oldVal = m_LastSimpleCommandValues[itemToWrite.CommVariable];                    
                    RuntimeValueAttributes attr;
                    // The requested SetValue is copied straight into Value. The displayed state
                    // follows the request whether or not a telegram is sent.
                    bool newVal = itemToWrite.CommVariable.GetBool(ValueSelection.SetValue, out attr, ValueTransformation.Reverse);
                    itemToWrite.CommVariable.SetBoolValue(ValueSelection.Value, newVal, RuntimeValueAttributes.NowAndGood, ValueTransformation.Forward);                     
                    // Teď uložit nové hodnoty
                    m_LastSimpleCommandValues[itemToWrite.CommVariable] = newVal;

                    // Only a change from false to true sends anything. For example, old false and
                    // new true falls through and is sent. Old true, or any new false, returns true
                    // without a telegram.
                    if ((oldVal == true) || 
                        (newVal == false))
                    {
                        // Pokud uz se vystridal nul na jedna pri zmene, nebo se nezmenilo nic => konec a pryc
                        if (m_ClientChannel.PortMonitorActive)
                            m_ClientChannel.LaunchDataTransmissionEvent(
                                new TransmittedDataDescription(String.Format("CommandOnly: {0} {1} => {2}",
                                    oldVal, newVal, "No Action")));
                        return true;
                    }
                    else
                        if (m_ClientChannel.PortMonitorActive)
                            m_ClientChannel.LaunchDataTransmissionEvent(
                                new TransmittedDataDescription(String.Format("CommandOnly: {0} {1} => {2}",
                                    oldVal, newVal, "Rising edge")));
                }

                // RW items refresh the whole block first, because BuildWriteTelegram copies bytes
                // 3 to 24 from m_ReadBuffer. Without this read, stale or zero bytes from an
                // earlier exchange would be written back to the device.
                if ((addr.CommunicationType == CommunicationType.StructRW) ||
                    (addr.CommunicationType == CommunicationType.SimpleRW))
                {
                    // Přečti blok a změň pouze potřebný bit
                    if (m_ClientChannel.PortMonitorActive)
                        m_ClientChannel.LaunchDataTransmissionEvent(
                            new TransmittedDataDescription("StructRW: Read before write"));

                    BuildReadTelegram(addr);
                    // The whole frame is sent: bytes 0 to 25, including the check byte.
                    m_ClientChannel.Write(m_WriteBuffer, 0, 26);

                    // Jedna se o blokovou promennou a dotaz concentratoru uspel => zpracovat celej buffer
                    if (!ReceiveAndCheckResponse())
                        return false;

                    // Variables that share this command number are updated from the fresh block
                    // before the write changes it.
                    UpdateValues(addr.CommandNo);
                }

                if (m_ClientChannel.PortMonitorActive)
                {
                    try
                    {
                        RuntimeValueAttributes attr;
                        double value = itemToWrite.CommVariable.GetDouble(ValueSelection.Value, out attr, ValueTransformation.Forward);                        
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                            String.Format("Writing value {0}", value)));
                    }
                    catch  { }
                }

                // Uloz do bufferu
                BuildWriteTelegram(itemToWrite.CommVariable);
                // The device replies to the write with a frame that ReceiveAndCheckResponse
                // validates. After that, UpdateValues(0x12) refreshes registered items whose
                // command number is 0x12 from this reply.
                m_ClientChannel.Write(m_WriteBuffer, 0, 26);

                // Naslouchani a potencialni prijem - Write command je deterministicky => ref. Concentrator manual page 12                
                if (!ReceiveAndCheckResponse())
                    return false;

                // Update parametry
                UpdateValues(0x12);
                
                return true;
            }
            catch (Exception e)
            {

                // This call is not gated on PortMonitorActive, unlike the other messages.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception: " + e.Message));

                // Vyvolej err message
                if (OnCommunicationError != null)
                    OnCommunicationError(this, itemToWrite);

                // The short pause before returning false spaces out retries after a failure.
                Thread.Sleep(50);

                return false;
            }
        }

        /// <summary>
        /// Načte jednu proměnnou
        /// </summary>
        /// <param name="itemToUpdate">Položká k načtení</param>
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            // The read path issues two IoControl calls and opens the channel if needed. It then
            // either answers a CommandOnly item locally, or sends a read telegram, validates the
            // reply and fans it out to every variable with the same command number.
            try
            {
                // Vyresetuj COMM - podle navodu koncentratoru ()
                m_ClientChannel.IoControl(3, 1);
                // Both IoControl calls are made on every update, before the check that the channel
                // is open.
                m_ClientChannel.IoControl(4, 1);
                
                // Vypiš info do debug okénka
                if (m_ClientChannel.PortMonitorActive)
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update reqeust: " + itemToUpdate.CommVariable.Name + " " +
                        itemToUpdate.CommVariable.CommunicationParameters.ReadAddressString));

                // Kanál otevřít
                if (!m_ClientChannel.Opened)
                    m_ClientChannel.Open();

                // The as-cast yields null for any other parameter type. Dereferencing that throws,
                // and the catch below reports it as a communication error.
                BKPrecisionAddress addr = itemToUpdate.CommVariable.CommunicationParameters as BKPrecisionAddress;
                if (addr.CommunicationType == CommunicationType.CommandOnly)
                {
                    // Fejk, ne pytat se concentratoru, ten to nezna, tzn. potencialni zmena neprisla
                    if (m_ClientChannel.PortMonitorActive)
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("CommandOnly - Fake reading"));

                    // Z hodnot dat na hodnoty prvku
                    RuntimeValueAttributes attr;
                    // The requested value is mirrored as the current value with no device traffic.
                    // The comparison in WriteItem therefore depends only on
                    // m_LastSimpleCommandValues.
                    object val = itemToUpdate.CommVariable.GetValue(ValueSelection.SetValue, out attr, ValueTransformation.None);
                    itemToUpdate.CommVariable.SetValue(ValueSelection.Value, val, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
                    // Chybove sekvence CommandOnly - kdyz zarizeni nepromkne prikaz
                    Thread.Sleep(50);
                    // Returns before the PauseBetweenRequests sleep. A CommandOnly update waits
                    // only the fixed 50 ms.
                    return;
                }

                // Input is cleared after the telegram is built and before it is sent. The next 26
                // bytes read are then the reply to this request rather than leftovers from an
                // earlier one.
                BuildReadTelegram(addr);

                // Vyprázdni bufferry
                m_ClientChannel.ClearInput();

                // Odeslat
                m_ClientChannel.Write(m_WriteBuffer, 0, 26);

                // Jedna se o blokovou promennou a dotaz concentratoru uspel => zpracovat celej buffer
                if (ReceiveAndCheckResponse())
                    UpdateValues(addr.CommandNo);
                else  // Chyba komunikace
                {
                    // Vyvolej err message
                    if (OnCommunicationError != null)
                        OnCommunicationError(this, itemToUpdate);
                }

                // Počkej chvili na odpoveď
                Thread.Sleep(m_DriverParameters.PauseBetweenRequests);
            }
            catch (Exception e)
            {

                // The exception path reports the item just as a failed response check does, then
                // waits 50 ms.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception: " + e.Message));

                // Vyvolej err message
                if (OnCommunicationError != null)
                    OnCommunicationError(this, itemToUpdate);

                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Inicializace ovladače
        /// </summary>
        /// <param name="init_data"></param>
        public void InitDriver(IDriverInitializationData init_data)
        {
            // Only ensures that parameters exist. The channel is not opened here; both WriteItem
            // and UpdateItem open it on demand.
            try
            {
                if (m_DriverParameters == null)
                    m_DriverParameters = new BKPrecisionDriverParameters();
            }
            catch (ClientDataUpdateChannelException)
            { // Chyba - vyvolej comm chybu
                if (OnCommunicationError != null)
                    OnCommunicationError(this, null);
            }
        }

        /// <summary>
        /// Vrati GUID nastavené v drajvru
        /// </summary>
        public Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        /// <summary>
        /// Vrací asociované prvky
        /// </summary>
        /// <param name="item">Prvek ke zkoumání</param>
        /// <param name="relation">Vazba</param>
        /// <returns>Asociované prvky</returns>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            // For ItemNeededToRead, every registered item that shares this item's command number
            // is returned, because one read telegram updates them all. The item itself is included
            // when it is registered.
            List<UpdaterItem> list = new List<UpdaterItem>();

            switch (relation)
            {
                case ItemRelation.ItemNeededToRead:
                    BKPrecisionAddress addr = item.CommVariable.CommunicationParameters as BKPrecisionAddress;

                    for (int i = 0; i < m_RegisteredItems.Count; i++)
                    {
                        BKPrecisionAddress tmpAddr = m_RegisteredItems[i].CommVariable.CommunicationParameters as
                            BKPrecisionAddress;

                        // CommandOnly items are left out because the device is never asked for
                        // them.
                        if ((tmpAddr.CommandNo == addr.CommandNo) && (tmpAddr.CommunicationType != CommunicationType.CommandOnly))
                            list.Add(m_RegisteredItems[i]);
                	}
		            break;
	            default:
                    // Není naváza, vrať prázdný seznam
                    break;
            }

            // Any other relation returns an empty array, never null.
            return list.ToArray();
        }

        /// <summary>
        /// Registrace dat k driveru
        /// </summary>
        /// <param name="items_list">Položky na registraci</param>
        public void RegisterData(UpdaterItemsList items_list)
        {
            // Ukládat 
            m_RegisteredItems = items_list;

            // Vytvořit seznam CommandOnly hodnot
            m_LastSimpleCommandValues.Clear();            
            // Builds the edge-detection baseline from each CommandOnly item's current SetValue.
            // Dictionary.Add throws if the same CommunicationVariable appears twice in the list.
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                BKPrecisionAddress addr = (BKPrecisionAddress)m_RegisteredItems[i].CommVariable.CommunicationParameters;
                if (addr.CommunicationType == CommunicationType.CommandOnly)
                {
                    RuntimeValueAttributes attr;
                    m_LastSimpleCommandValues.Add(m_RegisteredItems[i].CommVariable, 
                        m_RegisteredItems[i].CommVariable.GetBool(ValueSelection.SetValue, out attr, ValueTransformation.Reverse));
                } 
            }
        }
        
        /// <summary>
        /// Funkce pro zpracování speciálních funkcí
        /// </summary>
        /// <param name="in_params">Vstupní parametry</param>
        /// <param name="out_params">Výstupní parametry</param>
        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            // Bez navratovych hodnot
            out_params = null;
        }

        /// <summary>
        /// Closes the channel if one is attached. Later reads or writes reopen it through their
        /// Opened check.
        /// </summary>
        public void StopDriver()
        {
            if (m_ClientChannel != null)
                m_ClientChannel.Close();
        }

        #endregion FUNKCE PRO IThidPartyDataUpdatingServer

        #region FUNKCE PRO IDataUpdatingIntf

        /// <summary>
        /// Vrati spojeni
        /// </summary>
        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }
            set
            {
                // A channel that does not implement IClientDataUpdateChannel is stored as null.
                m_ClientChannel = value as IClientDataUpdateChannel;
            }
        }

        /// <summary>
        /// Parametry privatniho ovladace
        /// </summary>
        public IDriverParameters DriverParameters
        {
            get
            {
                return m_DriverParameters;
            }
            set
            {
                // Parameters of any other type are stored as null. SaveToXML and InitDriver
                // recreate defaults in that case.
                m_DriverParameters = value as BKPrecisionDriverParameters;
            }
        }

        /// <summary>
        /// Popisek driveru
        /// </summary>
        public string DriverDescription
        {
            get
            {
                return "BK Precision - DC electronic load";
            }
        }

        /// <summary>
        /// Funkce vracejici, zda instance drajveru podporuje zvoleny typ spojeni
        /// </summary>
        /// <param name="channel_type_guid">GUID typu komunikacniho aktivniho prvku</param>
        /// <returns></returns>
        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Exactly one channel type GUID is accepted.
            if (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"))
                return true;

            return false;
        }

        /// <summary>
        /// Metoda pro načítání konfigurace z xml jednotlivých bloků
        /// </summary>
        /// <param name="reader">XmlReader</param>
        public void LoadFromXML(XmlReader reader)
        {
            // Starts from fresh defaults. An element that is missing, empty or unparsable leaves
            // its default in place, because each parse error is swallowed.
            m_DriverParameters = new BKPrecisionDriverParameters();

            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    switch (reader.LocalName)
                    {
                        case "ReceiveTimeout":
                            try
                            {
                                m_DriverParameters.ReceiveTimeout = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;

                        case "PauseBetweenRequests":
                            try
                            {
                                m_DriverParameters.PauseBetweenRequests = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;

                        case "DeviceAddress":
                            try
                            {
                                m_DriverParameters.DeviceAddress = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;
                        }
                }
                // Reading stops at the closing DriverParams element.
                if ((reader.LocalName == "DriverParams") && (reader.NodeType == XmlNodeType.EndElement))
                    break;
            }
        }

        /// <summary>
        /// Nacitani adresovych parametru z XMLTextReaderu
        /// </summary>
        /// <param name="variable">Nacitena promenna</param>
        /// <param name="comm_params_reader">Vstupni XML streamreader</param>
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            // Each variable gets its own new address object, filled from the XML that follows.
            BKPrecisionAddress addr = new BKPrecisionAddress();
            addr.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = addr;
        }

        /// <summary>
        /// Vytvoř novou instanci adresních parametrů
        /// </summary>
        /// <param name="variable">Komunikační proměnná k obsazení</param>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            // A null variable is ignored.
            if (variable != null)
                variable.CommunicationParameters = new BKPrecisionAddress();
        }

        /// <summary>
        /// Uložení drajveru do xml streamu
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public void SaveToXML(XmlWriter writer)
        {
            // Writes the same three element names that LoadFromXML reads, so saved settings load
            // back unchanged.
            if (m_DriverParameters == null)
                m_DriverParameters = new BKPrecisionDriverParameters();

            // Zapsat do xml streamu
            writer.WriteElementString("ReceiveTimeout", XmlConvert.ToString(m_DriverParameters.ReceiveTimeout));
            writer.WriteElementString("PauseBetweenRequests", XmlConvert.ToString(m_DriverParameters.PauseBetweenRequests));
            writer.WriteElementString("DeviceAddress", XmlConvert.ToString(m_DriverParameters.DeviceAddress));
        }

        #endregion FUNKCE PRO IDataUpdatingIntf

        #region PRIVATNI FUNKCE

        /// <summary>
        /// Layout: byte 0 is the LeftBracket start byte, byte 1 the device address, byte 2 the
        /// command, bytes 3 to 24 zero and byte 25 the check. Example: device 1 and a StructR item
        /// with command 0x17 give AA 01 17, then zeros, then 0xAA+0x01+0x17 = 0xC2.
        /// </summary>
        private void BuildReadTelegram(BKPrecisionAddress address)
        {
            m_WriteBuffer[0] = (byte)ConstProperties.LeftBracket;

            // Adresa zarizeni
            m_WriteBuffer[1] = (byte)m_DriverParameters.DeviceAddress;

            // Cislo jednoploseho bufferu
            switch (address.CommunicationType)
            {
                case CommunicationType.CommandOnly:
                case CommunicationType.StructR:
                    m_WriteBuffer[2] = (byte)address.CommandNo;
                    break;
                case CommunicationType.StructRW:
                // RW items are read with the next command number and written with their own. For
                // command 0x17, the read uses 0x18 and the write uses 0x17.
                case CommunicationType.SimpleRW:
                    // Dle R&W tabulky se navaze na A2 x A3
                    m_WriteBuffer[2] = (byte)(address.CommandNo + 1);
                    break;
            }            

            // Vyplnit ctyri neuvedene byvy
            for (int i = 3; i < 25; i++)
                m_WriteBuffer[i] = 0;

            // CRC
            m_WriteBuffer[25] = BKPrecisionHelpers.CalculateCrc(m_WriteBuffer);
        }

        /// <summary>
        /// Uses the same header as the read telegram. Byte 2 is always the item's own command
        /// number, and the value is placed at DataOffset with the width given by DataType.
        /// </summary>
        private void BuildWriteTelegram(CommunicationVariable commVar)
        {
            BKPrecisionAddress address = (BKPrecisionAddress)commVar.CommunicationParameters;
            m_WriteBuffer[0] = (byte)ConstProperties.LeftBracket;

            // Adresa zarizeni
            m_WriteBuffer[1] = (byte)m_DriverParameters.DeviceAddress;

            // Dle R&W tabulky navazuju na CR
            m_WriteBuffer[2] = (byte)address.CommandNo;

            // Vyplnit blok 27 neuvedenymi byty
            for (int i = 3; i < 25; i++)
                m_WriteBuffer[i] = 0;

            // CommandOnly writes the low byte of the command number as the value, over an
            // otherwise zero block.
            if (address.CommunicationType == CommunicationType.CommandOnly)
            {
                BKPrecisionHelpers.SetValueToBuffer(address.DataOffset, address.CommandOnlyValue, m_WriteBuffer, address.DataType);
            }
            else
            {
                // Nakopirovat blok 27
                for (int i = 3; i < 25; i++)
                    m_WriteBuffer[i] = m_ReadBuffer[i];

                // Poslat hodnotu
                RuntimeValueAttributes attr;
                // Other types start from the block last read, so only the bytes at DataOffset
                // change. The SetValue is taken in device units through the reverse
                // transformation.
                long val = commVar.GetInt64(ValueSelection.SetValue, out attr, ValueTransformation.Reverse);                
                BKPrecisionHelpers.SetValueToBuffer(address.DataOffset, val, m_WriteBuffer, address.DataType);
            }

            // CRC
            m_WriteBuffer[25] = BKPrecisionHelpers.CalculateCrc(m_WriteBuffer); ;
        }

        /// <summary>
        /// Checks run in order: exactly 26 bytes within ReceiveTimeout, the sum of bytes 0 to 24
        /// equal to byte 25, byte 1 equal to the configured device address, and, when byte 2 is
        /// 0x12, byte 3 equal to 0x80. The first failure returns false, with a message when the
        /// port monitor is active.
        /// </summary>
        private bool ReceiveAndCheckResponse()
        {
            // Naslouchani a potencialni prijem
            int lenght = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 26, TimeSpan.FromMilliseconds(m_DriverParameters.ReceiveTimeout));
            // A short or late reply is discarded from the input, so its tail cannot shift the
            // framing of the next response.
            if (lenght != 26)
            {
                m_ClientChannel.ClearInput();

                if (m_ClientChannel.PortMonitorActive)
                    m_ClientChannel.LaunchDataTransmissionEvent(
                        new TransmittedDataDescription("Response timeout."));

                return false;
            }

            // Overit CRC
            if (BKPrecisionHelpers.CalculateCrc(m_ReadBuffer) != m_ReadBuffer[25])
            {
                if (m_ClientChannel.PortMonitorActive)
                    m_ClientChannel.LaunchDataTransmissionEvent(
                        new TransmittedDataDescription(String.Format("Bad CRC. Expected {0}. In response {1}",
                            BKPrecisionHelpers.CalculateCrc(m_ReadBuffer), m_ReadBuffer[25])));

                return false;
            }

            // Overit adresu
            if (m_ReadBuffer[1] != m_DriverParameters.DeviceAddress)
            {
                if (m_ClientChannel.PortMonitorActive)
                    m_ClientChannel.LaunchDataTransmissionEvent(
                        new TransmittedDataDescription(String.Format("Bad device address. Expected {0}. In response {1}",
                            m_DriverParameters.DeviceAddress, m_ReadBuffer[1])));

                return false;
            }

            // Kdyz se jedna o CommandOnly tak testovat exception u prikazu write
            if ((m_ReadBuffer[2] == 0x12) && (m_ReadBuffer[3] != 0x80))
            {
                if (m_ClientChannel.PortMonitorActive)
                    m_ClientChannel.LaunchDataTransmissionEvent(
                        new TransmittedDataDescription(String.Format("Cannot execute command - exception code = {0}.",
                            m_ReadBuffer[3])));

                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Writes the response in m_ReadBuffer into every registered variable whose command number
        /// equals commandNo. The values go through the forward transformation and are marked
        /// current and good.
        /// </summary>
        private void UpdateValues(int commandNo)
        {
            // Zpracovat buffer - pro kazdou promennou naplnit vsechny registrovane parametry
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                BKPrecisionAddress addr = m_RegisteredItems[i].CommVariable.CommunicationParameters as
                    BKPrecisionAddress;

                // Items whose CommunicationBlock value is odd are skipped even when the command
                // number matches.
                if ((addr.CommandNo == commandNo) && (((int)m_RegisteredItems[i].CommVariable.CommunicationBlock & 1) != 1))
                {
                    // Update
                    CommunicationVariable val = m_RegisteredItems[i].CommVariable;
                    // Decodes the value at the item's offset with its width. For example, SHORT at
                    // offset 5 with bytes 0x01 0x2C gives 300.
                    long newVal = BKPrecisionHelpers.GetValueFromBuffer(addr.DataOffset, m_ReadBuffer, addr.DataType);
                    val.SetInt64Value(ValueSelection.Value, newVal, RuntimeValueAttributes.NowAndGood, ValueTransformation.Forward);

                    if (m_ClientChannel.PortMonitorActive)
                    {
                        // Debug info
                        try
                        {
                            RuntimeValueAttributes attr;
                            double value = val.GetDouble(ValueSelection.Value, out attr, ValueTransformation.Forward);
                            m_ClientChannel.LaunchDataTransmissionEvent(
                                    new TransmittedDataDescription(string.Format("UP: {0} {1} val={2} transVal={3}",
                                        val.Name, addr.ReadAddressString, newVal, value)));
                        }
                        catch { }
                    }
                }
            }
        }

        #endregion PRIVATNI FUNKCE
    }
}
