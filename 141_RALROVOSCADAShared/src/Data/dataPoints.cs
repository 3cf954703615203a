/*
 * Holds a project's data points and saves and loads them through the RALROVO serializer. Each
 * DataPoint owns named value and action properties, a core, an optional alarm and block, and a
 * pending action. Its lock objects guard the alarm, block, pending action and last-change time.
 * DataPointsCollection keys points by Id and keeps the named groups that form trees, plus a path
 * helper per group. It reports the point count to the parent project once one is set. After
 * reading, Initialize(Project) must run so that each point, block condition and property is linked
 * back to the project and collection. Merging folds another collection's points, plugin data and
 * groups into this one. PendingActionItem is a small serializable record pairing an action name
 * with an execution time.
 */
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Data.Serialization;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// A project data point identified by Id. ReadFrom and WriteTo store it under
    /// DataPointFileXmlNamespace, and Initialize wires it to the project after loading. Ordering
    /// through IComparable is by Id.
    /// </summary>
    [SerializationGuidAttribute("4324B47D-7327-4e8d-B150-91EAAD63B850")]
	public class DataPoint:IComparable, IRalrovoSerializable
	{
        /// <summary>
        /// Lock for accessing the ValuePropeties and ActionProperties dictionaries - particullary when setting the property values.
        /// </summary>
        public readonly Object SyncLockForDPPropertyAccess_ForInternalUseOfProperties = new Object();

        /// <summary>
        /// Guards m_Alarm, m_Block, the pending action and the last-change time, including while
        /// ReadFrom and WriteTo touch alarm and block. The OnAlarm... methods expect callers to
        /// already hold it.
        /// </summary>
        public readonly Object SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints = new Object();

        private Guid m_Id;

        private Project m_ParentProject;

        private String m_Name;

        private Alarm m_Alarm;

        private Block m_Block;

        private DPCore m_Core;

        /// <summary>
        /// UTC time of the last pending-action change. It is stamped when the pending action is set
        /// or when TreatPendingActions finds it expired.
        /// </summary>
        private DateTime m_LastChange_NeedsSyncLockForAlarmAndBlockAccess;
        /// <summary>
        /// Acts as a boolean (1 = changed, 0 = not changed) and is only touched through
        /// Interlocked, so setters and readers on different threads need no lock.
        /// </summary>
        private int m_DataPointChanged_UseInterlocked;
        private PendingActionDescriptor m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess;

        public PendingActionDescriptor PendingAction_MustBeSetOrGetButCannotBeModified
        {
            internal get
            {
                lock (SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    return m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess;
                }
            }
            // Assigning a new pending action also stamps LastChange with the current UTC time,
            // both under the alarm/block lock, so readers see a matching pair.
            set
            {
                lock (SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess = value;
                    m_LastChange_NeedsSyncLockForAlarmAndBlockAccess = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Can be overwritten directly, without changing the pending action, for example to force a
        /// new change time.
        /// </summary>
        public DateTime LastChange_WillLockSyncLockForAlarmAndBlockAccess
        {
            get
            {
                lock (SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    return m_LastChange_NeedsSyncLockForAlarmAndBlockAccess;
                }
            }
            set
            {
                lock (SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    m_LastChange_NeedsSyncLockForAlarmAndBlockAccess = value;
                }
            }
        }

        private DPPropertyCollection<DPValueProperty> m_ValueProperties;
        private DPPropertyCollection<DPActionProperty> m_ActionProperties;

        public DataPoint(Project parentProject)
        {
            m_ParentProject = parentProject;
        }

        /// <summary>
        /// Raises the changed flag. Several calls before a read count as one change.
        /// </summary>
        internal void SetChange()
        {
            Interlocked.Exchange(ref m_DataPointChanged_UseInterlocked, 1);
        }

        /// <summary>
        /// Reads and clears the flag in one atomic step, so each change is reported once. For
        /// example, SetChange, SetChange, then two calls here return true and then false.
        /// </summary>
        public bool GetChangedAndResetFlag()
        {
            return Interlocked.Exchange(ref m_DataPointChanged_UseInterlocked, 0) == 1;
        }

        public DPPropertyCollection<DPValueProperty> ValueProperties
	    {
	        get { return m_ValueProperties; }
	        set { m_ValueProperties = value; }
	    }

	    public DPPropertyCollection<DPActionProperty> ActionProperties
	    {
	        get { return m_ActionProperties; }
	        set { m_ActionProperties = value; }
	    }

	    /// <summary>
	    /// Creates the value-property collection on first use, owned by this point, then hands the
	    /// property to the collection's Set.
	    /// </summary>
	    public void AddValueProperty(
            DPValueProperty prop
            )
        {
            if (m_ValueProperties == null)
            {
                m_ValueProperties = new DPPropertyCollection<DPValueProperty>(this);
            }

            m_ValueProperties.Set(prop);
        }

        /// <summary>
        /// A null property is ignored. If a property with the same name already exists, only its
        /// value and attributes are copied into that existing instance, passing initOnly through,
        /// so references to it stay valid. Otherwise the given instance itself is added.
        /// </summary>
        public void AddOrUpdateValueProperty(DPValueProperty prop, bool initOnly)
        {
            if (prop == null)
            {
                return;
            }

            if ((m_ValueProperties != null)
                && 
                (m_ValueProperties[prop.Name] != null)
                )
            {
                // GetValue returns the value and its attributes together, so SetValue receives a
                // consistent pair.
                ValuePropertyAttributes attrs;
                object value = prop.GetValue(out attrs);

                m_ValueProperties[prop.Name].SetValue(value, attrs, initOnly);
            }
            else
            {
                AddValueProperty(prop);
            }
        }

        public void AddActionProperty(
            DPActionProperty prop
            )
        {
            if (m_ActionProperties == null)
            {
                m_ActionProperties = new DPPropertyCollection<DPActionProperty>(this);
            }

            m_ActionProperties.Set(prop);
        }

        /// <summary>
        /// Returns null both when no value properties exist yet and when the collection indexer
        /// yields null for the name.
        /// </summary>
        public DPValueProperty GetValueProperty(
            string propertyName
            )
        {
            if (m_ValueProperties != null)
            {
                return m_ValueProperties[propertyName];
            }
            else
            {
                return null;
            }
        }
        
        public DPActionProperty GetActionProperty(
            String propertyName
            )
        {
            if (m_ActionProperties != null)
            {
                return m_ActionProperties[propertyName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A null unit is stored as an empty string. A null name list does nothing, and names
        /// without a matching value property are skipped silently.
        /// </summary>
        public void SetUnit(string unit, IEnumerable<string> valuePropertyNames)
        {
            if (unit == null)
            {
                unit = String.Empty;
            }

            if (valuePropertyNames != null)
            {
                foreach (String valuePropertyName in valuePropertyNames)
                {
                    DPValueProperty valueProp = GetValueProperty(valuePropertyName);
                    if (valueProp != null)
                    {
                        valueProp.Unit = unit;
                    }
                }
            }
        }

        public Project ParentProject 
        { 
            get 
            { 
                return m_ParentProject; 
            } 
        }

        public Guid Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        public String Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public DPCore Core
        {
            get { return m_Core; }
            set { m_Core = value; }
        }
        
        public Alarm Alarm
        {
            get { return m_Alarm; }
            set { m_Alarm = value; }
        }

        public Block Block
        {
            get { return m_Block; }
            set { m_Block = value; }
        }

        public override String ToString()
        {
            return String.Format("{0} [{1}]", m_Name, m_Id);
        }

        /// <summary>
        /// Call after loading and before use. The parent project is replaced, block conditions are
        /// initialized first, and then every property is initialized against the same collection.
        /// </summary>
        public void Initialize(Project project, DataPointsCollection dataPointCollection)
        {
            m_ParentProject = project;

            InitializeBlock(dataPointCollection);

            InitializeProperties(dataPointCollection);
        }

        /// <summary>
        /// Only the block's condition needs collection-level initialization. A point without a
        /// block, or a block whose definition has no condition, is left as it is.
        /// </summary>
        private void InitializeBlock(DataPointsCollection dataPointCollection)
        {
            if (m_Block != null)
            {
                BlockCondition condition = m_Block.BlockDefinition.BlockCondition;

                if (condition != null)
                {
                    condition.Initialize(dataPointCollection);
                }
            }
        }

        private void InitializeProperties(DataPointsCollection dataPointCollection)
        {
            if (m_ValueProperties != null)
            {
                // Each property is given this point as its parent before its own Initialize runs,
                // so that step can already reach the owning point.
                foreach (KeyValuePair<string, DPValueProperty> pair in m_ValueProperties)
                {
                    pair.Value.ParentDataPoint = this;
                    pair.Value.Initialize(dataPointCollection);
                }
            }
            if (m_ActionProperties != null)
            {
                foreach (KeyValuePair<string, DPActionProperty> pai in m_ActionProperties)
                {
                    pai.Value.ParentDataPoint = this;
                    pai.Value.Initialize(dataPointCollection);
                }
            }
        }

        /// <summary>
        /// Drops the pending action once its manager no longer reports it active at the current UTC
        /// time. The same timestamp is stored as LastChange, all under the alarm/block lock so no
        /// setter can slip in between.
        /// </summary>
        public void TreatPendingActions_LocksSyncLockForAlarmAndBlockAccess()
        {
            lock (SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
            {
                if (m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess != null)
                {
                    DateTime now = DateTime.UtcNow;

                    if (!m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess.m_PendingActionManager.StillActive(now, m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess.m_ActionName))
                    {
                        m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess = null;
                        m_LastChange_NeedsSyncLockForAlarmAndBlockAccess = now;
                    }
                }
            }
        }

        /// <summary>
        /// Compares by Id only. Anything that is not a DataPoint, null included, makes this point
        /// compare as greater (returns 1).
        /// </summary>
        public int CompareTo(object obj)
        {
            DataPoint dp = obj as DataPoint;
            if (dp != null)
            {
                return (m_Id.CompareTo(dp.m_Id));
            }
            else
            {
                return (1);
            }
        }

        /// <summary>
        /// Only forwards to the core. Callers must already hold SyncLockForAlarmAndBlockAccess, and
        /// m_Core must be non-null.
        /// </summary>
        internal virtual void OnAlarmAcknowledged_MustBeCalledUnderSyncLockForAlarmAndBlockLock()
        {
            m_Core.OnAlarmAcknowledged();
        }

        internal virtual void OnAlarmReset_MustBeCalledUnderSyncLockForAlarmAndBlockLock()
        {
            m_Core.OnAlarmReset();
        }

        #region IRalrovoSerializable

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public String DefaultName
        {
            get { return "dataPoint"; }
        }

        /// <summary>
        /// Attributes that are missing fall back to Guid.Empty for the id and "???" for the name.
        /// Property collections, core, alarm and block receive this point as a constructor
        /// argument. Core is read polymorphically and becomes null if the stored object is not a
        /// DPCore.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_Id = reader.ReadValueAsAttribute<Guid>(
                DataPointsCollection.DataPointFileXmlNamespace,
                "id",
                Guid.Empty);

            m_Name = StringHelper.InternSafe(reader.ReadValueAsAttribute<String>(
                DataPointsCollection.DataPointFileXmlNamespace,
                "n",
                "???"));

            m_ValueProperties = reader.ReadObject<DPPropertyCollection<DPValueProperty>>(
                DataPointsCollection.DataPointFileXmlNamespace,
                "v",
                new object[] { this });

            m_ActionProperties = reader.ReadObject<DPPropertyCollection<DPActionProperty>>(
                DataPointsCollection.DataPointFileXmlNamespace,
                "a",
                new object[] { this });

            m_Core = reader.ReadAbstractObject(
                DataPointsCollection.DataPointFileXmlNamespace,
                "core",
                new object[] { this }
                ) as DPCore;

            // Alarm and block are replaced under the alarm/block lock so concurrent readers never
            // see one updated without the other.
            lock (SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
            {
                m_Alarm = reader.ReadObject<Alarm>(
                DataPointsCollection.DataPointFileXmlNamespace,
                "alr",
                new object[] { this });

                m_Block = reader.ReadObject<Block>(
                    DataPointsCollection.DataPointFileXmlNamespace,
                    "blk",
                    new object[] { this });
            }
        }

        /// <summary>
        /// Writes in the same order and under the same element names that ReadFrom expects. Empty
        /// property collections, alarm and block are left out when null, and ReadFrom then reads
        /// them back as absent.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(
                DataPointsCollection.DataPointFileXmlNamespace,
                "id",
                m_Id,
                Guid.Empty);

            writer.WriteValueAsAttribute(
                DataPointsCollection.DataPointFileXmlNamespace,
                "n",
                m_Name);

            if (m_ValueProperties != null)
            {
                writer.WriteObject(
                DataPointsCollection.DataPointFileXmlNamespace,
                "v",
                m_ValueProperties);
            }
            if (m_ActionProperties != null)
            {
                writer.WriteObject(
                DataPointsCollection.DataPointFileXmlNamespace,
                "a",
                m_ActionProperties);
            }

            writer.WriteAbstractObject(
                DataPointsCollection.DataPointFileXmlNamespace,
                "core",
                m_Core
                );

            lock (SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
            {
                if (m_Alarm != null)
                {
                    writer.WriteObject(
                        DataPointsCollection.DataPointFileXmlNamespace,
                        "alr",
                        m_Alarm);
                }

                if (m_Block != null)
                {
                    writer.WriteObject(
                        DataPointsCollection.DataPointFileXmlNamespace,
                        "blk",
                        m_Block);
                }
            }
        }
        #endregion IRalrovoSerializable
	}

    /// <summary>
    /// Container for all data points of a project plus their groups. It owns the name-to-path
    /// helpers and the plugin and user key/value data stored in the same data-point file.
    /// </summary>
    [SerializationGuidAttribute("C5C7BBBC-71BC-4203-9507-CBF2FABA1A12")]
    public class DataPointsCollection : IRalrovoSerializable, IDataVersion
    {
        /// <summary>
        /// Keys looked up in the writer's SerializationParameters. One gives a rights table and one
        /// gives a set of point Ids that limit what WriteTo stores.
        /// </summary>
        public const string DpRights_SerializationParameters = "dpRights";
        public const string DpFilter_SerializationParameters = "dpFilter";

        public const string DefaultTreeName = "Visual tree";

        /// <summary>
        /// XML namespace shared by every element and attribute of the data-point file, including
        /// DataPoint and PendingActionItem.
        /// </summary>
        public const string DataPointFileXmlNamespace = "http://scada-data.example/scada/datapoints";

        private Project m_ParentProject;

        private String m_DataVersion = String.Empty;

        private String m_Note = String.Empty; 

        /// <summary>
        /// Points keyed by their Id. Every change in how many there are must be followed by
        /// SetStats so the project's count stays current.
        /// </summary>
        private Dictionary<Guid, DataPoint> m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats;

        private List<TaggableGroup<TaggableDataPointItem>> m_DataPointGroups;

        /// <summary>
        /// One path helper per group name. It is rebuilt in ReadFrom and can map a point to a path
        /// within a named tree.
        /// </summary>
        private PathTableHelpers<DataPoint> m_PathTableHelpers_ValidAfterLoad_MustBeChecked;

        private PersistentKeyValueStorage m_KeyValueStorage;

        private PluginData m_PluginData;

        /// <summary>
        /// Returns a copy of the current values, so callers may iterate while points are added or
        /// removed.
        /// </summary>
        public IEnumerable<DataPoint> DataPoints
        {
            get
            {
                return new List<DataPoint>(m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Values);
            }
        }

        public RALROVO.Core.Collections.Groups.PathTableHelpers<DataPoint> PathTableHelpers
        {
            get
            {
                return m_PathTableHelpers_ValidAfterLoad_MustBeChecked;
            }
        }

        public List<TaggableGroup<TaggableDataPointItem>> DataPointGroups
        {
            get
            {
                return m_DataPointGroups;
            }
        }

        public String DataVersion
        {
            get { return m_DataVersion; }
            set { m_DataVersion = value; }
        }

        public String Note
        {
            get { return m_Note; }
            set { m_Note = value; }
        }

        public PersistentKeyValueStorage KeyValueStorage
        {
            get { return m_KeyValueStorage; }
        }

        public PluginData PluginData
        {
            get { return m_PluginData; }
        }


        /// <summary>
        /// Linear search with ordinal, case-sensitive string equality. It returns the first group
        /// with that name, or null.
        /// </summary>
        public TaggableGroup<TaggableDataPointItem> GetGroupByName(String name)
        {
            for (int i = 0; i < m_DataPointGroups.Count; i++)
            {
                if (m_DataPointGroups[i].Name == name)
                {
                    return m_DataPointGroups[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null rather than throwing for an unknown Id.
        /// </summary>
        public DataPoint this[Guid id]
        {
            get
            {
                DataPoint dp;
                if (m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.TryGetValue(id, out dp))
                {
                    return dp;
                }

                return null;
            }
        }

        public bool Exists(Guid dpId)
        {
            return m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.ContainsKey(dpId);
        }

        public DataPointsCollection()
        {
            m_ParentProject = null;
            m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats = new Dictionary<Guid, DataPoint>();
            m_DataPointGroups = new List<TaggableGroup<TaggableDataPointItem>>();
            m_PathTableHelpers_ValidAfterLoad_MustBeChecked = new PathTableHelpers<DataPoint>();
            m_KeyValueStorage = new PersistentKeyValueStorage(DataPointFileXmlNamespace);
            m_PluginData = new PluginData();
        }

        /// <summary>
        /// A null project throws ArgumentNullException. Each point is initialized in turn, and the
        /// first failure is rethrown wrapping the original exception with the failing point's Id.
        /// Points after it are left uninitialized, and SetStats is skipped.
        /// </summary>
        public void Initialize(Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            m_ParentProject = project;

            foreach (DataPoint dataPoint in m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Values)
            {
                try
                {
                    dataPoint.Initialize(project, this);
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Inicialization of datapoint '{0}' failed.", dataPoint.Id), e);
                }
			}

			SetStats();
        }

		/// <summary>
		/// Dictionary.Add throws ArgumentException for an Id already present. In that case nothing
		/// is added and the count is not pushed.
		/// </summary>
		public void Add(DataPoint dp) 
		{
			m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Add(dp.Id, dp);
			SetStats();
		}

		public void AddDataPointGroup(TaggableGroup<TaggableDataPointItem> group)
		{
			m_DataPointGroups.Add(group);
		}

		/// <summary>
		/// Before Initialize sets a project, counts are not reported anywhere. Initialize pushes
		/// the count once at its end.
		/// </summary>
		private void SetStats()
		{
			if (m_ParentProject != null)
			{
				m_ParentProject.SetDpCount(m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Count);
			}
		}

		/// <summary>
		/// A null sequence only refreshes stats. A duplicate Id throws partway through, so the
		/// points added before it stay in the dictionary without a stats update.
		/// </summary>
		public void AddRange(
            IEnumerable<DataPoint> dps
            )
        {
			if (dps != null)
			{
				foreach (DataPoint d in dps)
				{
					m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Add(d.Id, d);
				}
			}
			SetStats();
        }

        public void Clear()
        {
            m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Clear();
			SetStats();
        }

		public int DpCount
		{
			get
			{
				return m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Count;
			}
		}

		public int GroupCount
		{
			get
			{
				return m_DataPointGroups.Count;
			}
		}

        public string GetPathWithDataPointNameOnDefaultTree(DataPoint dp)
        {
            return this.GetPathWithDataPointName(dp, DefaultTreeName);
        }

        /// <summary>
        /// Joins the point's group path, built with '/' separators, to its name. For example, the
        /// path "Plant/Line1" and the name "Temp" give "Plant/Line1/Temp".
        /// </summary>
        public string GetPathWithDataPointName(DataPoint dp, string treeId)
        {
            return this.m_PathTableHelpers_ValidAfterLoad_MustBeChecked.GetPath(dp, treeId, '/', true, string.Empty) + '/' + dp.Name;
        }

        #region IRalrovoSerializable

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public String DefaultName
        {
            get { return "dataPoints"; }
        }

        /// <summary>
        /// Replaces the dictionary, groups and path helpers wholesale, so any earlier contents are
        /// discarded. Missing plugin data becomes an empty PluginData. Points are built with the
        /// current parent project, which may still be null until Initialize runs.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            Guid projId = reader.ReadValueAsAttribute<Guid>(
                DataPointFileXmlNamespace,
                "projId",
                Guid.Empty);

            m_DataVersion = StringHelper.InternSafe(
                reader.ReadValueAsAttribute<String>(DataPointFileXmlNamespace, "dataVersion", String.Empty)

                );

            m_Note = StringHelper.InternSafe(
            reader.ReadValueAsAttribute<String>(DataPointFileXmlNamespace, "note", String.Empty)
            );

            m_PluginData = reader.ReadObject<PluginData>(
                DataPointFileXmlNamespace,
                "pluginData")
                ;
            if (m_PluginData == null)
            {
                m_PluginData = new PluginData();
            }

            m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats = new Dictionary<Guid, DataPoint>();

            // Goes through AddRange so the project count is updated whenever a project is already
            // attached. A file containing the same Id twice makes the read throw.
            AddRange(reader.ReadListOfObjects<DataPoint>(
                DataPointFileXmlNamespace,
                "dataPoints",
                "dp",
                new object[] { m_ParentProject })
                );

            m_DataPointGroups = new List<TaggableGroup<TaggableDataPointItem>>(
                reader.ReadListOfObjects<TaggableGroup<TaggableDataPointItem>>(DataPointFileXmlNamespace, "dataPointGroups", "group")
                );

            // Validity checks is done later, as the data points changes the version number of the project.
            m_PathTableHelpers_ValidAfterLoad_MustBeChecked = new PathTableHelpers<DataPoint>();

            // Each group becomes a path helper registered under the group's name, and every tree
            // item resolves to the DataPoint it carries.
            foreach (TaggableGroup<TaggableDataPointItem> dpGroup in m_DataPointGroups)
            {
                m_PathTableHelpers_ValidAfterLoad_MustBeChecked.AddHelper(
                    dpGroup.Name,
                    PathTableHelper<DataPoint>.CreateFromTaggableGroup<TaggableDataPointItem>(
                        dpGroup,
                        delegate(TaggableDataPointItem dpItem)
                        {
                            // In some situations, we need to temporarily store project data files which I invalid, an ID of a non-existent datapoint in file used to crash the file
                            // loading. It's important to allow to read invalid files, for the purpose of 1) importing them to a new project, 2) repairing them by some tools.
                            // Therefore, an invalid ID causes that no datapoint is referenced in the tree. 
                            return dpItem.DataPoint;
                        }
                        )
                    );
            }
            

            // Passes the namespace as a constructor argument, matching the constructor used in
            // DataPointsCollection().
            m_KeyValueStorage = reader.ReadObject<PersistentKeyValueStorage>(
                DataPointFileXmlNamespace,
                "userStorage",
                DataPointFileXmlNamespace
                );
        }

        /// <summary>
        /// The project Id attribute is written only when a project is attached. Points and groups
        /// are first filtered by the optional rights table and Id filter taken from the writer's
        /// SerializationParameters.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            if (m_ParentProject != null)
            {
                writer.WriteValueAsAttribute(
                    DataPointFileXmlNamespace,
                    "projId",
                    m_ParentProject.Id);
            }

            writer.WriteValueAsAttribute(DataPointFileXmlNamespace, "dataVersion", m_DataVersion, String.Empty);
            writer.WriteValueAsAttribute(DataPointFileXmlNamespace, "note", m_Note, String.Empty);
            writer.WriteValueAsAttribute(DataPointFileXmlNamespace, "assemblyVersion", VersionInfo.GetEntryAssemblyVersion("ASP.NET generated"));

            if (m_PluginData != null)
            {
                writer.WriteObject(
                    DataPointFileXmlNamespace,
                    "pluginData",
                    m_PluginData);
            }

            IEnumerable<DataPoint> filteredDps;
            IEnumerable<TaggableGroup<TaggableDataPointItem>> filteredGroups;
            GenericEffectiveRightsTable rightsTable = null;

            SerializationParameters serPars = writer.SerializationParameters;
            
            if (serPars != null)
            {
                rightsTable = serPars.GetData<GenericEffectiveRightsTable>(DpRights_SerializationParameters, null);
            }

            // The Id filter is applied only when it is non-empty. A missing or empty set leaves
            // dpFilterFunc null, which is passed on as no filter.
            HashSet<Guid> dpFilter = (serPars != null) ? serPars.GetData<HashSet<Guid>>(DpFilter_SerializationParameters, null) : null;


            Func<DataPoint, bool> dpFilterFunc = null;

            if (dpFilter != null && dpFilter.Count > 0)
            {
                dpFilterFunc = (dp) =>
                {
                    return dpFilter.Contains(dp.Id);
                };
            }


            this.GetDatapointsAndGroups_UsedByGetProjectData(rightsTable, dpFilterFunc, out filteredDps, out filteredGroups);

            if (filteredDps != null)
            {
                writer.WriteListOfObjects(
                    DataPointFileXmlNamespace,
                    "dataPoints",
                    "dp",
                    filteredDps);
            }

            if (filteredGroups != null)
            {
                writer.WriteListOfObjects(
                    DataPointFileXmlNamespace,
                    "dataPointGroups",
                    "group",
                    filteredGroups);
            }

            writer.WriteObject(
                   DataPointFileXmlNamespace,
                   "userStorage",
                   m_KeyValueStorage
                   );
        }

        /// <summary>
        /// Filtering of points and groups is delegated to TaggableItem.FilterData using every
        /// permission prototype of DataPointPermissionItem. It is also used to build filtered
        /// project data outside of serialization.
        /// </summary>
        public void GetDatapointsAndGroups_UsedByGetProjectData(GenericEffectiveRightsTable rightsTable, Func<DataPoint, bool> dpFilterFunc, out IEnumerable<DataPoint> filteredDps, out IEnumerable<TaggableGroup<TaggableDataPointItem>> filteredGroups)
        {
            TaggableItem.FilterData<TaggableDataPointItem, DataPoint>(rightsTable, dpFilterFunc, this.m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Values, out filteredDps, this.m_DataPointGroups, out filteredGroups, DataPointPermissionItem.AllAvailablePermissionItemPrototypes);
        }

        #endregion IRalrovoSerializable


        /// <summary>
        /// Points are merged first so that MergeManager, created for the group merge, can map items
        /// onto points this collection now holds.
        /// </summary>
        public void Merge(DataPointsCollection other, string projectName)
        {
            this.MergeDataPoints(other, projectName);
            this.MergePluginData(other);
            TaggableGroup<TaggableDataPointItem>.Merge(this.m_DataPointGroups, other.m_DataPointGroups, new MergeManager(this));
        }

        private void MergePluginData(DataPointsCollection other)
        {
            m_PluginData.Merge(other.PluginData);
        }

        /// <summary>
        /// A point with a known Id only contributes its value properties, and its action
        /// properties, core, alarm and block are ignored. An unknown point with a core is added as
        /// the same instance. An unknown point without a core is logged as a warning and dropped.
        /// </summary>
        private void MergeDataPoints(DataPointsCollection otherColl, string projectName)
        {
            foreach (KeyValuePair<Guid, DataPoint> pair in otherColl.m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats)
            {
                DataPoint dpOrig = this[pair.Value.Id];
                if (dpOrig != null)
                {
                    MergeValueProperties(dpOrig, pair.Value.ValueProperties);
                }
                else if (pair.Value.Core != null)
                {
                    this.Add(pair.Value);
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "New DP added from project data partX {0}: {1} [{2}]", (m_ParentProject != null) ? m_ParentProject.Name : projectName, pair.Value.Name, pair.Value.Id);
                }
                else
                {
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, "Properties DP with no core found while merging data of {0}: {1} [{2}]", (m_ParentProject != null) ? m_ParentProject.Name : projectName, pair.Value.Name, pair.Value.Id);
                }
            }
        }

        /// <summary>
        /// A null incoming set does nothing. Properties missing from the original point are added
        /// as the incoming instances. Existing ones merge the incoming one into themselves, and the
        /// result is traced at Verbose level.
        /// </summary>
        private void MergeValueProperties(DataPoint origDp, DPPropertyCollection<DPValueProperty> secondSet)
        {
            DPPropertyCollection<DPValueProperty> origSet = origDp.ValueProperties;
            if (secondSet == null)
            {
                return;
            }
            foreach (KeyValuePair<string, DPValueProperty> pair in secondSet)
            {
                DPValueProperty origProp = origDp.GetValueProperty(pair.Key);

                if (origProp == null)
                {
                    // The property is not present in the original set.
                    origDp.AddValueProperty(pair.Value);
                }
                else
                {
                    // The property exists already in thr original set.
                    bool merged = origProp.Merge(pair.Value);
                    ScadaServerTraceSource.Engine.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "{0}: DP {1} property [{2}] merge result: {3}",
                        (m_ParentProject != null) ? m_ParentProject.Id.ToString() : "null",
                        origDp.Id,
                        origProp.Name,
                        merged);
                }
            }
        }

        /// <summary>
        /// An unknown Id does nothing. Otherwise every item that refers to the point is removed
        /// from all groups and their subgroups, and the count is pushed to the project.
        /// </summary>
        public void RemoveDataPoint(Guid dpId)
        {
            if (m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Remove(dpId))
            {
                foreach (TaggableGroup<TaggableDataPointItem> group in m_DataPointGroups)
                {
                    group.RemoveElementFromGroupAndSubgroups(
                        delegate(TaggableDataPointItem dpItem)
                            {
                                return (dpItem.DataPoint.Id == dpId);
                            });
                }
                SetStats();
            }
        }

        /// <summary>
        /// Tells the group merge how items match and how items arriving from another collection are
        /// rebuilt.
        /// </summary>
        private class MergeManager : ITaggableGroupSimpleElementMergeManager<TaggableDataPointItem>
        {
            private readonly DataPointsCollection m_OriginalDataPoints;

            public MergeManager(DataPointsCollection originalDataPoints)
            {
                if (originalDataPoints == null)
                {
                    throw new ArgumentNullException("originalDataPoints");
                }

                m_OriginalDataPoints = originalDataPoints;
            }

            /// <summary>
            /// Items are treated as the same when they point to data points with equal Ids.
            /// </summary>
            public bool EqualsForMerge(TaggableDataPointItem x, TaggableDataPointItem y)
            {
                return x.DataPoint.Id == y.DataPoint.Id;
            }

            /// <summary>
            /// Prefers this collection's instance with the same Id, so merged groups refer to the
            /// points actually held here. It falls back to the other item's point when none exists.
            /// </summary>
            public TaggableDataPointItem CreateItemFromOtherItem(TaggableDataPointItem other)
            {
                // An other item is always created, as a DP may change within a profile validity period.
                DataPoint dp = m_OriginalDataPoints[other.DataPoint.Id];
                if (dp != null)
                {
                    return new TaggableDataPointItem(dp);
                }
                else
                {
                    return new TaggableDataPointItem(other.DataPoint);
                }
            }
        }
    }

    /// <summary>
    /// Serializable value pairing an action name with its execution time, stored in the data-point
    /// namespace.
    /// </summary>
    [SerializationGuidAttribute("C98495BA-0C96-4F0C-AC6C-44D320D5116F")]
    public struct PendingActionItem : IRalrovoSerializable
    {
        public string ActionName;
        public DateTime ExecutionTime;

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "pai"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        /// <summary>
        /// A missing name reads as an empty string and a missing time as DateTime.MinValue.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            this.ActionName = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(
                DataPointsCollection.DataPointFileXmlNamespace,
                "an",
                String.Empty));

            this.ExecutionTime = reader.ReadValueAsAttribute<DateTime>(
                DataPointsCollection.DataPointFileXmlNamespace,
                "et",
                DateTime.MinValue);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(DataPointsCollection.DataPointFileXmlNamespace, "an", this.ActionName);
            writer.WriteValueAsAttribute(DataPointsCollection.DataPointFileXmlNamespace, "et", this.ExecutionTime);
        }

        #endregion
    }
}
