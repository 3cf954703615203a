namespace RALROVO.SCADA.Shared.Data
{
    using RALROVO.Core.Persistence.Serialization;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Has the same fields as <see cref="DataPoint"/> except not accessible by user - internal in project. Used for two way communication between client and 
    /// server - only references are changed; optionally also time stamps. 
    /// 
    /// Work process: Client creates and sends request to get this data. Server receives request, creates <see cref="DataPointValueItem"/>, fills it with data 
    /// and sends it back to client. Client receives it in <see cref="DataPointValueItem"/> - copies data from received <see cref="DataPointValueItem"/> to 
    /// appropriate <see cref="DataPoint"/>s.  
    /// 
    /// Work process for OPC client polling loop: OPC client creates and sends request to get this data for defined datapoints. Server receives request, 
    /// creates <see cref="DataPointValueItem"/> for defined datapoints, fills it with data and sends it back to client. Client receives it in 
    /// <see cref="DataPointValueItem"/> - copies data from received <see cref="DataPointValueItem"/> to appropriate <see cref="DataPoint"/>s in the loop 
    /// table.  
    /// </summary>
    [SerializationGuid("37167406-7669-42e4-80D6-FB2815BE7E8F")]
    public class DataPointValueItem : IRalrovoSerializable
    {
        #region Constants

        /// <summary>
        /// Serialization parameter, Boolean value (ENPortal only uses this parameter).
        /// </summary>
        public const string SerializeAlarmsSerializationParameter = "serAlarms";

        /// <summary>
        /// Serialization parameter, Boolean value (ENPortal only uses this parameter).
        /// </summary>
        public const string SerializeBlocksSerializationParameter = "serBlocks";

        /// <summary>
        /// Serialization parameter, Boolean value (ENPortal only uses this parameter).
        /// </summary>
        public const string SerializePendingActionsSerializationParameter = "serPendActs";

        /// <summary>
        /// Serialization parameter, Boolean value (ENPortal only uses this parameter).
        /// </summary>
        public const string SerializePropertiesSerializationParameter = "serProps";

        /// <summary>
        /// Serialization parameter, DateTime value (ENPortal only uses both serialization and deserialization of this parameter).
        /// </summary>
        public const string DataxDateTimeFilterSerializationParameter = "serDataxDTFilter";

        #endregion

        #region Fields

        /// <summary>
        /// Server-side reference, set only by the DataPoint constructor. It stays null for
        /// client-built and deserialized items, and WriteTo uses it to decide whether to take the
        /// data point's alarm/block lock.
        /// </summary>
        private DataPoint m_Dp_JustForServerUsage;

        private Alarm m_Alarm;

        private Block m_Block;

        private Guid m_DataPointId;

        private List<DPValueProperty> m_Properties;

        private PendingActionItem[] m_PendingActions;

        private bool m_SerializeAlarm;

        private bool m_SerializeBlock;

        #endregion

        #region Methods

        /// <summary>
        /// Disable <see cref="Alarm"/> serialization, cheaper for slow connections (<see cref="SerializeAlarmsSerializationParameter"/> = <see cref="bool"/>).
        /// </summary>
        public void DisableSerializeAlarm()
        {
            // This only clears the item's own flag. WriteTo still ANDs it with the writer's
            // "serAlarms" parameter, so alarm output needs both to be true.
            m_SerializeAlarm = false;
        }

        /// <summary>
        /// Disable <see cref="Block"/> serialization, cheaper for slow connections (<see cref="SerializeBlocksSerializationParameter"/> = <see cref="bool"/>).
        /// </summary>
        public void DisableSerializeBlock()
        {
            m_SerializeBlock = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Serialized only if <see cref="SerializeAlarmsSerializationParameter"/> = <see cref="bool"/>. Default value is true (to always serialize, set up your serializer to write this specific parameter).
        /// </summary>
        public Alarm Alarm
        {
            get
            {
                return m_Alarm;
            }
        }
        
        /// <summary>
        /// Serialized only if <see cref="SerializeBlocksSerializationParameter"/> = <see cref="bool"/>. Default value is true (to always serialize, set up your serializer to write this specific parameter)..
        /// </summary>
        public Block Block
        {
            get
            {
                return m_Block;
            }
        }

        /// <summary>
        /// Matching <see cref="DataPoint"/>
        /// </summary>
        public Guid DataPointId
        {
            get
            {
                return m_DataPointId;
            }
        }

        /// <summary>
        /// <see cref="DPValue"/> item.
        /// </summary>
        public List<DPValueProperty> Properties
        {
            get
            {
                return m_Properties;
            }

            set 
            {
                m_Properties = value;
            }
        }

        /// <summary>
        /// Serialized only if <see cref="SerializePendingActionsSerializationParameter"/> = <see cref="bool"/>. Default value is true (to always serialize, set up your serializer to write this specific parameter)..
        /// </summary>
        public IEnumerable<PendingActionItem> PendingActions
        {
            get
            {
                if (m_PendingActions != null)
                {
                    return m_PendingActions.AsEnumerable<PendingActionItem>();
                }

                return null;
            }
        }

        #endregion

        #region Life cycle

        /// <summary>
        /// Constructor for serialization.
        /// </summary>
        public DataPointValueItem()
        {
        }

        /// <summary>
        /// Creation of properties to serialize. <see cref="Properties"/>
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="serializeAlarmAndBlock">If true, <see cref="Alarm"/> and <see cref="Block"/> are serialized. Can be explicitely disabled by <see cref="SerializeAlarmsSerializationParameter"/> and
        /// <see cref="SerializeBlocksSerializationParameter"/> parameters.</param>
        /// <param name="propNamesToSerialize">List of properties to serialize with id = Value.</param>
        public DataPointValueItem(DataPoint dp, bool serializeAlarmAndBlock, string[] propNamesToSerialize)
        {
            m_Dp_JustForServerUsage = dp; // Just for server to update data point based on result of serialization/deserialization

            // Alarm and block share one flag here and also on the wire, where only "serAlr" is
            // written and read back for both.
            m_SerializeAlarm = serializeAlarmAndBlock;
            m_SerializeBlock = serializeAlarmAndBlock;

            if (dp != null)
            {
                m_Alarm = dp.Alarm;
                m_Block = dp.Block;

                m_DataPointId = dp.Id;

                // A data point carries at most one pending action, so the array built here has
                // length 1 or is null.
                PendingActionDescriptor pad = dp.PendingAction_MustBeSetOrGetButCannotBeModified;
                if (pad != null)
                {
                    m_PendingActions = new PendingActionItem[1];

                    m_PendingActions[0] = new PendingActionItem()
                    {
                        ActionName = pad.m_ActionName,
                        ExecutionTime = pad.m_ExecutionTime
                    };
                }
                else
                {
                    m_PendingActions = null;
                }

                // When dp is non-null the list is always created, even if it stays empty. When dp
                // is null, every field keeps its default and Properties stays null.
                m_Properties = new List<DPValueProperty>();
                if (dp.ValueProperties != null)
                {
                    // A null name list means every value property. A given list keeps only the
                    // names whose lookup returns non-null, in the list's order.
                    if (propNamesToSerialize == null)
                    {
                        foreach (KeyValuePair<string, DPValueProperty> item in dp.ValueProperties)
                        {
                            m_Properties.Add(item.Value);
                        }
                    }
                    else
                    {
                        for (int index = 0; index < propNamesToSerialize.Length; index++)
                        {
                            // The result depends on the ValueProperties indexer for unknown names;
                            // only non-null results are added.
                            DPValueProperty dpp = dp.ValueProperties[propNamesToSerialize[index]];
                            if (dpp != null)
                            {
                                m_Properties.Add(dpp);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used in client to prepare server update request in this format. <see cref="Properties"/> and <see cref="DataPointId"/>
        /// </summary>
        /// <param name="dpId">DataPoint Id</param>
        /// <param name="properties">DP's properties content, used for writes.</param>
        public DataPointValueItem(Guid dpId, IEnumerable<DPValueProperty> properties)
        {
            // Client write requests never carry alarm or block data.
            m_SerializeAlarm = false;
            m_SerializeBlock = false;

            m_DataPointId = dpId;
            // The caller's sequence is copied into a new list, so later changes to it do not
            // affect this item. A null sequence makes the List constructor throw.
            m_Properties = new List<DPValueProperty>(properties);
        }

        #endregion

        #region IRalrovoSerializable

        /// <summary>
        /// Default name for serialization.
        /// </summary>
        public string DefaultName
        {
            get
            {
                return "dpvi";
            }
        }

        /// <summary>
        /// Type Id for serialization mechanism.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        /// <summary>
        /// Deserialization.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadFrom(IReader reader)
        {
            SerializationParameters param = reader.SerializationParameters;
            // "OmitDefinitionProps" is honoured on read as well as on write, so definition
            // properties can be dropped on either side.
            bool omitDefinitionProp = false;
            if (param != null)
            {
                omitDefinitionProp = param.GetData("OmitDefinitionProps", omitDefinitionProp);
            }

            m_DataPointId = reader.ReadValueAsAttribute<Guid>("http://dev.vendor.example/scada/datapoints", "id", Guid.Empty);

            // One attribute drives both flags, mirroring WriteTo, which emits only the alarm flag.
            m_SerializeAlarm = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "serAlr", false);
            m_SerializeBlock = m_SerializeAlarm;

            // Alarm and block are read whether or not the flag is set. If the element is absent,
            // the field is null.
            m_Alarm = reader.ReadObject<Alarm>("http://dev.vendor.example/scada/datapoints", "alr", new object[] { null });
            m_Block = reader.ReadObject<Block>("http://dev.vendor.example/scada/datapoints", "blk", new object[] { null });

            // After a read, Properties is never null; with no "props" element it is an empty list.
            m_Properties = new List<DPValueProperty>();
            foreach (IRalrovoSerializable valueProp in reader.ReadListOfAbstractObjects("http://dev.vendor.example/scada/datapoints", "props", new object[] { null }))
            {
                DPValueProperty valueProperty = valueProp as DPValueProperty;
                bool removeDefinitionProp = omitDefinitionProp && valueProperty.IsDefinitionProperty;
                if (valueProperty != null && !removeDefinitionProp)
                {
                    m_Properties.Add(valueProperty);
                }
            }

            // Reset first so a reused instance does not keep actions from an earlier read. An
            // empty list leaves the field null, the same state WriteTo treats as nothing to write.
            m_PendingActions = null;
            IList<PendingActionItem> pendingActions = reader.ReadListOfObjects<PendingActionItem>("http://dev.vendor.example/scada/datapoints", "pa", "a");
            if (pendingActions != null && pendingActions.Count > 0)
            {
                m_PendingActions = new PendingActionItem[pendingActions.Count];

                for (int index = 0; index < pendingActions.Count; index++)
                {
                    m_PendingActions[index] = pendingActions[index];
                }
            }
        }

        /// <summary>
        /// Serialization.
        /// </summary>
        /// <param name="writer"></param>
        public void WriteTo(IWriter writer)
        {
            // Every section defaults to being written, so a writer without parameters emits the
            // full item.
            bool serializeAlarms = true;
            bool serializeBlocks = true;
            bool serializePendingActions = true;
            bool serializeProperties = true;
            bool omitDefinitionProp = false;
            bool omitExcluvive = false;
            DateTime? dateFilter = null;

            SerializationParameters param = writer.SerializationParameters;
            if (param != null)
            {
                serializeAlarms = param.GetData(SerializeAlarmsSerializationParameter, serializeAlarms);
                serializeBlocks = param.GetData(SerializeBlocksSerializationParameter, serializeBlocks);
                serializePendingActions = param.GetData(SerializePendingActionsSerializationParameter, serializePendingActions);
                serializeProperties = param.GetData(SerializePropertiesSerializationParameter, serializeProperties);

                // The option is applied here by building a filtered copy, so the underlying
                // property objects are never modified.
                omitDefinitionProp = param.GetData("OmitDefinitionProps", omitDefinitionProp); // Make sure to process only in ReadFrom/WriteTe methods of DataPointValueItem class, not deeper in removal process.
                dateFilter = param.GetData(DataxDateTimeFilterSerializationParameter, DateTime.MinValue);
                omitExcluvive = param.GetData("OmitExcluvive", omitExcluvive);
            }

            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "id", m_DataPointId, Guid.Empty);
            // The receiver sets both its alarm and block flags from this value, so a block sent
            // without the alarm is read back with the flag false.
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "serAlr", m_SerializeAlarm & serializeAlarms, false);

            if ((m_SerializeAlarm & serializeAlarms) && m_Alarm != null)
            {
                if (m_Dp_JustForServerUsage != null)
                {
                    // The server mutates alarm and block under this lock. Holding it keeps the
                    // object from changing while it is being written.
                    lock (m_Dp_JustForServerUsage.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                    {
                        writer.WriteObject("http://dev.vendor.example/scada/datapoints", "alr", m_Alarm); 
                    }
                }
                else
                {
                    // Client is supposed to never use SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints, since this SCADA server component is
                    // the only one that can (should, recommended, supposed) work with it.
                    writer.WriteObject("http://dev.vendor.example/scada/datapoints", "alr", m_Alarm);
                }
            }

            if ((m_SerializeBlock & serializeBlocks) && m_Block != null)
            {
                if (m_Dp_JustForServerUsage != null)
                {
                    lock (m_Dp_JustForServerUsage.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                    {
                        writer.WriteObject("http://dev.vendor.example/scada/datapoints", "blk", m_Block);
                    }
                }
                else
                {
                    // Client is supposed to never use SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints, since this SCADA server component is
                    // the only one that can (should, recommended, supposed) work with it.
                    writer.WriteObject("http://dev.vendor.example/scada/datapoints", "blk", m_Block);
                }
            }

            // Pending actions are gated only by the writer parameter and emptiness, not by the
            // alarm/block flags.
            if (serializePendingActions && m_PendingActions != null && m_PendingActions.Length > 0)
            {
                writer.WriteListOfObjects<PendingActionItem>("http://dev.vendor.example/scada/datapoints", "pa", "a", m_PendingActions);
            }

            if (serializeProperties && m_Properties != null)
            {
                List<DPValueProperty> props = null;

                // Filtering goes into a new list so m_Properties keeps every property for later
                // writes with other parameters.
                if (omitDefinitionProp || omitExcluvive)
                {
                    props = new List<DPValueProperty>(m_Properties.Count);

                    foreach (DPValueProperty dp in m_Properties)
                    {
                        // A property is dropped if it is a definition property while that option
                        // is on, or if it has the Exclusive merge operation while that option is
                        // on.
                        if (!((omitDefinitionProp && dp.IsDefinitionProperty) || (omitExcluvive && dp.MergeOperation == Core.Extensibility.MergeOperation.Exclusive)))
                        {
                            props.Add(dp);
                        }
                    }
                }
                else
                {
                    props = m_Properties;
                }

                // An empty list is not written at all, and the reader then produces an empty list.
                if (props != null && props.Count > 0)
                {
                    writer.WriteListOfAbstractObjects<DPValueProperty>("http://dev.vendor.example/scada/datapoints", "props", "p", props);
                }
            }
        }

        #endregion

        #region Other method implementations

        /// <summary>
        /// To string, because of debugging.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Invariant culture keeps the Guid text independent of the thread culture.
            return string.Format(CultureInfo.InvariantCulture, "DP: {0}", m_DataPointId);
        }

        #endregion
    }
}
