/*
 * Keeps in memory the server's users, permissions and variables, loaded once from a persistence
 * engine, and routes every data request through them to a file-backed storage engine. Write paths
 * (SaveData, EnsureVariables) authenticate under a read lock, collect unknown variables, then
 * create them under a separate write lock before queuing insert work items. Read paths (GetData,
 * GetParticularData, GetTransformedData, statistics) resolve and authorize variables through
 * GetCopyOfVariablesPrivate, queue one work item with a callback and await a TaskCompletionSource.
 * Admin messages edit the collections under the write lock and raise modified flags, which
 * MaintenanceKick and Shutdown persist through SaveChangedData.
 */
#region import
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using RALROVO.Core.Collections;
using RALROVO.Core.Configuration;
using RALROVO.Core.StringHelper;
using RALROVO.Db.Server.DataStorage;
using RALROVO.Db.Server.DataStorage.FileBackend;
using RALROVO.Db.Server.Engine.Administration.Messages;
using RALROVO.Db.Server.Engine.Administration.Permissions;
using RALROVO.Db.Server.Engine.Administration.Users;
using RALROVO.Db.Server.Engine.Administration.Variables;
using RALROVO.Db.Server.Engine.Aggregation;
using RALROVO.Db.Server.Engine.Variables;
using RALROVO.Db.Server.Infrastructure;
using RALROVO.Db.Server.Infrastructure.Variables;
using RALROVO.Db.Server.Shared;
using PermissionInfo = RALROVO.Db.Server.Engine.Administration.Permissions.PermissionInfo;
using VariableInfo = RALROVO.Db.Server.Engine.Administration.Variables.VariableInfo;
#endregion

namespace RALROVO.Db.Server.Engine {
    /// <summary>
    /// Passed as `this` to FileDataStorage in Init, so the storage backend can call back into this
    /// cache. Every public member assumes Init has already run, because the per-user dictionaries
    /// and the storage engines are created there.
    /// </summary>
    class InfrastructureCache : IInfrastructureCallback {
        #region init
        /// <summary>
        /// Caps how many variables one read request returns; applied in GetDataAsync and, unless
        /// turned off, in GetCopyOfVariablesPrivate.
        /// </summary>
        private static readonly int m_MaxVariableCount = AppSettingsGetter.GetInt32( "MaxVariableCount", 1000, 100, 3000);
        /// <summary>
        /// Caps the total number of values GetDataAsync returns across all variables of one
        /// response.
        /// </summary>
        private static readonly int m_MaxValueCount = AppSettingsGetter.GetInt32( "MaxValueCount", 1000, 100, 50000);
        /// <summary>
        /// Base for every read deadline: each read request's work item and callback expire this
        /// long after the request is queued.
        /// </summary>
        private static readonly TimeSpan m_GetFunctionsTimeout =
            TimeSpan.FromSeconds(AppSettingsGetter.GetInt32( "GetFunctionsTimeout", 60, 10, 900));

        private static readonly TimeSpan m_GetCallbackWaitTimeout = m_GetFunctionsTimeout.Add(TimeSpan.FromSeconds(5));

        /// <summary>
        /// Guards m_Users, m_Permissions, m_Variables and both per-user dictionaries. Because
        /// recursion is disabled, a method whose name ends in _ReqReadLock, _ReqWriteLock or
        /// _ReqReadConfLock expects the caller to hold the lock already and must not take it again.
        /// A thread holding the read lock also cannot move up to the write lock, so every write
        /// path releases the read lock before it takes the write lock.
        /// </summary>
        private ReaderWriterLockSlim m_CacheLock;

        /// <summary>
        /// Source of all collections in Init and target of SaveChangedData; it is never read again
        /// after Init.
        /// </summary>
        private IInfrastructureDataPersistence m_PersistentEngine;

        private UserCollection m_Users;
        private PermissionCollection m_Permissions;
        /// <summary>
        /// Master variable collection. Each variable must also sit in the VariableCache of its
        /// owner in m_UserVariableCache, so every add, set or remove below updates both.
        /// </summary>
        private VariableCollection m_Variables;

        private DataStorageEngines m_DataStorageEngines;
        /// <summary>
        /// Shared by the single storage engine and by every request method here: writes, deletes
        /// and reads are all handed to it as work items.
        /// </summary>
        private WorkDistributionUnit m_WorkDistributionUnit;

        /// <summary>
        /// Only creates the lock and keeps the persistence engine; nothing is loaded until Init is
        /// called.
        /// </summary>
        public InfrastructureCache( IInfrastructureDataPersistence persistenceEngine ) {
            m_CacheLock = new ReaderWriterLockSlim( LockRecursionPolicy.NoRecursion );
            m_PersistentEngine = persistenceEngine;
        }

        /// <summary>
        /// Loads everything, builds the per-user caches, then starts storage. The order matters:
        /// user caches must exist before variables are mapped into them, and storage starts last
        /// because it calls back into this object.
        /// </summary>
        internal void Init( out int varCountOnInit ) {
            m_Users = m_PersistentEngine.GetAllUsers();
            m_Permissions = m_PersistentEngine.GetAllPermissions();
            m_Variables = m_PersistentEngine.GetAllVariables();
            varCountOnInit = m_Variables.Count;

            // assign variables to users
            var sw = DateTime.UtcNow;
            // Every user gets a cache, even one without variables, so later lookups by user id
            // only fail for users that do not exist.
            m_UserVariableCache = new Dictionary<Guid, VariableCache>();
            foreach( KeyValuePair<Guid, User> kvp in m_Users ) {
                m_UserVariableCache.Add( kvp.Key, new VariableCache( kvp.Key, m_Variables.KeyCache ) );
            }
            // Each variable must belong to an existing user, or AddUserVariableMapping throws and
            // Init stops. Each id is also registered with PermanentFileItem before the storage
            // engine starts.
            foreach( CachedVariable cv in (IEnumerable<CachedVariable>)m_Variables ) {
                AddUserVariableMapping( cv );
                Db.Server.DataStorage.FileBackend.PermanentFileItem.AddVariableToIndexFactory( cv.Id );
            }
            RalrovoDbTraceSource.Engine.TraceEvent( TraceEventType.Information, 0, "Variables assigned to users in {0}s", ( DateTime.UtcNow - sw ).TotalSeconds );

            int savedMemory = 0;
            // Sums what each VariableCache reports from TrimExcess once all variables are added
            // and the caches have reached their final size.
            foreach( VariableCache a in m_UserVariableCache.Values ) {
                savedMemory += a.TrimExcess();
            }
            RalrovoDbTraceSource.Engine.TraceEvent( TraceEventType.Information, 0, "Memory excess diminished by {0}", savedMemory * 4 );

            // assign permissions to users
            m_UserPermissionCache = new Dictionary<Guid, UserPermissions>();
            // Only users that have permission records get an entry. Later code reads a missing
            // entry as "no permission record": such a user has full access to their own variables
            // and none to anyone else's.
            foreach( KeyValuePair<Guid, User> user in m_Users ) {
                var userPermissions = m_Permissions.GetByUser(user.Value.Name, false);
                if( userPermissions != null ) {
                    m_UserPermissionCache.Add( user.Value.Id, new UserPermissions( user.Value, userPermissions, m_Users ) );
                }
            }
            RalrovoDbTraceSource.Engine.TraceEvent( TraceEventType.Information, 0, "Permissions assigned to users" );

            m_WorkDistributionUnit = new WorkDistributionUnit();
            m_DataStorageEngines = new DataStorageEngines();
            // One storage engine over the file backend, sharing the work distribution unit with
            // this class. The paths come from ServerImplementation.
            m_DataStorageEngines.Add(
                new DataStorageEngine(
                    m_WorkDistributionUnit,
                    new int[] { 0 },
                    new FileDataStorage(
                        ServerImplementation.InfrastructureDataPath,
                        ServerImplementation.LogsPath,
                        ServerImplementation.PermanentFilesPath,
                        ServerImplementation.IndexFilesPath, this ) ) );
            m_DataStorageEngines.Start();
        }

        /// <summary>
        /// Returns null when the user has no cache or the cache key is unknown. Callers hold the
        /// lock.
        /// </summary>
        private Variable GetVariableByCacheKey( Guid userId, string cacheKey ) {
            VariableCache vc;
            CachedVariable cv;
            if( m_UserVariableCache.TryGetValue( userId, out vc ) && vc.TryGetVariableByCacheKey( cacheKey, out cv ) ) {
                return cv.Variable;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Files a cached variable under its owner. An owner with no cache in the dictionary is a
        /// hard error, so an orphaned variable stops Init, and a variable added for a missing user
        /// is never left outside every user cache.
        /// </summary>
        private void AddUserVariableMapping( CachedVariable cached ) {
            VariableCache cache;
            if( m_UserVariableCache.TryGetValue( cached.UserId, out cache ) ) {
                cache.Add( cached );
                return;
            }
            throw new NotImplementedException( "Existuje promenna, ktera ma odkaz na neexistujiciho uzivatele (chyba integrity dat). Reseni - promennou smazat nebo vytvorit plonkoveho uzivatele?" );
        }

        /// <summary>
        /// Storage is stopped first so no work item is still changing state while the final
        /// snapshot is written; SaveChangedData then persists whatever is still flagged as
        /// modified.
        /// </summary>
        internal void Shutdown() {
            RalrovoDbTraceSource.Engine.TraceEvent( TraceEventType.Information, 0, "Stopping infrastructure..." );
            m_DataStorageEngines.Stop();
            int vc, uc, pc;
            SaveChangedData( out vc, out uc, out pc );
            RalrovoDbTraceSource.Engine.TraceEvent( TraceEventType.Information, 0, "Infrastructure stopped" );
        }

        /// <summary>
        /// Delegates to the work distribution unit, which waits for its queues.
        /// </summary>
        internal void WaitForQueues() {
            m_WorkDistributionUnit.WaitForQueues();
        }

        /// <summary>
        /// Back-pressure check: asks the work distribution unit whether a batch of recordCount
        /// records fits into its queues.
        /// </summary>
        internal bool CanAcceptRecords( int recordCount ) {
            return m_WorkDistributionUnit.CanAcceptRecords( recordCount );
        }

        /// <summary>
        /// Starts at MinValue so the first MaintenanceKick always saves.
        /// </summary>
        DateTime m_NextDataSaveInMaintenanceKick = DateTime.MinValue;
        /// <summary>
        /// Saves changed data at most once every 15 seconds. For example, kicks at 10:00:00,
        /// 10:00:05 and 10:00:16 save at the first and third only. The storage engines are kicked
        /// on every call, whether or not a save ran.
        /// </summary>
        internal void MaintenanceKick( DateTime utcNow ) {
            if( m_NextDataSaveInMaintenanceKick <= utcNow ) {
                m_NextDataSaveInMaintenanceKick = utcNow.AddSeconds( 15 );
                int variableCount, userCount, permissionCount;
                SaveChangedData( out variableCount, out userCount, out permissionCount );
                
                ServerImplementation.ServerMonitoringValues.SetValue( ServerMonitoringVariableCount, variableCount);
                ServerImplementation.ServerMonitoringValues.SetValue( ServerMonitoringUserCount, userCount);
                ServerImplementation.ServerMonitoringValues.SetValue( ServerMonitoringPermissionCount, permissionCount);
                
                // The counts come from the save just done. If there are more variables than
                // MaxVarCount, or the current time is past LicenseValidity, the server switches to
                // read-only mode. Nothing here switches it back.
                if (variableCount > ServerImplementation.MaxVarCount || utcNow > ServerImplementation.LicenseValidity) {
                    ServerImplementation.ReadOnlyMode = true;
                    RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Licensing issue: too many variables detected or license expired - switching to the Read Only Mode. LicenseInfo varCount: {0} validity: {1}",  
                        ServerImplementation.MaxVarCount, ServerImplementation.LicenseValidity);
                }
            }

            m_DataStorageEngines.MaintenanceKick( utcNow );
        }

        #endregion init

        #region Checks and Monitoring values names
        /// <summary>
        /// Monitoring value names under which MaintenanceKick publishes the current counts.
        /// </summary>
        const string ServerMonitoringVariableCount = @"/torsaRix/variableCount";
        const string ServerMonitoringUserCount = @"/torsaRix/userCount";
        const string ServerMonitoringPermissionCount = @"/torsaRix/permissionCount";
        #endregion Checks and Monitoring values names

        #region own members
        /// <summary>
        /// Dirty flags that only ever hold 0 or 1. Writers set them to 1 under the write lock, and
        /// SaveChangedData clears them with Interlocked.CompareExchange.
        /// </summary>
        private int m_VariablesModified;
        private int m_UsersModified;
        private int m_PermissionsModified;
        /// <summary>
        /// When enabled, SaveData may change the non-primary key values of an existing variable
        /// from the keys of an incoming record.
        /// </summary>
        private readonly bool m_UpdateNonPrimaryKeys = AppSettingsGetter.GetBool( "UpdateNonPrimaryKeys", false );

        /// <summary>
        /// Owner user id to that owner's variable index, used to look up variables by cache key and
        /// to select variables by keys.
        /// </summary>
        private Dictionary<Guid, VariableCache> m_UserVariableCache;
        /// <summary>
        /// User id to permission set, only for users that have at least one permission.
        /// </summary>
        private Dictionary<Guid, UserPermissions> m_UserPermissionCache;

        #region support functions
        /// <summary>
        /// Parses the time-line id into a variable id and a time-series id, and looks up the
        /// variable id in m_Variables under the read lock.
        /// </summary>
        public bool TimeLineIdExists( string timeLineId ) {
            string varId, timeSeriesId;
            if( Variable.TryParseTimeLineId( timeLineId, out varId, out timeSeriesId ) ) {
                m_CacheLock.EnterReadLock();
                try {
                    return m_Variables.Exists( new VariableId( varId ) );
                } catch( Exception ) {
                } finally {
                    m_CacheLock.ExitReadLock();
                }
            }
            return true;
        }
        #endregion support functions

        #region SaveData
        /// <summary>
        /// Stores a batch of value records for the authenticated user. The first pass, under the
        /// read lock, turns each record into an insert work item: known variables get their id at
        /// once, while unknown ones are collected by cache key. CreateOrUpdateVariables then
        /// creates the missing variables under the write lock and fills in their ids before the
        /// queue is handed to storage.
        /// </summary>
        internal void SaveData( Credentials credentials, IEnumerable<ValueRecord> records ) {
            User user = null;
            Dictionary<VariableId, Variable> updateVariables = null;
            Dictionary<string, ValueRecord> newVariables = null;
            // Holds work items in record order; the queue object is handed to
            // CreateOrUpdateVariables so it can fill in missing ids before the items are queued.
            Queue<WorkItem> workItems = new Queue<WorkItem>( 100 );
            m_CacheLock.EnterReadLock();
            try {
                user = AuthenticateUser_ReqReadLock( credentials, true );
                // Authentication can return null when the account has expired; the whole batch is
                // then dropped silently and nothing is queued.
                if( user == null ) return;
                DateTime accessTime = DateTime.UtcNow;
                UserPermissions userPerm;
                // userPerm stays null for a user without permission records; the write check below
                // is then skipped and the user may write any of their own variables.
                m_UserPermissionCache.TryGetValue( user.Id, out userPerm );
                VariableCache userVariables;
                if( m_UserVariableCache.TryGetValue( user.Id, out userVariables ) ) {
                    string cacheKey = null;
                    foreach( ValueRecord record in records ) {
                        // Only ComputedCacheKey is used afterwards; it identifies the variable by
                        // this user plus the record keys, and it is what the user's VariableCache
                        // is indexed by.
                        record.CreateCacheKey( string.Empty, out cacheKey );
                        string vcIdStr = null;
                        CachedVariable cv;
                        if( userVariables.TryGetVariableByCacheKey( record.ComputedCacheKey, out cv ) ) {
                            // A denied record is skipped before its work item is created, so its
                            // value is never stored.
                            if( userPerm != null && !userPerm.CanAccessVariable(AccessType.Write, cv.Variable, accessTime)) {
                                RalrovoDbTraceSource.Engine.TraceEvent( TraceEventType.Warning, 0, "Writing variable is denied for {0}", user.Name );
                                continue;
                            }
                            if( m_UpdateNonPrimaryKeys && KeyValuePair.IsNonPrimaryKey( record.Keys ) ) {
                                // A deep clone is edited instead of the cached variable, because
                                // the cache may only change under the write lock. The clone is
                                // applied later in CreateOrUpdateVariables. Several records for
                                // the same variable leave only the last clone, since the
                                // dictionary is keyed by id.
                                Variable vd = cv.Variable.DeepClone();
                                KeyValuePair[] newKeys = vd.Keys;
                                if( KeyValuePair.UpdateNonPrimaryKeyValues( ref newKeys, record.Keys ) ) {
                                    vd.Keys = newKeys;
                                    if( updateVariables == null ) updateVariables = new Dictionary<VariableId, Variable>();
                                    updateVariables[ vd.Id ] = vd;
                                }
                            }
                            // The time-line id of the variable's "main" series. For a new variable
                            // this stays null and the work item carries the cache key instead.
                            vcIdStr = cv.GetIdAsString( "main" );
                        } else {
                            if( newVariables == null ) newVariables = new Dictionary<string, ValueRecord>();
                            // some future request inside the single batch of requests may have already added this request
                            if( !newVariables.ContainsKey( record.ComputedCacheKey ) ) {
                                newVariables.Add( record.ComputedCacheKey, record );
                            }
                        }
                        // Every record that passed the permission check is queued, including those
                        // whose variable does not exist yet.
                        workItems.Enqueue( CreateInsertWorkItem( vcIdStr, record ) );
                    }
                } else {
                    throw new NotImplementedException( "Povedlo se autentikovat nekomu, kdo nema user->variable mapping (chyba pri tvoreni mappingu)" );
                }
            } finally {
                m_CacheLock.ExitReadLock();
            }
            // Reached only after the read lock is released, because the write lock taken inside
            // cannot be acquired while this thread still holds the read lock.
            if( newVariables != null || updateVariables != null ) {
                CreateOrUpdateVariables( user, newVariables, updateVariables, workItems );
            }
            // Handed over only after CreateOrUpdateVariables has replaced every null id with the
            // id of the created variable.
            m_WorkDistributionUnit.AddWorkItems( workItems, false );
        }
        #endregion SaveData

        #region EnsureVariables

        /// <summary>
        /// Creates, for the authenticated user, every listed variable that does not exist yet,
        /// without storing any values. It returns a "code;text;" status string: 116 for an expired
        /// account, otherwise 0.
        /// </summary>
        internal string EnsureVariables(Credentials credentials, List<VariableDescription> variables) {
            User user = null;
            Dictionary<string, ValueRecord> newVariables = null;
            m_CacheLock.EnterReadLock();
            try {
                user = AuthenticateUser_ReqReadLock(credentials, true);
                if (user == null) return "116;User account expired;";
                VariableCache userVariables;
                if (m_UserVariableCache.TryGetValue(user.Id, out userVariables)) { 
                    string cacheKey = null;
                    foreach (var variable in variables) {
                        // A throw-away record used only to compute the cache key from the
                        // description's keys.
                        var record = new ValueRecord {Keys = variable.Keys};
                        record.CreateCacheKey(string.Empty, out cacheKey);
                        CachedVariable cv;
                        if (!userVariables.TryGetVariableByCacheKey(record.ComputedCacheKey, out cv)) {
                            if (newVariables == null) newVariables = new Dictionary<string, ValueRecord>();
                            // some future request inside the single batch of requests may have already added this request
                            if (!newVariables.ContainsKey(record.ComputedCacheKey)) {
                                newVariables.Add(record.ComputedCacheKey, record);
                            }
                        }
                    }
                } else {
                    throw new NotImplementedException("Povedlo se autentikovat nekomu, kdo nema user->variable mapping (chyba pri tvoreni mappingu)");
                }
            } finally {
                m_CacheLock.ExitReadLock();
            }

            if (newVariables != null) {
                // A null work-item queue tells CreateOrUpdateVariables there are no ids to fill
                // in.
                CreateOrUpdateVariables(user, newVariables, null, null);
            }
            return "0;OK;";
        }

        #endregion EnsureVariables
        #region CreateInsertWorkItem
        /// <summary>
        /// Boxes the record's value into the field that matches its HistoryValueType. Any other
        /// type throws ArgumentException, and SaveData then stops the whole batch, with nothing
        /// queued.
        /// </summary>
        private WorkItem CreateInsertWorkItem( string timeLineId, ValueRecord record ) {
            object value;
            switch( record.HistoryValueType ) {
                case HistoryValueType.Double:
                value = record.DoubleValue;
                break;
                case HistoryValueType.String:
                value = record.StringValue;
                break;
                case HistoryValueType.Int64:
                value = record.Int64Value;
                break;
                case HistoryValueType.Boolean:
                value = record.BooleanValue;
                break;
                case HistoryValueType.Blob:
                value = record.BlobValue;
                break;
                case HistoryValueType.DateTime:
                value = record.DateTimeValue;
                break;
                default:
                throw new ArgumentException( "unknown history record type" );
            }
            // The work item gets either a time-line id or, when that is null, the record's cache
            // key, never both. CreateOrUpdateVariables uses the cache key to fill in the id later.
            return new WorkItem( timeLineId,
                                timeLineId == null ? record.ComputedCacheKey : null,
                                new InsertDataParameters( value,
                                                         record.UtcTimeStamp,
                                                         record.GoodThrough,
                                                         TimeSpan.FromSeconds( record.Interval ),
                                                         record.ForceSave ) );
        }
        #endregion CreateInsertWorkItem

        #region CreateOrUpdateVariables
        /// <summary>
        /// Runs under the write lock. It creates missing variables, applies key updates from
        /// SaveData, and resolves the ids of work items that still carry only a cache key. Callers
        /// must hold no lock, and the user is checked again here because it may have been removed
        /// after the caller released its read lock.
        /// </summary>
        private void CreateOrUpdateVariables( User user, 
                                              Dictionary<string, ValueRecord> newVariables, 
                                              Dictionary<VariableId, Variable> updateVariables,
                                              Queue<WorkItem> workItems ) {
            m_CacheLock.EnterWriteLock();
            try {
                // The user may have been deleted between the caller's read lock and this write
                // lock, which is reported as invalid credentials.
                if (user == null || !m_Users.Exists(user.Id))
                {
                    throw new InvalidCredentialException();
                }
                VariableCache userCache;
                


                if( newVariables != null ) {
                    foreach( var cv in newVariables.Values ) {
                        // Checked again because another request may have created the same variable
                        // between the caller's read lock and this write lock; this keeps one
                        // variable per user and key set.
                        if( GetVariableByCacheKey( user.Id, cv.ComputedCacheKey ) == null ) {
                            // Keys are rebuilt through the collection before storing, so the new
                            // variable's keys are in the form the collection uses.
                            KeyValuePair[] unifiedKeys = m_Variables.RecreateUnifiedKeys_ReqWriteLock( cv.Keys );
                            AddNewVariable_ReqWriteLock( user, unifiedKeys );
                        }
                    }
                }
                if( !m_UserVariableCache.TryGetValue( user.Id, out userCache ) ) {
                    throw new ArgumentException( "there is a user without user -> variable mapping" );
                }
                // Set replaces the cached entry, so the old CachedVariable is taken before Set and
                // the new one after it, and the user's cache swaps one for the other. Without the
                // swap the cache would still index the old keys.
                if( updateVariables != null ) {
                    foreach( Variable v in updateVariables.Values ) {
                        v.Keys = m_Variables.RecreateUnifiedKeys_ReqWriteLock( v.Keys );
                        CachedVariable oldV = m_Variables.GetCached( v.Id );
                        m_Variables.Set( v );
                        CachedVariable newV = m_Variables.GetCached( v.Id );
                        userCache.Remove( oldV );
                        userCache.Add( newV );
                    }
                }
                // WorkItem is a reference type, so assigning Id here changes the very items in the
                // caller's queue that are later handed to storage.
                if( workItems != null ) {
                    foreach( WorkItem workItem in workItems ) {
                        if( workItem.Id == null ) {
                            // this should never happen (that the id is neither know nor given)
                            if( workItem.VolatileCacheKey != null ) {
                                CachedVariable vd;
                                // The lookup uses this user's cache, which now contains the
                                // variables just created above, so ids for new variables resolve
                                // here.
                                if( userCache.TryGetVariableByCacheKey( workItem.VolatileCacheKey, out vd ) ) {
                                    workItem.Id = vd.GetIdAsString( "main" );
                                }
                            } else {
                                throw new ArgumentException( "work item without ID and without volatile cache key" );
                            }
                        }
                    }
                }
                // Set even if nothing was created or updated; the next SaveChangedData then writes
                // all variables again.
                m_VariablesModified = 1;
            } finally {
                m_CacheLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// creates new variable and assigns it to user
        /// </summary>
        private void AddNewVariable_ReqWriteLock( User user, KeyValuePair[] keys ) {
            // The new id is a fresh GUID in XmlConvert string form, the same format the admin
            // messages parse with XmlConvert.ToGuid.
            var vd = new Variable( user, new VariableId( XmlConvert.ToString( Guid.NewGuid() ) ), keys );
            m_Variables.Add( vd );

            CachedVariable cv = m_Variables.GetCached( vd.Id );
            AddUserVariableMapping( cv );
        }
        #endregion CreateOrUpdateVariables


        #region save changes to files
        /// <summary>
        /// Always returns the three current counts. Lists are copied only for flagged collections,
        /// under the read lock, and written after the lock is released so disk writes do not block
        /// writers. CompareExchange clears a flag only if it was 1; a change made after the copy
        /// sets it to 1 again and is saved on the next call.
        /// </summary>
        private void SaveChangedData( out int variableCount, out int userCount, out int permissionCount ) {
            m_CacheLock.EnterReadLock();
            SegmentedList<Variable> vars = null;
            SegmentedList<User> users = null;
            SegmentedList<Permission> perms = null;
            try {
                variableCount = m_Variables.Count;
                userCount = m_Users.Count;
                permissionCount = m_Permissions.Count;
                if( Interlocked.CompareExchange( ref m_VariablesModified, 0, 1 ) == 1 ) {
                    vars = new SegmentedList<Variable>(10000, 10000);
                    vars.AddRange(m_Variables);
                }
                if( Interlocked.CompareExchange( ref m_UsersModified, 0, 1 ) == 1 ) {
                    users = new SegmentedList<User>(10000, 10000);
                    users.AddRange(m_Users.AllUsers);
                }
                if( Interlocked.CompareExchange( ref m_PermissionsModified, 0, 1 ) == 1 ) {
                    perms = new SegmentedList<Permission>(10000, 10000);
                    perms.AddRange(m_Permissions.AllPermissions);
                }
            } finally {
                m_CacheLock.ExitReadLock();
            }
            if ( vars != null) m_PersistentEngine.SaveAllVariables( vars );
            if ( users != null) m_PersistentEngine.SaveAllUsers( users );
            if ( perms != null) m_PersistentEngine.SaveAllPermissions( perms );
        }
        #endregion save changes to files        
        #endregion own members

        #region AdminMessages
        #region Users
        /// <summary>
        /// Lists every user with id and name; the password field is always sent empty.
        /// </summary>
        internal void FillAllUsers( GetAllUsersOutputMessage outMsg ) {
            outMsg.Users.Clear();
            m_CacheLock.EnterReadLock();
            try {
                foreach( User u in m_Users.AllUsers ) {
                    outMsg.Users.Add( new UserInfo( XmlConvert.ToString( u.Id ), u.Name, string.Empty ) );
                }
            } finally {
                m_CacheLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Renames a user or sets a new password. A name that belongs to a different user is
        /// refused. The user object is not edited in place: a deep clone is changed and swapped in,
        /// and only if something actually changed. An empty password keeps the old one.
        /// </summary>
        internal void UpdateUser( UpdateUserInputMessage inMsg, UpdateUserOutputMessage outMsg ) {
            m_CacheLock.EnterWriteLock();
            try {
                bool shouldModify = false;
                Guid userId = XmlConvert.ToGuid( inMsg.User.Id );
                User oldUser = m_Users.Get( userId );
                User existingUser = m_Users.Get( inMsg.User.Name, false );
                if( existingUser != null && existingUser != oldUser ) {
                    throw new InvalidOperationException( "Username already exists." );
                }
                User newUser = oldUser.DeepClone();
                if( !string.IsNullOrEmpty( inMsg.User.Password ) ) {
                    shouldModify = true;
                    newUser.SetNewPassword( inMsg.User.Password, PasswordTransform.Standard );
                }
                if( newUser.Name != inMsg.User.Name ) {
                    shouldModify = true;
			        newUser.Name = inMsg.User.Name;
			    }
			    if( shouldModify ) {
			        m_Users.Remove( oldUser );
			        m_Users.Add( newUser );
			        m_UsersModified = 1;
			    }
			} finally {
                m_CacheLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Also creates the user's empty VariableCache; without it SaveData and EnsureVariables
        /// would throw for the new user. No permission entry is created, so the user has full
        /// access to their own data only.
        /// </summary>
        internal void AddUser( AddUserInputMessage msg ) {
            m_CacheLock.EnterWriteLock();
            try {
                if( m_Users.Get( msg.User.Name, false ) == null ) {
                    User newUser = new User( msg.User.Name, msg.User.Password, PasswordTransform.Standard );
                    m_Users.Add( newUser );
                    m_UserVariableCache.Add( newUser.Id, new VariableCache( newUser.Id, m_Variables.KeyCache ) );
                    m_UsersModified = 1;
                } else {
                    throw new InvalidOperationException( "User already exists." );
                }
            } finally {
                m_CacheLock.ExitWriteLock();
            }
        }
        #endregion Users

        #region Variables
        #region FillAllVariables

        /// <summary>
        /// Ordering key for FillAllVariables: the variable id string, compared as text.
        /// </summary>
        string DefaultOrderFunc_ReqReadConfLock(CachedVariable variable)
        {
            return variable.Id.Value;
        }

        /// <summary>
        /// Ordering key for the "user" column: the owner's name, found through the lookup that
        /// throws when the user is missing.
        /// </summary>
        string UserOrderFunc_ReqReadConfLock( CachedVariable variable )
        {
            return GetUserName_ReqReadConfLock(variable.UserId);
        }

        /// <summary>
        /// Example: "[bob] AND Tag OR x" gives "[bob]", "Tag" and "x". The connectives are dropped,
        /// so they do not reach the preselection.
        /// </summary>
        static string[] GetFilterParts(string filter)
        {
            return filter.Split(new[] { " AND ", " OR " }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Narrows the candidates before text filtering. A first part in brackets names a user.
        /// Only that user's cache is searched, and the part plus any following AND or OR is cut
        /// from filterText. Example: "[bob] AND a" becomes " AND a", then "AND a", then "a". An
        /// unknown user name yields an empty list, and filterText is left unchanged. Without
        /// brackets every user's cache adds its matches.
        /// </summary>
        List<CachedVariable> PreselectVariablesByKeyValues_ReqReadConfLock(ref string filterText)
        {
            var result = new List<CachedVariable>();
            var parts = GetFilterParts(filterText);
            if (!(parts == null || parts.Length == 0) && parts[0].StartsWith("[") && parts[0].EndsWith("]"))
            {
                string userName = parts[0].Trim('[', ']');
                User u = m_Users.Get(userName, false);
                if (u == null) return result;
                VariableCache cache;
                if (m_UserVariableCache.TryGetValue(u.Id, out cache))
                {
                    cache.PreselectVariablesByKeyValues(result, parts, MatchLevel.UserMatches);
                    // If the named user's cache finds no key match, all of that user's variables
                    // are kept and the text filter decides.
                    if (result.Count == 0) result.AddRange(cache.AllVariables);
                }
                filterText = filterText.Substring(parts[0].Length).TrimStart(new char[0]);
                if (filterText.StartsWith("AND")) filterText = filterText.Substring("AND".Length).TrimStart(new char[0]);
                if (filterText.StartsWith("OR")) filterText = filterText.Substring("OR".Length).TrimStart(new char[0]);
                return result;
            }
            foreach (var kvp in m_UserVariableCache)
            {
                kvp.Value.PreselectVariablesByKeyValues(result, parts, MatchLevel.None);
            }
            return result;
        }

        /// <summary>
        /// Builds "key#value$key#value$owner" for one variable and tests it with the filter. The
        /// StringBuilder is shared and cleared on each call, so the lazy query that uses it must be
        /// enumerated one item at a time.
        /// </summary>
        bool ContainsText_ReqReadConfLock(CachedVariable cv, FilterEvaluator filterEval, StringBuilder sb)
        {
            sb.Clear();
            Variable v = cv.Variable;
            if (v.Keys != null && v.Keys.Length > 0)
            {
                for (int i = 0; i < v.Keys.Length; i++)
                {
                    sb.Append(v.Keys[i].Key);
                    sb.Append('#');
                    sb.Append(v.Keys[i].Value);
                    sb.Append('$');
                }
            }
            sb.Append( GetUserName_ReqReadConfLock( cv.UserId ) );
            return filterEval.CheckText(sb.ToString());
        }

        /// <summary>
        /// Pages through variables for the admin view. The selection is all variables or one
        /// user's, narrowed by preselection and a text filter, ordered by id or user name. One
        /// extra row is fetched to decide whether another page exists.
        /// </summary>
        internal void FillAllVariables(GetAllVariablesInputMessage inMsg, GetAllVariablesOutputMessage outMsg)
        {
            outMsg.Variables.Clear();
            outMsg.NextOffset = -1;
            // Offset 0 with count 0 means "everything". MaxValue - 2 leaves room for the Count + 1
            // passed to Take below, so it does not overflow.
            if (inMsg.Offset == 0 && inMsg.Count == 0) {
                inMsg.Count = Int32.MaxValue - 2;
            }
            if (string.IsNullOrWhiteSpace(inMsg.OrderColumn)) {
                inMsg.OrderColumn = "Id";
            }
            if (inMsg.Offset < 0) throw new ArgumentOutOfRangeException("Offset");
            if (inMsg.Count <= 0) throw new ArgumentOutOfRangeException("Count");

            m_CacheLock.EnterReadLock();
            try {
                IEnumerable<CachedVariable> query;
                if (!string.IsNullOrEmpty(inMsg.UserId)) {
                    // The dictionary indexer throws when the given user id has no cache.
                    query = m_UserVariableCache[XmlConvert.ToGuid(inMsg.UserId)].AllVariables;
                } else {
                    query = m_Variables;
                }
                bool materializeBeforeSorting = false;
                if (!string.IsNullOrWhiteSpace(inMsg.FilterText))
                {
                    string filterText = inMsg.FilterText;
                    var preselectedQuery = PreselectVariablesByKeyValues_ReqReadConfLock(ref filterText);
                    // Preselection replaces the query only if it found something, or if it
                    // consumed a "[user]" prefix (which changed filterText). A prefixed query for
                    // an unknown user therefore yields an empty result. A user restriction from
                    // the message still applies on top.
                    if (preselectedQuery.Count > 0 || filterText != inMsg.FilterText)
                    {
                        if (!string.IsNullOrEmpty(inMsg.UserId))
                        {
                            Guid restrictedUserId = XmlConvert.ToGuid(inMsg.UserId);
                            query = preselectedQuery.Where(x => x.UserId == restrictedUserId);
                        }
                        else
                        {
                            query = preselectedQuery;
                        }
                    }
                    StringBuilder sb = new StringBuilder();
                    FilterEvaluator filterEval = new FilterEvaluator(filterText);
                    query = from cv in query
                            let containsText = ContainsText_ReqReadConfLock(cv, filterEval, sb)
                            where containsText
                            select cv;
                    // The filtered query is enumerated once into an array, so that TotalCount and
                    // the page share one evaluation of the filter.
                    materializeBeforeSorting = true;
                }
                
                if (materializeBeforeSorting)
                {
                    var all = query.ToArray();
                    query = all;
                    outMsg.TotalCount = all.Length;
                }
                else
                {
                    // Without a filter the source collection is counted directly, and the count is
                    // the total before paging.
                    outMsg.TotalCount = query.Count();
                }
                
                Func<CachedVariable, string> orderFn;
                                
                // Case-insensitive: "User" or "user" orders by owner name; any other column,
                // including "Id", orders by variable id.
                string outOrder = inMsg.OrderColumn.ToLower();
                const string userOrder = "user";
                if (outOrder == userOrder)
                {
                    orderFn = UserOrderFunc_ReqReadConfLock;
                }
                else  
                {
                    orderFn = DefaultOrderFunc_ReqReadConfLock;
                }
                
                if (inMsg.DescendingOrder)
                {
                    query = query.OrderByDescending(orderFn);
                }
                else
                {
                    query = query.OrderBy(orderFn);
                }
                // Takes one row more than asked; that extra row only shows that a further page
                // exists.
                query = query.Skip(inMsg.Offset).Take(inMsg.Count + 1);

                foreach (CachedVariable cv in query)
                {
                    KeyValuePair[] keys = cv.Variable.Keys;
                    VariableInfo vi = new VariableInfo(cv.Id.Value, keys, GetUserName_ReqReadConfLock(cv.UserId));
                    outMsg.Variables.Add(vi);
                }

                // Example: offset 20 and count 10 fetch up to 11 rows. If 11 come back, NextOffset
                // becomes 30 and the eleventh row is dropped; otherwise NextOffset stays -1.
                if( outMsg.Variables.Count > inMsg.Count ) {
                    outMsg.NextOffset = inMsg.Offset + inMsg.Count;
                    outMsg.Variables.RemoveAt(outMsg.Variables.Count - 1);
                } else {
                    outMsg.NextOffset = -1;
                }
            } finally {
                m_CacheLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Throws when the id has no user, which aborts any listing or ordering that meets a
        /// variable whose owner is gone.
        /// </summary>
        string GetUserName_ReqReadConfLock( Guid userId ) {
            User u = m_Users.Get( userId );
            if( u != null ) return u.Name;
            throw new ArgumentNullException( "User" );
        }
        #endregion FillAllVariables

        #region UpdateVariable
        /// <summary>
        /// Replaces a variable's keys. The cache key for the new keys is built from the owner named
        /// in the message and checked in the master collection. If it belongs to another variable,
        /// the change is refused with code 304. The old cached entry is taken before Set, so the
        /// owner's cache can swap old for new.
        /// </summary>
        internal void UpdateVariable( UpdateVariableInputMessage inMsg, UpdateVariableOutputMessage outMsg ) {
            m_CacheLock.EnterWriteLock();
            try {
                Variable vOld = m_Variables.Get( new VariableId( inMsg.Variable.Id ) );
                CachedVariable cvOld = m_Variables.GetCached( vOld.Id );

                string newCacheKey = VariableCollection.CreateCacheKey( m_Users.Get( inMsg.Variable.UserName, true ).Id, inMsg.Variable.Keys );
                Variable vNew = m_Variables.GetByCacheKey( newCacheKey );
                if( vNew != null && vNew.Id != vOld.Id ) {
                    RalrovoDbTraceSource.Engine.TraceEvent( TraceEventType.Warning, 0, "Variable modification refused (given keys already used)." );
                    outMsg.Error.Code = "304;Keys already used;";
                    outMsg.Error.Message = "Keys already used.";
                    return;
                }
                // The existing variable object is edited in place, so Set stores the same instance
                // with new keys.
                vOld.Keys = inMsg.Variable.Keys;
                m_Variables.Set( vOld );

                CachedVariable cvNew = m_Variables.GetCached( vOld.Id );
                // The cache is found by the variable's stored owner, not the user name from the
                // message.
                VariableCache cache = m_UserVariableCache[ vOld.UserId ];
                cache.Remove( cvOld );
                cache.Add( cvNew );
                m_VariablesModified = 1;
            } finally {
                m_CacheLock.ExitWriteLock();
            }
        }        
        #endregion UpdateVariable
        #endregion Variables

        #region Permissions
        #region FillAllPermissions
        /// <summary>
        /// Ordering keys for FillAllPermissions; every column is compared as a string, including
        /// the id and the expiration.
        /// </summary>
        static string PermissionOrderById( Permission perm ) {
            return perm.Id.ToString();
        }
        static string PermissionOrderByRule( Permission perm ) {
            return perm.Rule.ToString();
        }
        static string PermissionOrderByDataOwner( Permission perm ) {
            return perm.DataOwner;
        }
        static string PermissionOrderByExpiration( Permission perm ) {
            return perm.UtcExpiration.ToString();
        }

        /// <summary>
        /// Builds "key#value$" for every key set of the permission and tests it with the filter;
        /// the user, rule and owner are not part of the text. The StringBuilder is cleared per
        /// call.
        /// </summary>
        bool ContainsText_ReqReadConfLock( Permission perm, FilterEvaluator filterEval, StringBuilder sb ) {
            sb.Clear();
            if( perm.Keys != null && perm.Keys.Count > 0 ) {
                for( int i = 0; i < perm.Keys.Count; i++ ) {
                    KeyValuePair[] kvps = perm.Keys[ i ];
                    if( kvps != null && kvps.Length > 0 ) {
                        for( int j = 0; j < kvps.Length; j++ ) {
                            sb.Append( kvps[ j ].Key );
                            sb.Append( '#' );
                            sb.Append( kvps[ j ].Value );
                            sb.Append( '$' );
                        }
                    }
                }
            }
            return filterEval.CheckText( sb.ToString() );
        }

        /// <summary>
        /// Pages through permissions, optionally for one user, filtered by text and ordered by one
        /// column. Unlike FillAllVariables, it materializes every step and walks the sorted array
        /// from Offset.
        /// </summary>
        internal void FillAllPermissions( GetAllPermissionsInputMessage inMsg, GetAllPermissionsOutputMessage outMsg ) {
            outMsg.Permissions.Clear();
            outMsg.NextOffset = -1;
            if( inMsg.Offset == 0 && inMsg.Count == 0 ) {
                // Offset 0 with count 0 means "everything". MaxValue - 1 still lets Offset + Count
                // be computed with offset 0.
                inMsg.Count = Int32.MaxValue - 1;
            }
            if( string.IsNullOrWhiteSpace(inMsg.OrderColumn) ) {
                inMsg.OrderColumn = "Id";
            }
            if( inMsg.Offset < 0 ) throw new ArgumentOutOfRangeException( "Offset" );
            if( inMsg.Count <= 0 ) throw new ArgumentOutOfRangeException( "Count" );
            m_CacheLock.EnterReadLock();
            try {
                IList<Permission> query = null;
                if( !string.IsNullOrEmpty( inMsg.UserId ) ) {
                    User u = m_Users.Get( XmlConvert.ToGuid( inMsg.UserId ) );
                    // A user id with no user makes u null, and reading u.Name then throws.
                    query = m_Permissions.GetByUser(u.Name, false);
                } else {
                    var allPerms = m_Permissions.AllPermissions;
                    if (allPerms != null) query = allPerms.ToArray();
                }
                // Returns before TotalCount is set when nothing exists at or past the offset.
                if( query == null || query.Count <= inMsg.Offset ) return; // no results
                if( !string.IsNullOrWhiteSpace( inMsg.FilterText ) ) {
                    StringBuilder sb = new StringBuilder();
                    FilterEvaluator filterEval = new FilterEvaluator( inMsg.FilterText );
                    // Materialized at once, so the shared StringBuilder is used by one evaluation
                    // at a time.
                    query = query.Where( x => ContainsText_ReqReadConfLock( x, filterEval, sb ) ).ToArray();
                }
                Func<Permission, string> orderFn = null;
                string outOrder = inMsg.OrderColumn.ToLower();
                switch( outOrder ) {
                    case "rule":
                    orderFn = PermissionOrderByRule;
                    break;
                    case "dataowner":
                    orderFn = PermissionOrderByDataOwner;
                    break;
                    case "utcexpiration":
                    orderFn = PermissionOrderByExpiration;
                    break;
                    default:
                    orderFn = PermissionOrderById;
                    break;
                }
                if( inMsg.DescendingOrder ) {
                    query = query.OrderByDescending( orderFn ).ToArray();
                } else {
                    query = query.OrderBy( orderFn ).ToArray();
                }
                // Copies from Offset until Count entries are collected or the array ends.
                for( int cur = inMsg.Offset; cur < query.Count; cur++ ) {
                    Permission perm = query[ cur ];
                    PermissionInfo pi = new PermissionInfo( perm.Id.ToString(), perm.User, perm.Rule.ToString(), perm.DataOwner, perm.Keys, perm.Quota, perm.MinSaveInterval, perm.UtcExpiration );
                    outMsg.Permissions.Add( pi );
                    if( outMsg.Permissions.Count == inMsg.Count ) {
                        break; // enough read
                    }
                }
                outMsg.TotalCount = query.Count;
                // Example: 25 permissions, offset 10, count 10 gives 10 entries and NextOffset 20;
                // offset 20 gives 5 entries and NextOffset stays -1.
                if( inMsg.Offset + outMsg.Permissions.Count < query.Count ) {
                    outMsg.NextOffset = inMsg.Offset + outMsg.Permissions.Count;
                }
            } finally {
                m_CacheLock.ExitReadLock();
            }
        }
        #endregion FillAllPermissions
        #region Add/Update/DeletePermission
        /// <summary>
        /// Copies each key array with KeyValuePair.Copy, so a stored permission does not share
        /// arrays with the message. Null input gives null.
        /// </summary>
        static List<KeyValuePair[]> CloneKeys( IEnumerable<KeyValuePair[]> keyList ) {
            if( keyList != null ) {
                List<KeyValuePair[]> list = new List<KeyValuePair[]>();
                foreach( var kvps in keyList ) {
                    list.Add( KeyValuePair.Copy( kvps ) );
                }
                return list;
            }
            return null;
        }

        /// <summary>
        /// Builds a Permission from a message and checks that each rule has the fields it needs. A
        /// new permission gets a fresh GUID, while an update keeps the message's id. ValidUntil
        /// needs an expiration, and ReadVariables and FullAccess need a data owner. The Owner rules
        /// need the owner to be the user, VariableQuota needs a quota and MinSaveInterval needs an
        /// interval. Only the field for the rule is copied, apart from the keys and the expiration,
        /// which are always copied.
        /// </summary>
        static Permission CreatePermission( PermissionInfo perm, bool isNew ) {
            if( string.IsNullOrEmpty( perm.UserName ) ) {
                throw new ArgumentException( "User name is missing." );
            }
            RuleType rule;
            // Parsing ignores case; an unparsable rule and RuleType.Unknown are both rejected.
            if( !Enum.TryParse( perm.Rule, true, out rule ) || rule == RuleType.Unknown ) {
                throw new ArgumentException( "Invalid rule: '" + perm.Rule + "'" );
            }
            Guid permId = Guid.Empty;
            if( isNew ) {
                permId = Guid.NewGuid();
            } else {
                permId = XmlConvert.ToGuid( perm.Id );
            }
            Permission newPerm = new Permission( permId, perm.UserName, rule );
            newPerm.Keys = CloneKeys( perm.Keys );
            newPerm.UtcExpiration = perm.UtcExpiration;
            switch( rule ) {
                case RuleType.ValidUntil:
                if( !perm.UtcExpiration.HasValue ) throw new ArgumentException( "Account expiration is missing." );
                newPerm.UtcExpiration = perm.UtcExpiration;
                break;
                case RuleType.ReadVariables:
                case RuleType.FullAccess:
                if( string.IsNullOrEmpty( perm.DataOwner ) ) throw new ArgumentException( "Data owner is missing." );
                newPerm.DataOwner = perm.DataOwner;
                break;
                case RuleType.OwnerReadVariables:
                case RuleType.OwnerFullAccess:
                if( perm.UserName != perm.DataOwner )
                    throw new ArgumentException( "User '" + perm.UserName + "' differs from owner '" + perm.DataOwner + "'." );
                newPerm.DataOwner = perm.DataOwner;
                break;
                case RuleType.VariableQuota:
                if( !perm.Quota.HasValue ) throw new ArgumentException( "Variable quota is missing." );
                newPerm.Quota = perm.Quota;
                break;
                case RuleType.MinSaveInterval:
                if( !perm.MinSaveInterval.HasValue ) throw new ArgumentException( "Min. save interval is missing." );
                newPerm.MinSaveInterval = perm.MinSaveInterval;
                break;
            }
            return newPerm;
        }

        /// <summary>
        /// Validation runs before the lock is taken, since it reads only the message. Under the
        /// lock the user and any data owner are looked up by name, and the permission goes into
        /// both the master collection and the user's permission cache. That entry is created when
        /// it is the user's first permission.
        /// </summary>
        internal void AddPermission( AddPermissionInputMessage msg ) {
            Permission newPerm = CreatePermission( msg.Permission, true );
            m_CacheLock.EnterWriteLock();
            try {
                User u = m_Users.Get( newPerm.User, true );
                if( !string.IsNullOrEmpty( newPerm.DataOwner ) ) {
                    m_Users.Get( newPerm.DataOwner, true ); // check to exist
                }
                m_Permissions.Add( newPerm );
                if( !m_UserPermissionCache.ContainsKey( u.Id ) ) {
                    m_UserPermissionCache.Add( u.Id, new UserPermissions( u ) );
                }
                m_UserPermissionCache[ u.Id ].AddPermission( newPerm, m_Users );
                m_PermissionsModified = 1;
            } finally {
                m_CacheLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Replaces a permission by id, keeping its user; moving a permission to another user is
        /// refused. The old one is removed from the collection and from the user's permission cache
        /// before the new one, with the same id, is added to both.
        /// </summary>
        internal void UpdatePermission( UpdatePermissionInputMessage inMsg, UpdatePermissionOutputMessage outMsg ) {
            Permission newPerm = CreatePermission( inMsg.Permission, false );
            m_CacheLock.EnterWriteLock();
            try {
                User u = m_Users.Get( newPerm.User, true );
                if( !string.IsNullOrEmpty( newPerm.DataOwner ) ) {
                    m_Users.Get( newPerm.DataOwner, true ); // check to exist
                }
                Permission origPerm = m_Permissions.GetById( XmlConvert.ToGuid( inMsg.Permission.Id ) );
                if( newPerm.User != origPerm.User ) {
                    throw new ArgumentException( "Permission user '" + newPerm.User + "' differs from orig user '" + origPerm.User + "'." );
                }
                UserPermissions userPerms;
                if( !m_UserPermissionCache.TryGetValue( u.Id, out userPerms ) ) {
                    userPerms = new UserPermissions( u );
                    m_UserPermissionCache.Add( u.Id, userPerms );
                }
                m_Permissions.Remove( origPerm );
                userPerms.RemovePermission( origPerm, m_Users );
                m_Permissions.Add( newPerm );
                userPerms.AddPermission( newPerm, m_Users );
                m_PermissionsModified = 1;
            } finally {
                m_CacheLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes a permission by id from the collection and, if the owner has one, from the
        /// owner's permission cache; the user's cache entry remains even when it is now empty.
        /// </summary>
        internal void DeletePermission( DeletePermissionInputMessage inMsg, DeletePermissionOutputMessage outMsg ) {
            m_CacheLock.EnterWriteLock();
            try {
                Guid permId = XmlConvert.ToGuid( inMsg.Permission.Id );
                Permission perm = m_Permissions.GetById( permId );
                User u = m_Users.Get( perm.User, true );
                m_Permissions.Remove( perm );
                if( m_UserPermissionCache.ContainsKey( u.Id ) ) {
                    m_UserPermissionCache[ u.Id ].RemovePermission( perm, m_Users );
                }
                m_PermissionsModified = 1;
            } finally {
                m_CacheLock.ExitWriteLock();
            }

        }
        #endregion Add/Update/DeletePermission
        #endregion Permissions

        #region Miscellaneous
        /// <summary>
        /// Queued with the same true flag the read requests use.
        /// </summary>
        internal void ForcePermFilesMerge( string[] permFileNames ) {
            m_WorkDistributionUnit.AddWorkItem( WorkItem.CreateForcePermFilesMergeWorkItem( permFileNames ), true );
        }
        #endregion Miscellaneous
        #endregion AdminMessages

 

        #region DeleteData
        /// <summary>
        /// The time-line id of each non-null variable's child series; null input gives null.
        /// </summary>
        private static List<String> GetVarIds(List<Variable> variables, string timeLineChildId) {
            if (variables != null) {
                var varUnsorted = new List<String>(variables.Count);
                for (int i = 0; i < variables.Count; i++) {
                    if (variables[i] != null) {
                        varUnsorted.Add(variables[i].GetIdAsString(timeLineChildId));
                    }
                }
                return varUnsorted;
            }
            return null;
        }

        /// <summary>
        /// Queues one delete-data work item for the "main" series of every deletable variable in
        /// the time range, and returns how many variables were matched. The variables stay in the
        /// cache.
        /// </summary>
        internal int DeleteData(Credentials credentials,  string adminVarId, List<KeyValuePair[]> variableKeys, DateTime from, DateTime to) {                      
            var vars = this.PrepareVariablesToDelete(credentials, adminVarId, variableKeys,  (variables) => {
                var varUnsorted = GetVarIds(variables, "main");
                if (varUnsorted != null) {
                    return WorkItem.CreateDeleteDataWorkItem(varUnsorted.ToArray(), from, to);
                }
                return null;
            });
            return vars.Count;
        }

        /// <summary>
        /// The delete work item is queued first, inside PrepareVariablesToDelete. Then each
        /// variable is removed from the master collection and from its owner's cache under the
        /// write lock. The variable list is gathered under the read lock, which is released before
        /// the write lock is taken, so entries may change in between.
        /// </summary>
        internal int DeleteVariables(Credentials credentials, string adminVarId, List<KeyValuePair[]> variableKeys ) {
            var vars = this.PrepareVariablesToDelete(credentials, adminVarId, variableKeys, (variables) => {
                var varUnsorted = GetVarIds(variables, "main");
                if (varUnsorted != null) {
                    return WorkItem.CreateDeleteVariablesWorkItem(varUnsorted.ToArray()); 
                }
                return null;
            });

            // vypustit promenne ze systemu
            m_CacheLock.EnterWriteLock();
            try
            {
                for (int i = 0; i < vars.Count; ++i)
                {
                    Variable vprj = vars[i];
                    // The cached entry is looked up before Remove, because it is needed to take
                    // the variable out of the owner's cache afterwards.
                    CachedVariable cv = m_Variables.GetCached(vprj.Id);
                    m_Variables.Remove(vprj);
                    VariableCache vc;
                    if (m_UserVariableCache.TryGetValue(vprj.UserId, out vc))
                    {
                        vc.Remove(cv);
                    }
                    else
                    {
                        throw new ArgumentException("Hledame cache promennych u uzivatele, ktery neexistuje.");
                    }
                }
                if (vars.Count > 0)
                {
                    m_VariablesModified = 1;
                }
            }
            finally
            {
                m_CacheLock.ExitWriteLock();
            }
            return vars.Count;
        }

        /// <summary>
        /// Collects every variable the caller may delete, in pages of up to 1,000,000 with the
        /// global cap turned off, until the next offset is -1. Each page takes the read lock on its
        /// own. The callback then turns the whole list into one work item, which is queued unless
        /// it is null.
        /// </summary>
        private List<Variable> PrepareVariablesToDelete(Credentials credentials, string adminVarId, List<KeyValuePair[]> variableKeys, Func<List<Variable>, WorkItem> workItemCreator) {
            
            int varOffset = 0;
            const int varCount = 1000000;
            List<Variable> variables = new List<Variable>(100);
            WorkItem wi;

            do {
                var vars = GetCopyOfVariablesPrivate(AccessType.Delete,
                                                     credentials,
                                                     adminVarId,
                                                     variableKeys,
                                                     varOffset,
                                                     varCount,
                                                     out varOffset, 
                                                     false);
                if ( vars != null ) {
                    for( int i = 0; i < vars.Count; i++ ) {
                        variables.Add( vars[ i ] );
                    }
                }
            } while( varOffset >= 0 );
            wi = workItemCreator(variables);
            if (wi != null ) {
                m_WorkDistributionUnit.AddWorkItem(wi, false);
            }
            return variables;
        }


        /// <summary>
        /// Splits the key sets by owner. A set with a data-owner key loses that key and is filed
        /// under the named user's id. A set without one goes under Guid.Empty, which means "any
        /// owner". The sorted dictionary puts owners in GUID order, which keeps paging stable
        /// between calls.
        /// </summary>
        private SortedDictionary<Guid, List<KeyValuePair[]>> SeparateVariablesByOwner_ReqReadLock(List<KeyValuePair[]> variableKeys) {
            SortedDictionary<Guid, List<KeyValuePair[]>> keysByOwner = new SortedDictionary<Guid, List<KeyValuePair[]>>();
            string dataOwnerName;
            foreach( KeyValuePair[] kvps in variableKeys ) {
                int ownerIndex = KeyValuePair.FindIndex( kvps, KeyValuePair.DataOwnerKeyName, out dataOwnerName );
                if( ownerIndex >= 0 ) {
                    KeyValuePair[] newKeys = KeyValuePair.RemoveAt( kvps, ownerIndex );
                    // A data owner that is not found is only traced, and its key set is dropped.
                    User dataOwner = m_Users.Get( dataOwnerName, true );
                    if( dataOwner != null ) {
                        List<KeyValuePair[]> userVars;
                        if( !keysByOwner.TryGetValue( dataOwner.Id, out userVars ) ) {
                            userVars = new List<KeyValuePair[]>();
                            keysByOwner.Add( dataOwner.Id, userVars );
                        }
                        userVars.Add( newKeys );
                    } else {
                        RalrovoDbTraceSource.Engine.TraceEvent( TraceEventType.Error, 0, "Unknown data owner '{0}'", dataOwnerName );
                    }
                } else {
                    List<KeyValuePair[]> userVars;
                    if( !keysByOwner.TryGetValue( Guid.Empty, out userVars ) ) {
                        userVars = new List<KeyValuePair[]>();
                        keysByOwner.Add( Guid.Empty, userVars );
                    }
                    userVars.Add( kvps );
                }
            }
            return keysByOwner;
        }

        /// <summary>
        /// Adds the "any owner" key sets to every user's list and drops the Guid.Empty entry.
        /// Example: owner-less set K and owner bob with set B give bob {B, K} and every other user
        /// {K}. The Guid.Empty entry must exist, or the indexer throws; the caller checks this.
        /// </summary>
        private void ExpandAllDataUsers( SortedDictionary<Guid, List<KeyValuePair[]>> keysByOwner) {
            var allDataKeys = keysByOwner[ Guid.Empty ];
            keysByOwner.Remove( Guid.Empty );

            foreach( Guid userId in m_UserVariableCache.Keys ) {
                List<KeyValuePair[]> userVars;
                if( !keysByOwner.TryGetValue( userId, out userVars ) ) {
                    userVars = new List<KeyValuePair[]>();
                    keysByOwner.Add( userId, userVars );
                }
                userVars.AddRange( allDataKeys );
            }
        }

        /// <summary>
        /// Keeps the caller's own id and any owner of whom the caller can read some variable at
        /// stampUtc. Everyone else is dropped. A caller without a permission record keeps only
        /// their own id.
        /// </summary>
        private static void RemoveOwnersWithoutAnyAccess(AccessType accessType, User user, UserPermissions userPermissions, SortedDictionary<Guid, List<KeyValuePair[]>> keysByOwner, DateTime stampUtc ) {
            foreach( var kvp in keysByOwner.Keys.ToArray() ) {
                bool allow = false;
                if( kvp == user.Id ) {
                    allow = true;
                } else if( userPermissions != null && userPermissions.CanReadSomeVariable( kvp, stampUtc ) ) {
                    allow = true;
                }
                if( !allow ) {
                    keysByOwner.Remove( kvp );
                }
            }
        }

        // locked and returned variable MUST NOT be modified
        private SortedDictionary<Guid, List<Variable>> GetVariablesByOwnerKeys_ReqReadLock(SortedDictionary<Guid, 
                                                                                              List<KeyValuePair[]>> keysByOwner,
                                                                                              bool cloneVariables = false) {

            // Resolves every owner's key sets through that owner's cache. Offset 0 and count -1
            // are passed and the next offset is thrown away, because paging across owners is done
            // afterwards in OrderAndSelectResults. Cloning is optional.
            SortedDictionary<Guid, List<Variable>> variablesByOwner = new SortedDictionary<Guid, List<Variable>>();
            foreach( var kvp in keysByOwner ) {
                User owner = m_Users.Get( kvp.Key );
                List<KeyValuePair[]> ownerKeys = kvp.Value;
                VariableCache userCache;
                if( m_UserVariableCache.TryGetValue( owner.Id, out userCache ) ) {
                    int dummy;
                    List<Variable> ownerVars = userCache.GetVariables( m_Variables, ownerKeys, 0, -1, out dummy );
                    if( cloneVariables ) {
                        variablesByOwner.Add( owner.Id, Variable.Clone( ownerVars ) );
                    } else {
                        variablesByOwner.Add( owner.Id, ownerVars );
                    }
                } else {
                    throw new InvalidOperationException( "existuje uzivatel bez cache (chyba pridavani infrastruktury uzivatele): " + owner.Name );
                }
            }
            return variablesByOwner;
        }

        /// <summary>
        /// For each variable not owned by the caller, appends a data-owner key with the owner's
        /// name, so the caller can tell whose data it is. Owner keys are built once per owner and
        /// reused. A variable that already has a data-owner key is left as is, and so is one whose
        /// owner is gone.
        /// </summary>
        private void AppendVariableOwnerKeys( User user, List<Variable> variables) {
            Dictionary<Guid, KeyValuePair> ownerDescription = new Dictionary<Guid, KeyValuePair>();
            foreach( Variable v in variables ) {
                if( v.UserId != user.Id ) {
                    KeyValuePair nameKeyValue = null;
                    // vlastniky si davam do cache protoze jde o tu samou (dost casto plnenou promennou)
                    if( !ownerDescription.TryGetValue( v.UserId, out nameKeyValue ) ) {
                        User otherUser = m_Users.Get( v.UserId );
                        if( otherUser != null )  {
                            nameKeyValue = new KeyValuePair( false, KeyValuePair.DataOwnerKeyName, otherUser.Name );                            
                            ownerDescription.Add( otherUser.Id, nameKeyValue );
                        }
                    }
                    if( nameKeyValue != null ) {
                        KeyValuePair[] newKeys = v.Keys;
                        string existingValue;
                        // check if _user was not already added = ordinary data owner has stored under authorization for admin user (when writing as admin user)
                        if( newKeys != null && -1 == KeyValuePair.FindIndex( newKeys, KeyValuePair.DataOwnerKeyName, out existingValue ) ) {
                            // Resizing creates a new array, and the variable gets that array, so
                            // the old key array is not changed.
                            Array.Resize<KeyValuePair>( ref newKeys, newKeys.Length + 1 );
                            newKeys[ newKeys.Length - 1 ] = nameKeyValue;
                            v.Keys = newKeys;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts owners in GUID order with each owner's variables sorted by id, then cuts one page.
        /// Example: owners with 3 and 2 variables, offset 2 and count 2 give the third variable of
        /// the first owner and the first of the second, with next offset 4. An offset at or past
        /// the total gives an empty list and next offset -1.
        /// </summary>
        private static List<Variable> OrderAndSelectResults( SortedDictionary<Guid, List<Variable>> variablesByOwner,
                                                              int variableOffset,
                                                              int variableCount,
                                                              out int nextVariableOffset ) {
            nextVariableOffset = -1;
            int overallVariableCount = 0;
            foreach( var owner in variablesByOwner.Keys ) {
                overallVariableCount += variablesByOwner[ owner ].Count;
            }
            if( variableOffset >= overallVariableCount ) return new List<Variable>(); // outside of range
            List<Variable> sortedVariables = new List<Variable>( overallVariableCount );
            foreach( Guid owner in variablesByOwner.Keys ) {
                variablesByOwner[ owner ].Sort( VariableIdComparer.Default );
                sortedVariables.AddRange( variablesByOwner[ owner ] );
            }
            if( (variableOffset + variableCount) < overallVariableCount ) {
                nextVariableOffset = variableOffset + variableCount;
            }
            List<Variable> variableResults = new List<Variable>( variableCount );
            while( variableOffset < overallVariableCount ) {
                Variable v = sortedVariables[ variableOffset ];
                variableOffset++;
                variableResults.Add( v );
                if( variableResults.Count == variableCount ) {
                    break;
                }
            }
            return variableResults;
        }

        /// <summary>
        /// Pairs each variable with the values the backend returned for its "main" time-line id;
        /// variables without an entry are left out.
        /// </summary>
        private static Dictionary<Variable, IList<StoredValue>> CreateVariableTable(List<Variable> variables,
                                                                                   Dictionary<string, IList<StoredValue>> preparedDataFromBackend) {
            var terminalVariables = new Dictionary<Variable, IList<StoredValue>>(variables.Count);
            foreach (var v in variables) {
                IList<StoredValue> values;
                if (v != null && preparedDataFromBackend.TryGetValue(v.GetIdAsString("main"), out values)) {
                    terminalVariables[v] = values;
                }
            }
            return terminalVariables;
        }

        /// <summary>
        /// Reads all values of one variable's "main" series between two times, with value offset 0
        /// and count -1, by queuing one work item and awaiting its callback. A backend error, or a
        /// failure while taking the result, comes back as the exception of the awaited task.
        /// </summary>
        private async Task<IList<StoredValue>> GetVariableData(Variable variable, DateTime utcFrom, DateTime utcTo) {
            IList<StoredValue> values = null;
            var parameters = new GetDataParameters(utcFrom, utcTo, 0, -1);
            var timeOut = DateTime.UtcNow.Add(m_GetFunctionsTimeout);
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>(TaskCreationOptions.None);
            var callbackParams = new CallbackParams(timeOut);


            // The callback resolves the task: a clean result calls SetResult. An error from the
            // backend, or one thrown while taking the result, calls SetException, so the awaiting
            // caller sees the exception.
            DataStorageCallbackSynchronization getResult = new DataStorageCallbackSynchronization(delegate (object state, object res, object parm1, Exception err) {
                if (err == null) {
                    try {
                        values = res as IList<StoredValue>;
                        tcs.SetResult(true);
                    } catch( Exception e ) {
                        err = e;
                    }
                }
                if (err != null) {
                    tcs.SetException(err);
                }
            }, null, timeOut);
            
            WorkItem workItem = new WorkItem(variable.GetIdAsString("main"),  callbackParams, parameters ); 
            
            m_WorkDistributionUnit.AddWorkItem(workItem, true, getResult);
            // Signals the storage engines after queuing, so they pick up the work item.
            m_DataStorageEngines.SignalNewWorkItem(true); 
            await tcs.Task;            

            return values;
        }

        /// <summary>
        /// Reads raw values for a page of variables, one work item per variable, within one value
        /// budget. The response says where to resume: the variable index, and the value index
        /// inside it. Example: budget 1000, where the first variable returns 400 complete and the
        /// second returns 600 with more left. The result is next variable offset + 1 and next value
        /// offset 600.
        /// </summary>
        internal async Task<GetDataAsyncResult> GetDataAsync(Credentials credentials,
                                                             string adminVarId,
                                                             List<KeyValuePair[]> variableKeys,
                                                             DateTime utcFrom,
                                                             DateTime utcTo,
                                                             int variableOffset,
                                                             int variableCount,
                                                             int valueOffset,
                                                             int valueCount) {
            GetDataAsyncResult getDataResult = new GetDataAsyncResult();
            getDataResult.NextValueOffset = -1;
            getDataResult.NextVariableOffset = -1;
            getDataResult.Data = new List<MultipleValueRecord>();

            // Clamped before the lookup; GetCopyOfVariablesPrivate also caps to the same limit.
            variableCount = Math.Min(m_MaxVariableCount, variableCount);
            int nextVariableOffset;
            List<Variable> variables = GetCopyOfVariablesPrivate(AccessType.Read, credentials, adminVarId, variableKeys, variableOffset, variableCount, out nextVariableOffset);

            // No matching variables, a failed authorization and an expired account all give code
            // 300.
            if (variables.Count == 0) {
                getDataResult.ReturnCode = "300;Bad parameter;";
                return getDataResult;
            }
            // Clamped here but never reset per variable; it is the total for this response.
            valueCount = Math.Min(m_MaxValueCount, valueCount);
           
            int pos = 0;
            while (pos < variables.Count) {
                var varToRead = variables[pos];

                // The budget is used up before this variable is read, so the caller resumes at
                // this variable with the same value offset.
                if (valueCount == 0)
                {
                    getDataResult.ReturnCode = "0;OK;";
                    getDataResult.NextVariableOffset = variableOffset + pos;
                    getDataResult.NextValueOffset = valueOffset;
                    return getDataResult;
                }
                var timeOut = DateTime.UtcNow.Add(m_GetFunctionsTimeout);
                var parameters = new GetDataParameters(utcFrom, utcTo, valueOffset, valueCount);
                IEnumerable<StoredValue> result = null;
                Boolean moreDataAvailable = false;
                
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>(TaskCreationOptions.None);
                var callbackParams = new CallbackParams(timeOut);
                DataStorageCallbackSynchronization getResult = new DataStorageCallbackSynchronization(delegate(object state, object res, object parm1, Exception err) {                    
                    if (err == null) {
                        try {
                            result = res as IEnumerable<StoredValue>;
                            // The backend reports in parm1 whether more values of this variable
                            // are left beyond valueCount.
                            moreDataAvailable = (bool)parm1;
                            tcs.SetResult(true);
                        } catch (Exception e)
                            {
                            err = e;
                            }
                        }
                    if (err != null) {
                            tcs.SetException(err);
                    }
                }, null, timeOut);
                
                WorkItem workItem = new WorkItem(varToRead.GetIdAsString("main"),callbackParams, parameters); 
            
                m_WorkDistributionUnit.AddWorkItem( workItem, true, getResult );
                m_DataStorageEngines.SignalNewWorkItem( true );

                MultipleValueRecord mvr;

                await tcs.Task;  
                mvr = CreateMvr(varToRead, result);

                getDataResult.Data.Add(mvr);

                // The budget ran out inside this variable; the next call continues with it, past
                // the values just returned.
                if (moreDataAvailable == true) {
                    getDataResult.ReturnCode = "0;OK;";
                    getDataResult.NextVariableOffset = variableOffset + pos;
                    getDataResult.NextValueOffset = valueOffset + mvr.Values.Count;
                    return getDataResult;
                }
                
                // Only the first variable uses the incoming value offset; later variables start at
                // 0, and the budget shrinks by what was returned.
                pos = pos + 1;
                valueOffset = 0;
                valueCount -= mvr.Values.Count;

            }
            
            // Variables remained beyond this page, so the caller continues with the next page from
            // value 0. Otherwise both offsets are -1.
            if (nextVariableOffset > 0) {
                
                getDataResult.ReturnCode = "0;OK;";
                getDataResult.NextVariableOffset = nextVariableOffset;
                getDataResult.NextValueOffset = 0;
            } else {
                
                getDataResult.ReturnCode = "0;OK;";
                getDataResult.NextVariableOffset = -1;
                getDataResult.NextValueOffset = -1;
            }

            return getDataResult;
        }

        /// <summary>
        /// Asks the backend, in one work item for all variables of the page, for specific values
        /// relative to referenceTime, as the specification describes. The page is capped at 1000
        /// here and again by the global limit. The return code starts as 300 and becomes 0 only
        /// after the backend answers.
        /// </summary>
        internal async Task<GetParticularDataAsyncResult> GetParticularDataAsync(Credentials credentials,
                                                                           string adminVarId,
                                                                           List<KeyValuePair[]> variableKeys,
                                                                           DateTime? referenceTime,
                                                                           ParticularDataSpecification dataSpecification,
                                                                           int variableOffset,
                                                                           int variableCount) {
            GetParticularDataAsyncResult getParticularDataResult = new GetParticularDataAsyncResult();

            variableCount = Math.Min(1000, variableCount);

            // The next variable offset is written directly into the result object.
            List<Variable> variables = GetCopyOfVariablesPrivate(AccessType.Read, credentials, adminVarId, variableKeys, variableOffset, variableCount, out getParticularDataResult.NextVariableOffset);
            getParticularDataResult.ReturnCode = "300;Bad parameter;";
            
            if (variables.Count > 0) { 
                var timeOut = DateTime.UtcNow.Add(m_GetFunctionsTimeout);
                var parameters = new GetParticularDataParameters(referenceTime, dataSpecification, timeOut);
                Dictionary<string, IList<StoredValue>> result = null;
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>(TaskCreationOptions.None);
                var callbackParams = new CallbackParams(timeOut);
                DataStorageCallbackSynchronization getResult = new DataStorageCallbackSynchronization(delegate(object state, object res, object parm1, Exception err) {
                    if (err == null) {
                        try {
                            result = (Dictionary<string, IList<StoredValue>>) res;
                            tcs.SetResult(true);
                        } catch (Exception e) {
                            err = e;
                        }
                    }
                    if (err != null) {
                        tcs.SetException(err);
                    }
                }, null, timeOut);
                // A single work item carries the "main" time-line ids of all variables, and the
                // backend answers with a dictionary keyed by those ids.
                WorkItem workItem = new WorkItem(variables.Select( x => x.GetIdAsString( "main" ) ).ToArray(),callbackParams, parameters); 
            
                m_WorkDistributionUnit.AddWorkItem( workItem, true, getResult );
                m_DataStorageEngines.SignalNewWorkItem( true );
                await tcs.Task;  
                
                getParticularDataResult.ReturnCode = "0;OK;";
                // Variables the backend returned no values for are dropped from the response.
                Dictionary<Variable, IList<StoredValue>> variablesWithValues = CreateVariableTable(variables, result);
                getParticularDataResult.Data = CreateMvr(variablesWithValues);
                return getParticularDataResult;
            }
            getParticularDataResult.NextVariableOffset = -1;
            getParticularDataResult.Data = new List<MultipleValueRecord>();
            return getParticularDataResult;

        }

        /// <summary>
        /// Aggregates variables over time ranges built once from the pattern. The outer loop walks
        /// pages of up to 100 variables, the middle loop walks the variables, and the inner loop
        /// reads one chunk of ranges at a time and aggregates it. Only variables that produce
        /// aggregates count against the variable and interval budgets. Once a budget reaches zero,
        /// the response tells the caller which variable and interval to resume from.
        /// </summary>
        internal async Task<GetTransformedDataAsyncResult> GetTransformedDataAsync(Credentials credentials,
                                                                                 AggregationType[] agTypes, 
                                                                                 TimeZoneInfo timeZone, 
                                                                                 DateTime utcFrom, 
                                                                                 DateTime utcTo, 
                                                                                 Duration[] pattern, 
                                                                                 InterpolationType interpolation,   
                                                                                 TimeSpan maxNeighborDistance, 
                                                                                 double defaultValue, 
                                                                                 List<KeyValuePair[]> variableKeys, 
                                                                                 int variableOffset, 
                                                                                 int variableCount, 
                                                                                 int intervalOffset, 
                                                                                 int intervalCount) {
            GetTransformedDataAsyncResult getDataResult = new GetTransformedDataAsyncResult();
            getDataResult.NextVariableOffset = -1;
            getDataResult.Data = new List<VariableAggregate>();
            int neededVariables = variableCount;
            int neededIntervals = intervalCount;
            var allRanges = Aggregator.CreateTimeRanges(utcFrom, utcTo, pattern, interpolation, maxNeighborDistance, defaultValue);

            while (variableOffset >= 0) {
                int nextVariableOffset;

                // Always a user lookup (no admin variable id), and the next page offset drives the
                // outer loop.
                List<Variable> variables = GetCopyOfVariablesPrivate(AccessType.Read,
                    credentials,
                    null,
                    variableKeys,
                    variableOffset,
                    Math.Min( 100, variableCount),
                    out nextVariableOffset);

                int pos = 0;
                while (pos < variables.Count) {

                    var varToRead = variables[pos];


                    while (intervalOffset >= 0)
                    {
                        bool moreRangesAvailable;
                        // Takes up to intervalCount ranges starting at intervalOffset;
                        // moreRangesAvailable says whether ranges remain past this chunk.
                        TimeRange[] ranges = DataHelper.GetDataPart(allRanges, intervalOffset, intervalCount, out moreRangesAvailable);
                        if (ranges.Length == 0)
                        {
                            //nikdy nevrati prazdne data.. vzdy aspon nejaky interpolovany
                            pos += 1;
                            intervalOffset = 0;
                            break;
                        }

                        // One read covers the span from the first range's start to the last
                        // range's end.
                        IList<StoredValue> values = await GetVariableData(varToRead, ranges[0].UtcBegin, ranges[ranges.Length - 1].UtcEnd);

                        //aggregation                        
                        if (values.Count > 0)
                        {
                            //variable values found
                            Aggregator aggregator = new Aggregator(values, ranges);
                            // A variable with no values in the span adds nothing and does not use
                            // up either budget.
                            var terminalResultsOfThreeIntervals = aggregator.GetAggregationResults(agTypes, timeZone);

                            if (terminalResultsOfThreeIntervals.Length != 0)
                            {
                                //aggregation on variable is done ok
                                getDataResult.Data.Add(new VariableAggregate { Keys = varToRead.Keys, Data = terminalResultsOfThreeIntervals });
                                //what is left
                                neededIntervals -= terminalResultsOfThreeIntervals.Length;
                                neededVariables--;
                            }
                        }
                        
                        // Advanced by the chunk length whether or not aggregates were produced, so
                        // the resume point is past the chunk.
                        intervalOffset += ranges.Length;
                        // Only exact zero ends early; one aggregation that returns more results
                        // than the remaining interval budget takes it below zero, and the loop
                        // goes on.
                        if (neededIntervals == 0 || neededVariables == 0)
                        {
                            getDataResult.ReturnCode = "0;OK;";
                            getDataResult.NextVariableOffset = variableOffset + pos;
                            getDataResult.NextIntervalOffset = intervalOffset;
                            return getDataResult;
                        }
                        if (!moreRangesAvailable) {
                            pos += 1;
                            intervalOffset = 0;
                            break;
                        }
                    } // while intervalOffset .. mame dalsi podinterval?
                } // mame dalsi promennou
                // -1 from the lookup ends the outer loop; a page with no variables also gives -1.
                variableOffset = nextVariableOffset;
            }
            getDataResult.ReturnCode = "0;OK;";
            getDataResult.NextVariableOffset = -1;
            getDataResult.NextIntervalOffset = -1;
            return getDataResult;
        } // GetTransformedDataAsync

        #region supporting functions for GetData, GetParticularData, GetTransformedData

        /// <summary>
        /// The one place where callers are checked and their key sets turned into variables. It
        /// handles the admin shortcut, authentication, splitting the keys by owner and spreading
        /// owner-less keys to every user. Owners the caller cannot reach are then dropped. A single
        /// fully accessible owner is paged by that owner's cache directly. Otherwise each owner's
        /// variables are filtered per variable, merged in owner order and paged. Owner keys are
        /// appended to the result.
        /// </summary>
        List<Variable> GetCopyOfVariablesPrivate( AccessType accessType,
                                                 Credentials credentials,
                                                 string adminVarId,
                                                 List<KeyValuePair[]> variableKeys,
                                                 int variableOffset,
                                                 int variableCount,
                                                 out int nextVariableOffset,
                                                 bool limitVarCount = true ) {

            // Delete requests turn this off so that one large page can return every match.
            if (limitVarCount) {
                variableCount = Math.Min(m_MaxVariableCount, variableCount);
            }

            m_CacheLock.EnterReadLock();
            try {
                // An admin variable id bypasses authentication and yields exactly that one
                // variable, deep-cloned, with no further page.
                if ( adminVarId != null) {  // admin is always authorized
                    List<Variable> adminResult = new List<Variable>( 1 );

                    CachedVariable cv = m_Variables.GetCached( new VariableId( adminVarId ) );
                    adminResult.Add( cv.Variable.DeepClone() );
                    nextVariableOffset = -1;
                    return adminResult;
                }
                // Uses the default throwException of true; a null result comes only from an
                // expired account.
                User user = AuthenticateUser_ReqReadLock( credentials );
                if (user == null) {
                    nextVariableOffset = -1;
                    return new List<Variable>();
                }
                UserPermissions userPermissions;
                m_UserPermissionCache.TryGetValue( user.Id, out userPermissions );

                SortedDictionary<Guid, List<KeyValuePair[]>> keysByOwner = SeparateVariablesByOwner_ReqReadLock(variableKeys);

                // Present only when some key set names no data owner.
                if( keysByOwner.ContainsKey( Guid.Empty ) ) {
                    ExpandAllDataUsers( keysByOwner );
                }
                var stampUtc = DateTime.UtcNow;
                RemoveOwnersWithoutAnyAccess(accessType, user, userPermissions, keysByOwner, stampUtc);

                if( keysByOwner.Count == 0 ) {  // authorization failed
                    nextVariableOffset = -1;
                    return new List<Variable>();
                }
                // Fast path: with one owner and full access to that owner's variables, the owner's
                // cache pages directly, and nothing is merged. Own data is fully accessible when
                // the user has no permission record, or when the record allows it. Someone else's
                // data needs an explicit grant.
                if( keysByOwner.Count == 1 ) {
                    User owner = m_Users.Get( keysByOwner.Keys.First() );
                    if( owner == null ) {
                        nextVariableOffset = -1;
                        return new List<Variable>();
                    }
                    bool ownerMatching = false;
                    if( user.Id == owner.Id ) {
                        ownerMatching = userPermissions == null || userPermissions.CanAccessAllVariables(accessType, owner.Id, stampUtc);
                    } else {
                        ownerMatching = userPermissions != null && userPermissions.CanAccessAllVariables( accessType, owner.Id, stampUtc );
                    }
                    VariableCache userCache;
                    if( ownerMatching && m_UserVariableCache.TryGetValue(owner.Id, out userCache ) ) {
                        List<KeyValuePair[]> keys = keysByOwner[ owner.Id ];
                        List<Variable> variables = userCache.GetVariables( m_Variables, keys, variableOffset, variableCount, out nextVariableOffset );
                        AppendVariableOwnerKeys( user, variables );
                        return variables;
                    }
                }
                // General path: all matches per owner first, narrowed per variable below, then
                // paged by OrderAndSelectResults.
                SortedDictionary<Guid, List<Variable>> variablesByOwner = GetVariablesByOwnerKeys_ReqReadLock( keysByOwner, false );
                // For an owner the caller cannot access fully, only variables that pass the
                // per-variable check remain. A new list is built instead of removing from the
                // existing one.
                if( userPermissions != null ) {
                    // for owners that cannot be accessed fully, keep only the accessible variables
                    foreach( Guid ownerId in variablesByOwner.Keys.ToArray() ) {
                        if( !userPermissions.CanAccessAllVariables(accessType, ownerId, stampUtc ) ) {
                            List<Variable> keys = variablesByOwner[ ownerId ];
                            List<Variable> clonedKeys = new List<Variable>( keys.Count );
                            foreach( Variable v in keys ) {
                                if( userPermissions.CanAccessVariable(accessType, v, stampUtc )) {
                                    clonedKeys.Add( v );
                                }
                            }
                            variablesByOwner[ownerId] = clonedKeys;
                        }
                    }
                } else {
                    // if there is no user permission record, the only owner is the user
                    foreach( Guid ownerId in variablesByOwner.Keys.ToArray() ) {
                        if( ownerId != user.Id ) {
                            variablesByOwner.Remove( ownerId );
                        }
                    }
                }
                // select results and add also variable owner keys
                List<Variable> result = OrderAndSelectResults( variablesByOwner, variableOffset, variableCount, out nextVariableOffset );
                AppendVariableOwnerKeys( user, result );
                return result;                
            } finally {
                m_CacheLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Builds one record with the variable's keys plus its inner id; null value sources give an
        /// empty record, and values that DataHelper cannot convert are skipped.
        /// </summary>
        MultipleValueRecord CreateMvr(Variable varToRead, IEnumerable<StoredValue> valuesFromDataStorage) {
            MultipleValueRecord mvr = new MultipleValueRecord(CreateKeysWithInnerId(varToRead));

            if (valuesFromDataStorage != null) {
                foreach (StoredValue value in valuesFromDataStorage) {
                    ValueItem temp = DataHelper.CreateValueItem(value);
                    if (temp != null)
                        mvr.Values.Add(temp);
                }
            }

            return mvr;
        }

        /// <summary>
        /// One record per variable in the table, converted the same way as the single-variable
        /// overload.
        /// </summary>
        List<MultipleValueRecord> CreateMvr( Dictionary<Variable, IList<StoredValue>> valuesFromDataStorage ) {
            List<MultipleValueRecord> result = new List<MultipleValueRecord>( );
            if( valuesFromDataStorage != null ) {
                foreach( var kvp in valuesFromDataStorage ) {
                    MultipleValueRecord mvr = new MultipleValueRecord( CreateKeysWithInnerId( kvp.Key ) );
                    result.Add( mvr );
                    foreach( var val in kvp.Value ) {
                        ValueItem vi = DataHelper.CreateValueItem( val );
                        if( vi != null )
                            mvr.Values.Add( vi );
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a copy of the keys with an extra "_innerId_" key holding the variable id; the
        /// variable's own array is left unchanged. Keys must not be null.
        /// </summary>
        private static KeyValuePair[] CreateKeysWithInnerId(Variable varToRead) {
            int len = varToRead.Keys.Length;
            KeyValuePair[] keys = new KeyValuePair[len+1];
            Array.Copy( varToRead.Keys, keys, len );
            keys[ len ] = new KeyValuePair(false, "_innerId_", varToRead.Id.Value);
            return keys;
        }

        /// <summary>
        /// Describes each variable by its keys plus the "_innerId_" key.
        /// </summary>
        static List<VariableDescription> CreateVariableDescriptionList( List<Variable> variables ) {
            List<VariableDescription> result = new List<VariableDescription>( variables.Count );
            foreach( Variable v in variables ) {
                result.Add( new VariableDescription( CreateKeysWithInnerId( v ) ) );
            }
            return result;
        }
        #endregion supporting functions for GetData, AggregateData

        #region GetAllVariables, GetVariables
        /// <summary>
        /// A single empty key set has no data-owner key, so it is filed under Guid.Empty and spread
        /// to every user before access filtering.
        /// </summary>
        internal List<VariableDescription> GetAllVariables(AccessType accessType, Credentials credentials, int offset, int count, out bool moreDataAvailable) {
            List<KeyValuePair[]> variableKeys = new List<KeyValuePair[]>(1);
            variableKeys.Add(new KeyValuePair[0]);
            int nextVariableOffset;
            List<Variable> variables = GetCopyOfVariablesPrivate( accessType, credentials, null, variableKeys, offset, count, out nextVariableOffset );
            // Reports only whether another page exists, not where it starts.
            moreDataAvailable = (nextVariableOffset == -1) ? false : true;
            return CreateVariableDescriptionList( variables );
        }

        internal List<VariableDescription> GetVariables(AccessType accessType, Credentials credentials, List<KeyValuePair[]> variableKeys, int offset, int count, out int nextOffset) {
            return CreateVariableDescriptionList( GetCopyOfVariablesPrivate( accessType, credentials, null, variableKeys, offset, count, out nextOffset ) );
        }
        #endregion GetAllVariables, GetVariables


        #region GetVariableStats
        /// <summary>
        /// Asks the backend, in one work item, for statistics of every variable on the page, each
        /// seeded with the variable's keys and keyed by its "main" time-line id. No variables, or a
        /// failed authorization, gives code 300 with an empty list.
        /// </summary>
        internal async Task<GetVariableStatsAsyncResult> GetVariableStatsAsync(AccessType accessType,
                                                                      Credentials credentials,
                                                                      List<KeyValuePair[]> variableKeys,
                                                                      int offset,
                                                                      int count
                                                                      ) {

            GetVariableStatsAsyncResult getVariableStatsResult = new GetVariableStatsAsyncResult();

            List<Variable> variables = GetCopyOfVariablesPrivate(accessType, credentials, null, variableKeys, offset, count, out getVariableStatsResult.NextOffset);

            if (variables.Count > 0)
            { 
                List<VariableStatistics> result = null;
                List<Tuple<string, VariableStatistics>> varInfo = new List<Tuple<string, VariableStatistics>>(variables.Count);
                foreach (var v in variables) {
                    varInfo.Add(new Tuple<string, VariableStatistics>(v.GetIdAsString("main"), new VariableStatistics(v.Keys)));
                }
                DateTime tempTime = DateTime.UtcNow;
                var timeOut = tempTime.Add(m_GetFunctionsTimeout);
                var parameters = new GetVariableStatsParameters(varInfo, timeOut);
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>(TaskCreationOptions.None);
                var callbackParams = new CallbackParams(timeOut);
                DataStorageCallbackSynchronization getResult = new DataStorageCallbackSynchronization(delegate (object state, object res, object parm1, Exception err) {
                    if (err == null)
                    {
                        try
                        {
                            result = ((IEnumerable<VariableStatistics>)res).ToList();
                            tcs.SetResult(true);
                        }
                        catch(Exception e)
                        {
                            err = e;
                        }
                    }
                    if( err != null ) {
                        tcs.SetException(err);
                    }
                }, null, timeOut);
                WorkItem workItem = new WorkItem(callbackParams, parameters);
                
                m_WorkDistributionUnit.AddWorkItem(workItem, true, getResult);
                m_DataStorageEngines.SignalNewWorkItem(true);
                await tcs.Task;

                if (getVariableStatsResult.ReturnCode == null)
                {
                    getVariableStatsResult.ReturnCode = "0;OK;";
                    getVariableStatsResult.Data = result;
                }
                return getVariableStatsResult;
                
            }
            getVariableStatsResult.ReturnCode = "300;Bad parameter;";
            getVariableStatsResult.Data = new List<VariableStatistics>();
            return getVariableStatsResult;
        }
        #endregion GetVariableStats
        #endregion supporting functions/structures for GetData(Async) and GetTransformedData(Async))

        #region public settings endpoint functions: GetReadableUsers, CheckCredentials
        /// <summary>
        /// Authenticates without throwing, so wrong credentials and expired accounts both give
        /// false.
        /// </summary>
        internal bool CheckCredentials( Credentials credentials ) {
            m_CacheLock.EnterReadLock();
            try {
                var user = AuthenticateUser_ReqReadLock( credentials, false );
                return user != null;
            } finally {
                m_CacheLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns null for failed authentication and for users without a permission record;
        /// otherwise the permission cache gives the list of readable users.
        /// </summary>
        internal string[] GetReadableUsers( Credentials credentials ) {
            m_CacheLock.EnterReadLock();
            try {
                User user = AuthenticateUser_ReqReadLock( credentials, false );
                if( user != null ) {
                    UserPermissions userPerms;
                    if( m_UserPermissionCache.TryGetValue( user.Id, out userPerms ) ) {
                        return userPerms.GetReadableUsers();
                    }
                }
                return null;
            } finally {
                m_CacheLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Checks name and password in the user collection, then treats the account as expired when
        /// the user's permission set says it is not valid now. An expired account is traced and
        /// gives null even with the throwing option; only the collection's own check can throw. A
        /// user without a permission record never expires here.
        /// </summary>
        private User AuthenticateUser_ReqReadLock( Credentials credentials, bool throwException = true ) {
            User user = m_Users.AuthenticateUser( credentials.Name, credentials.Password, throwException );
            if( user != null ) {
                UserPermissions userPerms = null;
                if( m_UserPermissionCache.TryGetValue( user.Id, out userPerms ) && !userPerms.IsUserValid( DateTime.UtcNow ) ) {
                    RalrovoDbTraceSource.Engine.TraceEvent( TraceEventType.Warning, 0, "User account '{0}' expired at {1}", user.Name, userPerms.UtcExpiration );
                    return null; // invalid UTC expiration
                }
            }
            return user;
        }
        #endregion public settings endpoint functions
    }
}
