/*
 * Holds a project's data points keyed by Guid, together with their tagged groups, plugin data and
 * a key-value store, and persists all of them through the IReader/IWriter serialization framework.
 * ReadFrom rebuilds the dictionary and the groups, then builds the path helpers from the groups so
 * that display paths can be produced. WriteTo narrows the data points and groups by a rights table
 * and a Guid filter taken from the writer's serialization parameters. Every change to the data
 * point count goes through SetStats, which pushes the count to the parent project once Initialize
 * has set that project. Merge folds another collection in: data points first, then plugin data,
 * then groups, so the group merge can resolve items to this collection's own data point instances.
 */
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.RemoteAccess;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace RALROVO.SCADA.Shared.Data
{
    [SerializationGuid("C5C7BBBC-71BC-4203-9507-CBF2FABA1A12")]
    public class DataPointsCollection : IRalrovoSerializable, IDataVersion
    {
        #region Constants

        /// <summary>
        /// Key under which WriteTo looks up a GenericEffectiveRightsTable in the writer's
        /// serialization parameters.
        /// </summary>
        public const string DpRights_SerializationParameters = "dpRights";

        /// <summary>
        /// Key under which WriteTo looks up a HashSet&lt;Guid&gt; of data point ids to keep. A null
        /// or empty set means no id filtering.
        /// </summary>
        public const string DpFilter_SerializationParameters = "dpFilter";

        /// <summary>
        /// Tree id passed to GetPath by GetPathWithDataPointNameOnDefaultTree. ReadFrom registers
        /// path helpers under group names.
        /// </summary>
        public const string DefaultTreeName = "Visual tree";

        /// <summary>
        /// XML namespace for every attribute and element this file reads or writes, including those
        /// of PendingActionItem.
        /// </summary>
        public const string DataPointFileXmlNamespace = "http://dev.vendor.example/scada/datapoints";

        #endregion

        #region Private fields, Statics

        private string m_DataVersion = string.Empty;

        private string m_Note = string.Empty;

        private Project m_ParentProject;

        /// <summary>
        /// The only store of data points, keyed by DataPoint.Id. Add, AddRange, Clear and
        /// RemoveDataPoint each call SetStats after changing it, and any new code that changes the
        /// count must do the same.
        /// </summary>
        private Dictionary<Guid, DataPoint> m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats;

        private List<TaggableGroup<TaggableDataPointItem>>
            m_DataPointGroups;

        /// <summary>
        /// Rebuilt only in ReadFrom. Add, RemoveDataPoint, AddDataPointGroup and Merge do not
        /// update it, so paths reflect the groups as they were at load time.
        /// </summary>
        private PathTableHelpers<DataPoint> m_PathTableHelpers_ValidAfterLoad_MustBeChecked;

        private PersistentKeyValueStorage m_KeyValueStorage;

        private PluginData m_PluginData;

        private Microsoft.Extensions.Logging.ILogger m_Logger;

        #endregion

        public string DataPartName;

        #region Public properties

        public IEnumerable<DataPoint> DataPoints
        {
            // Returns a snapshot list, so callers may enumerate it while the collection is being
            // changed. Later changes are not reflected in the snapshot.
            get => new List<DataPoint>(m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Values);
        }

        public PathTableHelpers<DataPoint> PathTableHelpers => m_PathTableHelpers_ValidAfterLoad_MustBeChecked;

        public List<TaggableGroup<TaggableDataPointItem>> DataPointGroups => m_DataPointGroups;

        public string DataVersion
        {
            get { return this.m_DataVersion; }
            set { this.m_DataVersion = value; }
        }

        public string Note
        {
            get { return this.m_Note; }
            set { this.m_Note = value; }
        }

        public PersistentKeyValueStorage KeyValueStorage => m_KeyValueStorage;
        public PluginData PluginData => m_PluginData;

        /// <summary>
        /// Linear scan that returns the first group whose name matches exactly (ordinal ==), or
        /// null when none matches or the list is empty.
        /// </summary>
        public TaggableGroup<TaggableDataPointItem> GetGroupByName(string name)
        {
            foreach (var t in m_DataPointGroups)
            {
                if (t.Name == name)
                    return t;
            }
            return null;
        }

        #endregion

        #region Indexers

        /// <summary>
        /// Returns null for an unknown id instead of throwing. Both MergeDataPoints and
        /// MergeManager depend on this to detect data points that are not yet present.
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
        #endregion

        #region Constructor

        public DataPointsCollection()
        {
            // The logger stays null when no LoggerFactory is configured. Every log call below
            // therefore uses ?. so logging is optional.
            this.m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<DataPointsCollection>();

            // No parent yet, so SetStats does nothing until Initialize supplies a project.
            m_ParentProject = null;
            m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats = new Dictionary<Guid, DataPoint>();

            this.m_DataPointGroups =
                new List<TaggableGroup<TaggableDataPointItem>>();

            m_PathTableHelpers_ValidAfterLoad_MustBeChecked = new PathTableHelpers<DataPoint>();

            m_KeyValueStorage = new PersistentKeyValueStorage(DataPointFileXmlNamespace);

            this.m_PluginData = new PluginData();
        }

        #endregion

        #region Public methods

        public bool Exists(Guid dpId)
        {
            return m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.ContainsKey(dpId);
        }

        /// <summary>
        /// Binds the collection and each of its data points to the project. The first data point
        /// that throws stops the loop, and its id is added to the wrapping exception. In that case
        /// the stats are not updated.
        /// </summary>
        public void Initialize(Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            m_ParentProject = project;

            foreach (var dp in m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Values)
            {
                try
                {
                    dp.Initialize(project, this);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Inicialization of datapoint '{dp.Id}' failed.", ex);
                }

            }

            // SetStats
            SetStats();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate id, so a data point that is
        /// already present cannot be silently replaced.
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
        /// Reports the current count to the parent project. Before Initialize, or after ReadFrom on
        /// a collection that was never initialized, the parent is null and nothing is reported.
        /// </summary>
        private void SetStats()
        {
            if (m_ParentProject != null)
            {
                m_ParentProject.SetDpCount(m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Count);
            }
        }

        /// <summary>
        /// A null sequence adds nothing but still refreshes the stats. A duplicate id throws
        /// partway through, which leaves the earlier items added and skips SetStats.
        /// </summary>
        public void AddRange(IEnumerable<DataPoint> dps)
        {
            if (dps != null)
            {
                foreach (var dp in dps)
                {
                    m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Add(dp.Id, dp);
                }
            }

            // SetStats
            SetStats();
        }

        /// <summary>
        /// Removes only data points. Groups, and the data point references inside them, are left
        /// untouched.
        /// </summary>
        public void Clear()
        {
            m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Clear();
            // SetStats
            SetStats();
        }

        public int DpCount => m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Count;

        public int GroupCount => m_DataPointGroups.Count;

        public string GetPathWithDataPointNameOnDefaultTree(DataPoint dp)
        {
            return GetPathWithDataPointName(dp, DefaultTreeName);
        }

        /// <summary>
        /// Joins the group path with the data point name. For example, a GetPath result of
        /// "Plant/Line1" and the name "Pump" give "Plant/Line1/Pump". An empty path still yields a
        /// leading "/".
        /// </summary>
        public string GetPathWithDataPointName(DataPoint dp, string treeId)
        {
            return this.m_PathTableHelpers_ValidAfterLoad_MustBeChecked.GetPath(dp, treeId, '/', true, string.Empty) + "/" + dp.Name;
        }

        #endregion



        #region Serialization

        public Guid TypeId
        {
            // The GUID comes from the SerializationGuid attribute on the runtime type, so a
            // subclass reports its own attribute's GUID.
            get => SerializationGuidAttribute.GetTypeGuid(this.GetType());
        }

        public string DefaultName => "dataPoints";

        public void ReadFrom(IReader reader)
        {
            // projId is read so the attribute is consumed, but the parent project is not changed
            // here.
            var projectId = reader.ReadValueAsAttribute<Guid>(DataPointFileXmlNamespace, "projId", Guid.Empty);

            m_DataVersion = reader.ReadValueAsAttribute<string>(DataPointFileXmlNamespace, "dataVersion", string.Empty)
                .InternSafe();
            m_Note = reader.ReadValueAsAttribute<string>(DataPointFileXmlNamespace, "note", string.Empty).InternSafe();
            // A stream without pluginData falls back to a fresh instance, which keeps m_PluginData
            // non-null for Merge and WriteTo.
            this.m_PluginData = reader.ReadObject<PluginData>(DataPointFileXmlNamespace, "pluginData");
            if (this.m_PluginData == null)
                m_PluginData = new PluginData();


            // A new dictionary replaces the old one instead of clearing it. AddRange then fills it
            // and reports the count, and m_ParentProject is handed to the reader as context for
            // each data point.
            this.m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats = new Dictionary<Guid, DataPoint>();
            AddRange(reader.ReadListOfObjects<DataPoint>(DataPointFileXmlNamespace, "dataPoints", "dp", m_ParentProject));
            this.m_DataPointGroups =
                new List<TaggableGroup<TaggableDataPointItem>>(
                    reader.ReadListOfObjects<TaggableGroup<TaggableDataPointItem>>(
                        DataPointFileXmlNamespace, "dataPointGroups", "group"));



            // Path helpers must be built after the groups are read. There is one helper per group,
            // keyed by group name, and each maps a group item to its DataPoint.
            m_PathTableHelpers_ValidAfterLoad_MustBeChecked = new PathTableHelpers<DataPoint>();

            foreach (var group in m_DataPointGroups)
            {
                m_PathTableHelpers_ValidAfterLoad_MustBeChecked.AddHelper(
                    group.Name,
                    PathTableHelper<DataPoint>.CreateFromTaggableGroup(group, dpItem => dpItem.DataPoint));
            }


            m_KeyValueStorage =
                reader.ReadObject<PersistentKeyValueStorage>(DataPointFileXmlNamespace,
                    "userStorage", DataPointFileXmlNamespace);
        }

        /// <summary>
        /// Writes the header attributes first, then the optional plugin data, then the filtered
        /// data points and groups, and finally the user storage. projId appears only when a parent
        /// project is set.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            if (m_ParentProject != null)
            {
                writer.WriteValueAsAttribute<Guid>(DataPointFileXmlNamespace, "projId", m_ParentProject.Id);
            }
            writer.WriteValueAsAttribute(DataPointFileXmlNamespace, "dataVersion", m_DataVersion, string.Empty);
            writer.WriteValueAsAttribute(DataPointFileXmlNamespace, "note", m_Note, string.Empty);

            writer.WriteValueAsAttribute(DataPointFileXmlNamespace, "assemblyVersion", VersionInfo.GetEntryAssemblyVersion("ASP.NET generated"));

            if (this.m_PluginData != null)
                writer.WriteObject(DataPointFileXmlNamespace, "pluginData", m_PluginData);


            IEnumerable<DataPoint> filteredDataPoints;
            IEnumerable<TaggableGroup<TaggableDataPointItem>> filteredGroups;

            GenericEffectiveRightsTable rightsTable = null;
            var parameters = writer.SerializationParameters;
            if (parameters != null)
            {
                // Without serialization parameters the rights table stays null and is passed as
                // null to the filter.
                rightsTable = parameters.GetData<GenericEffectiveRightsTable>(DpRights_SerializationParameters);
            }

            var dpFilter = parameters?.GetData<HashSet<Guid>>(DpFilter_SerializationParameters);
            Func<DataPoint, bool> dpFilterFunc = null;
            // An empty id set is treated like no set at all, so every data point passes this
            // filter. For example, ids {A} keep only data point A.
            if (dpFilter != null && dpFilter.Count > 0)
            {
                dpFilterFunc = dp => dpFilter.Contains(dp.Id);
            }

            GetDatapointsAndGroups_UsedByGetProjectData(rightsTable,
                dpFilterFunc, out filteredDataPoints, out filteredGroups);


            // When the filter yields null, the element is omitted entirely rather than written
            // empty.
            if (filteredDataPoints != null)
            {
                writer.WriteListOfObjects(DataPointFileXmlNamespace, "dataPoints", "dp", filteredDataPoints);
            }
            

            if (filteredGroups != null)
            {
                writer.WriteListOfObjects(DataPointFileXmlNamespace, "dataPointGroups", "group", filteredGroups);
            }


            writer.WriteObject(DataPointFileXmlNamespace, "userStorage", m_KeyValueStorage);
        }

        

        /// <summary>
        /// Delegates to TaggableItem.FilterData over all data points and all groups, using every
        /// data point permission prototype. The filtered results are returned through the out
        /// parameters.
        /// </summary>
        public void GetDatapointsAndGroups_UsedByGetProjectData(GenericEffectiveRightsTable rightsTable,
            Func<DataPoint, bool> dpFilterFunc, out IEnumerable<DataPoint> filteredDps,
            out IEnumerable<TaggableGroup<TaggableDataPointItem>> filteredGroups)
        {
            TaggableItem.FilterData(rightsTable, dpFilterFunc, m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Values,
                       out filteredDps, m_DataPointGroups, out filteredGroups, DataPointPermissionItem.AllAvailablePermissionItemPrototypes);
        }


        #endregion

        #region Merge Methods

        /// <summary>
        /// Only the data point merge affects the return value. Plugin data and groups are merged
        /// regardless of the outcome. Data points must be merged before groups so that MergeManager
        /// finds newly added points in this collection.
        /// </summary>
        public bool Merge(DataPointsCollection other, Guid projectId)
        {
            var result = this.MergeDataPoints(other, projectId);

            MergePluginData(other);

            TaggableGroup<TaggableDataPointItem>.Merge(this.m_DataPointGroups,
                other.m_DataPointGroups, new MergeManager(this));
            return result;
        }

        private void MergePluginData(DataPointsCollection other)
        {
            this.m_PluginData.Merge(other.PluginData);
        }

        /// <summary>
        /// Data points missing here are taken over as the same instances, but only when they have a
        /// Core. Those without a Core are logged and dropped. Data points present on both sides
        /// merge their value properties, and the results are combined with AND.
        /// </summary>
        private bool MergeDataPoints(DataPointsCollection otherColl, Guid projectId)
        {
            bool result = true;
            var secondSet = otherColl.m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats;
            // The parent project id takes precedence, and the argument is used only for log
            // messages when no parent is set.
            var projId = m_ParentProject?.Id ?? projectId;
            foreach (var dictItem in secondSet)
            {
                var origDp = this[dictItem.Value.Id];
                if (origDp == null)
                {
                    if (dictItem.Value.Core != null)
                    {
                        Add(dictItem.Value);
                        m_Logger?.LogTrace("New DP added from project datapart '{0}' of project '{1}'. DP.Name: '{2}', DP.Id: '{3}'.", otherColl.DataPartName, projId, dictItem.Value.Name,
                            dictItem.Value.Id);
                    }
                    else
                    {
                        m_Logger?.LogWarning("Properties DP with no core found while merging datapart '{0}' of project '{1}'. DP.Name: '{2}', DP.Id: '{3}'.", otherColl.DataPartName, projId, dictItem.Value.Name,
                            dictItem.Value.Id);
                    }
                }
                else
                {
                    result &= MergeValueProperties(origDp, dictItem.Value.ValueProperties, projectId, otherColl.DataPartName);
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves each incoming value property by the MergeOperation of both sides. Missing here:
        /// copied in. Merge/Merge: merged in place, and a refused merge is only a warning that
        /// keeps the result true. Merge/Exclusive: the incoming property replaces the local one.
        /// Exclusive/Merge: the incoming property is ignored. Exclusive/Exclusive, or any other
        /// value on either side: the result becomes false and an error is logged.
        /// </summary>
        private bool MergeValueProperties(DataPoint origDp, DPPropertyCollection<DPValueProperty> secondSet, Guid projectId, string dataPartName)
        {
            var result = true;

            // Either side may have no value properties at all (a data point read without "v").
            if (secondSet == null)
                return result;
            if (origDp.ValueProperties == null)
                origDp.ValueProperties = new DPPropertyCollection<DPValueProperty>(origDp);
            var firstSet = origDp.ValueProperties;
            projectId = m_ParentProject?.Id ?? projectId;
            var dpId = origDp.Id;

            foreach (var prop in secondSet)
            {
                var pKey = prop.Key;
                var firstProp = firstSet[pKey];
                var secondProp = prop.Value;

                if (firstProp == null)
                {
                    firstSet.Set(secondProp);
                }

                else if (firstProp.MergeOperation == RALROVO.Core.Extensibility.MergeOperation.Merge)
                {
                    if (secondProp.MergeOperation == RALROVO.Core.Extensibility.MergeOperation.Merge)
                    {
                        if (firstProp.Merge(secondProp))
                        {
                            this.m_Logger?.LogDebug("DP property merged from datapart '{0}' of project '{1}'. DP: '{2}', Property: '{3}'.", dataPartName, projectId, dpId, pKey);
                        }
                        else
                        {
                            this.m_Logger?.LogWarning("Skipped merge of DP property from datapart '{0}' of project '{1}'. DP: '{2}', Property: '{3}'.", dataPartName, projectId, dpId, pKey);
                        }
                    }
                    else if (secondProp.MergeOperation == RALROVO.Core.Extensibility.MergeOperation.Exclusive)
                    {
                        // Removal before Set so that the exclusive property fully replaces the
                        // merged one instead of being combined with it.
                        firstSet.Remove(firstProp.Name);
                        firstSet.Set(secondProp);
                        this.m_Logger?.LogDebug("DP property exclusively used only from datapart '{0}' of project '{1}'. DP: '{2}', Property: '{3}'.", dataPartName, projectId, dpId, pKey);
                    }
                    else
                    {
#pragma warning disable CS0612 // Type or member is obsolete
                        RALROVO.Core.Extensibility.MergeOperation? logbackcompat = secondProp.MergeOperation;
#pragma warning restore CS0612 // Type or member is obsolete

                        result = false;
                        this.m_Logger?.LogError("Unsupported MergeOperation value '{0}' in datapart '{1}' of project '{2}'. DP: '{3}', Property: '{4}'.", logbackcompat, dataPartName, projectId, dpId, pKey);
                    }

                }
                else if (firstProp.MergeOperation == RALROVO.Core.Extensibility.MergeOperation.Exclusive)
                {
                    if (secondProp.MergeOperation == RALROVO.Core.Extensibility.MergeOperation.Merge)
                    {
                        // The local side already holds this property exclusively, so the incoming
                        // mergeable copy is dropped and the result stays true.
                        this.m_Logger?.LogDebug("DP property ignored from datapart '{0}' of project '{1}'. DP: '{2}', Property: '{3}'. It was loaded from another part exclusively.", dataPartName, projectId, dpId, pKey);
                    }
                    else if (secondProp.MergeOperation == RALROVO.Core.Extensibility.MergeOperation.Exclusive)
                    {
                        result = false;
                        this.m_Logger?.LogError("Cannot applicate another exclusive property of the datapoint from datapart '{0}' of project '{1}'. DP: '{2}', Property: '{3}'.", dataPartName, projectId, dpId, pKey);
                    }
                    else
                    {
#pragma warning disable CS0612 // Type or member is obsolete
                        RALROVO.Core.Extensibility.MergeOperation? logbackcompat = secondProp.MergeOperation;
#pragma warning restore CS0612 // Type or member is obsolete

                        result = false;
                        this.m_Logger?.LogError("Unsupported MergeOperation value '{0}' in datapart '{1}' of project '{2}'. DP: '{3}', Property: '{4}'.", logbackcompat, dataPartName, projectId, dpId, pKey);
                    }
                }
                else
                {
#pragma warning disable CS0612 // Type or member is obsolete
                    RALROVO.Core.Extensibility.MergeOperation? logbackcompat =  firstProp.MergeOperation;
#pragma warning restore CS0612 // Type or member is obsolete

                    result = false;
                    this.m_Logger?.LogError("Unsupported MergeOperation value '{0}' in datapart '{1}' of project '{2}'. DP: '{3}', Property: '{4}'.", logbackcompat, dataPartName, projectId, dpId, pKey);
                }
            }

            return result;
        }

        #endregion


        /// <summary>
        /// Unknown ids change nothing. A removed data point is also taken out of every group and
        /// subgroup, so that no group item is left referring to it. The path helpers are not
        /// rebuilt.
        /// </summary>
        public void RemoveDataPoint(Guid dpId)
        {
            if (m_DataPoints_ChangeInDpCountMustBeSignalledToProjectStats.Remove(dpId))
            {
                foreach (var dpGroup in m_DataPointGroups)
                {
                    dpGroup.RemoveElementFromGroupAndSubgroups(item => item.DataPoint.Id == dpId);
                }

                this.SetStats();
            }
        }

        /// <summary>
        /// Null groups in the list are skipped.
        /// </summary>
        public void SetImplicitDomainFunc(Func<string> getImplicitDomain)
        {
            if (m_DataPointGroups != null)
                foreach (var group in m_DataPointGroups)
                    group?.SetImplicitDomainFunc(getImplicitDomain);
        }

        /// <summary>
        /// Tells TaggableGroup.Merge how to match and copy group items: two items are equal when
        /// their data points share an Id.
        /// </summary>
        private class MergeManager : ITaggableGroupSimpleElementMergeManager<TaggableDataPointItem>
        {
            private readonly DataPointsCollection m_OriginalDataPoints;

            public MergeManager(DataPointsCollection originalDataPoints)
            {
                if (originalDataPoints == null)
                {
                    throw new ArgumentNullException(nameof(originalDataPoints));
                }

                this.m_OriginalDataPoints = originalDataPoints;
            }

            public bool EqualsForMerge(TaggableDataPointItem x, TaggableDataPointItem y)
            {
                return x.DataPoint.Id == y.DataPoint.Id;
            }

            /// <summary>
            /// Prefers this collection's own data point instance, so that merged groups refer to
            /// the objects stored in the dictionary. It falls back to the other collection's
            /// instance when the id is not found, as happens for data points without a Core that
            /// MergeDataPoints dropped.
            /// </summary>
            public TaggableDataPointItem CreateItemFromOtherItem(TaggableDataPointItem other)
            {
                var origDataPoint = m_OriginalDataPoints[other.DataPoint.Id];

                if (origDataPoint != null)
                {
                    return new TaggableDataPointItem(origDataPoint);
                }

                return new TaggableDataPointItem(other.DataPoint);
            }
        }

    }

    /// <summary>
    /// Serializable value type that stores an action name and an execution time as two attributes
    /// in the data point namespace.
    /// </summary>
    [SerializationGuid("C98495BA-0C96-4F0C-AC6C-44D320D5116F")]
    public struct PendingActionItem : IRalrovoSerializable
    { 

        public string ActionName;


        public DateTime ExecutionTime;

        public string DefaultName => "pai";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            // A missing "an" attribute reads as an empty string, and a missing "et" attribute
            // reads as DateTime.MinValue.
            ActionName = reader
                .ReadValueAsAttribute<string>(DataPointsCollection.DataPointFileXmlNamespace, "an", string.Empty).InternSafe();
            ExecutionTime = reader
                .ReadValueAsAttribute<DateTime>(DataPointsCollection.DataPointFileXmlNamespace, "et", DateTime.MinValue);
        }

        public void WriteTo(IWriter writer)
        {
            // Both values are written unconditionally, with no default argument, unlike the
            // optional attributes of DataPointsCollection.
            writer.WriteValueAsAttribute<string>(DataPointsCollection.DataPointFileXmlNamespace, "an", this.ActionName);
            writer.WriteValueAsAttribute<DateTime>(DataPointsCollection.DataPointFileXmlNamespace, "et", this.ExecutionTime);
        }
    }

}
