using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Server.Data;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Server
{
    /// <summary>
    /// The runtime state of one loaded project: its status, its runtime while it runs, and per
    /// principal the data point rights table and the data cache of the data points that principal
    /// may see. The name suffixes tell which lock a member needs: the kernel project data lock
    /// (read or write) for the status and runtime, ProjectDependentFullLock for the tables.
    /// </summary>
    internal class ActiveProjectInfo
    {
        private readonly Dictionary<Guid, GenericEffectiveRightsTable> m_RightsTables_ReqProjectDependentFullLock = new Dictionary<Guid, GenericEffectiveRightsTable>();
        private readonly Dictionary<Guid, ProjectDataCache> m_DataCaches_ReqProjectDependentFullLock = new Dictionary<Guid, ProjectDataCache>();
        private ProjectDataCache m_DataCache_NO_CHECK_CREDENTIALS_ALL_DPS;
        private volatile ProjectStatus m_ProjectStatus;

        public ActiveProjectInfo(Project project)
        {
            ProjectId = project.Id;
            m_ProjectStatus = project.Stats.Status;
        }

        public Guid ProjectId { get; private set; }

        /// <summary>
        /// Guards the rights tables and data caches of the project.
        /// </summary>
        public readonly object ProjectDependentFullLock = new object();

        public ProjectRuntime ProjectRuntime_ReqProjectDataReaderWriterLock { get; set; }

        public ProjectStatus ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock
        {
            get { return m_ProjectStatus; }
        }

        /// <summary>
        /// Sets the status and hands it on to the project's stats, which the clients read.
        /// </summary>
        public void SetProjectStatus_UseSetPropertyForAssignment_ReqProjectDataWriteLock(ProjectStatus status, Project project)
        {
            m_ProjectStatus = status;
            project?.SetStatus(status);
        }

        /// <summary>
        /// Throws unless the status holds every flag of the expected one; Stopped (no flag) expects
        /// a stopped project.
        /// </summary>
        public void CheckProjectStatus_ReqProjectDataWriteLock(ProjectStatus expected)
        {
            var status = m_ProjectStatus;
            bool ok = expected == ProjectStatus.Stopped ? ProjectStatusChecker.IsStopped(status) : (status & expected) == expected;
            if (!ok)
                throw new InvalidOperationException(string.Format("Project '{0}' is in status '{1}', expected '{2}'.", ProjectId, status, expected));
        }

        /// <summary>
        /// Current values are saved only while the project runs.
        /// </summary>
        public bool CanSaveCurrentValues_ThreadSafe()
        {
            return ProjectStatusChecker.IsRunning(m_ProjectStatus);
        }

        public GenericEffectiveRightsTable GetRightsTable_ReqProjectDependentFullLock(ScadaConnectedPrincipalState principalState)
        {
            GenericEffectiveRightsTable table;
            return m_RightsTables_ReqProjectDependentFullLock.TryGetValue(principalState.Principal.Id, out table) ? table : null;
        }

        /// <summary>
        /// Keeps the principal's rights table and builds its data cache: the data points it
        /// grants the view of.
        /// </summary>
        public void SetRightsTable_ReqProjectDependentFullLock(ScadaConnectedPrincipalState principalState, DataPointsCollection dps, GenericEffectiveRightsTable table)
        {
            m_RightsTables_ReqProjectDependentFullLock[principalState.Principal.Id] = table;
            m_DataCaches_ReqProjectDependentFullLock[principalState.Principal.Id] = new ProjectDataCache(dps, table);
        }

        public ProjectDataCache GetDataCache(Guid principalId)
        {
            lock (ProjectDependentFullLock)
            {
                ProjectDataCache cache;
                return m_DataCaches_ReqProjectDependentFullLock.TryGetValue(principalId, out cache) ? cache : null;
            }
        }

        public ProjectDataCache GetDataCache_NO_CHECK_CREDENTIALS_ALL_DPS()
        {
            return m_DataCache_NO_CHECK_CREDENTIALS_ALL_DPS;
        }

        public void PrepareAvailableDataCache_NO_CHECK_CREDENTIALS_ALL_DPS_ReqProjectDependentFullLock(DataPointsCollection dps)
        {
            m_DataCache_NO_CHECK_CREDENTIALS_ALL_DPS = new ProjectDataCache(dps, null);
        }

        /// <summary>
        /// Drops every rights table and data cache, so they are computed again on the next call.
        /// </summary>
        public void InvalidateDpRightTables()
        {
            lock (ProjectDependentFullLock)
            {
                m_RightsTables_ReqProjectDependentFullLock.Clear();
                m_DataCaches_ReqProjectDependentFullLock.Clear();
                m_DataCache_NO_CHECK_CREDENTIALS_ALL_DPS = null;
            }
        }
    }
}
