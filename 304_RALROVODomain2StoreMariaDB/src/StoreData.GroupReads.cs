/*
 * Reads and updates groups in the MariaDB store, working on t_group, t_group_group, t_user_group,
 * t_domain_group_role and t_group_permissions_diff, and also updates system limitation values.
 * Every method takes an optional transaction name, and IsTransactionSet decides whether the caller
 * already owns a transaction. If not, the multi-statement methods start their own uniquely named
 * transaction and commit or roll it back themselves, while the single-query readers and
 * ChangeGroupDomainRoleAsync borrow a connection from GetConn and close it when done. Each
 * operation runs inside a StoreStatisticsOperator scope, and MySqlException is rethrown as
 * DomainException of type DomainStoreErrorException. GetGroupExternalDomainsAsync builds on
 * GetGroupInfoAsync and GetDomainInfoDetailAsync and passes its own transaction name to both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using MySql.Data.MySqlClient;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using RALROVO.Domain2.Shared.Audit;

namespace RALROVO.Domain2.Store.MariaDB
{
    partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// Writes a new Value for each system limitation into c_limitation_default, matching on its
        /// Key. All rows go through one transaction, so a failure on any item undoes the items
        /// written before it when this method owns the transaction.
        /// </summary>
        public async Task UpdateSystemLimitationsAsync(List<SystemLimitation> systemLimitation, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                // When this is false the method owns the transaction it starts below, and only
                // then does it commit or roll back. A caller-supplied transaction is left open for
                // the caller to finish.
                bool isTransactionSet = IsTransactionSet(transactionName);
                if (!isTransactionSet)
                {
                    // The GUID suffix gives every call its own transaction name. Writes pass false
                    // as the second argument, while the read methods in this class pass true.
                    transactionName = "UpdateSystemLimitationsAsync_" + Guid.NewGuid();
                    this.StartTransaction(transactionName, false);
                }
                // The connection is fetched after the transaction is started, so both come from
                // the same name.
                var connTran = GetConn(transactionName);
                var conn = connTran.Item1;
                var tran = connTran.Item2;

                using (new StoreStatisticsOperator(transactionName, "UpdateSystemLimitations"))
                {
                    try
                    {
                        var table = "c_limitation_default";
                        // With three limitations, three single-row UPDATE statements run in order.
                        // If the second fails, the exception skips the commit below, and the first
                        // update is rolled back.
                        foreach (SystemLimitation item in systemLimitation)
                        {
                            // A missing Key is rejected before any SQL for this item runs. The
                            // message includes the Value to help find the bad entry.
                            if (!item.Key.HasValue)
                            {
                                throw new DomainException(DomainExceptionType.DomainStoreErrorException, "Key is not set for value=" + item.Value);
                            }

                            // Only the values are bound as parameters. The table name is a local
                            // constant concatenated into the SQL.
                            string where = "`Key` = @Key";
                            List<MySqlParameter> whereParams = new List<MySqlParameter>()
                            {
                                new MySqlParameter("@Key", item.Key.ToString())
                            };

                            where += " and Type = @Type";
                            // Restricts the update to rows of type "system", so other rows with
                            // the same Key are not touched.
                            whereParams.Add(new MySqlParameter("@Type", "system"));
                        
                            using (MySqlCommand cmd = new MySqlCommand("update " + table + " set Value = @Value where " + where, conn, tran))
                            {
                                cmd.Parameters.AddRange(whereParams.ToArray());
                                cmd.Parameters.AddWithValue("@Value", item.Value);
                                var affectedRows = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                                // Exactly one matching row is required. Zero rows, meaning an
                                // unknown key, or more than one row both abort the whole batch.
                                if (affectedRows != 1)
                                {
                                    throw new DomainException(DomainExceptionType.DomainStoreErrorException, "Update operation didn't affect no one row");
                                }
                            }
                        }

                        // Commits only a transaction this method started, after every item has
                        // succeeded.
                        if (!isTransactionSet)
                        {
                            this.CommitTransaction(transactionName);
                        }
                    }
                    catch (DomainException ce)
                    {
                        if (!isTransactionSet)
                        {
                            this.RollbackTransaction(transactionName);
                        }
                        // Inner handlers roll back their own transaction first. The outer try then
                        // passes DomainException through unchanged.
                        throw ce;
                    }
                    catch (MySqlException)
                    {
                        if (!isTransactionSet)
                        {
                            this.RollbackTransaction(transactionName);
                        }
                        // A rethrown MySqlException reaches the outer catch below and is wrapped
                        // there into a DomainException.
                        throw;
                    }
                }
            }
            catch (DomainException ce)
            {
                throw ce;
            }
            catch (MySqlException me)
            {
                // Other exception types are not caught and reach the caller unchanged.
                throw new DomainException(DomainExceptionType.DomainStoreErrorException, me);
            }
        }

        /// <summary>
        /// Loads groups with their detail, domain, domain detail, owner user and domain role in a
        /// single joined query. It can then add parent and child groups, per-group permission diffs
        /// and full domain details. Only groupGuid narrows the SQL, so a null groupGuid returns
        /// every group.
        /// </summary>
        public async Task<List<GroupInfo>> GetGroupInfoAsync(Guid? domainGuid, Guid? groupGuid, Dictionary<string, string> filter, Dictionary<string, string> orderBy, uint? pageFrom, uint? pageTo, bool includingPermissions, bool includingDomainInfoDetail, bool includingParentTree, bool includingChildTree, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = IsTransactionSet(transactionName);

            if (!isTransactionSet)
            {
                transactionName = "GetGroupInfoAsync_" + Guid.NewGuid();
                // Read operations pass true here. The transaction is committed in the finally
                // block below.
                StartTransaction(transactionName, true);
            }

            using (new StoreStatisticsOperator(transactionName, "GetGroupInfo"))
            {
                try
                {
                    var connTran = GetConn(transactionName);
                    var conn = connTran.Item1;
                    var tran = connTran.Item2;
                    var result = new List<DataModelBase>();

                    var sbQuery = new StringBuilder();

                    // Each model's default properties become aliased columns. For example,
                    // GroupInfo properties A and B produce " select g.A as gA, g.B as gB", and the
                    // prefix lets ReadRowsAsync tell the joined tables apart.
                    sbQuery.Append(" select");
                    int pos = 0;
                    foreach (var gi in DataModelExtensions.GetDefaultProperties<GroupInfo, GroupInfo.GroupInfoKeys>())
                    {
                        // pos exists only to avoid a leading comma before the first column.
                        sbQuery.Append(pos > 0 ? "," : " ");
                        sbQuery.Append(" g." + gi.Item1 + " as g" + gi.Item1 + "");
                        pos++;
                    }
                    // The later loops always write a comma first. This depends on the GroupInfo
                    // loop having written at least one column.
                    foreach (var gi in DataModelExtensions.GetDefaultProperties<GroupDetail, GroupDetail.GroupDetailKeys>())
                    {
                        sbQuery.Append(",");
                        sbQuery.Append(" gd." + gi.Item1 + " as gd" + gi.Item1 + "");
                    }
                    foreach (var gi in DataModelExtensions.GetDefaultProperties<DomainInfo, DomainInfo.DomainInfoKeys>())
                    {
                        sbQuery.Append(",");
                        sbQuery.Append(" di." + gi.Item1 + " as di" + gi.Item1 + "");
                    }
                    foreach (var gi in DataModelExtensions.GetDefaultProperties<DomainDetail, DomainDetail.DomainDetailKeys>())
                    {
                        sbQuery.Append(",");
                        sbQuery.Append(" dd." + gi.Item1 + " as dd" + gi.Item1 + "");
                    }
                    foreach (var gi in DataModelExtensions.GetDefaultProperties<UserInfo, UserInfo.UserInfoKeys>())
                    {
                        sbQuery.Append(",");
                        sbQuery.Append(" uii." + gi.Item1 + " as uii" + gi.Item1 + "");
                    }
                    foreach (var gi in DataModelExtensions.GetDefaultProperties<UserDetail, UserDetail.UserDetailKeys>())
                    {
                        sbQuery.Append(",");
                        sbQuery.Append(" ud." + gi.Item1 + " as ud" + gi.Item1 + "");
                    }
                    // The role columns are added with their own names and no alias prefix.
                    sbQuery.Append(", dgr.*");

                    // Left joins keep a group even when it has no detail row, domain, domain
                    // detail, role row or owner user. In those cases the joined columns come back
                    // NULL.
                    sbQuery.Append($" from t_group g");
                    sbQuery.Append($" left join t_group_detail gd on gd.group = g.id");
                    sbQuery.Append($" left join t_domain di on g.DomainId = di.Id");
                    // The join column on t_domain_detail is taken from the name of the
                    // DomainDetailKeys.Domain enum member.
                    sbQuery.Append($" left join t_domain_detail dd on di.id = dd." + DomainDetail.DomainDetailKeys.Domain);
                    sbQuery.Append($" left join t_domain_group_role dgr on dgr.Domain = di.guid and dgr.Group = g.Guid");
                    sbQuery.Append($" left join t_user uii on g.OwnerUser = uii.id");
                    sbQuery.Append($" left join t_user_detail ud on g.OwnerUser = ud.User");

                    StringBuilder sbWhere = new StringBuilder();
                    // groupGuid is the only condition built into the WHERE clause.
                    if (groupGuid.HasValue)
                    {
                        sbWhere.Append(sbWhere.Length <= 0 ? " " : " and ");
                        sbWhere.Append(" g.Guid = @groupGuid");
                    }

                    // " where " is inserted only when at least one condition exists, so an
                    // unfiltered query has no dangling keyword.
                    if (sbWhere.Length > 0)
                    {
                        sbWhere.Insert(0, " where ");
                    }

                    sbQuery.Append(sbWhere);

                    using (MySqlCommand cmd = new MySqlCommand(sbQuery.ToString(), conn, tran))
                    {
                        if (domainGuid != null)
                            cmd.Parameters.AddWithValue("@domainGuid", domainGuid.Value.ToByteArray());
                        if (groupGuid != null)
                            cmd.Parameters.AddWithValue("@groupGuid", groupGuid.Value.ToByteArray());

                        using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            // ReadRowsAsync reads the prefixed columns into GroupInfo objects. The
                            // list is typed as DataModelBase, so later code casts each entry back
                            // to GroupInfo.
                            result = await ReadRowsAsync<GroupInfo>((MySqlDataReader)reader, "g").ConfigureAwait(false);
                        }
                    }
                    // ToList takes a snapshot, so result can grow inside this loop. Relatives
                    // added here are not expanded again, because they are not part of the
                    // snapshot.
                    foreach (GroupInfo group in result.Select(r => (GroupInfo)r).ToList())
                    {
                        List<GroupInfo> parentGroups = new List<GroupInfo>();
                        if (includingParentTree)
                        {
                            // The final entry of the returned list is removed before merging.
                            // RemoveAt(Count - 1) requires the list to be non-empty.
                            parentGroups = group.GetAllParentGroupsAndSelf();
                            parentGroups.RemoveAt(parentGroups.Count - 1);

                            // Relatives are added only if their Guid is not already in result.
                            // This keeps a group that is a parent of several loaded groups from
                            // appearing twice. Each check scans the whole list.
                            foreach (var pg in parentGroups)
                                if (!result.Select(r => ((GroupInfo)r).Guid).Contains(pg.Guid))
                                    result.Add(pg);
                        }

                        List<GroupInfo> childGroups = new List<GroupInfo>();
                        if (includingChildTree)
                        {
                            // Child groups are handled the same way as parents: the final entry is
                            // dropped and the rest are merged without duplicates.
                            childGroups = group.GetAllChildGroupsAndSelf();
                            childGroups.RemoveAt(childGroups.Count - 1);

                            foreach (var cg in childGroups)
                                if (!result.Select(r => ((GroupInfo)r).Guid).Contains(cg.Guid))
                                    result.Add(cg);
                        }
                    }

                    // Runs one permission query per group in result, including relatives added
                    // above. The number of round trips therefore grows with the size of the tree.
                    if (includingPermissions)
                    {
                        foreach (GroupInfo group in result.Select(r => (GroupInfo)r))
                        {
                            using (MySqlCommand cmd = new MySqlCommand("select * from t_group_permissions_diff where `Group` = @guid", conn, tran))
                            {
                                // Guids are stored as binary, so they are bound as their 16-byte
                                // array form here and in every other query in this class.
                                cmd.Parameters.AddWithValue("@guid", group.Guid.Value.ToByteArray());
                                using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                                {
                                    var regResult = await ReadRowsAsync<GroupPermission>((MySqlDataReader)reader, "").ConfigureAwait(false);

                                    foreach (var f in regResult)
                                    {
                                        // Each permission row is tied to the group being filled,
                                        // along with the group and domain Guids read from the row
                                        // itself.
                                        f.SetOwnerContext(group.Guid.Value,
                                            groupGuid: f.GroupGuid,
                                            domainGuid: f.DomainGuid);
                                    }
                                    // Replaces any existing diff list on the group with the rows
                                    // just read. A group with no rows gets an empty list.
                                    group.PermissionInfo_Diff = regResult.Select(r => (PermissionInfo)r).ToList();
                                }
                            }
                        }
                    }

                    if (includingDomainInfoDetail)
                    {
                        foreach (GroupInfo group in result.Select(r => (GroupInfo)r))
                        {
                            // Groups without a role or domain keep the partial domain data from
                            // the join.
                            if (group.DomainInfoRole != null && group.DomainInfoRole.DomainInfo != null)
                            {
                                // Looks up the domain by its Guid with pageFrom 0 and pageTo 1.
                                // Exactly one match is required, and any other count is reported
                                // as a read error.
                                var domains = (await GetDomainInfoDetailAsync(group.DomainInfoRole.DomainInfo.Guid, null, null, 0, 1, null, auditMessageCtx))
                                    .Select(r => (DomainInfo)r).ToList();
                                if (domains.Count != 1)
                                {
                                    throw new DomainException(DomainExceptionType.DomainStoreReadException, "This agg error");
                                }

                                group.DomainInfoRole.DomainInfo = domains.First();
                            }
                        }
                    }

                    // Casts each entry back from DataModelBase to GroupInfo for the typed return
                    // value.
                    return result.Select(r => (GroupInfo)r).ToList();
                }
                catch (MySqlException me)
                {
                    // Only MySqlException is translated here. DomainException and other exceptions
                    // propagate as they are.
                    throw new DomainException(DomainExceptionType.DomainStoreErrorException, me);
                }
                finally
                {
                    if (!isTransactionSet)
                    {
                        // An owned read transaction is committed in finally, whether the method
                        // succeeded or threw.
                        CommitTransaction(transactionName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the User Guid and RelationCreated time of each t_user_group row for the group.
        /// The list is empty when the group has no members.
        /// </summary>
        public async Task<List<Tuple<Guid, DateTime?>>> GetGroupUsersAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The flags and connection are declared outside the try so the finally block can see
            // them.
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (new StoreStatisticsOperator(transactionName, "GetGroupUsers"))
            {
                try
                {
                    var result = new List<Tuple<Guid, DateTime?>>();
                    // No transaction is started here. Without an active caller transaction,
                    // GetConn is called with the caller's name as it is.
                    isTransactionSet = IsTransactionSet(transactionName);

                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (MySqlCommand cmd = new MySqlCommand($"select User, RelationCreated from t_user_group where `Group` = @Group", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Group", groupGuid.ToByteArray());
                        using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            while (await reader.ReadAsync())
                            {
                                DateTime? relationCreated = null;
                                // RelationCreated may be NULL in the table, and it is then
                                // returned as a null DateTime.
                                if (!reader.IsDBNull(1))
                                {
                                    relationCreated = reader.GetDateTime(1);
                                }

                                // Column 0 is read as a Guid from the stored binary value.
                                result.Add(new Tuple<Guid, DateTime?>(reader.GetGuid(0), relationCreated));
                            }
                        }
                    }

                    return result;
                }
                catch (DomainException uex)
                {
                    throw uex;
                }
                catch (MySqlException me)
                {
                    throw new DomainException(DomainExceptionType.DomainStoreErrorException, me);
                }
                finally
                {
                    // The connection is closed and disposed only when it is not part of a caller's
                    // transaction. A shared connection stays open for the caller.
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
        /// Returns the direct children of a group from t_group_group, each with its RelationCreated
        /// time. Deeper descendants are not followed.
        /// </summary>
        public async Task<List<Tuple<Guid, DateTime?>>> GetGroupGroupsAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator(transactionName, "GetGroupGroups"))
            {
                try
                {
                    var result = new List<Tuple<Guid, DateTime?>>();

                    isTransactionSet = IsTransactionSet(transactionName);

                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    // Filtering on GroupParent returns the GroupChild column.
                    // GetGroupParentGroupsAsync below runs the reverse query.
                    using (MySqlCommand cmd = new MySqlCommand($"select GroupChild, RelationCreated from t_group_group where GroupParent = @Group", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Group", groupGuid.ToByteArray());
                        using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            while (await reader.ReadAsync())
                            {
                                DateTime? relationCreated = null;
                                if (!reader.IsDBNull(1))
                                {
                                    relationCreated = reader.GetDateTime(1);
                                }

                                result.Add(new Tuple<Guid, DateTime?>(reader.GetGuid(0), relationCreated));
                            }
                        }
                    }

                    return result;
                }
                catch (DomainException uex)
                {
                    throw uex;
                }
                catch (MySqlException me)
                {
                    throw new DomainException(DomainExceptionType.DomainStoreErrorException, me);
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
        /// <summary>
        /// Returns the direct parents of a group from t_group_group, each with its RelationCreated
        /// time. It mirrors GetGroupGroupsAsync with the columns swapped.
        /// </summary>
        public async Task<List<Tuple<Guid, DateTime?>>> GetGroupParentGroupsAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator(transactionName, "GetGroupParentGroups"))
            {
                try
                {
                    var result = new List<Tuple<Guid, DateTime?>>();

                    isTransactionSet = IsTransactionSet(transactionName);

                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (MySqlCommand cmd = new MySqlCommand($"select GroupParent, RelationCreated from t_group_group where GroupChild = @Group", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Group", groupGuid.ToByteArray());
                        using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            while (await reader.ReadAsync())
                            {
                                DateTime? relationCreated = null;
                                if (!reader.IsDBNull(1))
                                {
                                    relationCreated = reader.GetDateTime(1);
                                }

                                result.Add(new Tuple<Guid, DateTime?>(reader.GetGuid(0), relationCreated));
                            }
                        }
                    }

                    return result;
                }
                catch (DomainException uex)
                {
                    throw uex;
                }
                catch (MySqlException me)
                {
                    throw new DomainException(DomainExceptionType.DomainStoreErrorException, me);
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

        /// <summary>
        /// Collects the domains, other than the group's own, in which the group or any of its
        /// parent groups holds a role. Each domain is returned with its role and full domain
        /// detail.
        /// </summary>
        public async Task<List<DomainInfoRole>> GetGroupExternalDomainsAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = IsTransactionSet(transactionName);

            if (!isTransactionSet)
            {
                transactionName = "GetGroupExternalDomainsAsync_" + Guid.NewGuid();
                StartTransaction(transactionName, true);
            }

            using (new StoreStatisticsOperator(transactionName, "GetGroupExternalDomains"))
            {
                try
                {
                    // Loads the group with its parent tree only. Indexing [0] throws when no group
                    // has this Guid.
                    var group = (await GetGroupInfoAsync(null, groupGuid, null, null, null, null, false, false, true, false, transactionName, auditMessageCtx))[0];
                    var result = new List<DomainInfoRole>();
                    // Tuple compares by value, so the same domain and role pair is stored once.
                    // The same domain with two different roles stays as two entries.
                    var externalDomainsGuid = new HashSet<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>();
                    var connTran = GetConn(transactionName);
                    var conn = connTran.Item1;
                    var tran = connTran.Item2;

                    // Selects role rows whose domain differs from the group's home domain, which
                    // are the direct external memberships.
                    using (MySqlCommand cmd = new MySqlCommand($"select dgr.Domain, dgr.Role from t_domain_group_role dgr inner join t_group g on g.Id = dgr.GroupId where dgr.DomainId <> g.DomainId and dgr.Group = @Group", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Group", groupGuid.ToByteArray());
                        using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            while (await reader.ReadAsync())
                            {
                                externalDomainsGuid.Add(new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(
                                    reader.GetGuid(0),
                                    MariaDBHelpers.TryParseEnum<DomainInfoRole.DomainInfoRoleKeys_Role>("Role", reader.GetString(1))
                                ));
                            }
                        }
                    }

                    // Adds domains inherited through parent groups. An entry whose owner domain
                    // equals the group's own domain is skipped by the check below.
                    foreach (GroupInfo pgroup in group.GetAllParentGroupsAndSelf())
                    {
                        if (pgroup.OwnerContext_Domain != group.OwnerContext_Domain)
                        {
                            // Uses the parent's role as the role in that domain. This requires the
                            // parent's DomainInfoRole and its Role to be set.
                            var pdomainguid = new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(pgroup.OwnerContext_Domain, pgroup.DomainInfoRole.Role.Value);
                            if (!externalDomainsGuid.Contains(pdomainguid))
                            {
                                externalDomainsGuid.Add(pdomainguid);
                            }
                        }
                    }

                    // For example, a direct role in domain D1 plus a parent in D2 yields two
                    // entries. Each entry costs one domain-detail lookup within the same
                    // transaction.
                    foreach(var d in externalDomainsGuid)
                    {
                        DomainInfoRole di = new DomainInfoRole();
                        di.Role = d.Item2;
                        di.Guid = d.Item1;
                        di.OwnerContext_Domain = d.Item1;
                        // Indexing [0] throws if the domain detail lookup returns nothing.
                        di.DomainInfo = (await GetDomainInfoDetailAsync(d.Item1, null, null, null, null, transactionName, auditMessageCtx))[0];
                        result.Add(di);
                    }

                    return result;
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (MySqlException me)
                {
                    throw new DomainException(DomainExceptionType.DomainStoreErrorException, me);
                }
                finally
                {
                    if (!isTransactionSet)
                    {
                        // Commits the owned read-only transaction in finally, whether or not an
                        // error occurred.
                        CommitTransaction(transactionName);
                    }
                }
            }
        }

        /// <summary>
        /// Applies up to three independent changes in one transaction: detail columns, permission
        /// diffs and the group's domain role. Each part is skipped when its input is null or empty,
        /// so an empty GroupInfo changes nothing.
        /// </summary>
        public async Task UpdateGroupInfoAsync(GroupInfo groupInfo, List<GroupDetail.GroupDetailKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = IsTransactionSet(transactionName);

            if (!isTransactionSet)
            {
                transactionName = "UpdateGroupInfoAsync_" + Guid.NewGuid();
                // This write passes false, so a failure in any part rolls back all earlier parts
                // when the transaction is owned here.
                StartTransaction(transactionName, false);
            }

            using (new StoreStatisticsOperator(transactionName, "UpdateGroupInfo"))
            {
                try
                {
                    var connTran = GetConn(transactionName);
                    var conn = connTran.Item1;
                    var tran = connTran.Item2;
                    // Only the listed detail keys are written. A null or empty list leaves the
                    // detail columns untouched.
                    if (keysToUpdate != null && keysToUpdate.Count > 0)
                    {
                        if (groupInfo.GroupDetail == null)
                        {
                            throw new DomainException(DomainExceptionType.DomainStoreErrorException, "GroupDetail can't be null");
                        }

                        // GetUpdateBaseString builds the UPDATE statement for t_group and its
                        // parameters from the listed keys.
                        var updString = groupInfo.GroupDetail.GetUpdateBaseString("t_group", keysToUpdate, 0);
                        using (MySqlCommand cmd = new MySqlCommand(updString.Item1, conn, tran))
                        {
                            cmd.Parameters.AddRange(updString.Item2.ToArray());
                            var affectedRows = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                            // Exactly one row must change. Any other count aborts the whole
                            // update.
                            if (affectedRows != 1)
                            {
                                throw new DomainException(DomainExceptionType.DomainStoreErrorException, "Update operation didn't affect no one row");
                            }
                        }
                    }

                    if (groupInfo.PermissionInfo_Diff != null && groupInfo.PermissionInfo_Diff.Count > 0)
                    {
                        var delDomains = new List<Guid>();
                        foreach(var p in groupInfo.PermissionInfo_Diff)
                        {
                            // Every entry is checked before anything is deleted. A single bad
                            // entry therefore aborts before this section changes any rows.
                            if (p.Guid == null || p.Domain == null || p.State == null)
                            {
                                throw new DomainException(DomainExceptionType.DomainStoreErrorException, "On permission update can't be Guid, Domain or State NULL");
                            }

                            // Collects each distinct domain present in the new diffs.
                            if (!delDomains.Contains(p.Domain.Value))
                            {
                                delDomains.Add(p.Domain.Value);
                            }
                        }
                        // Diff rows are replaced per domain. With two diffs in domain A and one in
                        // B, this deletes the group's old rows for A and B and then inserts three
                        // rows, leaving diffs for other domains as they were.
                        foreach(var d in delDomains)
                        {
                            using (MySqlCommand cmd = new MySqlCommand($"delete from t_group_permissions_diff where `Group` = @Group and Domain = @Domain", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@Domain", d.ToByteArray());
                                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                            }
                        }

                        foreach(var add in groupInfo.PermissionInfo_Diff)
                        {
                            using (MySqlCommand cmd = new MySqlCommand($"insert into t_group_permissions_diff(`Group`, Permission, Domain, State) values(@Group, @Permission, @Domain, @State)", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@Permission", add.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@Domain", add.Domain.Value.ToByteArray());
                                // The State enum is stored as its unsigned numeric value.
                                cmd.Parameters.AddWithValue("@State", (uint)add.State.Value);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }

                    if (groupInfo.DomainInfoRole != null)
                    {
                        if (groupInfo.DomainInfoRole.Role != null)
                        {
                            // Uses the DomainInfo Guid when present. Otherwise it falls back to
                            // the group's owner domain.
                            Guid? domainGuid = groupInfo.DomainInfoRole.DomainInfo == null ? groupInfo.OwnerContext_Domain : groupInfo.DomainInfoRole.DomainInfo.Guid;
                            if (domainGuid == null)
                            {
                                throw new DomainException(DomainExceptionType.DomainStoreErrorException, "Domain not found");
                            }

                            // Only an existing role row is updated, and a missing row fails the
                            // check below instead of being created.
                            using (MySqlCommand cmd = new MySqlCommand($"update t_domain_group_role set role = @role where `group` = @group and domain = @domain", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@role", (uint)groupInfo.DomainInfoRole.Role.Value);
                                cmd.Parameters.AddWithValue("@group", groupInfo.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@domain", domainGuid.Value.ToByteArray());
                                var affectedRows = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                                if (affectedRows != 1)
                                {
                                    throw new DomainException(DomainExceptionType.DomainStoreErrorException, "Update operation didn't affect no one row");
                                }
                            }
                        }
                    }

                    if (!isTransactionSet)
                    {
                        // Commits only when this method owns the transaction, after all three
                        // parts have succeeded.
                        this.CommitTransaction(transactionName);
                    }
                }
                catch (DomainException de)
                {
                    // Both handlers roll back an owned transaction. A MySqlException is then
                    // wrapped, while a DomainException is rethrown as it is.
                    if (!isTransactionSet)
                    {
                        this.RollbackTransaction(transactionName);
                    }
                    throw de;
                }
                catch (MySqlException me)
                {
                    if (!isTransactionSet)
                    {
                        this.RollbackTransaction(transactionName);
                    }
                    throw new DomainException(DomainExceptionType.DomainStoreErrorException, me);
                }
            }
        }

        /// <summary>
        /// Sets the role of a group in one domain, and exactly one existing t_domain_group_role row
        /// must match. No transaction is started here, so without a caller transaction the single
        /// UPDATE runs on the borrowed connection alone.
        /// </summary>
        public async Task ChangeGroupDomainRoleAsync(GroupInfo groupInfo, DomainInfoRole domainInfoRole, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (new StoreStatisticsOperator(transactionName, "ChangeGroupDomainRole"))
            {
                try
                {
                    // Assigned inside the try so the finally block sees the real value even if
                    // GetConn throws.
                    isTransactionSet = IsTransactionSet(transactionName);

                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    // Validation runs after the connection is taken. On failure, the finally block
                    // still closes that connection when it is not shared.
                    if (domainInfoRole.DomainInfo == null || domainInfoRole.DomainInfo.Guid == null || groupInfo.Guid == null || domainInfoRole.Role == null)
                    {
                        throw new DomainException(DomainExceptionType.DomainStoreErrorException, "Input data in domainInfoRole and groupInfo can't be null");
                    }

                    using (MySqlCommand cmd = new MySqlCommand($"update t_domain_group_role set Role = @Role where `Group` = @Group and Domain = @Domain", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Domain", domainInfoRole.DomainInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Role", (uint)domainInfoRole.Role.Value);
                        var affectedRows = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        // Zero or several matching rows both raise an error. No insert is
                        // attempted for a missing pair.
                        if (affectedRows != 1)
                        {
                            throw new DomainException(DomainExceptionType.DomainStoreErrorException, "Update operation didn't affect no one row");
                        }
                    }
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (MySqlException me)
                {
                    throw new DomainException(DomainExceptionType.DomainStoreErrorException, me);
                }
                finally
                {
                    // Closes and disposes the connection only outside a caller's transaction, as
                    // the single-query readers above do.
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
    }
}
