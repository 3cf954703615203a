/*
 * Writes users, user auth records, auth history copies, user–group links and user metadata into
 * MariaDB tables. InsertUserAsync and InsertUserMetadataInfoAsync start their own uniquely named
 * transaction when the caller has none; they commit it on success and roll it back on a
 * DomainException or MySqlException. The other three methods run on the caller's transaction when
 * one is set, and otherwise on a connection they open and close themselves. Every single-row
 * statement must affect exactly one row or a STORE_ERROR is thrown, and MySQL errors are wrapped
 * as STORE_ERROR. After writing, each method registers the change with the matching m_Table_*
 * cache; AssignUserToGroupAsync can instead add the new link to its cache directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Store.MariaDB.Extensions;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData
    {
        #region Public methods

        /// <summary>
        /// Inserts the user row, its domain-role row and, when given, the detail or permission
        /// update, all on one transaction. Returns the user's Guid.
        /// </summary>
        public async Task<Guid>  InsertUserAsync(UserInfoBase userInfoBase,
            String transactionName, AuditMessageCtx auditMessageCtx)
        {
            Boolean isTransactionSet = IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                // A new Guid makes the name unique to this call. The transaction is started before
                // any work and is committed or rolled back inside this method.
                transactionName = "InsertUserAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName);
            }
            // A missing Guid and Guid.Empty are both treated as "not set". The generated Guid is
            // written onto the caller's object, and it is the value this method returns.
            if (!userInfoBase.Guid.HasValue || userInfoBase.Guid == Guid.Empty)
                userInfoBase.Guid = Guid.NewGuid();
            using (new StoreStatisticsOperator_BothCallTogether(transactionName,
            "InsertUser", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertUser");
                try
                {
                    // Because this check is inside the try block, a failure still rolls back a
                    // transaction that this call started.
                    if (userInfoBase.UserInfoBaseData == null)
                        throw new DomainException(DomainExceptionType.STORE_ERROR,
                            "UserInfoBaseData can't be null");
                    // The user Guid is copied onto the data object so that the generated insert
                    // writes it to t_user.
                    userInfoBase.UserInfoBaseData.Guid = userInfoBase.Guid;
                    // The domain comes from DomainInfoRole.DomainInfo when that is present, and
                    // otherwise from OwnerContext_Domain. For example, with DomainInfo null and
                    // OwnerContext_Domain set, the owner domain is used; if both are missing,
                    // "Domain not found" is thrown.
                    Guid? domainGuid = userInfoBase.DomainInfoRole.DomainInfo == null ? userInfoBase.OwnerContext_Domain :
                        userInfoBase.DomainInfoRole.DomainInfo.Guid;
                    if (!domainGuid.HasValue)
                        throw new DomainException(DomainExceptionType.STORE_ERROR,
                            "Domain not found");
                    (String queryString, List<MySql.Data.MySqlClient.MySqlParameter> Parameters) = userInfoBase.UserInfoBaseData.
                        // The Guid is written too: the role row and the detail update below key
                        // on it (skipped, the row got an empty Guid and the update matched no row)
                        GetInsertBaseString("t_user", null,
                        null,
                        null,
                        new List<KeyValuePair<String, Object>>
                        {
                            new KeyValuePair<String, Object>("Domain", domainGuid.Value.ToByteArray())
                        });
                    (MySql.Data.MySqlClient.MySqlConnection conn, MySql.Data.MySqlClient.MySqlTransaction tran) = GetConn(transactionName);
                    using (MySql.Data.MySqlClient.MySqlCommand cmd =
                        new MySql.Data.MySqlClient.MySqlCommand(queryString, conn, tran))
                    {
                        // Parameters produced by GetInsertBaseString are attached as a whole, and
                        // they must match the placeholders in queryString.
                        cmd.Parameters.AddRange(Parameters.ToArray());
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR,
                                "Update operation didn't affect no one row");
                    }
                    // RegisterTransaction is used here rather than the "OrEnforceDataRefresh"
                    // variant, because a transaction always exists at this point.
                    m_Table_TUser.RegisterTransaction(transactionName, auditMessageCtx, true);
                    // The role row goes on the same connection and transaction as the user row, so
                    // a failure here also rolls back the user row when this call owns the
                    // transaction.
                    using (MySql.Data.MySqlClient.MySqlCommand cmd =
                        new MySql.Data.MySqlClient.MySqlCommand("insert into t_domain_user_role (Domain, User, Role) " +
                        "values (@Domain, @User, @Role)", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                        // The role is bound as an unsigned integer, the same way as in
                        // ChangeUserDomainRoleAsync.
                        cmd.Parameters.AddWithValue("@Role", (UInt32)userInfoBase.DomainInfoRole.Role.Value);
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR,
                                "Update operation didn't affect no one row");
                    }
                    m_Table_TDomainUserRole.RegisterTransaction(transactionName, auditMessageCtx, true);
                    // The follow-up update runs only when there is detail or permission data. It
                    // receives the same transactionName, so it joins this transaction.
                    if (userInfoBase.UserInfoDetail != null || userInfoBase.PermissionInfo_Diff != null)
                    {
                        List<UserInfoDetail.UserInfoDetailKeys> updateKeys = null;
                        if (userInfoBase.UserInfoDetail != null)
                        {
                            // The key list is taken from the detail object before its Guid is set.
                            // The next line then points the update at the new user.
                            updateKeys = userInfoBase.UserInfoDetail.GetKeysToUpdateByNullValueNoGuid<UserInfoDetail, UserInfoDetail.UserInfoDetailKeys>();
                            userInfoBase.UserInfoDetail.Guid = userInfoBase.Guid;
                        }
                        // updateKeys stays null when only PermissionInfo_Diff is supplied.
                        await UpdateUserInfoBaseAsync(userInfoBase, updateKeys, null, transactionName, auditMessageCtx);
                    }
                    // Only a transaction this method started is committed. A caller's transaction
                    // is left for the caller to commit.
                    if (!isTransactionSet)
                        CommitTransaction(transactionName);
                    return userInfoBase.Guid.Value;
                }
                catch (DomainException dex)
                {
                    // Rollback happens only for a transaction this call started. A caller's
                    // transaction is left for the caller to handle.
                    if (!isTransactionSet)
                        RollbackTransaction(transactionName, auditMessageCtx, true);
                    throw dex;
                }
                catch (MySql.Data.MySqlClient.MySqlException myex)
                {
                    if (!isTransactionSet)
                        RollbackTransaction(transactionName, auditMessageCtx, true);
                    throw new DomainException(DomainExceptionType.STORE_ERROR, myex);
                }
                finally
                {
                    // The timer is stopped on every path, including the return and each rethrow.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertUser");
                }
            }
        }

        /// <summary>
        /// Inserts one t_user_auth row for userGuid and returns the new auth record's Guid.
        /// </summary>
        public async Task<Guid> InsertUserAuthInfoAsync(Guid userGuid, AuthInfo authInfo,
            String transactionName, AuditMessageCtx auditMessageCtx)
        {
            // A fresh Guid is always assigned, replacing any Guid the caller set on authInfo. It
            // is also the value returned.
            authInfo.Guid = Guid.NewGuid();
            Boolean isTransactionSet = false;
            MySql.Data.MySqlClient.MySqlConnection conn = null;
            MySql.Data.MySqlClient.MySqlTransaction tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName,
            "InsertUserAuthInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertUserAuthInfo");
                // The insert is built from the listed AuthInfo keys plus the column names
                // AuthData1 to AuthData4, with User added as an extra column taken from userGuid.
                try
                {
                    (String queryString, List<MySql.Data.MySqlClient.MySqlParameter> Parameters) = authInfo.GetInsertBaseString("t_user_auth", new List<AuthInfo.AuthInfoKeys>
                        {
                            AuthInfo.AuthInfoKeys.Guid,
                            AuthInfo.AuthInfoKeys.Type,
                            AuthInfo.AuthInfoKeys.ValidTo,
                            AuthInfo.AuthInfoKeys.ValidFrom,
                            AuthInfo.AuthInfoKeys.AuthData
                        }, null, new List<String> { "AuthData1", "AuthData2", "AuthData3", "AuthData4" },
                        new List<KeyValuePair<String, Object>>
                        {
                            new KeyValuePair<String, Object>("User", userGuid.ToByteArray())
                        });
                    // The query is built before this flag is read. If building it fails, conn is
                    // still null and the finally block closes nothing.
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, tran) = GetConn(transactionName);
                    using (MySql.Data.MySqlClient.MySqlCommand cmd =
                        new MySql.Data.MySqlClient.MySqlCommand(queryString, conn, tran))
                    {
                        cmd.Parameters.AddRange(Parameters.ToArray());
                        // Exactly one row must be inserted, or a STORE_ERROR is thrown.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR,
                                "Update operation didn't affect no one row");
                    }
                    // The t_user_auth cache is notified only after the insert succeeded.
                    m_Table_TUserAuth.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);
                    // Returning inside the try block still runs the finally block, which closes a
                    // connection this call opened.
                    return authInfo.Guid.Value;
                }
                catch (DomainException dex)
                {
                    throw dex;
                }
                catch (MySql.Data.MySqlClient.MySqlException myex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, myex);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertUserAuthInfo");
                }
            }
        }

        /// <summary>
        /// Copies one existing t_user_auth row, found by authInfo.Guid, into t_user_auth_history. A
        /// single INSERT ... SELECT does this, so the row's data never passes through this process.
        /// </summary>
        public async Task CopyUserAuthInfoToHistoryAsync(Guid userGuid, AuthInfo authInfo,
            String transactionName, AuditMessageCtx auditMessageCtx)
        {
            Boolean isTransactionSet = false;
            MySql.Data.MySqlClient.MySqlConnection conn = null;
            MySql.Data.MySqlClient.MySqlTransaction tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName,
            "CopyUserAuthInfoToHistory", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.CopyUserAuthInfoToHistory");
                try
                {
                    // The source row is selected only by this Guid, so it must be present.
                    if (!authInfo.Guid.HasValue)
                        throw new DomainException(DomainExceptionType.STORE_ERROR,
                            "AuthInfo.Guid can't be null");
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, tran) = GetConn(transactionName);
                    System.Text.StringBuilder queryStringBuilder = new System.Text.StringBuilder();
                    // The insert column list and the select list below must stay in the same
                    // order, because the values are matched by position.
                    queryStringBuilder.Append("insert into t_user_auth_history(Guid, User, Type, ValidTo, ValidFrom, AuthData1, AuthData2, AuthData3, AuthData4) ");
                    queryStringBuilder.Append("select @NewGuid, User, Type, ValidTo, ValidFrom, AuthData1, AuthData2, AuthData3, AuthData4 from t_user_auth ");
                    queryStringBuilder.Append("where Guid = @Guid");
                    System.Collections.Generic.List<MySql.Data.MySqlClient.MySqlParameter> parameters =
                        new System.Collections.Generic.List<MySql.Data.MySqlClient.MySqlParameter>();
                    // The history row gets its own new Guid rather than the source row's Guid.
                    parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@NewGuid", Guid.NewGuid().ToByteArray()));
                    parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@Guid", authInfo.Guid.Value.ToByteArray()));
                    using (MySql.Data.MySqlClient.MySqlCommand cmd =
                        new MySql.Data.MySqlClient.MySqlCommand(queryStringBuilder.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(parameters.ToArray());
                        // No t_user_auth row with that Guid means zero rows are inserted, which
                        // raises a STORE_ERROR.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR,
                                "Update operation didn't affect no one row");
                    }
                    // Only the history table's cache is notified; t_user_auth itself is not
                    // changed.
                    m_Table_TUserAuthHistory.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);
                }
                catch (DomainException dex)
                {
                    throw dex;
                }
                catch (MySql.Data.MySqlClient.MySqlException myex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, myex);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.CopyUserAuthInfoToHistory");
                }
            }
        }

        /// <summary>
        /// Links a user to a group in t_user_group and, when possible, adds the same link directly
        /// to the user–group table cache.
        /// </summary>
        public async Task AssignUserToGroupAsync(Guid userGuid, Guid groupGuid,
            String transactionName, AuditMessageCtx auditMessageCtx)
        {
            Boolean isTransactionSet = false;
            MySql.Data.MySqlClient.MySqlConnection conn = null;
            MySql.Data.MySqlClient.MySqlTransaction tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName,
            "AssignUserToGroup", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.AssignUserToGroup");
                try
                {
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, tran) = GetConn(transactionName);
                    // One timestamp is used for both the database row and the cache entry, so the
                    // two agree on RelationCreated.
                    DateTime now = DateTime.UtcNow;
                    // Group is a reserved word in SQL, so that column name is quoted with
                    // backticks.
                    using (MySql.Data.MySqlClient.MySqlCommand cmd =
                        new MySql.Data.MySqlClient.MySqlCommand("insert into t_user_group (User, `Group`, RelationCreated) values (@User, @Group, @Date)", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());
                        cmd.Parameters.AddWithValue("@Group", groupGuid.ToByteArray());
                        cmd.Parameters.AddWithValue("@Date", now);
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR,
                                "Update operation didn't affect no one row");
                    }
                    // The user and the group are looked up in their caches, using the transaction
                    // when there is one, to get the numeric Ids that the cache entry needs.
                    DbTableCache.TableData_TUser childUserDbObj =
                        (await m_Table_TUser.GetData_TryGetTransaction(transactionName, auditMessageCtx,
                        x => x.Guid == userGuid)).FirstOrDefault();
                    DbTableCache.TableData_TGroup groupDbObj =
                        (await m_Table_TGroup.GetData_TryGetTransaction(transactionName, auditMessageCtx, x => x.Guid == groupGuid)).
                        FirstOrDefault();
                    // If either one is not found in the cache, no entry can be built. The
                    // user–group table is then registered or refreshed instead of updated
                    // directly.
                    if (childUserDbObj == null || groupDbObj == null)
                    {
                        m_Table_TUserGroup.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);
                        return;
                    }
                    // The new link is added to the cache with both Guids and numeric Ids. This
                    // happens after the database insert succeeded.
                    await m_Table_TUserGroup.InsertPublicStateData(new DbTableCache.TableData_TUserGroup()
                    {
                        User = childUserDbObj.Guid,
                        UserId = childUserDbObj.Id,
                        Group = groupDbObj.Guid,
                        GroupId = groupDbObj.Id,
                        RelationCreated = now
                    }, transactionName, auditMessageCtx);
                }
                catch (DomainException dex)
                {
                    throw dex;
                }
                catch (MySql.Data.MySqlClient.MySqlException myex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, myex);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.AssignUserToGroup");
                }
            }
        }

        /// <summary>
        /// Inserts one t_user_metadata row per Metadata item, all on one transaction.
        /// replaceKeyIfExists is not read by this code.
        /// </summary>
        public async Task InsertUserMetadataInfoAsync(Guid userGuid, UserMetadataInfo userMetadataInfo, Boolean replaceKeyIfExists,
            String transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Validation runs before any transaction is started, so invalid input leaves nothing
            // to roll back.
            if (userMetadataInfo.Metadata == null || userMetadataInfo.ApplicationInfo == null)
                throw new DomainException(DomainExceptionType.STORE_ERROR,
                    "On insert metadata must contains Metadata, ApplicationInfo, ApplicationInfo.Id");
            else if (!userMetadataInfo.ApplicationInfo.Id.HasValue)
                throw new DomainException(DomainExceptionType.STORE_ERROR,
                    "On insert metadata must contains Metadata, ApplicationInfo, ApplicationInfo.Id");

            Boolean isTransactionSet = IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                transactionName = "InsertUserMetadataInfoAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName);
            }
            using (new StoreStatisticsOperator_BothCallTogether(transactionName,
            "InsertUserMetadataInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertUserMetadataInfo");
                try
                {
                    // The same statement text is reused for every item, with a new command and new
                    // parameters each time.
                    String queryString = "insert into t_user_metadata(User, Application, `Key`, Value, Guid) values (@User, @Application, @Key, @Value, @Guid)";
                    (MySql.Data.MySqlClient.MySqlConnection conn, MySql.Data.MySqlClient.MySqlTransaction tran) = GetConn(transactionName);
                    // An empty Metadata list inserts nothing, but the cache is still registered
                    // and the transaction committed.
                    foreach (UserMetadataInfoData item in userMetadataInfo.Metadata)
                    {
                        // Each item gets a new Guid written back onto the caller's object. This
                        // happens even if a later item fails and the inserts are rolled back.
                        item.Guid = Guid.NewGuid();
                        using (MySql.Data.MySqlClient.MySqlCommand cmd =
                            new MySql.Data.MySqlClient.MySqlCommand(queryString, conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());
                            // The application is bound by its Id value, not as a Guid byte array.
                            cmd.Parameters.AddWithValue("@Application", userMetadataInfo.ApplicationInfo.Id.Value);
                            cmd.Parameters.AddWithValue("@Key", item.Key);
                            cmd.Parameters.AddWithValue("@Value", item.Value);
                            cmd.Parameters.AddWithValue("@Guid", item.Guid.Value.ToByteArray());
                            if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                                throw new DomainException(DomainExceptionType.STORE_ERROR,
                                    "Update operation didn't affect no one row");
                        }
                    }
                    // This registration happens once, after all items were inserted.
                    m_Table_TUserMetadata.RegisterTransaction(transactionName, auditMessageCtx, true);
                    if (!isTransactionSet)
                        CommitTransaction(transactionName);
                }
                catch (DomainException dex)
                {
                    if (!isTransactionSet)
                    {
                        // The cache registration for this call's transaction is dropped before the
                        // database rollback. This runs even when the failure happened before the
                        // registration was made.
                        m_Table_TUserMetadata.UnregisterTransaction(transactionName, auditMessageCtx);
                        RollbackTransaction(transactionName, auditMessageCtx);
                    }
                    throw dex;
                }
                catch (MySql.Data.MySqlClient.MySqlException myex)
                {
                    if (!isTransactionSet)
                    {
                        m_Table_TUserMetadata.UnregisterTransaction(transactionName, auditMessageCtx);
                        RollbackTransaction(transactionName, auditMessageCtx);
                    }
                    throw new DomainException(DomainExceptionType.STORE_ERROR, myex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertUserMetadataInfo");
                }
            }
        }

        #endregion
    }
}
