/*
 * Keeps a project's alarm states in step with a remote alarm server. Registered value properties
 * raise alarm-change events; each event is turned into an AlarmRecord and queued under
 * m_AlarmQueueLock. A background loop, started by StartCommunicationWithAlarmServer, takes one
 * batch per cycle from the live, reconnect or memory-buffer queue or from the file buffer, in that
 * priority, sends it, and on completion removes exactly the sent records. When nothing is pending,
 * it polls the server page by page for commands and applies acknowledge and reset to the local
 * alarms. After a communication error the queues are rebuilt, and oversized queues are spilled to
 * a file buffer; SetStopRequest followed by ShutDownAsync ends the loop.
 */
namespace RALROVO.SCADA.Data.BasicDPProperties.AlarmServer
{
    using RALROVO.AlarmServer.ServerAccess.V2;
    using RALROVO.AlarmServer.Shared;
    using RALROVO.AlarmServer.Shared.Data;
    using RALROVO.Core.Access.Authentication;
    using RALROVO.SCADA.Data.BasicDPProperties.DataBuffer;
    using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
    using RALROVO.SCADA.Shared;
    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.Runtime;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>
    /// Every field whose name ends in _ReqAlarmQueueLock may be read or written only while
    /// m_AlarmQueueLock is held. The loop thread and the alarm-change event threads both touch
    /// these fields.
    /// </summary>
    internal class ProjectAlarmRegister : IDisposable
    {
        /// <summary>
        /// Null when the shared logger factory is null, so every log call in the class goes through
        /// the null-conditional operator.
        /// </summary>
        private static readonly ILogger m_Logger;

        /// <summary>
        /// Guards all queues, both lookup dictionaries, the paging cursor, the file buffer and the
        /// communication state. Code that also needs the per-alarm sync lock must take that lock
        /// first and this one second.
        /// </summary>
        private object m_AlarmQueueLock = new object();

        private Task m_CommTask;
        /// <summary>
        /// Memory buffer. It holds records that were still unsent in the live queue when the loop
        /// (re)connected, kept in their original order.
        /// </summary>
        private readonly Queue<AlarmRecord> m_BufferedAlarmStates_ReqAlarmQueueLock;
        /// <summary>
        /// Snapshots of each registered alarm's last record, rebuilt on every (re)connect so the
        /// server receives the full current state.
        /// </summary>
        private readonly Queue<AlarmRecord> m_ClientReconnectAlarmStates_ReqAlarmQueueLock;
        /// <summary>
        /// Live alarm changes queued by the event handler since the last (re)connect.
        /// </summary>
        private readonly Queue<AlarmRecord> m_CurrentAlarmStates_ReqAlarmQueueLock;
        /// <summary>
        /// Records loaded from the file buffer for the batch now in flight. It is set to null once
        /// all of them have been acknowledged as sent.
        /// </summary>
        private Queue<AlarmRecord> m_FileBufferedAlarmStates_ReqAlarmQueueLock;
        private readonly AlarmServerClient m_AlarmServerAccess;
        private readonly ProjectAlarmServerConfiguration m_AlarmConfiguration;
        /// <summary>
        /// StopRequest is checked by the loop at the end of each cycle and by the event handler.
        /// Stopped is set when the loop ends, or directly by SetStopRequest when no loop was
        /// started, and ShutDownAsync polls it.
        /// </summary>
        [Obsolete("Slouzi k ukonceni cekani, ale neni to zadna krasa (busy waiting pres sleep). Takze urcite vylepsit.")]
        private AlarmServerCommunicationState m_CommunicationState_ReqAlarmQueueLock;

        /// <summary>
        /// last get from AS
        /// </summary>
        private DateTime m_GetCommands_ServerTime_ReqAlarmQueueLock = DateTime.MinValue;

        /// <summary>
        /// Server timestamp from the first page of the current paging series. It becomes the next
        /// poll's start time once the series runs out of pages.
        /// </summary>
        private DateTime m_GetCommands_FirstServerTime_ReqAlarmQueueLock = DateTime.MaxValue;
        /// <summary>
        /// Offset of the next page within the current series; 0 marks the start of a new series.
        /// </summary>
        private int m_GetCommands_Offset_ReqAlarmQueueLock;

        private readonly string m_AlarmSubmitterInstanceId;
        private readonly string m_AlarmSubmitterInstanceName;
        private readonly Project m_Project;
        /// <summary>
        /// Null when file overflow buffering is disabled or no path is configured, and every use
        /// checks for that.
        /// </summary>
        private readonly FileDataBuffer<List<AlarmRecord>> m_Buffer_ReqAlarmQueueLock;
        /// <summary>
        /// Keyed by the server-side alarm id; used to match incoming commands. The item is the same
        /// instance as in the data point map below, so updating LastRecord through either map is
        /// visible in both.
        /// </summary>
        private readonly Dictionary<string, AlarmServerPropertyAndValueItem> m_AlrSvrIdToValueProperty_ReqAlarmQueueLock;
        /// <summary>
        /// Keyed by the data point id; used by the change-event handler to find the item of the
        /// alarm that changed.
        /// </summary>
        private readonly Dictionary<Guid, AlarmServerPropertyAndValueItem> m_DpIdToValueProperty_ReqAlarmQueueLock;
        static ProjectAlarmRegister()
        {
            // Runs once per type, so all instances share one logger.
            m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<ProjectAlarmRegister>();
        }

        public ProjectAlarmRegister(Project project, ProjectAlarmServerConfiguration alarmConfiguration, string alarmSubmitterInstanceId, string alarmSubmitterInstanceName)
        {
            // The same exception and parameter name are reported for any missing url, credential
            // name, submitter id or submitter name.
            if (alarmConfiguration == null || string.IsNullOrEmpty(alarmConfiguration.Url)
                                             || string.IsNullOrEmpty(alarmConfiguration.Credentials.Name) || string.IsNullOrEmpty(alarmSubmitterInstanceId) || string.IsNullOrEmpty(alarmSubmitterInstanceName))
            {
                throw new ArgumentNullException(nameof(alarmConfiguration));
            }

            m_BufferedAlarmStates_ReqAlarmQueueLock = new Queue<AlarmRecord>();
            m_ClientReconnectAlarmStates_ReqAlarmQueueLock = new Queue<AlarmRecord>();
            m_CurrentAlarmStates_ReqAlarmQueueLock = new Queue<AlarmRecord>();

            m_AlrSvrIdToValueProperty_ReqAlarmQueueLock = new Dictionary<string, AlarmServerPropertyAndValueItem>();
            m_DpIdToValueProperty_ReqAlarmQueueLock = new Dictionary<Guid, AlarmServerPropertyAndValueItem>();
            m_Project = project;
            m_AlarmConfiguration = alarmConfiguration;
            // Only creates and configures the client here; no request is sent until the
            // communication loop runs.
            m_AlarmServerAccess = new AlarmServerClient("AlarmServerAccess", new Uri(m_AlarmConfiguration.Url), false);
            m_AlarmServerAccess.SendTimeout = m_AlarmConfiguration.CommunicationTimeout;
            m_AlarmServerAccess.ReceiveTimeout = m_AlarmConfiguration.CommunicationTimeout;
            m_AlarmServerAccess.Credentials = m_AlarmConfiguration.Credentials;

            m_AlarmSubmitterInstanceId = alarmSubmitterInstanceId;
            m_AlarmSubmitterInstanceName = alarmSubmitterInstanceName;

            // buffer file is stored in the project folder under the overflow buffers path
            if (alarmConfiguration.FileOverflowBuffersEnabled && alarmConfiguration.OverflowBuffersPath.Length > 0)
            {
                // Trailing separators are trimmed so that exactly one separator sits between the
                // configured path and the project id. Each project therefore gets its own buffer
                // folder.
                var directoryPath = $"{alarmConfiguration.OverflowBuffersPath.TrimEnd(Path.DirectorySeparatorChar)}{Path.DirectorySeparatorChar}{project.Id.ToString()}";
                // The configured maximum size is passed to the buffer; how it is enforced is left
                // to FileDataBuffer.
                m_Buffer_ReqAlarmQueueLock = new FileDataBuffer<List<AlarmRecord>>(directoryPath, alarmConfiguration.FileOverflowBuffersMaxSize);
            }
        }

        /// <summary>
        /// Applies one page of commands, then, under the queue lock, resets the offset once there
        /// are no more pages. Any exception is logged and yields false, leaving the cursor
        /// untouched so the caller waits and polls again with the same parameters.
        /// </summary>
        private bool GetChangedStatesCompleted_LocksAlarmQueue(GetCommandsSinceResponse result)
        {
            bool sampleNextChanges = false;
            try
            {
                // Called without the queue lock because acknowledge and reset take the per-alarm
                // sync lock, which must always be taken before m_AlarmQueueLock.
                sampleNextChanges = ProcessChanges_CannotBeUsedFromQueueLock(result);
                lock (m_AlarmQueueLock)
                {
                    // The server time is never reset here. The offset is reset only when the
                    // series is finished, so the next poll starts a new series at the time already
                    // stored by ProcessChanges.
                    ResetTaskAndParams_ReqAlarmQueueLock(false, !sampleNextChanges);
                }
            }
            catch (Exception ex)
            {
                m_Logger?.LogInformation($"Problem by processing changes from alarm server {m_AlarmConfiguration.Url}. Project: {m_Project.Name}. Exception: {ex}");
            }

            return sampleNextChanges;
        }

        /// <summary>
        /// Clearing the server time to DateTime.MinValue makes the next poll ask for commands from
        /// the start. Clearing the offset starts a new paging series.
        /// </summary>
        private void ResetTaskAndParams_ReqAlarmQueueLock(bool resetServerTime, bool resetOffset)
        {
            if (resetServerTime)
            {
                m_GetCommands_ServerTime_ReqAlarmQueueLock = DateTime.MinValue;
            }
            if (resetOffset)
            {
                m_GetCommands_Offset_ReqAlarmQueueLock = 0;
            }
        }

        /// <summary>
        /// Method handles changed states on client
        /// </summary>
        /// <param name="changedStates">states from AS</param>
        /// <returns>true if exits another data from AS</returns>
        private bool ProcessChanges_CannotBeUsedFromQueueLock(GetCommandsSinceResponse changedStates)
        {
            // Commands are applied one by one with only short lock sections, then the paging
            // cursor is advanced. Returns true while the server reports a further page.
            if (changedStates == null)
            {
                throw new ArgumentNullException(nameof(changedStates));
            }

            // change op statuses and sets alarm value properties
            if (changedStates.GetCommandsSinceResult != null && changedStates.GetCommandsSinceResult.Length > 0)
            {
                for (int i = 0; i < changedStates.GetCommandsSinceResult.Length; i++)
                {
                    var record = changedStates.GetCommandsSinceResult[i];

                    // dalsi upravy jen pro operator status
                    if (record.Kind != RecordKind.Command)
                    {
                        // State-change and any other non-command records are skipped; only
                        // commands act on local alarms.
                        continue;
                    }

                    // process changes to OperatorStatus
                    AlarmServerPropertyAndValueItem propertyAndValue;
                    // Only the lookup is locked. The local alarm call below must run outside
                    // m_AlarmQueueLock to keep the lock order.
                    lock (m_AlarmQueueLock)
                    {
                        m_AlrSvrIdToValueProperty_ReqAlarmQueueLock.TryGetValue(record.Id, out propertyAndValue);
                    }

                    // Commands for ids that are no longer registered, or for properties without
                    // run services, are dropped silently.
                    if (propertyAndValue == null || propertyAndValue.ValueProperty_ReadOnlyAfterStart == null || propertyAndValue.ValueProperty_ReadOnlyAfterStart.LocalRunServices == null)
                    {
                        continue;
                    }

                    // Commands other than Acknowledge and Reset fall through the switch without
                    // any effect.
                    switch (record.Command)
                    {
                        case AlarmCommand.Acknowledge:
                            // The acting user is taken from the server record, so the local
                            // acknowledgement is attributed to whoever issued it remotely.
                            propertyAndValue.ValueProperty_ReadOnlyAfterStart.LocalRunServices.AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess(
                                "ACK (R)",
                                new Identity(record.User, null));
                            break;

                        case AlarmCommand.Reset:
                            propertyAndValue.ValueProperty_ReadOnlyAfterStart.LocalRunServices.ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess(
                                "RST (R)",
                                new Identity(record.User, null));
                            break;
                    }
                }
            }

            lock (m_AlarmQueueLock)
            {
                // Offset 0 means this response is the first page of a series. Its server timestamp
                // is kept so the following series can resume from it.
                if (m_GetCommands_Offset_ReqAlarmQueueLock == 0)
                {
                    m_GetCommands_FirstServerTime_ReqAlarmQueueLock = changedStates.serverTimeStamp;
                }

                // Example: a poll at time T with offset 0 returns server time S and nextOffset
                // 500. The offset becomes 500 and the loop polls again at once with T and 500.
                // When a later page returns a negative nextOffset, the server time becomes S and
                // the caller resets the offset to 0.
                if (changedStates.nextOffset >= 0)
                {
                    m_GetCommands_Offset_ReqAlarmQueueLock = changedStates.nextOffset;
                    return true;
                }

                // comm is OK and next offset in not available -> serverTime = server time of the first response;
                // next get is in m_GetCommands_FirstServerTime (=shift), offset is reset by the caller
                m_GetCommands_ServerTime_ReqAlarmQueueLock = m_GetCommands_FirstServerTime_ReqAlarmQueueLock;

                // The stored server time has just been set from the first page's timestamp.
                return false;
            }
        }

        /// <summary>
        /// Removes up to count items from the front; a count above the queue length is clamped, and
        /// zero or a negative count removes nothing.
        /// </summary>
        private static void Dequeue<T>(Queue<T> queue, int count)
        {
            count = Math.Min(queue.Count, count);
            while (count-- > 0)
            {
                queue.Dequeue();
            }
        }

        /// <summary>
        /// Removes exactly as many records from the front of the origin queue as were sent. Records
        /// queued while the request was in flight sit behind them and are kept.
        /// </summary>
        private void SendDataCompleted_LocksAlarmQueue(OperationOnMultipleRecordsResult result, SendDataUserState typedUserInfo)
        {
            lock (m_AlarmQueueLock)
            {
                // Unauthorized records are only logged; they are still dequeued below and are not
                // retried.
                if (result.UnauthorizedAccess)
                {
                    m_Logger?.LogWarning($"Cannot set some of the alarm changes on alarm server {m_AlarmConfiguration.Url}. Project: {m_Project.Name}");
                }

                // SendDataUserState.Empty is never passed here, because the loop calls this method
                // only after a save task was created.
                switch (typedUserInfo.Origin)
                {
                    case AlarmRecordOrigin.Current:
                        Dequeue(m_CurrentAlarmStates_ReqAlarmQueueLock, typedUserInfo.Count);
                        break;

                    case AlarmRecordOrigin.ClientReconnect:
                        Dequeue(m_ClientReconnectAlarmStates_ReqAlarmQueueLock, typedUserInfo.Count);
                        break;

                    case AlarmRecordOrigin.BufferedMemory:
                        Dequeue(m_BufferedAlarmStates_ReqAlarmQueueLock, typedUserInfo.Count);
                        break;

                    // For file data, the sent count is also recorded in the buffer. If the batch
                    // is reloaded before it is finished, ProcessData can skip the part already
                    // delivered.
                    case AlarmRecordOrigin.BufferedFile:
                        Dequeue(m_FileBufferedAlarmStates_ReqAlarmQueueLock, typedUserInfo.Count);
                        m_Buffer_ReqAlarmQueueLock.SaveSentItemsInfo(typedUserInfo.Count);
                        if (m_FileBufferedAlarmStates_ReqAlarmQueueLock.Count == 0)
                        {
                            // Called once the whole loaded batch has been delivered. The in-memory
                            // copy is then dropped so the next cycle loads from the buffer again.
                            m_Buffer_ReqAlarmQueueLock.TreatGetDataResponse(true);
                            m_FileBufferedAlarmStates_ReqAlarmQueueLock = null;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Runs under the queue lock at the start of the loop and again after every communication
        /// error.
        /// </summary>
        private void OrganizeQueuesAfterReconnect_ReqAlarmQueueLock()
        {
            // Unsent live records are appended behind older buffered ones, so records are still
            // sent oldest first, and they go by SetAlarmChangesAsync instead of SaveHistoryAsync.
            while (m_CurrentAlarmStates_ReqAlarmQueueLock.Count > 0)
            {
                var element = m_CurrentAlarmStates_ReqAlarmQueueLock.Dequeue();
                m_BufferedAlarmStates_ReqAlarmQueueLock.Enqueue(element);
            }

            // Snapshots from a previous connection are replaced, not added to, so each alarm has
            // at most one reconnect record.
            m_ClientReconnectAlarmStates_ReqAlarmQueueLock.Clear();
            foreach (var item in m_AlrSvrIdToValueProperty_ReqAlarmQueueLock.Values)
            {
                // An item with no last record yields null and is skipped.
                var newState = CreateAfterReconnectAlarmStateChange(item.LastRecord_ReqAlarmQueueLock);
                if (newState != null)
                {
                    m_ClientReconnectAlarmStates_ReqAlarmQueueLock.Enqueue(newState);
                }
            }
        }

        /// <summary>
        /// Registers a property so its alarm changes are queued and incoming commands can reach it.
        /// Properties without run services, or whose data point has no alarm, are ignored.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        internal void AddProperty_LocksDpLockAndAlarmQueueLock(AlarmServerSettingsValueProperty valueProperty)
        {
            try
            {
                if (valueProperty.LocalRunServices != null
                    && valueProperty.ParentDataPoint.Alarm != null //DP musi mit definovany alarm (nejprve v beconu pres dpmedittool)
                )
                {
                    // The alarm server id comes from the property's typed value, while the data
                    // point id keys the event lookup.
                    var id = valueProperty.GetTypedValue<AlarmServerSettingsValue>().Id;
                    var dpId = valueProperty.ParentDataPoint.Id;

                    //pozor na lock order -> vzdy nejdrive WithAlarmAndValueLocked a pak m_AlarmQueueLock (aby se nedostala vlakna do deadlocku)
                    var lastRecord = CreateAlarmStateChange_ReqSyncLockForAlarmAndBlockLock(valueProperty, RecordFlags.ClientReconnected);
                    // The initial record is flagged ClientReconnected and becomes the item's
                    // LastRecord. It seeds the reconnect snapshot, so the server learns the
                    // alarm's current state on the first connect.
                    AlarmServerPropertyAndValueItem item = new AlarmServerPropertyAndValueItem(valueProperty, lastRecord);

                    lock (m_AlarmQueueLock)
                    {
                        // If a key is already present, the existing entry is kept, and each map is
                        // checked separately.
                        if (!m_AlrSvrIdToValueProperty_ReqAlarmQueueLock.ContainsKey(id))
                        {
                            m_AlrSvrIdToValueProperty_ReqAlarmQueueLock.Add(id, item);
                        }
                        if (!m_DpIdToValueProperty_ReqAlarmQueueLock.ContainsKey(dpId))
                        {
                            m_DpIdToValueProperty_ReqAlarmQueueLock.Add(dpId, item);
                        }
                    }

                    // Subscribed after the maps are filled, so the first event already finds the
                    // item.
                    valueProperty.LocalRunServices.OnAlarmStateChanged_LaunchedUnderSyncLockForAlarmAndBlockLock += SendNewState_ThreadSafe_LaunchedUnderSyncLockForAlarmAndBlockLock;
                }
            }
            catch (Exception ex)
            {
                m_Logger?.LogError($"Cannot register alarm property for alarm server {m_AlarmConfiguration.Url}. Project: {m_Project.Name}. Exception: {ex}");
            }
        }

        /// <summary>
        /// Unregisters a property. Any exception is ignored.
        /// </summary>
        internal void RemoveProperty_LocksDpLockAndAlarmQueueLock(AlarmServerSettingsValueProperty valueProperty)
        {
            try
            {
                if (valueProperty.LocalRunServices != null
                    && valueProperty.ParentDataPoint.Alarm != null //DP musi mit definovany alarm (nejprve v beconu pres dpmedittool)
                )
                {
                    // Unsubscribed first, so no further change is queued for this property while
                    // its entries are being removed.
                    valueProperty.LocalRunServices.OnAlarmStateChanged_LaunchedUnderSyncLockForAlarmAndBlockLock -= SendNewState_ThreadSafe_LaunchedUnderSyncLockForAlarmAndBlockLock;

                    var id = valueProperty.GetTypedValue<AlarmServerSettingsValue>().Id;
                    var dpId = valueProperty.ParentDataPoint.Id;

                    // Records of this alarm that are already queued are not removed and will still
                    // be sent.
                    lock (m_AlarmQueueLock)
                    {
                        if (m_AlrSvrIdToValueProperty_ReqAlarmQueueLock.ContainsKey(id))
                        {
                            m_AlrSvrIdToValueProperty_ReqAlarmQueueLock.Remove(id);
                        }
                        if (m_DpIdToValueProperty_ReqAlarmQueueLock.ContainsKey(dpId))
                        {
                            m_DpIdToValueProperty_ReqAlarmQueueLock.Remove(dpId);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Event handler called while the alarm's sync lock is held, so taking m_AlarmQueueLock
        /// here keeps the required lock order.
        /// </summary>
        internal void SendNewState_ThreadSafe_LaunchedUnderSyncLockForAlarmAndBlockLock(DataPoint dp)
        {
            lock (m_AlarmQueueLock)
            {
                // Once a stop is requested, changes are no longer queued.
                if (m_CommunicationState_ReqAlarmQueueLock.StopRequest)
                {
                    return;
                }

                //get DpId, Timestamp, value and send alarm to AS
                if (m_DpIdToValueProperty_ReqAlarmQueueLock.TryGetValue(dp.Id, out AlarmServerPropertyAndValueItem item))
                {
                    // Data points not present in the map are ignored.
                    QueueAlarmStateChange_ReqSyncLockForAlarmAndBlockLock_ReqAlarmQueueLock(item);
                }
            }
        }

        /// <summary>
        /// The caller must hold both the alarm's sync lock and m_AlarmQueueLock.
        /// </summary>
        private void QueueAlarmStateChange_ReqSyncLockForAlarmAndBlockLock_ReqAlarmQueueLock(AlarmServerPropertyAndValueItem alrPropertyAndValueItem)
        {
            // Changes from live events are flagged Updated, while registration and reconnect
            // records are flagged ClientReconnected.
            var alrRecord = CreateAlarmStateChange_ReqSyncLockForAlarmAndBlockLock(alrPropertyAndValueItem.ValueProperty_ReadOnlyAfterStart, RecordFlags.Updated);
            if (alrRecord != null)
            {
                // Keeps LastRecord current, so the next reconnect snapshot repeats the latest
                // state instead of the registration state.
                alrPropertyAndValueItem.LastRecord_ReqAlarmQueueLock = alrRecord;
                m_CurrentAlarmStates_ReqAlarmQueueLock.Enqueue(alrRecord);
            }
        }

        /// <summary>
        /// Reads the alarm status, which needs the alarm's sync lock held by the caller, and builds
        /// a new state-change record stamped with the current UTC time and this submitter's id and
        /// name.
        /// </summary>
        private AlarmRecord CreateAlarmStateChange_ReqSyncLockForAlarmAndBlockLock(AlarmServerSettingsValueProperty alrProperty, RecordFlags flags)
        {
            AlarmRecord alrRecord = null;
            // Status fields are read once, so the log line, user, state and importance come from
            // the same status object.
            var alrStat = alrProperty.ParentDataPoint.Alarm.AlarmStatus_ReqSyncLockForAlarmAndBlockLock;
            {
                // The reception time is DateTime.MinValue marked as UTC, and Command is NoCommand
                // because this record reports a state, not a command.
                alrRecord = new AlarmRecord
                {
                    ApplicationState = string.Empty,
                    ApplicationTag = string.Empty,
                    Command = AlarmCommand.NoCommand,
                    ChangeMethod = "JalmeDor SCADA 2.0",
                    ClientChangeTime = DateTime.UtcNow,
                    ServerReceptionTime = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc),
                    Id = alrProperty.GetTypedValue<AlarmServerSettingsValue>().Id, // globally unique id
                    Kind = RecordKind.StateChange,
                    LogLine = alrStat.LogLine,
                    RecordFlags = flags,
                    SubmitterInstanceId = m_AlarmSubmitterInstanceId,
                    SubmitterInstanceName = m_AlarmSubmitterInstanceName,
                    SubmitterTypeId = AlarmServerInfrastructure.AlarmServerSubmitterTypeId,
                    User = alrStat.User
                };

                // Fills in the state flags and importance.
                SetAlarmProperties(alrStat, alrRecord);
            }
            return alrRecord;
        }

        /// <summary>
        /// Copies the state flags, converted to server flags, and the importance onto the record.
        /// </summary>
        private void SetAlarmProperties(AlarmStatus alrStat, AlarmRecord alarmRecord)
        {
            alarmRecord.GenericState = ConvertToAlarmServerGenericState(alrStat.State);
            alarmRecord.Importance = alrStat.Importance;
        }

        /// <summary>
        /// Maps local flags to server flags one by one. For example, Active|Acknowledged becomes
        /// State.Active|State.Acknowledged, and no flag at all becomes State.Ok.
        /// </summary>
        internal static State ConvertToAlarmServerGenericState(AlarmState alarmState)
        {
            // State.Unknown serves as the "no flag found" marker. Only the Active, Acknowledged
            // and Memory bits of the local state are examined; any other bits are ignored.
            var genericState = State.Unknown;
            if ((alarmState & AlarmState.Active) == AlarmState.Active)
            {
                genericState |= State.Active;
            }
            if ((alarmState & AlarmState.Acknowledged) == AlarmState.Acknowledged)
            {
                genericState |= State.Acknowledged;
            }
            if ((alarmState & AlarmState.Memory) == AlarmState.Memory)
            {
                genericState |= State.Memory;
            }

            // Example: a local state with none of the three bits set leaves the value at Unknown,
            // which is then reported as State.Ok.
            if (genericState == State.Unknown)
            {
                genericState = State.Ok;
            }

            return genericState;
        }

        /// <summary>
        /// Inverse mapping of the three flags. State.Ok alone maps to AlarmState.Ok.
        /// </summary>
        internal static AlarmState ConvertFromAlarmServerGenericState(State genericState)
        {
            // Only the Active, Acknowledged and Memory server bits are mapped; others, including
            // State.Unknown, produce AlarmState.Ok. Example: State.Active|State.Memory gives
            // AlarmState.Active|AlarmState.Memory.
            var alarmState = AlarmState.Ok;
            if ((genericState & State.Active) == State.Active)
            {
                alarmState |= AlarmState.Active;
            }
            if ((genericState & State.Acknowledged) == State.Acknowledged)
            {
                alarmState |= AlarmState.Acknowledged;
            }
            if ((genericState & State.Memory) == State.Memory)
            {
                alarmState |= AlarmState.Memory;
            }

            return alarmState;
        }

        /// <summary>
        /// Selects at most one queue per cycle. Once an origin has been chosen, later calls change
        /// nothing.
        /// </summary>
        private void GetRecordToSendIfNew_ReqAlarmQueueLock(Queue<AlarmRecord> queue, AlarmRecordOrigin origin, ref List<AlarmRecord> toSend, ref AlarmRecordOrigin alrRecOrigin)
        {
            // Example: with the live queue empty and three reconnect records waiting, the
            // reconnect call copies those three and sets ClientReconnect; the memory-buffer call
            // then does nothing.
            if (alrRecOrigin == AlarmRecordOrigin.None && queue.Count > 0)
            {
                if (toSend == null)
                {
                    toSend = new List<AlarmRecord>(queue.Count);
                }
                // The records are copied, not dequeued; they leave the queue only after
                // SendDataCompleted confirms the send.
                toSend.AddRange(queue);
                alrRecOrigin = origin;
            }
        }

        /// <summary>
        /// Main loop. Each cycle either sends one batch or polls one page of commands, then repeats
        /// until a stop is requested. Errors drop back into reconnect handling with a longer pause.
        /// </summary>
        private async Task CommunicateWithAlarmServerAsync(ProjectStartingParams startingParams)
        {
            // A single sleeper is reused for every pause in this loop.
            var sleeper = new RALROVO.Core.Multithreading.AsyncSleep.Sleeper();
            // True on the first run and after each error; it triggers queue reorganisation and the
            // longer retry pause.
            bool firstCycle = true;

            try
            {
                // A continue inside this do-while jumps to the StopRequest check, so the next page
                // is requested without any pause.
                do
                {
                    Task<OperationOnMultipleRecordsResult> saveAlarmsTask;
                    SendDataUserState sendDataUserState;
                    Task<GetCommandsSinceResponse> getCommandsTask;

                    try
                    {
                        // Batch selection happens under the lock, but the awaits below run without
                        // it, so event handlers can keep queuing changes during network calls.
                        lock (m_AlarmQueueLock)
                        {
                            if (firstCycle)
                            {
                                // Live records from before the connection are moved to the memory
                                // buffer, and fresh reconnect snapshots are queued.
                                OrganizeQueuesAfterReconnect_ReqAlarmQueueLock();
                                firstCycle = false;
                                m_Logger?.LogInformation($"Trying to connect to alarm server {m_AlarmConfiguration.Url}. Project: {m_Project.Name}");
                            }

                            // At most one of the two tasks is non-null, because ProcessData either
                            // sends a batch or polls commands.
                            ProcessData_ReqAlarmQueueLock(out saveAlarmsTask, out sendDataUserState, out getCommandsTask);
                        }
                        // After a successful send, no pause is taken, so queued batches are
                        // drained back to back.
                        if (saveAlarmsTask != null)
                        {
                            var results = await saveAlarmsTask;
                            // Runs only if the await did not throw. On failure, the records stay
                            // queued and are handled by the catch block.
                            SendDataCompleted_LocksAlarmQueue(results, sendDataUserState);
                        }

                        if (getCommandsTask != null)
                        {
                            var changedStates = await getCommandsTask;
                            // True means another page is pending. The pause is skipped so paging
                            // finishes quickly.
                            if (GetChangedStatesCompleted_LocksAlarmQueue(changedStates))
                            {
                                continue;
                            }

                            // Pause between polls once a paging series is complete.
                            await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Forces reorganisation and the longer pause on the next cycle.
                        firstCycle = true;
                        lock (m_AlarmQueueLock)
                        {
                            // Both the server time and the offset are cleared, so after
                            // reconnecting, commands are requested from the start.
                            ResetTaskAndParams_ReqAlarmQueueLock(true, true);
                            // Spills the memory queues to the file buffer only when they exceed
                            // the configured maximum.
                            SendQueuedStatesToBuffer_ReqAlarmQueueLock();
                        }
                        // A missing endpoint is logged without the exception object, which keeps
                        // the log short while the server is unreachable.
                        var endpoindNotFoundEx = ex is System.ServiceModel.EndpointNotFoundException;
                        m_Logger?.LogProperties(LogLevel.Error, $"Error comm with AS '{m_AlarmConfiguration.Url}'." + (endpoindNotFoundEx ? ". Endpoint not found." : string.Empty),
                            endpoindNotFoundEx ? null : ex, project_name: m_Project.Name, project_id: m_Project.Id);
                    }

                    // Reached after an error; it delays the reconnect attempt.
                    if (firstCycle)
                    {
                        await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 2000);
                    }
                }
                while (!m_CommunicationState_ReqAlarmQueueLock.StopRequest);
            }
            finally
            {
                // Set however the loop ends, including by an unhandled exception, so ShutDownAsync
                // can see that the loop has finished.
                m_CommunicationState_ReqAlarmQueueLock.Stopped = true;
            }
        }

        /// <summary>
        /// Must be called with m_AlarmQueueLock held. It chooses the batch by priority (live,
        /// reconnect, memory buffer, then file buffer) and, when there is nothing to send, starts a
        /// command poll instead.
        /// </summary>
        private void ProcessData_ReqAlarmQueueLock(out Task<OperationOnMultipleRecordsResult> saveAlarmsTask, out SendDataUserState sendDataUserState, out Task<GetCommandsSinceResponse> getCommandsTask)
        {
            // send old states from buffer only if there are no new alarms
            saveAlarmsTask = null;
            // Both outputs are cleared first, so a path that sets neither leaves both null.
            getCommandsTask = null;

            // None means no queue has been picked yet. GetRecordToSendIfNew relies on this marker.
            AlarmRecordOrigin changesOrigin = AlarmRecordOrigin.None;
            List<AlarmRecord> changesToSend = null;
            GetRecordToSendIfNew_ReqAlarmQueueLock(m_CurrentAlarmStates_ReqAlarmQueueLock, AlarmRecordOrigin.Current, ref changesToSend, ref changesOrigin);
            GetRecordToSendIfNew_ReqAlarmQueueLock(m_ClientReconnectAlarmStates_ReqAlarmQueueLock, AlarmRecordOrigin.ClientReconnect, ref changesToSend, ref changesOrigin);
            // Reconnect snapshots come before the memory buffer, so the server gets the current
            // state before older history is replayed.
            GetRecordToSendIfNew_ReqAlarmQueueLock(m_BufferedAlarmStates_ReqAlarmQueueLock, AlarmRecordOrigin.BufferedMemory, ref changesToSend, ref changesOrigin);

            // no new data - all queues are empty
            if (changesToSend == null && m_Buffer_ReqAlarmQueueLock != null)
            {
                // treats reset after complaint for the last transmission
                bool sendOldAlarms = false;
                // The loop repeats only when a loaded batch turns out to be fully delivered
                // already. The next load can then return the following data.
                while (!sendOldAlarms)
                {
                    // Reloaded on each pass, which replaces any in-memory copy from an earlier
                    // cycle.
                    m_FileBufferedAlarmStates_ReqAlarmQueueLock = new Queue<AlarmRecord>(m_Buffer_ReqAlarmQueueLock.GetData());
                    long i = 0;
                    // Number of records from this data already confirmed in an earlier, unfinished
                    // attempt.
                    long bufferedElementsToRemove = m_Buffer_ReqAlarmQueueLock.GetLastSentItemsCount();
                    // Example: ten loaded records with four already sent leads to skipping four
                    // and sending six. Four loaded with four sent means the batch is finished, so
                    // the method clears it and loads again.
                    if (bufferedElementsToRemove > 0 && m_FileBufferedAlarmStates_ReqAlarmQueueLock.Count <= bufferedElementsToRemove)
                    {
                        m_FileBufferedAlarmStates_ReqAlarmQueueLock.Clear();
                        m_Buffer_ReqAlarmQueueLock.TreatGetDataResponse(true);
                        continue;
                    }
                    else
                    {
                        // Removes the already-sent records from the front, stopping early if the
                        // queue runs out.
                        for (; m_FileBufferedAlarmStates_ReqAlarmQueueLock.Count > 0;)
                        {
                            if (i++ >= bufferedElementsToRemove)
                            {
                                break;
                            }
                            m_FileBufferedAlarmStates_ReqAlarmQueueLock.Dequeue();
                        }
                    }
                    // If nothing remains, the origin stays None and a command poll is started
                    // below instead.
                    if (m_FileBufferedAlarmStates_ReqAlarmQueueLock != null
                          && m_FileBufferedAlarmStates_ReqAlarmQueueLock.Count > 0
                          )
                    {
                        changesOrigin = AlarmRecordOrigin.BufferedFile;
                        changesToSend = new List<AlarmRecord>(m_FileBufferedAlarmStates_ReqAlarmQueueLock.Count);
                        changesToSend.AddRange(m_FileBufferedAlarmStates_ReqAlarmQueueLock);
                    }

                    // Exits the reload loop after a single normal pass, whether or not records
                    // were found.
                    sendOldAlarms = true;
                }
            }

            // Commands are polled only when no queue or buffer has anything to send.
            if (changesToSend == null)
            {
                m_Logger?.LogTrace($"Getting changes. Project: {m_Project.Name}");
                // Requests one page from the stored server time and offset.
                getCommandsTask = m_AlarmServerAccess.GetCommandsSinceRawAsync(null, m_GetCommands_ServerTime_ReqAlarmQueueLock, m_GetCommands_Offset_ReqAlarmQueueLock, 500);
            }
            else
            {
                m_Logger?.LogTrace($"Sending changes. Project: {m_Project.Name}");
                // Records queued during the current connection go by SaveHistoryAsync. Buffered
                // records from before a reconnect go by SetAlarmChangesAsync.
                switch (changesOrigin)
                {
                    case AlarmRecordOrigin.Current:
                    case AlarmRecordOrigin.ClientReconnect:
                        saveAlarmsTask = m_AlarmServerAccess.SaveHistoryAsync(changesToSend.ToArray());
                        break;

                    case AlarmRecordOrigin.BufferedMemory:
                    case AlarmRecordOrigin.BufferedFile:
                        saveAlarmsTask = m_AlarmServerAccess.SetAlarmChangesAsync(changesToSend.ToArray());
                        break;
                }
            }

            bool needTask = saveAlarmsTask != null;
            // Count and origin tell SendDataCompleted which queue to shorten and by how much. The
            // count is fixed here, because queues may grow while the request is in flight.
            sendDataUserState = needTask ? new SendDataUserState { Count = changesToSend.Count, Origin = changesOrigin } : SendDataUserState.Empty;
        }

        /// <summary>
        /// Returns null for a null record. Otherwise it returns a copy re-stamped with the current
        /// UTC time and flagged ClientReconnected, leaving the stored last record unchanged.
        /// </summary>
        private AlarmRecord CreateAfterReconnectAlarmStateChange(AlarmRecord alarmRecord)
        {
            if (alarmRecord != null)
            {
                var newState = alarmRecord.Clone();
                newState.ClientChangeTime = DateTime.UtcNow;
                newState.RecordFlags = RecordFlags.ClientReconnected;
                return newState;
            }
            return null;
        }

        /// <summary>
        /// Clears the stop flags and starts the loop, but only if at least one property is
        /// registered. Properties added after this call do not start it.
        /// </summary>
        internal void StartCommunicationWithAlarmServer(ProjectStartingParams startingParams)
        {
            // A null task later tells SetStopRequest that no loop is running.
            m_CommTask = null;
            bool projectHasAlarmServerConditionsSpecifiedByUser;
            lock (m_AlarmQueueLock)
            {
                m_CommunicationState_ReqAlarmQueueLock.StopRequest = false;
                m_CommunicationState_ReqAlarmQueueLock.Stopped = false;

                projectHasAlarmServerConditionsSpecifiedByUser = m_AlrSvrIdToValueProperty_ReqAlarmQueueLock.Count > 0;
            }

            if (projectHasAlarmServerConditionsSpecifiedByUser)
            {
                // The loop runs on the thread pool; its task is kept only so SetStopRequest can
                // tell whether a loop exists.
                m_CommTask = Task.Run(async () => await CommunicateWithAlarmServerAsync(startingParams));
            }
        }

        /// <summary>
        /// Called under the queue lock after a communication error. It runs only when a file buffer
        /// exists and the live and memory-buffer queues together exceed MaxAlarmQueueLength.
        /// </summary>
        private void SendQueuedStatesToBuffer_ReqAlarmQueueLock()
        {
            // Example: with a maximum of 100, eighty buffered and thirty live records total 110,
            // so all 110 are written to the file buffer.
            if (m_Buffer_ReqAlarmQueueLock != null && m_CurrentAlarmStates_ReqAlarmQueueLock.Count + m_BufferedAlarmStates_ReqAlarmQueueLock.Count > m_AlarmConfiguration.MaxAlarmQueueLength)
            {
                List<AlarmRecord> buffer = new List<AlarmRecord>();
                // Buffered records are written before live ones, so the file keeps the
                // oldest-first order. Reconnect snapshots are not written, because they are
                // rebuilt on each reconnect.
                foreach (var bufferItem in m_BufferedAlarmStates_ReqAlarmQueueLock)
                {
                    buffer.Add(bufferItem);
                }
                foreach (var currentItem in m_CurrentAlarmStates_ReqAlarmQueueLock)
                {
                    buffer.Add(currentItem);
                }

                if (buffer.Count > 0)
                {
                    // The memory queues are cleared only when the save reports success; otherwise
                    // the records stay in memory.
                    if (m_Buffer_ReqAlarmQueueLock.SaveData(buffer))
                    {
                        m_BufferedAlarmStates_ReqAlarmQueueLock.Clear();
                        m_CurrentAlarmStates_ReqAlarmQueueLock.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Requests the loop to stop after its current cycle. With no loop running, Stopped is set
        /// at once, so ShutDownAsync returns without waiting.
        /// </summary>
        internal void SetStopRequest()
        {
            lock (m_AlarmQueueLock)
            {
                m_CommunicationState_ReqAlarmQueueLock.StopRequest = true;
                if (m_CommTask == null)
                {
                    m_CommunicationState_ReqAlarmQueueLock.Stopped = true;
                }
            }
        }

        /// <summary>
        /// Waits for the loop to report Stopped, checking it up to 31 times with a pause between
        /// checks. If it still has not stopped, the client is aborted and an error is added to the
        /// stopping diagnostics.
        /// </summary>
        internal async Task ShutDownAsync(ProjectStoppingParams stoppingParams)
        {
            // Example: the countdown from 30 allows 30 pauses; on the 31st check, maxWait reaches
            // 0 and the abort branch runs.
            int maxWait = 30;
            var sleeper = new RALROVO.Core.Multithreading.AsyncSleep.Sleeper();

            // The stopwatch measures the whole wait and is stopped in finally, even on abort.
            stoppingParams.ParentDiag.Stopwatch_Start();
            try
            {
                while (true)
                {
                    lock (m_AlarmQueueLock)
                    {
                        if (m_CommunicationState_ReqAlarmQueueLock.Stopped)
                        {
                            m_Logger?.LogInformation($"Alarm server register stopped: {m_Project.Name}");
                            break;
                        }
                    }

                    // Only this method aborts the client; the loop itself never does.
                    if (maxWait-- == 0)
                    {
                        m_AlarmServerAccess.Abort();
                        m_Logger?.LogWarning($"Alarm server register aborted: {m_Project.Name}");

                        stoppingParams.ParentDiag.AddError("Waiting to Alarm server stop was aborted.");
                        break;
                    }
                    m_Logger?.LogTrace($"Waiting for Alarm server register to stop. Project: {m_Project.Name}");

                    // The lock is released before this pause, so the loop can take it and finish.
                    await AsyncSleepHelper.TimeBase50ms.Sleep(sleeper, 300);
                }
            }
            finally
            {
                stoppingParams.ParentDiag.Stopwatch_Stop();
            }
        }

        /// <summary>
        /// Releases only the server client. Stopping the loop is left to SetStopRequest and
        /// ShutDownAsync.
        /// </summary>
        public void Dispose()
        {
            m_AlarmServerAccess?.Dispose();
        }
    }
}
