/*
 * A project is an identified, named unit with a time zone, an optional location, a suggested
 * evaluation period, a data point collection with its load status, and a statistics record.
 * Reading the statistics, runtime updates and copies all take one static lock shared by every
 * instance. CloneForModification builds a fresh instance around new data, and CopyRuntimeState
 * carries the statistics across. Serialization covers id, name, evaluation period, time zone and
 * location, plus a per-project module data list taken from the writer's serialization parameters.
 * Domain, data points and statistics are not written.
 */
namespace RALROVO.SCADA.Shared.Data
{
    using RALROVO.Core.Access.Authentication;
    using RALROVO.Core.Collections.Groups;
    using RALROVO.Core.LocationBasedServices;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Core.Utility;
    using RALROVO.SCADA.Shared.RemoteAccess;
    using System;
    using System.Collections.Generic;

    [SerializationGuid("82592A33-85A0-4ba6-9CC4-5389D5415E27")]
    public class Project : IComparable, IExternalPermissionElement, IRalrovoSerializable
    {
        private static readonly object m_SimpleSyncLock = new object();
        private Guid m_Id;
        private string m_Name;
        private string m_Domain;
        private Location m_Location;
        private TimeZoneHelper m_TimeZoneHelper;
        private TimeSpan m_SuggestedEvalPeriod;
        private ProjectStatRecord m_Stats_ReqSimpleSyncLock;
        private DataPointsCollection m_DataPointsCollection;
        private ProjectDataStatus m_DataStatus;

        // Serialized within plugin state to kernel state container.
        public const string ModuleDataIntroduction_SerializationParameters = "moduleDataIntroduction";

        // Do not change !
        public const string DataPointsItemId = "data";

        public Guid Id { get => m_Id; set => m_Id = value; }
        public string Name { get => m_Name; set => m_Name = value; }
        public string Domain { get => m_Domain; set => m_Domain = value; }
        public Location Location { get => m_Location; set => m_Location = value; }
        public TimeSpan SuggestedEvalPeriod { get => m_SuggestedEvalPeriod; set => m_SuggestedEvalPeriod = value; }
        public TimeZoneHelper TimeZoneHelper { get => m_TimeZoneHelper; }

        public string GetDomain()
        {
            return m_Domain;
        }

        public ProjectStatRecord Stats
        {
            get
            {
                lock (m_SimpleSyncLock)
                {
                    return m_Stats_ReqSimpleSyncLock;
                }             
            }
        }

        public void SetStatus(ProjectStatus status)
        {
            m_Stats_ReqSimpleSyncLock.Status = status;
        }

        internal void SetDpCount(int dpCount)
        {
            m_Stats_ReqSimpleSyncLock.DpCount = dpCount;
        }

        public void SetRuntimeStatus(DynamicProjectStats dynamicStats)
        {
            lock (m_SimpleSyncLock)
            {
                m_Stats_ReqSimpleSyncLock.DynamicStats = dynamicStats;
            }          
        }

        public DataPointsCollection DataPointsCollection
        {
            get { return m_DataPointsCollection; }
        }

        /// <summary>
        /// Vraci stav datovych bodu v pameti pro tento projekt.
        /// </summary>
        public ProjectDataStatus DataStatus
        {
            get { return m_DataStatus; }
        }

        public Project() : this(null, Guid.Empty)
        {
        }

        /// <summary>
        /// Chains to the three-argument constructor with the default zone id 'Europe/Berlin'. That
        /// constructor already sets every field assigned here, so the instance starts with an empty
        /// data point collection and status NotLoadedYet.
        /// </summary>
        public Project(string name, Guid id) : this(name, id, "Europe/Berlin")
        {
            m_Name = name;
            m_SuggestedEvalPeriod = TimeSpan.Zero;
            Id = id;
            SetDataPointCollection(null, ProjectDataStatus.NotLoadedYet);
        }

        public Project(string name, Guid id, string timeZoneId)
        {
            m_Name = name;
            m_SuggestedEvalPeriod = TimeSpan.Zero;
            Id = id;
            // The conversion methods, CloneForModification and WriteTo all use this helper without
            // a null check.
            m_TimeZoneHelper = new TimeZoneHelper(timeZoneId);
            SetDataPointCollection(null, ProjectDataStatus.NotLoadedYet);
        }

        public DateTime GetProjectLocalTimeFromUtcTime(DateTime utcTime)
        {
            return m_TimeZoneHelper.GetLocalTimeFromUtcTime(utcTime);
        }

        public DateTime GetUtcTimeFromProjectLocalTime(DateTime localTime)
        {
            return m_TimeZoneHelper.GetUtcTimeFromLocalTime(localTime);
        }

        /// <summary>
        /// A null collection is replaced by a new empty one that is not bound to this project. A
        /// given collection is bound through Initialize(this). The status is stored in either case.
        /// </summary>
        public void SetDataPointCollection(DataPointsCollection dataPoints, ProjectDataStatus status, Diagnostics.DiagProject diagProject = null)
        {
            m_DataStatus = status;

            if (dataPoints == null)
            {
                m_DataPointsCollection = new DataPointsCollection();
                return;
            }

            m_DataPointsCollection = dataPoints;
            m_DataPointsCollection.Initialize(this);
        }       

        public override string ToString()
        {
            return string.Format("{0} [{1}]", m_Name, m_Id);
        }

        public int CompareTo(object obj)
        {
            // Projects are ordered by Id alone. Anything that is not a Project, null included,
            // gives 1, so the project sorts after it.
            Project rhs = obj as Project;
            if (rhs != null)
            {
                return m_Id.CompareTo(rhs.m_Id);
            }

            return 1;
        }

        /// <summary>
        /// Vraci uvolnenou instanci nove s nahrazenymi daty a se spocitanymi informacemi.
        /// Pouziva se pri opocitani o zupdtovane datove body.
        /// </summary>
        public Project CloneForModification(DataPointsCollection newData, bool includeStats)
        {
            // The clone always starts with status NotLoadedYet, whatever the source status is. The
            // domain is copied.
            var sb = new Project(m_Name, m_Id);
            sb.m_Domain = m_Domain;

            sb.m_SuggestedEvalPeriod = m_SuggestedEvalPeriod;
            // The clone gets its own Location from Clone when the source has one, and keeps null
            // otherwise.
            if (m_Location != null)
            {
                sb.m_Location = m_Location.Clone();
            }
            
            // A new helper is built from the source's zone id instead of sharing the source's
            // instance.
            sb.m_TimeZoneHelper = new TimeZoneHelper(m_TimeZoneHelper.TimeZoneId);
            // newData is bound to the clone through Initialize, not to this project. A null
            // newData gives the clone an empty collection.
            sb.SetDataPointCollection(newData, ProjectDataStatus.NotLoadedYet);
            if (includeStats)
            {
                // Without includeStats, the clone keeps the statistics record it got from its
                // constructor.
                CopyRuntimeState(this, sb);
            }
            return sb;
        }

        public static void CopyRuntimeState(Project oldProjectInstance, Project newProjectInstance)
        {
            lock (m_SimpleSyncLock)
            {
                newProjectInstance.m_Stats_ReqSimpleSyncLock = oldProjectInstance.m_Stats_ReqSimpleSyncLock;
            }           
        }

        #region IRalrovoSerializable Members

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(base.GetType());
            }
        }

        public string DefaultName
        {
            get
            {
                return "project";
            }
        }

        public void ReadFrom(IReader reader)
        {
            //projects
            Id = reader.ReadValueAsAttribute<Guid>("http://dev.jalmedor.eu/scada/projects", "id");
            // A missing name reads as an empty string, and a missing time zone falls back to the
            // same default zone id the constructors use.
            m_Name = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/scada/projects", "name", string.Empty));
            m_SuggestedEvalPeriod = reader.ReadValueAsAttribute<TimeSpan>("http://dev.jalmedor.eu/scada/projects", "evalPeriod");
            m_TimeZoneHelper = TimeZoneHelper.ReadFrom("http://dev.jalmedor.eu/scada/projects", reader, "Europe/Berlin");
            m_Location = reader.ReadObject<Location>("http://dev.jalmedor.eu/scada/projects", "loc");
            // The id is checked only after every field has been read. An empty id throws
            // ArgumentException, with the instance already partly overwritten.
            if (m_Id == Guid.Empty)
            {
                throw new ArgumentException("Project.ReadFrom(): invalid project's id.");
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/projects", "id", m_Id);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/projects", "name", m_Name);
            // TimeSpan.Zero is passed as the default value for the evaluation period, the same
            // value the constructors start with.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/projects", "evalPeriod", m_SuggestedEvalPeriod, TimeSpan.Zero);

            //moduleData
            SerializationParameters serParams = writer.SerializationParameters;

            Dictionary<Guid, List<IRalrovoSerializable>> moduleDataIntroduction = null;
            if (serParams != null)
            {
                // The parameters may carry a dictionary keyed by project id. Only this project's
                // list is written, as 'mdi' with one 'mi' per entry. Nothing is written when the
                // dictionary or this project's entry is absent, and ReadFrom does not read the
                // list back.
                moduleDataIntroduction = serParams.GetData(ModuleDataIntroduction_SerializationParameters, (Dictionary<Guid, List<IRalrovoSerializable>>)null);

                List<IRalrovoSerializable> forProject;
                if (moduleDataIntroduction != null && moduleDataIntroduction.TryGetValue(m_Id, out forProject))
                {
                    writer.WriteListOfAbstractObjects("http://dev.jalmedor.eu/scada/projects", "mdi", "mi", forProject);
                }
            }

            // The time zone is written after the module data and before the optional location.
            m_TimeZoneHelper.WriteTo("http://dev.jalmedor.eu/scada/projects", writer);
            if (m_Location != null)
            {
                writer.WriteObject("http://dev.jalmedor.eu/scada/projects", "loc", m_Location);
            }
        }

        #endregion
    }
}
