using System;
using System.Collections.Generic;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Server.Data
{
    /// <summary>
    /// The runtime state of the loaded projects by project id. The kernel project data lock guards
    /// the set; acquireLock also takes the set's own lock, for callers that may race with it.
    /// </summary>
    internal class ActiveProjects
    {
        private readonly Dictionary<Guid, ActiveProjectInfo> m_Projects = new Dictionary<Guid, ActiveProjectInfo>();

        public void Add(Project project)
        {
            lock (m_Projects)
                m_Projects[project.Id] = new ActiveProjectInfo(project);
        }

        public void Remove(Guid projectId)
        {
            lock (m_Projects)
                m_Projects.Remove(projectId);
        }

        /// <summary>
        /// Null for a project that is not loaded.
        /// </summary>
        public ActiveProjectInfo Get(Guid projectId, bool acquireLock)
        {
            ActiveProjectInfo info;
            if (!acquireLock)
                return m_Projects.TryGetValue(projectId, out info) ? info : null;
            lock (m_Projects)
                return m_Projects.TryGetValue(projectId, out info) ? info : null;
        }
    }
}
