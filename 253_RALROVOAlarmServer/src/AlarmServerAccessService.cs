/*
 * Exposes an alarm server to remote clients over WCF and keeps per-client bookkeeping for it.
 * ServerAccess forwards each call, keyed by the caller's WCF session id, to ServerImplementation,
 * and turns credential and authorization exceptions into typed faults. Its data-transfer part
 * moves persistent data in chunks through file transfer sessions held on the caller's connection.
 * ControllingClients turns the presence or expiry of submitters into state records on alarm
 * points. ChangedStatesTracker keeps per-token queues that let each principal state in
 * AlarmServerConnectedPrincipalStates page out changed alarm records and metadata, and
 * MaintenanceService runs a background loop that drives monitoring updates and the
 * controlling-client check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Authentication;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using RALROVO.Core.Access;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Connections;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Access.Tree;
using RALROVO.Core.Collections;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Collections.ExpirableCollections;
using RALROVO.Core.Persistence.Remote.Server;
using RALROVO.Core.Persistence.Storage;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Data.Rights;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.JalmeDor.Domain.Shared;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;



#pragma warning disable 0618 



namespace RALROVO.AlarmServer
{
    /// <summary>
    /// One service object serves every session, and calls run concurrently on it without being
    /// marshalled to a synchronization context. Everything reached through m_Server must therefore
    /// cope with parallel callers. Exception details are included in faults sent back to clients.
    /// </summary>
    [ServiceBehavior(Namespace = "http://alarms.example/alarmserver", InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
    [Obsolete("Nebudeme pouzivat - misto toho IAlarmServerAccess")]
    public class ServerAccess : IServer, ILogin, IDataTransfer
    {
        /// <summary>
        /// Limit in bytes for one transfer chunk: it is reported to upload clients as maxChunkSize
        /// and passed to each DownloadChunk call.
        /// </summary>
        private const int MaxDownloadUploadChunkSize = 10 * 1000;
        private ServerImplementation m_Server;

        public ServerAccess(ServerImplementation serverImplementation)
        {
            m_Server = serverImplementation;
        }

        /// <summary>
        /// Passes a readable remote endpoint ("IP Address: host:port") to the server together with
        /// the credentials. If the endpoint property is absent, an empty string is passed instead.
        /// Only InvalidCredentialException is turned into a typed fault; any other exception
        /// propagates unchanged.
        /// </summary>
        public void Login(string name, string password)
        {
            try
            {
                string remoteEndpoint = string.Empty;
                RemoteEndpointMessageProperty endpointProperty =
                    OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as
                        RemoteEndpointMessageProperty;
                if (endpointProperty != null)
                    remoteEndpoint = string.Format("IP Address: {0}:{1}", endpointProperty.Address, endpointProperty.Port);

                // The WCF session id ties this login to every later call on the same channel,
                // because all other operations identify the caller only by it.
                m_Server.Login(OperationContext.Current.SessionId, name, password, remoteEndpoint);
            }
            catch (InvalidCredentialException ex)
            {
                throw new FaultException<InvalidCredentialException>(ex, ex.Message);
            }
        }


        /// <summary>
        /// Unlike the other operations, no exception is translated into a typed fault here.
        /// </summary>
        public void Logout()
        {
            m_Server.Logout(OperationContext.Current.SessionId);
        }

        /// <summary>
        /// UnauthorizedAccessException from the server becomes
        /// FaultException&lt;UnauthorizedAccessException&gt; so clients can catch it by type. The
        /// same wrapping is repeated in the operations below.
        /// </summary>
        public void SetAlarmChange(AlarmRecord alarmChangeRecord)
        {
            try
            {
                m_Server.SetAlarmChange(OperationContext.Current.SessionId, alarmChangeRecord);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
            }
        }

        /// <summary>
        /// The impersonated user travels alongside the record; whether the caller may act as that
        /// user is decided inside ServerImplementation.SetAlarmChangeAs.
        /// </summary>
        public void SetAlarmChangeAs(UserInfo impersonateUser, AlarmRecord alarmChangeRecord)
        {
            try
            {
                m_Server.SetAlarmChangeAs(OperationContext.Current.SessionId, impersonateUser, alarmChangeRecord);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
            }
        }

        /// <summary>
        /// The server's notFinishedYet flag is passed back unchanged, so paging is driven entirely
        /// by ServerImplementation.
        /// </summary>
        public IList<AlarmRecord> GetChangedStates(out bool notFinishedYet)
        {
            try
            {
                return m_Server.GetChangedStates(OperationContext.Current.SessionId, out notFinishedYet);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
            }
        }

        public void SetMetadata(PathDefinition where, IList<MetadataItem> metadata)
        {
            try
            {
                m_Server.SetMetadata(OperationContext.Current.SessionId, where, metadata);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
            }
        }

        public void RemoveMetadata(PathDefinition where, IList<string> keys)
        {
            try
            {
                m_Server.RemoveMetadata(OperationContext.Current.SessionId, where, keys);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
            }
        }

        public IList<MetadataChangeItem> GetChangedMetadata(out bool notFinishedYet)
        {
            try
            {
                return m_Server.GetChangedMetadata(OperationContext.Current.SessionId, out notFinishedYet);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
            }
        }

        /// <summary>
        /// Both history entry points feed the same PrepareHistory call. Each fills only its own
        /// definition and passes an empty nullable for the other, so exactly one definition kind
        /// reaches the server per call.
        /// </summary>
        public DateTime PrepareHistoryOnPath(TreeHistoryDefinition definition, out bool intervalPruned)
        {
            try
            {
                return m_Server.PrepareHistory(OperationContext.Current.SessionId, definition,
                    new AlarmPointHistoryDefinition?(), out intervalPruned);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
            }
        }

        public DateTime PrepareHistoryOfAlarmPoint(AlarmPointHistoryDefinition definition, out bool intervalPruned)
        {
            try
            {
                return m_Server.PrepareHistory(OperationContext.Current.SessionId, new TreeHistoryDefinition?(),
                    definition, out intervalPruned);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
            }
        }

        /// <summary>
        /// Reads history for the session. In this class, the two Prepare methods are the only
        /// places that hand the server a history definition.
        /// </summary>
        public IList<AlarmRecord> GetHistory(out bool notFinishedYet)
        {
            try
            {
                return m_Server.GetHistory(OperationContext.Current.SessionId, out notFinishedYet);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
            }
        }

        #region IDataTransfer Members

        /// <summary>
        /// maxChunkSize is assigned before the connection lookup, so the out value is set even on
        /// the throwing path. The returned Guid is the id the client must pass to UploadChunk or
        /// CancelDataTransfer.
        /// </summary>
        public Guid CreateUploadSession(DataId id, Metadata metadata, out int maxChunkSize)
        {
            maxChunkSize = MaxDownloadUploadChunkSize;
            ClientConnection connection = m_Server.GetConnection(OperationContext.Current.SessionId);
            if (connection != null)
            {
                return
                    connection.CreateFileTransferSession(FileTransferSessionType.Upload, id, metadata).Properties.Id;
            }
            // Reached when the server knows no connection for this session id.
            throw new ApplicationException("Cannot create a session.");
        }

        /// <summary>
        /// Appends the data to the named upload session. An unknown connection or session id
        /// discards the data without error.
        /// </summary>
        public bool UploadChunk(Guid uploadSessionId, byte[] data, bool lastChunk)
        {
            AlarmServerClientConnection connection = m_Server.GetConnection(OperationContext.Current.SessionId);
            if (connection != null)
            {
                FileTransferSession session = connection.GetFileTransferSession(uploadSessionId);
                if (session != null)
                {
                    session.UploadChunk(data);

                    #region when it is the last chunk

                    // On the last chunk, the whole accumulated buffer is stored under the DataId
                    // and client metadata given at creation. The session is then removed, so its
                    // id is no longer valid.
                    if (lastChunk)
                    {
                        FileTransferProperties prop = session.Properties;
                        m_Server.SetPersistentData(OperationContext.Current.SessionId, prop.DataId,
                            prop.Metadata.ClientPart, new Content(session.GetBufferCopy()));
                        // If SetPersistentData throws, this delete is skipped and the session
                        // stays registered on the connection.
                        connection.DeleteFileTransferSession(uploadSessionId);
                    }

                    #endregion

                }
            }
            return false;
        }

        /// <summary>
        /// Loads the whole content up front and copies it into a new download session's buffer. The
        /// result carries the session id, the buffered length and empty metadata; later
        /// DownloadChunk calls only read from that buffer.
        /// </summary>
        public FileDownloadInfo CreateDownloadSession(DataId id)
        {
            ClientConnection connection = m_Server.GetConnection(OperationContext.Current.SessionId);
            if (connection != null)
            {
                Content content = m_Server.GetPersistentDataXXXX(OperationContext.Current.SessionId, id);
                Metadata metadata = Metadata.Empty;
                FileTransferSession session = connection.CreateFileTransferSession(FileTransferSessionType.Download, id,
                    metadata);
                session.FillBuffer(content.Data);
                return new FileDownloadInfo(session.Properties.Id, session.FileLength, metadata);
            }
            throw new ApplicationException("Cannot create a session - unknown client.");
        }

        /// <summary>
        /// lastChunk starts as true, so an unknown connection or session returns a null chunk with
        /// lastChunk set, which tells the client there is nothing further to read.
        /// </summary>
        public byte[] DownloadChunk(Guid downloadSessionId, out bool lastChunk)
        {
            byte[] chunk = null;
            lastChunk = true;
            ClientConnection connection = m_Server.GetConnection(OperationContext.Current.SessionId);
            if (connection != null)
            {
                FileTransferSession session = connection.GetFileTransferSession(downloadSessionId);
                if (session != null)
                {
                    chunk = session.DownloadChunk(out lastChunk, MaxDownloadUploadChunkSize);
                }
            }
            // Once the final chunk has been handed out, the session is removed, and later calls
            // with the same id fall into the null/true path above. The same delete is also issued
            // when the id matched no session.
            if (lastChunk && connection != null)
                connection.DeleteFileTransferSession(downloadSessionId);
            return chunk;
        }

        /// <summary>
        /// Removes an upload or download session alike. When the caller has no connection, nothing
        /// happens.
        /// </summary>
        public void CancelDataTransfer(Guid fileTransferSession)
        {
            ClientConnection connection = m_Server.GetConnection(OperationContext.Current.SessionId);
            if (connection != null)
                connection.DeleteFileTransferSession(fileTransferSession);
        }

        #endregion
    }

 
    /// <summary>
    /// Expirable entries keyed by submitter instance id mark clients that count as present; the
    /// base is given a period of 30 seconds. m_ClientActivityTracker maps alarm point ids to the
    /// submitter each point watches. Both collections are read and changed only while holding the
    /// lock on m_Items_ReqItemsLock.
    /// </summary>
    internal class ControllingClients : SynchronizedDictionaryOfExpirableItems<string,ControllingClient>
    {
        private ServerImplementation m_ServerEngine;
        private Dictionary<string, ClientActivityTrackItem> m_ClientActivityTracker;

        public ControllingClients(ServerImplementation serverEngine)
            : base(TimeSpan.FromSeconds(30))
        {
            m_ServerEngine = serverEngine;
            m_ClientActivityTracker = new Dictionary<string, ClientActivityTrackItem>();
        }

        internal static readonly TimeSpan ProlongationPeriodMin = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Every submitter registered by reconfiguration gets this ten-minute expiry before it can
        /// drop out.
        /// </summary>
        internal static readonly TimeSpan ProlongationPeriodMax = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Sets the submitter's expiry to now plus prolongationPeriod, creating the entry if
        /// missing. The value overwrites the old expiry rather than extending it, so a shorter
        /// period can move it earlier. For example, an entry due in 8 minutes that receives a
        /// 30-second period now expires in 30 seconds. The period is not clamped here.
        /// </summary>
        internal void UpdateOrCreateClient(string submitterInstanceId, TimeSpan prolongationPeriod)
        {
            lock (m_Items_ReqItemsLock)
            {
                ControllingClient controllingClient;
                DateTime newExpiration = DateTime.UtcNow + prolongationPeriod;
                if (!m_Items_ReqItemsLock.TryGetValue(submitterInstanceId, out controllingClient))
                {
                    controllingClient = new ControllingClient(newExpiration);
                    m_Items_ReqItemsLock.Add(submitterInstanceId, controllingClient);
                }
                else
                {
                    controllingClient.SetExpiration(newExpiration);
                }
            }
        }

        /// <summary>
        /// Pairs a watched alarm point with the submitter id taken from that point's activity-check
        /// metadata value.
        /// </summary>
        private class ClientActivityTrackItem
        {
            internal AlarmPoint AlarmPoint;
            internal string SubmitterId;

            public ClientActivityTrackItem(AlarmPoint ap, string submitterId)
            {
                AlarmPoint = ap;
                SubmitterId = submitterId;
            }

        }

        /// <summary>
        /// Rebuilds both collections from the new alarm points. Every point whose metadata has the
        /// key "system.client.activity.check.name" is written to Error and tracked. Its submitter
        /// is registered with a ten-minute expiry. Points without the key are no longer tracked. On
        /// the next check pass a registered submitter counts as present, so the point moves from
        /// Error to UsedByServer.
        /// </summary>
        internal void CreateActivityClientsAfterReconfiguration_ReqConfReadLock(IEnumerable<AlarmPoint> newAlarmPoints)
        {
            DateTime utcNow = DateTime.UtcNow;
            DateTime newExpiration = utcNow + ProlongationPeriodMax;

            lock (m_Items_ReqItemsLock)
            {
                // Clearing also drops the expiries of clients that were already reporting, so each
                // restarts from the ten-minute grace period.
                m_Items_ReqItemsLock.Clear();
                m_ClientActivityTracker.Clear();

                foreach (AlarmPoint ap in newAlarmPoints)
                {
                    foreach (MetadataItem metaItem in ap.Metadata.MetadataList)
                    {
                        if (metaItem.Key == "system.client.activity.check.name")
                        {
                            ClientActivityTrackItem tmiActivity = new ClientActivityTrackItem(ap, metaItem.Value);
                            // The Error record is written once per matching metadata item, so a
                            // point carrying the key twice gets two records.
                            m_ServerEngine.DoSetAlarmChanges_ReqConfReadLock(new AlarmRecord[] { CreateAlarmState(ap, utcNow, State.Error, "Reconfigration of alarm server") }, null, false);
                            // A point carrying the activity key twice, or two points sharing one
                            // submitter id, keeps a single entry per key.
                            m_ClientActivityTracker[ap.Id] = tmiActivity;
                            // The first point registering a submitter sets its expiry; later
                            // points sharing that submitter leave it untouched.
                            if (!m_Items_ReqItemsLock.ContainsKey(tmiActivity.SubmitterId))
                                m_Items_ReqItemsLock.Add(tmiActivity.SubmitterId, new ControllingClient(newExpiration));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a full-payload state-change record for the point, attributed to the server itself
        /// as submitter, with importance 100, empty application state and tag, and utcNow as the
        /// client change time.
        /// </summary>
        private AlarmRecord CreateAlarmState(AlarmPoint parentAp, DateTime utcNow, State genericState, string logLine)
        {
            return
                new AlarmRecord
                {
                    ApplicationState = string.Empty,
                    ApplicationTag = string.Empty,
                    ClientChangeTime = utcNow,
                    Command = AlarmCommand.SetStateChange,
                    GenericState = genericState,
                    ChangeMethod = "AlarmServer",
                    Id = parentAp.Id,
                    Importance = 100,
                    Kind = RecordKind.StateChange,
                    LogLine = logLine,
                    RecordFlags = RecordFlags.EventIsFullPayload,
                    SubmitterInstanceId = "AlarmServer",
                    SubmitterInstanceName = "AlarmServer",
                    SubmitterTypeId = ServerImplementation.AlarmServerSubmitterTypeId
                };
        }

        /// <summary>
        /// Drops expired submitters first, under the same lock, so the presence test below sees
        /// current expiries. Then compares each tracked point's current state with its submitter's
        /// presence. Example: the submitter is absent and the state is UsedByServer without
        /// Warning, so the point becomes Free|Warning. On the next pass Free|Warning matches
        /// neither branch, so nothing more is written until the client reappears.
        /// </summary>
        internal void CheckActivityClients_ReqConfReadLock()
        {
            DateTime utcNow = DateTime.UtcNow;
            lock (m_Items_ReqItemsLock)
            {
                base.RunCleaning_ReqItemsLock(utcNow, false);
                foreach (ClientActivityTrackItem activityTrackItem in m_ClientActivityTracker.Values)
                {
                    bool changeAvailable = false;

                    bool used = m_Items_ReqItemsLock.ContainsKey(activityTrackItem.SubmitterId);
                    // The state of the point's last written record is the baseline; a record is
                    // written only when it has to move.
                    State newState = activityTrackItem.AlarmPoint.CurrentRecord.GenericState;
                    if (used)
                    {
                        // A client that is reporting again moves from a warning, from Error (or no
                        // state yet) to UsedByServer; a state that is already UsedByServer without
                        // Warning is left alone so no duplicate record is written on every pass.
                        if ((newState & State.Error) == State.Error || (newState & State.Warning) == State.Warning || newState == State.Unknown)
                        {
                            changeAvailable = true;
                            newState = State.UsedByServer;
                        }
                    }
                    else
                    {
                        // An absent client moves Error, Unknown or plain UsedByServer to
                        // Free|Warning. Any state that already has Warning, including an
                        // acknowledged one, is left unchanged.
                        if ((newState & State.Error) == State.Error || ((newState & (State.UsedByServer | State.Warning)) == State.UsedByServer) || newState == State.Unknown)
                        {
                            changeAvailable = true;
                            newState = State.Free | State.Warning;
                        }
                    }

                    if (changeAvailable)
                    {
                        // A trace line and a record are produced only for actual transitions, not
                        // on every pass.
                        AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Client activity change: client: {0} state: {1}", activityTrackItem.SubmitterId, newState);
                        m_ServerEngine.DoSetAlarmChanges_ReqConfReadLock(new AlarmRecord[] { CreateAlarmState(activityTrackItem.AlarmPoint, utcNow, newState, "Client activity changed") }, null, false);
                    }
                }

            }
        }

        /// <summary>
        /// Returns true and writes a server-generated record only when the record's Id is a tracked
        /// point; otherwise it returns false and writes nothing. SetAckInform adds Acknowledged to
        /// a state with Warning. For example, Free|Warning becomes Free|Warning|Acknowledged, which
        /// the check pass then leaves alone. DeleteAckInform turns UsedByServer without Warning
        /// into Error.
        /// </summary>
        internal bool ReactOnIncomingCommand_ReqConfReadLock(AlarmRecord alarmChangeRecord)
        {
            lock (m_Items_ReqItemsLock)
            {
                ClientActivityTrackItem tmi;
                if (m_ClientActivityTracker.TryGetValue(alarmChangeRecord.Id, out tmi))
                {
                    State newState = tmi.AlarmPoint.CurrentRecord.GenericState;
                    switch (alarmChangeRecord.Command)
                    {
                        case AlarmCommand.SetAckInform:
                            if ((newState & State.Warning) == State.Warning)
                                newState |= State.Acknowledged;
                            break;
                        case AlarmCommand.DeleteAckInform:
                            if ((newState & (State.UsedByServer | State.Warning)) == State.UsedByServer)
                                newState = State.Error;
                            break;
                    }

                    // Written even when the command changed nothing, so any command on a tracked
                    // point records the point's current state again.
                    m_ServerEngine.DoSetAlarmChanges_ReqConfReadLock(new AlarmRecord[] { CreateAlarmState(tmi.AlarmPoint, DateTime.UtcNow, newState, "Command executed directly on the Alarm Server") }, null, false);
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Carries only an expiry, which ControllingClients sets at creation and overwrites on each
    /// prolongation.
    /// </summary>
    internal class ControllingClient : ExpirableItemBase
    {
        private string m_ClientId;

        public ControllingClient(DateTime expiration)
        {
            m_Expiration = expiration;
        }

        internal void SetExpiration(DateTime newExpiration)
        {
            m_Expiration = newExpiration;
        }

        /// <summary>
        /// Returns the submitter instance id unchanged.
        /// </summary>
        internal static string CreateFqName(string submitterInstanceId)
        {
            return submitterInstanceId;
        }
    }


    /// <summary>
    /// Supplies the initial items for a polling token whose queue is new or has expired.
    /// </summary>
    public delegate void InitializationFillerDelegate<T>(Queue<T> queueToFill);
    /// <summary>
    /// Holds one queue per polling token; each queue stays alive for 90 seconds after its last
    /// GetRecords call. DistributeItem pushes new items into every live queue. GetRecords creates
    /// or refills the caller's queue and pages items out of it.
    /// </summary>
    internal class ChangedStatesTracker<T>
    {
        private static TimeSpan m_ExpirationPeriod = TimeSpan.FromSeconds(90);

        private class ExpirableQueue
        {
            internal DateTime Expiration;
            internal Queue<T> Queue;

            public ExpirableQueue()
            {
                // MinValue makes a new queue count as expired, so its first GetRecords call runs
                // the initialization filler.
                Expiration = DateTime.MinValue;
                Queue = new Queue<T>();
            }
        }

        private Dictionary<string, ExpirableQueue> m_Records;

        public ChangedStatesTracker()
        {
            m_Records = new Dictionary<string, ExpirableQueue>();
        }

        /// <summary>
        /// The same item is enqueued into every unexpired queue. Expired queues are collected
        /// during the loop and removed afterwards, because a Dictionary cannot be changed while it
        /// is being enumerated.
        /// </summary>
        internal void DistributeItem(T item)
        {
            List<string> expiredKeys = null;

            DateTime nowUtc = DateTime.UtcNow;

            lock (m_Records)
            {
                foreach (KeyValuePair<string, ExpirableQueue> kvp in m_Records)
                {
                    if (kvp.Value.Expiration <= nowUtc)
                    {
                        if (expiredKeys == null)
                            expiredKeys = new List<string>();
                        expiredKeys.Add(kvp.Key);
                    }
                    else
                    {
                        kvp.Value.Queue.Enqueue(item);
                    }
                }

                if (expiredKeys != null)
                {
                    for (int i = 0; i < expiredKeys.Count; i++)
                    {
                        m_Records.Remove(expiredKeys[i]);
                    }
                }
            }
        }

        /// <summary>
        /// A null token is replaced by a new GUID string, which the caller receives through the ref
        /// parameter and must send back next time. Up to maxCount items are dequeued. Example: with
        /// 250 items queued and maxCount 100, successive calls return 100, 100 and 50, and
        /// notFinishedYet is true, true, then false. With maxCount 0, an empty array is returned.
        /// </summary>
        internal IList<T> GetRecords(int maxCount, ref string dataIdToken, out bool notFinishedYet, InitializationFillerDelegate<T> initializationFiller)
        {
            ExpirableQueue q;

            DateTime nowUtc = DateTime.UtcNow;

            lock (m_Records)
            {
                // An eleventh token empties the table, so every poller, including this caller,
                // starts again from a filler snapshot.
                if (m_Records.Count > 10)
                {
                    m_Records.Clear();
                }

                if (dataIdToken == null)
                {
                    dataIdToken = XmlConvert.ToString(Guid.NewGuid());
                }

                if (!m_Records.TryGetValue(dataIdToken, out q))
                {
                    q = new ExpirableQueue();
                    m_Records.Add(dataIdToken, q);
                }

                // A client that does not poll within 90 seconds loses its pending items and
                // receives a fresh snapshot from the filler instead.
                if (q.Expiration <= nowUtc)
                {
                    q.Queue.Clear();
                    initializationFiller(q.Queue);
                }

                // Each poll pushes the expiry 90 seconds forward; the item count does not affect
                // it.
                q.Expiration = nowUtc + m_ExpirationPeriod;

                int resultCount = Math.Min(q.Queue.Count, maxCount);
                T[] result = new T[resultCount];
                for (int i = 0; i < resultCount; i++)
                {
                    result[i] = q.Queue.Dequeue();
                }

                notFinishedYet = q.Queue.Count > 0;

                return result;
            }
        }

        /// <summary>
        /// Snapshot taken under the table lock: the number of tokens and the sum of their queued
        /// items.
        /// </summary>
        internal Stats GetStats()
        {
            Stats s;

            lock (m_Records)
            {
                s.RecordCount = m_Records.Count;
                s.TotalItemsCount = 0;
                foreach(var v in m_Records.Values)
                {
                    s.TotalItemsCount += v.Queue.Count;
                }
            }

            return s;
        }

        internal struct Stats
        {
            public int RecordCount;
            public int TotalItemsCount;
        }
    }

    /// <summary>
    /// Keeps a state per connected principal, holding its rights table and two trackers. The
    /// Distribute methods push each alarm or metadata change only into the trackers of principals
    /// whose rights grant ViewAlarmItem on the affected point.
    /// </summary>
    internal class AlarmServerConnectedPrincipalStates : ConnectedPrincipalStates<AlarmServerConnectedPrincipalState>
    {

        public AlarmServerConnectedPrincipalStates(ConnectedPrincipals connectedPrincipals)
            : base(connectedPrincipals)
        {
        }

        /// <summary>
        /// The factory builds the state from the connected principal's key, the given configuration
        /// and the RevisionHash of connectedPrincipal; the base decides when the factory is called.
        /// </summary>
        internal AlarmServerConnectedPrincipalState EnsurePrincipalState_ReqConfLock(ConnectedPrincipal connectedPrincipal, ServerConfiguration configuration)
        {
            return base.EnsurePrincipalState(connectedPrincipal,
            delegate(ConnectedPrincipal principal)
            {
                return CreateAlarmServerConnectedState(
                    principal.Principal,
                    principal.PrincipalKey,
                    configuration,
                    connectedPrincipal.RevisionHash
                );
            }
            );
        }

        /// <summary>
        /// Rights are evaluated from the configured alarm trees. Membership in the administrator
        /// and impersonator groups is checked separately. Administrators get no branch exclusion
        /// filter, while every other principal gets one built from its rights table. All alarm
        /// points are passed in either case.
        /// </summary>
        internal static AlarmServerConnectedPrincipalState CreateAlarmServerConnectedState(
            PrincipalBase principal,
            ConnectedPrincipalKey principalKey,
            ServerConfiguration configuration,
            Guid revisionGuid)
        {
            var rightsTable=new EffectiveRightsTable(PermissionTreeItem.PrepareRightsTree<AlarmPointTreeItem>(principal, configuration.AlarmTrees.Items, true));
            bool admin= principal.IsInRole(AuthenticationEntityInfo.AlarmServerAdministratorsGroupId);
            bool impersonator = principal.IsInRole(AuthenticationEntityInfo.AlarmServerImpersonatorsGroupId);
            return 
            new AlarmServerConnectedPrincipalState
            (
                principal,
                principalKey,
                configuration.AlarmPoints.GetAllAlarmPoints(),
                admin,
                impersonator,
                rightsTable,
                admin?null:new ServerImplementation.ConfigurationTreeBranchExclusionFilter(rightsTable),
                revisionGuid
            );

        }

        /// <summary>
        /// A record whose Id matches no configured point is not distributed to anyone.
        /// </summary>
        internal void DistributeAlarmChangesToOtherClients_ReqReadConfLock(ServerConfiguration configuration, AlarmRecord alarmChangeRecord)
        {
            AlarmPoint ap = configuration.AlarmPoints[alarmChangeRecord.Id];
            if (ap != null)
            {
                // The principal-state lock is held while each tracker takes its own m_Records
                // lock, so these locks are always taken in that order here.
                lock (m_PrincipalStates)
                {
                    foreach (var info in m_PrincipalStates.Values)
                    {
                        if(info.RightsTable.PermissionGranted(ap, AlarmPointPermissionItem.ViewAlarmItem))
                        {
                            info.ChangedAlarmStatesTracker.DistributeItem(alarmChangeRecord);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Emits one item per visible point and metadata entry. For example, 2 visible points, 3
        /// items to set and 1 key to remove put 8 items into each live queue of that principal's
        /// metadata tracker. Null lists contribute nothing.
        /// </summary>
        internal void DistributeMetadataChangesToOtherClients_ReqReadConfLock(ServerConfiguration m_Configuration, IList<AlarmPoint> availableAlarmPoints, IList<MetadataItem> metadataToSet, IList<string> keysToRemove)
        {
            lock (m_PrincipalStates)
            {
                foreach (var info in m_PrincipalStates.Values)
                {
                    foreach (AlarmPoint ap in availableAlarmPoints)
                    {
                        if (info.RightsTable.PermissionGranted(ap, AlarmPointPermissionItem.ViewAlarmItem))
                        {
                            if (metadataToSet != null)
                            {
                                foreach (MetadataItem mi in metadataToSet)
                                {
                                    info.ChangedMetadataTracker.DistributeItem(new MetadataChangeItem(ap.Id, mi, false));
                                }
                            }
                            if (keysToRemove != null)
                            {
                                foreach (string k in keysToRemove)
                                {
                                    // A removal is represented as an item with the key, an empty
                                    // value and the flag set to true.
                                    info.ChangedMetadataTracker.DistributeItem(new MetadataChangeItem(ap.Id, new MetadataItem(k, string.Empty), true));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums both trackers' token counts and queued-item counts over all principal states.
        /// </summary>
        internal Stats GetStats()
        {
            Stats s;

            s.PrincipalStateCount = 0;
            s.StateSessionCount = 0;
            s.MetadataSessionCount = 0;
            s.TotalQueuedStatesCount = 0;
            s.TotalQueuedMetadataCount = 0;

            lock (m_PrincipalStates)
            {
                s.PrincipalStateCount = m_PrincipalStates.Count;
                foreach (var v in m_PrincipalStates.Values)
                {
                    ChangedStatesTracker<AlarmRecord>.Stats ss = v.ChangedAlarmStatesTracker.GetStats();
                    ChangedStatesTracker<MetadataChangeItem>.Stats bs = v.ChangedMetadataTracker.GetStats();
                    s.StateSessionCount += ss.RecordCount;
                    s.MetadataSessionCount += bs.RecordCount;
                    s.TotalQueuedStatesCount += ss.TotalItemsCount;
                    s.TotalQueuedMetadataCount += bs.TotalItemsCount;
                }
            }

            return s;
        }

        internal struct Stats
        {
            public int PrincipalStateCount;
            public int StateSessionCount;
            public int MetadataSessionCount;
            public int TotalQueuedStatesCount;
            public int TotalQueuedMetadataCount;
        }
    }

    /// <summary>
    /// Runs the maintenance loop on its own thread. Start must be called before WaitForStop, which
    /// joins the thread and clears the reference. SetStopRequestStop only sets the flag, so the
    /// usual order is SetStopRequestStop, then WaitForStop.
    /// </summary>
    internal class MaintenanceService
    {
        private ServerImplementation m_Server;
        private Thread m_ExecutingThread;
        /// <summary>
        /// Volatile, so the worker thread sees a stop request set from another thread.
        /// </summary>
        private volatile bool m_Running;

        public MaintenanceService(ServerImplementation server)
        {
            m_Server = server;
        }

        public void Start()
        {
            m_Running = true;
            // A thread created this way is a foreground thread, so the process keeps running until
            // the loop ends or Environment.Exit is called.
            m_ExecutingThread = new Thread(new ParameterizedThreadStart(ExecuteMaintenance));
            m_ExecutingThread.Name = "Alarm server";
            m_ExecutingThread.Start();
        }

        public void SetStopRequestStop()
        {
            m_Running = false;
        }

        public void WaitForStop()
        {
            m_ExecutingThread.Join();
            m_ExecutingThread = null;
        }

        private void ExecuteMaintenance(object state)
        {
            while (m_Running)
            {
                // Checked once per pass. After LicenseValidity has passed, a critical event is
                // traced and flushed twice with one-second sleeps between the steps. The process
                // then ends with exit code -99, even while other sessions are active.
                if (DateTime.UtcNow > ServerImplementation.LicenseValidity)
                {
                    AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Your license has expired.");
                    AlarmsTraceSource.Engine.Flush();
                    Thread.Sleep(1000);
                    AlarmsTraceSource.Engine.Flush();
                    Thread.Sleep(1000);
                    Environment.Exit(-99);
                }

                m_Server.UpdateMonitoringValues();

                m_Server.CheckControllingClients();

                // Waits about 10 seconds (100 × 100 ms) between passes but tests the flag after
                // each slice, so a stop request is noticed within about 100 ms once the current
                // pass has finished.
                for (int c = 0; c < 100; c++)
                {
                    Thread.Sleep(100);
                    if (!m_Running)
                        break;
                }
            }
        }
    }
}


#pragma warning restore 
