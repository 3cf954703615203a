namespace RALROVO.SCADA.Shared.Data
{
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.SCADA.Shared.RemoteAccess;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Collection of <see cref="DataPointValueItem"/>s representing various Datapoint (<see cref="DataPointValueItem"/>s can be partial).
    /// </summary>
    [SerializationGuid("E3B9FD5C-808F-4940-B22B-1D211DF7C147")]
    public class DataPointValues : IRalrovoSerializable, IDataVersion
    {
        #region Fields

        /// <summary>
        /// Fields are filled by one of the constructors or by ReadFrom. The parameterless
        /// constructor leaves Values null until ReadFrom runs.
        /// </summary>
        private Guid m_ProjectId;
        private string m_DataVersion;
        private List<DataPointValueItem> m_Values;

        /// <summary>
        /// Pagination offset; 0 means no further page and is omitted when written.
        /// </summary>
        private int m_NextOffset;

        private DateTime m_ServerTime;

        #endregion

        #region Properties

        /// <summary>
        /// Id of <see cref="Project"/> for these values.
        /// </summary>
        public Guid ProjectId
        {
            get
            {
                return m_ProjectId;
            }
        }

        /// <summary>
        /// Version of data. See <see cref="IDataVersion.DataVersion"/>.
        /// </summary>
        public string DataVersion
        {
            get
            {
                return m_DataVersion;
            }

            set
            {
                m_DataVersion = value;
            }
        }

        /// <summary>
        /// Collection of <see cref="DataPointValueItem"/>s representing various Datapoint.
        /// </summary>
        public List<DataPointValueItem> Values
        {
            get
            {
                return m_Values;
            }
        }

        /// <summary>
        /// To be used on server only. 
        /// For clients it will be 0.
        /// </summary>
        public int NextOffset
        {
            get
            {
                return m_NextOffset;
            }

            set
            {
                m_NextOffset = value;
            }
        }

        #endregion

        #region Life cycle

        /// <summary>
        /// Initialization for deserialization.
        /// </summary>
        public DataPointValues()
        {
        }

        /// <summary>
        /// Initialization for serialization.
        /// </summary>
        /// <param name="projectId">Id of processed <see cref="Project"/>.</param>
        /// <param name="dataVersion">Version of data.</param>
        /// <param name="serverTime">Server's UTC time of server <see cref="DateTime"/> when sending valid notification.</param>
        public DataPointValues(Guid projectId, string dataVersion, DateTime serverTime)
        {
            m_ProjectId = projectId;
            m_DataVersion = dataVersion;
            m_Values = new List<DataPointValueItem>();

            m_ServerTime = serverTime;
        }

        /// <summary>
        /// Essential properties of datapoints will be serialized only, implicit serialization.
        /// </summary>
        /// <param name="projectId">Id of processed <see cref="Project"/>.</param>
        /// <param name="dataVersion">Version of data.</param>
        /// <param name="serverTime">Server's UTC time of server <see cref="DateTime"/> when sending valid notification.</param>
        /// <param name="dps">All <see cref="DataPoint"/>s.</param>
        /// <param name="propNamesToSerialize">List of properties to serialize with id = Value</param>
        /// <param name="nextOffset">Next offset for pagination, 0 if no pagination</param>
        public DataPointValues(Guid projectId, string dataVersion, DateTime serverTime, DataPoint[] dps, string[] propNamesToSerialize, int nextOffset)
            : this(projectId, dataVersion, serverTime)
        {
            // A null array is rejected, but null entries inside it are accepted and become items
            // with only default fields.
            if (dps == null)
            {
                throw new ArgumentNullException("dps");
            }

            // Only this overload sets the offset; the other leaves it at 0.
            this.m_NextOffset = nextOffset;

            for (int index = 0; index < dps.Length; index++)
            {
                // Each item starts with alarm and block serialization enabled. WriteTo and the
                // writer parameters can only narrow that.
                this.m_Values.Add(new DataPointValueItem(dps[index], true, propNamesToSerialize));
            }
        }

        /// <summary>
        /// Essential properties of datapoints will be serialized only, implicit serialization.
        /// </summary>
        /// <param name="projectId">Id of processed <see cref="Project"/>.</param>
        /// <param name="dataVersion">Version of data.</param>
        /// <param name="serverTime">Server's UTC time of server <see cref="DateTime"/> when sending valid notification.</param>
        /// <param name="dps">All <see cref="DataPoint"/>s.</param>
        /// <param name="propNamesToSerialize">List of properties to serialize with id = Value</param>
        public DataPointValues(Guid projectId, string dataVersion, DateTime serverTime, DataPoint[] dps, string[] propNamesToSerialize)
            : this(projectId, dataVersion, serverTime)
        {
            if (dps == null)
            {
                throw new ArgumentNullException("dps");
            }

            for (int index = 0; index < dps.Length; index++)
            {
                this.m_Values.Add(new DataPointValueItem(dps[index], true, propNamesToSerialize));
            }
        }

        #endregion

        #region IRalrovoSerializable Interface

        /// <summary>
        /// Default name for serialization.
        /// </summary>
        public string DefaultName
        {
            get
            {
                return "dataPointValues";
            }
        }

        /// <summary>
        /// Type Id for serialization mechanism.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Deserialization.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadFrom(IReader reader)
        {
            m_ProjectId = reader.ReadValueAsAttribute<Guid>("http://dev.vendor.example/scada/datapoints", "projId", Guid.Empty);
            m_DataVersion = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/datapoints", "dataVersion", string.Empty);
            // Every stored item is rebuilt from the "dps" list written by WriteTo.
            m_Values = new List<DataPointValueItem>(reader.ReadListOfObjects<DataPointValueItem>("http://dev.vendor.example/scada/datapoints", "dps"));
            m_NextOffset = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/scada/datapoints", "nextOffset", 0);

            // A missing server time reads as DateTime.MinValue, the same value WriteTo omits.
            m_ServerTime = reader.ReadValueAsAttribute<DateTime>("http://dev.vendor.example/scada/datapoints", "serverTime", DateTime.MinValue);
        }

        /// <summary>
        /// Serialization.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteTo(IWriter writer)
        {
            bool serAlarms = true;
            bool serBlocks = true;
            bool serPendActs = true;
            bool serProp = true;
            bool omitExcluvive = false;
            bool filterByDate = false;
            DateTime? dateFilter = null;
   
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "projId", this.m_ProjectId);
            // A null version is written as an empty string, which matches the default and is
            // therefore omitted.
            writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/datapoints", "dataVersion", this.m_DataVersion ?? string.Empty, string.Empty);

            dateFilter = null;

            SerializationParameters param = writer.SerializationParameters;
            if (param != null)
            {
                dateFilter = param.GetData(DataPointValueItem.DataxDateTimeFilterSerializationParameter, DateTime.MinValue);
                // DateTime.MinValue means no date filter. For example, a filter of 10:00 keeps
                // only data newer than 10:00.
                filterByDate = (dateFilter.HasValue && dateFilter.Value != DateTime.MinValue);
                serAlarms = param.GetData(DataPointValueItem.SerializeAlarmsSerializationParameter, serAlarms);
                serBlocks = param.GetData(DataPointValueItem.SerializeBlocksSerializationParameter, serBlocks);
                serPendActs = param.GetData(DataPointValueItem.SerializePendingActionsSerializationParameter, serPendActs);
                serProp = param.GetData(DataPointValueItem.SerializePropertiesSerializationParameter, serProp);
                omitExcluvive = param.GetData("OmitExcluvive", omitExcluvive);
            }

            // Iterate backwards because items are removed from m_Values during the loop.
            for (int index = m_Values.Count - 1; index >= 0; index--)
            {
                bool serProps = serProp;
                bool serAlrms = true;
                bool serBlks = true;
                bool serPendActs2 = true;

                // This removes properties from the item's own list, not from a copy. The removal
                // persists, so a second write of the same instance sees fewer properties.
                if (serProp && omitExcluvive && m_Values[index].Properties != null)
                {
                    m_Values[index].Properties.RemoveAll(dpP => dpP.MergeOperation == Core.Extensibility.MergeOperation.Exclusive);
                }

                if (serProp && filterByDate && m_Values[index].Properties != null)
                {
                    // Also in place: properties not newer than the filter time are removed from
                    // the item for good.
                    m_Values[index].Properties.RemoveAll(dpP => !dpP.IsNewestThan(dateFilter.Value));
                }

                // After filtering, an item with no properties counts as having no property
                // content.
                if (serProps && (m_Values[index].Properties == null || m_Values[index].Properties.Count == 0))
                {
                    serProps = false;
                }

                // Alarm, block and pending-action checks happen only with a date filter. Without
                // one, every item is kept.
                if (filterByDate == true)
                {
                    // An alarm is dropped when its last change is at or before the filter. For
                    // example, with a filter of 10:00, an alarm changed at 10:00 is not sent.
                    if (!serAlarms || m_Values[index].Alarm == null || m_Values[index].Alarm.LastChange <= dateFilter.Value)
                    {
                        m_Values[index].DisableSerializeAlarm();
                        serAlrms = false;
                    }

                    // Blocks are not compared with the filter time; they are dropped only when
                    // disabled or absent.
                    if (!serBlocks || m_Values[index].Block == null)
                    {
                        m_Values[index].DisableSerializeBlock();
                        serBlks = false;
                    }

                    // Pending actions are only checked for presence, not for time.
                    if (!serPendActs || m_Values[index].PendingActions == null || !m_Values[index].PendingActions.Any())
                    {
                        serPendActs2 = false;
                    }
                }

                // An item with nothing left to send is removed from m_Values itself, so this
                // object is shorter after the write.
                if (!serProps && !serAlrms && !serBlks && !serPendActs2)
                {
                    m_Values.RemoveAt(index);
                }
            }

            writer.WriteListOfObjects<DataPointValueItem>("http://dev.vendor.example/scada/datapoints", "dps", "d", this.m_Values);
            writer.WriteValueAsAttribute<int>("http://dev.vendor.example/scada/datapoints", "nextOffset", this.m_NextOffset, 0);

            // A MinValue server time is not written, so the reader falls back to MinValue again.
            if (this.m_ServerTime != DateTime.MinValue)
            {
                writer.WriteValueAsAttribute<DateTime>("http://dev.vendor.example/scada/datapoints", "serverTime", this.m_ServerTime, DateTime.MinValue);
            }
        }

        #endregion
    }
}
