/*
 * Carries snapshots of data point values between server and client. DataPointValueItem holds one
 * point's id, alarm, block, pending actions and a chosen set of value properties. DataPointValues
 * groups such items for a project with a data version, a paging offset and a server time, and
 * SetValuesRequest pairs a group with credentials. Items built from a live data point keep a
 * reference to it so alarm and block are written under its alarm lock. Writer parameters switch
 * each section on or off, and a time filter lets DataPointValues drop stale properties and whole
 * items before writing.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.XmlNamespaces;
using System.Globalization;
using System.Runtime.CompilerServices;
using RALROVO.Core.Access.Client;

namespace RALROVO.SCADA.Shared.Data
{
    [SerializationGuid("37167406-7669-42e4-80D6-FB2815BE7E8F")]
    public class DataPointValueItem : IRalrovoSerializable
    {
        /// <summary>
        /// Writer parameter keys; when a key is absent its section defaults to being written. The
        /// time filter defaults to DateTime.MinValue, which means no filtering.
        /// </summary>
        public const string SerializeAlarmsSerializationParameter = "serAlarms";
        public const string SerializeBlocksSerializationParameter = "serBlocks";
        public const string SerializePendingActionsSerializationParameter = "serPendActs";
        public const string SerializePropertiesSerializationParameter = "serProps";
        public const string DataxDateTimeFilterSerializationParameter = "serDataxDTFilter";

        /// <summary>
        /// Set only by the constructor that takes a data point. When it is present, WriteTo locks
        /// that point's alarm-and-block sync object around writing the alarm or the block.
        /// </summary>
        private DataPoint m_Dp_JustForServerUsage = null;

        private Alarm m_Alarm;
        private Block m_Block;
        private Guid m_DataPointId;
        private List<DPValueProperty> m_Properties;
        private PendingActionItem[] m_PendingActions;

        #region Public API
        /// <summary>
        /// Per-item switches that are combined with the writer's parameters.
        /// DataPointValues.WriteTo clears them through the Disable methods when the time filter
        /// excludes the alarm or the block.
        /// </summary>
        private bool m_SerializeAlarm, m_SerializeBlock;

        public void DisableSerializeAlarm()
        {
            m_SerializeAlarm = false;
        }
        public void DisableSerializeBlock()
        {
            m_SerializeBlock = false;
        }
        public Alarm Alarm => m_Alarm;
        public Block Block => m_Block;
        public Guid DataPointId => m_DataPointId;
        public List<DPValueProperty> Properties { get => m_Properties; set => m_Properties = value; }
        /// <summary>
        /// Null rather than empty when there are no pending actions, both after construction and
        /// after ReadFrom.
        /// </summary>
        public IEnumerable<PendingActionItem> PendingActions => m_PendingActions?.AsEnumerable();
        #endregion
        #region Construction
        /// <summary>
        /// Leaves every field at its default until ReadFrom fills it.
        /// </summary>
        public DataPointValueItem()
        {
        }

        /// <summary>
        /// Alarm and Block are taken from dp as they are, and WriteTo locks the point while writing
        /// them. A single pending action becomes a one-element array. A null dp sets only the
        /// switches, leaving an empty id and a null properties list.
        /// </summary>
        public DataPointValueItem(DataPoint dp, bool serializeAlarmAndBlock, string[] propNamesToSerialize)
        {
            // DataPoint provided, alarm and properties are taken from it
            m_Dp_JustForServerUsage = dp;
            m_SerializeAlarm = serializeAlarmAndBlock;
            m_SerializeBlock = serializeAlarmAndBlock;
            if (dp != null)
            {
                m_Alarm = dp.Alarm;
                m_Block = dp.Block;
                m_DataPointId = dp.Id;
                var pa = dp.PendingAction_MustBeSetOrGetButCannotBeModified;
                if (pa != null)
                {
                    m_PendingActions = new PendingActionItem[] { new PendingActionItem() { ActionName = pa.m_ActionName, ExecutionTime = pa.m_ExecutionTime } };
                }
                else
                {
                    m_PendingActions = null;
                }
                m_Properties = new List<DPValueProperty>();
                if (dp.ValueProperties != null)
                {
                    if (propNamesToSerialize == null)
                    {
                        // no names where specified => serialize all of them
                        foreach (var prop in dp.ValueProperties)
                            m_Properties.Add(prop.Value);
                    }
                    else
                    {
                        // name were specified, serialize only the onces which names were specified
                        for (int i = 0; i < propNamesToSerialize.Length; ++i)
                        {
                            // The indexer result is null-checked, so unknown names are skipped,
                            // while a name listed twice adds the property twice.
                            var propToAdd = dp.ValueProperties[propNamesToSerialize[i]];
                            if (propToAdd != null)
                                m_Properties.Add(propToAdd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Without a live data point, alarm and block stay unset and switched off. The properties
        /// are copied into a new list, so passing a null sequence throws.
        /// </summary>
        public DataPointValueItem(Guid dpId, IEnumerable<DPValueProperty> properties)
        {
            // no dp provided, alarm and properties are directly used
            m_SerializeAlarm = false;
            m_SerializeBlock = false;
            m_DataPointId = dpId;
            m_Properties = new List<DPValueProperty>(properties);
        }
        #endregion
        #region IRalrovoSerializable Members
        public string DefaultName => "dpvi";
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());
        /// <summary>
        /// The definition filter key is the literal that matches
        /// DPProperty.OmitDefinitionPropertiesSerializationParameters and defaults to false. With
        /// it on, definition properties in the stream are dropped; entries that are not
        /// DPValueProperty are dropped in every case.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            var spar = reader.SerializationParameters;
            bool omitDefinitionProps = false;
            if (spar != null)
            {
                omitDefinitionProps = spar.GetData<bool>("OmitDefinitionProps", omitDefinitionProps);
            }

            m_DataPointId = reader.ReadValueAsAttribute(RALROVOProject.SchemaNamespace, "id", Guid.Empty);

            m_SerializeAlarm = reader.ReadValueAsAttribute(RALROVOProject.SchemaNamespace, "serAlr", false);
            // Alarm and block share the single "serAlr" flag on the wire, so the block switch
            // follows the alarm switch.
            m_SerializeBlock = m_SerializeAlarm;
            m_Alarm = reader.ReadObject<Alarm>(RALROVOProject.SchemaNamespace, "alr", (object)null);
            m_Block = reader.ReadObject<Block>(RALROVOProject.SchemaNamespace, "blk", (object)null);
            m_Properties = new List<DPValueProperty>();
            foreach (var item in reader.ReadListOfAbstractObjects(RALROVOProject.SchemaNamespace, "props", (object)null))
            {
                var castedItem = item as DPValueProperty;
                var inhibitProp = omitDefinitionProps && castedItem != null && castedItem.IsDefinitionProperty;
                if (castedItem != null && !inhibitProp)
                {
                    m_Properties.Add((DPValueProperty)castedItem);
                }
            }
            m_PendingActions = null;
            // An absent or empty "pa" list leaves pending actions null, matching WriteTo, which
            // writes nothing when the array is empty.
            var pendingActions = reader.ReadListOfObjects<PendingActionItem>(RALROVOProject.SchemaNamespace, "pa", "a");
            if (pendingActions != null && pendingActions.Count > 0)
            {
                m_PendingActions = new PendingActionItem[pendingActions.Count];
                for (int i = 0; i < pendingActions.Count; ++i)
                {
                    m_PendingActions[i] = pendingActions[i];
                }
            }
        }

        /// <summary>
        /// Each section is written only when the writer's parameter allows it and, for alarm and
        /// block, the item's own switch allows it too. Parameters that are absent leave everything
        /// on and keep definition properties.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            bool serializeAlarms = true;
            bool serializeBlocks = true;
            bool serializePendingActions = true;
            bool serializeProperties = true;
            bool omitDefinitionProps = false;
            DateTime? dateFilter = null;
            var spar = writer.SerializationParameters;
            if (spar != null)
            {
                serializeAlarms = spar.GetData(SerializeAlarmsSerializationParameter, serializeAlarms);
                serializeBlocks = spar.GetData(SerializeBlocksSerializationParameter, serializeBlocks);
                serializePendingActions = spar.GetData(SerializePendingActionsSerializationParameter, serializePendingActions);
                serializeProperties = spar.GetData(SerializePropertiesSerializationParameter, serializeProperties);
                omitDefinitionProps = spar.GetData("OmitDefinitionProps", omitDefinitionProps);
                dateFilter = spar.GetData(DataxDateTimeFilterSerializationParameter, DateTime.MinValue);
            }
            writer.WriteValueAsAttribute(RALROVOProject.SchemaNamespace, "id", m_DataPointId, Guid.Empty);
            // Writing the combined value lets ReadFrom restore both the alarm and the block switch
            // from this one attribute.
            writer.WriteValueAsAttribute(RALROVOProject.SchemaNamespace, "serAlr", m_SerializeAlarm & serializeAlarms, false);
            // & binds tighter than &&, so this reads as both switches on and an alarm present.
            if (m_SerializeAlarm & serializeAlarms && m_Alarm != null)
            {
                if (m_Dp_JustForServerUsage != null)
                {
                    // data point provided by user
                    // we need to be under sync for alarm and block every time the m_Alarm is accessed because m_Alarm's internals are not thro-safe
                    lock (m_Dp_JustForServerUsage.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                    {
                        writer.WriteObject(RALROVOProject.SchemaNamespace, "alr", m_Alarm);
                    }

                }
                else
                {
                    // user directly with the alarm -> hope he known what he is doing
                    writer.WriteObject(RALROVOProject.SchemaNamespace, "alr", m_Alarm);
                }

            }
            if (m_SerializeBlock & serializeBlocks && m_Block != null)
            {
                if (m_Dp_JustForServerUsage != null)
                {
                    // data point provided by user
                    // we need to be under sync for alarm and block every time the m_Block is accessed because m_Block's internals are not thro-safe
                    lock (m_Dp_JustForServerUsage.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                    {
                        writer.WriteObject(RALROVOProject.SchemaNamespace, "blk", m_Block);
                    }
                }
                else
                {
                    // user directly with the block -> hope he known what he is doing
                    writer.WriteObject(RALROVOProject.SchemaNamespace, "blk", m_Block);
                }
            }
            // Pending actions depend only on the writer parameter; the item has no switch of its
            // own for them.
            if (serializePendingActions && m_PendingActions != null && m_PendingActions.Length > 0)
            {
                writer.WriteListOfObjects(RALROVOProject.SchemaNamespace, "pa", "a", m_PendingActions);
            }
            if (serializeProperties && m_Properties != null)
            {
                List<DPValueProperty> filteredProperties;
                // A new list is built so that m_Properties itself keeps its definition properties
                // after writing.
                if (omitDefinitionProps)
                {
                    filteredProperties = new List<DPValueProperty>(m_Properties.Count);
                    foreach (DPValueProperty dpP in m_Properties)
                    {
                        if (!dpP.IsDefinitionProperty)
                        {
                            filteredProperties.Add(dpP);
                        }
                    }
                }
                else
                {
                    filteredProperties = m_Properties;
                }
                // An empty filtered list writes no "props" element at all.
                if (filteredProperties != null && filteredProperties.Count > 0)
                {
                    writer.WriteListOfAbstractObjects(RALROVOProject.SchemaNamespace, "props", "p", filteredProperties);
                }
            }
        }
        #endregion
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "DP: {0}", m_DataPointId);
    }

    [SerializationGuid("E3B9FD5C-808F-4940-B22B-1D211DF7C147")]
    public class DataPointValues : IRalrovoSerializable, IDataVersion
    {
        #region Fields
        private Guid m_ProjectId;
        private string m_DataVersion;
        private List<DataPointValueItem> m_Values;
        private int m_NextOffset;
        /// <summary>
        /// DateTime.MinValue stands for no server time, and WriteTo then skips the attribute.
        /// </summary>
        private DateTime m_ServerTime;
        #endregion
        #region Public API
        public Guid ProjectId => m_ProjectId;
        public string DataVersion
        {
            get { return m_DataVersion; }
            set { m_DataVersion = value; }
        }
        public List<DataPointValueItem> Values => m_Values;
        /// <summary>
        /// Gets or sets next offset from the offset given at the start of reading
        /// loaded from attribute on ReadFrom
        /// saved to destination element with nonzero condition on WriteTo
        /// </summary>
        public int NextOffset { get => m_NextOffset; set => m_NextOffset = value; }
        #endregion
        #region Construction
        public DataPointValues()
        { }
        /// <summary>
        /// Starts with an empty item list, whereas the parameterless constructor leaves the list
        /// null until ReadFrom.
        /// </summary>
        public DataPointValues(Guid projectId, string dataVersion, DateTime serverTime)
        {
            m_ProjectId = projectId;
            m_DataVersion = dataVersion;
            m_Values = new List<DataPointValueItem>();
            m_ServerTime = serverTime;
        }

        /// <summary>
        /// Every item is built with alarm and block switched on and the same property-name filter.
        /// A null entry in dps yields an item with an empty id and no properties.
        /// </summary>
        public DataPointValues(Guid projectId, string dataVersion, DateTime serverTime, DataPoint[] dps, string[] propNamesToSerialize, int nextOffset)
            : this(projectId, dataVersion, serverTime)
        {
            if (dps == null)
                throw new ArgumentNullException("dps");
            m_NextOffset = nextOffset;
            for (int i = 0; i < dps.Length; ++i)
                m_Values.Add(new DataPointValueItem(dps[i], true, propNamesToSerialize));
        }

        /// <summary>
        /// Same as the overload above, except that NextOffset stays 0.
        /// </summary>
        public DataPointValues(Guid projectId, string dataVersion, DateTime serverTime, DataPoint[] dps, string[] propNamesToSerialize)
            : this(projectId, dataVersion, serverTime)
        {
            if (dps == null)
                throw new ArgumentNullException("dps");
            for (int i = 0; i < dps.Length; ++i)
                m_Values.Add(new DataPointValueItem(dps[i], true, propNamesToSerialize));
        }
        #endregion
        #region IRalrovoSerializable Members
        public string DefaultName => "dataPointValues";
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());
        /// <summary>
        /// Missing attributes fall back to an empty project id, an empty version, offset 0 and
        /// DateTime.MinValue for the server time. The "dps" list is copied into a new List.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
			m_ProjectId = reader.ReadValueAsAttribute(RALROVOProject.SchemaNamespace, "projId", Guid.Empty);
			m_DataVersion = reader.ReadValueAsAttribute(RALROVOProject.SchemaNamespace, "dataVersion", string.Empty);
			m_Values = new List<DataPointValueItem>(reader.ReadListOfObjects<DataPointValueItem>(RALROVOProject.SchemaNamespace, "dps"));

			m_NextOffset = reader.ReadValueAsAttribute(RALROVOProject.SchemaNamespace, "nextOffset", 0);
            m_ServerTime = reader.ReadValueAsAttribute(RALROVOProject.SchemaNamespace, "serverTime", DateTime.MinValue);
        }

        /// <summary>
        /// Writing changes this object: the time filter trims each item's property list in place
        /// and removes whole items from m_Values, so they are gone after the call returns.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
			writer.WriteValueAsAttribute(RALROVOProject.SchemaNamespace, "projId", m_ProjectId);
			writer.WriteValueAsAttribute(RALROVOProject.SchemaNamespace, "dataVersion", m_DataVersion ?? string.Empty, string.Empty);
			DateTime? dateFilter = null;
			bool applyDataxFilter = false;
            bool serializeAlarms = true;
            bool serializeBlocks = true;
            bool serializePendingActions = true;
            bool serializeProperties = true;
            var spar = writer.SerializationParameters;
            if (spar != null)
            {
                // in case of datax reading, filter out everything, which was not modified after given time
                dateFilter = spar.GetData(DataPointValueItem.DataxDateTimeFilterSerializationParameter, DateTime.MinValue);
                // A MinValue filter, which is also what an absent key yields, turns time filtering
                // off.
                applyDataxFilter = dateFilter != null && dateFilter != DateTime.MinValue;

                serializeAlarms = spar.GetData(DataPointValueItem.SerializeAlarmsSerializationParameter, serializeAlarms);
                serializeBlocks = spar.GetData(DataPointValueItem.SerializeBlocksSerializationParameter, serializeBlocks);
                serializePendingActions = spar.GetData(DataPointValueItem.SerializePendingActionsSerializationParameter, serializePendingActions);
                serializeProperties = spar.GetData(DataPointValueItem.SerializePropertiesSerializationParameter, serializeProperties);
            }
            // Iterates backwards so that RemoveAt does not shift items that are still to be
            // visited.
            for (int i = m_Values.Count - 1; i >= 0; --i)
            {
                // Each flag being true means that part still has something to send, and the item
                // is removed only when all four are false.
                bool removeValues = serializeProperties;
                bool removeAlarm = true;
                bool removeBlock = true;
                bool removePendingActions = true;
                if (serializeProperties && applyDataxFilter && m_Values[i].Properties != null)
                {
                    // Drops properties never changed or changed at or before the filter time. With
                    // a filter of 10:00, a change at 10:00 is removed and a change at 10:01 is
                    // kept.
                    m_Values[i].Properties.RemoveAll((dpP) => !dpP.IsNewestThan(dateFilter.Value));
                }
                if (m_Values[i].Properties == null || m_Values[i].Properties.Count == 0)
                {
                    removeValues = false;
                }
                // Without a time filter, the alarm, block and pending-action flags stay true, so
                // no item is ever removed.
                if (applyDataxFilter)
                {
                    // An alarm is kept only when alarms are requested and it changed strictly
                    // after the filter time. A block has no time check and is kept whenever it is
                    // present and requested.
                    if (!serializeAlarms || m_Values[i].Alarm == null || m_Values[i].Alarm.LastChange <= dateFilter.Value)
                    {
                        m_Values[i].DisableSerializeAlarm();
                        removeAlarm = false;
                    }
                    if (!serializeBlocks || m_Values[i].Block == null)
                    {
                        m_Values[i].DisableSerializeBlock();
                        removeBlock = false;
                    }
                    if (!serializePendingActions || m_Values[i].PendingActions == null || !m_Values[i].PendingActions.Any())
                    {
                        removePendingActions = false;
                    }
                }
                if (!(removeValues || removeAlarm || removeBlock || removePendingActions))
                {
                    // filtered out, no properties to send, alarm is not there,
                    m_Values.RemoveAt(i);
                }
            }

			writer.WriteListOfObjects(RALROVOProject.SchemaNamespace, "dps", "d", m_Values);

			writer.WriteValueAsAttribute(RALROVOProject.SchemaNamespace, "nextOffset", m_NextOffset, 0);
            if (m_ServerTime != DateTime.MinValue)
            {
                writer.WriteValueAsAttribute(RALROVOProject.SchemaNamespace, "serverTime", m_ServerTime, DateTime.MinValue);
            }
        }
        #endregion
    }

    /// <summary>
    /// Credentials are written under the authorization namespace and the values under the project
    /// schema namespace. Because this is a struct holding class references, copies share the same
    /// DataPointValues instance.
    /// </summary>
    [SerializationGuid("BFC176ED-D1A4-49DB-A34A-C94764FF4790")]
    public struct SetValuesRequest : IRalrovoSerializable
    {
        #region Public API
        public ServerCredentials Credentials;
        public DataPointValues Values;

        public SetValuesRequest(
			ServerCredentials credentials,
            DataPointValues values)
        {
			Credentials = credentials;
            Values = values;
        }
        #endregion
        #region IRalrovoSerializable Members
        public string DefaultName => "setValuesRequest";
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());
        public void ReadFrom(IReader reader)
        {
			// Credentials are read with no fallback value, while values fall back to null when
			// absent.
			Credentials = reader.ReadObject<ServerCredentials>(XmlNamespaces.CommunicationNamespaces.Authorization, "cred");
			Values = reader.ReadObject<DataPointValues>(RALROVOProject.SchemaNamespace, "values", null);
        }

        public void WriteTo(IWriter writer)
        {
			writer.WriteObject(XmlNamespaces.CommunicationNamespaces.Authorization, "cred", Credentials);
			writer.WriteObject(RALROVOProject.SchemaNamespace, "values", Values);
        }
        #endregion
    }
}
