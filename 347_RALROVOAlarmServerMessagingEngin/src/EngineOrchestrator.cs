/*
 * Drives a messaging engine through its start, configuration loading, run and stop cycle. It does
 * this as the engine's "orchestrator" part, reacting to each state callback. StartServer loads the
 * persisted state cache and puts the engine in STARTING. The handlers then step through
 * GETTING_MSG_CONFIG, MSG_CHANGE_INIT, GETTING_AS_CONFIG and AS_CHANGE_INIT to RUNNING, adding and
 * removing named engine parts as configuration is reloaded. In RUNNING it polls the message and
 * alarm-server configuration loaders at throttled intervals and goes back to a loading state when
 * either reports a change. The volatile flags set by StopServer, RequestsStop and RequestsRestart
 * are read by the handlers other than FINISHING to steer toward FINISHING or a reload, and
 * StopServer waits for the STOPPED state that FINISHING issues.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web.Services.Description;

using RALROVO.Core;
using RALROVO.Core.Access.Server;
using RALROVO.Core.ServerMonitor.Core;
using RALROVO.Core.ServerMonitor.Server;

using RALROVO.AlarmServer.Messaging.Definition;
using RALROVO.AlarmServer.Messaging.EngineV2.Loaders;
using RALROVO.AlarmServer.ServerAccess;
using RALROVO.AlarmServer.Shared.Configuration;

using RALROVO.Core.Access.Client;
using RALROVO.Core.Configuration;

using RALROVO.JalmeDor.Domain.Shared;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;


namespace RALROVO.AlarmServer.Messaging.EngineV2 {
    public class EngineOrchestrator : MessagingEnginePartBase {
        /// <summary>
        /// Throttles SaveActivityMap: the activity map is persisted only after
        /// PersistActivitiesGuidRate has passed since this time.
        /// </summary>
        private DateTime m_LastActivitySave = DateTime.UtcNow;
        /// <summary>
        /// Throttles the queued state-cache store in SaveStateCache while the engine is RUNNING.
        /// </summary>
        private DateTime m_LastStateSave = DateTime.UtcNow;

        /// <summary>
        /// The state cache is read from the persistence file before the engine starts, so every
        /// handler and part sees it from the first state onward. A second call while running throws
        /// rather than restarting.
        /// </summary>
        public void StartServer() {
            lock(m_RunningLock) {
                if( m_Running ) {
                    throw new InvalidOperationException("the server is already running.");
                }

                m_StateCache = StateCache.LoadFromFile(m_PersistentStatePath.FullName);

                m_Running = true;
                // Clears any stop or restart requested during a previous run; otherwise the
                // STARTING handler would go straight to FINISHING.
                m_RequestsStop = m_RequestsRestart = false;

                this.m_Engine.RemovePart(this);
                // STARTING is set while this part is out of the engine, then the part is added
                // back, so OnSTARTING is the first handler reached through the engine.
                this.m_Engine.EngineState.IssueStateTransition(ENGINE_STATE_STARTING);
                this.m_Engine.AddPart(this);

                this.m_StartTime = DateTime.UtcNow;

                m_Engine.Run();
            }
        }

        /// <summary>
        /// Stopping is cooperative: clearing m_Running makes the next handler call go to FINISHING,
        /// and FINISHING issues STOPPED. The lock is held for the whole wait.
        /// </summary>
        public void StopServer() {
            lock(m_RunningLock) {
                if( !m_Running ) {
                    throw new InvalidOperationException("the server is not running.");
                }

                m_Running = false;
                // Polls every 100 ms with no timeout; if the engine never reaches STOPPED, this
                // call never returns.
                while( m_Engine.EngineState.GetCurrent() != ENGINE_STATE_STOPPED ) {
                    Thread.Sleep(100);
                }

                m_Engine.Stop();
                // The state is STOPPED by now, so SaveStateCache takes its direct branch and
                // writes the file synchronously instead of queueing it on the evaluation part.
                SaveStateCache();
            }
        }

        /// <summary>
        /// Engine state ids passed to IssueStateTransition and matched by Int2StateString; STOPPED
        /// is 8, not 0.
        /// </summary>
        public const int ENGINE_STATE_STOPPED = 8;
        public const int ENGINE_STATE_RUNNING = 1;		    
        public const int ENGINE_STATE_AS_CHANGE_INIT = 2;
        public const int ENGINE_STATE_MSG_CHANGE_INIT = 3;
        public const int ENGINE_STATE_GETTING_MSG_CONFIG = 4;
        public const int ENGINE_STATE_GETTING_AS_CONFIG = 5;
        public const int ENGINE_STATE_FINISHING = 6;
        public const int ENGINE_STATE_STARTING = 7;

        /// <summary>
        /// Names under which parts are looked up and removed through GetPartByName and
        /// TryRemovePart; the orchestrator registers itself under "orchestrator".
        /// </summary>
        public const string ENGINE_PART_ORCHESTRATOR = "orchestrator";
        public const string ENGINE_PART_ASREFRESH = "as_update";
        public const string ENGINE_PART_CHNLACC = "channel_access";
        public const string ENGINE_PART_EVAL = "evaluation";
        public const string ENGINE_PART_CHECK = "eval_check";
        public const string ENGINE_PART_COMMANDPROC = "command_processor";

        /// <summary>
        /// There are three outcomes. In RUNNING, once PersistStateRate has passed and an evaluation
        /// part exists, the store is queued as an action on that part. In RUNNING otherwise,
        /// nothing is stored and m_LastStateSave is left unchanged. In any other state, the file is
        /// written at once on the calling thread.
        /// </summary>
        private void SaveStateCache() {
            if( ParentEngine.EngineState.GetCurrent() == ENGINE_STATE_RUNNING &&
                ( DateTime.UtcNow - m_LastStateSave > MessagingSettings.PersistStateRate ) &&
                m_Engine.GetPartByName<EvaluationDomain>(ENGINE_PART_EVAL) != null ) {

                m_Engine.GetPartByName<EvaluationDomain>(ENGINE_PART_EVAL).IssueAction(
                    (o, dummy) => {
                        MessagingEngineTrace.LogEvent(TraceEventType.Verbose, "storing cache to {0}", m_PersistentStatePath.FullName );
                        StateCache.StoreToFile(m_PersistentStatePath.FullName, m_StateCache);
                    },
                    null );

                // Set when the action is queued, not when the file is actually written.
                m_LastStateSave = DateTime.UtcNow;
            }
            else if( ParentEngine.EngineState.GetCurrent() != ENGINE_STATE_RUNNING ) {
                MessagingEngineTrace.LogEvent(TraceEventType.Verbose, "storing cache to {0}", m_PersistentStatePath.FullName );
                StateCache.StoreToFile(m_PersistentStatePath.FullName, m_StateCache);
            }
        }

        /// <summary>
        /// Queues an update on the evaluation part that sets the generic state of the client's
        /// AS-connection-error private alarm point. Ok clears it and Active raises it. If no point
        /// has that key, nothing changes. The lookup uses AlarmPointManager as it is when the
        /// action runs.
        /// </summary>
        internal void RaiseASError(Shared.Data.State state) {
            this.m_Engine.GetPartByName<EvaluationDomain>(ENGINE_PART_EVAL).IssueAction(
                (aDomain, parm) => {
                    // The key is the client's private prefix, an underscore, then the
                    // connection-error name.
                    if( this.AlarmPointManager.PrivatePoints.ContainsKey(ClientDefinition.ClientPrivateAPPrefix + "_" + ClientDefinition.ClientAsConnectionError) ) {
                        this.AlarmPointManager.PrivatePoints[ClientDefinition.ClientPrivateAPPrefix + "_" + ClientDefinition.ClientAsConnectionError].CurrentRecord.GenericState = state;
                    }
                },
                null);
        }

        /// <summary>
        /// Called on every RUNNING pass; the map is persisted only when PersistActivitiesGuidRate
        /// has passed since the last save.
        /// </summary>
        private void SaveActivityMap() {
            if( DateTime.UtcNow - m_LastActivitySave > MessagingSettings.PersistActivitiesGuidRate ) {
                m_LastActivitySave = DateTime.UtcNow;
                MessagingTraceLogOp_.PersistMap();
            }
        }

        /// <summary>
        /// Unconditional save that also resets the throttle timer; used after a message
        /// configuration load.
        /// </summary>
        private void SaveActivityMapNow() {
            m_LastActivitySave = DateTime.UtcNow;
            MessagingTraceLogOp_.PersistMap();
        }

        /// <summary>
        /// Removes each named part that is present. Names with no matching part are skipped, so
        /// repeated calls or parts that were never added do no harm.
        /// </summary>
        private void TryRemovePart(params string[] ids) {
            foreach( var id in ids ) {
                if( m_Engine.GetPartByName<EnginePart>(id) != null ) {
                    m_Engine.RemovePart(m_Engine.GetPartByName<EnginePart>(id));
                }
            }
        }

        /// <summary>
        /// The old state is read before the transition so the log line shows both ends, for example
        /// "RUNNING -&gt; FINISHING".
        /// </summary>
        private void IssueTransition(int newState) {
            string oldState = Int2StateString(m_Engine.EngineState.GetCurrent());
            string newStateStr = Int2StateString(newState);

            MessagingEngineTrace.LogInformation(Id, "{0} -> {1}", oldState, newStateStr);
            m_Engine.EngineState.IssueStateTransition(newState);
        }

        /// <summary>
        /// Maps a state id to its log name. Any value not in the constants, such as 0, yields an
        /// empty string.
        /// </summary>
        private string Int2StateString(int stateId) {
            string retval = string.Empty;
            switch( stateId ) {
                case ENGINE_STATE_AS_CHANGE_INIT:
                    retval = "AS_CHANGE_INIT"; break;
                case ENGINE_STATE_FINISHING:
                    retval = "FINISHING"; break;
                case ENGINE_STATE_GETTING_AS_CONFIG:
                    retval = "GETTING_AS_CONFIG"; break;
                case ENGINE_STATE_GETTING_MSG_CONFIG:
                    retval = "GETTING_MSG_CONFIG"; break;
                case ENGINE_STATE_MSG_CHANGE_INIT:
                    retval = "MSG_CHANGE_INIT"; break;
                case ENGINE_STATE_RUNNING:
                    retval = "RUNNING"; break;
                case ENGINE_STATE_STARTING:
                    retval = "STARTING"; break;
                case ENGINE_STATE_STOPPED:
                    retval = "STOPPED"; break;
            }
            return retval;
        }

        // this is WEIRD: we have three requestes initially set to false, and
        // some of the active states check them and modify them 
        // if true
        private bool HasBeenRunning = false;

        // false means that it runs. this weird logic is kept
        // here from the previous version.
        private volatile bool m_RequestsStop;
        /// <summary>
        /// Cleared by StopServer. The handlers read it without the lock, so the flags are volatile
        /// to make each new value visible to the engine's calls.
        /// </summary>
        private volatile bool m_Running = false;
        /// <summary>
        /// Set by RequestsRestart and cleared only on entry to OnGETTING_MSG_CONFIG. Until then,
        /// handlers keep routing to GETTING_MSG_CONFIG.
        /// </summary>
        private volatile bool m_RequestsRestart = false;

        /// <summary>
        /// Only raises the flag. The reload happens when a handler next reads it, which in RUNNING
        /// also removes the state refresher.
        /// </summary>
        public void RequestsRestart() {
            m_RequestsRestart = true;
        }

        /// <summary>
        /// Unlike StopServer, this neither waits, stops the engine nor saves the cache; handlers
        /// just move to FINISHING.
        /// </summary>
        public void RequestsStop() {
            m_RequestsStop = true;
        }

        /// <summary>
        /// Values published by the monitoring data server, which is started in STARTING and stopped
        /// in FINISHING.
        /// </summary>
        ValuesStore m_MonitoringValues;
        DataServer m_MonitoringDataServer;
        
        
        public ValuesStore MonitoringValues {
            get {
                return m_MonitoringValues;
            }
        }

        public string AlarmServerEndpointName { get; private set; }

        /// <summary>
        /// Set once in the constructor; DomainServerIdentity is the one handed to the AS loader.
        /// </summary>
        private ServerIdentity m_AlarmServerIdentity;
        public ServerIdentity AlarmServerIdentity {
            get { return m_AlarmServerIdentity; }
        }

        public ServerCredentials AlarmServerCredentials { get; private set; }


        private ServerIdentity m_DomainServerIdentity;
        public ServerIdentity DomainServerIdentity {
            get { return m_DomainServerIdentity; }
        }

        public ServerCredentials DomainServerCredentials { get; private set; }


        /// <summary>
        /// Replaced through the out parameter of the AS loader in LoadAS. A null value makes
        /// OnGETTING_AS_CONFIG sleep and retry instead of advancing.
        /// </summary>
        private ServerConfiguration m_AlarmServerConfiguration;
        public ServerConfiguration AlarmServerConfiguration {
            get { return m_AlarmServerConfiguration; }
            protected set { m_AlarmServerConfiguration = value; }
        }

        /// <summary>
        /// Rebuilt from the new client definition and alarm server configuration on each LoadAS.
        /// </summary>
        private AlarmPointManager m_AlarmPointManager;
        public AlarmPointManager AlarmPointManager {
            get { return m_AlarmPointManager; }
        }

        /// <summary>
        /// Replaced by LoadAS; the messaging user is looked up among m_DomainUsers.
        /// </summary>
        private List<GroupInfo> m_DomainGroups = new List<GroupInfo>();
        public List<GroupInfo> DomainGroups {
            get { return m_DomainGroups; }
            protected set { m_DomainGroups = value; }
        }

        private List<UserInfo> m_DomainUsers = new List<UserInfo>();
        public List<UserInfo> DomainUsers {
            get { return m_DomainUsers; }
            protected set { m_DomainUsers = value; }
        }

        /// <summary>
        /// Loaded in StartServer and written by SaveStateCache.
        /// </summary>
        private StateCache m_StateCache;
        public StateCache StateCache {
            get { return m_StateCache; }
        }

        private ClientDefinition m_ClientDefinition;
        public ClientDefinition ClientDefinition {
            get { return m_ClientDefinition; }
        }

        /// <summary>
        /// The domain user whose name equals the client's user name, found in LoadAS.
        /// </summary>
        private UserInfo m_MessagingUser;
        public UserInfo MessagingUser {
            get { return m_MessagingUser; }
        }

        /// <summary>
        /// Tried in array order by CheckMsgConfigChange and LoadMsgConfig; the first loader that
        /// does not throw is used.
        /// </summary>
        private MsgConfigLoader[] m_MsgLoaders;
        /// <summary>
        /// Index of the loader that last answered a change check or was tried for a load.
        /// </summary>
        private int m_MsgLoaderSel;

        private AsConfigLoader m_AsLoader;

        private DateTime m_StartTime;

        /// <summary>
        /// Replaced with a new instance at the start of each LoadAS.
        /// </summary>
        private SourceAccess m_SourceAccess = new SourceAccess();

        internal SourceAccess SourceAccess {
            get {
                return m_SourceAccess;
            }
        }

        private FileInfo m_PersistentStatePath;
        /// <summary>
        /// Replaced in the constructor, which then adds this part to the new engine.
        /// </summary>
        private Engine m_Engine = new Engine();
        private object m_RunningLock = new object();

        public int CurrentState {
            get { return ParentEngine.EngineState.GetCurrent(); }
        }

        /// <summary>
        /// The endpoint name and credentials are assigned before the loaders are built, because
        /// GetMsgLoader and GetASDSLoader read them. These virtual calls run before a derived
        /// class's constructor body, so overrides cannot rely on fields that body sets.
        /// </summary>
        public EngineOrchestrator( ServerIdentity alarmServerIdentity,
            ServerIdentity domainServerIdentity,
            string alarmServerEndpointName,
            ServerCredentials alarmServerCredentials,
            string clientInstanceId,
            FileInfo persistencePath ) : base(ENGINE_PART_ORCHESTRATOR){

            m_AlarmServerIdentity = alarmServerIdentity;
            m_DomainServerIdentity = domainServerIdentity;
            m_PersistentStatePath = persistencePath;

            AlarmServerCredentials = alarmServerCredentials;
            AlarmServerEndpointName = alarmServerEndpointName;

            m_ClientDefinition = new ClientDefinition(clientInstanceId);

            m_Engine = new Engine();
            m_Engine.AddPart(this);

            // creating loaders 
            m_MsgLoaders = GetMsgLoader();
            // Created once here and reused for every later change check and load.
            m_AsLoader = GetASDSLoader();

            m_MonitoringValues = new ValuesStore(clientInstanceId);
            // Monitoring credentials come from app settings; without a password key nobody can
            // log in, as the password is then random.
            string userName = AppSettingsGetter.GetString("ServerMonitoringUserName", "admin");
            string password = AppSettingsGetter.GetString("ServerMonitoringPassword", Guid.NewGuid().ToString("N"));
            m_MonitoringDataServer = new DataServer(m_MonitoringValues, userName, password);
        }

        /// <summary>
        /// Creates the part added in GETTING_AS_CONFIG under the "as_update" name if none exists
        /// yet.
        /// </summary>
        protected virtual AlarmsStateRefresher CreateAsStateRefresher() {
            return new AlarmsStateRefresher();
        }

        /// <summary>
        /// Returns a single V2 loader with its own AlarmServerClient, so one failing check is
        /// enough to make CheckMsgConfigChange throw.
        /// </summary>
        protected virtual MsgConfigLoader[] GetMsgLoader() {
            return new MsgConfigLoader[] {
                new V2MsgLoader( new AlarmServerClient( AlarmServerEndpointName ) { Credentials = AlarmServerCredentials }, ClientDefinition )
            };
        }

        protected virtual AsConfigLoader GetASDSLoader() {
            return new AsConfigLoader(
                new AlarmServerClient(this.AlarmServerEndpointName) { Credentials = AlarmServerCredentials },
                DomainServerIdentity,
                ClientDefinition);
        }

        /// <summary>
        /// Throttled by MsgConfigChangeCheckRate; between checks it returns false. The first loader
        /// that answers without throwing decides the result. If all throw, it throws
        /// ApplicationException, and because the timestamp is not updated, the next call retries at
        /// once.
        /// </summary>
        protected virtual bool CheckMsgConfigChange() {
            bool retval = false;

            if( DateTime.UtcNow - this.m_lastConfigChangeCheck > MessagingSettings.MsgConfigChangeCheckRate ) {
                bool check = false;
                for( int i = 0; i < m_MsgLoaders.Length; i++ ) {
                    try {
                        // An exception here skips the index and timestamp updates and moves on to
                        // the next loader.
                        retval = m_MsgLoaders[i].Changed();
                        m_MsgLoaderSel = i;
                        check = true;
                        break;
                    } catch( Exception e ) {
                        MessagingEngineTrace.LogError( Id, e.Message );
                    }
                }

                if( !check ) {
                    MessagingEngineTrace.LogError( Id, "messaging configuration couldn't be retrieved because of some validation error or an exception in a configuration loader" );
                    throw new ApplicationException();
                }

                m_lastConfigChangeCheck = DateTime.UtcNow;
            }

            if( retval ) {
                MessagingEngineTrace.LogInformation( Id, "MSG CONFIG Change detected" );
            }

            return retval;
        }

        /// <summary>
        /// Loads from the first loader whose Load succeeds and adds every returned part to the
        /// engine. With one loader, its failure leads straight to the ApplicationException at the
        /// end.
        /// </summary>
        protected virtual void LoadMsgConfig() {
            for( int i = 0; i < m_MsgLoaders.Length; i++ ) {
                try {
                    m_MsgLoaderSel = i;

                    MsgConfigLoader ldr = m_MsgLoaders[i];
                    if( ldr is V2MsgLoader ) {
                        MessagingEngineTrace.LogError( Id, string.Format( "trying to load msg config from: {0}",
                                                                    ( ldr as V2MsgLoader ).AlarmServerClientAcces.Credentials.Name ) );
                    } else {
                        MessagingEngineTrace.LogError( Id, string.Format( "trying to load msg config from: {0}", m_MsgLoaders[i] ) );
                    }

                    var x = m_MsgLoaders[i].Load();
                    foreach( var z in x ) {
                        this.m_Engine.AddPart( z );
                    }
                    // Everything OK if an exception was not thrown so far
                } catch( Exception e ) {
                    MessagingEngineTrace.LogError( Id, e.Message );
                    continue;
                }
                // Reached only after a successful load, which ends the loop and skips the final
                // exception.
                return;
            }

            MessagingEngineTrace.LogError( Id, "messaging configuration couldn't be retrieved because of some validation error or an exception in a configuration loader" );
            throw new ApplicationException();
        }

        private DateTime m_lastConfigChangeCheck = DateTime.UtcNow;

        /// <summary>
        /// Throttled by AsConfigChangeCheckRate. A failure is logged and rethrown without updating
        /// the timestamp, so OnRUNNING raises the AS error and the check is retried on the next
        /// pass.
        /// </summary>
        private bool CheckAsChange() {
            bool retval = false;

            if( DateTime.UtcNow - this.m_lastASConfigChangeCheck > MessagingSettings.AsConfigChangeCheckRate ) {
                try {
                    retval = m_AsLoader.Changed();
                    m_lastASConfigChangeCheck = DateTime.UtcNow;
                } catch( Exception e ) {
                    MessagingEngineTrace.LogError( Id, "cannot get configs from server ..", e );
                    throw;
                }
            }

            if( retval ) {
                MessagingEngineTrace.LogInformation( Id, "AS or DS CONFIG Change detected" );
            }
            return retval;
        }

        DateTime m_lastASConfigChangeCheck = DateTime.UtcNow;

        /// <summary>
        /// Downloads and loads the AS configuration, users and groups into the fields, then selects
        /// the messaging user and rebuilds the alarm point manager. Loader failures propagate to
        /// OnGETTING_AS_CONFIG.
        /// </summary>
        private void LoadAS() {
            m_SourceAccess = new SourceAccess();

            try {
                m_AsLoader.Download();
                m_AsLoader.Load( out m_AlarmServerConfiguration, out m_DomainUsers, out m_DomainGroups );
            } catch( Exception e ) {
                MessagingEngineTrace.LogError( Id, "cannot get configs from server ..", e );
                throw;
            }

            // No break, so if several users share the name, the last one wins.
            foreach( UserInfo user in m_DomainUsers ) {
                if( user.Name == m_ClientDefinition.ClientUserName ) {
                    m_MessagingUser = user;
                }
            }

            // A missing user is only logged; loading continues.
            if( m_MessagingUser == null ) {
                MessagingEngineTrace.LogError( Id, string.Format("Cannot find user \"{0}\" on alarm server ..", m_ClientDefinition.ClientUserName ) );
            }

            m_AlarmPointManager = new AlarmPointManager( m_ClientDefinition, m_AlarmServerConfiguration );
        }

        /// <summary>
        /// Passes through to RUNNING unless a stop or restart was requested. If the transition
        /// throws, the state refresher is removed and the engine finishes.
        /// </summary>
        protected override void OnAS_CHANGE_INIT() {
            this.HasBeenRunning = false;

            if( !m_Running || m_RequestsStop ) {
                this.IssueTransition( ENGINE_STATE_FINISHING );
            } else if( m_RequestsRestart ) {
                this.IssueTransition( ENGINE_STATE_GETTING_MSG_CONFIG );
            } else {
                try {
                    IssueTransition( ENGINE_STATE_RUNNING );
                } catch {
                    TryRemovePart( ENGINE_PART_ASREFRESH );
                    IssueTransition( ENGINE_STATE_FINISHING );
                }
            }
        }

        /// <summary>
        /// Loads the message configuration, persists the activity map and moves on to AS loading.
        /// On failure it sleeps 10 s and leaves the state unchanged, so the load is tried again on
        /// the next call.
        /// </summary>
        protected override void OnMSG_CHANGE_INIT() {
            this.HasBeenRunning = false;

            if( !m_Running || m_RequestsStop ) {
                this.IssueTransition( ENGINE_STATE_FINISHING );
            } else if( m_RequestsRestart ) {
                this.IssueTransition( ENGINE_STATE_GETTING_MSG_CONFIG );
            } else {
                try {
                    LoadMsgConfig();
                    SaveActivityMapNow();
                    this.IssueTransition( ENGINE_STATE_GETTING_AS_CONFIG );
                } catch(Exception e) {
                    MessagingEngineTrace.LogError( Id, "an error occured during reading of configuration .. sleeping for 10s", e );
                    Thread.Sleep( 10000 );
                }
            }
        }

        /// <summary>
        /// The restart flag is cleared before it is read, so the restart branch only fires if a new
        /// request arrives in between. Otherwise the refresher, channel access, check and
        /// evaluation parts are removed before the new message configuration adds its parts.
        /// </summary>
        protected override void OnGETTING_MSG_CONFIG() {
            this.HasBeenRunning = false;
            this.m_RequestsRestart = false;

            SaveStateCache();
            if( !m_Running || m_RequestsStop ) {
                this.IssueTransition( ENGINE_STATE_FINISHING );
            } else if( m_RequestsRestart ) {
                this.IssueTransition( ENGINE_STATE_GETTING_MSG_CONFIG );
            } else {
                TryRemovePart( ENGINE_PART_ASREFRESH, ENGINE_PART_CHNLACC, ENGINE_PART_CHECK, ENGINE_PART_EVAL);
                IssueTransition( ENGINE_STATE_MSG_CHANGE_INIT );
            }
        }

        /// <summary>
        /// A failed load raises the AS error point and is logged. If a configuration from an
        /// earlier successful load is still present, the engine advances anyway; only when none was
        /// ever loaded does it sleep 10 s and retry in this state.
        /// </summary>
        protected override void OnGETTING_AS_CONFIG() {
            this.HasBeenRunning = false;
            SaveStateCache();
            
            if( !m_Running || m_RequestsStop ) {
                IssueTransition( ENGINE_STATE_FINISHING );
            } else if( m_RequestsRestart ) {
                IssueTransition( ENGINE_STATE_GETTING_MSG_CONFIG );
            } else {
                try {
                    LoadAS();
                    RaiseASError(Shared.Data.State.Ok);

                    // Added only once, since later passes find it by name; it is removed again by
                    // RUNNING, AS_CHANGE_INIT or GETTING_MSG_CONFIG.
                    if( m_Engine.GetPartByName<EnginePart>(ENGINE_PART_ASREFRESH) == null ) {
                        m_Engine.AddPart( CreateAsStateRefresher() );
                    }
                } catch( Exception e ) {
                    RaiseASError(Shared.Data.State.Active);
                    MessagingEngineTrace.LogError( Id, "an exception occured, falling to sleep for a 10000 ms ..", e );
                }

                if( AlarmServerConfiguration != null ) {
                    this.IssueTransition( ENGINE_STATE_AS_CHANGE_INIT );
                } else {
                    Thread.Sleep( 10000 );
                }
            }
        }

        /// <summary>
        /// Each pass saves state and activity data on their own throttles, then either leaves for
        /// FINISHING or a reload, or checks for configuration changes and sleeps 100 ms.
        /// </summary>
        protected override void OnRUNNING() {
            SaveStateCache();
            SaveActivityMap();

            // basically, RUNNING state should be a tight-loop look-alike, constantly checking whether
            // the config has changed.
            if( !m_Running || m_RequestsStop || m_RequestsRestart) {
                if( !m_Running || m_RequestsStop ) {
                    this.IssueTransition( ENGINE_STATE_FINISHING );
                } else if( m_RequestsRestart ) {
                    this.IssueTransition( ENGINE_STATE_GETTING_MSG_CONFIG );
                }

                // Runs after the transition on both stop and restart, so the state refresher never
                // survives leaving RUNNING.
                TryRemovePart( ENGINE_PART_ASREFRESH );
            } else {
                try {
                    // HasBeenRunning is cleared by every other handler, so "RUNNING" is logged
                    // once each time the state is re-entered.
                    if( !this.HasBeenRunning ) {
                        MessagingEngineTrace.LogInformation( Id, "RUNNING" );
                    }

                    this.HasBeenRunning = true;
                    // The message configuration is checked first; when it has changed, the AS
                    // check is skipped for that pass.
                    if( CheckMsgConfigChange() ) { // service orchestrator should periodically check in order to notice change ..
                        TryRemovePart( ENGINE_PART_ASREFRESH );
                        IssueTransition( ENGINE_STATE_GETTING_MSG_CONFIG );
                    } else if( CheckAsChange() ) {
                        TryRemovePart( ENGINE_PART_ASREFRESH );
                        IssueTransition( ENGINE_STATE_GETTING_AS_CONFIG );
                    } else {
                        // A pass with no change clears the AS error point.
                        RaiseASError(Shared.Data.State.Ok);
                    }

                    Thread.Sleep( 100 );
                } catch {
                    RaiseASError(Shared.Data.State.Active);
                    
                    // something is happening that we couldn't foresee.
                    Thread.Sleep( 10000 );
                }
            }
        }

        protected override void OnSTARTING() {
            this.HasBeenRunning = false;
            // this will allow server to be stopped from the outside ..
            // in one retry.
            if( !m_Running || m_RequestsStop ) {
                this.IssueTransition( ENGINE_STATE_FINISHING );
            } else {
                try {
                    try {
                        // A monitoring server failure is only logged and does not stop startup.
                        m_MonitoringDataServer.Start();
                    } catch( Exception e ) {
                        MessagingEngineTrace.LogError( Id, "monitoring error", e );
                    }

                    // The command processor is added only if none exists under its name; FINISHING
                    // removes it.
                    if( m_Engine.GetPartByName<EnginePart>( ENGINE_PART_COMMANDPROC ) == null ) {
                        m_Engine.AddPart( new CommandProcessor() );
                    }

                    this.IssueTransition( ENGINE_STATE_GETTING_MSG_CONFIG );
                } catch( Exception ) {
                    this.IssueTransition( ENGINE_STATE_FINISHING );
                }
            }
        }

        /// <summary>
        /// Shuts down monitoring and removes the evaluation, channel access, check and command
        /// processor parts. STOPPED is issued in the finally block even if removal throws, because
        /// StopServer waits for that state.
        /// </summary>
        protected override void OnFINISHING() {
            this.HasBeenRunning = false;

            try {
                m_MonitoringDataServer.Stop();
            } catch( Exception e ) {
                MessagingEngineTrace.LogError( Id, "monitoring error", e );
            }

            try {
                TryRemovePart( ENGINE_PART_EVAL, ENGINE_PART_CHNLACC, ENGINE_PART_CHECK, ENGINE_PART_COMMANDPROC );
            } finally {
                IssueTransition( ENGINE_STATE_STOPPED );
            }
        }
    }
}
