using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.ServerMonitor;
using RALROVO.SCADA.Server.Alarms;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.SCADA.Server.Runtime;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Exceptions;
using RALROVO.SCADA.Shared.Kernel;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace RALROVO.SCADA.Server.Data
{
    /// <summary>
    /// Provides the public interface to the SCADA server kernel.
    /// </summary>
    public partial class KernelData
    {
        #region Project control and status members

        /// <summary>
        /// Stops project execution.
        /// </summary>
        /// <param name="principalState">The current authentication principal state.</param>
        /// <param name="projectId">The project to stop by.</param>
        /// <param name="deleteDataxOptions">Whether to also delete DataX files afterwards.</param>
        /// <param name="timeLimitUtc">Project stopping is generally an asynchronuous process.
        /// This limit is to avoid indefinite waiting and to detect deadlocked threads.</param>
        /// <exception cref="ArgumentException">Thrown if a project with <paramref name="projectId"/> is not (and was not) loaded.</exception>
        /// <exception cref="InvalidProjectIdException">No project with this ID is loaded (maybe it was, but not anymore).</exception>
        internal void StopProject(ScadaConnectedPrincipalState principalState, Guid projectId, DeleteDataxOptions deleteDataxOptions, DateTime timeLimitUtc)
        {
            var identity = principalState?.Principal?.Identity;

            // The write lock with FromWithinOfLock keeps the status check and the stop signal under one
            // exclusive kernel lock, so two concurrent stop calls cannot both find the project
            // started.
            SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.EditProjectDataRightsCheck, projectId, true, DelegateCallOrigin.FromWithinOfLock,
                dataContext =>
                {
                    var activeProjInfo = m_ActiveProjects_ReqKernelProjectDataLock.Get(dataContext.ProjectId, true);
                    if (activeProjInfo == null)
                        throw new ArgumentException("No active project existst with ID: " + dataContext.ProjectId);

                    // maybe already stopped?
                    if (ProjectStatusChecker.IsStopped(activeProjInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock))
                        return;

                    // ...so assume project is started
                    activeProjInfo.CheckProjectStatus_ReqProjectDataWriteLock(ProjectStatus.LocalRun);

                    var projectCallContext = dataContext as ProjectCallContext;
                    var projectRuntime = projectCallContext.ProjectRuntime;

                    var projText = $"Project '{projectId}'";
                    if (projectRuntime != null)
                    {
                        // The stop signal is set while still under the lock, before the background
                        // work starts. This way other callers see the stop request at once.
                        projectRuntime.SetStopSignal_ReqProjectDataWriteLock(timeLimitUtc);
                        // The task is not awaited, so StopProject returns while stopping, chart
                        // cache removal and file deletion continue in the background.
                        var task = Task.Run(async () =>
                        // NOTE:  Task + async + await are needed because 1) we need to begin this process and 2) NOT wait before the below call stack returns
                        {
                            try
                            {
                                // The order is: stop runtime, drop cached charts, delete DataX
                                // files. Files are only deleted after the project has stopped, and
                                // nothing later runs if stopping throws.
                                await StopProjectBackgroundTask(principalState.Principal.Identity, activeProjInfo, timeLimitUtc, false);

                                m_Kernel.GetProjectsDataCache.RemoveProjectChartsFromCache(projectId, true);

                                DeleteDataxFiles(projectId, deleteDataxOptions).Wait();
                            }
                            catch (Exception e)
                            {
                                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} - stopping task failed. Exception: {1}",
                                    projText, e);
                            }
                        });
                        // Registering the task lets the kernel track the running stop operation,
                        // which would otherwise be detached.
                        m_Kernel.BackgroundTaskRegister.Register(new Shared.Runtime.BackgroundTaskItem()
                        {
                            Task = task,
                            TaskDescription = $"StopTask of project: {projectId}"
                        });
                    }
                    else
                    {
                        // Without a runtime, the failure is recorded as a project event for the
                        // user's identity and then raised to the caller.
                        m_Kernel.EventSystemRegister.AddNewEvent(activeProjInfo.ProjectId, () => EventRecord.New(identity, "PROJECT_CONTROL_ERROR",
                            "Stop project failed. Internal error."));

                        throw new InvalidOperationException("Inner exception - StopProject");
                    }
                }));
        }

        /// <summary>
        /// Deletes project-specified DataX file(s) tied to project ID (DataX for project link). This is an asynchronuous background operation.
        /// </summary>
        /// <param name="projectId">Id of project tied to the DataX file.</param>
        /// <param name="options">Which files we want to delete, can be only DataX, DataX Alarms or both.</param>
        internal async Task DeleteDataxFiles(Guid projectId, DeleteDataxOptions options)
        {
            if (options.deleteDataX)
            {
                ScadaDataId id = ScadaDataId.ForProjectFile(projectId, DataxPropsFileExtension);
                // With the name cleared, the id is not bound to a single named file, so the
                // deletion covers the project's files with this extension.
                id.Name = null;
                DeleteFilesResult result = await m_Kernel.Storage.DeleteFilesAsync(id, default(DeleteFilesOptions));
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Deleted {0} datax files of project '{1}'.", result.FoundAndDeletedCount, projectId);
            }
            // The two options are independent; both, one or neither kind of file may be deleted,
            // one after the other.
            if (options.deleteDataXAlarms)
            {
                ScadaDataId id = ScadaDataId.ForProjectFile(projectId, DataxAlarmsFileExtension);
                id.Name = null;
                DeleteFilesResult result = await m_Kernel.Storage.DeleteFilesAsync(id, default(DeleteFilesOptions));
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Deleted {0} datax_alarms files of project '{1}'.", result.FoundAndDeletedCount, projectId);
            }
        }
        #endregion Project control and status members

        #region Data operations

        private static void SerializeValues(IWriter responseWriter, PrincipalBase principal, IRalrovoSerializable vals)
        {
            var writerPars = new SerializationParameters();
            // These parameters make the serializer write only values, with the principal available
            // to the serialized objects.
            writerPars.SetData("SerOnlyValues", true);
            writerPars.SetData("SerPrincip", principal);
            responseWriter.SerializationParameters = writerPars;

            // NOTE: you can pass a single object, even an "array", they're all treated as objects - at least that's how Serialize() handles it
            responseWriter.WriteRoot("http://dev.vendor.example/scada/datapoints", "values",
                vals);
        }

        /// <summary>
        /// Gets all data point values data of the specified project.
        /// </summary>
        /// <param name="principalState">The current authenticated principal state.</param>
        /// <param name="projId">Project ID to read values of.</param>
        /// <param name="currentServerTime">The current server time. Usually this time is passed, not calculated at the time of method's call.</param>
        /// <param name="changeTimeLimit">Only values altered after this time limit (relative to <paramref name="currentServerTime"/>) are returned.
        /// (If method execution takes long, the real server time will be greater than the <paramref name="currentServerTime"/>.)
        /// <paramref name="currentServerTime"/> is used mainly for this parameter and to fill in the return value.</param>
        /// <param name="propsToSerialize">Fields values of which to include in data points state serialization.</param>
        /// <param name="offset">Number of data point to skip. Zero based.</param>
        /// <param name="count">Number of data points requested. Values above 1000 are reduced to 1000. Can not be smaller than 1. Response may contain fewer values.</param>
        /// <param name="responseWriter">Serializer for the response values. One way serialization.</param>
        /// <exception cref="UnauthorizedAccessException">Unauthorized access to the specified project's data.</exception>
        /// <exception cref="ArgumentOutOfRangeException">offset less than zero - or - count less than or equal to zero.</exception>
        /// <exception cref="InvalidProjectIdException">No project with the specified ID exists.</exception>
        internal void GetProjectValues(ScadaConnectedPrincipalState principalState, Guid projId,
            DateTime currentServerTime, DateTime changeTimeLimit,
            string[] propsToSerialize, int offset, int count, IWriter responseWriter)
        {
            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset");
            if (count <= 0)
                throw new ArgumentOutOfRangeException("count");


            // OutsideOfLock makes the delegate run after the kernel lock is released, so filtering and
            // serialization do not hold the kernel project data lock.
            SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projId, false, DelegateCallOrigin.OutsideOfLock,
                dataContext =>
                {
                    // The 1000 cap is applied inside the delegate after the argument checks, so a
                    // request for 5000 is silently served as at most 1000.
                    count = Math.Min(count, 1000);
                    int currentOffset = offset;

                    var projCallContext = dataContext as ProjectCallContext;

                    if (projCallContext == null || projCallContext.DataCache == null)
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "projCallContext ({0}) or projCallContext.dataCache ({1}) is null; project={2}",
                            projCallContext == null, projCallContext?.DataCache == null, projCallContext?.ProjectId);
                        throw new NullReferenceException("Project call context or project data chache is NULL");
                    }

                    // The descriptor array is already limited to data points the principal may
                    // see, so offsets are positions within that filtered view. They can shift when
                    // the user's rights change.
                    var dpDesc = projCallContext.DataCache.GetReferenceToAvailableDataPointDescriptions(); // Has data point rights filtering!
                    var includedDps = new List<DataPoint>(Math.Max(20, count / 4)); // inital minimum 20
                    if (dpDesc != null)
                    {
                        // Scanning stops either when enough changed points were taken or at the
                        // end of the rights-filtered descriptors. currentOffset is then the index
                        // of the first descriptor not examined, which is the next page's offset.
                        // For example, with offset 0 and count 2, matches at 0 and 3 leave
                        // currentOffset at 4.
                        for (; count > 0 && currentOffset < dpDesc.Length; currentOffset++)
                        {
                            var dp = dpDesc[currentOffset].Dp;
                            // Points unchanged since changeTimeLimit are skipped but still advance
                            // currentOffset, so the offset is an index into all visible
                            // descriptors, not into the returned values.
                            if (dp.LastChange_WillLockSyncLockForAlarmAndBlockAccess >= changeTimeLimit)
                            {
                                includedDps.Add(dp);
                                count--;
                            }
                        }
                    }

                    // -1 tells the client that every descriptor was examined and there is no
                    // further page.
                    if (dpDesc == null || currentOffset == dpDesc.Length)
                        currentOffset = -1;

                    // The hash of the user's rights changes goes with the values so the client can
                    // tell when its view of the data points has changed.
                    var userRightsChangesHash = UserRightsChangesCache.GetInstance.GetUserProjectsDPRightsChangesHash(principalState.Principal.Id, projId).Item1;
                    var allValues = new DataPointValues(dataContext.ProjectId, userRightsChangesHash, currentServerTime, includedDps.ToArray(), propsToSerialize, currentOffset);
                    SerializeValues(responseWriter, principalState.Principal, allValues);
                }));
        }

        internal void GetProjectValuesExplicitly(ScadaConnectedPrincipalState principalState, string serverState,
            DateTime currentServerTime, DateTime changeTimeLimit,
            DataPointsOfProject[] projsAndDataPoints, string[] propsToSerialize, int offset, int count,
            IWriter responseWriter)
        {
            var wholeResponse = new ExplicitDataPointValues(currentServerTime);

            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset");
            if (count <= 0)
                throw new ArgumentOutOfRangeException("count");

            wholeResponse.ServerState = serverState;

            // The count is capped once for the whole request, and the cap is shared by all listed
            // projects.
            count = Math.Min(count, 1000);
            bool finished = false;
            int currentOffset = 0, accumulatedCount = 0;
            // Each project is set up and checked separately, so an unknown or unauthorized project
            // ID aborts the whole request with an exception.
            for (int projIdi = 0; projIdi < projsAndDataPoints.Length; projIdi++)
            {
                SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projsAndDataPoints[projIdi].ProjId, false, DelegateCallOrigin.OutsideOfLock,
                    dataContext =>
                    {
                        var dpIds = projsAndDataPoints[projIdi].DpIds;
                        List<DataPoint> includedDps = null;

                        for (int dpIdi = 0; dpIdi < dpIds.Length; dpIdi++)
                        {
                            var dp = dataContext.ProjectData[dpIds[dpIdi]];
                            if (dp != null && dataContext.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem)
                            )
                            {
                                // currentOffset is counted across all requested projects together,
                                // and only for points that exist and that the user may view. The
                                // post-increment counts a point even when the change-time test
                                // then rejects it, so offset skips visible points regardless of
                                // change time.
                                if (currentOffset++ >= offset &&
                                    dp.LastChange_WillLockSyncLockForAlarmAndBlockAccess >= changeTimeLimit)
                                {
                                    // The first match beyond count sets finished. That point is
                                    // not added, and NextOffset becomes its global index. For
                                    // example, with count 2, a third match at index 7 raises
                                    // currentOffset to 8 and sets NextOffset to 7.
                                    if ((finished = (++accumulatedCount > count)) == false)
                                    {
                                        if (includedDps == null)
                                            includedDps = new List<DataPoint>(50);
                                        includedDps.Add(dp);
                                    }
                                    else
                                    {
                                        wholeResponse.NextOffset = currentOffset - 1;
                                    }
                                }
                            }

                            // The break leaves the data point loop of this project. The check
                            // after SetUpProjectCall then stops the loop over projects.
                            if (finished)
                                break;
                        }
                        if (includedDps != null)
                        {
                            var userRightsChangesHash = UserRightsChangesCache.GetInstance.GetUserProjectsDPRightsChangesHash(principalState.Principal.Id, dataContext.ProjectId).Item1;
                            wholeResponse.Values.Add(new DataPointValues(dataContext.ProjectId, userRightsChangesHash, currentServerTime,
                                includedDps.ToArray(), propsToSerialize));
                        }
                    }
                ));

                if (finished)
                    break;
            }
            SerializeValues(responseWriter, principalState.Principal, wholeResponse);
        }


        /// <summary>
        /// Gets the number of the projects loaded into the server kernel.
        /// </summary>
        /// 
        /// <remarks>Note that Count == 0 does not mean that method GetProjects will always return an empty result.
        /// Informs <see cref="IReadOnlyCollection{T}"/>.</remarks>
        internal int ProjectCount
        {
            get
            {
                m_KernelProjectDataLock.EnterReadLock();
                try
                {
                    return m_Projects_ReqKernelProjectDataLock.Count;
                }
                finally
                {
                    m_KernelProjectDataLock.ExitReadLock();
                }
            }
        }

        internal int ActiveProjectCount_CheckLocalRunStatus
        {
            get
            {
                // we use the data structures because they are easier to access (they 're in the memory)

                m_KernelProjectDataLock.EnterReadLock();
                try
                {
                    int nActive = 0;

                    for (int i = 0; i < m_Projects_ReqKernelProjectDataLock.Count; i++)
                    {
                        // Each loaded project is looked up in the active project table by ID, and
                        // only those whose status counts as running are counted. The whole count
                        // is taken under one read lock, so the set cannot change while counting.
                        if (ProjectStatusChecker.IsRunning(m_ActiveProjects_ReqKernelProjectDataLock.Get(m_Projects_ReqKernelProjectDataLock.Projects.ElementAt(i).Id, true).ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock))
                            ++nActive;
                    }

                    return nActive;
                }
                finally
                {
                    m_KernelProjectDataLock.ExitReadLock();
                }
            }
        }

        #endregion Data operations

        #region Misc

        /// <summary>
        /// Determines whether the specified project is loaded into the kernel.
        /// </summary>
        /// <param name="projectId">Project ID.</param>
        /// <returns>true when the specified project is loaded, otherwise false.</returns>
        internal bool ProjectLoaded(Guid projectId)
        {
            m_KernelProjectDataLock.EnterReadLock();
            try
            {
                // The read lock makes this a snapshot; the project may be unloaded right after it
                // returns.
                return m_Projects_ReqKernelProjectDataLock.Projects.Any(p => p.Id == projectId);
            }
            finally
            {
                m_KernelProjectDataLock.ExitReadLock();
            }
        }
        #endregion Misc

        #region Server alarms

        internal void GetAlarms(ScadaConnectedPrincipalState principalState, string serverState, DateTime serverTime,
            Guid[] projIds, int offset, int count, DateTime changesFrom, bool pendingOnly, IWriter responseWriter, 
            Action<CurrentAlarmItem, string> customActionOnAdd = null)
        {
            var allAlar = GetAlarms(principalState, serverState, serverTime, projIds, offset, count, changesFrom, pendingOnly, customActionOnAdd);

            responseWriter.WriteRoot("http://dev.vendor.example/scada/datapoints", "alarms", allAlar);
        }

        internal CurrentAlarms GetAlarms(ScadaConnectedPrincipalState principalState, string serverState, DateTime serverTime,
            Guid[] projIds, int offset, int count, DateTime changesFrom, bool pendingOnly, Action<CurrentAlarmItem, string> customActionOnAdd = null)
        {
            return GetAlarms_INTERNAL(principalState, serverState, serverTime, projIds, offset, count, changesFrom, pendingOnly, customActionOnAdd);
        }

        internal CurrentAlarms GetAlarms_NO_CHECK_CREDENTIALS_ALL_DPS(string serverState, DateTime serverTime,
            Guid[] projIds, int offset, int count, DateTime changesFrom, bool pendingOnly, Action<CurrentAlarmItem, string> customActionOnAdd = null)
        {
            return GetAlarms_INTERNAL(null, serverState, serverTime, projIds, offset, count, changesFrom, pendingOnly, customActionOnAdd);
        }

        private CurrentAlarms GetAlarms_INTERNAL(ScadaConnectedPrincipalState principalState, string serverState, DateTime serverTime,
            Guid[] projIds, int offset, int count, DateTime changesFrom, bool pendingOnly, Action<CurrentAlarmItem, string> customActionOnAdd)
        {
            if (count <= 0)
                throw new ArgumentOutOfRangeException("count");

            count = Math.Min(count, 1000); // Restrict to max 1000 responses

            var allAlar = new CurrentAlarms();
            allAlar.ServerState = serverState;
            allAlar.ServerTime = serverTime;

            int nextOffset;

            IDataFilter filter = new AlarmsDataFilter(changesFrom, pendingOnly);
            Action<Guid, string, ExtendedDpDescriptor> add = (projId, projDataVersion, dpDescriptor) =>
            {
                // The alarm status comes from how the descriptor matched the filter, not from a
                // fresh read of the data point.
                var alarmItem = new CurrentAlarmItem(projId, dpDescriptor.Descriptor.Dp.Id, AlarmsDataFilter.GetAlarmStatus(dpDescriptor.SuitabilityResult));
                allAlar.Alarms.Add(alarmItem);

                customActionOnAdd?.Invoke(alarmItem, projDataVersion);
            };

            // A null principal skips all project and data point rights checks; only the
            // NO_CHECK_CREDENTIALS entry point passes null.
            if (principalState != null) { 
                FilterDataPoints(principalState, projIds, true, offset, count, out nextOffset, filter, add);
            	} 
            else {
                FilterDataPoints_NO_CHECK_CREDENTIALS_ALL_DPS(projIds, true, offset, count, out nextOffset, filter, add);
            	}
            allAlar.NextOffset = nextOffset;
            return allAlar;
        }



        /// <summary>
        /// Retrieves filtered data point descriptors.
        /// </summary>
        /// <param name="principalState">The principal; must NOT be null.</param>
        /// <param name="projIds">IDs of projects to filter within. If null, all projects principal can access are filtered.
        /// Projects the principal has no rights to access are silently skipped.</param>
        /// <param name="alarmDpsOnly">If set to <c>true</c>, then only alarm data point are filtered, otherwise all.</param>
        /// <param name="offset">Data point offset to start with - 0 based.</param>
        /// <param name="count">Maximum number of data point descriptors to return.</param>
        /// <param name="nextOffset">-1 or index of the first not-included datapoint = new offset to pass to this method or
        /// method <see cref="FilterDataPoints_NO_CHECK_CREDENTIALS_ALL_DPS"/> in the next iteration.</param>
        /// <param name="filter">The filter to use. Data points passing the filter may be included in the response, data points
        /// failing will not be included in the response. If null, no filtering occurs (thus all data points of the specified
        /// projects are returned).</param>
        /// <param name="add">Called for every data point passing the filter; must not be null.</param>
        /// <exception cref="ArgumentNullException"><paramref name="add"/> is null.</exception>
        internal void FilterDataPoints(ScadaConnectedPrincipalState principalState, Guid[] projIds, bool alarmDpsOnly, int offset, int count,
            out int nextOffset, IDataFilter filter, Action<Guid, string, ExtendedDpDescriptor> add)
        {
            FilterDataPoints_INTERNAL(principalState, projIds, alarmDpsOnly, offset, count, out nextOffset, filter, add);
        }

        /// <summary>
        /// Retrieves filtered data point descriptors. Unlike the overload <see cref="FilterDataPoints"/>, no credentials are checked
        /// at this call: All data points are considered available - no security rights filtering is done.
        /// All principals can access all data points.
        /// </summary>
        /// <param name="projIds">IDs of projects to filter within.</param>
        /// <param name="alarmDpsOnly">If set to <c>true</c>, then only alarm data point are filtered, otherwise all.</param>
        /// <param name="offset">Data point offset to start with - 0 based.</param>
        /// <param name="count">Maximum number of data point descriptors to return.</param>
        /// <param name="nextOffset">-1 or index of the first not-included datapoint = new offset to pass to this method or
        /// method <see cref="FilterDataPoints"/> in the next iteration.</param>
        /// <param name="filter">The filter to use. Data points passing the filter may be included in the response, data points
        /// failing will not be included in the response. If null, no filtering occurs (thus all data points of the specified
        /// projects are returned).</param>
        /// <param name="add">Called for every data point passing the filter; must not be null.</param>
        /// <exception cref="ArgumentNullException"><paramref name="add"/> is null.</exception>
        internal void FilterDataPoints_NO_CHECK_CREDENTIALS_ALL_DPS(Guid[] projIds, bool alarmDpsOnly, int offset, int count,
            out int nextOffset, IDataFilter filter, Action<Guid, string, ExtendedDpDescriptor> add)
        {
            FilterDataPoints_INTERNAL(null, projIds, alarmDpsOnly, offset, count, out nextOffset, filter, add);
        }

        private void FilterDataPoints_INTERNAL(ScadaConnectedPrincipalState principalState, Guid[] projIds, bool alarmDpsOnly, int offset, int count,
            out int nextOffset, IDataFilter filter, Action<Guid, string, ExtendedDpDescriptor> add)
        {
            if (add == null)
                throw new ArgumentNullException("add");
            if (count <= 0)
                throw new ArgumentOutOfRangeException("count");

            // -1 means no further page; it is only replaced when a project overflows the requested
            // count.
            nextOffset = -1;

            // The upper limit here is 5000, while GetAlarms_INTERNAL already caps at 1000 before
            // calling, so for alarms the smaller limit applies.
            count = Math.Min(count, 5000); // Restrict to max 5000 responses

            var tmp = new List<ExtendedDpDescriptor>(100);
            var dummyOffsetOut = 0;

            List<DataOperationContext> projCallContexts = null;

            if (principalState != null)
                projCallContexts = GetProjectCallContexts(principalState, ProjectPermissionItem.ViewProjectRightsCheck,
                projIds != null ? projIds : null);
            else
                projCallContexts = GetProjectCallContexts_NO_CHECK_CREDENTIALS_ALL_DPS(projIds);


            // Projects are walked in ID order so that the same offset lands on the same data
            // points on every paging call, whatever order the kernel list holds them in.
            foreach (var projCallContext in projCallContexts.OrderBy(cc => cc.ProjectId))
            {
                var pcc = projCallContext as ProjectCallContext;
                tmp.Clear();

                if (pcc == null || pcc.DataCache == null)
                {
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "projCallContext ({0}) or projCallContext.dataCache ({1}) is null; project={2}",
                        pcc == null, pcc?.DataCache == null, pcc?.ProjectId);
                    throw new NullReferenceException("Project call context or project data chache is NULL");
                }

                // Asking the cache for one more descriptor than still wanted shows whether more
                // matches exist. If it returns count + 1 items, count goes to -1, the extra item
                // is dropped and nextOffset points at it. For example, with 10 wanted and 11
                // returned, the 11th becomes the start of the next page.
                pcc.DataCache.FillFilteredDpDescriptors(tmp, alarmDpsOnly, offset, ref dummyOffsetOut, count + 1, filter); // count + 1 because there are inner checks
                // count now holds how many descriptors may still be added from the following
                // projects. A negative value means this project filled the page.
                count -= tmp.Count;
                bool countCountedDown = false;
                if (count < 0)
                {
                    tmp.RemoveAt(tmp.Count - 1);
                    // dummyOffsetOut is advanced by the cache past the extra descriptor, so
                    // subtracting one gives the index of the first descriptor that was not added.
                    nextOffset = dummyOffsetOut - 1;
                    countCountedDown = true;
                }
                

                for (int i = 0; i < tmp.Count; i++)
                   add(pcc.ProjectId, pcc.ProjectData.DataVersion, tmp[i]);

                // Once the page is full, later projects are not queried at all, and nextOffset
                // keeps the value set above. If every project fits, nextOffset stays -1.
                if (countCountedDown)
                    break;
            }
        }



        #endregion Server alarms


        #region SetUpProjectCall

        internal void SetUpProjectCall(ProjectCallParams callParams)
        {
            SetUpProjectCall_INTERNAL(callParams);
        }

        internal void SetUpProjectCall_NO_CHECK_CREDENTIALS_ALL_DPS(ProjectCallParams callParams)
        {
            // Clearing both the rights callback and the principal makes SetUpProjectCall_INTERNAL
            // skip the rights table and build an unrestricted context.
            callParams.ProjectAccessGrantedCalledFromKernelDataLock = null;
            callParams.PrincipalState = null;

            SetUpProjectCall_INTERNAL(callParams);
        }

        private void SetUpProjectCall_INTERNAL(ProjectCallParams callParams)
        {
            ProjectCallContext projCallContext = null;
            if (callParams.UseWriteLock)
                m_KernelProjectDataLock.EnterWriteLock();
            else
                m_KernelProjectDataLock.EnterReadLock();
            try
            {
                Project project = m_Projects_ReqKernelProjectDataLock[callParams.ProjectId];
                if (project == null)
                    throw new InvalidProjectIdException(callParams.ProjectId, "Invalid Project ID: " + XmlConvert.ToString(callParams.ProjectId));

                GenericEffectiveRightsTable projectRightsTable = null;
                // Rights are checked only when both a callback and a principal are present. If
                // either is null, the project is accessed without rights filtering.
                if (callParams.ProjectAccessGrantedCalledFromKernelDataLock != null && callParams.PrincipalState != null)
                {
                    projectRightsTable = m_ProjectRights_ReqKernelProjectDataLock.GetRightsTable_ReqKernelProjectDataLock(
                        callParams.PrincipalState,
                        m_Projects_ReqKernelProjectDataLock,
                        projId => m_ActiveProjects_ReqKernelProjectDataLock.Get(projId, true),
                        projId => m_Kernel.GetProjectsDataCache.GetProjectChartsAsync(Kernel, projId).Result,
                        m_Kernel.SystemModules, m_Kernel);
                    // An explicitly requested project that the user may not access throws here,
                    // unlike GetProjectCallContexts_INTERNAL, which silently skips it.
                    if (!(callParams.ProjectAccessGrantedCalledFromKernelDataLock(project, projectRightsTable)))
                        throw new UnauthorizedAccessException("Unauthorized access to project " + callParams.ProjectId);
                }
                ActiveProjectInfo activeProjInfo = m_ActiveProjects_ReqKernelProjectDataLock.Get(project.Id, true);

                if (callParams.ProjectAccessGrantedCalledFromKernelDataLock != null && callParams.PrincipalState != null)
                {
                    projCallContext = CreateProjectCallContext_ReqKernelProjectDataLock(callParams, projectRightsTable, project, activeProjInfo);
                }
                else // no check credentials/rights
                {
                    projCallContext = CreateProjectCallContext_NO_CHECK_CREDENTIALS_ALL_DPS_ReqKernelProjectDataLock(project, activeProjInfo);
                }

                // Every origin but OutsideOfLock runs while the kernel lock is still held, so the
                // operation must not take the same lock in a way that conflicts with it.
                if (callParams.CallOrigin != DelegateCallOrigin.OutsideOfLock)
                    callParams.Operation(projCallContext); // call the operation (long synchronous method)
            }
            finally
            {
                if (callParams.UseWriteLock)
                    m_KernelProjectDataLock.ExitWriteLock();
                else
                    m_KernelProjectDataLock.ExitReadLock();
            }
            // OutsideOfLock operations run only if setup succeeded, after the lock is released. The
            // context they receive was built under the lock but is used outside it.
            if (callParams.CallOrigin == DelegateCallOrigin.OutsideOfLock)
            {
                callParams.Operation(projCallContext);
            }
        }

        #endregion SetUpProjectCall


        /// <summary>
        /// Retrieves project call contexts associated with the specified principal.
        /// </summary>
        /// <param name="principalState">The principal state.</param>
        /// <returns>The list of project call contexts associated with the principals.</returns>
        internal List<DataOperationContext> GetProjectCallContexts(ScadaConnectedPrincipalState principalState,
            CheckProjectRightsCallback projectAccessGrantedCalledFromKernelDataLock, Guid[] projectIds)
        {
            return GetProjectCallContexts_INTERNAL(principalState, projectAccessGrantedCalledFromKernelDataLock, projectIds);
        }

        internal List<DataOperationContext> GetProjectCallContexts_NO_CHECK_CREDENTIALS_ALL_DPS(Guid[] projectIds)
        {
            return GetProjectCallContexts_INTERNAL(null, null, projectIds);
        }

        private List<DataOperationContext> GetProjectCallContexts_INTERNAL(ScadaConnectedPrincipalState principalState,
            CheckProjectRightsCallback projectAccessGrantedCalledFromKernelDataLock, Guid[] projectIds)
        {
            var retVal = new List<DataOperationContext>(20);
            m_KernelProjectDataLock.EnterReadLock();
            try
            {
                foreach (var project in m_Projects_ReqKernelProjectDataLock.Projects)
                {
                    // Null projectIds means all loaded projects. Requested IDs that are not loaded
                    // are ignored without an error.
                    if (projectIds != null && !Array.Exists(projectIds, x => x == project.Id))
                        continue;

                    GenericEffectiveRightsTable projectRightsTable = null;
                    if (projectAccessGrantedCalledFromKernelDataLock != null && principalState != null)
                    {
                        projectRightsTable = m_ProjectRights_ReqKernelProjectDataLock.GetRightsTable_ReqKernelProjectDataLock(
                            principalState,
                            m_Projects_ReqKernelProjectDataLock,
                            projId => m_ActiveProjects_ReqKernelProjectDataLock.Get(projId, true),
                            projId => m_Kernel.GetProjectsDataCache.GetProjectChartsAsync(Kernel, projId).Result,
                            m_Kernel.SystemModules, m_Kernel);
                        // Projects the principal may not access are left out of the result instead
                        // of raising an error.
                        if (!(projectAccessGrantedCalledFromKernelDataLock(project, projectRightsTable)))
                            continue;
                    }

                    var activeProjInfo = m_ActiveProjects_ReqKernelProjectDataLock.Get(project.Id, true);
                    ProjectCallContext context = null;

                    if (projectAccessGrantedCalledFromKernelDataLock != null && principalState != null) { 
                        // A fresh ProjectCallParams with no operation is built only to carry the
                        // principal and rights callback into context creation.
                        context = CreateProjectCallContext_ReqKernelProjectDataLock(new ProjectCallParams(principalState,
                            projectAccessGrantedCalledFromKernelDataLock, project.Id, false, DelegateCallOrigin.OutsideOfLock, null),
                            projectRightsTable, project, activeProjInfo);
                        } 
                    else {
                        context = CreateProjectCallContext_NO_CHECK_CREDENTIALS_ALL_DPS_ReqKernelProjectDataLock(project, activeProjInfo);
                        }

                    retVal.Add(context);
                }
            }
            finally
            {
                m_KernelProjectDataLock.ExitReadLock();
            }

            return retVal;
        }


        #region ProjectCallContext members

        private ProjectCallContext CreateProjectCallContext_ReqKernelProjectDataLock(ProjectCallParams callParams,
            GenericEffectiveRightsTable projectRightsTable, Project project, ActiveProjectInfo projectInfo)
        {
            return CreateProjectCallContext_ReqKernelProjectDataLock_INTERNAL(new Tuple<ProjectCallParams, GenericEffectiveRightsTable>(callParams, projectRightsTable), project, projectInfo);
        }


        #endregion ProjectCallContext members
    }
}
