/*
 * Loads, reloads and unloads projects in the kernel's in-memory registries, and resolves short
 * URLs from the generic user store. Each project operation records the current step in a local
 * `ctx` string before doing it. Any failure is reported to the project's diagnostics and the event
 * register under that step's name. Reloading and unloading run as delegates through
 * SetUpProjectCall with the EditProjectDataRightsCheck permission. A first load checks rights only
 * through LoadNewProject and then takes the kernel project data write lock itself. The private
 * licence helpers add or subtract data point counts through the kernel's licensing counter, so
 * that loaded projects are reflected in the licence statistics.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Extensions;
using RALROVO.Core.License;
using RALROVO.Core.Multithreading;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.SCADA.Server.Runtime;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Server.Data
{
    public partial class KernelData
    {
        /// <summary>
        /// Static, so every KernelData instance shares this one check object.
        /// </summary>
        private static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

        /// <summary>
        /// Gives the rest of the assembly read-only access to the runtime executor field.
        /// </summary>
        internal PeriodicalFillerOfMultipleTwq<RunningProjectDescriptor> RuntimeExecutor => m_RuntimeExecutor;

        #region methods: ReloadProjectProperties, UnloadProject
        /// <summary>
        /// Loads the project if it is not loaded yet; otherwise it swaps in freshly stored
        /// properties while keeping the old project's runtime data and state. Errors are rethrown
        /// as ResponseException, except the pass-through types named in the catch block below.
        /// </summary>
        internal void ReloadProjectProperties(ScadaConnectedPrincipalState principalState, Guid projectId, DateTime timeLimitUtc)
        {
            // The delegate below captures `ctx`, so step names set inside it are still visible to
            // the outer catch when it builds the error message.
            var ctx = "Reloading project properties";
            // Kept for the event records; if principalState is null, identity is null and events
            // are still written.
            var identity = principalState?.Principal.Identity;
            // Fetched up front so the load path, the reload delegate and both catch blocks all
            // report to the same diagnostics entry.
            var diagProj = m_Kernel.DiagScada.Projects[projectId];
            var cancellationTokenSource = new System.Threading.CancellationTokenSource((timeLimitUtc - DateTime.UtcNow).OrDebug());
            var cancellationToken = cancellationTokenSource.Token;

            try
            {
                #region project not yet loaded
                #region check project
                ctx = "Checking if project is loaded";
                // A first-time load returns early at the end of this block, so the reload path
                // below only runs for a project that is already in the registry.
                if (!ProjectLoaded(projectId))
                {
                    #region load project
                    ctx = "Loading new project properties from storage (checking rights against just loaded rights from storage)";

                    IList<TaggableGroup<TaggableProjectItem>> taggableGroups;

                    // Rights are checked against the rights just read from storage, because the
                    // kernel's rights table has no entry for this project yet.
                    var newProj = LoadNewProject(principalState, projectId, out taggableGroups);

                    if (newProj == null)
                        throw new ResponseException((int)GlobalResultCode.InternalError, GlobalResultCode.InternalError.ToString(), "Given project not found in storage (or project is disabled)");

                    // The write lock stays held while the project is added, modules are notified
                    // and the dictionary is rebuilt. Readers therefore never see a project that is
                    // half-registered, and finally always releases the lock.
                    m_KernelProjectDataLock.EnterWriteLock();
                    try
                    {
                        #region activate new project

                        ctx = "Activating new project";
                        m_Projects_ReqKernelProjectDataLock.AddProject(newProj);
                        foreach (var tgroup in taggableGroups)
                        {
                            m_Projects_ReqKernelProjectDataLock.AddProjectGroup(tgroup);
                        }
                        m_ActiveProjects_ReqKernelProjectDataLock.Add(newProj);
                        diagProj.Reset(ScadaServerTraceSource.LoggerFactory);
                        diagProj.LoadDataStatus = DiagProjectLoadStatus.Load;

                        ctx = "Clearing project rights";
                        // Replacing the whole cache drops the cached rights of every project, not
                        // only this one.
                        m_ProjectRights_ReqKernelProjectDataLock = new ProjectRightsCache();

                        ctx = "Notifying modules";
                        var pcp = new ProjectChangeParams(ProjectChangeType.NewProjectLoaded, newProj, m_Kernel, timeLimitUtc, diagProj);
                        m_Kernel.ProjectChange(pcp);

                        ctx = "Updating project dictionary";
                        UpdateProjectDictionary_ReqKernelProjectDataLock();

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // A failed first load marks the diagnostics entry as Error before the
                        // exception reaches the outer handler.
                        diagProj.SetStatus(DiagStatus.Error, ex, $"Loading failed ({ctx}).");
                        throw;
                    }
                    finally
                    {
                        m_KernelProjectDataLock.ExitWriteLock();
                    }
                    #endregion
                    return;
                }
                #endregion
                #endregion
                #region project already loaded

                ctx = "Setupping project call (checking rights against already loaded rights table in scada)";
                // Unlike the first load, this path checks rights against the table already held by
                // the kernel. The delegate below takes no kernel project data lock of its own.
                SetUpProjectCall
                (
                    new ProjectCallParams
                    (
                        principalState,
                        ProjectPermissionItem.EditProjectDataRightsCheck,
                        projectId,
                        true,
                        callOrigin: DelegateCallOrigin.KernelLocal,
                        delegate (DataOperationContext dataContext)
                        {
                            ctx = "Checking status of old project";
                            var oldProj = m_Projects_ReqKernelProjectDataLock[projectId];
                            // acquireLock: true makes Get take its own lock while it looks up the
                            // active-project entry.
                            var activeProjectInfo = m_ActiveProjects_ReqKernelProjectDataLock.Get(projectId, acquireLock: true);

                            // A plain Exception is thrown here; the outer catch wraps it into a
                            // ResponseException with the message "Checking status of old project
                            // failed.".
                            if (oldProj == null)
                                throw new Exception("Given project is not loaded.");

                            #region reload properties

                            try
                            {
                                ctx = "Loading project properties";

                                IList<TaggableGroup<TaggableProjectItem>> taggableGroups;
                                var newProj = LoadNewProject(principalState, oldProj.Id, out taggableGroups);

                                if (newProj == null)
                                    throw new ResponseException((int)GlobalResultCode.InternalError, GlobalResultCode.InternalError.ToString(), "Given project not found in storage (or project is disabled). Use UnloadProject instead.");

                                // The new project takes over the live data point collection and
                                // its data status, so values collected so far survive a properties
                                // reload.
                                if (oldProj.DataPointsCollection != null)
                                {
                                    ctx = "Setting runtime datacollection";
                                    newProj.SetDataPointCollection(oldProj.DataPointsCollection, oldProj.DataStatus, diagProj);
                                }

                                ctx = "Setting runtime info from old project to new one";
                                // Runtime state is copied before the new instance is installed in
                                // the runtime and the registry, so neither ever holds a project
                                // without that state.
                                Project.CopyRuntimeState(oldProj, newProj);

                                ctx = "Updating project in ProjectRuntime";
                                // Skipped when the active project has no runtime attached.
                                activeProjectInfo.ProjectRuntime_ReqProjectDataReaderWriterLock?.ResetProject_ReqProjectDataWriteLock(newProj);

                                ctx = "Activating new project and new projectGroups";
                                // The project and its taggable groups are replaced together in one
                                // call.
                                m_Projects_ReqKernelProjectDataLock.ReplaceProject_ReqWriteDataLock(newProj, taggableGroups);

                                ctx = "Updating project dictionary";
                                UpdateProjectDictionary_ReqKernelProjectDataLock();

                                ctx = "Clearing project rights";
                                m_ProjectRights_ReqKernelProjectDataLock = new ProjectRightsCache();

                                ctx = "Invalidate datapoints rights";
                                // Cached per-datapoint rights of the active project are dropped as
                                // well, since the reloaded properties may grant different rights.
                                activeProjectInfo.InvalidateDpRightTables();

                                ctx = "Notifying modules";
                                // Modules receive the old project instance in the change
                                // parameters, not the newly loaded one.
                                var pcp = new ProjectChangeParams(ProjectChangeType.ReloadedProjectProperties, oldProj, m_Kernel, timeLimitUtc, diagProj);
                                m_Kernel.ProjectChange(pcp);

                                m_Kernel.EventSystemRegister.AddNewEvent(projectId, () =>
                                {
                                    return EventRecord.New(identity, "PROJECT_CONTROL", "Reloaded project properties.");
                                });
                            }
                            catch (Exception ex)
                            {
                                // Unlike the load and unload paths, a failed reload keeps the
                                // current diagnostic status and only attaches the error and step
                                // name.
                                diagProj.SetStatus(diagProj.Status, ex, $"Reloading properties failed ({ctx}).");
                                throw;
                            }
                            #endregion
                        }
                    )
                );

                #endregion
            }
            catch (Exception ex)
            {
                // An error event is logged for every failure, including rights failures, before
                // the exception is classified.
                m_Kernel.EventSystemRegister.AddNewEvent(projectId, () =>
                {
                    return EventRecord.New(identity, "PROJECT_CONTROL_ERROR", "Reload project properties error. {0} failed.", ctx);
                });

                // These exception types already carry a response for the caller and are rethrown
                // unchanged. Anything else is traced as Critical and wrapped, so a failure at
                // "Updating project dictionary" becomes "Updating project dictionary failed.".
                if (ex is ResponseException || ex is System.UnauthorizedAccessException || (ex is KnownResponseException))
                    throw;
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Reload project properties error ({0} failed).\r\n{1}", ctx, ex.ToString());
                throw new ResponseException(ex, "{0} failed.", ctx);
            }
        }

        /// <summary>
        /// Removes a stopped project from every kernel registry and releases its data points from
        /// the licence count. If the project is not loaded, the delegate returns without any change
        /// or event.
        /// </summary>
        internal void UnloadProject(ScadaConnectedPrincipalState principalState, Guid projectId, DateTime timeLimitUtc)
        {
            var ctx = "Unloading project";
            var diagProj = m_Kernel.DiagScada.Projects[projectId];
            var identity = principalState?.Principal?.Identity;

            try
            {
                SetUpProjectCall
                (
                    new ProjectCallParams
                    (
                        principalState,
                        ProjectPermissionItem.EditProjectDataRightsCheck,
                        projectId,
                        true,
                        callOrigin: DelegateCallOrigin.KernelLocal,
                        dataContext =>
                        {
                            ctx = "Checking status of old project";
                            var oldProj = m_Projects_ReqKernelProjectDataLock[projectId];
                            var activeProjectInfo = m_ActiveProjects_ReqKernelProjectDataLock.Get(projectId, acquireLock: true);

                            if (oldProj == null)
                                return;

                            // acceptingNewDataMode false means the project must be plainly
                            // stopped; a project stopped but still accepting new data is refused.
                            if (!CheckOldProjectIsStopped(activeProjectInfo, acceptingNewDataMode: false))
                            {
                                var rc = GlobalResultCode.AssumptionsAreNotMet;
                                throw new ResponseException((int)rc, rc.ToString(), "Old project must be stopped first.");
                            }

                            try
                            {
                                ctx = "Clearing of data points";
                                // The count must be read before the collection is cleared on the
                                // next line, because afterwards it would read 0.
                                var oldProjectDpCount = GetOldProjectDpCount_ReqKernelProjectDataLock(oldProj);

                                oldProj.SetDataPointCollection(null, default(ProjectDataStatus), diagProj);

                                ctx = "Updating licence (count of datapoints)";
                                // A negative delta frees licence capacity; for example, a project
                                // with 500 data points adds -500.
                                m_Kernel.LicensingAddNewDps_CalledFromAllPossibleLocks_DoNotLockAnythingElse_ExceptTheLicenseStatsLock(-oldProjectDpCount);

                                ctx = "Deactivating project";
                                m_ActiveProjects_ReqKernelProjectDataLock.Remove(projectId);

                                ctx = "Invalidate project rights";
                                m_ProjectRights_ReqKernelProjectDataLock = new ProjectRightsCache();

                                ctx = "Update datapoints versions";
                                // Forces a new data point rights hash for the project, so the
                                // rights change of the unload is visible to anything comparing
                                // hashes.
                                UserRightsChangesCache.GetInstance.EnforceChangeProjectDPRightsChangesHash(dataContext.ProjectId);

                                ctx = "Notifying modules";
                                var pcp = new ProjectChangeParams(ProjectChangeType.ProjectUnloaded, oldProj, m_Kernel, timeLimitUtc, diagProj);
                                m_Kernel.ProjectChange(pcp);

                                // The diagnostics entry is reset after the modules have been
                                // notified and then removed from DiagScada further down.
                                diagProj.Reset(ScadaServerTraceSource.LoggerFactory);
                                diagProj.LoadDataStatus = DiagProjectLoadStatus.Load;

                                ctx = "Removing project groups";
                                // Groups are removed before the project entry itself.
                                m_Projects_ReqKernelProjectDataLock.RemoveProjecGroups(projectId);
                                ctx = "Removing project";
                                m_Projects_ReqKernelProjectDataLock.RemoveProjec(projectId);

                                m_Kernel.DiagScada.Projects.RemoveProject(projectId);

                                ctx = "Updating project dictionary";
                                UpdateProjectDictionary_ReqKernelProjectDataLock();

                                m_Kernel.EventSystemRegister.AddNewEvent(projectId, () =>
                                {
                                    return EventRecord.New(identity, "PROJECT_CONTROL", "Project unloaded.");
                                });
                            }
                            catch (Exception ex)
                            {
                                // Marks the diagnostics entry as Error; the outer catch then logs
                                // the event and classifies the exception.
                                diagProj.SetStatus(DiagStatus.Error, ex, $"Unload failed ({ctx}).");
                                throw;
                            }
                        }
                    )
                );
            }
            catch (Exception ex)
            {
                m_Kernel.EventSystemRegister.AddNewEvent(projectId, () =>
                {
                    return EventRecord.New(identity, "PROJECT_CONTROL_ERROR", "Unload project error. {0} failed.", ctx);
                });

                if (ex is ResponseException || ex is System.UnauthorizedAccessException || (ex is KnownResponseException))
                    throw;
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Unload project error ({0} failed).\r\n{1}", ctx, ex.ToString());
                throw new ResponseException(ex, "{0} failed.", ctx);
            }
        }

        /// <summary>
        /// Returns 0 both for a null project and for a project with no data point collection, so
        /// callers can subtract the result without null checks.
        /// </summary>
        private int GetOldProjectDpCount_ReqKernelProjectDataLock(Project oldProject)
        {
            if (oldProject != null)
            {
                if (oldProject.DataPointsCollection != null)
                    return oldProject.DataPointsCollection.DpCount;
                else
                    return 0;
            }
            else
                return 0;
        }
        /// <summary>
        /// Registers only the difference in data points with licensing and returns it, so a caller
        /// can undo exactly that amount with RevertLicenceDpCount. For example, old 100 and new 150
        /// adds 50; old 150 and new 100 adds -50.
        /// </summary>
        private int CheckLicenceForDpCount(int oldProjectDpCount, int newProjectDpCount)
        {
            var diffDpCount = newProjectDpCount - oldProjectDpCount;
            m_Kernel.LicensingAddNewDps_CalledFromAllPossibleLocks_DoNotLockAnythingElse_ExceptTheLicenseStatsLock(diffDpCount);
            return diffDpCount;
        }
        /// <summary>
        /// Subtracts the delta returned by CheckLicenceForDpCount; a negative delta is added back.
        /// </summary>
        private void RevertLicenceDpCount(int addedDpsCount)
        {
            m_Kernel.LicensingAddNewDps_CalledFromAllPossibleLocks_DoNotLockAnythingElse_ExceptTheLicenseStatsLock(-addedDpsCount);
        }
        /// <summary>
        /// Masks out the AcceptNewDataMode_MessageCpuBase and HistoryListsConfigured flags, then
        /// requires an exact match. With acceptingNewDataMode false the target is Stopped alone;
        /// with true it is Stopped combined with AcceptingNewData. For example, Stopped plus
        /// HistoryListsConfigured passes when false, but Stopped plus AcceptingNewData fails when
        /// false.
        /// </summary>
        private bool CheckOldProjectIsStopped(ActiveProjectInfo activeProjectInfo, bool acceptingNewDataMode)
        {
            var currProjectStatus = activeProjectInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock;

            var ctrlStatus = currProjectStatus & ~(ProjectStatus.AcceptNewDataMode_MessageCpuBase | ProjectStatus.HistoryListsConfigured);
            var checkStatus = ProjectStatus.Stopped | (acceptingNewDataMode ? ProjectStatus.AcceptingNewData : ProjectStatus.Stopped);

            return ctrlStatus == checkStatus;
        }

        #endregion

        #region methods: ResolveShortUrl

        /// <summary>
        /// Looks the key up in the generic user store and, when found, returns the stored URL
        /// parameters. A token is included only if the stored value also holds credentials and the
        /// domain login returns a non-empty token.
        /// </summary>
        async Task<ResponseV3<ResolveShortUrlResponseV3>> ResolveShortUrlAsync(ServerCredentials credentials, string key)
        {
            var storageData = (await m_Kernel.GetUserDataToGenericStore(credentials, new[] { key })).ToList();
            if (storageData?.Count > 0)
            {
                // Splits the stored value into URL parameters and optional domain, login and
                // password outputs.
                var val = UserMetadataUtils.ExtractCredentialsFromValueForShortUrlAccount(storageData[0].Value, null, out var domain, out var login, out var password);

                string token = null;
                // Without a login there is no login attempt, and the response carries a null
                // token.
                if (!string.IsNullOrEmpty(login))
                {
                    var loginResult = await m_Kernel.DomainWrapperClient.Login(new DomainWrapper.Client.DomainWrapperClient.CredentialsLoginPassword { Domain = domain, Login = login, Password = password });
                    // An empty token string from the login result becomes null, so callers only
                    // have to test for null.
                    token = !string.IsNullOrEmpty(loginResult?.Token) ? loginResult?.Token : null;
                }

                // Return the URL parameters we extracted
                return new ResponseV3<ResolveShortUrlResponseV3>(new ResultV3(), new ResolveShortUrlResponseV3 { UrlParameters = val, Token = token });
            }

            // Unknown short url.
            return new ResponseV3<ResolveShortUrlResponseV3>(new ResultV3(V3BaseResultCode.NotExists, "Unknown short url."));
        }

        #endregion

    }
}
