/*
 * Connects a SCADA runtime's communication variables to DALI lighting commands, which a background
 * communication thread sends over a client channel. DALIUpdateDriver keeps a table of the last raw
 * value of each registered item. RegisterData fills that table, hands read-only items to the
 * thread and starts it. WriteItem compares new values against the table and enqueues commands, and
 * UpdateItem copies current values into alarming values. AssociatedChannel must be set before
 * InitDriver, which passes the channel and parameters to the thread; RegisterData then starts the
 * thread, and StopDriver stops it. DALIHWAddress holds each variable's address, command and
 * variable type, with XML persistence and address strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using System.Xml;

using ValueQuality = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality;
using ValueTransformation = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueTransformation;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.DALI
{
    #region DaliUpdateDriver Class
    /// <summary>
    /// The driver never sends DALI traffic itself: it decides when a write is worth sending and
    /// hands it to m_DALICommThread, which owns all channel I/O.
    /// </summary>
    public class DALIUpdateDriver : IClientUpdatesDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs the synchronous UpdateItem and returns an already-completed task, consistent with
        /// SupportsAsync being false.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        /// <summary>
        /// Wraps WriteItem, so the task's result is always true.
        /// </summary>
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new DALIDriverParams();
        public string DefaultName => "dALIUpdateDriver";
        /// <summary>
        /// Persistence goes through the legacy XML path, so LoadFromXML and SaveToXML must stay
        /// symmetric.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// TypeId, DriverGuid and DALIHWAddress.DriverGuid all return this value, which ties the
        /// address objects to this driver.
        /// </summary>
        public static readonly Guid DriverGUID = new Guid("233a8acc-6a46-4024-9a2f-ccd10d36a993");

        private IClientDataUpdateChannel m_ClientChannel = null;
        private UpdaterItemsList m_RegisteredItems = null;
        /// <summary>
        /// Keyed by the UpdaterItem instances given to RegisterData and read by direct indexing in
        /// WriteItem, so an item that was never registered throws on lookup and ends in WriteItem's
        /// catch block.
        /// </summary>
        private Dictionary<UpdaterItem, Int64> m_LastValuesTable = new Dictionary<UpdaterItem, Int64>(); // Support for last value storage
        private byte[] m_WriteBuffer = null;
        private byte[] m_ReadBuffer = null;
        private DALIDriverParams m_DriverParameters = null;
        /// <summary>
        /// Created together with the driver. It gets its channel and parameters in InitDriver and
        /// its item list in RegisterData, immediately before Start.
        /// </summary>
        private DALICommunicationThread m_DALICommThread = new DALICommunicationThread();

        public DALIUpdateDriver()
        {
            m_DriverParameters = new DALIDriverParams();
            m_WriteBuffer = new byte[512];
            m_ReadBuffer = new byte[512];
        }
        #region Driver Functions
        /// <summary>
        /// Read-only items are accepted without sending anything. Edge commands (numbers 0 to 8,
        /// unless the address type is DirectArcPowerControl) enqueue only on a 0 to positive
        /// transition: last 0 and new 1 sends; last 1 and new 2 sends nothing; 1 then 0 then 1
        /// sends again. All other items enqueue whenever the raw value differs from the stored one.
        /// </summary>
        public bool WriteItem(UpdaterItem itemToWrite)
        {
            try
            {
                RuntimeValueAttributes attr;
                DALIHWAddress addr = (DALIHWAddress)itemToWrite.CommVariable.CommunicationParameters;
                if (addr.VariableType == DALIVariableType.ReadOnly_16 || addr.VariableType == DALIVariableType.ReadOnly_8)
                {
                    return true;
                }

                // Raw values are compared because RegisterData seeds the table with raw values
                // too.
                Int64 real_val = itemToWrite.CommVariable.GetInt64(ValueSelection.CurrentValue, out attr, ValueTransformation.Raw);
                // Direct arc power items are excluded, so a change to their value is sent every
                // time even when their command number falls in the edge range.
                if (IsEdgeOrientedCommand(addr.CommandNumber) && addr.AddressType != DALIAddressType.DirectArcPowerControl)
                {
                    if (m_LastValuesTable[itemToWrite] == 0 && real_val > 0)
                    {
                        m_DALICommThread.EnqueueCommand(itemToWrite, addr.VariableType);
                    }

                    // Stored even when nothing is enqueued, so a drop back to 0 re-arms the next
                    // rising edge.
                    m_LastValuesTable[itemToWrite] = real_val;
                }
                else
                {
                    if (m_LastValuesTable[itemToWrite] != real_val)
                    {
                        m_DALICommThread.EnqueueCommand(itemToWrite, addr.VariableType);
                        // Updated only alongside an enqueue; an unchanged value leaves the table
                        // as it is.
                        m_LastValuesTable[itemToWrite] = real_val;
                    }
                }                
            }
            catch (Exception e)
            {
                // Exceptions surface only as a port monitor event carrying the stack trace; with
                // the monitor off they are dropped.
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Unhandled exception: " + e.StackTrace));
                }
            }

            // The caller is told success once the command is queued, without waiting for the
            // device to answer.
            return true;
        }

        /// <summary>
        /// Ignores itemToUpdate and walks every registered item on each call. For each writable
        /// item it copies the raw current value into the alarming value under RangeLimited
        /// transformation; read-only items are left alone here.
        /// </summary>
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            try
            {
                RuntimeValueAttributes mycalc_attr;
                for (int i = 0; i < m_RegisteredItems.Count; i++)
                {
                    CommunicationVariable commVar = m_RegisteredItems[i].CommVariable;
                    // The 'as' cast means items whose parameters are not DALI addresses are
                    // skipped instead of throwing.
                    DALIHWAddress addr = m_RegisteredItems[i].CommVariable.CommunicationParameters as DALIHWAddress;
                    if (commVar != null && addr != null)
                    {
                        if (addr.VariableType != DALIVariableType.ReadOnly_16 && addr.VariableType != DALIVariableType.ReadOnly_8)
                        {
                            Int64 real_val = m_RegisteredItems[i].CommVariable.GetInt64(ValueSelection.CurrentValue, out mycalc_attr, ValueTransformation.Raw);
                            // The existing alarming attributes are read first and written back
                            // with the new value, so its quality and timestamp carry over.
                            RuntimeValueAttributes attr = m_RegisteredItems[i].CommVariable.GetValueData(ValueSelection.AlarmingValue);
                            m_RegisteredItems[i].CommVariable.SetInt64Value(ValueSelection.AlarmingValue, real_val, attr, ValueTransformation.RangeLimited);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Unhandled exception: " + e.StackTrace));
                }
            }
        }

        private CommunicationErrorDelegate m_CommunicationError;
        /// <summary>
        /// Both accessors are synchronized on the instance, so handlers added or removed from
        /// different threads are not lost.
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_CommunicationError += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_CommunicationError -= value;
            }
        }

        /// <summary>
        /// Needs AssociatedChannel already set. A ClientDataUpdateChannelException from Open raises
        /// OnCommunicationError with null arguments, and initialization continues, so the thread
        /// still receives the channel. Other exceptions propagate.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new DALIDriverParams();
            }

            try
            {
                m_ClientChannel.Open();
            }
            catch (ClientDataUpdateChannelException)
            {
                if (m_CommunicationError != null)
                {
                    m_CommunicationError(this, null);
                }
            }

            if (m_DriverParameters == null)
            {
                m_DriverParameters = new DALIDriverParams();
            }

            // These must be in place before RegisterData calls Start on the thread.
            m_DALICommThread.ClientChannel = m_ClientChannel;
            m_DALICommThread.DriverParameters = m_DriverParameters;
        }

        public Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        public String DriverDescription
        {
            get { return "DALI - M090 converter"; }
        }

        /// <summary>
        /// Accepts exactly one channel type id; every other channel type is rejected.
        /// </summary>
        public bool SupportsChannel(Guid channel_type_guid)
        {
            if (channel_type_guid == new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Items have no relations; null is returned, not an empty array.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            return null;
        }

        /// <summary>
        /// Clearing the table and the thread's read-only list first lets a repeated registration
        /// start from scratch.
        /// </summary>
        public void RegisterData(UpdaterItemsList items_list)
        {
            m_LastValuesTable.Clear();
            m_DALICommThread.InitReadOnlyCommandList();
            // The force-write variable is looked up in the parent CommDataList of the first item,
            // so this branch needs a non-empty list whose first variable belongs to such a list.
            // If the id is not found, the thread's previous ForceWriteVariable stays as it was.
            if (m_DriverParameters.ForceWriteVariable != Guid.Empty)
            {
                CommDataList list = items_list[0].CommVariable.ParentStructure as CommDataList;
                VariableItem varItem = list.Variables[m_DriverParameters.ForceWriteVariable];
                if (varItem != null)
                {
                    m_DALICommThread.ForceWriteVariable = varItem.EngineVariable;
                }
            }
            else
            {
                m_DALICommThread.ForceWriteVariable = null;
            }
            for (int i = 0; i < items_list.Count; i++)
            {
                RuntimeValueAttributes attr;
                CommunicationVariable commVar = items_list[i].CommVariable;

                // Seeds the last-value table with the raw current value, so the first WriteItem
                // only sends on a change from it. Add throws if the same item appears twice in the
                // list.
                m_LastValuesTable.Add(items_list[i],
                    commVar.GetInt64(ValueSelection.CurrentValue, out attr, ValueTransformation.Raw));

                DALIHWAddress addr = commVar.CommunicationParameters as DALIHWAddress;
                // Read-only items are handed to the thread's read-only command list; all others
                // are treated as writable.
                if (addr.VariableType == DALIVariableType.ReadOnly_16 || addr.VariableType == DALIVariableType.ReadOnly_8)
                {
                    m_DALICommThread.AddReadOnlyCommand(items_list[i]);
                }
                else
                {
                    Int64 real_val = commVar.GetInt64(ValueSelection.AlarmingValue, out attr, ValueTransformation.RangeLimited);
                    // For writable items, a simulation-set flag on the alarming value is replaced
                    // by Good quality, keeping the original timestamp.
                    if ((attr.Quality & ValueQuality.SimulationSet) == ValueQuality.SimulationSet)
                    {
                        commVar.SetValueData(ValueSelection.AlarmingValue,
                            new RuntimeValueAttributes(attr.Time, ValueQuality.Good));
                    }
                }
            }
            // The list is stored and passed to the thread only after the loop, immediately before
            // Start.
            m_RegisteredItems = items_list;
            m_DALICommThread.RegisteredItems = m_RegisteredItems;
            m_DALICommThread.Start();
        }

        /// <summary>
        /// No special functions are supported; callers always get null back.
        /// </summary>
        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        public void StopDriver()
        {
            m_DALICommThread.Stop();
            // The check lets StopDriver run even when no channel was ever assigned.
            if (m_ClientChannel != null)
            {
                m_ClientChannel.Close();
            }
        }
        #endregion

        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
            {
                // The new address has the defaults from SetDefaultParameters: Individual, address
                // 0, command 0, WriteOnly.
                variable.CommunicationParameters = new DALIHWAddress();
            }
        }

        public IDataUpdateChannel AssociatedChannel
        {
            get { return m_ClientChannel; }
            set
            {
                // null fails the 'is' test too, so clearing the channel with null throws.
                if (!(value is IClientDataUpdateChannel))
                {
                    throw new ArgumentException("DALI driver: Channel must implement IClientDataUpdateChannel");
                }
                m_ClientChannel = value as IClientDataUpdateChannel;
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
                // An object of any other parameter type becomes null; InitDriver and SaveToXML
                // replace null with defaults.
                m_DriverParameters = value as DALIDriverParams;
            }
        }

        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            // Each load builds a fresh address, replacing any parameters the variable already had.
            DALIHWAddress commParams = new DALIHWAddress();
            commParams.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = commParams;
        }

        /// <summary>
        /// Always starts from a new DALIDriverParams, so elements that are missing or empty keep
        /// its defaults and unknown elements are ignored. Unparsable values fall back to 5000 ms,
        /// 200 ms, 5000 ms and Guid.Empty. Reading stops at the closing DriverParams element, or
        /// when the reader runs out.
        /// </summary>
        public void LoadFromXML(XmlReader reader)
        {
            m_DriverParameters = new DALIDriverParams();
            if (m_DriverParameters != null)
            {
                while (Auxiliary.ReadAndMoveToContent(reader))
                {
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        switch (reader.LocalName)
                        {
                            case "CommandExecutionTimeout":
                                try
                                {
                                    // The element holds an integer count of milliseconds; for
                                    // example "250" becomes 250 ms.
                                    m_DriverParameters.CommandExecutionTimeout =
                                        TimeSpan.FromMilliseconds(XmlConvert.ToInt32(reader.ReadString()));
                                }
                                catch
                                {
                                    m_DriverParameters.CommandExecutionTimeout = TimeSpan.FromMilliseconds(5000);
                                }
                                break;

                            case "DelayBeforeCommandExecutionCheck":
                                try
                                {
                                    m_DriverParameters.DelayBeforeCommandExecutionCheck =
                                        TimeSpan.FromMilliseconds(XmlConvert.ToInt32(reader.ReadString()));
                                }
                                catch
                                {
                                    m_DriverParameters.DelayBeforeCommandExecutionCheck = TimeSpan.FromMilliseconds(200);
                                }
                                break;

                            case "ModbusResponseTimeout":
                                try
                                {
                                    m_DriverParameters.ModbusResponseTimeout =
                                        TimeSpan.FromMilliseconds(XmlConvert.ToInt32(reader.ReadString()));
                                }
                                catch
                                {
                                    m_DriverParameters.ModbusResponseTimeout = TimeSpan.FromMilliseconds(5
                                            * 1000);
                                }
                                break;

                            case "ForceWriteVariable":
                                try
                                {
                                    // The text is parsed as a Guid; any malformed text leaves the
                                    // variable unset (Guid.Empty), which RegisterData treats as no
                                    // force-write variable.
                                    m_DriverParameters.ForceWriteVariable = new Guid(reader.ReadString());
                                }
                                catch
                                {
                                    m_DriverParameters.ForceWriteVariable = Guid.Empty;
                                }
                                break;


                        }
                    }

                    // This check runs after the element handling on every node, so the loop ends
                    // as soon as the closing DriverParams tag is reached.
                    if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the four elements that LoadFromXML recognizes. Null parameters are replaced with
        /// defaults first, so the save always produces all four.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new DALIDriverParams();
            }

            writer.WriteElementString("CommandExecutionTimeout", XmlConvert.ToString(m_DriverParameters.CommandExecutionTimeout.TotalMilliseconds));
            writer.WriteElementString("DelayBeforeCommandExecutionCheck", XmlConvert.ToString(m_DriverParameters.DelayBeforeCommandExecutionCheck.TotalMilliseconds));
            writer.WriteElementString("ModbusResponseTimeout", XmlConvert.ToString(m_DriverParameters.ModbusResponseTimeout.TotalMilliseconds));
            writer.WriteElementString("ForceWriteVariable", XmlConvert.ToString(m_DriverParameters.ForceWriteVariable));
        }

        /// <summary>
        /// Command numbers 0 through 8 inclusive count as edge-triggered: 5 gives true, 9 gives
        /// false.
        /// </summary>
        private bool IsEdgeOrientedCommand(Int32 commandNo)
        {
            if (commandNo >= 0 && commandNo <= 8)
            {
                return true;
            }

            return false;
        }
    }
    #endregion

    #region DaliHWAddress Class
    /// <summary>
    /// Only DirectArcPowerControl lacks a write address string; the address strings are built from
    /// these values.
    /// </summary>
    public enum DALIAddressType
    {
        Individual = 0,
        Group = 1,
        Broadcast = 2,
        DirectArcPowerControl = 3
    }
    /// <summary>
    /// ReadOnly_8 and ReadOnly_16 are the only values that the driver treats as read-only; every
    /// other value goes through WriteItem's change or edge logic.
    /// </summary>
    public enum DALIVariableType
    {
        WriteOnlyRisingEdgeSense = 0,
        WriteOnlyRisingEdgeSenseBuffered = 1,
        WriteOnly = 2,
        ReadOnly_8 = 3,
        ReadOnly_16 = 4,
        // The name the communication thread gives the first write type.
        Undefined = WriteOnlyRisingEdgeSense
    }

    public class DALIHWAddress : ICommunicationParameters
    {
        public string DefaultName => "dALIHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// Uses the reflection GUID of the runtime type, not DALIUpdateDriver.DriverGUID.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        #region Address Members
        private DALIAddressType m_AddressType;
        private byte m_Address;
        private byte m_CommandNumber;
        private DALIVariableType m_VariableType;

        public DALIAddressType AddressType
        {
            get { return m_AddressType; }
            set { m_AddressType = value; }
        }

        public byte Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        public byte CommandNumber
        {
            get { return m_CommandNumber; }
            set { m_CommandNumber = value; }
        }

        public DALIVariableType VariableType
        {
            get { return m_VariableType; }
            set { m_VariableType = value; }
        }

        public DALIHWAddress()
        {
            SetDefaultParameters();
        }

        #endregion

        #region ICommunicationParameters implementation
        /// <summary>
        /// Enums are written by name and bytes as numbers, the same forms
        /// LoadCommunicationParametersFromXML parses back.
        /// </summary>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("AddressType", Enum.GetName(typeof(DALIAddressType), m_AddressType));
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
            text_writer.WriteElementString("CommandNumber", XmlConvert.ToString(m_CommandNumber));
            text_writer.WriteElementString("VariableType", Enum.GetName(typeof(DALIVariableType), m_VariableType));
        }

        public Guid DriverGuid
        {
            get { return DALIUpdateDriver.DriverGUID; }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        /// <summary>
        /// With address 5 and command 3, Individual gives "5-I|3", Group gives "5-G|3", Broadcast
        /// drops the address and gives "B|3", and DirectArcPowerControl drops the command and gives
        /// "DC|5".
        /// </summary>
        public string ReadAddressString
        {
            get
            {
                switch (m_AddressType)
                {
                    case DALIAddressType.Individual:
                        return string.Format("{0}-I|{1}", m_Address, m_CommandNumber);
                    case DALIAddressType.Group:
                        return string.Format("{0}-G|{1}", m_Address, m_CommandNumber);
                    case DALIAddressType.Broadcast:
                        return string.Format("B|{0}", m_CommandNumber);
                    case DALIAddressType.DirectArcPowerControl:
                        return string.Format("DC|{0}", m_Address);
                }

                // Reached only for an AddressType value outside the declared members.
                return "";
            }
        }

        /// <summary>
        /// Same formats as ReadAddressString, but with no DirectArcPowerControl case, so such
        /// addresses get an empty write string.
        /// </summary>
        public string WriteAddressString
        {
            get
            {
                switch (m_AddressType)
                {
                    case DALIAddressType.Individual:
                        return string.Format("{0}-I|{1}", m_Address, m_CommandNumber);
                    case DALIAddressType.Group:
                        return string.Format("{0}-G|{1}", m_Address, m_CommandNumber);
                    case DALIAddressType.Broadcast:
                        return string.Format("B|{0}", m_CommandNumber);
                }

                return "";
            }
        }

        /// <summary>
        /// Loading is all or nothing: it starts from defaults, reads elements until the closing
        /// CommParams tag, and if any value fails to parse (a byte outside 0 to 255, an unknown
        /// enum name) all four fields go back to defaults. For example, Address "300" also discards
        /// a valid AddressType read earlier. Empty elements keep their defaults.
        /// </summary>
        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            bool setting_error = false;

            SetDefaultParameters();
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            {
                                try
                                {
                                    Address = XmlConvert.ToByte(comm_params_reader.ReadString());
                                }
                                catch
                                {
                                    setting_error = true;
                                }
                                break;
                            }

                        case "AddressType":
                            {
                                try
                                {
                                    AddressType = (DALIAddressType)Enum.Parse(typeof(DALIAddressType),
                                        comm_params_reader.ReadString());
                                }
                                catch
                                {
                                    setting_error = true;
                                }
                                break;
                            }

                        case "CommandNumber":
                            {
                                try
                                {
                                    CommandNumber = XmlConvert.ToByte(comm_params_reader.ReadString());
                                }
                                catch
                                {
                                    setting_error = true;
                                }
                                break;
                            }

                        case "VariableType":
                            {
                                try
                                {
                                    // Parsing "Undefined" yields WriteOnlyRisingEdgeSense, since
                                    // both names share the same value.
                                    VariableType = (DALIVariableType)Enum.Parse(typeof(DALIVariableType),
                                        comm_params_reader.ReadString());                                    
                                }
                                catch
                                {
                                    setting_error = true;
                                }
                                break;
                            }
                    }
                }
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }

            if (setting_error)
            {
                SetDefaultParameters();
            }
        }

        /// <summary>
        /// New addresses default to WriteOnly, so they are change-triggered writable items until
        /// configured otherwise.
        /// </summary>
        private void SetDefaultParameters()
        {
            m_AddressType = DALIAddressType.Individual;
            m_Address = 0;
            m_CommandNumber = 0;
            m_VariableType = DALIVariableType.WriteOnly;
        }

        /// <summary>
        /// All four fields are value types, so the clone shares no state with this instance.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            DALIHWAddress ret_val = new DALIHWAddress();

            ret_val.AddressType = this.m_AddressType;
            ret_val.CommandNumber = this.m_CommandNumber;
            ret_val.Address = this.m_Address;
            ret_val.VariableType = this.m_VariableType;

            return ret_val;
        }

        /// <summary>
        /// Returns a default-constructed description.
        /// </summary>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

        #endregion

    }
    #endregion

}
