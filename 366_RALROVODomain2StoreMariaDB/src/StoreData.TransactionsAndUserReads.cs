/*
 * Manages named database transactions for the store and reads user, authentication and
 * authentication-history records through cached table models. StartTransaction gets a connection
 * and transaction from PrepareConn and records them in m_transactionDirectory under the
 * transaction name, together with a read-only flag. CommitTransaction and RollbackTransaction look
 * up that entry, commit or roll back, then close, dispose and remove it. OpenTransaction and
 * GetConnTransaction work on an entry that is already registered, and a reader/writer lock guards
 * the shared directory. The read methods pass the transaction name to each table's
 * GetData_TryGetTransaction, require every collected predicate to match, and map the rows to API
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using MySql.Data;
using MySql.Data.MySqlClient;
using Microsoft.Extensions.Logging;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Audit;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// A name that is already registered throws a DomainException before any connection is
        /// prepared. The isReadOnlyTransaction flag is stored as the entry's third item. Commit and
        /// rollback skip the database call for read-only entries and only close and dispose them.
        /// </summary>
        public void StartTransaction(string transactionName, bool isReadOnlyTransaction = false)
        {
            if (ContainsTransaction(transactionName))
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, string.Format("DB transaction '{0}' already exists", transactionName));
            }

            // PrepareConn returns the pair in connection-then-transaction order. The directory
            // entry below stores them the other way round.
            Tuple<MySqlConnection, MySqlTransaction> _cttuple = PrepareConn(transactionName);
            MySqlConnection _conn = _cttuple.Item1;
            MySqlTransaction _transaction = _cttuple.Item2;
            
            {
                m_transactionDirectoryLock.EnterWriteLock();
                try
                {
                    // Each directory entry is (transaction, connection, read-only flag). Every
                    // other method in this file reads Item1 as the transaction, Item2 as the
                    // connection and Item3 as the flag.
                    m_transactionDirectory.Add(transactionName, new Tuple<MySqlTransaction, MySqlConnection, bool>(_transaction, _conn, isReadOnlyTransaction));
                }
                finally
                {
                    m_transactionDirectoryLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// An unknown name throws. Otherwise the whole commit, close, dispose and remove sequence
        /// runs under the write lock, so no reader sees a half-torn-down entry. Unlike rollback,
        /// this method does not unregister the transaction from the table models.
        /// </summary>
        public void CommitTransaction(string transactionName)
        {
            if (!ContainsTransaction(transactionName))
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, string.Format("DB transaction '{0}' not found", transactionName));
            }

            m_transactionDirectoryLock.EnterWriteLock();
            try
            {
                MySqlTransaction _transaction = m_transactionDirectory[transactionName].Item1;

                // The commit runs only when the connection is open, the entry is not read-only and
                // a transaction object exists. A closed connection skips both the commit and Close
                // but still falls through to disposal and removal.
                if (m_transactionDirectory[transactionName].Item2.State == ConnectionState.Open)
                {
                    if (!m_transactionDirectory[transactionName].Item3 && _transaction != null)
                    {
                        using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "CommitTransaction"))
                        {
                            _transaction.Commit();
                        }
                    }

                    m_transactionDirectory[transactionName].Item2.Close();
                }

                if (_transaction != null)
                    _transaction.Dispose();

                // The connection is disposed whether or not it was open. Removing the entry
                // afterwards lets StartTransaction reuse the same name.
                m_transactionDirectory[transactionName].Item2.Dispose();
                m_transactionDirectory.Remove(transactionName);
            }
            finally
            {
                m_transactionDirectoryLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The public overload has no audit context and always unregisters the transaction from
        /// every registered table model.
        /// </summary>
        public void RollbackTransaction(string transactionName)
        {
            RollbackTransaction(transactionName, null, true);
        }

        /// <summary>
        /// Same teardown as CommitTransaction, except that it rolls back instead of committing.
        /// When unregisterTransactionFromTableModels is true, it first calls UnregisterTransaction
        /// on each registered table, still under the write lock.
        /// </summary>
        internal void RollbackTransaction(string transactionName, AuditMessageCtx auditMessageCtx, bool unregisterTransactionFromTableModels = true)
        {
            if (!ContainsTransaction(transactionName))
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, string.Format("DB transaction '{0}' not found", transactionName));
            }

            m_transactionDirectoryLock.EnterWriteLock();
            try
            {
                // The table models are told to drop the transaction before the database rollback
                // and connection disposal happen.
                if (unregisterTransactionFromTableModels)
                    foreach (IDbTableBase _t in m_RegisteredTables)
                    {
                        _t.UnregisterTransaction(transactionName, auditMessageCtx, null);
                    }

                MySqlTransaction _transaction = m_transactionDirectory[transactionName].Item1;

                // The rollback is issued only for an open, non-read-only entry with a transaction
                // object. Closed or read-only entries are just disposed and removed.
                if (m_transactionDirectory[transactionName].Item2.State == ConnectionState.Open)
                {
                    if (!m_transactionDirectory[transactionName].Item3 && _transaction != null)
                    {
                        using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "RollbackTransaction", auditMessageCtx))
                        {
                            _transaction.Rollback();
                        }
                    }

                    m_transactionDirectory[transactionName].Item2.Close();
                }

                if (_transaction != null)
                    _transaction.Dispose();

                m_transactionDirectory[transactionName].Item2.Dispose();
                m_transactionDirectory.Remove(transactionName);

            }
            finally
            {
                m_transactionDirectoryLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Begins a new database transaction on the connection of an existing entry. The entry must
        /// exist and its connection must be open, or a DomainException is thrown.
        /// </summary>
        internal void OpenTransaction(string transactionName)
        {
            if (!ContainsTransaction(transactionName))
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, string.Format("DB transaction '{0}' not found", transactionName));
            }
            m_transactionDirectoryLock.EnterWriteLock();
            try
            {
                var _t = m_transactionDirectory[transactionName];

                if (_t.Item2.State != ConnectionState.Open)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, string.Format("DB transaction '{0}' is not opened, open transaction failed", transactionName));
                }

                // Read-only entries are left unchanged. For other entries the stored tuple is
                // replaced with the new transaction, keeping the same connection and flag.
                if (!_t.Item3)
                {
                    using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "OpenTransaction"))
                    {
                        MySqlTransaction _transaction = _t.Item2.BeginTransaction();
                        m_transactionDirectory[transactionName] = new Tuple<MySqlTransaction, MySqlConnection, bool>(_transaction, _t.Item2, _t.Item3);
                    }
                }
            }
            finally
            {
                m_transactionDirectoryLock.ExitWriteLock();
            }

        }

        /// <summary>
        /// Returns the entry's connection and transaction, swapped back into PrepareConn's
        /// connection-then-transaction order. The transaction item can be null, which Commit and
        /// Rollback also allow for.
        /// </summary>
        internal Tuple<MySqlConnection, MySqlTransaction> GetConnTransaction(string transactionName)
        {
            if (!ContainsTransaction(transactionName))
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, string.Format("DB transaction '{0}' not found", transactionName));
            }

            m_transactionDirectoryLock.EnterReadLock();
            try
            {
                Tuple<MySqlTransaction, MySqlConnection, bool> _t = m_transactionDirectory[transactionName];

                return new Tuple<MySqlConnection, MySqlTransaction>(_t.Item2, _t.Item1);
            }
            finally
            {
                m_transactionDirectoryLock.ExitReadLock();
            }
        }

        /// <summary>
        /// A null or empty name returns false before the lookup. Dictionary.ContainsKey throws
        /// ArgumentNullException on a null key, so this check keeps a null name from reaching it.
        /// </summary>
        public bool IsTransactionSet(string transactionName)
        {
            if (string.IsNullOrEmpty(transactionName))
            {
                return false;
            }
            if (!ContainsTransaction(transactionName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes only the read lock, so many lookups can run at once while writers are kept out.
        /// The public and internal methods call it before taking their own lock.
        /// </summary>
        bool ContainsTransaction(string transactionName)
        {
            m_transactionDirectoryLock.EnterReadLock();
            try
            {
                return m_transactionDirectory.ContainsKey(transactionName);
            }
            finally
            {
                m_transactionDirectoryLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Anything not registered counts as read-only. For example, both "" and an unknown name
        /// return true, and only a registered entry returns its stored flag.
        /// </summary>
        public bool IsReadOnlyTransaction(string transactionName)
        {
            if (string.IsNullOrEmpty(transactionName))
            {
                return true;
            }

            m_transactionDirectoryLock.EnterReadLock();
            try
            {
                if (m_transactionDirectory.ContainsKey(transactionName))
                    return m_transactionDirectory[transactionName].Item3;
                else
                    return true;
            }
            finally
            {
                m_transactionDirectoryLock.ExitReadLock();
            }

        }

        //#################################################
        //Data
        //#################################################
        public async Task<List<UserInfoBase>> GetUserInfoBaseAsync(
        Guid? domainGuid,
        Guid? userGuid,
        Dictionary<string, string> filter,
        Dictionary<string, string> orderBy,
        uint? pageFrom,
        uint? pageTo,
        bool includingDomainInfoDetail,
        bool includingUserInfoBaseData,
        bool includingUserInfoDetail,
        bool includingPermissions,
        string transactionName,
        AuditMessageCtx auditMessageCtx)
        {
            // Collects row predicates and an optional ordering, then fetches matching rows from
            // the VUser table in one call. Each row is mapped to a UserInfoBase, and the flags
            // decide whether optional parts are added: base data, detail, domain detail and
            // permission diffs.
            List<UserInfoBase> ret = new List<UserInfoBase>();

            // The statistics operator wraps the whole call, including every awaited table read,
            // and ends when the using block is left.
            using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetUserInfoBase", auditMessageCtx))
            { //-->> StoreStatistics
                // This timing start is paired with the Stop in the finally block, so the
                // measurement is closed on success and on failure.
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetUserInfoBase");
                {
                    try
                    {
                        List<Predicate<TableData_VUser>> filterPredicate = new List<Predicate<TableData_VUser>>();
                        Func<IEnumerable<TableData_VUser>, IEnumerable<TableData_VUser>> orderByFunc = null;

                        if (domainGuid != null)
                        {
                            filterPredicate.Add(f => f.Domain == domainGuid);
                        }

                        // When userGuid is given, the filter and orderBy dictionaries are ignored
                        // completely, and only the domain and user predicates apply.
                        if (userGuid != null)
                        {
                            filterPredicate.Add(f => f.Guid == userGuid);
                        }
                        else
                        {
                            if (filter != null &&
                                filter.Count > 0)
                            {
                                filterPredicate.Add(DbTableBaseHelper.CreatePredicateFromFilter<TableData_VUser>(
                                    filter,
                                    DbTableBaseHelper.FieldOfFilterKey<TableData_VUser>, // "UserInfoBaseData.Login" → Login
                                    m_Logger
                                    ));
                            }

                            if (orderBy != null &&
                                orderBy.Count > 0)
                            {
                                // The orderBy keys are used as column names unchanged, through the
                                // identity mapping. Filter keys, by contrast, go through
                                // FieldOfFilterKey.
                                orderByFunc = DbTableBaseHelper.CreateOrderBy<TableData_VUser>(
                                    orderBy,
                                    (col) => { return col; },
                                    m_Logger
                                    );
                            }
                        }

                        // A row is kept only if every collected predicate accepts it, and an empty
                        // list keeps every row. For example, with both domainGuid and userGuid
                        // set, a row must match both. orderByFunc and the page bounds are passed
                        // on to the table read.
                        List<TableData_VUser> _getList = await m_Table_VUser.GetData_TryGetTransaction(transactionName, auditMessageCtx, (rData) =>
                        {
                            foreach (var _p in filterPredicate)
                            {
                                if (!_p(rData))
                                    return false;
                            }

                            return true;
                        }, orderByFunc, pageFrom, pageTo);


                        foreach (TableData_VUser _rUser in _getList)
                        {

                            // DomainInfoRole is always filled from the row's role and domain.
                            // UserInfoBaseData and UserInfoDetail stay unset unless their flags
                            // are true.
                            UserInfoBase _newItem = new UserInfoBase()
                            {
                                Guid = _rUser.Guid
                            };
                            _newItem.DomainInfoRole = new DomainInfoRole()
                            {
                                Role = _rUser.Role,
                                Guid = _rUser.Domain
                            };

                            if (includingUserInfoBaseData)
                            {
                                _newItem.UserInfoBaseData = new UserInfoBaseData()
                                {
                                    Guid = _rUser.Guid,
                                    Login = _rUser.Login,
                                    FullyQualifiedName = _rUser.FullyQualifiedName,
                                    Name = _rUser.Name,
                                    Surname = _rUser.Surname,
                                    ValidTo = _rUser.ValidTo,
                                    Creator = _rUser.Creator,
                                    State = _rUser.State,
                                    MaxTmpUsers = _rUser.MaxTmpUsers,
                                    CreatedTmpUsers = _rUser.CreatedTmpUsers,
                                    IsTemporary = _rUser.IsTemporary,
                                    Description = _rUser.Description,
                                    DeleteAfter = _rUser.DeleteAfter,
                                    IsLoginUnique = _rUser.IsLoginUnique
                                };
                            }

                            if (includingUserInfoDetail)
                            {
                                _newItem.UserInfoDetail = new UserInfoDetail()
                                {
                                    Guid = _rUser.Guid,
                                    Mail = _rUser.Mail,
                                    Phone = _rUser.Phone,
                                    ValidFrom = _rUser.ValidFrom,
                                    Created = _rUser.Created,
                                    LastUpdater = _rUser.LastUpdater,
                                    LastUpdate = _rUser.LastUpdate
                                };
                            }

                            // The owner context set here is used later as the key for the
                            // domain-detail lookup and the permission-diff filter.
                            _newItem.OwnerContext_Domain = _rUser.Domain;
                            _newItem.OwnerContext_User = _rUser.Guid;

                            ret.Add(_newItem);
                        }

                        // Runs one GetDomainInfoDetailAsync call per user, with the user's owner
                        // domain, and takes the first result. An empty result makes indexing
                        // element 0 throw ArgumentOutOfRangeException.
                        if (includingDomainInfoDetail)
                        {
                            foreach (UserInfoBase _user in ret)
                            {
                                DomainInfoRole _role = _user.DomainInfoRole;
                                List<DomainInfoDetail> _domainInfoData = await GetDomainInfoDetailAsync(_user.OwnerContext_Domain, null, null, null, null, transactionName, auditMessageCtx);
                                _role.DomainInfo = _domainInfoData[0];
                            }
                        }


                        if (includingPermissions)
                        {
                            foreach (var resultUser in ret)
                            {
                                // Each user gets a fresh list even when no diff rows exist. With
                                // includingPermissions, callers therefore see an empty list rather
                                // than an unset value.
                                resultUser.PermissionInfo_Diff = new List<PermissionInfo>();

                                // Reads every permission-diff row whose User matches this user's
                                // owner context, with no ordering or paging.
                                List<TableData_TUserPermissionsDiff> _rDbGroupPermDiff = await m_Table_TUserPermissionsDiff.GetData_TryGetTransaction(transactionName, auditMessageCtx, (rData) =>
                                {
                                    if (rData.User != resultUser.OwnerContext_User)
                                        return false;

                                    return true;
                                }, null, null, null);

                                // cache of names
                                Dictionary<Guid, string> domainNames = new Dictionary<Guid, string>();

                                foreach (var rDbGroupPermDiff in _rDbGroupPermDiff)
                                {
                                    string _domainName = string.Empty;

                                    // Domain names are cached only within the current user's rows,
                                    // because the dictionary is created inside the per-user loop.
                                    // For example, three diff rows spread over two domains cost
                                    // two TDomain reads.
                                    if (!domainNames.ContainsKey(rDbGroupPermDiff.Domain))
                                    {
                                        var _rDomain = await m_Table_TDomain.GetData_TryGetTransaction(transactionName, auditMessageCtx, (rData) =>
                                        {
                                            if (rData.Guid != rDbGroupPermDiff.Domain)
                                                return false;
                                            return true;
                                        }, null, null, null);

                                        // Exactly one domain row is accepted. Zero or several
                                        // matching rows throw a DomainException.
                                        if (_rDomain.Count == 1)
                                            domainNames.Add(rDbGroupPermDiff.Domain, _rDomain[0].DomainName);
                                        else
                                        {
                                            throw new DomainException(DomainExceptionType.STORE_ERROR, $"GetUserInfoBaseAsync (includingPermissions): Inconsistency ERROR, domain not found for Id = {resultUser.OwnerContext_Domain.ToString()}");
                                        }
                                    }

                                    _domainName = domainNames[rDbGroupPermDiff.Domain];

                                    // Each diff row becomes a PermissionInfo flagged DIFF.
                                    // SourceId and the owner context both come from the user the
                                    // row belongs to.
                                    PermissionInfo _pi = new PermissionInfo()
                                    {
                                        Guid = rDbGroupPermDiff.Permission,
                                        Domain = rDbGroupPermDiff.Domain,
                                        DomainName = _domainName,
                                        Flag = PermissionInfo.PermissionInfoKeys_Flag.DIFF,
                                        State = rDbGroupPermDiff.State,
                                        SourceId = resultUser.Guid,
                                        OwnerContext_Domain = resultUser.OwnerContext_Domain,
                                        OwnerContext_User = resultUser.OwnerContext_User
                                    };

                                    resultUser.PermissionInfo_Diff.Add(_pi);
                                }
                            }
                        }

                        return ret;
                    }
                    catch (DomainException ex)
                    {
                        throw ex;
                    }
                    catch (MySqlException ex)
                    {
                        // Database errors are wrapped as STORE_ERROR DomainExceptions, and
                        // DomainExceptions are rethrown. Other exception types are not caught here
                        // and pass through unchanged.
                        throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetUserInfoBase");
                    }
                }
            } //<<-- StoreStatistics
        }

        /// <summary>
        /// The user, the type and the domain filters are each optional and combine as AND. A user
        /// that is passed in must carry a Guid, otherwise a DomainException is thrown before any
        /// statistics or timing start.
        /// </summary>
        public async Task<List<AuthInfo>> GetUserAuthInfoAsync(UserInfoBase user, AuthInfo.AuthInfoKeys_Type? type, Guid? domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<AuthInfo> ret = new List<AuthInfo>();

            if (user != null)
            {
                if (!user.Guid.HasValue)
                    throw new DomainException(DomainExceptionType.STORE_ERROR, "UserInfoBase.Guid can't be null");
            }

            using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetUserAuthInfo", auditMessageCtx))
            { //-->> StoreStatistics
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetUserAuthInfo");
                {
                    try
                    {
                        List<Predicate<TableData_TUserAuth>> filter = new List<Predicate<TableData_TUserAuth>>();

                        if (user != null)
                        {
                            // The lambda captures user, and user.Guid is known to have a value
                            // here because of the earlier check.
                            filter.Add(f => f.User == user.Guid.Value);
                        }

                        if (type != null)
                            filter.Add(f => f.Type == type.Value);

                        // The domain filter is applied indirectly: the TUser table is read for
                        // users of that domain, and an auth row passes only if its User is among
                        // their Guids. For example, a domain with users A and B keeps auth rows of
                        // A or B, while a domain with no users keeps none.
                        if (domainGuid.HasValue)
                        {
                            // filter user by domain
                            var _users = await m_Table_TUser.GetData_TryGetTransaction(transactionName, auditMessageCtx, (rData) =>
                            {
                                if (rData.Domain != domainGuid)
                                    return false;
                                return true;

                            }, null, null, null);


                            var filterUsersByDomain = _users.Select(f => f.Guid).ToList();

                            filter.Add(f => filterUsersByDomain.Contains(f.User));
                        }

                        // All predicates must accept a TUserAuth row for it to be returned. No
                        // ordering or paging is applied.
                        List<TableData_TUserAuth> _data = await m_Table_TUserAuth.GetData_TryGetTransaction(transactionName, auditMessageCtx, (rData) =>
                        {
                            foreach (var _p in filter)
                            {
                                if (!_p(rData))
                                    return false;
                            }
                            return true;
                        }, null, null, null);

                        foreach (TableData_TUserAuth _p in _data)
                        {
                            AuthInfo _newItem = new AuthInfo()
                            {
                                AuthData1 = _p.AuthData1,
                                AuthData2 = _p.AuthData2,
                                AuthData3 = _p.AuthData3,
                                AuthData4 = _p.AuthData4,
                                ChangeAfter1stLogin = _p.ChangeAfter1stLogin,
                                ChangeDataDisabled = _p.ChangeDataDisabled,
                                Guid = _p.Guid,
                                LastLogin = _p.LastLogin,
                                Type = _p.Type,
                                ValidFrom = _p.ValidFrom,
                                ValidTo = _p.ValidTo,
                            };

                            // With a user given, the owner context comes from that user object.
                            // Without one, only OwnerContext_User is set, and it comes from the
                            // row.
                            if (user != null)
                            {
                                _newItem.OwnerContext_User = user.Guid.Value;
                                _newItem.OwnerContext_Domain = user.OwnerContext_Domain;
                            }
                            else
                                _newItem.OwnerContext_User = _p.User;

                            // If the owner domain is still Guid.Empty and a domain filter was
                            // given, the filter's domain is used as the owner domain.
                            if (domainGuid.HasValue
                                      && _newItem.OwnerContext_Domain == Guid.Empty)
                            {
                                _newItem.OwnerContext_Domain = domainGuid.Value;
                            }

                            // ExpireIn
                            if (_newItem.ValidTo.HasValue)
                                _newItem.ExpireIn = _newItem.ValidTo.Value - DateTime.UtcNow;

                            // ExpireIn is set only when ValidTo has a value, as ValidTo minus the
                            // current UTC time. It is negative for entries already past ValidTo:
                            // ValidTo one hour ago gives about minus one hour.
                            ret.Add(_newItem);
                        }

                        return ret;

                    }
                    catch (DomainException ex)
                    {
                        throw ex;
                    }
                    catch (MySqlException ex)
                    {
                        // As in the other readers, MySqlException becomes a STORE_ERROR
                        // DomainException, and the finally block stops the timing started above.
                        throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetUserAuthInfo");
                    }
                }
            } //<<-- StoreStatistics
        }

        /// <summary>
        /// Returns every history row of one user from the TUserAuthHistory table, in the order the
        /// table read yields them. The owner context comes from the user object. Unlike
        /// GetUserAuthInfoAsync, LastLogin, the change flags and ExpireIn are not filled.
        /// </summary>
        public async Task<List<AuthInfo>> GetUserAuthHistoryInfoAsync(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<AuthInfo> ret = new List<AuthInfo>();

            // The user parameter is required here. A user without a Guid throws a DomainException
            // before statistics or timing start.
            if (!user.Guid.HasValue)
                throw new DomainException(DomainExceptionType.STORE_ERROR, "UserInfoBase.Guid can't be null");

            using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetUserAuthHistoryInfo", auditMessageCtx))
            { //-->> StoreStatistics
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetUserAuthHistoryInfo");
                {
                    try
                    {

                        // GetData
                        List<TableData_TUserAuthHistory> _data = await m_Table_TUserAuthHistory.GetData_TryGetTransaction(transactionName, auditMessageCtx, (rData) =>
                        {
                            if (rData.User != user.Guid.Value)
                                return false;

                            return true;

                        }, null, null, null);

                        foreach (TableData_TUserAuthHistory _p in _data)
                        {
                            AuthInfo _newItem = new AuthInfo()
                            {
                                AuthData1 = _p.AuthData1,
                                AuthData2 = _p.AuthData2,
                                AuthData3 = _p.AuthData3,
                                AuthData4 = _p.AuthData4,
                                Guid = _p.Guid,
                                Type = _p.Type,
                                ValidFrom = _p.ValidFrom,
                                ValidTo = _p.ValidTo,
                                OwnerContext_User = user.Guid.Value,
                                OwnerContext_Domain = user.OwnerContext_Domain
                            };
                            ret.Add(_newItem);
                        }
                        return ret;

                    }
                    catch (DomainException ex)
                    {
                        throw ex;
                    }
                    catch (MySqlException ex)
                    {
                        // Database errors are wrapped as STORE_ERROR, while DomainExceptions and
                        // other exception types leave unchanged apart from the timing stop.
                        throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetUserAuthHistoryInfo");
                    }
                }
            } //<<-- StoreStatistics
        }
    }
}
