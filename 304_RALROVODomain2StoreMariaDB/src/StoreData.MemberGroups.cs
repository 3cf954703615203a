using RALROVO.Core.LogProvider;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store.MariaDB.Api.DataStorage;
using RALROVO.StatServer.Shared;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB
{
    /// <summary>
    /// Platform specific store implementation
    /// </summary>
    internal partial class StoreData : I_DS_API_InternalStore
    {
        public async Task<List<GroupInfo>> GetMemberGroupInfosAsync(
            string transactionName,
            Guid? domainGuid,
            Guid? groupGuid,
            Dictionary<string, string> filter,
            Dictionary<string, string> orderBy,
            uint? pageFrom,
            uint? pageTo,
            bool includingDomainInfoDetail,
            AuditMessageCtx auditMessageCtx,
            bool includingPermissions,
            bool includingParentTree,
            bool includingChildTree)
        {
            List<GroupInfo> result = new List<GroupInfo>();

            // The statistics operator receives every group in the second pass, after the reader
            // has closed.
            StoreStatisticsOperator storeStatisticsOperator = new StoreStatisticsOperator(
                domainGuid,
                groupGuid,
                filter,
                orderBy,
                pageFrom,
                pageTo);

            Dictionary<string, int> groupGuid2idx = new Dictionary<string, int>();

            using (MySqlConnection connection = new MySqlConnection(StoreStatement.storeConnectionString))
            {
                await connection.OpenAsync();

                // Every query, including the domain detail and subscription lookups, runs on this
                // one transaction, so they all read with the same isolation level. The transaction
                // is never committed and is rolled back when it is disposed, which is harmless
                // because it only reads.
                using (MySqlTransaction transaction = connection.BeginTransaction(StoreStatement.storeIsolationLevel))
                {
                    using (MySqlCommand command = new MySqlCommand(
                        StoreStatement.GetSelectMemberGroupInfosSqlStatement(
                        domainGuid, 
                        groupGuid,
                        filter,
                        orderBy,
                        pageFrom,
                        pageTo),
                        connection,
                        transaction))
                    {
                        // Parameters must be bound with the same arguments that built the
                        // statement text, so that the placeholders in the text match the
                        // parameters supplied.
                        StoreStatement.SetSelectMemberGroupInfosParameters(
                            command,
                            domainGuid,
                            groupGuid,
                            filter,
                            orderBy,
                            pageFrom,
                            pageTo);

                        logger.LogDebug(
                            transactionName,
                            "GetMemberGroupInfosAsync",
                            command.CommandText);

                        // ConfigureAwait(false) only applies to this await; the later awaits
                        // without it may still resume on the captured context.
                        var asyncReader = await command.ExecuteReaderAsync().ConfigureAwait(continueOnCapturedContext: false);

                        using (var reader = (DbDataReader)asyncReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                GroupInfo groupInfo = new GroupInfo();

                                // NOTE: IMPORTANT!!! - This mapping must exactly fit the selection
                                // defined in StoreStatement.GetSelectMemberGroupInfosSqlStatement!

                                groupInfo.GroupGuid = (Guid)reader["GroupGuid"];
                                groupInfo.DomainGuid = (Guid)reader["DomainGuid"];
                                groupInfo.MemberGuid = (Guid)reader["MemberGuid"];
                                groupInfo.GroupPath = (string)reader["GroupPath"];
                                groupInfo.DomainPath = (string)reader["DomainPath"];
                                groupInfo.Name = (string)reader["Name"];
                                // A NULL count maps to 0. The column is read as Int64 and narrowed
                                // to uint unchecked, so a value above uint.MaxValue wraps around.
                                groupInfo.TotalMemberCount = reader["TotalMemberCount"].GetType() == typeof(DBNull) ? (uint)0 : (uint)(Int64)reader["TotalMemberCount"];
                                groupInfo.GroupSubType = (string)reader["GroupSubType"];

                                result.Add(groupInfo);
                            }
                        }
                    }

                    // Domain details are loaded one group at a time on the same connection and
                    // transaction, so this costs one extra round trip per group when
                    // includingDomainInfoDetail is set.
                    foreach (GroupInfo groupInfo in result)
                    {
                        if (includingDomainInfoDetail)
                        {
                            // Fill all related domain info details in the list
                            // [this is an integral part of the GroupInfo result since every group info
                            //  instance must carry all information about all the domain IDs it belongs to]

                            groupInfo.DomainInfoDetails = await this.GetDomainInfoDetailsAsync(
                                transactionName,
                                groupInfo.DomainGuid,
                                connection,
                                transaction);
                        }

                        // The key is GroupGuid.ToString(), the same text the subscription loop
                        // reads back from the "Guid" column; Dictionary.Add throws if the first
                        // query returns the same group twice, so the selection must yield one row
                        // per group. IndexOf is a linear search, so building this map costs
                        // quadratic time in the result size.
                        groupGuid2idx.Add(groupInfo.GroupGuid.ToString(), result.IndexOf(groupInfo));

                        storeStatisticsOperator.HandleGroupInfo(groupInfo);
                    }

                    // Optionally fill all related domain info details in the list
                    // [this is an integral part of the GroupInfo result since every group info
                    //  instance must carry all information about all the domain IDs it belongs to]
                    //
                    // NOTE: The below will append the global role information to the existing list of
                    // groupInfo.DomainInfoDetails that was filled above if the flag is also set above!

                    if (includingPermissions)
                    {
                        // Get the global domain info's group information

                        DomainInfo globalDomainInfo = await this.GetGlobalDomainInfoAsync(
                            transactionName,
                            auditMessageCtx).ConfigureAwait(continueOnCapturedContext: false);

                        // See if we are allowed to read the global domain info's group information

                        bool isRoleGlobalDomainReadAllowed = await this.GetEffectivePermissionAsync(
                            transactionName,
                            globalDomainInfo.DomainGuid,
                            null,
                            null,
                            Domain2.Shared.Config.SystemDomain.READ.PERMISSION_NAME_STRING,
                            resultOnNoPermission: true,
                            auditMessageCtx);

                        // A single permission check covers the whole result set, and
                        // resultOnNoPermission: true makes read allowed when no permission entry
                        // exists.
                        if (isRoleGlobalDomainReadAllowed)
                        {
                            // Add "to all the given entries in result set"...

                            foreach (GroupInfo groupInfo in result)
                            {
                                // This assumes DomainInfoDetails is already a list. When
                                // includingDomainInfoDetail is false the loop above never assigns
                                // it, so this line depends on GroupInfo creating the list itself.
                                groupInfo.DomainInfoDetails.Add(
                                    new DomainInfoDetail(
                                        globalDomainInfo.DomainGuid,
                                        globalDomainInfo.DomainPath,
                                        globalDomainInfo.Name,
                                        DomainInfoRole.Read,
                                        DomainInfoVisualKind.EffectivePermission));

                                // Now iterate to the corresponding group's domain information detail list
                                // to add the inherited global read role for reading the group's other roles
                                // since this has not been explicitly inherited in the database as separate 
                                // rows with role permissions...

                                foreach (DomainInfoDetail dcDetail in groupInfo.DomainInfoDetails)
                                {
                                    // ...if the domain info's group belongs to the global domain we have
                                    // to add that global 'read' role to all domain info details that a 
                                    // 'read' is possible for since within our permission system every global 
                                    // role wants to be read within every other domains by definition...

                                    if (dcDetail.DomainGuid != groupInfo.DomainGuid && dcDetail.DomainGuid != globalDomainInfo.DomainGuid)
                                    {
                                        // Only details for domains other than the group's own
                                        // domain and the global domain get the inherited global
                                        // read visual; the global entry just added above is
                                        // skipped by the second condition, so it never gets a
                                        // visual of its own.
                                        dcDetail.DomainInfoVisualCollection.AddLast(
                                            new DomainInfoVisual(
                                                globalDomainInfo.DomainGuid,
                                                globalDomainInfo.DomainPath,
                                                globalDomainInfo.Name,
                                                DomainInfoRole.Read,
                                                DomainInfoVisualKind.EffectivePermission));
                                    }
                                }
                            }
                        }
                    }

                    // Both tree flags only trigger the subscription lookup here; they make no
                    // difference beyond that in this method.
                    if (includingParentTree || includingChildTree)
                    {
                        // Optionally query all the groups subscription data afterwards

                        // Write all group guids within our group result into a single csv list...

                        System.Text.StringBuilder guidListTextBuilder = new System.Text.StringBuilder();

                        foreach (GroupInfo group in result)
                        {
                            if (guidListTextBuilder.Length > 0)
                                guidListTextBuilder.Append(',');

                            // Each guid is wrapped in single quotes so the list can be placed
                            // inside an SQL IN() clause, e.g. 'a1...','b2...'. The text comes from
                            // Guid.ToString(), so it contains only hex digits and hyphens.
                            guidListTextBuilder.Append('\'');
                            guidListTextBuilder.Append(group.GroupGuid.ToString());
                            guidListTextBuilder.Append('\'');
                        }

                        // ...and execute a single query to find all subscriptions of all groups with 
                        // just a single SQL query by using the generated csv-guid list within our
                        // SQL IN() operator...

                        string guidListText = guidListTextBuilder.ToString();

                        // The list is empty when the first query returned no groups; skipping the
                        // query avoids sending an empty IN() list to the server.
                        if (
                            guidListText != null &&
                            guidListText.Length > 0)
                        {
                            // The command is not disposed here; it is released only when the
                            // connection's using block ends.
                            MySqlCommand guidsSubsCommand = new MySqlCommand(
                                StoreStatement.GetSelectGuidAndSubscriptionDateByGuidListSqlStatement(guidListText),
                                connection,
                                transaction);

                            logger.LogDebug(
                                transactionName,
                                "GetMemberGroupInfosAsync",
                                guidsSubsCommand.CommandText);

                            var guidsSubsAsyncReader = await guidsSubsCommand.ExecuteReaderAsync().ConfigureAwait(continueOnCapturedContext: false);

                            using (var reader = (DbDataReader)guidsSubsAsyncReader)
                            {
                                while (await reader.ReadAsync())
                                {
                                    // NOTE: IMPORTANT!!! - This mapping must exactly fit the selection
                                    // defined in StoreStatement.GetSelectGuidAndSubscriptionDateByGuidListSqlStatement!

                                    var guidText = reader["Guid"].ToString();
                                    // A NULL "dt" means the group has no subscription. In that
                                    // case HasSubscription is false and Subscription stays null
                                    // instead of failing the DateTime cast.
                                    var hasSubscription = reader["dt"].GetType() != typeof(DBNull);
                                    var subscription = (DateTime?)(hasSubscription ? reader["dt"] : null);
                                    // The indexer throws KeyNotFoundException if the returned guid
                                    // text differs in format from Guid.ToString() (lowercase,
                                    // hyphenated) or names a group outside the result, so the
                                    // statement must only return guids from the given list in that
                                    // form.
                                    var groupIdx = groupGuid2idx[guidText];

                                    result[groupIdx].HasSubscription = hasSubscription;
                                    result[groupIdx].Subscription = subscription;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
