/*
 * Reads groups from the v_group view into GroupInfo objects. The query can be narrowed to one
 * domain or one group guid; without a group guid it uses caller filters, sort order and paging
 * instead. The query runs on the named transaction's connection, or on a new transaction that the
 * method starts and commits itself. After the row reader is closed, the same connection serves
 * follow-up lookups: domain details, permission diff rows from t_group_permissions_diff, and
 * recursive calls that build parent and child group trees. A per-async-flow set of group guids on
 * the current tree path is shared by those recursive calls and stops cycles in the group links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using RALROVO.Domain2.Store.MariaDB.Helpers;
using RALROVO.Domain2.Store.MariaDB.Extensions;

using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Exception;

using MySql.Data.MySqlClient;
using RALROVO.Domain2.Shared.Api;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData : I_DS_API_InternalStore
    {
        // Groups on the current tree-loading path of one GetGroupInfoAsync call chain.
        private static readonly System.Threading.AsyncLocal<HashSet<Guid>> groupTreeLoadPath = new System.Threading.AsyncLocal<HashSet<Guid>>();

        /// <summary>
        /// Returns a list that may be empty but is never null. When groupGuid is given, filter,
        /// orderBy and the paging bounds are ignored, while domainGuid applies in both cases. A
        /// MySqlException is rethrown wrapped as a DomainException of type StoreError.
        /// </summary>
        public async Task<List<GroupInfo>> GetGroupInfoAsync(Guid? domainGuid = null, Guid? groupGuid = null,
                   IDictionary<string, string> filter = null, IDictionary<string, string> orderBy = null,
                    uint? pageFrom = null, uint? pageTo = null,
                    bool includingPermissions = true, bool includingDomainInfoDetail = true, bool includingParentTree = false, bool includingChildTree = false,
                   string transactionName = null, Shared.DataModel.Audit.AuditMessageContext auditMessageCtx = null)
        {
            List<GroupInfo> res = new List<GroupInfo>();
            // Only the outermost call of a flow creates the set. Nested calls made from here
            // inherit the AsyncLocal value and find it non-null, so they check and extend the same
            // set.
            if (groupTreeLoadPath.Value == null)
                groupTreeLoadPath.Value = new HashSet<Guid>();

            // A transaction opened by the caller is reused as it is; this call commits only a
            // transaction it starts itself.
            bool ownTransaction = IsTransactionSet(transactionName) == false;

            if (ownTransaction)
            {
                // The name is GetGroupInfoAsync, an underscore and a fresh guid, so each call that
                // opens its own transaction gets a distinct name.
                transactionName = $"{nameof(GetGroupInfoAsync)}_{Guid.NewGuid().ToString()}";
                StartTransaction(transactionName, true);
            }

            using (StoreStatisticsOperator stats = new StoreStatisticsOperator(transactionName, "GetGroupInfo"))
            {
                try
                {
                    // Columns selected: Domain and Role first, then every GroupDetail key, then
                    // Guid if it is not yet listed, then Created and LastModified.
                    List<string> selColKeys = new List<string>();
                    selColKeys.Add(nameof(GroupInfo.GroupInfoKeys.Domain));
                    selColKeys.Add(nameof(GroupInfo.GroupInfoKeys.Role));

                    selColKeys.AddRange(DataModelHelpers.EnumGetValues<GroupDetail.GroupDetailKeys>().Select(el => el.ToString()));
                    // special columns to select 
                    if (selColKeys.Contains(nameof(GroupInfo.GroupInfoKeys.Guid)) == false)
                        selColKeys.Add(nameof(GroupInfo.GroupInfoKeys.Guid));
                    selColKeys.Add(nameof(GroupInfo.GroupInfoKeys.Created));
                    selColKeys.Add(nameof(GroupInfo.GroupInfoKeys.LastModified));

                    Dictionary<string, int> selColOrderInRow;

                    // selColOrderInRow receives each selected column's position in the result row.
                    // The row parsing below looks columns up by name through this map.
                    var sql = MariaDBHelpers.GetSelectBaseString("v_group", selColKeys, out selColOrderInRow);


                    List<MySqlParameter> queryParams = new List<MySqlParameter>();

                    // Guids are bound in their ToByteArray binary form. Each condition starts with
                    // "and", so it extends the condition that the base select string already ends
                    // with.
                    if (domainGuid != null)
                    {
                        sql.Append(" and domain = @domain");
                        queryParams.Add(new MySqlParameter("@domain", domainGuid.Value.ToByteArray()));
                    }

                    // A lookup by guid targets a single group, so filters, ordering and paging are
                    // built only in the else branch.
                    if (groupGuid != null)
                    {
                        sql.Append(" and guid = @guid");
                        queryParams.Add(new MySqlParameter("@guid", groupGuid.Value.ToByteArray()));
                    }
                    else
                    {
                        if (filter != null && filter.Count > 0)
                        {
                            foreach (var el in filter)
                            {
                                // Entries with a null or empty value add nothing.
                                if (string.IsNullOrEmpty(el.Value) == false)
                                {
                                    Tuple<string, MySqlParameter> filterTuple = null;

                                    // Every key is tried first as a GroupDetail key and then,
                                    // independently, as a DomainInfoRole key below. A key matching
                                    // neither prefix is ignored.
                                    if (MariaDBHelpers.TryParseEnumForFilterOrOrderBy<Shared.DataModel.GroupDetail.GroupDetailKeys>("GroupDetail.", el.Key, out var dom_det_key))
                                    {
                                        switch (dom_det_key)
                                        {
                                            case GroupDetail.GroupDetailKeys.Name:
                                            case GroupDetail.GroupDetailKeys.Description:
                                            case GroupDetail.GroupDetailKeys.Tags:
                                                filterTuple = MariaDBHelpers.GetFilterStringParam(dom_det_key.ToString(), el.Value);
                                                sql.Append(filterTuple.Item1); queryParams.Add(filterTuple.Item2);
                                                break;
                                            case GroupDetail.GroupDetailKeys.IsActive:
                                                filterTuple = MariaDBHelpers.GetFilterBoolParam(dom_det_key.ToString(), el.Value);
                                                sql.Append(filterTuple.Item1); queryParams.Add(filterTuple.Item2);
                                                break;
                                            case GroupDetail.GroupDetailKeys.State:
                                                // A State value that is not a defined
                                                // GroupDetailKeys_State member adds no condition, so
                                                // it is ignored rather than rejected. A defined
                                                // value is compared as its unsigned number.
                                                GroupDetail.GroupDetailKeys_State filter_ddm_det_key = default(GroupDetail.GroupDetailKeys_State);
                                                if (el.Value.TryParseToEnumIfDefined<GroupDetail.GroupDetailKeys_State>(ref filter_ddm_det_key))
                                                {
                                                    filterTuple = MariaDBHelpers.GetFilterNumberParam(dom_det_key.ToString(), ((uint)filter_ddm_det_key).ToString());
                                                    sql.Append(filterTuple.Item1); queryParams.Add(filterTuple.Item2);
                                                }
                                                break;
                                            case GroupDetail.GroupDetailKeys.Created:
                                            case GroupDetail.GroupDetailKeys.LastModified:
                                            case GroupDetail.GroupDetailKeys.ValidFrom:
                                            case GroupDetail.GroupDetailKeys.ValidTo:
                                                // GetFilterDateParam may return null, and in that
                                                // case no date condition is added.
                                                filterTuple = MariaDBHelpers.GetFilterDateParam(dom_det_key.ToString(), el.Value);
                                                if (filterTuple != null)
                                                {
                                                    sql.Append(filterTuple.Item1); queryParams.Add(filterTuple.Item2);
                                                }
                                                break;
                                        }
                                    }

                                    // Only the Role key of DomainInfoRole can be filtered, and
                                    // only with a defined role value, which is compared
                                    // numerically like State.
                                    DomainInfoRole.DomainInfoRoleKeys_Role filter_role_key = default(DomainInfoRole.DomainInfoRoleKeys_Role);
                                    if (MariaDBHelpers.TryParseEnumForFilterOrOrderBy<DomainInfoRole.DomainInfoRoleKeys>("DomainInfoRole.", el.Key, out var dom_role_key) &&
                                        dom_role_key == DomainInfoRole.DomainInfoRoleKeys.Role &&
                                        el.Value.TryParseToEnumIfDefined<DomainInfoRole.DomainInfoRoleKeys_Role>(ref filter_role_key))
                                    {
                                        filterTuple = MariaDBHelpers.GetFilterNumberParam(dom_role_key.ToString(), ((uint)filter_role_key).ToString());
                                        sql.Append(filterTuple.Item1); queryParams.Add(filterTuple.Item2);
                                    }
                                }
                            }
                        }

                        // Each entry adds one part for whichever prefixed key it parses as. The
                        // parts are joined with commas in the dictionary's enumeration order, and
                        // that order decides sort priority.
                        List<string> orderbyParamsString = new List<string>();
                        if (orderBy != null && orderBy.Count > 0)
                        {
                            foreach (var el in orderBy)
                            {
                                if (string.IsNullOrEmpty(el.Value) == false)
                                {
                                    if (MariaDBHelpers.TryParseEnumForFilterOrOrderBy<GroupDetail.GroupDetailKeys>("GroupDetail.", el.Key, out var dom_key))
                                        orderbyParamsString.Add(MariaDBHelpers.GetOrderByParam(dom_key.ToString(), el.Value));
                                    if (MariaDBHelpers.TryParseEnumForFilterOrOrderBy<DomainInfoRole.DomainInfoRoleKeys>("DomainInfoRole.", el.Key, out var dom_role_key))
                                        orderbyParamsString.Add(MariaDBHelpers.GetOrderByParam(dom_role_key.ToString(), el.Value));
                                }
                            }
                        }
                        if (orderbyParamsString.Count > 0)
                            sql.Append(" order by ").Append(string.Join(",", orderbyParamsString));

                        // Paging is applied last, after any order by clause has been appended.
                        MariaDBHelpers.AddPaging(pageFrom, pageTo, ref sql);
                    }



                    // Item1 is the connection and Item2 the transaction registered under
                    // transactionName. Every query in this call, including those of the nested
                    // calls, runs on them.
                    var conTrans = GetConn(transactionName);

                    MySqlConnection con = conTrans.Item1;
                    MySqlTransaction trans = conTrans.Item2;

                    using (var cmd = new MySqlCommand(sql.ToString(), con, trans))
                    {
                        cmd.Parameters.AddRange(queryParams.ToArray());

                        // The reader is closed in finally before any further command runs on this
                        // connection, since a MySQL connection supports only one open reader at a
                        // time.
                        var rdr = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
                        try
                        {
                            while (await rdr.ReadAsync())
                            {
                                GroupInfo item = new GroupInfo();

                                item.GroupDetail = new GroupDetail();
                                // Both models read their own fields out of the same row through
                                // selColOrderInRow.
                                await item.ParseReaderRowToModel(rdr, selColOrderInRow);
                                await item.GroupDetail.ParseReaderRowToModel(rdr, selColOrderInRow);

                                item.DomainInfoRole = new DomainInfoRole();
                                // Role is stored as text and parsed into the role enum. The domain
                                // column fills both DomainInfoRole.Guid and OwnerContext_Domain.
                                item.DomainInfoRole.Role = MariaDBHelpers.TryParseEnum<DomainInfoRole.DomainInfoRoleKeys_Role>(nameof(item.DomainInfoRole.Role), rdr.GetString(selColOrderInRow[nameof(item.DomainInfoRole.Role)]));
                                item.DomainInfoRole.Guid = rdr.GetGuid(selColOrderInRow[nameof(item.DomainInfoRole.Domain)]);

                                item.OwnerContext_Domain = rdr.GetGuid(selColOrderInRow[nameof(GroupInfo.GroupInfoKeys.Domain)]);

                                res.Add(item);
                            }
                        }
                        finally
                        {
                            rdr.Close();
                        }




                        // Runs one domain-detail lookup per group in the same transaction and
                        // takes its first entry, so that lookup must return at least one element
                        // for each group's domain.
                        if (includingDomainInfoDetail)
                        {
                            foreach (var el in res)
                            {
                                el.DomainInfoRole.DomainInfo = (await GetDomainInfoDetailAsync(el.OwnerContext_Domain, transactionName: transactionName, auditMessageCtx: auditMessageCtx))[0];
                            }
                        }

                        if (includingPermissions)
                        {
                            // Result columns are read by position: 0 is Permission, 1 is Domain
                            // and 2 is State.
                            string sqlPermDiff = "select Permission, Domain, State from t_group_permissions_diff where `Group` = @Group";

                            foreach (var el in res)
                            {
                                el.PermissionInfo_Diff = new List<PermissionInfo>();

                                // Each group gets its own command. The shared reader variable is
                                // reassigned and closed after each group's rows.
                                using (var cmdPermDiff = new MySqlCommand(sqlPermDiff.ToString(), con, trans))
                                {
                                    cmdPermDiff.Parameters.AddWithValue("@Group", el.Guid.Value.ToByteArray());

                                    rdr = await cmdPermDiff.ExecuteReaderAsync().ConfigureAwait(false);
                                    try
                                    {
                                        while (await rdr.ReadAsync())
                                        {
                                            // Every diff entry gets StandardFlag_1, with the
                                            // owning group as SourceId and the group's domain as
                                            // owner context.
                                            var p = new PermissionInfo()
                                            {
                                                Guid = rdr.GetGuid(0),
                                                Domain = rdr.GetGuid(1),

                                                Flag = PermissionInfo.PermissionInfoKeys_Flag.StandardFlag_1,
                                                State = MariaDBHelpers.TryParseEnum<PermissionInfo.PermissionInfoKeys_State>(nameof(PermissionInfo.State), rdr.GetString(2)),
                                                SourceId = el.Guid,

                                                OwnerContext_Domain = el.OwnerContext_Domain
                                            };

                                            el.PermissionInfo_Diff.Add(p);
                                        }
                                    }
                                    finally
                                    {
                                        rdr.Close();
                                    }
                                }
                            }
                        }
                    }


                    // Example of the cycle guard: A's parent is B, and B's parent is A. While A's
                    // parents load, A is on the path. B's nested call adds B, finds A on the path
                    // and skips it. So A gets parent B, and B ends with an empty parent list.
                    if (includingParentTree)
                    {
                        foreach (var el in res)
                        {
                            el.ParentGroups = new List<GroupInfo>();

                            var p_d = await GetGroupParentGroupsAsync(el.Guid.Value, transactionName, auditMessageCtx);
                            // The guid is added only around the loop over this group's links and
                            // removed afterwards. The set therefore holds just the current path,
                            // and a group reached through two separate branches is still loaded in
                            // both.
                            groupTreeLoadPath.Value.Add(el.Guid.Value);
                            foreach (var d_d in p_d)
                            {
                                if (groupTreeLoadPath.Value.Contains((Guid)d_d.Item1))
                                    continue;
                                // The recursion passes only includingParentTree. Parents therefore
                                // carry their own parent chain but no child tree, and they reuse
                                // this call's transaction. Groups already on the current path are
                                // skipped, so a cycle in the group links ends.
                                var parent = await GetGroupInfoAsync(groupGuid: d_d.Item1, includingPermissions: includingPermissions, includingDomainInfoDetail: includingDomainInfoDetail, includingParentTree: true, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                                // A linked group that does not come back as exactly one row is
                                // left out of the list.
                                if (parent != null && parent.Count == 1)
                                {
                                    // Item2 of each link is recorded as ContextRelationCreated on
                                    // the loaded group.
                                    parent[0].ContextRelationCreated = d_d.Item2;
                                    el.ParentGroups.Add(parent[0]);
                                }
                            }
                            groupTreeLoadPath.Value.Remove(el.Guid.Value);
                        }
                    }

                    // This mirrors the parent tree. Children are loaded recursively with only
                    // includingChildTree set, so each carries its own child chain but no parents.
                    if (includingChildTree)
                    {
                        foreach (var el in res)
                        {
                            el.ChildGroups = new List<GroupInfo>();

                            var p_d = await GetGroupGroupsAsync(el.Guid.Value, transactionName, auditMessageCtx);
                            groupTreeLoadPath.Value.Add(el.Guid.Value);
                            foreach (var d_d in p_d)
                            {
                                if (groupTreeLoadPath.Value.Contains((Guid)d_d.Item1))
                                    continue;
                                var child = await GetGroupInfoAsync(groupGuid: d_d.Item1, includingPermissions: includingPermissions, includingDomainInfoDetail: includingDomainInfoDetail, includingChildTree: true, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                                if (child != null && child.Count == 1)
                                {
                                    child[0].ContextRelationCreated = d_d.Item2;
                                    el.ChildGroups.Add(child[0]);
                                }
                            }
                            groupTreeLoadPath.Value.Remove(el.Guid.Value);
                        }
                    }
                }
                catch (DomainException dex)
                {
                    throw dex;
                }
#pragma warning disable CA1031 // Do not catch general exception types
                catch (MySqlException mex)
                {
                    // Driver errors reach callers as StoreError DomainExceptions that carry the
                    // original exception. Other exception types propagate as they are.
                    throw new DomainException(DomainExceptionType.StoreError, mex);
                }
                finally
                {
                    // The commit sits in finally, so it runs whether the body completed or threw.
                    // It applies only to a transaction this call started; nested calls receive the
                    // name from here and leave committing to this call.
                    if (ownTransaction)
                        CommitTransaction(transactionName);
                }
#pragma warning restore CA1031 // Do not catch general exception types

                // The return sits inside the using block, so the statistics operator is disposed
                // after the result is produced.
                return res;
            }
        }
    }
}
