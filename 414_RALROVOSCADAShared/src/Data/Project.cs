#pragma warning disable 1591

namespace RALROVO.SCADA.Shared.Data
{
        using RALROVO.Core.Access.Authentication;
        using RALROVO.Core.Extensions;
        using RALROVO.Core.LocationBasedServices;
        using RALROVO.Core.Persistence.Serialization;
        using RALROVO.Core.Utility;
        using RALROVO.SCADA.ProjectStorage.Shared;
        using RALROVO.SCADA.Shared.Diagnostics;
        using System;
        using System.Collections.Generic;
        using System.Diagnostics.CodeAnalysis;
        using System.Linq;

    /// <summary>
    /// Project identity and ordering rest on Id alone: CompareTo compares only the Guid, and
    /// ReadFrom rejects an empty Guid, so every project read back from storage has a non-empty id.
    /// </summary>
    [Serializable]
    [SerializationGuidAttribute("82592A33-85A0-4ba6-9CC4-5389D5415E27")]
    public class Project: IComparable, IExternalPermissionElement, IRalrovoSerializable
    {
        protected static RALROVO.Core.License.AutoLicenceCheck m_LicenceCheck= new RALROVO.Core.License.AutoLicenceCheck();
        #region Fields

        private Guid m_Id;

        private string m_Name;

        private string m_Domain;

        private Location m_Location;

        private TimeZoneHelper m_TimeZoneHelper;

        private Dictionary<string, string> m_Metadata;

        // Last change of project data, not stats changes
        private DateTime m_LastChange;
        // Suggested period of time how old last load can be so gui clients can reload it
        // One reason it's saved for project is it can be edited by user
        private TimeSpan m_SuggestedEvalPeriod;

        /// <summary>
        /// Only some setters take the lock: status, data status, dp count and run command are
        /// written without it, while runtime stats, load times and properties status are written
        /// under it.
        /// </summary>
        private ProjectStatRecord m_Stats_ReqSimpleSyncLock;
        /// <summary>
        /// One static lock shared by every Project instance guards all stats records, so a stats
        /// update on one project briefly blocks readers of every other project.
        /// </summary>
        private static readonly object m_SimpleSyncLock= new object();

        // Link to project's DP collection:
        // When project's stats are changed, project is deserialized from project zip file on disk and the correct stats 
        // will significantly increase loading times.
        // When project DPs are changed (which is the only reason to re-read the zip file at project stats load), currently loaded
        // DP collection will be invalidated  so we don't need to get on project's stats.
        private DataPointsCollection m_DataPointsCollection;
        #endregion Fields

        #region Constants


        public const string ModuleDataIntroduction_SerializationParameters = "moduleDataIntroduction";

        public const string DataPointsItemId = "data";

        #endregion  Constants

        #region Properties

        public Guid Id {
            get { return m_Id; }
            set { m_Id = value;  } 
        }

        public string Name {
            get { return m_Name; }
            set { m_Name = value; } 
        }

        public string Domain
        {
            // An unset domain reads as the default domain, but WriteTo writes the raw field, so a
            // project with no domain keeps writing a null domain rather than the default.
            get { return m_Domain ?? DomainEntityKey.DefaultDomain; }
            set { m_Domain = value; }
        }

        public Location Location {
            get { return m_Location; }
            set { m_Location = value; } 
        }

        /// <summary>
        /// This corresponds to last change of data. It does not count changes of stats.
        /// </summary>
        public DateTime LastChange {
            get { return m_LastChange; }
            set { m_LastChange = value; } 
        }

        // FES design: How old last load can be so gui clients can reload it
        // One reason it's saved for project is it can be edited by user
        public TimeSpan SuggestedEvalPeriod
        {
            get { return m_SuggestedEvalPeriod; }
            set { m_SuggestedEvalPeriod = value; } 
        }

        public TimeZoneHelper TimeZoneHelper
        {
            get
            {
                return m_TimeZoneHelper;
            }
        }

        public Dictionary<string, string> Metadata
        {
            get { return m_Metadata; }
            set { m_Metadata = value; }
        }

        /// <summary>
        /// The lookup delegate is ignored; the domain always comes from the Domain property,
        /// whatever the caller passes.
        /// </summary>
        public string GetDomain(Func<Guid, string> getDomainByRootId)
        {
            return this.Domain;
        }

        public ProjectStatRecord Stats {
            // The lock only guards fetching the record reference; callers then read its members
            // without holding the lock.
            get { lock(m_SimpleSyncLock) return m_Stats_ReqSimpleSyncLock;  }
        }

        public void SetStatus(ProjectStatus status) {
            m_Stats_ReqSimpleSyncLock.Status= status;
        }

        public void SetDataStatus(ProjectDataStatus dataStatus) {
            m_Stats_ReqSimpleSyncLock.DataStatus= dataStatus;
        }

        internal void SetDpCount(int dpCount) {
            m_Stats_ReqSimpleSyncLock.DpCount= dpCount;
        }

        public void SetRunCommand(RunCommand runCommand) {
            m_Stats_ReqSimpleSyncLock.RunCommand= runCommand;
        }

        public void SetRuntimeStatus(DynamicProjectStats dynamicStats) {
            lock(m_SimpleSyncLock) {
                m_Stats_ReqSimpleSyncLock.DynamicStats= dynamicStats;
            }
        }

        public void SetDataLoadedAt(DateTime dataLoadedAt) {
            lock(m_SimpleSyncLock) {
                m_Stats_ReqSimpleSyncLock.DataLoadedAt= dataLoadedAt;
            }
        }

        public void SetPropertiesLoadedAt(DateTime propertiesLoadedAt, PropertiesStatus propertiesStatus) {
            lock(m_SimpleSyncLock) {
                m_Stats_ReqSimpleSyncLock.PropertiesLoadedAt = propertiesLoadedAt;
                m_Stats_ReqSimpleSyncLock.PropertiesStatus= propertiesStatus;
            }
        }

        /// <summary>
        /// Do not read or modify the returned object implementation before calling 
        /// initialization method (and check its status)
        /// </summary>
        public DataPointsCollection DataPointsCollection {
            get { return m_DataPointsCollection; }
        }

        public ProjectDataStatus DataStatus {
            get { return this.Stats.DataStatus; }
        }
        #endregion Properties

        #region Construction

        /// <summary>
        /// Empty constructor needed for serialization.
        /// Default time zone is "Central European Time" (Europe/Berlin)
        /// </summary>
        public Project():this(name: null, id: Guid.Empty) {
        }

        /// <summary>
        /// Create project with default timeZone Europe/Berlin
        /// </summary>
        /// <param name="name">project name</param>
        /// <param name="id">project guid</param>
        public Project(string name, Guid id): this(name, id, "Europe/Berlin") {
            this.m_Name = name;
            this.m_SuggestedEvalPeriod = TimeSpan.Zero;
            this.Id = id;

            // Passing null installs a fresh empty collection and marks the data as not loaded yet,
            // stamping the load time with the current UTC time.
            this.SetDataPointCollection(null, ProjectDataStatus.NotLoadedYet);
        }

        /// <summary>
        /// Create project with defined timeZone Id
        /// </summary>
        /// <param name="name">project name</param>
        /// <param name="id">project guid</param>
        /// <param name="timeZoneId">timeZoneId</param>
        public Project(string name, Guid id, string timeZoneId) {
            this.m_Name= name;
            this.m_SuggestedEvalPeriod= TimeSpan.Zero;
            this.Id= id;
            // Every construction path creates a time zone helper, so the time conversion methods
            // and WriteTo can use it without a null check.
            this.m_TimeZoneHelper = new TimeZoneHelper(timeZoneId);
            this.SetDataPointCollection(null, ProjectDataStatus.NotLoadedYet);
        }

        #endregion Construction

        #region Methods
        public DateTime GetProjectLocalTimeFromUtcTime(DateTime utcTime) {
            return this.m_TimeZoneHelper.GetLocalTimeFromUtcTime(utcTime);
        }

        public DateTime GetUtcTimeFromProjectLocalTime(DateTime localTime) {
            return this.m_TimeZoneHelper.GetUtcTimeFromLocalTime(localTime);
        }

        public void SetDataPointCollection(DataPointsCollection dataPoints, ProjectDataStatus dataStatus, DiagProject diagProject = null) {
            // Status and load time are stamped before the null check, so an empty collection still
            // records when it was set.
            this.SetDataStatus(dataStatus);
            this.SetDataLoadedAt(DateTime.UtcNow);
            if(dataPoints == null) {
                m_DataPointsCollection= new DataPointsCollection();
                return;
            }
            this.m_DataPointsCollection= dataPoints;
            // Initialize receives this project, which ties the collection to its owner; a null
            // argument skips it and leaves an empty, uninitialized collection.
            this.m_DataPointsCollection.Initialize(this);
        }
        #endregion Methods

        #region Overridden members of object

        /// <summary>
        /// Something like "Project name [id]" 
        /// </summary>
        /// <returns>Something like "Project name [id]" </returns>
        public override string ToString() {
            return String.Format("{0} [{1}]",m_Name,m_Id);
        }

        #endregion Overridden members of object

        #region Implementation of IComparable

        /// <summary>
        /// Any non-Project, including null, sorts before this project by returning 1.
        /// </summary>
        public int CompareTo(object obj) {
            Project p= obj as Project;
            if(p == null) {
                return 1;
            }

            return m_Id.CompareTo(p.m_Id);
        }
        /// <summary>
        /// Builds a separate project for editing: location and metadata are copied into new objects
        /// and the time zone helper is rebuilt from its id, so edits on the clone do not reach this
        /// instance.
        /// </summary>
        public Project CloneForModification(DataPointsCollection newData, bool includeStats) {
            Project p = new Project(m_Name, m_Id);
            p.m_SuggestedEvalPeriod = this.m_SuggestedEvalPeriod;
            p.m_LastChange = m_LastChange;
            if(m_Location != null) {
                p.m_Location= m_Location.Clone();
            }
            p.m_TimeZoneHelper = new TimeZoneHelper(this.m_TimeZoneHelper.TimeZoneId);
            // The clone always starts as not loaded yet, whatever status this project has; when
            // includeStats is true, the copy below replaces that status with this project's.
            p.SetDataPointCollection(newData, ProjectDataStatus.NotLoadedYet);
            if(includeStats) {
                // Copying the stats makes both projects share one stats record, so later stat
                // changes through either instance show in both.
                CopyRuntimeState(this, p);
            }
            p.m_Metadata = this.m_Metadata == null? null : this.m_Metadata.ToDictionary(k => k.Key, v => v.Value);
            return p;
        }

        public static void CopyRuntimeState(Project oldProjectInstance, Project newProjectInstance) {
            lock(Project.m_SimpleSyncLock) {
                // So that this function is thread safe
                RunCommand rc= newProjectInstance.m_Stats_ReqSimpleSyncLock.RunCommand;
                newProjectInstance.m_Stats_ReqSimpleSyncLock= oldProjectInstance.m_Stats_ReqSimpleSyncLock;
                newProjectInstance.m_Stats_ReqSimpleSyncLock.RunCommand= rc;
            }
        }
        #endregion

        #region Implementation of IRalrovoSerializable

        public Guid TypeId {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public string DefaultName {
            get { return "project"; }
        }

        public void ReadFrom(IReader reader) {
            this.Id= reader.ReadValueAsAttribute("http://dev.vendor.example/scada/projects", "id", Guid.Empty);
            this.m_Name= reader.ReadValueAsAttribute("http://dev.vendor.example/scada/projects", "name", String.Empty).InternSafe();
            this.m_Domain= reader.ReadValueAsAttribute("http://dev.vendor.example/scada/projects", "domain", (string) null).InternSafe();
            this.m_SuggestedEvalPeriod= reader.ReadValueAsAttribute("http://dev.vendor.example/scada/projects", "evalPeriod", TimeSpan.Zero);
            // A missing time zone falls back to the Berlin zone, the same default the constructors
            // use.
            m_TimeZoneHelper = TimeZoneHelper.ReadFrom("http://dev.vendor.example/scada/projects", reader, "Europe/Berlin");
            m_Location = reader.ReadObject<Location>("http://dev.vendor.example/scada/projects", "loc");
            var metaData = reader.ReadListOfObjects<ProjectMetadataItem>("http://dev.vendor.example/scada/projects", "metadata");

            // Metadata always ends up non-null after reading, even when the stream holds none.
            this.m_Metadata = new Dictionary<string, string>(metaData?.Count ?? 0);
            if(metaData != null) {
                var keys= new HashSet<string>();
                foreach(ProjectMetadataItem pmi in metaData) {
                    // Blank keys are dropped, and when a key repeats only its first value is kept,
                    // so a bad entry cannot make Dictionary.Add throw.
                    if(!string.IsNullOrWhiteSpace(pmi.Key) && keys.Add(pmi.Key)) {
                        this.m_Metadata.Add(pmi.Key, pmi.Value);
                    }
                }
            }

            // The check runs after all fields are read, so a failed read leaves this instance
            // partly filled before the exception.
            if(this.m_Id == Guid.Empty) {
                throw new ArgumentException("Project.ReadFrom(): invalid project's id.");
            }
        }

        public void WriteTo(IWriter writer) {
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects", "id", this.m_Id);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects", "name", this.m_Name);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects", "domain", this.m_Domain);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects", "evalPeriod", this.m_SuggestedEvalPeriod, TimeSpan.Zero);
            
            SerializationParameters serializationParameters = writer.SerializationParameters;
            Dictionary<Guid, List<IRalrovoSerializable>> moduleDataIntroduction = null;

            // When serializing for view gui client's modules (dp grid extra column definitions) have to be serialized.
            // Serialization parameters object has to include that data.
            if(serializationParameters != null) {
                // Module data is written only when the caller put a dictionary under this key that
                // holds an entry for this project's id; otherwise the "mdi" list is left out.
                moduleDataIntroduction = serializationParameters.GetData<Dictionary<Guid, List<IRalrovoSerializable>>>(Project.ModuleDataIntroduction_SerializationParameters, null);
                List<IRalrovoSerializable> modulesData = null;

                if(moduleDataIntroduction != null && moduleDataIntroduction.TryGetValue(this.m_Id, out modulesData)) {
                    writer.WriteListOfAbstractObjects("http://dev.vendor.example/scada/projects", "mdi", "mi", modulesData);
                }
            }
            m_TimeZoneHelper.WriteTo("http://dev.vendor.example/scada/projects", writer);
            if(m_Location != null) {
                writer.WriteObject("http://dev.vendor.example/scada/projects", "loc", m_Location);
            }
            // Empty or null metadata writes nothing, and ReadFrom turns that back into an empty
            // dictionary.
            if(m_Metadata?.Count > 0) {
                var metaData = this.m_Metadata.Select(o => new ProjectMetadataItem { Key= o.Key, Value= o.Value });
                writer.WriteListOfObjects("http://dev.vendor.example/scada/projects", "metadata", metaData);
            }
        }

        #endregion Implementation of IRalrovoSerializable
    }
}
