/*
 * Holds projects keyed by id, plus a list of tagged project groups whose items point at those same
 * project instances, and stamps a fresh data version string after most changes so holders of a
 * copy can tell the content moved on. Adding, merging, replacing, removing and cropping keep the
 * dictionary and the groups in step. Because groups hold project objects, replacing a project also
 * rewrites the group items that refer to it. Reading restores the stored version rather than
 * making a new one, and writing filters projects and groups through a rights table and an
 * omit-groups flag taken from the writer's serialization parameters.
 */
#pragma warning disable 1591

namespace RALROVO.SCADA.Shared.Data
{
    using RALROVO.Core.Access.Control;
    using RALROVO.Core.Collections.Groups;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.SCADA.Shared.Kernel.Rights;
    using RALROVO.SCADA.Shared.RemoteAccess;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    // ReSharper disable RedundantDefaultMemberInitializer

    [Serializable]
    [SerializationGuidAttribute("B13D9D0E-B85C-4c94-8A06-048737839369")]
    public class ProjectCollection: IRalrovoSerializable, IDataVersion {
        /// <summary>
        /// Keyed by Project.Id, so a second project with the same id makes Dictionary.Add throw in
        /// AddProject, AddRange and Merge.
        /// </summary>
        private Dictionary<Guid, Project> m_Projects= new Dictionary<Guid, Project>();
        private List<TaggableGroup<TaggableProjectItem>> m_ProjectGroups = new List<TaggableGroup<TaggableProjectItem>>();

        /// <summary>
        /// Key under which WriteTo looks up a GenericEffectiveRightsTable in the writer's
        /// serialization parameters to decide what gets written.
        /// </summary>
        public const string ProjRights_SerializationParameters = "projRights";
        /// <summary>
        /// Key for a bool in the serialization parameters; when it is true, WriteTo leaves the
        /// projectGroups list out entirely.
        /// </summary>
        public const string OmitProjectGroups_SerializationParameters = "omitProjectGroups";

        /// <summary>
        /// XML namespace used for deserialization.
        /// </summary>
        public const string ProjectsFileXmlNamespace = "http://dev.vendor.example/scada/projects";

        /// <summary>
        /// The version is the current UTC tick count as a decimal string, so two updates closer
        /// together than the clock's resolution produce the same value.
        /// </summary>
        private void UpdateDataVersion() {
            m_DataVersion = System.DateTime.UtcNow.Ticks.ToString();
        }

        /// <summary>
        /// A live view over the dictionary values, so enumerating it while the collection is being
        /// changed throws.
        /// </summary>
        public IEnumerable<Project> Projects {
            get {
                return this.m_Projects.Values;
            }
        }

        /// <summary>
        /// Returns the backing list itself, so changes made through it skip UpdateDataVersion.
        /// </summary>
        public List<TaggableGroup<TaggableProjectItem>> ProjectGroups {
            get {
                return this.m_ProjectGroups;
            }
        }

        string m_DataVersion;
        /// <summary>
        /// ReadFrom overwrites this with the stored value, which may be an empty string when the
        /// attribute is absent.
        /// </summary>
        public string DataVersion {
            get {
                return m_DataVersion;
            }
            set {
                m_DataVersion = value;
            }
        }

        public int Count {
            get { return m_Projects.Count; }
        }

        /// <summary>
        /// Unknown ids give null rather than throwing.
        /// </summary>
        public Project this[Guid id] {
            get {
                Project p;
                if(m_Projects.TryGetValue(id, out p)) {
                    return p;
                }

                return null;
            }
        }

        #region Construction
        
        public ProjectCollection() {
        }
        #endregion Construction

        #region Collection methods

        public void AddProject(Project project) {
            this.m_Projects.Add(project.Id, project);
            UpdateDataVersion();
        }

        public void AddProjectGroup(TaggableGroup<TaggableProjectItem> group) {
            this.m_ProjectGroups.Add(group);
            UpdateDataVersion();
        }

        /// <summary>
        /// Does not touch the data version; Merge updates it once after both ranges are added. A
        /// duplicate id throws partway through, and the projects added before it stay in place.
        /// </summary>
        internal void AddRange(IEnumerable<Project> projects) {
            if(projects != null) {
                foreach(Project p in projects) {
                    this.m_Projects.Add(p.Id, p);
                }
            }
        }

        internal void AddProjectGroupRange(IEnumerable<TaggableGroup<TaggableProjectItem>> groups) {
            if(groups != null) {
                foreach(var g in groups) {
                    this.m_ProjectGroups.Add(g);
                }
            }
        }

        /// <summary>
        /// A null argument is ignored. The other collection's project and group objects are added
        /// by reference, so both collections share them afterwards.
        /// </summary>
        public void Merge(ProjectCollection otherColl) {
            if(otherColl != null) {
                this.AddRange(otherColl.Projects);
                this.AddProjectGroupRange(otherColl.ProjectGroups);
                UpdateDataVersion();
            }
        }

        /// <summary>
        /// Replace project and all its references in project groups with the new version 
        /// or rewrite all project groups if not null
        /// </summary>
        /// <param name="project">new version of project</param>
        /// <param name="projectGroupsToReplaceOrNullToKeepOldGroups">project groups to replace all occurences in groups with or
        /// null to retain the original groups</param>
        public void ReplaceProject_ReqWriteDataLock(Project project, IList<TaggableGroup<TaggableProjectItem>> projectGroupsToReplaceOrNullToKeepOldGroups) {
            // An id that is not already present is silently ignored, and the data version is left
            // unchanged.
            if(m_Projects.ContainsKey(project.Id)) {
                this.m_Projects[project.Id] = project;

                // Replace project references in string project group collections
                if(projectGroupsToReplaceOrNullToKeepOldGroups == null) {
                    // With no replacement groups, every group item whose project has this id is
                    // repointed to the new instance, so groups do not keep the stale object.
                    for(int i = 0; i < m_ProjectGroups.Count; i++) {
                        m_ProjectGroups[i].ForEach(elem => { if(elem.Project.Id == project.Id) { elem.Project = project; } });
                    }
                }
                else {
                    // Otherwise every group reference to the project is removed first, and groups
                    // left empty are dropped. The supplied groups are then appended, and groups
                    // for other projects are left alone. RemoveProjecGroups also bumps the
                    // version, so it changes twice here.
                    RemoveProjecGroups(project.Id);
                    ProjectGroups.AddRange(projectGroupsToReplaceOrNullToKeepOldGroups);
                }

                UpdateDataVersion();
            }
        }

        /// <summary>
        /// Remove the project (but keep in mind its stats when? not handled)
        /// </summary>
        /// <param name="projectId">project id to remove</param>
        public void RemoveProjec(Guid projectId) {
            // Only the dictionary entry goes; group items pointing at this project remain until
            // RemoveProjecGroups runs. An unknown id is a no-op, but the version still changes.
            m_Projects.Remove(projectId);
            UpdateDataVersion();
        }


        /// <summary>
        /// Remove all occurrences of given project in project groups
        /// </summary>
        /// <param name="projectId">project id by which to remove associated project group references</param>
        public void RemoveProjecGroups(Guid projectId) {
            // The index steps back after RemoveAt so the group shifted into slot i is checked too.
            // For example, with [A,B,C] where A empties, A is removed, i returns to 0, and B is
            // tested next.
            for(int i = 0; i < m_ProjectGroups.Count; i++) {
                m_ProjectGroups[i].RemoveElementFromGroupAndSubgroups(item => item.Project.Id == projectId);
                if(!m_ProjectGroups[i].SimpleElements.Any()) {
                    m_ProjectGroups.RemoveAt(i);
                    i--;
                }
            }
            UpdateDataVersion();
        }

        /// <summary>
        /// Normal gui clients have to be downloaded the whole project collection since they use cache for repeated loads.
        /// Metro client can load projects separately however subscriptions are per project collection. That may be cleaned but it requires
        /// too much changes and its fine now. (Moreover, it loads its own data structure).
        /// </summary>
        /// <param name="projectId">project id</param>
        public void CropToProject(Guid projectId) {
            // Keeps only the given project. If it is not found, both the projects and the groups
            // end up empty.
            var p = default(Project);
            var projectFound= m_Projects.TryGetValue(projectId, out p);
            m_Projects.Clear();
            if(projectFound) {
                m_Projects.Add(projectId, p);
            }
            var projectGroups = new List<TaggableGroup<TaggableProjectItem>>();
            if(projectFound) {
                // Each group that lists the project among its SimpleElements is rebuilt as a new
                // group with the same name and tags, holding one fresh item for that project. Its
                // other members are not carried over.
                for(int i = 0; i < m_ProjectGroups.Count; i++) {
                    if(m_ProjectGroups[i].SimpleElements.FirstOrDefault(t => t.Project.Id == projectId) != null) {
                        var tg = new TaggableGroup<TaggableProjectItem>(m_ProjectGroups[i].Name);
                        tg.Add(new TaggableProjectItem(p));
                        tg.Tags = m_ProjectGroups[i].Tags;
                        projectGroups.Add(tg);
                    }
                }
            }

            // The list is cleared and refilled rather than replaced, so the object returned by
            // ProjectGroups stays the same.
            this.m_ProjectGroups.Clear();
            this.m_ProjectGroups.AddRange(projectGroups);
            UpdateDataVersion();
        }
        #endregion Collection methods

        #region IRalrovoSerializable

        public string DefaultName {
            get {
                return "projectCollection";
            }
        }

        public void ReadFrom(IReader reader)
        {
            // Both containers are rebuilt from the reader, and duplicate project ids throw from
            // AddRange.
            var projects = reader.ReadListOfObjects<Project>(ProjectCollection.ProjectsFileXmlNamespace, "projects", "project");
            m_Projects = new Dictionary<Guid, Project>();
            this.AddRange(projects);
            m_ProjectGroups = new List<TaggableGroup<TaggableProjectItem>>(reader.ReadListOfObjects<TaggableGroup<TaggableProjectItem>>(ProjectCollection.ProjectsFileXmlNamespace, "projectGroups", "group"));

            m_DataVersion= reader.ReadValueAsAttribute(ProjectCollection.ProjectsFileXmlNamespace, "dataVersion", string.Empty);
        }

        public Guid TypeId {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void WriteTo(IWriter writer) {
            // Without serialization parameters, no rights table is passed to the filter and groups
            // are not omitted.
            GenericEffectiveRightsTable projRights= null;
            bool omitProjectGroups= false;

            SerializationParameters serializationParameters= writer.SerializationParameters;
            if(serializationParameters != null) {
                projRights = serializationParameters.GetData<GenericEffectiveRightsTable>(ProjectCollection.ProjRights_SerializationParameters, null);
                omitProjectGroups= serializationParameters.GetData(ProjectCollection.OmitProjectGroups_SerializationParameters, false);
            }

            IEnumerable<Project> projDataToWrite= null;
            IEnumerable<TaggableGroup<TaggableProjectItem>> projGroupDataToWrite= null;
            // FilterData decides which projects and groups are written. Either output may come
            // back null, and the matching list is then skipped below.
            TaggableItem.FilterData(projRights, m_Projects.Values, out projDataToWrite, m_ProjectGroups, out projGroupDataToWrite, ProjectPermissionItem.AllAvailablePermissionItemPrototypes);

            if(projDataToWrite != null) {
                writer.WriteListOfObjects("http://dev.vendor.example/scada/projects", "projects", "project", projDataToWrite);
            }
            if(!omitProjectGroups && projGroupDataToWrite != null) {
                writer.WriteListOfObjects("http://dev.vendor.example/scada/projects", "projectGroups", "group", projGroupDataToWrite);
            }
            // The version is written even when the lists were filtered or omitted.
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects", "dataVersion", m_DataVersion);
        }

        #endregion IRalrovoSerializable
    }
}

#pragma warning restore 1591
