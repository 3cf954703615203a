/*
 * Writes changes to a stored user's data through the MySQL client: detail and base-data columns of
 * t_user, per-domain permission diffs, a domain role, rows of t_user_auth and user metadata rows.
 * Every method gets its connection and transaction from GetConn by transaction name, and each runs
 * inside a StoreStatisticsOperator scope named after the operation. UpdateUserInfoBaseAsync and
 * UpdateUserMetadataInfoAsync start, commit and roll back a transaction of their own when the
 * given name isn't registered. The two auth methods never start one; they only close the
 * connection afterwards when no transaction was registered. Each UPDATE statement must affect
 * exactly one row, and MySqlException is rethrown wrapped in DomainException.
 */
using MySql.Data.MySqlClient;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.StatServer.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Threading;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel.UserInfoBaseData;
using RALROVO.Domain2.Shared.DataModel.UserInfoDetail;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// Applies up to four independent sections in a fixed order: detail columns, base-data
        /// columns, replacement of permission diffs, then the domain role. A section runs only when
        /// its key list, diff list or DomainInfoRole is non-empty. With null lists, no diffs and no
        /// role, no SQL runs, but a self-started transaction is still started and committed.
        /// </summary>
        public async Task UpdateUserInfoBaseAsync(UserInfoBase userInfoBase, List<UserInfoDetailKeys> keysToUpdateDetail, List<UserInfoBaseDataKeys> keysToUpdateBaseData, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = IsTransactionSet(transactionName);

            // When the caller has no transaction under this name, a unique name is generated and a
            // transaction started. The same flag later decides whether this method commits or
            // rolls back, so a caller-owned transaction is left for the caller to finish.
            if (!isTransactionSet)
            {
                transactionName = "UpdateUserInfoBaseAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName);
            }

            using (new StoreStatisticsOperator(transactionName, "UpdateUserInfoBase"))
            {
                try
                {
                    Tuple<MySqlConnection, MySqlTransaction> connData = GetConn(transactionName);
                    MySqlConnection conn = connData.Item1;
                    MySqlTransaction tran = connData.Item2;

                    // GetUpdateBaseString builds the UPDATE text and its parameters for t_user
                    // from the listed detail keys. Keys without a UserInfoDetail object are
                    // rejected before any SQL runs.
                    if (keysToUpdateDetail != null && keysToUpdateDetail.Count > 0)
                    {
                        if (userInfoBase.UserInfoDetail == null)
                        {
                            throw new DomainException(DomainExceptionType.EXCEPTION, "UserInfoDetail can't be null");
                        }

                        Tuple<string, List<MySqlParameter>> updateData = userInfoBase.UserInfoDetail.GetUpdateBaseString("t_user", keysToUpdateDetail);
                        string cmdTextToUpdate = updateData.Item1;
                        List<MySqlParameter> parms = updateData.Item2;

                        using (MySqlCommand cmd = new MySqlCommand(cmdTextToUpdate, conn, tran))
                        {
                            cmd.Parameters.AddRange(parms.ToArray());

                            // The affected-row count must be exactly 1. Both 0, when no row
                            // matches, and more than 1 throw, which rolls back a self-started
                            // transaction.
                            if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            {
                                throw new DomainException(DomainExceptionType.EXCEPTION, "Update operation didn't affect no one row");
                            }
                        }
                    }

                    if (keysToUpdateBaseData != null && keysToUpdateBaseData.Count > 0)
                    {
                        if (userInfoBase.UserInfoBaseData == null)
                        {
                            throw new DomainException(DomainExceptionType.EXCEPTION, "UserInfoBaseData can't be null");
                        }

                        // Same pattern as the detail update, with the base-data keys and the
                        // generic key type given explicitly.
                        Tuple<string, List<MySqlParameter>> updateData = userInfoBase.UserInfoBaseData.GetUpdateBaseString<UserInfoBaseDataKeys>("t_user", keysToUpdateBaseData);
                        string cmdTextToUpdate = updateData.Item1;
                        List<MySqlParameter> parms = updateData.Item2;

                        using (MySqlCommand cmd = new MySqlCommand(cmdTextToUpdate, conn, tran))
                        {
                            cmd.Parameters.AddRange(parms.ToArray());

                            if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            {
                                throw new DomainException(DomainExceptionType.EXCEPTION, "Update operation didn't affect no one row");
                            }

                        }
                    }

                    // Every diff is checked for Guid, Domain and State before any delete, so one
                    // incomplete entry aborts the section without touching stored diffs. Only
                    // distinct domains are collected. For example, diffs in domains A, A and B
                    // give two deletes, one for A and one for B, then three inserts. Stored diffs
                    // of other domains are left as they are.
                    if (userInfoBase.PermissionInfo_Diff != null && userInfoBase.PermissionInfo_Diff.Count > 0)
                    {
                        List<Guid> permDomains = new List<Guid>();
                        foreach (var perm in userInfoBase.PermissionInfo_Diff)
                        {
                            if (!perm.Guid.HasValue || !perm.Domain.HasValue || !perm.State.HasValue)
                            {
                                throw new DomainException(DomainExceptionType.EXCEPTION, "On permission update can't be Guid, Domain or State NULL");
                            }

                            if (!permDomains.Contains(perm.Domain.Value))
                            {
                                permDomains.Add(perm.Domain.Value);
                            }
                        }

                        foreach (Guid domain in permDomains)
                        {
                            using (MySqlCommand cmd = new MySqlCommand("delete from t_user_permissions_diff where User = @User and Domain = @Domain", conn, tran))
                            {
                                // userInfoBase.Guid must have a value; a null Guid throws
                                // InvalidOperationException here, which the general catch below
                                // handles by rolling back.
                                cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@Domain", domain.ToByteArray());

                                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                            }

                        }

                        // Inserts run only after all deletes for the affected domains, so the new
                        // diffs fully replace the old ones in those domains.
                        foreach(var permDiff in userInfoBase.PermissionInfo_Diff)
                        {
                            using (MySqlCommand cmd = new MySqlCommand("insert into t_user_permissions_diff(User, Permission, Domain, State) values(@User, @Permission, @Domain, @State)",conn,tran))
                            {
                                cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@Permission", permDiff.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@Domain", permDiff.Domain.Value.ToByteArray());
                                // The State enum is stored as an unsigned integer; the row count
                                // of the insert is not checked.
                                cmd.Parameters.AddWithValue("@State", (uint)permDiff.State.Value);

                                cmd.ExecuteNonQuery();
                            }

                        }
                    }

                    // The role section is skipped when DomainInfoRole is null or carries no Role
                    // value.
                    if(userInfoBase.DomainInfoRole != null)
                    {
                        if(userInfoBase.DomainInfoRole.Role.HasValue)
                        {
                            // When DomainInfo is null the owner-context domain is used. When
                            // DomainInfo exists but its Guid is null, no fallback happens and
                            // "Domain not found" is thrown.
                            Guid? domainGuid = ((userInfoBase.DomainInfoRole.DomainInfo == null)) ? userInfoBase.OwnerContext_Domain : userInfoBase.DomainInfoRole.DomainInfo.Guid;

                            if(!domainGuid.HasValue)
                            {
                                throw new DomainException(DomainExceptionType.EXCEPTION, "Domain not found");
                            }

                            // Only an existing user/domain role row is changed; a missing pair
                            // matches zero rows and throws below.
                            using (MySqlCommand cmd = new MySqlCommand("update t_domain_user_role set role = @role where user = @user and domain = @domain", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@role", (uint)userInfoBase.DomainInfoRole.Role.Value);
                                cmd.Parameters.AddWithValue("@user", userInfoBase.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@domain", domainGuid.Value.ToByteArray());

                                if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                                {
                                    throw new DomainException(DomainExceptionType.EXCEPTION, "Update operation didn't affect no one row");
                                }

                            }
                        }
                    }

                    // Commit happens only after all sections succeeded, and only for a transaction
                    // this method started.
                    if (!isTransactionSet)
                    {
                        CommitTransaction(transactionName);
                    }
                }
                catch (DomainException de)
                {
                    // Any failure rolls back only a self-started transaction; a caller's
                    // transaction is left for the caller to roll back.
                    if (!isTransactionSet)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw de;
                }
                catch (MySqlException me)
                {
                    if (!isTransactionSet)
                    {
                        RollbackTransaction(transactionName);
                    }
                    // Database errors are wrapped so callers only see DomainException. Other
                    // exception types pass through unwrapped.
                    throw new DomainException(DomainExceptionType.EXCEPTION, me);
                }
                catch (Exception)
                {
                    // Other exceptions, such as a null Guid.Value, also roll back a self-started
                    // transaction and propagate unchanged.
                    if (!isTransactionSet)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates one row of t_user_auth through GetUpdateBaseString. No transaction is started or
        /// committed here; the statement joins the named transaction when one is registered.
        /// </summary>
        public async Task UpdateUserAuthInfoAsync(Guid userGuid, AuthInfo authInfo, List<AuthInfo.AuthInfoKeys> keysToUpdate, bool updateAuthData, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;

            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator(transactionName, "UpdateUserAuthInfo"))
            {
                try
                {
                    // A null key list becomes a new local list, so the caller never sees the
                    // inferred keys in that case.
                    if (keysToUpdate == null)
                    {
                        keysToUpdate = new List<AuthInfo.AuthInfoKeys>();
                    }

                    // With no explicit keys, the columns to update are inferred from which
                    // nullable fields have values. For example, ValidTo and Type set and the other
                    // two null give [ValidTo, Type]. A non-null empty list passed by the caller is
                    // filled in place.
                    if (keysToUpdate.Count == 0)
                    {
                        if (authInfo.ValidTo.HasValue)
                            keysToUpdate.Add(AuthInfo.AuthInfoKeys.ValidTo);
                        if (authInfo.Type.HasValue)
                            keysToUpdate.Add(AuthInfo.AuthInfoKeys.Type);
                        if (authInfo.ChangeAfter1stLogin.HasValue)
                            keysToUpdate.Add(AuthInfo.AuthInfoKeys.ChangeAfter1stLogin);
                        if (authInfo.ChangeDataDisabled.HasValue)
                            keysToUpdate.Add(AuthInfo.AuthInfoKeys.ChangeDataDisabled);
                    }

                    List<string> customNames = new List<string>();
                    // The four AuthData names are passed as extra column names only when
                    // updateAuthData is true.
                    if (updateAuthData)
                    {
                        customNames.Add("AuthData1");
                        customNames.Add("AuthData2");
                        customNames.Add("AuthData3");
                        customNames.Add("AuthData4");

                    }


                    Tuple<string, List<MySqlParameter>> updateData = authInfo.GetUpdateBaseString<AuthInfo.AuthInfoKeys>("t_user_auth", keysToUpdate, default(AuthInfo.AuthInfoKeys), customNames);
                    string cmdTextToUpdate = updateData.Item1;
                    List<MySqlParameter> parms = updateData.Item2;

                    // The transaction check and GetConn come after the SQL is built. If building
                    // fails, conn is still null and isTransactionSet false, so the finally block
                    // does nothing.
                    isTransactionSet = IsTransactionSet(transactionName);
                    Tuple<MySqlConnection, MySqlTransaction> connData = GetConn(transactionName);
                    conn = connData.Item1;
                    tran = connData.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(cmdTextToUpdate, conn, tran))
                    {
                        cmd.Parameters.AddRange(parms.ToArray());

                        // Exactly one row must be updated; any other count throws a
                        // DomainException.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                        {
                            throw new DomainException(DomainExceptionType.EXCEPTION, "Update operation didn't affect no one row");
                        }
                    }

                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (MySqlException me)
                {
                    throw new DomainException(DomainExceptionType.EXCEPTION, me);
                }
                finally
                {
                    // A connection obtained without a registered transaction is closed and
                    // disposed here on success or failure. A connection belonging to a registered
                    // transaction stays open for the caller's later statements and commit.
                    if (!isTransactionSet)
                    {
                        if (conn != null)
                        {
                            conn.Close();
                            conn.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets LastLogin on the single t_user_auth row for this user and auth type, using the same
        /// connection handling as UpdateUserAuthInfoAsync.
        /// </summary>
        public async Task UpdateUserAuthInfoLastLoginAsync(Guid userGuid, AuthInfo.AuthInfoKeys_Type authInfoType, DateTime lastLogin, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;

            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator(transactionName, "UpdateUserAuthInfoLastLogin"))
            {
                try
                {
                    string cmdTextToUpdate = "update t_user_auth set LastLogin = @LastLogin where Type = @Type and User = @User";

                    isTransactionSet = IsTransactionSet(transactionName);
                    Tuple<MySqlConnection, MySqlTransaction> connData = GetConn(transactionName);
                    conn = connData.Item1;
                    tran = connData.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(cmdTextToUpdate, conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@LastLogin", lastLogin);
                        // The auth type enum is compared as an unsigned integer, matching how Type
                        // is written elsewhere.
                        cmd.Parameters.AddWithValue("@Type", (uint)authInfoType);
                        cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());

                        // A missing row for this user and type affects zero rows and throws.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                        {
                            throw new DomainException(DomainExceptionType.EXCEPTION, "Update operation didn't affect no one row");
                        }
                    }
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (MySqlException me)
                {
                    throw new DomainException(DomainExceptionType.EXCEPTION, me);
                }
                finally
                {
                    if (!isTransactionSet)
                    {
                        if (conn != null)
                        {
                            conn.Close();
                            conn.Dispose();
                        }
                    }
                }
            }
        }

        public async Task UpdateUserMetadataInfoAsync(Guid userGuid, UserMetadataInfo userMetadataInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Requires Metadata, ApplicationInfo, ApplicationInfo.Id and a Guid on every metadata
            // item; failing any check falls through to the throw at the end. An empty Metadata
            // list passes All, so a self-started transaction is started and committed without
            // updates.
            if(userMetadataInfo.Metadata != null && userMetadataInfo.ApplicationInfo != null)
            {
                if(userMetadataInfo.ApplicationInfo.Id.HasValue)
                {
                    if(userMetadataInfo.Metadata.All(x => (x.Guid.HasValue)))
                    { 
                        bool isTransactionSet = IsTransactionSet(transactionName);

                        if (!isTransactionSet)
                        {
                            transactionName = "UpdateUserMetadataInfoAsync_" + Guid.NewGuid().ToString();
                            StartTransaction(transactionName);
                        }

                        using (new StoreStatisticsOperator(transactionName, "UpdateUserMetadataInfo"))
                        {
                            // sql and parms are declared outside the try so the MySqlException
                            // handler can log the statement and the parameters of the item that
                            // failed.
                            string sql = "";
                            List<MySqlParameter> parms = new List<MySqlParameter>();
                            try
                            {
                                // Each item is located by its own Guid, and User, Application, Key
                                // and Value are all rewritten.
                                sql = "update t_user_metadata set User = @User, Application = @Application, `Key` = @Key, Value = @Value where Guid = @Guid";

                                foreach (UserMetadataInfoData data in userMetadataInfo.Metadata)
                                {
                                    // The list is reused across items and cleared first, so it
                                    // holds only the current item's parameters.
                                    parms.Clear();

                                    parms.Add(new MySqlParameter("@User", userGuid.ToByteArray()));
                                    parms.Add(new MySqlParameter("@Application", userMetadataInfo.ApplicationInfo.Id.Value));
                                    parms.Add(new MySqlParameter("@Key", data.Key));
                                    parms.Add(new MySqlParameter("@Value", data.Value));
                                    parms.Add(new MySqlParameter("@Guid", data.Guid.Value.ToByteArray()));

                                    // GetConn is called for each item with the same name, so all
                                    // items share the one transaction.
                                    Tuple<MySqlConnection, MySqlTransaction> connData = GetConn(transactionName);
                                    MySqlConnection conn = connData.Item1;
                                    MySqlTransaction tran = connData.Item2;

                                    using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                                    {
                                        cmd.Parameters.AddRange(parms.ToArray());

                                        // Each item must match exactly one row. One failing item
                                        // rolls back all earlier updates of a self-started
                                        // transaction.
                                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                                        {
                                            throw new DomainException(DomainExceptionType.EXCEPTION, "Update operation didn't affect no one row");
                                        }
                                    }
                                }

                                if (!isTransactionSet)
                                {
                                    CommitTransaction(transactionName);
                                }

                                // Returning here skips the validation error thrown after the
                                // checks.
                                return;
                            }
                            catch (DomainException de)
                            {
                                if(!isTransactionSet)
                                {
                                    RollbackTransaction(transactionName);
                                }

                                throw de;
                            }
                            catch(MySqlException me)
                            {
                                // The statement and the parameter names with their values go to
                                // the error trace before the exception is rethrown.
                                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, $"SQL = {sql}");
                                // A parameter whose Value is null is logged with an empty value.
                                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, $"PARMS = {String.Join(";", parms.Select(x => $"{x.ToString()}={x.Value?.ToString()}"))}");

                                // As extra diagnostics, the server's max_allowed_packet is read on
                                // the same connection and transaction before any rollback.
                                try
                                {
                                    Tuple<MySqlConnection, MySqlTransaction> connData = GetConn(transactionName);
                                    MySqlConnection conn = connData.Item1;
                                    MySqlTransaction tran = connData.Item2;

                                    using (MySqlCommand cmd = new MySqlCommand("SHOW VARIABLES LIKE 'max_allowed_packet'", conn, tran))
                                    {
                                        using (DbDataReader dr = cmd.ExecuteReaderAsync().Result)
                                        {
                                            if (dr.Read())
                                            {
                                                // SHOW VARIABLES returns name and value columns, so
                                                // index 1 is the value.
                                                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, $"max_allowed_packet = {dr.GetInt64(1)}");
                                            }
                                            else
                                            { 
                                                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, "SHOW VARIABLES LIKE ... does not return value");
                                            }
                                        }
                                    }
                                }
                                catch(Exception ex)
                                {
                                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, "SHOW VARIABLES LIKE ... ERROR: " + ex.ToString());
                                }

                                // Rollback comes after the diagnostics because the query above
                                // uses the still-open transaction.
                                if (!isTransactionSet)
                                {
                                    RollbackTransaction(transactionName);
                                }

                                throw new DomainException(DomainExceptionType.EXCEPTION, me);
                            }
                        }
                    }
                }
            }

            // Reached only when a validation check above fails, since the successful path returns
            // and the error paths throw.
            throw new DomainException(DomainExceptionType.EXCEPTION, "On update metadata must contains Metadata (with Guid), ApplicationInfo, ApplicationInfo.Id");
        }
    }
}
