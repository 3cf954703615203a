/*
 * Keeps a project's alarm states in step with a remote alarm server through one background loop.
 * Data point alarm changes arrive through an event, are turned into alarm records and queued under
 * one shared lock. Each pass of the loop sends one whole queue, chosen by priority: current,
 * reconnect snapshots, memory-buffered history, then file-buffered history. Sent records are
 * removed only after the server call completes. When nothing is waiting, the loop polls the server
 * for commands page by page and applies acknowledge and reset commands to the matching local
 * alarms. StartCommunicationWithAlarmServer starts the loop, SetStopRequest asks it to end, and
 * ShutDownAsync waits until it reports stopped.
 */
using System;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.AlarmServer.ServerAccess.V2;
using System.Collections.Generic;
using System.Diagnostics;
using RALROVO.AlarmServer.Shared;
using System.Threading.Tasks;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.BasicDPProperties.DataBuffer;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Multithreading.AsyncSleep;
using RALROVO.Core.Multithreading;
using RALROVO.Core;

namespace RALROVO.SCADA.Data.BasicDPProperties.AlarmServer
{

    class ProjectAlarmRegister : IDisposable
    {

        /// <summary>
        /// Single lock guarding every field with the _ReqAlarmQueueLock suffix; methods with that
        /// suffix expect the caller to hold it, while methods ending in _LocksAlarmQueue take it
        /// themselves.
        /// </summary>
        object m_AlarmQueueLock = new object();

        /// <summary>
        /// Records moved here from the current queue when the loop starts or restarts after a
        /// problem; they are sent as history with SaveHistoryAsync, not as live changes.
        /// </summary>
        Queue<AlarmRecord> m_BufferedAlarmStates_ReqAlarmQueueLock;
        /// <summary>
        /// Copies of each registered alarm's last record, rebuilt on every start or restart so the
        /// server receives the full present state.
        /// </summary>
        Queue<AlarmRecord> m_ClientReconnectAlarmStates_ReqAlarmQueueLock;
        /// <summary>
        /// Live alarm state changes queued by the data point event; this queue has the highest send
        /// priority.
        /// </summary>
        Queue<AlarmRecord> m_CurrentAlarmStates_ReqAlarmQueueLock;
        /// <summary>
        /// Records loaded from the file buffer; created only in ProcessData when the memory queues
        /// are empty, and set to null once all loaded records are confirmed sent.
        /// </summary>
        Queue<AlarmRecord> m_FileBufferedAlarmStates_ReqAlarmQueueLock;

        AlarmServerClient m_AlarmServerAccess;
        ProjectAlarmServerConfiguration m_AlarmConfiguration;

        [Obsolete("Slouzi k ukonceni cekani, ale neni to zadna krasa (busy waiting pres sleep). Takze urcite vylepsit.")]
        AlarmServerCommunicationState m_CommunicationState_ReqAlarmQueueLock;

        /// <summary>
        /// Paging offset for command polling; it is nonzero only while a multi-page response is
        /// being read.
        /// </summary>
        int m_GetCommands_Offset_ReqAlarmQueueLock = 0;

        /// <summary>
        /// Start of the command window passed to the server; MinValue after a reset, so the next
        /// poll asks from the earliest time.
        /// </summary>
        DateTime m_GetCommands_ServerTime_ReqAlarmQueueLock = DateTime.MinValue;
        /// <summary>
        /// Server timestamp of the first page in the current polling round; it becomes the next
        /// window start once the last page arrives.
        /// </summary>
        DateTime m_GetCommands_FirstServerTime_ReqAlarmQueueLock = DateTime.MaxValue;

        readonly string m_AlarmSubmitterInstanceId;
        readonly string m_AlarmSubmitterInstanceName;
        Project m_Project;

        /// <summary>
        /// Optional file buffer for overflowing records; null when file buffering is disabled or no
        /// path is configured, and every use checks it or follows a successful load from it.
        /// </summary>
        FileDataBuffer<List<AlarmRecord>> m_Buffer_ReqAlarmQueueLock;
        /// <summary>
        /// Lookup from alarm server id to registration, used to match incoming commands and to
        /// build reconnect snapshots.
        /// </summary>
        Dictionary<string, AlarmServerPropertyAndValueItem> m_AlrSvrIdToValueProperty_ReqAlarmQueueLock;
        /// <summary>
        /// Lookup from data point id to registration, used when a data point reports an alarm
        /// change; both maps hold the same registration objects.
        /// </summary>
        Dictionary<Guid, AlarmServerPropertyAndValueItem> m_DpIdToValueProperty_ReqAlarmQueueLock;

        /// <summary>
        /// Validates the configuration, creates the client with the configured timeouts and
        /// credentials, and sets up the file buffer under a per-project folder. A trailing
        /// separator on the buffer path is trimmed, so exactly one separator precedes the project
        /// id.
        /// </summary>
        public ProjectAlarmRegister(Project project, ProjectAlarmServerConfiguration alarmConfiguration, string alarmSubmitterInstanceId, string alarmSubmitterInstanceName)
        {
            // A missing URL, credential name, submitter id or submitter name is reported as
            // ArgumentNullException on alarmConfiguration, whichever value is actually missing.
            if (alarmConfiguration == null || string.IsNullOrEmpty(alarmConfiguration.Url) || string.IsNullOrEmpty(alarmConfiguration.Credentials.Name) || string.IsNullOrEmpty(alarmSubmitterInstanceId) || string.IsNullOrEmpty(alarmSubmitterInstanceName))
            {
                throw new ArgumentNullException("alarmConfiguration");
            }
            m_BufferedAlarmStates_ReqAlarmQueueLock = new Queue<AlarmRecord>();
            m_ClientReconnectAlarmStates_ReqAlarmQueueLock = new Queue<AlarmRecord>();
            m_CurrentAlarmStates_ReqAlarmQueueLock = new Queue<AlarmRecord>();
            m_AlrSvrIdToValueProperty_ReqAlarmQueueLock = new Dictionary<string, AlarmServerPropertyAndValueItem>();
            m_DpIdToValueProperty_ReqAlarmQueueLock = new Dictionary<Guid, AlarmServerPropertyAndValueItem>();
            m_Project = project;
            m_AlarmConfiguration = alarmConfiguration;
            m_AlarmServerAccess = new AlarmServerClient("AlarmServerAccess", new Uri(m_AlarmConfiguration.Url), false);
            m_AlarmServerAccess.SendTimeout = m_AlarmConfiguration.CommunicationTimeout;
            m_AlarmServerAccess.ReceiveTimeout = m_AlarmConfiguration.CommunicationTimeout;
            m_AlarmServerAccess.Credentials = m_AlarmConfiguration.Credentials;
            m_AlarmSubmitterInstanceId = alarmSubmitterInstanceId;
            m_AlarmSubmitterInstanceName = alarmSubmitterInstanceName;
            if (alarmConfiguration.FileOverflowBuffersEnabled && alarmConfiguration.OverflowBuffersPath.Length > 0)
            {
                m_Buffer_ReqAlarmQueueLock = new FileDataBuffer<List<AlarmRecord>>(string.Format("{0}{1}{2}", alarmConfiguration.OverflowBuffersPath.TrimEnd(System.IO.Path.DirectorySeparatorChar), System.IO.Path.DirectorySeparatorChar, project.Id), alarmConfiguration.FileOverflowBuffersMaxSize);
            }
        }

        /// <summary>
        /// Applies one page of commands and updates paging state. It returns true when more pages
        /// are waiting, so the loop polls again without pausing. An exception is logged and
        /// reported as false.
        /// </summary>
        bool GetChangedStatesCompleted_LocksAlarmQueue(GetCommandsSinceResponse result)
        {
            bool repeatWithReducedDelay = false;
            try
            {
                repeatWithReducedDelay = ProcessChanges_CannotBeUsedFromQueueLock(result);
                lock (m_AlarmQueueLock)
                {
                    // The offset is reset only when the round is complete; while pages remain, the
                    // offset stored by ProcessChanges is kept for the next request. The server
                    // time is not reset here.
                    ResetTaskAndParams_ReqAlarmQueueLock(false, !repeatWithReducedDelay);
                }
            }
            catch (Exception e)
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Problem by processing changes from alarm server {0}. Project: {1}. Exception: {2}", m_AlarmConfiguration.Url, m_Project.Name, e);
            }
            return repeatWithReducedDelay;
        }

        void ResetTaskAndParams_ReqAlarmQueueLock(bool resetServerTime, bool resetOffset)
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
        /// Takes the queue lock only for the id lookup and the paging update, not around the
        /// acknowledge and reset calls.
        /// </summary>
        bool ProcessChanges_CannotBeUsedFromQueueLock(GetCommandsSinceResponse changedStates)
        {
            if (changedStates == null)
            {
                throw new ArgumentNullException("changedStates");
            }

            bool processingShouldCont;

            // Records that are not commands are ignored, as are commands with an unregistered id
            // and commands other than Acknowledge and Reset.
            if ((changedStates.GetCommandsSinceResult != null) && (changedStates.GetCommandsSinceResult.Length != 0))
            {
                for (int i = 0; i < changedStates.GetCommandsSinceResult.Length; i++)
                {
                    AlarmRecord alrFromServer = changedStates.GetCommandsSinceResult[i];
                    if (alrFromServer.Kind == RecordKind.Command)
                    {
                        AlarmServerPropertyAndValueItem propertyAndValueItem;
                        lock (m_AlarmQueueLock)
                        {
                            m_AlrSvrIdToValueProperty_ReqAlarmQueueLock.TryGetValue(alrFromServer.Id, out propertyAndValueItem);
                        }

                        if ((propertyAndValueItem != null) && (propertyAndValueItem.ValueProperty_ReadOnlyAfterStart != null) && (propertyAndValueItem.ValueProperty_ReadOnlyAfterStart.LocalRunServices != null))
                        {
                            switch (alrFromServer.Command)
                            {
                                case AlarmCommand.Acknowledge:
                                    // The user from the server record is passed on with the
                                    // command.
                                    propertyAndValueItem.ValueProperty_ReadOnlyAfterStart.LocalRunServices.AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess("ACK (R)", alrFromServer.User);
                                    break;
                                case AlarmCommand.Reset:
                                    propertyAndValueItem.ValueProperty_ReadOnlyAfterStart.LocalRunServices.ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess("RST (R)", alrFromServer.User);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            lock (m_AlarmQueueLock)
            {
                // Offset 0 marks the first page of a round, so its server timestamp is kept as the
                // round's start.
                if (m_GetCommands_Offset_ReqAlarmQueueLock == 0)
                {
                    m_GetCommands_FirstServerTime_ReqAlarmQueueLock = changedStates.serverTimeStamp;
                }
                // A non-negative nextOffset means more pages follow. Example: a first page with
                // nextOffset 500 stores T0 and requests offset 500. A second page with nextOffset
                // -1 ends the round and sets the window start to T0, so commands that arrived
                // while paging are fetched again next round.
                if (changedStates.nextOffset >= 0)
                {
                    m_GetCommands_Offset_ReqAlarmQueueLock = changedStates.nextOffset;
                    processingShouldCont = true;
                }
                else
                {
                    processingShouldCont = false;
                    m_GetCommands_ServerTime_ReqAlarmQueueLock = m_GetCommands_FirstServerTime_ReqAlarmQueueLock;
                }
            }
            return processingShouldCont;
        }

        /// <summary>
        /// Removes up to count items from the head. A count larger than the queue empties it, and
        /// zero or a negative count removes nothing. Records added after the send began stay
        /// queued, because only the sent number is taken from the front.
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
        /// Confirms a completed send by dropping exactly the sent number of records from the queue
        /// they came from. Unauthorized access is only logged; the records are removed anyway.
        /// </summary>
        void SendDataCompleted_LocksAlarmQueue(OperationOnMultipleRecordsResult result, SendDataUserState typedUserInfo)
        {
            lock (m_AlarmQueueLock)
            {
                if (result.UnauthorizedAccess)
                {
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, "Cannot set some of the alarm changes on alarm server {0}. Project: {1}", m_AlarmConfiguration.Url, m_Project.Name);
                }
                switch (typedUserInfo.Origin)
                {
                    case AlarmRecordOrigin.Current:
                        Dequeue<AlarmRecord>(m_CurrentAlarmStates_ReqAlarmQueueLock, typedUserInfo.Count);
                        break;
                    case AlarmRecordOrigin.ClientReconnect:
                        Dequeue<AlarmRecord>(m_ClientReconnectAlarmStates_ReqAlarmQueueLock, typedUserInfo.Count);
                        break;
                    case AlarmRecordOrigin.BufferedMemory:
                        Dequeue<AlarmRecord>(m_BufferedAlarmStates_ReqAlarmQueueLock, typedUserInfo.Count);
                        break;
                    case AlarmRecordOrigin.BufferedFile:
                        Dequeue<AlarmRecord>(m_FileBufferedAlarmStates_ReqAlarmQueueLock, typedUserInfo.Count);
                        // The file buffer is told how many items were sent, which ProcessData
                        // later reads back through GetLastSentItemsCount to skip them. When every
                        // loaded record is sent, TreatGetDataResponse(true) is called and the
                        // queue is dropped, so the next pass loads new data.
                        m_Buffer_ReqAlarmQueueLock.SaveSentItemsInfo(typedUserInfo.Count);
                        if (m_FileBufferedAlarmStates_ReqAlarmQueueLock.Count == 0)
                        {
                            m_Buffer_ReqAlarmQueueLock.TreatGetDataResponse(true);
                            m_FileBufferedAlarmStates_ReqAlarmQueueLock = null;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs under the lock at the start of each run after a problem. Unsent current changes
        /// move to the memory history queue, so they are sent as history instead of live changes.
        /// The reconnect queue is replaced with fresh copies of each alarm's last record, and
        /// registrations without a last record add nothing.
        /// </summary>
        void OrganizeQueuesAfterReconnect_ReqAlarmQueueLock()
        {
            while (m_CurrentAlarmStates_ReqAlarmQueueLock.Count > 0)
            {
                AlarmRecord alrRec = m_CurrentAlarmStates_ReqAlarmQueueLock.Dequeue();
                m_BufferedAlarmStates_ReqAlarmQueueLock.Enqueue(alrRec);
            }
            m_ClientReconnectAlarmStates_ReqAlarmQueueLock.Clear();
            foreach (var alarmDpItem in m_AlrSvrIdToValueProperty_ReqAlarmQueueLock.Values)
            {
                AlarmRecord reconnectRecord = CreateAfterReconnectAlarmStateChange(alarmDpItem.LastRecord_ReqAlarmQueueLock);
                if (reconnectRecord != null)
                {
                    m_ClientReconnectAlarmStates_ReqAlarmQueueLock.Enqueue(reconnectRecord);
                }
            }
        }

        /// <summary>
        /// Registers an alarm server setting. It builds an initial record flagged ClientReconnect
        /// as the registration's last record, adds the registration to both maps and subscribes to
        /// the data point's alarm change event. Properties without local run services or without an
        /// alarm are skipped. For a duplicate server id or data point id, the first registration
        /// stays in that map, but the event is still subscribed. Any exception is swallowed.
        /// </summary>
        internal void AddProperty_LocksDpLockAndAlarmQueueLock(AlarmServerSettingsValueProperty valueProperty)
        {
            try
            {
                if ((valueProperty.LocalRunServices != null) && (valueProperty.ParentDataPoint.Alarm != null))
                {
                    string alarmServerId = valueProperty.GetTypedValue<AlarmServerSettingsValue>().Id;
                    Guid dpId = valueProperty.ParentDataPoint.Id;
                    // The record is built from the alarm status before the queue lock is taken.
                    AlarmRecord alarmRecord = this.CreateAlarmStateChange_ReqSyncLockForAlarmAndBlockLock(valueProperty, RecordFlags.ClientReconnect);
                    AlarmServerPropertyAndValueItem propertyAndValueItem = new AlarmServerPropertyAndValueItem(valueProperty, alarmRecord);
                    lock (m_AlarmQueueLock)
                    {
                        if (!m_AlrSvrIdToValueProperty_ReqAlarmQueueLock.ContainsKey(alarmServerId))
                        {
                            m_AlrSvrIdToValueProperty_ReqAlarmQueueLock.Add(alarmServerId, propertyAndValueItem);
                        }
                        if (!m_DpIdToValueProperty_ReqAlarmQueueLock.ContainsKey(dpId))
                        {
                            m_DpIdToValueProperty_ReqAlarmQueueLock.Add(dpId, propertyAndValueItem);
                        }
                    }
                    valueProperty.LocalRunServices.OnAlarmStateChanged_LaunchedUnderSyncLockForAlarmAndBlockLock += this.SendNewState_ThreadSafe_LaunchedUnderSyncLockForAlarmAndBlockLock;
    
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }
        }

        /// <summary>
        /// Counterpart of AddProperty: it unsubscribes first, so no new change is queued for this
        /// property, then removes both map entries by key. Any exception is swallowed.
        /// </summary>
        internal void RemoveProperty_LocksDpLockAndAlarmQueueLock(AlarmServerSettingsValueProperty valueProperty)
        {
            try
            {
                if ((valueProperty.LocalRunServices != null) && (valueProperty.ParentDataPoint.Alarm != null))
                {
                    valueProperty.LocalRunServices.OnAlarmStateChanged_LaunchedUnderSyncLockForAlarmAndBlockLock -= this.SendNewState_ThreadSafe_LaunchedUnderSyncLockForAlarmAndBlockLock;
                    string alarmServerId = valueProperty.GetTypedValue<AlarmServerSettingsValue>().Id;
                    Guid dpId = valueProperty.ParentDataPoint.Id;
                    lock (m_AlarmQueueLock)
                    {
                        if (m_AlrSvrIdToValueProperty_ReqAlarmQueueLock.ContainsKey(alarmServerId))
                        {
                            m_AlrSvrIdToValueProperty_ReqAlarmQueueLock.Remove(alarmServerId);
                        }
                        if (m_DpIdToValueProperty_ReqAlarmQueueLock.ContainsKey(dpId))
                        {
                            m_DpIdToValueProperty_ReqAlarmQueueLock.Remove(dpId);
                        }
                    }
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }
        }

        /// <summary>
        /// Handler for data point alarm changes. Changes after a stop request are dropped, and
        /// changes for data points not in the map are ignored.
        /// </summary>
        internal void SendNewState_ThreadSafe_LaunchedUnderSyncLockForAlarmAndBlockLock(DataPoint dp)
        {
            lock (m_AlarmQueueLock)
            {
                if (m_CommunicationState_ReqAlarmQueueLock.StopRequest)
                {
                    return;
                }
                AlarmServerPropertyAndValueItem alarmPropertyAndValueItem;
                if (m_DpIdToValueProperty_ReqAlarmQueueLock.TryGetValue(dp.Id, out alarmPropertyAndValueItem))
                {
                    QueueAlarmStateChange_ReqSyncLockForAlarmAndBlockLock_ReqAlarmQueueLock(alarmPropertyAndValueItem);
                }
            }
        }

        /// <summary>
        /// Builds a Current record, stores it as the registration's last record for later reconnect
        /// snapshots, and queues it for live sending.
        /// </summary>
        void QueueAlarmStateChange_ReqSyncLockForAlarmAndBlockLock_ReqAlarmQueueLock(AlarmServerPropertyAndValueItem alrPropertyAndValueItem)
        {
            AlarmRecord alarmStateChanged = this.CreateAlarmStateChange_ReqSyncLockForAlarmAndBlockLock(alrPropertyAndValueItem.ValueProperty_ReadOnlyAfterStart, RecordFlags.Current);
            if (alarmStateChanged != null)
            {
                alrPropertyAndValueItem.LastRecord_ReqAlarmQueueLock = alarmStateChanged;
                m_CurrentAlarmStates_ReqAlarmQueueLock.Enqueue(alarmStateChanged);
            }
        }

        /// <summary>
        /// Builds a record from the alarm's current status. The id comes from the setting value,
        /// the client change time is now in UTC, the server reception time is the UTC minimum, and
        /// the flags come from the caller. State and importance are filled in by
        /// SetAlarmProperties.
        /// </summary>
        AlarmRecord CreateAlarmStateChange_ReqSyncLockForAlarmAndBlockLock(AlarmServerSettingsValueProperty alrProperty, RecordFlags flags)
        {
            AlarmRecord alarmRecord = null;
            AlarmStatus alrStat = alrProperty.ParentDataPoint.Alarm.AlarmStatus_ReqSyncLockForAlarmAndBlockLock;
            alarmRecord = new AlarmRecord
            {
                ApplicationState = string.Empty,
                ApplicationTag = string.Empty,
                Command = AlarmCommand.None,
                ChangeMethod = "JalmeDor SCADA 2.0",
                ClientChangeTime = DateTime.UtcNow,
                ServerReceptionTime = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc),
                Id = alrProperty.GetTypedValue<AlarmServerSettingsValue>().Id,
                Kind = RecordKind.Alarm,
                LogLine = alrStat.LogLine,
                RecordFlags = flags,
                SubmitterInstanceId = m_AlarmSubmitterInstanceId,
                SubmitterInstanceName = m_AlarmSubmitterInstanceName,
                SubmitterTypeId = AlarmServerInfrastructure.AlarmServerSubmitterTypeId,
                User = alrStat.User,
            };
            SetAlarmProperties(alrStat, alarmRecord);
            return alarmRecord;
        }

        void SetAlarmProperties(AlarmStatus alrStat, AlarmRecord alarmRecord)
        {
            alarmRecord.GenericState = ConvertToAlarmServerGenericState(alrStat.State);
            alarmRecord.Importance = alrStat.Importance;
        }

        /// <summary>
        /// Maps local alarm flags to the server's generic state bit by bit, and maps no flags to
        /// X1_Inactive instead of X0_Normal. Example: Active plus Acknowledged gives X2 plus X4,
        /// and Normal gives X1.
        /// </summary>
        internal static State ConvertToAlarmServerGenericState(AlarmState alarmState)
        {
            State returnedState = State.X0_Normal;
            if ((alarmState & AlarmState.Active) == AlarmState.Active)
            {
                returnedState |= State.X2_Active;
            }
            if ((alarmState & AlarmState.Acknowledged) == AlarmState.Acknowledged)
            {
                returnedState |= State.X4_Acknowledged;
            }
            if ((alarmState & AlarmState.Locked) == AlarmState.Locked)
            {
                returnedState |= State.X8_Locked;
            }
            if (returnedState == State.X0_Normal)
            {
                returnedState = State.X1_Inactive;
            }
            return returnedState;
        }
        /// <summary>
        /// Reverse mapping. X1_Inactive has no local counterpart, so X1 alone gives Normal, and
        /// Normal survives a round trip as X1 and back.
        /// </summary>
        internal static AlarmState ConvertFromAlarmServerGenericState(State genericState)
        {
            AlarmState returnedState = AlarmState.Normal;
            if ((genericState & State.X2_Active) == State.X2_Active)
            {
                returnedState |= AlarmState.Active;
            }
            if ((genericState & State.X4_Acknowledged) == State.X4_Acknowledged)
            {
                returnedState |= AlarmState.Acknowledged;
            }
            if ((genericState & State.X8_Locked) == State.X8_Locked)
            {
                returnedState |= AlarmState.Locked;
            }
            return returnedState;
        }

        /// <summary>
        /// Takes a queue only if no earlier queue was chosen in this pass, so the call order sets
        /// the priority. The queue is copied, not drained, and its records stay until
        /// SendDataCompleted removes them.
        /// </summary>
        void GetRecordToSendIfNew_ReqAlarmQueueLock(Queue<AlarmRecord> queue, AlarmRecordOrigin origin, ref List<AlarmRecord> toSend, ref AlarmRecordOrigin alrRecOrigin)
        {
            if ((alrRecOrigin == AlarmRecordOrigin.None) && (queue.Count > 0))
            {
                if (toSend == null)
                {
                    toSend = new List<AlarmRecord>(queue.Count);
                }
                toSend.AddRange(queue);
                alrRecOrigin = origin;
            }
        }

        /// <summary>
        /// One pass of the loop, run under the lock; it starts at most one send, and otherwise one
        /// command poll. Example: with 3 current and 10 reconnect records, only the 3 go via
        /// SetAlarmChangesAsync with Count 3 and Origin Current, and the reconnect records follow
        /// on a later pass.
        /// </summary>
        void ProcessData_ReqAlarmQueueLock(out Task<OperationOnMultipleRecordsResult> saveAlarmsTask, out SendDataUserState sendDataUserState, out Task<GetCommandsSinceResponse> getCommandsTask)
        {
            saveAlarmsTask = null;
            getCommandsTask = null;

            AlarmRecordOrigin alrRecOrigin = AlarmRecordOrigin.None;
            List<AlarmRecord> toSend = null;

            GetRecordToSendIfNew_ReqAlarmQueueLock(m_CurrentAlarmStates_ReqAlarmQueueLock, AlarmRecordOrigin.Current, ref toSend, ref alrRecOrigin);
            GetRecordToSendIfNew_ReqAlarmQueueLock(m_ClientReconnectAlarmStates_ReqAlarmQueueLock, AlarmRecordOrigin.ClientReconnect, ref toSend, ref alrRecOrigin);
            GetRecordToSendIfNew_ReqAlarmQueueLock(m_BufferedAlarmStates_ReqAlarmQueueLock, AlarmRecordOrigin.BufferedMemory, ref toSend, ref alrRecOrigin);
            // The file buffer is consulted only when all memory queues are empty.
            if (toSend == null && m_Buffer_ReqAlarmQueueLock != null)
            {
                bool freshDataFound = false;
                while (!freshDataFound)
                {
                    // Reloads from the file buffer on each pass and skips the prefix already
                    // reported as sent. Example: 8 loaded with 3 sent means records 4 to 8 are
                    // sent. 8 loaded with 8 sent marks the data done, and the loop loads again.
                    m_FileBufferedAlarmStates_ReqAlarmQueueLock = new Queue<AlarmRecord>(m_Buffer_ReqAlarmQueueLock.GetData());
                    long skipItems = 0;
                    long sentItems = m_Buffer_ReqAlarmQueueLock.GetLastSentItemsCount();
                    if (sentItems > 0 && m_FileBufferedAlarmStates_ReqAlarmQueueLock.Count <= sentItems)
                    {
                        m_FileBufferedAlarmStates_ReqAlarmQueueLock.Clear();
                        m_Buffer_ReqAlarmQueueLock.TreatGetDataResponse(true);
                    }
                    else
                    {
                        while (m_FileBufferedAlarmStates_ReqAlarmQueueLock.Count > 0 && skipItems++ < sentItems)
                        {
                            m_FileBufferedAlarmStates_ReqAlarmQueueLock.Dequeue();
                        }
                        freshDataFound = true;
                    }
                }
                // If nothing is left after skipping, there is no file batch and the pass falls
                // through to polling.
                if (m_FileBufferedAlarmStates_ReqAlarmQueueLock != null && m_FileBufferedAlarmStates_ReqAlarmQueueLock.Count > 0)
                {
                    alrRecOrigin = AlarmRecordOrigin.BufferedFile;
                    toSend = new List<AlarmRecord>(m_FileBufferedAlarmStates_ReqAlarmQueueLock.Count);
                    toSend.AddRange(m_FileBufferedAlarmStates_ReqAlarmQueueLock);
                }
            }
            if (toSend == null)
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Getting changes. Project: {0}", m_Project.Name);
                // The polling window starts at the stored server time and the current page offset,
                // with 500 records per page.
                getCommandsTask = m_AlarmServerAccess.GetCommandsSinceRawAsync(null, m_GetCommands_ServerTime_ReqAlarmQueueLock, m_GetCommands_Offset_ReqAlarmQueueLock, 500);
            }
            else
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Sending changes. Project: {0}", m_Project.Name);
                switch (alrRecOrigin)
                {
                    // Buffered records go as history, while current and reconnect records go as
                    // live alarm changes.
                    case AlarmRecordOrigin.BufferedMemory:
                    case AlarmRecordOrigin.BufferedFile:
                        saveAlarmsTask = m_AlarmServerAccess.SaveHistoryAsync(toSend.ToArray());
                        break;
                    case AlarmRecordOrigin.Current:
                    case AlarmRecordOrigin.ClientReconnect:
                        saveAlarmsTask = m_AlarmServerAccess.SetAlarmChangesAsync(toSend.ToArray());
                        break;
                    default:
                        break;
                }
            }
            // The count and origin travel with the send, so the completion removes exactly those
            // records; polling gets the empty state.
            if (saveAlarmsTask != null)
            {
                sendDataUserState = new SendDataUserState { Count = toSend.Count, Origin = alrRecOrigin };
            }
            else
            {
                sendDataUserState = SendDataUserState.Empty;
            }
        }

        /// <summary>
        /// Returns a clone of the last record with a fresh client change time and the
        /// ClientReconnect flag, or null when there is no last record.
        /// </summary>
        AlarmRecord CreateAfterReconnectAlarmStateChange(AlarmRecord alarmRecord)
        {
            if (alarmRecord == null)
                return null;
            AlarmRecord reconnectRecord = alarmRecord.Clone();
            reconnectRecord.ClientChangeTime = DateTime.UtcNow;
            reconnectRecord.RecordFlags = RecordFlags.ClientReconnect;
            return reconnectRecord;
        }

        /// <summary>
        /// Clears both flags under the lock, then starts the loop on the thread pool without
        /// awaiting it.
        /// </summary>
        internal void StartCommunicationWithAlarmServer(ProjectStartingParams startingParams)
        {
            lock (m_AlarmQueueLock)
            {
                m_CommunicationState_ReqAlarmQueueLock.StopRequest = false;
                m_CommunicationState_ReqAlarmQueueLock.Stopped = false;
            }
            Task.Run(async () => await CommunicateWithAlarmServerAsync(startingParams));
        }

        /// <summary>
        /// Main loop. A failed send leaves its records queued, because only SendDataCompleted
        /// removes them. The loop pauses after a poll that ends a round and for longer after an
        /// error. The finally block sets Stopped, which lets ShutDownAsync return.
        /// </summary>
        async Task CommunicateWithAlarmServerAsync(ProjectStartingParams startingParams)
        {
            try
            {
                Sleeper sleeper = new Sleeper();
                bool firstRunAfterProblem = true;
                while (!m_CommunicationState_ReqAlarmQueueLock.StopRequest)
                {
                    try
                    {
                        Task<OperationOnMultipleRecordsResult> setAlarmChangesTask;
                        SendDataUserState typedUserInfo;
                        Task<GetCommandsSinceResponse> getCommandsTask;
                        // The batch is chosen and the call started under the lock; the awaits run
                        // outside it, so the event handler can keep queueing meanwhile.
                        lock (m_AlarmQueueLock)
                        {
                            if (firstRunAfterProblem)
                            {
                                OrganizeQueuesAfterReconnect_ReqAlarmQueueLock();
                                firstRunAfterProblem = false;
                                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Trying to connect to alarm server {0}. Project: {1}", m_AlarmConfiguration.Url, m_Project.Name);
                            }
                            ProcessData_ReqAlarmQueueLock(out setAlarmChangesTask, out typedUserInfo, out getCommandsTask);
                        }
                        if (setAlarmChangesTask != null)
                        {
                            // If the send throws, the await jumps to the catch before any records
                            // are removed.
                            SendDataCompleted_LocksAlarmQueue(await setAlarmChangesTask, typedUserInfo);
                        }
                        if (getCommandsTask != null)
                        {
                            // False means the round ended or processing failed, so the loop
                            // pauses; true polls the next page at once.
                            if (!GetChangedStatesCompleted_LocksAlarmQueue(await getCommandsTask))
                            {
                                await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 1000);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The next poll restarts from the minimum time at offset 0, and the next
                        // pass reorganizes the queues as after a reconnect.
                        firstRunAfterProblem = true;
                        lock (m_AlarmQueueLock)
                        {
                            ResetTaskAndParams_ReqAlarmQueueLock(true, true);
                            SendQueuedStatesToBuffer_ReqAlarmQueueLock();
                        }
                        object reason;
                        // Endpoint not found is logged as short text; other exceptions are logged
                        // in full, starting on a new line.
                        if(e is System.ServiceModel.EndpointNotFoundException)
                        {
                            reason = "EndpointNotFound";
                        }
                        else
                        {
                            reason = e;
                        }
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Error comm with AS {0}. Project: {1},{2}exc: {3}", m_AlarmConfiguration.Url, m_Project.Name, reason is string ? string.Empty : "\r\n", reason);
                    }
                    // Delay before retrying after an error.
                    if (firstRunAfterProblem)
                    {
                        await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 2000);
                    }
                }
            }
            finally
            {
                m_CommunicationState_ReqAlarmQueueLock.Stopped = true;
            }
        }

        /// <summary>
        /// Runs after a communication error. Only when a file buffer exists and the current and
        /// buffered counts together exceed MaxAlarmQueueLength are both written to file, buffered
        /// records first. They are cleared only if SaveData reports success. Example: with a
        /// maximum of 1000, 700 plus 400 records are saved, while 600 plus 400 stay in memory.
        /// </summary>
        void SendQueuedStatesToBuffer_ReqAlarmQueueLock()
        {
            if ((m_Buffer_ReqAlarmQueueLock != null) && (m_CurrentAlarmStates_ReqAlarmQueueLock.Count + m_BufferedAlarmStates_ReqAlarmQueueLock.Count > m_AlarmConfiguration.MaxAlarmQueueLength))
            {
                List<AlarmRecord> bufferedAlarmStates = new List<AlarmRecord>();
                foreach(AlarmRecord rec in m_BufferedAlarmStates_ReqAlarmQueueLock)
                {
                    bufferedAlarmStates.Add(rec);
                }
                foreach(AlarmRecord rec in m_CurrentAlarmStates_ReqAlarmQueueLock)
                {
                    bufferedAlarmStates.Add(rec);
                }
                if ((bufferedAlarmStates.Count > 0) && m_Buffer_ReqAlarmQueueLock.SaveData(bufferedAlarmStates))
                {
                    m_BufferedAlarmStates_ReqAlarmQueueLock.Clear();
                    m_CurrentAlarmStates_ReqAlarmQueueLock.Clear();
                }
            }
        }

        /// <summary>
        /// Only requests the stop: queueing stops at once, and the loop ends when it next checks
        /// the flag at the top of a pass.
        /// </summary>
        internal void SetStopRequest()
        {
            lock (m_AlarmQueueLock)
            {
                m_CommunicationState_ReqAlarmQueueLock.StopRequest = true;
            }
        }

        /// <summary>
        /// Waits for the loop to report Stopped, measured by the diagnostic stopwatch.
        /// SetStopRequest has to come first; otherwise the loop keeps running and the wait ends by
        /// aborting the client.
        /// </summary>
        internal async Task ShutDownAsync(ProjectStoppingParams stoppingParams)
        {
            int maxWait = 30;
            Sleeper sleeper = new Sleeper();
            stoppingParams.ParentDiag.Stopwatch_Start();
            try
            {
                while (true)
                {
                    lock (m_AlarmQueueLock)
                    {
                        if (m_CommunicationState_ReqAlarmQueueLock.Stopped)
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Alarm server register stopped: {0}", m_Project.Name);
                            return;
                        }
                    }
                    // The flag is checked up to 31 times with 30 pauses between checks; on the
                    // last failed check the client is aborted and a diagnostic error is recorded.
                    if (maxWait-- == 0)
                    {
                        m_AlarmServerAccess.Abort();
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, "Alarm server register aborted: {0}", m_Project.Name);
                        stoppingParams.ParentDiag.AddError("Waiting to Alarm server stop was aborted.");
                        return;
                    }
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Waiting for Alarm server register to stop. Project: {0}", m_Project.Name);
                    await AsyncSleepHelper.TimeBase50ms.Sleep(sleeper, 300);
                }
            }
            finally
            {
                stoppingParams.ParentDiag.Stopwatch_Stop();
            }
        }

        /// <summary>
        /// Disposes the client through its GenericServerClient base; it does not stop the loop or
        /// wait for it.
        /// </summary>
        public void Dispose()
        {
            if (m_AlarmServerAccess != null)
            {
                ((GenericServerClient)m_AlarmServerAccess).Dispose();
            }
        }
    }
}
