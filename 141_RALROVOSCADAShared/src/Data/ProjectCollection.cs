/*
 * Holds projects keyed by id, a list of tagged project groups whose items point at Project
 * instances, and a string data version. ReplaceProject_ReqWriteDataLock, RemoveProjecGroups and
 * CropToProject change projects and groups together, so that group items keep pointing at current
 * instances. Merge combines two collections and keeps the numerically larger data version. WriteTo
 * filters projects and groups by a rights table taken from the writer's serialization parameters,
 * and it can skip groups entirely.
 */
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

    [SerializationGuid("B13D9D0E-B85C-4c94-8A06-048737839369")]
    public class ProjectCollection : IRalrovoSerializable, IDataVersion
    {
        private Dictionary<Guid, Project> m_Projects;
        private List<TaggableGroup<TaggableProjectItem>> m_ProjectGroups;
        public const string ProjRights_SerializationParameters = "projRights";
        public const string OmitProjectGroups_SerializationParameters = "omitProjectGroups";
        public const string ProjectsFileXmlNamespace = "http://dev.jalmedor.eu/scada/projects";
        /// <summary>
        /// Merge compares this value as a long, ReplaceProject_ReqWriteDataLock sets it to the
        /// current UTC ticks, and ReadFrom gives an empty string when it is absent.
        /// </summary>
        private string m_DataVersion;

        public ProjectCollection()
        {
            m_Projects = new Dictionary<Guid, Project>();
            m_ProjectGroups = new List<TaggableGroup<TaggableProjectItem>>();
        }

        public IEnumerable<Project> Projects
        {
            get
            {
                return m_Projects.Values;
            }
        }

        public List<TaggableGroup<TaggableProjectItem>> ProjectGroups
        {
            get
            {
                return m_ProjectGroups;
            }
        }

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

        public int Count
        {
            get { return m_Projects.Count; }
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public Project this[Guid id]
        {
            get
            {
                Project prj;
                if (m_Projects.TryGetValue(id, out prj))
                {
                    return prj;
                }

                return null;
            }
        }

        public void AddProject(Project project)
        {
            // Dictionary.Add throws when the id is already present; AddRange behaves the same way
            // for each item.
            m_Projects.Add(project.Id, project);
        }

        public void AddProjectGroup(TaggableGroup<TaggableProjectItem> group)
        {
            m_ProjectGroups.Add(group);
        }

        internal void AddRange(IEnumerable<Project> projects)
        {
            if (projects != null)
            {
                foreach (var prj in projects)
                {
                    m_Projects.Add(prj.Id, prj);
                }
            }
        }

        internal void AddProjectGroupRange(IEnumerable<TaggableGroup<TaggableProjectItem>> groups)
        {
            if (groups != null)
            {
                foreach (var grp in groups)
                {
                    m_ProjectGroups.Add(grp);
                }
            }
        }

        public void Merge(ProjectCollection otherColl)
        {
            if (otherColl != null)
            {
                // The other collection's projects are added by reference, so a shared id throws
                // from Add. Groups are appended without any duplicate check.
                AddRange(otherColl.Projects);
                AddProjectGroupRange(otherColl.ProjectGroups);

                long currentVersion;
                // A failed TryParse leaves 0, so an empty or non-numeric version counts as 0. With
                // current '100' and other 'abc' the current version stays; with current empty and
                // other '5' the version becomes '5'.
                long.TryParse(m_DataVersion, out currentVersion);
                long newVersion;
                long.TryParse(otherColl.DataVersion, out newVersion);

                if (newVersion > currentVersion)
                {
                    m_DataVersion = otherColl.DataVersion;
                }
            }
        }

        public void ReplaceProject_ReqWriteDataLock(Project project, IList<TaggableGroup<TaggableProjectItem>> projectGroupsToReplaceOrNullToKeepOldGroups)
        {
            // For an unknown id the call does nothing at all, and the version does not change.
            if (m_Projects.ContainsKey(project.Id))
            {
                m_Projects[project.Id] = project;

                if (projectGroupsToReplaceOrNullToKeepOldGroups == null)
                {
                    // With null groups, the existing group elements are repointed at the new
                    // instance so they do not keep the replaced one.
                    for (int i = 0; i < m_ProjectGroups.Count; i++)
                    {
                        m_ProjectGroups[i].ForEach(elem =>
                        {
                            if (elem.Project.Id == project.Id)
                            {
                                elem.Project = project;
                            }
                        });
                    }
                }
                else
                {
                    //replace complementary data
                    RemoveProjecGroups(project.Id);
                    // The project has just been removed from every group, which also drops any
                    // group left without simple elements; only then are the supplied groups
                    // appended.
                    ProjectGroups.AddRange(projectGroupsToReplaceOrNullToKeepOldGroups);
                }                

                // The new version is the current UTC tick count as a string, so Merge can compare
                // it as a number.
                this.DataVersion = DateTime.UtcNow.Ticks.ToString();
            }
        }

        public void RemoveProjec(Guid projectId)
        {
            // Only the dictionary entry is removed. Group items that refer to the project stay
            // until RemoveProjecGroups is called.
            m_Projects.Remove(projectId);
        }

        public void RemoveProjecGroups(Guid projectId)
        {
            for (int i = 0; i < m_ProjectGroups.Count; i++)
            {
                m_ProjectGroups[i].RemoveElementFromGroupAndSubgroups(item => item.Project.Id == projectId);
                // Any top-level group whose simple elements end up empty is removed, including a
                // group that was already empty before this call. The i-- keeps the loop from
                // skipping the group that moves into slot i.
                if (!m_ProjectGroups[i].SimpleElements.Any())
                {
                    m_ProjectGroups.RemoveAt(i);
                    i--;
                }
            }
        }

        public void CropToProject(Guid projectId)
        {
            Project prj;

            // When the id is unknown, the collection ends with no projects and no groups.
            bool exists = m_Projects.TryGetValue(projectId, out prj);

            m_Projects.Clear();

            if (exists)
            {
                m_Projects.Add(projectId, prj);
            }

            List<TaggableGroup<TaggableProjectItem>> emptyGroups = new List<TaggableGroup<TaggableProjectItem>>();
            //groups
            if (exists)
            {
                for (int i = 0; i < m_ProjectGroups.Count; i++)
                {
                    // Only top-level simple elements are checked. A matching group is rebuilt with
                    // the same name, its Tags taken from the old group and a single new item for
                    // the project, so other members and subgroups are dropped.
                    if (m_ProjectGroups[i].SimpleElements.FirstOrDefault(t => t.Project.Id == projectId) != null)
                    {
                        var newEmptyGroup = new TaggableGroup<TaggableProjectItem>(m_ProjectGroups[i].Name);
                        newEmptyGroup.Add(new TaggableProjectItem(prj));
                        newEmptyGroup.Tags = m_ProjectGroups[i].Tags;
                        emptyGroups.Add(newEmptyGroup);
                    }
                }
            }

            m_ProjectGroups.Clear();
            m_ProjectGroups.AddRange(emptyGroups);
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get
            {
                return "projectCollection";
            }
        }

        public void ReadFrom(IReader reader)
        {
            IList<Project> projects = reader.ReadListOfObjects<Project>(ProjectCollection.ProjectsFileXmlNamespace, "projects", "project");
            // Reading replaces both the projects and the groups rather than adding to them. A
            // project id repeated in the stored list makes AddRange throw.
            m_Projects = new Dictionary<Guid, Project>();
            AddRange(projects);

            m_ProjectGroups = new List<TaggableGroup<TaggableProjectItem>>(reader.ReadListOfObjects<TaggableGroup<TaggableProjectItem>>(ProjectCollection.ProjectsFileXmlNamespace, "projectGroups", "group"));

            m_DataVersion = reader.ReadValueAsAttribute<string>(ProjectCollection.ProjectsFileXmlNamespace, "dataVersion", string.Empty);
        }

        public System.Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(base.GetType());
            }
        }

        public void WriteTo(IWriter writer)
        {
            IEnumerable<Project> projects = m_Projects.Values;
            IEnumerable<TaggableGroup<TaggableProjectItem>> groups = m_ProjectGroups;

            SerializationParameters serParams = writer.SerializationParameters;
            GenericEffectiveRightsTable projRights = null;
            bool omit = false;
            if (serParams != null)
            {
                projRights = serParams.GetData(ProjectCollection.ProjRights_SerializationParameters, (GenericEffectiveRightsTable)null);
                omit = serParams.GetData(ProjectCollection.OmitProjectGroups_SerializationParameters, false);
            }
            // FilterData receives the rights table, which is null when the parameters carry none,
            // together with both sequences, and returns the projects and groups to write in their
            // place.
            TaggableItem.FilterData<TaggableProjectItem, Project>(projRights, projects, out projects, groups, out groups, ProjectPermissionItem.AllAvailablePermissionItemPrototypes);

            if (projects != null)
            {
                writer.WriteListOfObjects<Project>(ProjectsFileXmlNamespace, "projects", "project", projects);
            }

            // Groups are skipped when the omit flag is set, while the data version below is always
            // written.
            if (!omit && groups != null)
            {
                writer.WriteListOfObjects<TaggableGroup<TaggableProjectItem>>(ProjectsFileXmlNamespace, "projectGroups", "group", groups);
            }

            writer.WriteValueAsAttribute(ProjectCollection.ProjectsFileXmlNamespace, "dataVersion", m_DataVersion);
        }

        #endregion
    }
}
