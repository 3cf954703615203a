/*
 * Records alarm status changes of running projects as incident history in structured storage, and
 * answers paged queries over that history. ProjectStarting subscribes to the alarm event of every
 * data point that has an alarm and loads the project's opened incidents into an in-memory map
 * keyed by project and point; ProjectStopping unsubscribes and drops those map entries. The event
 * handler only queues each change, and a repeating timer drains the queue. When a queued change
 * carries a different IncidentId than the map holds, a new incident row is inserted and the
 * previous one is updated as closed, and every change is then stored as a data row under its
 * incident's storage Id. Three reader-writer locks guard the event queue, the upload queue and the
 * incident map, and a flag under a plain lock keeps timer runs from overlapping.
 */
namespace RALROVO.SCADA.Modules.Notifications.Service
{
    #region Using directives
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;
    using RALROVO.SCADA.Modules.Notifications.Shared.Data;
    using System.Threading;
    using System.Threading.Tasks;
    using RALROVO.StructuredStorage.Shared;
    using RALROVO.SCADA.Modules.Notifications.Shared.RemoteData;
    using NotificationsAlarmState = RALROVO.SCADA.Modules.Notifications.Shared.Data.NotificationsAlarmState;
    using RALROVO.SCADA.Shared;
    using RALROVO.SCADA.Shared.Data;
    #endregion

    public class AlarmHistoryManager : IDisposable
    {
        /// <summary>
        /// Owning module, passed to the StoreStatisticsOperator that wraps each storage call made
        /// by this class.
        /// </summary>
        NotificationModule m_NotificationModule;
        /// <summary>
        /// Queue of alarm status changes, keyed by project Id, then point Id, with entries in the
        /// order the event handler appended them. The handler appends under the write lock, and a
        /// timer drain removes exactly the entries it snapshotted, so changes that arrive while a
        /// drain is running survive to the next tick.
        /// </summary>
        Dictionary<Guid, Dictionary<Guid, List<NotificationsAlarmHistoryIncidentDataWithIncident>>> m_DataToProcessFromEvent;
        readonly ReaderWriterLockSlim m_DataToProcessFromEventLock;
        /// <summary>
        /// Second queue, nested like the event queue but keyed first by a Guid that the drain loop
        /// calls reqId; CheckDataToProcessFromHistoryUpload reads it only under its read lock.
        /// </summary>
        Dictionary<Guid, Dictionary<Guid, List<NotificationsAlarmHistoryIncidentData>>> m_DataToProcessFromHistoryUpload;
        readonly ReaderWriterLockSlim m_DataToProcessFromHistoryUploadLock;
        /// <summary>
        /// Last known incident per project and point, used to decide whether a status change
        /// continues that incident or starts a new one. Entries are copies of what is written to
        /// storage, and their Id is filled in from the storage row once the insert has returned.
        /// </summary>
        Dictionary<Guid, Dictionary<Guid, NotificationsAlarmHistoryIncident>> m_NotificationsAlarmHistoryIncidents;
        readonly ReaderWriterLockSlim m_NotificationsAlarmHistoryIncidentsLock;
        /// <summary>
        /// Auto-resetting timer whose Elapsed handler drains both queues; it is stopped and
        /// released in Dispose.
        /// </summary>
        System.Timers.Timer m_CheckDataToProcess;
        /// <summary>
        /// Set when a tick starts draining and cleared in that tick's finally, so a tick that finds
        /// it set returns without doing any work.
        /// </summary>
        bool m_IsCheckDataToProcessRuning;
        readonly object m_IsCheckDataToProcessRuningLock;
        /// <summary>
        /// Largest number of incident Ids put into one OR filter when GetIncidents loads data rows;
        /// 120 incidents are queried in batches of 50, 50 and 20.
        /// </summary>
        private const int MAXRecordsToFilter = 50;
        IStructuredStorageClientFacade m_StructuredStorageClientFacade;
        /// <summary>
        /// Nullable token handed to every BeginOperationForCentralStorageAsync call made here.
        /// </summary>
        CancellationToken? m_CancellationToken;

        /// <summary>
        /// Serves a remote paging request by asking the storage query for one row more than
        /// requested. If that extra row comes back, a further page exists, so NextOffset is set and
        /// the extra row is dropped; otherwise NextOffset stays -1. ServerTime is the UTC time at
        /// which the response was built.
        /// </summary>
        public async Task<GetAlarmHistoryResponse> GetIncidents(GetAlarmHistoryRequest request)
        {
            // Get the actual data
            int countToStore = request.Count + 1;
            int nextOffset = -1;
            Dictionary<Guid, Guid[]> projectFilter = new Dictionary<Guid, Guid[]>();
            // ToDictionary throws an ArgumentException when two entries share a ProjectId. A null
            // or empty DpIds array later means the whole project, with no point restriction.
            if (request.ProjectFilter != null && request.ProjectFilter.Count() > 0)
            {
                projectFilter = request.ProjectFilter.ToDictionary(pf => pf.ProjectId, pf => pf.DpIds);
            }
            if (request.ProjectIds != null && request.ProjectIds.Length > 0)
            {
                // Plain project Ids are added as whole-project entries only when the project is
                // not already listed in ProjectFilter, so an explicit point list for a project
                // wins over naming it in ProjectIds. When both inputs are empty, the filter stays
                // empty and no project restriction is applied.
                foreach (Guid pid in request.ProjectIds.Where(pid => !projectFilter.ContainsKey(pid)).ToArray())
                {
                    projectFilter.Add(pid, null);
                }
            }
            // A From or To left at DateTime.MinValue is passed as null, which drops that bound
            // from the time-window filter. fillData is true, so each incident comes back with its
            // data rows attached.
            var incidents = await this.GetIncidents(
                null,
                null,
                projectFilter,
                request.From == DateTime.MinValue ? null : new DateTime?(request.From),
                request.To == DateTime.MinValue ? null : new DateTime?(request.To),
                request.Offset,
                countToStore,
                true);
            // Example: with Offset 20 and Count 10, 11 rows are requested from offset 20. If 11
            // arrive, NextOffset becomes 30 and only the first 10 are returned; if 7 arrive, all 7
            // are returned and NextOffset stays -1.
            if (incidents.Count() == countToStore)
            {
                nextOffset = request.Offset + request.Count;
                incidents = incidents.Take(request.Count);
            }
            return new GetAlarmHistoryResponse
            {
                Incidents = incidents.ToList(),
                NextOffset = nextOffset,
                ServerTime = DateTime.UtcNow
            };
        }

        public void UploadAlarmHistory(UploadAlarmsToHistoryRequest request)
        {
            throw new NotImplementedException("UploadAlarmHistory is not implemented");
        }

        /// <summary>
        /// The timer is started before the constructor returns, so ticks begin one interval later
        /// even if no project has started yet; such ticks just snapshot empty queues. With no
        /// synchronizing object, System.Timers.Timer raises Elapsed on thread-pool threads, and its
        /// Interval setter rejects values of zero or less.
        /// </summary>
        public AlarmHistoryManager(Double checkDataToProcessIntervalMs, IStructuredStorageClientFacade structuredStorageClientFacade, CancellationToken? cancellationToken, NotificationModule notificationModule)
        {
            m_NotificationModule = notificationModule;
            m_DataToProcessFromEvent = new Dictionary<Guid, Dictionary<Guid, List<NotificationsAlarmHistoryIncidentDataWithIncident>>>();
            m_DataToProcessFromEventLock = new ReaderWriterLockSlim();

            m_DataToProcessFromHistoryUpload = new Dictionary<Guid, Dictionary<Guid, List<NotificationsAlarmHistoryIncidentData>>>();
            m_DataToProcessFromHistoryUploadLock = new ReaderWriterLockSlim();

            m_NotificationsAlarmHistoryIncidents = new Dictionary<Guid, Dictionary<Guid, NotificationsAlarmHistoryIncident>>();
            m_NotificationsAlarmHistoryIncidentsLock = new ReaderWriterLockSlim();
            m_IsCheckDataToProcessRuning = false;
            m_IsCheckDataToProcessRuningLock = new object();

            m_StructuredStorageClientFacade = structuredStorageClientFacade;
            m_CancellationToken = cancellationToken;

            m_CheckDataToProcess = new System.Timers.Timer();
            m_CheckDataToProcess.AutoReset = true;
            m_CheckDataToProcess.Interval = checkDataToProcessIntervalMs;
            m_CheckDataToProcess.Elapsed += new ElapsedEventHandler(CheckDataToProcess);
            m_CheckDataToProcess.Start();

            ScadaServerTraceSource.Engine.TraceInformation("AlarmHistoryManager instantiated");
        }

        /// <summary>
        /// Attaches the queueing handler to each point's alarm and seeds the incident map from
        /// storage, so that changes continuing an already opened incident are recognised as such
        /// after a restart.
        /// </summary>
        public void ProjectStarting(Project project)
        {
            // A null project, a missing point collection or zero points means no subscription and
            // no incidents loaded.
            if (project != null && project.DataPointsCollection != null && project.DataPointsCollection.DpCount > 0)
            {
                // Only points with an alarm object are subscribed; the same selection is used
                // again in ProjectStopping to unsubscribe.
                DataPoint[] dps = project.DataPointsCollection.DataPoints.Where(dp => dp.Alarm != null).ToArray();
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.ProjectStarting: projId={0}, dpCount={1}", project.Id, dps.Length);
                foreach (DataPoint dp in dps)
                {
                    ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, " - AlarmHistoryManager.ProjectStarting: dpId={0}, dpName={1}", dp.Id, dp.Name);
                    dp.Alarm.AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock += new AlarmStatusChangedDelegate(Alarm_AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock);
                }

                // The write lock is held across the storage query so that a timer drain, which
                // needs the upgradeable read lock, waits until the opened incidents are in the
                // map. Changes queued during the load are therefore judged against the loaded
                // incidents rather than against an empty map.
                m_NotificationsAlarmHistoryIncidentsLock.EnterWriteLock();
                try
                {
                    Dictionary<Guid, Guid[]> projectFilter = new Dictionary<Guid, Guid[]>(1);
                    projectFilter.Add(project.Id, null);
                    // The asynchronous query is waited on with .Result, blocking this thread. It
                    // asks for opened incidents of this project only, with no time bounds and no
                    // paging.
                    IEnumerable<NotificationsAlarmHistoryIncident> openedIncidents = this.GetIncidents(null, NotificationsAlarmHistoryIncidentState.Opened, projectFilter, null, null, null, null, true).Result;
                    foreach (NotificationsAlarmHistoryIncident inc in openedIncidents)
                    {
                        if (!m_NotificationsAlarmHistoryIncidents.ContainsKey(inc.ProjectId))
                        {
                            m_NotificationsAlarmHistoryIncidents.Add(inc.ProjectId, new Dictionary<Guid, NotificationsAlarmHistoryIncident>());
                        }
                        // Assignment through the indexer means that if storage returns two opened
                        // incidents for one point, the one read last stays in the map.
                        m_NotificationsAlarmHistoryIncidents[inc.ProjectId][inc.PointId] = inc;
                    }
                    ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.ProjectStarting: opened incidents loaded, projId={0}, incCount={1}", project.Id, openedIncidents.Count());
                }
                finally
                {
                    m_NotificationsAlarmHistoryIncidentsLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Reverses ProjectStarting for the project's alarm points: the alarm event is detached and
        /// the point's entry is dropped from the incident map.
        /// </summary>
        public void ProjectStopping(Project project)
        {
            if (project != null && project.DataPointsCollection != null && project.DataPointsCollection.DpCount > 0)
            {
                DataPoint[] dps = project.DataPointsCollection.DataPoints.Where(dp => dp.Alarm != null).ToArray();
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.ProjectStopping: projId={0}, dpCount={1}", project.Id, dps.Length);
                foreach (DataPoint dp in dps)
                {
                    // Changes this handler has already queued for the project are not removed
                    // here; they remain in the event queue for the next drain.
                    dp.Alarm.AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock -= Alarm_AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock;
                }

                m_NotificationsAlarmHistoryIncidentsLock.EnterWriteLock();
                try
                {
                    foreach (DataPoint dp in dps)
                    {
                        // Only point entries are removed, so the project key can remain as an
                        // empty inner dictionary. The following trace reports the number of alarm
                        // points, not the number of entries actually removed.
                        if (m_NotificationsAlarmHistoryIncidents.ContainsKey(project.Id))
                        {
                            m_NotificationsAlarmHistoryIncidents[project.Id].Remove(dp.Id);
                        }
                    }
                    ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.ProjectStopping: opened incidents removed, projId={0}, incCount={1}", project.Id, dps.Length);
                }
                finally
                {
                    m_NotificationsAlarmHistoryIncidentsLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Runs on the alarm's own thread and only appends a record to the event queue, with no
        /// storage I/O, so the alarm code waits for nothing but the queue's write lock. StoredTime
        /// is the UTC time of queueing; it orders the changes later and becomes the Start of a new
        /// incident and the End of the one it closes.
        /// </summary>
        void Alarm_AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock(DataPoint dp, AlarmStatus alarmStatus)
        {
            ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.Alarm_AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock: projId={0}, dpId={1}, alarmStatus.State={2}", dp.ParentProject.Id, dp.Id, alarmStatus.State);
            m_DataToProcessFromEventLock.EnterWriteLock();
            try
            {
                // Inner dictionaries and lists are created on first use for a project or point;
                // the drain removes them again once they are empty.
                if (!m_DataToProcessFromEvent.ContainsKey(dp.ParentProject.Id))
                {
                    m_DataToProcessFromEvent.Add(dp.ParentProject.Id, new Dictionary<Guid, List<NotificationsAlarmHistoryIncidentDataWithIncident>>());
                    ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.Alarm_AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock: projectAdded");
                }
                if (!m_DataToProcessFromEvent[dp.ParentProject.Id].ContainsKey(dp.Id))
                {
                    m_DataToProcessFromEvent[dp.ParentProject.Id].Add(dp.Id, new List<NotificationsAlarmHistoryIncidentDataWithIncident>());
                    ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.Alarm_AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock: dpAdded");
                }
                // PointStateSys keeps the converted flags and PointState their enum text. For
                // example, Active plus Acknowledged is stored as both flags, and its ToString
                // gives the combined flag names.
                NotificationsAlarmState alarmState = ConvertAlarmState(alarmStatus.State);
                List<NotificationsAlarmHistoryIncidentDataWithIncident> incidentData = m_DataToProcessFromEvent[dp.ParentProject.Id][dp.Id];
                incidentData.Add(new NotificationsAlarmHistoryIncidentDataWithIncident()
                {
                    AcknowledgedTime = alarmStatus.AcknowledgedTime,
                    Importance = alarmStatus.Importance,
                    LogLine = alarmStatus.LogLine,
                    MemoryAppearedTime = alarmStatus.MemoryAppearedTime,
                    OccurredTime = alarmStatus.OccurredTime,
                    PointState = alarmState.ToString(),
                    PointStateSys = alarmState,
                    StoredTime = DateTime.UtcNow,
                    User = alarmStatus.User,
                    IncidentId = alarmStatus.IncidentId
                });
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.Alarm_AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock: dataAdded");
            }
            finally
            {
                m_DataToProcessFromEventLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Timer tick. The flag is tested and set under a lock, so when a previous tick is still
        /// draining, this tick skips its work instead of waiting for its turn.
        /// </summary>
        async void CheckDataToProcess(object sender, ElapsedEventArgs e)
        {
            Boolean runProcess = false;
            lock (m_IsCheckDataToProcessRuningLock)
            {
                if (m_IsCheckDataToProcessRuning == false)
                {
                    runProcess = true;
                    m_IsCheckDataToProcessRuning = true;
                }
            }

            if (runProcess)
            {
                try
                {
                    // The upload queue is drained before the event queue. Both methods log and
                    // swallow their own exceptions, and the finally still clears the flag if
                    // anything escapes, so a failed tick does not block later ticks.
                    await this.CheckDataToProcessFromHistoryUpload();
                    await this.CheckDataToProcessFromEvent();
                }
                finally
                {
                    lock (m_IsCheckDataToProcessRuningLock)
                    {
                        m_IsCheckDataToProcessRuning = false;
                    }
                }
            }
        }

        /// <summary>
        /// Drains the event queue point by point. Each change either continues the point's current
        /// incident or opens a new one and closes the previous one; the changes are then written as
        /// data rows, and only after that are they removed from the queue.
        /// </summary>
        async Task CheckDataToProcessFromEvent()
        {
            try
            {
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.CheckDataToProcessFromEvent: START");
                m_DataToProcessFromEventLock.EnterReadLock();
                Dictionary<Guid, Dictionary<Guid, NotificationsAlarmHistoryIncidentDataWithIncident[]>> dataToProcess;
                try
                {
                    // The snapshot copies every entry and sorts each point's list by StoredTime,
                    // so the changes for one point are applied in time order. The read lock is
                    // released before any storage await, so the event handler can keep appending
                    // during the drain.
                    dataToProcess = m_DataToProcessFromEvent.ToDictionary(x => x.Key,
                                                                                        x => x.Value.ToDictionary(y => y.Key,
                                                                                                                  y => y.Value.Select(d => d.Copy()).OrderBy(d => d.StoredTime).ToArray()));
                    ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.CheckDataToProcessFromEvent: dataToProcess.Count={0}", dataToProcess?.Count);
                }
                finally
                {
                    m_DataToProcessFromEventLock.ExitReadLock();
                }
                foreach (var projectIdWithValues in dataToProcess)
                {
                    foreach (var dpIdWithValues in projectIdWithValues.Value)
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.CheckDataToProcessFromEvent: START process incData for projectId={0} and dpId={1} in count={2}", projectIdWithValues.Key, dpIdWithValues.Key, dpIdWithValues.Value.Length);
                        // Data rows to write for this point, grouped by the storage Id of the
                        // incident they belong to.
                        Dictionary<uint, List<NotificationsAlarmHistoryIncidentData>> incidentDataToStore = new Dictionary<uint, List<NotificationsAlarmHistoryIncidentData>>();
                        foreach (NotificationsAlarmHistoryIncidentDataWithIncident incData in dpIdWithValues.Value)
                        {
                            NotificationsAlarmHistoryIncident incidentToClose = null;
                            NotificationsAlarmHistoryIncident incidentToCreate = null;
                            NotificationsAlarmHistoryIncident incidentWithoutChange = null;
                            NotificationsAlarmHistoryIncident previousIncident = null;
                            // An upgradeable read lock lets this thread inspect the map and then
                            // enter the write lock without releasing it first. Only one thread at
                            // a time can hold it, while plain readers may still run.
                            m_NotificationsAlarmHistoryIncidentsLock.EnterUpgradeableReadLock();
                            try
                            {
                                // Example: the map holds incident A, and the changes arrive as A,
                                // A, B. The two A changes leave the map untouched, while B creates
                                // a new opened incident and closes A.
                                if (IsIncidentGoingToChange_NeedToIncidentReadLock(projectIdWithValues.Key, dpIdWithValues.Key, incData))
                                {
                                    // The new incident starts at the StoredTime of the change that
                                    // opened it; its storage Id is still unset here and is filled
                                    // in by SetNewIncident.
                                    incidentToCreate = new NotificationsAlarmHistoryIncident()
                                    {
                                        IncidentId = incData.IncidentId,
                                        PointId = dpIdWithValues.Key,
                                        ProjectId = projectIdWithValues.Key,
                                        State = NotificationsAlarmHistoryIncidentState.Opened,
                                        Start = incData.StoredTime
                                    };

                                    if (m_NotificationsAlarmHistoryIncidents.ContainsKey(projectIdWithValues.Key) && m_NotificationsAlarmHistoryIncidents[projectIdWithValues.Key].ContainsKey(dpIdWithValues.Key))
                                    {
                                        previousIncident = m_NotificationsAlarmHistoryIncidents[projectIdWithValues.Key][dpIdWithValues.Key];
                                        // The closed copy ends at the same StoredTime at which the
                                        // new incident starts, so consecutive incidents for a
                                        // point meet without a gap.
                                        incidentToClose = previousIncident.Copy();
                                        incidentToClose.End = incData.StoredTime;
                                        incidentToClose.State = NotificationsAlarmHistoryIncidentState.Closed;
                                        m_NotificationsAlarmHistoryIncidentsLock.EnterWriteLock();
                                        try
                                        {
                                            m_NotificationsAlarmHistoryIncidents[projectIdWithValues.Key].Remove(dpIdWithValues.Key);    //remove the closed incident
                                            // The map receives a copy of the new incident, so the
                                            // storage Id written back by SetNewIncident into
                                            // incidentToCreate has to be copied into the map entry
                                            // separately further down.
                                            m_NotificationsAlarmHistoryIncidents[projectIdWithValues.Key][dpIdWithValues.Key] = incidentToCreate.Copy();
                                        }
                                        finally
                                        {
                                            m_NotificationsAlarmHistoryIncidentsLock.ExitWriteLock();
                                        }
                                    }
                                    else
                                    {
                                        m_NotificationsAlarmHistoryIncidentsLock.EnterWriteLock();
                                        try
                                        {
                                            if (!m_NotificationsAlarmHistoryIncidents.ContainsKey(projectIdWithValues.Key))
                                            {
                                                m_NotificationsAlarmHistoryIncidents.Add(projectIdWithValues.Key, new Dictionary<Guid, NotificationsAlarmHistoryIncident>());
                                            }
                                            if (!m_NotificationsAlarmHistoryIncidents[projectIdWithValues.Key].ContainsKey(dpIdWithValues.Key))
                                            {
                                                // The placeholder added here is replaced straight
                                                // away by the assignment below; the point only needs
                                                // to exist as a key at this moment.
                                                m_NotificationsAlarmHistoryIncidents[projectIdWithValues.Key].Add(dpIdWithValues.Key, new NotificationsAlarmHistoryIncident());
                                            }
                                            m_NotificationsAlarmHistoryIncidents[projectIdWithValues.Key][dpIdWithValues.Key] = incidentToCreate.Copy();
                                        }
                                        finally
                                        {
                                            m_NotificationsAlarmHistoryIncidentsLock.ExitWriteLock();
                                        }
                                    }
                                }
                                else
                                {
                                    // For an unchanged incident, a copy of the current map entry
                                    // is taken; its storage Id is where this change's data row
                                    // will be filed.
                                    incidentWithoutChange = m_NotificationsAlarmHistoryIncidents[projectIdWithValues.Key][dpIdWithValues.Key].Copy();
                                }
                            }
                            finally
                            {
                                // All locks on the map are released before the storage awaits
                                // below, because a ReaderWriterLockSlim must be exited on the
                                // thread that entered it, and an await may resume on a different
                                // thread.
                                m_NotificationsAlarmHistoryIncidentsLock.ExitUpgradeableReadLock();
                            }
                            if (incidentToCreate != null)
                            {
                                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.CheckDataToProcessFromEvent: START SetNewIncident for projectId={0} and dpId={1}", projectIdWithValues.Key, dpIdWithValues.Key);
                                try
                                {
                                    await this.SetNewIncident(incidentToCreate);
                                }
                                catch
                                {
                                    // The insert did not complete, so the map is put back to the
                                    // incident it held before this change.
                                    m_NotificationsAlarmHistoryIncidentsLock.EnterWriteLock();
                                    try
                                    {
                                        if (previousIncident != null)
                                        {
                                            m_NotificationsAlarmHistoryIncidents[projectIdWithValues.Key][dpIdWithValues.Key] = previousIncident;
                                        }
                                        else
                                        {
                                            m_NotificationsAlarmHistoryIncidents[projectIdWithValues.Key].Remove(dpIdWithValues.Key);
                                        }
                                    }
                                    finally
                                    {
                                        m_NotificationsAlarmHistoryIncidentsLock.ExitWriteLock();
                                    }
                                    // The rethrow reaches the outer catch: the error is logged,
                                    // the rest of this drain is abandoned, and this point's queued
                                    // changes stay in the queue so the next tick retries them
                                    // against the restored map. Points finished earlier in the
                                    // same drain have already been removed from the queue.
                                    throw;
                                }
                                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.CheckDataToProcessFromEvent: END SetNewIncident for projectId={0} and dpId={1}", projectIdWithValues.Key, dpIdWithValues.Key);
                                m_NotificationsAlarmHistoryIncidentsLock.EnterWriteLock();
                                try
                                {
                                    // The storage Id assigned by the insert is copied into the map
                                    // entry, so later changes that continue this incident are
                                    // filed under the new row.
                                    m_NotificationsAlarmHistoryIncidents[projectIdWithValues.Key][dpIdWithValues.Key].Id = incidentToCreate.Id;
                                }
                                finally
                                {
                                    m_NotificationsAlarmHistoryIncidentsLock.ExitWriteLock();
                                }
                                ScadaServerTraceSource.Engine.TraceInformation("New incident was OPENED; Incident={0}, ProjectId={1}, PointId={2}", incidentToCreate.IncidentId, incidentToCreate.ProjectId, incidentToCreate.PointId);
                            }
                            // The previous incident is closed only after the new one has been
                            // inserted, and the row to update is identified by the storage Id held
                            // in the copy.
                            if (incidentToClose != null)
                            {
                                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.CheckDataToProcessFromEvent: START UpdateIncident (CLOSE) for projectId={0} and dpId={1}", projectIdWithValues.Key, dpIdWithValues.Key);
                                await this.UpdateIncident(incidentToClose);
                                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.CheckDataToProcessFromEvent: END UpdateIncident (CLOSE) for projectId={0} and dpId={1}", projectIdWithValues.Key, dpIdWithValues.Key);
                                ScadaServerTraceSource.Engine.TraceInformation("Incident was CLOSED; Incident={0}, ProjectId={1}, PointId={2}", incidentToClose.IncidentId, incidentToClose.ProjectId, incidentToClose.PointId);
                            }
                            // Example: the map holds incident A with storage Id 7, and the changes
                            // are e1 and e2 for A, then e3 for B. If the insert of B returns Id 8,
                            // the grouping becomes 7 holding e1 and e2, and 8 holding e3.
                            NotificationsAlarmHistoryIncident incSaveChildInto = incidentToCreate ?? incidentWithoutChange;
                            if (!incidentDataToStore.ContainsKey(incSaveChildInto.Id))
                            {
                                incidentDataToStore.Add(incSaveChildInto.Id, new List<NotificationsAlarmHistoryIncidentData>());
                            }
                            incidentDataToStore[incSaveChildInto.Id].Add(incData);
                            incidentToClose = null;
                            incidentToCreate = null;
                            incidentWithoutChange = null;
                        }
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.CheckDataToProcessFromEvent: END process incData for projectId={0} and dpId={1} in count={2}", projectIdWithValues.Key, dpIdWithValues.Key, dpIdWithValues.Value.Length);
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.CheckDataToProcessFromEvent: START SetNewIncidentData, incidentDataToStore.Length={0} for project={1} and dpId={2}", incidentDataToStore?.Count, projectIdWithValues.Key, dpIdWithValues.Value);
                        // All data rows for this point go to storage in a single insert, covering
                        // every incident touched by the batch.
                        await this.SetNewIncidentData(incidentDataToStore);
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.CheckDataToProcessFromEvent: END SetNewIncidentData, incidentDataToStore.Length={0} for project={1} and dpId={2}", incidentDataToStore?.Count, projectIdWithValues.Key, dpIdWithValues.Value);
                        m_DataToProcessFromEventLock.EnterWriteLock();
                        try
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.CheckDataToProcessFromEvent: START clear dataToProcess, dataToProcess.Length={0} for project={1} and dpId={2}", dataToProcess?.Count, projectIdWithValues.Key, dpIdWithValues.Key);
                            // Removing as many entries as were snapshotted works because the event
                            // handler only ever appends, so the first entries in the list are the
                            // ones just processed, and any changes that arrived meanwhile remain.
                            // Emptied inner and outer dictionaries are removed so that later
                            // snapshots skip finished points and projects.
                            m_DataToProcessFromEvent[projectIdWithValues.Key][dpIdWithValues.Key].RemoveRange(0, dpIdWithValues.Value.Length);
                            if (m_DataToProcessFromEvent[projectIdWithValues.Key][dpIdWithValues.Key].Count == 0)
                            {
                                m_DataToProcessFromEvent[projectIdWithValues.Key].Remove(dpIdWithValues.Key);
                            }
                            if (m_DataToProcessFromEvent[projectIdWithValues.Key].Count == 0)
                            {
                                m_DataToProcessFromEvent.Remove(projectIdWithValues.Key);
                            }
                            ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.CheckDataToProcessFromEvent: START clear dataToProcess, dataToProcess.Length={0} for project={1} and dpId={2}", dataToProcess?.Count, projectIdWithValues.Key, dpIdWithValues.Key);
                        }
                        finally
                        {
                            m_DataToProcessFromEventLock.ExitWriteLock();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are only traced here and not rethrown, so the timer keeps firing and
                // later ticks retry whatever is still in the queue.
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AlarmHistoryManager.CheckDataToProcessFromEvent ERROR:" + exc.ToString());
            }
            finally
            {
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "AlarmHistoryManager.CheckDataToProcessFromEvent: END");
            }
        }

        /// <summary>
        /// Copies the keys at each level under a separate short read lock, so no lock is held
        /// between steps. Errors are traced and swallowed, and the method returns an already
        /// completed task because it awaits nothing.
        /// </summary>
        Task CheckDataToProcessFromHistoryUpload()
        {
            try
            {
                Guid[] reqProcesses;
                m_DataToProcessFromHistoryUploadLock.EnterReadLock();
                try
                {
                    reqProcesses = m_DataToProcessFromHistoryUpload.Keys.ToArray();
                }
                finally
                {
                    m_DataToProcessFromHistoryUploadLock.ExitReadLock();
                }
                foreach (Guid reqId in reqProcesses)
                {
                    Guid[] pointIds;

                    m_DataToProcessFromHistoryUploadLock.EnterReadLock();
                    try
                    {
                        pointIds = m_DataToProcessFromHistoryUpload[reqId].Keys.ToArray();
                    }
                    finally
                    {
                        m_DataToProcessFromHistoryUploadLock.ExitReadLock();
                    }
                    foreach (Guid dpId in pointIds)
                    {
                        m_DataToProcessFromHistoryUploadLock.EnterReadLock();
                        try
                        {
                            NotificationsAlarmHistoryIncidentData[] incidentDataArray = m_DataToProcessFromHistoryUpload[reqId][dpId].Select(d => d.Copy()).OrderBy(d => d.StoredTime).ToArray();
                        }
                        finally
                        {
                            m_DataToProcessFromHistoryUploadLock.ExitReadLock();
                        }
                        throw new NotImplementedException("CheckDataToProcessFromHistoryUpload is not implemented");
                    }
                }
            }
            catch (Exception exc)
            {
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AlarmHistoryManager.CheckDataToProcessFromHistoryUpload ERROR:" + exc.ToString());
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Decides whether a queued change starts a new incident: true when the map has no entry
        /// for the project or the point, or when the stored IncidentId differs from the change's.
        /// The caller must hold at least a read lock on the incident map, as the method reads it
        /// without locking.
        /// </summary>
        Boolean IsIncidentGoingToChange_NeedToIncidentReadLock(Guid projectId, Guid dpId, NotificationsAlarmHistoryIncidentDataWithIncident incidentData)
        {
            return
                !m_NotificationsAlarmHistoryIncidents.ContainsKey(projectId) ||
                !m_NotificationsAlarmHistoryIncidents[projectId].ContainsKey(dpId) ||
                m_NotificationsAlarmHistoryIncidents[projectId][dpId].IncidentId != incidentData.IncidentId;
        }

        /// <summary>
        /// Translates the alarm flags into notification flags. Memory, Active and Acknowledged
        /// carry over unchanged, while Ok is kept only when neither Memory nor Active is set. For
        /// example, Active with Ok gives Active, Acknowledged with Ok gives Acknowledged with Ok,
        /// and no flags at all gives the default value.
        /// </summary>
        NotificationsAlarmState ConvertAlarmState(AlarmState alarmState)
        {
            NotificationsAlarmState result = default(NotificationsAlarmState);
            Boolean isNormal = false;
            if (alarmState.HasFlag(AlarmState.Memory))
            {
                result |= NotificationsAlarmState.Memory;
                isNormal = true;
            }
            if (alarmState.HasFlag(AlarmState.Active))
            {
                result |= NotificationsAlarmState.Active;
                isNormal = true;
            }
            if (alarmState.HasFlag(AlarmState.Acknowledged))
            {
                result |= NotificationsAlarmState.Acknowledged;
            }
            if (!isNormal && alarmState.HasFlag(AlarmState.Ok))
            {
                result |= NotificationsAlarmState.Ok;
            }
            return result;
        }

        /// <summary>
        /// Releases the timer through Dispose(true) and suppresses finalization for this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool m_Disposed;

        // The bulk of the clean-up code is implemented in Dispose(bool)
        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing once the instance has been marked as disposed.
            if (m_Disposed)
                return;

            if (disposing)
            {
                if (m_CheckDataToProcess != null)
                {
                    // The timer is stopped before the handler is detached. Detaching with a new
                    // delegate instance works because delegates compare equal by target and
                    // method. A tick that is already running carries on to its end.
                    m_CheckDataToProcess.Stop();
                    m_CheckDataToProcess.Elapsed -= new ElapsedEventHandler(CheckDataToProcess);
                    m_CheckDataToProcess.Dispose();
                    m_CheckDataToProcess = null;
                }
            }

            m_Disposed = true;
        }

        /// <summary>
        /// Reads incidents from storage with optional filters, where a null argument drops that
        /// filter, then pages the rows and optionally loads their data rows in batches. Results are
        /// keyed by storage row Id while they are being collected, and the storage operation is
        /// ended whether the read succeeds or fails.
        /// </summary>
        public async Task<IEnumerable<NotificationsAlarmHistoryIncident>> GetIncidents(Guid? incidentId, NotificationsAlarmHistoryIncidentState? incidentState, Dictionary<Guid, Guid[]> projectFilter, DateTime? changedFrom, DateTime? changedTo, int? offset, int? count, bool fillData)
        {
            Dictionary<Int32, NotificationsAlarmHistoryIncident> result = new Dictionary<Int32, NotificationsAlarmHistoryIncident>();
            using (new StoreStatisticsOperator("GetIncidents", m_NotificationModule))
            {
                try
                {
                    // The operation names both tables in its first list, whereas the write methods
                    // pass null there and name their table in the second list.
                    var operation = (await m_StructuredStorageClientFacade.BeginOperationForCentralStorageAsync(new string[] { "AlarmHistoryIncident", "AlarmHistoryIncidentData" }, null, m_CancellationToken)).Data;
                    try
                    {
                        List<SSFilter> filterList = new List<SSFilter>();
                        if (incidentId != null)
                        {
                            // All collected conditions are combined with AND when the reader is
                            // built.
                            filterList.Add(SSFilter.EQ("IncidentId", incidentId.Value));
                        }
                        if (incidentState != null)
                        {
                            filterList.Add(SSFilter.EQ("State", (Int32)incidentState));
                        }
                        // Projects are combined with OR. A project with points becomes ProjectId
                        // AND (PointId OR ...), and a project without points matches on ProjectId
                        // alone. Example: project P with points x and y, plus project Q with no
                        // points, gives (P and (x or y)) or Q.
                        if (projectFilter != null && projectFilter.Count > 0)
                        {
                            List<SSFilter> projOrList = new List<SSFilter>();
                            foreach (KeyValuePair<Guid, Guid[]> projectPoints in projectFilter)
                            {
                                if (projectPoints.Value != null && projectPoints.Value.Length > 0)
                                {
                                    projOrList.Add(SSFilter.And(SSFilter.EQ("ProjectId", projectPoints.Key),
                                                                SSFilter.Or(projectPoints.Value.Select(f => SSFilter.EQ("PointId", f)).ToArray())));
                                }
                                else
                                {
                                    projOrList.Add(SSFilter.EQ("ProjectId", projectPoints.Key));
                                }
                            }
                            filterList.Add(SSFilter.ApplyIf(projOrList.Count > 0, SSFilter.Or(projOrList.ToArray())));
                        }
                        // Time window. With only From, an incident matches if it ended at or after
                        // From, or if it is still opened. With only To, it matches if it started
                        // at or before To. With both bounds, it matches if its End or its Start
                        // lies inside the window, or if it spans the whole window. Example for
                        // 10:00 to 11:00: 9:30–10:15, 10:30–12:00 and 9:00–12:00 match, while
                        // 8:00–9:00 does not.
                        if (changedFrom != null && changedTo == null)
                        {
                            filterList.Add(SSFilter.Or(SSFilter.GTE("End", changedFrom.Value),
                                                       SSFilter.EQ("State", (Int32)NotificationsAlarmHistoryIncidentState.Opened)));
                        }
                        else if (changedFrom == null && changedTo != null)
                        {
                            filterList.Add(SSFilter.LTE("Start", changedTo.Value));
                        }
                        else if (changedFrom != null && changedTo != null)
                        {
                            filterList.Add(SSFilter.Or(SSFilter.And(SSFilter.GTE("End", changedFrom.Value),
                                                                    SSFilter.LTE("End", changedTo.Value)),
                                                       SSFilter.And(SSFilter.GTE("Start", changedFrom.Value),
                                                                    SSFilter.LTE("Start", changedTo.Value)),
                                                       SSFilter.And(SSFilter.LTE("Start", changedFrom.Value),
                                                                    SSFilter.GTE("End", changedTo.Value))));
                        }

                        // Rows are read back by column position, so the projection order must stay
                        // aligned with the GetInt32, GetGuid and GetDateTime indexes below. The
                        // reader starts at offset, or at 0 when no offset is given.
                        SSReader reader = m_StructuredStorageClientFacade.Tables["AlarmHistoryIncident"]
                                                                         .SelectCreator()
                                                                         .Projection("Id",
                                                                                     "State",
                                                                                     "IncidentId",
                                                                                     "ProjectId",
                                                                                     "PointId",
                                                                                     "Start",
                                                                                     "End")
                                                                         .SetFilter(SSFilter.ApplyIf(filterList.Count > 0, SSFilter.And(filterList.ToArray())))
                                                                         .GetReader(operation, offset.GetValueOrDefault());
                        // rowNum counts the rows accepted so far, and countMax is unlimited when
                        // count is null. Example: with count 11, rows 1 to 11 are added, and the
                        // 12th row sets countOver and stops the loop.
                        Int32 rowNum = 1;
                        Int32 countMax = count ?? Int32.MaxValue;
                        Boolean countOver = false;
                        while (await reader.ReadAsync() && !countOver)
                        {
                            foreach (SSRow row in reader.Rows)
                            {
                                if (rowNum <= countMax)
                                {
                                    Int32 iId = row.GetInt32(0);
                                    // Dictionary.Add throws if storage returns the same Id twice.
                                    result.Add(iId, new NotificationsAlarmHistoryIncident()
                                    {
                                        Id = (UInt32)iId,
                                        State = (NotificationsAlarmHistoryIncidentState)row.GetInt32(1),
                                        IncidentId = row.GetGuid(2),
                                        ProjectId = row.GetGuid(3),
                                        PointId = row.GetGuid(4),
                                        Start = row.GetDateTime(5),
                                        End = row.GetDateTime(6)
                                    });
                                    rowNum++;
                                }
                                else
                                {
                                    countOver = true;
                                    break;
                                }
                            }
                        }
                        // Data rows are loaded in batches, so the OR filter never holds more than
                        // MAXRecordsToFilter incident Ids.
                        if (fillData)
                        {
                            List<Int32> incidentIdsToProccess = new List<Int32>();
                            // i runs from 1 to Count. A batch is flushed whenever i is a multiple
                            // of 50 or the last incident has been added, after which the Id list
                            // is cleared for the next batch. Example: 120 incidents flush at i =
                            // 50, 100 and 120.
                            for (Int32 i = 1; i < result.Count + 1; i++)
                            {
                                incidentIdsToProccess.Add(result.ElementAt(i - 1).Key);
                                if (i % MAXRecordsToFilter == 0 || i == result.Count)
                                {
                                    Dictionary<Int32, List<NotificationsAlarmHistoryIncidentData>> incidentData = new Dictionary<int, List<NotificationsAlarmHistoryIncidentData>>();
                                    // The reader variable is reused for each batch, and data rows
                                    // are read from position 0 with no paging.
                                    reader = m_StructuredStorageClientFacade.Tables["AlarmHistoryIncidentData"]
                                                                            .SelectCreator()
                                                                            .Projection("Incident",
                                                                                        "Id",
                                                                                        "PointState",
                                                                                        "StoredTime",
                                                                                        "PointStateSys",
                                                                                        "User",
                                                                                        "Importance",
                                                                                        "OccurredTime",
                                                                                        "AcknowledgedTime",
                                                                                        "MemoryAppearedTime",
                                                                                        "LogLine")
                                                                            .SetFilter(SSFilter.Or(incidentIdsToProccess.Select(inc => SSFilter.EQ("Incident", inc)).ToArray()))
                                                                            .GetReader(operation, 0);
                                    while (await reader.ReadAsync())
                                    {
                                        foreach (SSRow row in reader.Rows)
                                        {
                                            // The first data row seen for an incident creates its
                                            // list and attaches it to the result, so incidents
                                            // without data rows keep IncidentData exactly as
                                            // constructed. Every row's Incident value belongs to
                                            // the current batch, because the filter matches only
                                            // those Ids.
                                            Int32 incId = row.GetInt32(0);
                                            if (!incidentData.ContainsKey(incId))
                                            {
                                                List<NotificationsAlarmHistoryIncidentData> incidentDataList = new List<NotificationsAlarmHistoryIncidentData>();
                                                incidentData.Add(incId, incidentDataList);
                                                result[incId].IncidentData = incidentDataList;
                                            }
                                            incidentData[incId].Add(new NotificationsAlarmHistoryIncidentData()
                                            {
                                                Id = (UInt32)row.GetInt32(1),
                                                PointState = row.GetString(2),
                                                StoredTime = row.GetDateTime(3),
                                                PointStateSys = (NotificationsAlarmState)row.GetInt32(4),
                                                User = row.GetString(5),
                                                Importance = row.GetDouble(6),
                                                OccurredTime = row.GetDateTime(7),
                                                AcknowledgedTime = row.GetDateTime(8),
                                                MemoryAppearedTime = row.GetDateTime(9),
                                                LogLine = row.GetString(10),
                                            });
                                        }
                                    }
                                    incidentIdsToProccess.Clear();
                                }
                            }
                        }

                        // The finally block ends the storage operation before the returned task
                        // completes.
                        return result.Values;
                    }
                    finally
                    {
                        await operation.EndOperation();
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts one incident row and writes the autoincremented storage Id back into the object
        /// that was passed in; CheckDataToProcessFromEvent relies on that write-back to update its
        /// map. A missing result or a non-positive Id throws, and the incident's Id is then left
        /// untouched.
        /// </summary>
        public async Task SetNewIncident(NotificationsAlarmHistoryIncident incident)
        {
            using (new StoreStatisticsOperator("SetNewIncident", m_NotificationModule))
            {
                try
                {
                    var operation = (await m_StructuredStorageClientFacade.BeginOperationForCentralStorageAsync(null, new string[] { "AlarmHistoryIncident" }, m_CancellationToken)).Data;
                    var operationContext = operation;
                    try
                    {
                        var resultInsert = await m_StructuredStorageClientFacade.Tables["AlarmHistoryIncident"]
                                                                                .InsertCreator("State",
                                                                                               "IncidentId",
                                                                                               "ProjectId",
                                                                                               "PointId",
                                                                                               "Start",
                                                                                               "End")
                                                                                .AddRow((row) => row.Set("State", (Int32)incident.State)
                                                                                                    .Set("IncidentId", incident.IncidentId)
                                                                                                    .Set("ProjectId", incident.ProjectId)
                                                                                                    .Set("PointId", incident.PointId)
                                                                                                    .Set("Start", incident.Start)
                                                                                                    .Set("End", incident.End)
                                                                                ).InsertAsync(operationContext);
                        // A null result or null Data falls through to 0, which sends it down the
                        // throwing branch.
                        Int32 insId = resultInsert?.Data?.GetAutoincrementedRowValueAsInt32(0) ?? 0;
                        if (insId <= 0)
                        {
                            throw new Exception("AlarmHistoryIncident inserted ID is inconsistent, result=" + resultInsert.Result);
                        }
                        else
                        {
                            incident.Id = (UInt32)insId;
                        }
                    }
                    finally
                    {
                        await operation.EndOperation();
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Overwrites State, Start and End of the row whose Id equals the incident's storage Id, so
        /// the incident must already have been inserted or loaded with that Id.
        /// </summary>
        public async Task UpdateIncident(NotificationsAlarmHistoryIncident incident)
        {
            using (new StoreStatisticsOperator("UpdateIncidentState", m_NotificationModule))
            {
                try
                {
                    var operation = (await m_StructuredStorageClientFacade.BeginOperationForCentralStorageAsync(null, new string[] { "AlarmHistoryIncident" }, m_CancellationToken)).Data;
                    var operationContext = operation;
                    try
                    {
                        await m_StructuredStorageClientFacade.Tables["AlarmHistoryIncident"]
                                                             .UpdateCreator()
                                                             .SetColumnValue("State", (Int32)incident.State)
                                                             .SetColumnValue("Start", incident.Start)
                                                             .SetColumnValue("End", incident.End)
                                                             .SetFilter(SSFilter.EQ("Id", (Int32)incident.Id))
                                                             .UpdateAsync(operationContext);
                    }
                    finally
                    {
                        await operation.EndOperation();
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes every data row of every incident in one insert, then copies the autoincremented
        /// Ids back into the data objects. Each key is the storage Id of the parent incident, and
        /// an empty dictionary returns at once without opening a storage operation.
        /// </summary>
        public async Task SetNewIncidentData(Dictionary<UInt32, List<NotificationsAlarmHistoryIncidentData>> incidentData)
        {
            if (incidentData.Count > 0)
            {
                using (new StoreStatisticsOperator("SetNewIncidentData", m_NotificationModule))
                {
                    try
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "SetNewIncidentData: START, incidentDataToStore.Length={0}", incidentData?.Count);
                        var operation = (await m_StructuredStorageClientFacade.BeginOperationForCentralStorageAsync(null, new string[] { "AlarmHistoryIncidentData" }, m_CancellationToken)).Data;
                        var operationContext = operation;
                        try
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "SetNewIncidentData: START - InsertCreator, incidentDataToStore.Length={0}", incidentData?.Count);
                            // One inserter collects the rows for all incidents, and insertedData
                            // records the data objects in the same order in which their rows are
                            // added.
                            SSInserter inserter = m_StructuredStorageClientFacade.Tables["AlarmHistoryIncidentData"]
                                                                                 .InsertCreator("Incident",
                                                                                                "PointState",
                                                                                                "StoredTime",
                                                                                                "PointStateSys",
                                                                                                "User",
                                                                                                "Importance",
                                                                                                "OccurredTime",
                                                                                                "AcknowledgedTime",
                                                                                                "MemoryAppearedTime",
                                                                                                "LogLine");
                            List<NotificationsAlarmHistoryIncidentData> insertedData = new List<NotificationsAlarmHistoryIncidentData>();
                            foreach (KeyValuePair<UInt32, List<NotificationsAlarmHistoryIncidentData>> incidentDataKV in incidentData)
                            {
                                foreach (NotificationsAlarmHistoryIncidentData incData in incidentDataKV.Value)
                                {
                                    // The lambda captures the foreach variables; since C# 5 each
                                    // iteration gets its own variable, so deferred execution still
                                    // sees the right values. The key is cast to Int32 to match how
                                    // GetIncidents reads the Incident column back.
                                    inserter.AddRow((row) => row.Set("Incident", (Int32)incidentDataKV.Key)
                                                                .Set("PointState", incData.PointState)
                                                                .Set("StoredTime", incData.StoredTime)
                                                                .Set("PointStateSys", (Int32)incData.PointStateSys)
                                                                .Set("User", incData.User)
                                                                .Set("Importance", incData.Importance)
                                                                .Set("OccurredTime", incData.OccurredTime)
                                                                .Set("AcknowledgedTime", incData.AcknowledgedTime)
                                                                .Set("MemoryAppearedTime", incData.MemoryAppearedTime)
                                                                .Set("LogLine", incData.LogLine)
                                    );
                                    insertedData.Add(incData);
                                }
                            }
                            // If every list is empty, no rows were added and the insert is
                            // skipped, but the operation is still ended in the finally.
                            if (inserter.GetRowsCount() > 0)
                            {
                                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "SetNewIncidentData: START - InsertAsync, incidentDataToStore.Length={0}", incidentData?.Count);
                                var resultInsert = await inserter.InsertAsync(operationContext);
                                // A missing result, or a count of generated Ids that differs from
                                // the number of rows sent, throws instead of pairing the Ids with
                                // the wrong objects.
                                if (resultInsert == null || resultInsert.Data == null || resultInsert.Data.AutoincrementedRowCount != insertedData.Count)
                                {
                                    throw new Exception(String.Format("AlarmHistoryIncidentData inserted cound mismatch: {0} -> {1}; result={2}", insertedData.Count, resultInsert?.Data?.AutoincrementedRowCount, resultInsert?.Result));
                                }
                                else
                                {
                                    // The i-th generated Id goes to the i-th data object. Example:
                                    // rows sent as (7,e1), (7,e2) and (8,e3) that come back as
                                    // 101, 102 and 103 assign 101 to e1, 102 to e2 and 103 to e3.
                                    for (Int32 i = 0; i < insertedData.Count; i++)
                                    {
                                        Int32 insId = resultInsert.Data.GetAutoincrementedRowValueAsInt32(i);
                                        if (insId <= 0)
                                        {
                                            throw new Exception("AlarmHistoryIncidentData inserted ID is inconsistent, result=" + resultInsert.Result);
                                        }
                                        else
                                        {
                                            insertedData[i].Id = (UInt32)insId;
                                        }
                                    }
                                }
                                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "SetNewIncidentData: END - InsertAsync, incidentDataToStore.Length={0}", incidentData?.Count);
                            }
                        }
                        finally
                        {
                            // The operation is ended whether or not the insert succeeded, and the
                            // traces before and after show how long it took to end.
                            ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "SetNewIncidentData: END1 - InsertCreator, incidentDataToStore.Length={0}", incidentData?.Count);
                            await operation.EndOperation();
                            ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "SetNewIncidentData: END2 - InsertCreator, incidentDataToStore.Length={0}", incidentData?.Count);
                        }
                    }
                    catch
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "SetNewIncidentData: END(catch) - InsertCreator, incidentDataToStore.Length={0}", incidentData?.Count);
                        throw;
                    }
                    finally
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, Thread.CurrentThread.ManagedThreadId, "SetNewIncidentData: END, incidentDataToStore.Length={0}", incidentData?.Count);
                    }
                }
            }
        }
    }
}
