/*
 * Holds the kernel's runtime project state and drives project upload, start and stop. That state
 * is the loaded projects, the active-project entries and a rights cache, all guarded by one
 * ReaderWriterLockSlim. UploadProjectData and StartProject run their checks inside a delegate
 * passed to SetUpProjectCall with an edit-data rights check. They set status flags, then hand the
 * slow work to Task.Run tasks registered with the kernel's BackgroundTaskRegister.
 * StartProjectBackgroundTask and StopProjectBackgroundTask call DataPointCollectionRuntime, then
 * turn the DiagScada project status into ProjectStatus flags under the write lock. An hourly timer
 * replaces the rights cache whenever the UTC day of month changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using RALROVO.Core.Multithreading;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.SCADA.Server.Runtime;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Kernel;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.SCADA.Server.Data
{
    /// <summary>
    /// Vnitrni runtime data kernela
    /// </summary>
    public partial class KernelData
    {
        #region Private Member variables

        /// <summary>
        /// Set once in the constructor. It supplies KernelId, DiagScada, EventSystemRegister,
        /// BackgroundTaskRegister and the charts cache used below.
        /// </summary>
        private KernelImplementation m_Kernel;

        /// <summary>
        /// Indexed by project id. The accept path reads it under the kernel write lock to pick up
        /// the project instance after a reload.
        /// </summary>
        private ProjectCollection m_Projects_ReqKernelProjectDataLock;
        // index vsech realnych projektu
        /// <summary>
        /// Mnozina vsech nactene projekty (vcetne datapointu), top active i neaktivni (prave aktualizovane, nahrane, zalozene atp.).
        /// </summary>
        private ReadOnlyDictionary<Guid, Project> m_ProjectDictionary_ReqKernelProjectDictionaryLock;

        // runtime data projektu a DP (ActiveProjects,...)
        /// <summary>
        /// Mnozina aktualne aktivnich projektu (spustenych) a RuntimeData jejich dat.
        /// </summary>
        private ActiveProjects m_ActiveProjects_ReqKernelProjectDataLock;

        /// <summary>
        /// Never cleared in place: the timer swaps in a new ProjectRightsCache under the write
        /// lock, so a reader holding the lock never sees a half-emptied cache.
        /// </summary>
        private ProjectRightsCache m_ProjectRights_ReqKernelProjectDataLock;

        // Nastaveni kam zapisovat stavy jednotlivych typu projektu 
        private ProjectBehaviors m_ProjectBehaviors;

        private Dictionary<Guid, ProjecDataxInfo> m_ProjectsDataxInfo_ReqLock;

        // rute lockovani
        private ReaderWriterLockSlim m_KernelProjectDataLock = new ReaderWriterLockSlim();
        private object m_KernelProjectDictionaryLock = new object();

        /// <summary>
        /// Extension strings for property and alarm datax files; the three suffixes below tell
        /// full, differential and incremental datax variants apart by name.
        /// </summary>
        internal readonly string DataxPropsFileExtension = "datax";
        internal readonly string DataxAlarmsFileExtension = "datax_alarms";
        private readonly string m_DataxFileModeFull = "_full";
        private readonly string m_DataxFileModeDifferential = "_diff";
        private readonly string m_DataxFileModeIncremental = "_incr";

        // runtimes

        /// <summary>
        /// Vlasni runtime kernela pro vykonavani operaci se spustenymi projekty (Pisani a cteni do serveru).
        /// </summary>
        private PeriodicalFillerOfMultipleTwq<RunningProjectDescriptor> m_RuntimeExecutor;


        /// <summary>
        /// UTC day of month (1 to 31) of the last cache reset. The constructor's 0 never matches a
        /// real day, so the first timer tick always resets.
        /// </summary>
        private int m_ClearProjectRightsLastDay;
        private Timer m_ClearProjectRightsTimer;
        /// <summary>
        /// Hourly timer callback. It only compares the day-of-month number, so with a last value of
        /// 4 a tick on day 5 resets the cache once, and the remaining ticks on day 5 do nothing.
        /// </summary>
        private void OnClearProjectRightsTimer(object state)
        {
            var day = DateTime.UtcNow.Day;
            if (m_ClearProjectRightsLastDay != day)
            {
                m_ClearProjectRightsLastDay = day;

                // The exclusive lock keeps the swap from interleaving with upload, start and stop
                // code that holds the same lock.
                m_KernelProjectDataLock.EnterWriteLock();
                try
                {
                    m_ProjectRights_ReqKernelProjectDataLock = new ProjectRightsCache();

                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "ProjectRightsCache cleared.");
                }
                finally
                {
                    m_KernelProjectDataLock.ExitWriteLock();

                }
            }
        }

        #endregion

        #region ctor
        /// <summary>
        /// Instantiate SCADA Engine specific data for the specified kernel
        /// </summary>
        /// <param name="kernel">A reference to the Kernel this data is used for</param>
        public KernelData(Server.Kernel.KernelImplementation kernel)
        {
            // The kernel reference must be stored before anything below reads it.
            m_Kernel = kernel;
            // Assigns the kernel to a static property of UserRightsChangesCache, which every
            // instance shares.
            UserRightsChangesCache.ServerEnvironment = kernel;

            m_ActiveProjects_ReqKernelProjectDataLock = new ActiveProjects();
            m_ProjectRights_ReqKernelProjectDataLock = new ProjectRightsCache();
            m_Projects_ReqKernelProjectDataLock = new ProjectCollection();
            m_ProjectBehaviors = new ProjectBehaviors(kernel.KernelId);
            // Passes a 1000 ms period and Math.Max(1, ProcessorCount / 2): 8 processors give 4,
            // while 1 processor gives 0 by integer division, lifted to 1 by Max.
            m_RuntimeExecutor = new PeriodicalFillerOfMultipleTwq<RunningProjectDescriptor>(TimeSpan.FromMilliseconds(1000), Math.Max(1, Environment.ProcessorCount / 2), ScadaServerTraceSource.LoggerFactory);

            m_ProjectsDataxInfo_ReqLock = new Dictionary<Guid, ProjecDataxInfo>();

            // Runs after the collections above are created, because it builds the dictionary from
            // them.
            UpdateProjectDictionary_ReqKernelProjectDataLock();

            m_ClearProjectRightsLastDay = 0;
            // The first tick comes one hour after construction and then hourly, so the rights
            // cache is first replaced within an hour of start.
            m_ClearProjectRightsTimer = new Timer(OnClearProjectRightsTimer, null, TimeSpan.FromHours(1), TimeSpan.FromHours(1));
        }
        #endregion


        /// <summary>
        /// The kernel this object is constructed for and uses as its environment
        /// </summary>
        public KernelImplementation Kernel { get { return m_Kernel; } }

        /// <summary>
        /// Vstupni metoda pro predani dat (nahrani dat, vytvoreni noveho projektu...), ale zadny start!.
        /// </summary>
        /// <param name="principalState"></param>
        /// <param name="deleteDataP"></param>
        internal void UploadProjectData(ScadaConnectedPrincipalState principalState, Guid projectId, 
            Shared.Data.DataPointsCollection dataPoints, 
            IList<ProjectDataP> dataPList, 
            DeleteDataxOptions deleteDataxOptions, bool deleteDataP, 
            bool forceStart, bool storeDataOnly)
        {
            // Identity captured once and reused for events and for the background stop and start
            // calls.
            var userData = principalState?.Principal?.Identity;
            
            // Everything below runs inside the delegate, which receives the DataOperationContext
            // prepared by SetUpProjectCall.
            SetUpProjectCall(
                new ProjectCallParams(principalState, ProjectPermissionItem.EditProjectDataRightsCheck, projectId, true, DelegateCallOrigin.RemoteClient, delegate (DataOperationContext dataContext)
                {
                    // An upload needs either a DataPointsCollection or at least one entry with
                    // non-null ProjectData. For example, a null dataPoints with a list of two
                    // entries that both have null ProjectData throws.
                    if (dataPoints == null)
                    {
                        if (dataPList.Count == 0 || dataPList.All(o => o.ProjectData == null))
                            throw new InvalidOperationException("Cannot update project without data files.");
                    }

                    // Prefix for every trace line of this upload, so the numbered 01 to 08 status
                    // traces can be matched to one project.
                    var projText = string.Format("Project '{0}'", projectId);
                    var projectContext = dataContext as ProjectCallContext;

                    // Ulozeni dat, ale bez jejich nasledneho nahrani (do Kernelu a spusteni na behu)
                    if (storeDataOnly)
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "{0} - UploadingProjectData - Storing data only (without loading data).", projText);
                        
                        // Store-only path: saves to the persistent store and returns without
                        // stopping, reloading or touching status. Wait blocks the caller until the
                        // save ends, and a failure surfaces as an AggregateException.
                        SaveDataPointsToPersistentStoreAsync(
                            principalState?.Principal?.Identity,
                            dataContext.ProjectId, dataContext.ProjectName,
                            dataPoints,
                            dataPList,
                            deleteDataP).Wait();
                        return;
                    }

                    // Kontrola, zda nebezi nebo neprobiha start/stop
                    if ((projectContext.ProjectStatus & (ProjectStatus.Starting | ProjectStatus.Stopping | ProjectStatus.AcceptingNewData)) > 0)
                        throw new InvalidOperationException("Cannot upload project data white project is starting, stopping or already accepting new data.");

                    ProjectStatus newStatus;

                    // Nalezeni projektu i runtimu v seznamech
                    var timeLimit = DateTime.UtcNow.AddSeconds(120);
                    // The LocalRun bit decides both whether the runtime is stopped now and whether
                    // it is restarted after the reload.
                    var projectWasRunning = (projectContext.ProjectStatus & ProjectStatus.LocalRun) != 0;
                    // The pre-upload project instance. It is used for status writes until the
                    // reload returns the current one.
                    var proj = m_Projects_ReqKernelProjectDataLock[projectId];
                    var projInfo = m_ActiveProjects_ReqKernelProjectDataLock.Get(projectId, true);

                    // Pokud se jedna projektu s runningem a runtime je null, pak je to CHYBA
                    if (projectWasRunning && projectContext.ProjectRuntime == null)
                        throw new InvalidOperationException("Cannot upload project data because of unexpected status.");

                    // Zastaveni behu pokud existuje
                    if (projectWasRunning)
                        projInfo.ProjectRuntime_ReqProjectDataReaderWriterLock.SetStopSignal_ReqProjectDataWriteLock(timeLimit);


                    // nastaveni flagu o uploadu
                    newStatus = projInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock | ProjectStatus.AcceptingNewData;
                    // AcceptingNewData is set synchronously, before the task starts, so a second
                    // upload arriving meanwhile is rejected by the status check above.
                    projInfo.SetProjectStatus_UseSetPropertyForAssignment_ReqProjectDataWriteLock(newStatus, proj);
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "{0} - UploadingProjectData - 01 - Project status = '{1}'.", projText, projInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock);


                    // Z duvodu zachovani (velmi kratkych) hodnot lokku vlakno v bgt
                    var task = Task.Run(async () =>
                    {
                        // All failures inside the task are only traced; the finally block still
                        // runs, so the AcceptingNewData flag is not left behind.
                        try
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "{0} - UploadingProjectData - 02 - Project status = '{1}', WasRunning = {2}.", projText, projInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock, projectWasRunning);

                            // Zastaveni behu projektu (runtimu)
                            if (projectWasRunning)
                            {
                                // Passing true makes the stop task write Stopped |
                                // AcceptingNewData instead of plain Stopped, keeping the upload
                                // flag across the stop.
                                await StopProjectBackgroundTask(userData, projInfo, timeLimit, true);
                                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "{0} - UploadingProjectData - 03 - Project status = '{1}'.", projText, projInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock);

                                // Data from running needs to be removed.
                                Kernel.GetProjectsDataCache.RemoveProjectChartsFromCache(projectId, true);
                            }

                            // Nastaveni ProjectStatus = AcceptingNewData (pokud nebyl projekt runnigu, tak by mel status: NOT_RUNNING)
                            m_KernelProjectDataLock.EnterWriteLock();
                            try
                            {
                                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "{0} - UploadingProjectData - 04 - Project status = '{1}'.", projText, projInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock);
                                // The status is checked against AcceptingNewData under the kernel
                                // write lock before any data is saved or reloaded.
                                projInfo.CheckProjectStatus_ReqProjectDataWriteLock(ProjectStatus.AcceptingNewData);
                            }
                            finally
                            {
                                m_KernelProjectDataLock.ExitWriteLock();
                            }


                            // Priprava a nahrani dat
                            proj = await AcceptProjectDataBackgroundTaskAndReturnCurrentProject(principalState, projInfo, projectContext, dataPoints, dataPList, deleteDataxOptions, deleteDataP, timeLimit);


                            // update projInfo
                            m_KernelProjectDataLock.EnterWriteLock();
                            try
                            {
                                // The entry is re-read after the reload, so the restart and the
                                // finally block work on the entry currently held in the active
                                // set.
                                projInfo = m_ActiveProjects_ReqKernelProjectDataLock.Get(projectId, true);
                                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "{0} - UploadingProjectData - 04b - Project status = '{1}'.", projText, projInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock);
                            }
                            finally
                            {
                                m_KernelProjectDataLock.ExitWriteLock();
                            }


                            // Novy start behu runtimu
                            if (projectWasRunning || forceStart)
                            {
                                m_KernelProjectDataLock.EnterWriteLock();
                                try
                                {
                                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "{0} - UploadingProjectData - 05 - Project status = '{1}'.", projText, projInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock);
                                    projInfo.CheckProjectStatus_ReqProjectDataWriteLock(ProjectStatus.AcceptingNewData);

                                    // The new runtime is built from the reloaded project and
                                    // attached before the start signal is set. The third argument
                                    // is true here, against false in StartProject.
                                    var projRuntime = new ProjectRuntime(projInfo, proj, m_Kernel);

                                    projInfo.ProjectRuntime_ReqProjectDataReaderWriterLock = projRuntime;
                                    projRuntime.SetStartSignal_ReqProjectDataWriteLock(RunCommand.ScheduledUTC, timeLimit, true);

                                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "{0} - UploadingProjectData - 06 - Project status = '{1}'.", projText, projInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock);
                                }
                                finally
                                {
                                    m_KernelProjectDataLock.ExitWriteLock();
                                }

                                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "{0} - UploadingProjectData done. Continuing with starting of project ...", projText);
                                // The start is awaited outside the lock, because it runs through
                                // DataPointCollectionRuntime and writes status under the lock
                                // itself.
                                await StartProjectBackgroundTask(userData, projInfo, timeLimit);
                            }
                        }
                        catch (Exception ex)
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "{0} - UploadingProjectData task failed. Exception: {1}", projText, ex);
                        }
                        finally
                        {
                            m_KernelProjectDataLock.EnterWriteLock();
                            try
                            {
                                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "{0} - UploadingProjectData - 07 - Project status = '{1}'.", projText, projInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock);
                                // The flag is only cleared if it is still set. For example,
                                // Stopped | AcceptingNewData becomes Stopped, but after a failed
                                // start, where StartProjectBackgroundTask wrote plain StartFailed,
                                // nothing changes.
                                if ((projInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock & ProjectStatus.AcceptingNewData) > 0)
                                {
                                    var clearedStatus = projInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock & ~ProjectStatus.AcceptingNewData;
                                    projInfo.SetProjectStatus_UseSetPropertyForAssignment_ReqProjectDataWriteLock(clearedStatus, proj);

                                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "{0} - UploadingProjectData - 08 - Project status = '{1}'.", projText, projInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock);
                                }
                            }
                            finally
                            {
                                m_KernelProjectDataLock.ExitWriteLock();
                            }
                        }
                    });

                    // UploadProjectData returns as soon as the task is registered; its outcome
                    // shows only in traces, status and diagnostics.
                    this.Kernel.BackgroundTaskRegister.Register(new BackgroundTaskItem
                    {
                        Task = task,
                        TaskDescription = $"AcceptProjectDataTask of project: {projectId}"
                    });
                }));
        }

        /// <summary>
        /// Spusteni behu projektu
        /// </summary>
        /// <param name="principalState"></param>
        /// <param name="projectId"></param>
        /// <param name="runCommand"></param>
        internal void StartProject(ScadaConnectedPrincipalState principalState, Guid projectId, RunCommand runCommand, DateTime timeLimitUtc)
        {
            // Identity captured for events and the background start.
            var userData = principalState?.Principal?.Identity;

            SetUpProjectCall(
                new ProjectCallParams(principalState, ProjectPermissionItem.EditProjectDataRightsCheck, projectId, true, DelegateCallOrigin.RemoteClient, delegate (DataOperationContext dataContext)
                {
                    // Identifikace projektu
                    var projInfo = m_ActiveProjects_ReqKernelProjectDataLock.Get(dataContext.ProjectId, true);
                    // A missing active entry is reported as ArgumentException with the project id.
                    if (projInfo == null)
                        throw new ArgumentException("No active project exists with ID: " + dataContext.ProjectId);
                    
                    // A start request for a project already running returns silently, without an
                    // error or event.
                    if (ProjectStatusChecker.IsRunning(projInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock))
                        return;

                    // Check status
                    projInfo.CheckProjectStatus_ReqProjectDataWriteLock(ProjectStatus.Stopped);
                    
                    var projectContext = dataContext as ProjectCallContext;

                    // Without data in LoadedOk state, an event is recorded for the project and a
                    // NotPossible ResponseException carrying the data status is thrown.
                    if (projectContext.Project_ButCanBeUsedOnlyAsReadOnlyStructure.DataStatus != ProjectDataStatus.LoadedOk)
                    {
                        m_Kernel.EventSystemRegister.AddNewEvent(projInfo.ProjectId, () => EventRecord.New(userData, "PROJECT_CONTROL_ERROR", "Start project failed. No valid data loaded."));
                        throw new ResponseException((int)GlobalResultCode.NotPossible, GlobalResultCode.NotPossible.ToString(), "Unable to start project ({0}) without valid data loaded. {1}.", dataContext.ProjectId, projectContext.Project_ButCanBeUsedOnlyAsReadOnlyStructure.DataStatus);
                    }
                   
                    //***********************************************************************
                    // Inicializace runtimu projektu
                    //***********************************************************************
                    if (projectContext.ProjectRuntime == null || projectContext.ProjectStatus == ProjectStatus.StartFailed)
                    {
                        var projRuntime = new ProjectRuntime(projInfo, projectContext.Project_ButCanBeUsedOnlyAsReadOnlyStructure, m_Kernel);
                        projInfo.ProjectRuntime_ReqProjectDataReaderWriterLock = projRuntime;
                        // Uses the caller's run command and deadline, unlike the upload restart,
                        // which always uses ScheduledUTC.
                        projRuntime.SetStartSignal_ReqProjectDataWriteLock(runCommand, timeLimitUtc, false);

                        //***********************************************************************
                        // Asynchronni volani metodu startovani projektu
                        //***********************************************************************
                        var projText = string.Format("Project '{0}'", projectId);
                        // StartProject returns once the task is registered; start failures are
                        // traced and reflected in the diagnostics and project status.
                        var task = Task.Run(async () =>
                        {
                            try
                            {
                                await StartProjectBackgroundTask(userData, projInfo, timeLimitUtc);
                            }
                            catch (Exception ex)
                            {
                                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "{0} - starting task failed. Exception: {1}", projText, ex);
                            }
                        });

                        this.Kernel.BackgroundTaskRegister.Register(new BackgroundTaskItem
                        {
                            Task = task,
                            TaskDescription = $"StartTask of project: {projectId}"
                        });
                    }
                    else
                    {
                        m_Kernel.EventSystemRegister.AddNewEvent(projInfo.ProjectId, () => EventRecord.New(userData, "PROJECT_CONTROL_ERROR", "Start project failed. Internal error."));
                        throw new InvalidOperationException("Internal exception - StartProject");
                    }
                }));
        }

        /// <summary>
        /// Starts one runtime and, in every outcome that passes the diagnostics gate, turns the
        /// DiagScada project status into the ProjectStatus flags under the write lock.
        /// </summary>
        private async Task StartProjectBackgroundTask(IRalrovoIdentity identity, ActiveProjectInfo activeProjInfo, DateTime timeLimitUtc)
        {
            var diagProject = Kernel.DiagScada.Projects[activeProjInfo.ProjectId];

            // If diagnostics refuse the start, the method returns without changing status; the
            // caller's finally blocks still run.
            if (!diagProject.CanBeginStarting())
                return;

            diagProject.ExpectedStatus = DiagExpectedStatus.Running;

            var rollbacked = false;

            // start
            var projectRuntimeSingleCollection = new List<ProjectRuntime>();
            // A single-element list, because both the runtime start and the rollback take a
            // collection.
            projectRuntimeSingleCollection.Add(activeProjInfo.ProjectRuntime_ReqProjectDataReaderWriterLock);
            try
            {
                await DataPointCollectionRuntime.ExecuteStartProjectBackgroundTask(projectRuntimeSingleCollection, m_Kernel, timeLimitUtc, identity);

                
            }
            catch (Exception ex)
            {
                try
                {
                    // The nested try keeps a failure while recording the diagnostic status from
                    // skipping the rollback and status update in finally.
                    diagProject.SetStatus(DiagStatus.FailedProject, ex);
                }
                catch { }
            }
            finally
            {
                // rollback (partial or total)
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Checking if partial ROLLBACK needed");

                // The rollback runs only when PrepareToStop(true) returns true. It gets its own 30
                // second deadline, independent of timeLimitUtc.
                if (diagProject.PrepareToStop(true))
                {
                    StopFailedProjectsOrParts(identity, projectRuntimeSingleCollection, DateTime.UtcNow.AddSeconds(30));
                    rollbacked = true;
                }

                // update kernel state

                m_KernelProjectDataLock.EnterWriteLock();
                try
                {
                    // Starting is cleared in every branch. For example, Starting |
                    // AcceptingNewData with diag Running becomes AcceptingNewData | LocalRun.
                    var newStatus = activeProjInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock & ~ProjectStatus.Starting;

                    switch (diagProject.Status)
                    {
                        case DiagStatus.Running:
                            newStatus |= ProjectStatus.LocalRun;
                            break;
                        case DiagStatus.Stopped:
                        case DiagStatus.InternalException:
                            // Replaces every flag, including AcceptingNewData, with StartFailed
                            // alone.
                            newStatus = ProjectStatus.StartFailed;
                            break;
                        // NotStarted keeps the previous flags minus Starting, without adding
                        // LocalRun.
                        case DiagStatus.NotStarted:
                            break;
                        default:
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Unexpected diag state '{0}' of project '{1}' after stopping from StartProjectBackgroundTask.",
                                diagProject.Status, activeProjInfo.ProjectId);
                            newStatus = ProjectStatus.StartFailed;
                            break;
                    }

                    // Takes the project from the runtime, so the status write uses the instance
                    // that was started.
                    var proj = activeProjInfo.ProjectRuntime_ReqProjectDataReaderWriterLock.Project;
                    activeProjInfo.SetProjectStatus_UseSetPropertyForAssignment_ReqProjectDataWriteLock(newStatus, proj);
                }
                catch { }
                finally
                {
                    m_KernelProjectDataLock.ExitWriteLock();
                }

                // Logged after the lock is released; the text records whether a rollback ran.
                diagProject.Log("PROJECT after start" + (rollbacked ? " (with partial rollback)" : " (no rollback needed)"));
            }
        }

        /// <summary>
        /// Stops one runtime and, in finally, sets the status, detaches the runtime and invalidates
        /// the data point rights tables under the write lock.
        /// </summary>
        private async Task StopProjectBackgroundTask(IRalrovoIdentity identity, ActiveProjectInfo activeProjInfo, DateTime timeLimitUtc, bool setAcceptingNewData = false)
        {
            var diagProject = Kernel.DiagScada.Projects[activeProjInfo.ProjectId];

            try
            {
                // The result of PrepareToStop is not checked here; the stop always proceeds.
                diagProject.PrepareToStop(false);
                diagProject.ExpectedStatus = DiagExpectedStatus.Stopped;
                
                await DataPointCollectionRuntime.ExecuteStopProjectBackgroundTask(new ProjectRuntime[] { activeProjInfo.ProjectRuntime_ReqProjectDataReaderWriterLock }, 
                                                                                  m_Kernel, 
                                                                                  timeLimitUtc, 
                                                                                  false, 
                                                                                  identity);
            }
            catch (Exception ex)
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "StopProjectBackgroundTask failed. Project: {0}\r\n{1}", activeProjInfo.ProjectId, ex.ToString());
                // A stop exception marks the diagnostic project InternalException, which the
                // finally block below turns into the StartFailed flag.
                diagProject.SetStatus(DiagStatus.InternalException, ex);
            }
            finally
            {
                // update kernel state

                m_KernelProjectDataLock.EnterWriteLock();
                try
                {
                    // The status is rebuilt from Stopped instead of edited, so LocalRun and
                    // Starting are dropped. For example, the upload path gives Stopped |
                    // AcceptingNewData, and a failed stop gives Stopped | AcceptingNewData |
                    // StartFailed.
                    var newStatus = ProjectStatus.Stopped;

                    if (setAcceptingNewData)
                        newStatus |= ProjectStatus.AcceptingNewData;

                    switch (diagProject.Status)
                    {
                        case DiagStatus.Stopped:
                            break;
                        case DiagStatus.InternalException:
                            newStatus |= ProjectStatus.StartFailed;
                            break;
                        default:
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Unexpected diag state '{0}' of project '{1}' after stopping from StopProjectBackgroundTask.",
                              diagProject.Status, activeProjInfo.ProjectId);
                            newStatus |= ProjectStatus.StartFailed;
                            break;
                    }

                    // Reads the project from the runtime before the runtime reference is cleared
                    // on the next line, so this order must hold.
                    activeProjInfo.SetProjectStatus_UseSetPropertyForAssignment_ReqProjectDataWriteLock(newStatus, activeProjInfo.ProjectRuntime_ReqProjectDataReaderWriterLock.Project);

                    activeProjInfo.ProjectRuntime_ReqProjectDataReaderWriterLock = null;
                    // Runs after the runtime is detached, so per-data-point rights are rebuilt on
                    // their next use.
                    activeProjInfo.InvalidateDpRightTables();

                }
                catch { }
                finally
                {
                    m_KernelProjectDataLock.ExitWriteLock();
                }

                // Logged after the lock is released, whatever the stop outcome.
                diagProject.Log("PROJECT after stop");
            }
        }

        /// <summary>
        /// Drops the project from DiagScada, saves the new data, reloads the project with a 30
        /// second deadline, then sets the status to exactly AcceptingNewData and returns the
        /// project taken from the collection.
        /// </summary>
        private async Task<Project> AcceptProjectDataBackgroundTaskAndReturnCurrentProject(ScadaConnectedPrincipalState principalState, 
            ActiveProjectInfo projInfo, ProjectCallContext dataContext,
            Shared.Data.DataPointsCollection dataPoints,
            IList<ProjectDataP> dataPList,
            DeleteDataxOptions deleteDataxOptions, bool deleteDataP, DateTime timeLimitUtc)
        {
            Project proj = null;

            try
            {
                // remove potentially corrupted project from DiagScada
                Kernel.DiagScada.Projects.RemoveProject(dataContext.ProjectId);

                // save new data to db
                await SaveDataPointsToPersistentStoreAsync(principalState?.Principal?.Identity,
                    dataContext.ProjectId, dataContext.ProjectName,
                    dataPoints,
                    dataPList,
                    deleteDataP);

                // reload project from db
                ReloadProjectData(principalState, dataContext.ProjectId, true, 
                    deleteDataxOptions, DateTime.UtcNow.AddSeconds(30));
                // Leaving proj null makes the finally block read the project currently stored in
                // the collection, under the write lock.
                proj = null;
            }
            catch (Exception e)
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Error during accepting project data: {0}", e.ToString());
                // A save or reload failure is recorded only as the diagnostic load status. The
                // upload goes on, and its restart uses whatever project the collection then holds.
                Kernel.DiagScada.Projects[dataContext.ProjectId].LoadDataStatus = DiagProjectLoadStatus.InternalException;
            }
            finally
            {
                m_KernelProjectDataLock.EnterWriteLock();
                try
                {
                    if (proj == null)
                        proj = m_Projects_ReqKernelProjectDataLock[projInfo.ProjectId];

                    // Assigns AcceptingNewData alone, replacing any flags the stop left, such as
                    // StartFailed.
                    projInfo.SetProjectStatus_UseSetPropertyForAssignment_ReqProjectDataWriteLock(ProjectStatus.AcceptingNewData, proj);
                }
                catch { }
                finally
                {
                    m_KernelProjectDataLock.ExitWriteLock();
                }
            }

           

            return proj;
        }

        /// <summary>
        /// Looks up the active entry under the exclusive lock, so the lookup cannot interleave with
        /// status writes. The second argument is false here, where the other lookups pass true.
        /// </summary>
        internal ActiveProjectInfo TryGetActiveProjectInfo(Guid projectId)
        {
            m_KernelProjectDataLock.EnterWriteLock();
            try
            {
                return m_ActiveProjects_ReqKernelProjectDataLock.Get(projectId, false);
            }
            finally
            {
                m_KernelProjectDataLock.ExitWriteLock();
            }
        }
    }
}
