/*
 * Keeps per-user change tokens for project rights, for data point rights per project and for chart
 * rights per project. A recount turns granted or denied flags into strings, hashes them, and then
 * merges the result under the shared write lock. A merge stamps a fresh token, the tick count of
 * the recount time, only where the new hash differs from the cached one. The Get methods return
 * tokens and times under a read lock. The Enforce methods stamp new tokens without touching the
 * hashes. A single instance is reached through GetInstance, and ServerEnvironment must be assigned
 * before any recount.
 */
using RALROVO.SCADA.Server.Kernel;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.History.Chart.Rights;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.Core.Access.Authentication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Security.Cryptography;

namespace RALROVO.SCADA.Server.Runtime
{
    /// <summary>
    /// Кэширует для основных операций RecountUserRightsChangesHash, GetUserProjectsRightsChangesHash и др
    /// хэши и времена вычисления по целым документам по пользователям
    /// В конце концов, пользователей может быть мало, а документ RT прав может быть большой. Так может получиться добавить нагрузку при сравнениях,
    /// поэтому и хранить хэши по документу в памяти справедливо.
    /// </summary>
    class UserRightsChangesCache
    {
        #region Internal classes
        /// <summary>
        /// ProjectDpRightsHash is compared only during merges. OutputProjectDpRightsHash is the
        /// token callers receive, and it changes only when the entry is replaced or bumped by
        /// EnforceChangeProjectDPRightsChangesHash.
        /// </summary>
        class UserProjectsDPRightsChangesCacheData
        {
            public string ProjectDpRightsHash;
            /// <summary>
            /// Формат нужно вызывать в вызывающей процедуре
            /// </summary>
            public string OutputProjectDpRightsHash;
            public DateTime ComputationTime;
        }

        /// <summary>
        /// Holds one user's project-level hash and token. ProjectDpRightsHashes is keyed by project
        /// id and holds only projects the user could view at the last full recount.
        /// </summary>
        class UserProjectsRightsChangesCacheData
        {
            public Guid UserRevisionHash;
            public string OutputPojectsRigtsHash;
            public string ProjectsRigtsHash;
            public Dictionary<Guid, UserProjectsDPRightsChangesCacheData> ProjectDpRightsHashes;
            public DateTime ComputationTime;
        }

        /// <summary>
        /// Chart counterpart of the data point entry: ChartsRigtsHash decides merges, and
        /// OutputChartsRigtsHash is what GetUserChartsRightsChangesHash hands out.
        /// </summary>
        class UserProjectChartRightsChangesCacheData
        {
            public string OutputChartsRigtsHash;
            public string ChartsRigtsHash;
            public DateTime ComputationTime;
        } 
        #endregion


        #region Private Fields
        /// <summary>
        /// This static lock guards both singleton creation and both instance dictionaries. Every
        /// method below enters it before touching cache state.
        /// </summary>
        static ReaderWriterLockSlim m_Lock = new ReaderWriterLockSlim();


        //хранится на пользователя -> хэши прав на проекты пользователя и на точки данных по проектам
        Dictionary<Guid, UserProjectsRightsChangesCacheData> m_UserProjectsRightsChanges =
            new Dictionary<Guid, UserProjectsRightsChangesCacheData>();


        //хранится на пользователя -> хэши прав на графики по проектам
        Dictionary<Guid, Dictionary<Guid, UserProjectChartRightsChangesCacheData>> m_UserProjectChartsRightsChanges =
            new Dictionary<Guid, Dictionary<Guid, UserProjectChartRightsChangesCacheData>>(); 
        #endregion

        #region Constructors and Global class-access
        private static UserRightsChangesCache m_Instance;

        private UserRightsChangesCache()
        {
        }

        /// <summary>
        /// The upgradeable read lock admits one checking thread at a time, so concurrent first
        /// callers cannot both create an instance. The write lock is taken only for the single
        /// creation.
        /// </summary>
        public static UserRightsChangesCache GetInstance
        {
            get
            {
                m_Lock.EnterUpgradeableReadLock();
                try
                {
                    if (m_Instance == null)
                    {
                        m_Lock.EnterWriteLock();
                        try
                        {
                            m_Instance = new UserRightsChangesCache();
                        }
                        finally
                        {
                            m_Lock.ExitWriteLock();
                        }
                    }
                    return m_Instance;
                }
                finally
                {
                    m_Lock.ExitUpgradeableReadLock();
                }
            }
        }
        #endregion

        #region External players, settable
        /// <summary>
        /// The recounts dereference this when they prepare data point rights and build the chart
        /// project getter. If it is unset, a recount ends in its catch block and stores nothing for
        /// that pass.
        /// </summary>
        internal static KernelImplementation ServerEnvironment;
        #endregion


        #region External methods - Recount
        /// <summary>
        /// Hashes project flags for every project in projects. For each project the user may view,
        /// it also hashes that project's data point and chart rights. It then runs the project
        /// merge and the chart merge with one shared timestamp. Failures are traced, not thrown, so
        /// the caller cannot tell a failed recount from a successful one.
        /// </summary>
        public void RecountUserRightsChangesHash_ReqKernelProjectDataLock(
            RALROVO.SCADA.Shared.RemoteAccess.ScadaConnectedPrincipalState principalState,
            IEnumerable<SCADA.Shared.Data.Project> projects,
            Core.Access.Control.GenericEffectiveRightsTable projectRightsTable,
            Func<Guid, ActiveProjectInfo> activeProjectInfoGetter,
            Func<Guid, RALROVO.SCADA.Shared.History.Chart.ProjectCharts> projectChartsGetter
        )
        {
            try
            {
                // The exception is caught by this method's own catch, traced with user UNKNOWN,
                // and nothing is cached.
                if ((principalState == null) || (principalState.Principal == null))
                {
                    throw new ArgumentNullException("RecountUserRightsChangesHash: principal or principal.Principal is NULL");
                }

                // One timestamp serves the whole pass, so every token stamped by this call is the
                // same tick string.
                var utcNow = DateTime.UtcNow;

                // A single hashing instance serves every hash in this pass, including the chart
                // hashes in the helper, and is disposed once both merges are done.
                using (var md5Instance = SHA256.Create())
                {
                    // This builder is never cleared between projects, so its string grows across
                    // the loop. For example, two projects with three prototypes each yield six
                    // Booleans such as TrueFalseFalseTrueTrueFalse. The hash is recomputed on each
                    // iteration, and the value left after the loop covers every project. With no
                    // projects, projectsRigtsHash stays string.Empty.
                    var projectsRightsStringBuilder = new StringBuilder(); projectsRightsStringBuilder.Clear();
                    string projectsRigtsHash = string.Empty;

                    var projectDpRightsHashes = new Dictionary<Guid, UserProjectsDPRightsChangesCacheData>();
                    var projectChartsRightsHashes = new Dictionary<Guid, UserProjectChartRightsChangesCacheData>();

                    var dpRightsStringBuilder = new StringBuilder();
                    foreach (var curProject in projects)
                    {
                        //Проекты
                        dpRightsStringBuilder.Clear();

                        foreach (var p in RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem.AllAvailablePermissionItemPrototypes)
                        {
                            // Only Booleans are appended, with no project id, so this hash depends
                            // only on the flags and on the order in which projects are enumerated.
                            bool pg = projectRightsTable.PermissionGranted(curProject, p);
                            projectsRightsStringBuilder.Append(pg);
                        }


                        projectsRigtsHash = Convert.ToBase64String(md5Instance.ComputeHash(Encoding.ASCII.GetBytes(projectsRightsStringBuilder.ToString())));

                        //Сопоставление прав
                        if (projectRightsTable.PermissionGranted(curProject, RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem.ViewProjectItem))
                        { //если имеется даже по одному проекту, то считаем хэши сопоставлений корректными, иначе пустыми

                            ActiveProjectInfo ap = activeProjectInfoGetter(curProject.Id);

                            var projDPsRigtsTable = RALROVO.SCADA.Server.Data.KernelData.PrepareRightsTable(principalState, curProject.DataPointsCollection, ap, ServerEnvironment);
                            var proj = ap.GetDataCache(principalState.Principal.Id);
                            var dps = proj.GetReferenceToAvailableDataPointDescriptions();
                            if (dps != null)
                                foreach (var dp in dps)
                                    if (dp.Dp != null)
                                    {
                                        foreach (var curDpPermissionItem in RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermissionItem.AllAvailablePermissionItemPrototypes)
                                        {
                                            // Each flag is prefixed with its data point id, so for
                                            // point G and two prototypes the text is GTrueGFalse.
                                            // Swapping in a different point changes the hash even
                                            // when the flags are identical.
                                            dpRightsStringBuilder.Append(dp.Dp.Id.ToString());
                                            dpRightsStringBuilder.Append(projDPsRigtsTable.PermissionGranted(dp.Dp, curDpPermissionItem));
                                        }
                                    }

                            var projectDpsRightsHash = Convert.ToBase64String(md5Instance.ComputeHash(Encoding.ASCII.GetBytes(dpRightsStringBuilder.ToString())));
                            // Dictionary.Add throws if projects holds the same id twice. The catch
                            // then discards this whole pass before either merge runs.
                            projectDpRightsHashes.Add(curProject.Id, new UserProjectsDPRightsChangesCacheData { 
                                ProjectDpRightsHash = projectDpsRightsHash, 
                                OutputProjectDpRightsHash = utcNow.Ticks.ToString(),
                                ComputationTime = utcNow
                            });

                            //Графики
                            var projectChartsRigtsHash = RecountUserRightsChangesHash_ChartForProject_Internal(principalState, curProject.Id, utcNow, md5Instance, projectChartsGetter);
                            // A null result means the project has no ProjectCharts object, so it
                            // is left out here and the chart merge drops it from the cache.
                            if (projectChartsRigtsHash != null)
                                projectChartsRightsHashes.Add(curProject.Id, projectChartsRigtsHash);
                        }
                    }

                    // Each merge takes and releases the write lock on its own. A reader running
                    // between the two calls can see new project tokens alongside old chart tokens.
                    MergeRecountResultToCacheInternal_Projects(principalState, utcNow, projectsRigtsHash, projectDpRightsHashes); 
                    MergeRecountResultToCacheInternal_Charts(principalState, utcNow, projectChartsRightsHashes);
				}
            }
            catch (Exception e)
            {
                // Traced at Critical level and swallowed, so the cache keeps whatever it held
                // before.
                RALROVO.SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Error while computing hash in {0}. User: {1}. Exception: {2}", "RecountUserRightsChangesHash", 
                    (principalState == null) || (principalState.Principal == null) ? "UNKNOWN" : principalState.Principal.Id.ToString(),  e.ToString());
            }
        }

        /// <param name="projectIds">!должны быть только существующие в АК проекты</param>
        public void RecountUserRightsChangesHash_ChartsOnly(
            RALROVO.SCADA.Shared.RemoteAccess.ScadaConnectedPrincipalState principalState,
            IEnumerable<Guid> projectIds,
            Func<Guid, RALROVO.SCADA.Shared.History.Chart.ProjectCharts> projectChartsGetter
        )
        {
            // The chart merge removes cached projects that are missing from this batch. Any id not
            // in projectIds, or whose getter returns null, therefore loses its chart entry for
            // this user.
            try
            {
                if ((principalState == null) || (principalState.Principal == null))
                {
                    throw new ArgumentNullException("RecountUserRightsChangesHash: principal or principal.Principal is NULL");
                }

                var utcNow = DateTime.UtcNow;

                using (var md5Instance = SHA256.Create())
                {
                    var projectChartsRightsHashes = new Dictionary<Guid, UserProjectChartRightsChangesCacheData>();

                    foreach (var curProjectId in projectIds)
                    {
                        //Графики
                        var projectChartsRigtsHash = RecountUserRightsChangesHash_ChartForProject_Internal(principalState, curProjectId, utcNow, md5Instance, projectChartsGetter);
                        if (projectChartsRigtsHash != null)
                            projectChartsRightsHashes.Add(curProjectId, projectChartsRigtsHash);
                    }

                    MergeRecountResultToCacheInternal_Charts(principalState, utcNow, projectChartsRightsHashes);
                }
            }
            catch (Exception e)
            {
                RALROVO.SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Error while computing hash in {0}. User: {1}. Exception: {2}", "RecountUserRightsChangesHash",
                    (principalState == null) || (principalState.Principal == null) ? "UNKNOWN" : principalState.Principal.Id.ToString(), e.ToString());
            }
        }

        /// <summary>
        /// Builds this user's chart rights table for one project and hashes one Boolean per chart
        /// per chart permission prototype. Returns null when the getter has no ProjectCharts for
        /// the project.
        /// </summary>
        private UserProjectChartRightsChangesCacheData RecountUserRightsChangesHash_ChartForProject_Internal(
            RALROVO.SCADA.Shared.RemoteAccess.ScadaConnectedPrincipalState principalState,
            Guid projectId,
            DateTime utcNow,
            SHA256 md5Instance,
            Func<Guid, RALROVO.SCADA.Shared.History.Chart.ProjectCharts> projectChartsGetter
        )
        {
            var projectChartsRightsStringBuilder = new StringBuilder(); projectChartsRightsStringBuilder.Clear();

            var projectCharts = projectChartsGetter(projectId);
            if (projectCharts != null)
            {
                // The chart rights table is built for this user on every recount and kept local,
                // because the ProjectCharts object is shared by all users.
                Core.Access.Control.GenericEffectiveRightsTable chartRightsTable;
                {
                    // Translates the principal's external permissions through ChartMapping before
                    // rights are calculated.
                    var extPermissions = principalState.Principal.TransformExternalPermissions(ScadaExternalPermissions.ChartMapping);

                    chartRightsTable = new Core.Access.Control.GenericEffectiveRightsTable(
                        RALROVO.Core.Access.Control.TaggableGroupPermissionCalculation<RALROVO.SCADA.Shared.History.Chart.TaggableChartItem>.CalculateRightsWithExternalDomainRights(
                            principalState.Principal, projectCharts.Charts, projectCharts.ChartGroups,
                            true, false, extPermissions, ServerEnvironment.CreateProjectGetter<string>(p => p.Domain)));
                }

                // With two charts and three prototypes the string holds six Booleans in chart
                // order, so reordering the charts alone changes the hash.
                foreach (var curChart in projectCharts.Charts)
                    foreach (var p in ChartPermissionItem.AllAvailablePermissionItemPrototypes)
                    {
                        var pg = chartRightsTable.PermissionGranted(curChart, p);
                        projectChartsRightsStringBuilder.Append(pg);
                    }

                var retVal = Convert.ToBase64String(md5Instance.ComputeHash(Encoding.ASCII.GetBytes(projectChartsRightsStringBuilder.ToString())));
                // Every result carries a fresh token. MergeRecountResultToCacheInternal_Charts
                // decides whether it replaces the cached entry.
                return new UserProjectChartRightsChangesCacheData { ChartsRigtsHash = retVal, OutputChartsRigtsHash = utcNow.Ticks.ToString(), ComputationTime = utcNow };
            }
            else
                return null;
        }

        /// <summary>
        /// Merges one user's project hash and data point hashes into the cache under the write
        /// lock. Tokens move only where the new hash differs.
        /// </summary>
        private void MergeRecountResultToCacheInternal_Projects(
            RALROVO.SCADA.Shared.RemoteAccess.ScadaConnectedPrincipalState principalState,
            DateTime utcNow,
            string projectsRigtsHash,
            Dictionary<Guid, UserProjectsDPRightsChangesCacheData> projectDpRightsHashes
            )
        {
            UserProjectsRightsChangesCacheData currentUserProjectsRightsChangesCacheData = null;


            m_Lock.EnterWriteLock();
            try
            {
                m_UserProjectsRightsChanges.TryGetValue(principalState.Principal.Id,
                    out currentUserProjectsRightsChangesCacheData);

                if (currentUserProjectsRightsChangesCacheData == null)
                {
                    // For a first-time user, the dictionary built by the recount is stored as it
                    // is and from then on belongs to the cache.
                    m_UserProjectsRightsChanges.Add(principalState.Principal.Id, new UserProjectsRightsChangesCacheData
                    {
                        ComputationTime = utcNow,
                        OutputPojectsRigtsHash = utcNow.Ticks.ToString(),
                        ProjectDpRightsHashes = projectDpRightsHashes,
                        ProjectsRigtsHash = projectsRigtsHash,
                        UserRevisionHash = principalState.RevisionHash
                    });
                    return;
                }
                else
                {
                    //Приходится сравнивать, так как 2 потока обращенько могут независимо за одни и теже данные слать запросы

                    if (currentUserProjectsRightsChangesCacheData.ProjectsRigtsHash != projectsRigtsHash)
                    {
                        currentUserProjectsRightsChangesCacheData.ComputationTime = utcNow;
                        currentUserProjectsRightsChangesCacheData.UserRevisionHash = principalState.RevisionHash;
                        currentUserProjectsRightsChangesCacheData.ProjectsRigtsHash = projectsRigtsHash;
                        currentUserProjectsRightsChangesCacheData.OutputPojectsRigtsHash = utcNow.Ticks.ToString();
                    }
                    // When the project counts differ, the whole dictionary is swapped. Every
                    // project then gets this pass's token, including projects whose hash did not
                    // change.
                    if (currentUserProjectsRightsChangesCacheData.ProjectDpRightsHashes.Count != projectDpRightsHashes.Count)
                    {
                        currentUserProjectsRightsChangesCacheData.ProjectDpRightsHashes = projectDpRightsHashes;
                        return;
                    }

                    // With equal counts, new projects are added and changed hashes replace their
                    // entries. Unchanged entries keep their earlier token and ComputationTime.
                    foreach (var pdprh in projectDpRightsHashes)
                    {
                        if (!currentUserProjectsRightsChangesCacheData.ProjectDpRightsHashes.ContainsKey(pdprh.Key))
                        {
                            currentUserProjectsRightsChangesCacheData.ProjectDpRightsHashes.Add(pdprh.Key, pdprh.Value);
                        }
                        else if (currentUserProjectsRightsChangesCacheData.ProjectDpRightsHashes[pdprh.Key].ProjectDpRightsHash != pdprh.Value.ProjectDpRightsHash)
                        {
                            currentUserProjectsRightsChangesCacheData.ProjectDpRightsHashes[pdprh.Key] = pdprh.Value;
                        }
                    }

                    // Stale keys are collected first and removed afterwards, because removing
                    // entries while enumerating a Dictionary throws.
                    var removeList = new List<Guid>();
                    foreach (var pdprh in currentUserProjectsRightsChangesCacheData.ProjectDpRightsHashes)
                        if (!projectDpRightsHashes.ContainsKey(pdprh.Key))
                            removeList.Add(pdprh.Key);

                    foreach (var rm in removeList)
                        currentUserProjectsRightsChangesCacheData.ProjectDpRightsHashes.Remove(rm);

                    return;
                }
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Same merge rules as for projects, minus the count shortcut. A first-time user's
        /// dictionary is stored as it is, and then projects are added, replaced or removed
        /// individually.
        /// </summary>
        private void MergeRecountResultToCacheInternal_Charts(
            RALROVO.SCADA.Shared.RemoteAccess.ScadaConnectedPrincipalState principalState,
            DateTime utcNow,
            Dictionary<Guid, UserProjectChartRightsChangesCacheData> projectChartsRightsHashes
            )
        {
            m_Lock.EnterWriteLock();
            try
            {
                Dictionary<Guid, UserProjectChartRightsChangesCacheData> currentUserProjectsRightsChangesCacheData = null;
                m_UserProjectChartsRightsChanges.TryGetValue(principalState.Principal.Id,
                    out currentUserProjectsRightsChangesCacheData);

                if (currentUserProjectsRightsChangesCacheData == null)
                {
                    m_UserProjectChartsRightsChanges.Add(principalState.Principal.Id, projectChartsRightsHashes);
                    return;
                }
                else
                {
                    //Приходится сравнивать, так как 2 потока обращенько могут независимо за одни и теже данные слать запросы

                    foreach (var pdprh in projectChartsRightsHashes)
                    {
                        if (!currentUserProjectsRightsChangesCacheData.ContainsKey(pdprh.Key))
                        {
                            currentUserProjectsRightsChangesCacheData.Add(pdprh.Key, pdprh.Value);
                        }
                        else if (currentUserProjectsRightsChangesCacheData[pdprh.Key].ChartsRigtsHash != pdprh.Value.ChartsRigtsHash)
                        {
                            currentUserProjectsRightsChangesCacheData[pdprh.Key] = pdprh.Value;
                        }
                    }

                    var removeList = new List<Guid>();
                    foreach (var pdprh in currentUserProjectsRightsChangesCacheData)
                        if (!projectChartsRightsHashes.ContainsKey(pdprh.Key))
                            removeList.Add(pdprh.Key);

                    foreach (var rm in removeList)
                        currentUserProjectsRightsChangesCacheData.Remove(rm);

                    return;
                }
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
        }
        #endregion

        #region external methods - Get
        /// <summary>
        /// Returned for every miss. Tuple is immutable, so sharing one instance across callers is
        /// harmless.
        /// </summary>
        Tuple<string, DateTime> emptyResult = new Tuple<string, DateTime>(string.Empty, DateTime.MinValue);
        /// <summary>
        /// Returns the project-level token and its time, or emptyResult when this user has never
        /// been recounted.
        /// </summary>
        public Tuple<string, DateTime> GetUserProjectsRightsChangesHash(Guid userId)
        {
            m_Lock.EnterReadLock();
            try
            {
                UserProjectsRightsChangesCacheData currentUserProjectsRightsChangesCacheData = null;
                if (m_UserProjectsRightsChanges.TryGetValue(userId,
                    out currentUserProjectsRightsChangesCacheData))
                {
                    return new Tuple<string, DateTime>(currentUserProjectsRightsChangesCacheData.OutputPojectsRigtsHash,
                        currentUserProjectsRightsChangesCacheData.ComputationTime);
                }
                else
                    return emptyResult;
            }
            finally
            {
                m_Lock.ExitReadLock();
            }
        }
        /// <summary>
        /// Misses, with emptyResult, if either the user or the project is absent. The indexer is
        /// used only after ContainsKey succeeds under the same read lock.
        /// </summary>
        public Tuple<string, DateTime> GetUserProjectsDPRightsChangesHash(Guid userId, Guid projId)
        {
            m_Lock.EnterReadLock();
            try
            {
                UserProjectsRightsChangesCacheData currentUserProjectsRightsChangesCacheData = null;
                if (m_UserProjectsRightsChanges.TryGetValue(userId,
                    out currentUserProjectsRightsChangesCacheData) && currentUserProjectsRightsChangesCacheData.ProjectDpRightsHashes.ContainsKey(projId))
                {
                    return new Tuple<string, DateTime>(currentUserProjectsRightsChangesCacheData.ProjectDpRightsHashes[projId].OutputProjectDpRightsHash,
                        currentUserProjectsRightsChangesCacheData.ProjectDpRightsHashes[projId].ComputationTime);
                }
                else
                    return emptyResult;
            }
            finally
            {
                m_Lock.ExitReadLock();
            }
        }
        /// <summary>
        /// Looks up the user first and then the project. A miss at either level falls through to
        /// emptyResult.
        /// </summary>
        public Tuple<string, DateTime> GetUserChartsRightsChangesHash(Guid userId, Guid projId)
        {
            m_Lock.EnterReadLock();
            try
            {
                Dictionary<Guid, UserProjectChartRightsChangesCacheData> cache = null;
                if (m_UserProjectChartsRightsChanges.TryGetValue(userId,
                    out cache))
                {
                    UserProjectChartRightsChangesCacheData currentUserProjectsRightsChangesCacheData = null;
                    if (cache.TryGetValue(projId, out currentUserProjectsRightsChangesCacheData))
                    {
                        return new Tuple<string, DateTime>(currentUserProjectsRightsChangesCacheData.OutputChartsRigtsHash,
                            currentUserProjectsRightsChangesCacheData.ComputationTime);
                    }
                }
                return emptyResult;
            }
            finally
            {
                m_Lock.ExitReadLock();
            }
        }
        #endregion

        #region external methods - Invalidate
        /// <summary>
        /// A null projId bumps the data point token of every project for every user. A value bumps
        /// only that project's entries. Hashes are left alone, so a later recount that finds the
        /// same hash keeps the bumped token. Only fields of the entries change, never the
        /// dictionaries, so the enumeration stays valid.
        /// </summary>
        public void EnforceChangeProjectDPRightsChangesHash(Guid? projId)
        {
            var utcNow = DateTime.UtcNow;
            m_Lock.EnterWriteLock();
            try
            {
                foreach (var puprc in m_UserProjectsRightsChanges)
                {
                    foreach (var pdpcrc in puprc.Value.ProjectDpRightsHashes)
                    {
                        if (projId.HasValue)
                        {
                            if (!projId.HasValue || pdpcrc.Key != projId)
                                continue;
                        }
                        pdpcrc.Value.OutputProjectDpRightsHash = utcNow.Ticks.ToString();
                        pdpcrc.Value.ComputationTime = utcNow;
                    }
                }
                return;
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Chart counterpart of EnforceChangeProjectDPRightsChangesHash, with the same null versus
        /// single-project behaviour and the same in-place update of the existing entries.
        /// </summary>
        public void EnforceChangeChartsRightsChangesHash(Guid? projId)
        {
            var utcNow = DateTime.UtcNow;
            m_Lock.EnterWriteLock();
            try
            {
                foreach (var puprc in m_UserProjectChartsRightsChanges)
                {
                    foreach (var pdpcrc in puprc.Value)
                    {
                        if (projId.HasValue)
                        {
                            if (!projId.HasValue || pdpcrc.Key != projId)
                                continue;
                        }
                        pdpcrc.Value.OutputChartsRigtsHash = utcNow.Ticks.ToString();
                        pdpcrc.Value.ComputationTime = utcNow;
                    }
                }
                return;
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
        } 
        #endregion
    }
}
