/*
 * Reads users from the v_user view, optionally narrowed to one domain and one user, and returns
 * them as UserInfoBase models. The select list depends on which parts of the model the caller asks
 * for. Filter and order-by entries are matched against known column enums, and MariaDBHelpers
 * turns each one into SQL fragments and parameters before paging is appended. Each row becomes a
 * UserInfoBase with its DomainInfoRole and optional sub-models. Domain detail and permission
 * differences can then be loaded per user, with further queries on the same connection and
 * transaction. If no transaction name is given, the method opens its own auto-commit transaction
 * and commits it in the finally block.
 */
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Contract.Stat;
using RALROVO.Domain2.Shared.Contract.Stat.Anime;
using RALROVO.Domain2.Shared.Contract.Stat.Manga;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.DataModel.Stat.Anime;
using RALROVO.Domain2.Shared.DataModel.Stat.Manga;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Exception.Api;
using RALROVO.Domain2.Shared.Exception.I18N.Api;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using RALROVO.StatServer.Shared.Enum;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// When userGuid is given, filter, orderBy and paging are not applied at all; only the
        /// domain and guid conditions narrow the query. Filter and order-by entries with a null or
        /// empty value are skipped, and so are keys that match none of the handled fields.
        /// </summary>
        public async Task<List<UserInfoBase>> GetUserInfoBaseAsync(Guid? domainGuid, Guid? userGuid, bool includingUserInfoBaseData, bool includingUserInfoDetail, bool includingDomainInfoDetail, bool includingPermissions, Dictionary<string, string> filter, Dictionary<string, string> orderBy, uint? pageFrom, uint? pageTo, string transactionName = null, AuditMessageContext auditMessageCtx = null)
        {
            List<UserInfoBase> result = new List<UserInfoBase>();

            // A caller-supplied transaction is joined as it is. Otherwise a private one is named
            // from the method name plus a fresh Guid, so that concurrent calls never share a name.
            bool isTransaction = this.IsTransactionSet(transactionName);
            if (!isTransaction)
            {
                transactionName = "GetUserInfoBaseAsync_" + Guid.NewGuid().ToString();
                this.StartTransaction(transactionName, autoCommit: true);
            }

            // The statistics scope is keyed by the transaction name and the operation label, and
            // it is disposed when the block ends, whether it ends normally or by an exception.
            using (new StoreStatisticsOperator(transactionName, "GetUserInfoBase"))
            {
                try
                {
                    // Columns are collected in a fixed order: detail columns when requested, then
                    // Domain and Role, then base data columns when requested, then Guid if it is
                    // still missing.
                    List<string> selectColumn = new List<string>();
                    if (includingUserInfoDetail)
                    {
                        foreach (UserInfoDetail.UserInfoDetailKeys key in DataModelHelpers.EnumGetValues<UserInfoDetail.UserInfoDetailKeys>())
                        {
                            selectColumn.Add(key.ToString());
                        }
                    }

                    // Domain and Role are always selected because row parsing reads them
                    // unconditionally through reader_ordinal. Without them, those dictionary
                    // lookups would throw KeyNotFoundException.
                    selectColumn.Add(nameof(DomainInfoRole.DomainInfoRoleKeys.Domain));
                    selectColumn.Add(nameof(DomainInfoRole.DomainInfoRoleKeys.Role));

                    if (includingUserInfoBaseData)
                    {
                        foreach (UserInfoBaseData.UserInfoBaseDataKeys key in DataModelHelpers.EnumGetValues<UserInfoBaseData.UserInfoBaseDataKeys>())
                        {
                            // The Unknown member of the enum is never added to the select list.
                            if (key != UserInfoBaseData.UserInfoBaseDataKeys.Unknown)
                            {
                                selectColumn.Add(key.ToString());
                            }
                        }
                    }

                    // Guid is needed for OwnerContext_User and as the parameter of the permission
                    // query. The Contains check keeps it from being selected twice if an enum list
                    // already added it.
                    if (!selectColumn.Contains(nameof(UserInfoBase.UserInfoBaseKeys.Guid)))
                    {
                        selectColumn.Add(nameof(UserInfoBase.UserInfoBaseKeys.Guid));
                    }


                    // Besides the select text, reader_ordinal maps each selected column name to
                    // its reader index, and all later GetGuid and GetString calls go through this
                    // map. Every later condition is appended to this builder as an " and ..."
                    // fragment.
                    StringBuilder query = MariaDBHelpers.GetSelectBaseString("v_user", selectColumn, out Dictionary<string, int> reader_ordinal);
                    List<MySqlParameter> queryParam = new List<MySqlParameter>();
                    if (domainGuid != null)
                    {
                        query.Append(" and domain = @domain");
                        // Guids are bound as the bytes from Guid.ToByteArray, whose layout is the
                        // .NET mixed-endian one, so the stored values must have been written with
                        // the same conversion to match.
                        queryParam.Add(new MySqlParameter("@domain", domainGuid.Value.ToByteArray()));
                    }
                    // A single-user lookup bypasses the whole else branch, including ordering and
                    // paging.
                    if (userGuid != null)
                    {
                        query.Append(" and guid = @guid");
                        queryParam.Add(new MySqlParameter("@guid", userGuid.Value.ToByteArray()));
                    }
                    else
                    {
                        // Each filter key carries a model prefix such as "UserInfoDetail.". The
                        // key is tried against all three prefixes in turn, and a recognized field
                        // adds one condition plus one parameter.
                        if (filter != null && filter.Count > 0)
                        {
                            foreach (var f in filter)
                            {
                                if (!String.IsNullOrEmpty(f.Value))
                                {
                                    Tuple<string, MySqlParameter> param = null;
                                    if (MariaDBHelpers.TryParseEnumForFilterOrOrderBy("UserInfoDetail.", f.Key, out UserInfoDetail.UserInfoDetailKeys enumValue_UserInfoDetail))
                                    {
                                        switch (enumValue_UserInfoDetail)
                                        {
                                            // Mail and TelephoneNumber are matched through the
                                            // string filter helper, and the three date fields
                                            // through the date filter helper. Any other detail
                                            // field produces no condition.
                                            case UserInfoDetail.UserInfoDetailKeys.Mail:
                                            case UserInfoDetail.UserInfoDetailKeys.TelephoneNumber:
                                                param = MariaDBHelpers.GetFilterStringParam(enumValue_UserInfoDetail.ToString(), f.Value);
                                                break;
                                            case UserInfoDetail.UserInfoDetailKeys.DateOfBirth:
                                            case UserInfoDetail.UserInfoDetailKeys.LastPasswordChange:
                                            case UserInfoDetail.UserInfoDetailKeys.AccountExpires:
                                                param = MariaDBHelpers.GetFilterDateParam(enumValue_UserInfoDetail.ToString(), f.Value);
                                                break;
                                        }

                                        if (param != null)
                                        {
                                            query.Append(param.Item1);
                                            queryParam.Add(param.Item2);
                                        }
                                    }
                                    if (MariaDBHelpers.TryParseEnumForFilterOrOrderBy("UserInfoBaseData.", f.Key, out UserInfoBaseData.UserInfoBaseDataKeys enumValue_UserInfoBaseData))
                                    {
                                        switch (enumValue_UserInfoBaseData)
                                        {
                                            case UserInfoBaseData.UserInfoBaseDataKeys.Mail:
                                            case UserInfoBaseData.UserInfoBaseDataKeys.BindingQQ:
                                            case UserInfoBaseData.UserInfoBaseDataKeys.BindingQQName:
                                            case UserInfoBaseData.UserInfoBaseDataKeys.Nickname:
                                            case UserInfoBaseData.UserInfoBaseDataKeys.Comment:
                                                param = MariaDBHelpers.GetFilterStringParam(enumValue_UserInfoBaseData.ToString(), f.Value);
                                                break;
                                            // The State text must parse to a defined enum member.
                                            // It is then compared as its numeric value, so a
                                            // member whose underlying value is 2 becomes the
                                            // number filter "2". Text that does not parse adds no
                                            // condition.
                                            case UserInfoBaseData.UserInfoBaseDataKeys.State:
                                                UserInfoBaseData.UserInfoBaseDataKeys_State state = default(UserInfoBaseData.UserInfoBaseDataKeys_State);
                                                if (f.Value.TryParseToEnumIfDefined(ref state))
                                                {
                                                    param = MariaDBHelpers.GetFilterNumberParam(enumValue_UserInfoBaseData.ToString(), ((uint)state).ToString());
                                                }
                                                break;
                                            // These two fields are passed to the number filter as
                                            // raw text, without the enum check used for State.
                                            case UserInfoBaseData.UserInfoBaseDataKeys.PayUsed:
                                            case UserInfoBaseData.UserInfoBaseDataKeys.PayExpirationTime:
                                                param = MariaDBHelpers.GetFilterNumberParam(enumValue_UserInfoBaseData.ToString(), f.Value);
                                                break;
                                            case UserInfoBaseData.UserInfoBaseDataKeys.RegistrationDate:
                                            case UserInfoBaseData.UserInfoBaseDataKeys.LastLogin:
                                                param = MariaDBHelpers.GetFilterDateParam(enumValue_UserInfoBaseData.ToString(), f.Value);
                                                break;
                                            // SendMail is the only field handled by the bool
                                            // filter helper.
                                            case UserInfoBaseData.UserInfoBaseDataKeys.SendMail:
                                                param = MariaDBHelpers.GetFilterBoolParam(enumValue_UserInfoBaseData.ToString(), f.Value);
                                                break;
                                        }
                                        if (param != null)
                                        {
                                            query.Append(param.Item1);
                                            queryParam.Add(param.Item2);
                                        }
                                    }
                                    if (MariaDBHelpers.TryParseEnumForFilterOrOrderBy("DomainInfoRole.", f.Key, out DomainInfoRole.DomainInfoRoleKeys enumValue_DomainInfoRole))
                                    {
                                        switch (enumValue_DomainInfoRole)
                                        {
                                            // Role follows the same rule as State: only a defined
                                            // enum member is accepted, it is compared by its
                                            // numeric value, and here the fragment is appended
                                            // directly inside the case.
                                            case DomainInfoRole.DomainInfoRoleKeys.Role:
                                                DomainInfoRole.DomainInfoRoleKeys_Role role = default(DomainInfoRole.DomainInfoRoleKeys_Role);
                                                if (f.Value.TryParseToEnumIfDefined(ref role))
                                                {
                                                    param = MariaDBHelpers.GetFilterNumberParam(enumValue_DomainInfoRole.ToString(), ((uint)role).ToString());
                                                    query.Append(param.Item1);
                                                    queryParam.Add(param.Item2);
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                        }

                        // Each order-by key is tried against the same three prefixes, and o.Value
                        // is handed to GetOrderByParam alongside the column name. Sort clauses are
                        // joined with commas in the dictionary's enumeration order.
                        List<string> orderByFilter = new List<string>();
                        if (orderBy != null && orderBy.Count > 0)
                        {
                            foreach (var o in orderBy)
                            {
                                if (!String.IsNullOrEmpty(o.Value))
                                {
                                    if (MariaDBHelpers.TryParseEnumForFilterOrOrderBy("UserInfoDetail.", o.Key, out UserInfoDetail.UserInfoDetailKeys enumValue_UserInfoDetail))
                                    {
                                        orderByFilter.Add(MariaDBHelpers.GetOrderByParam(enumValue_UserInfoDetail.ToString(), o.Value));
                                    }
                                    if (MariaDBHelpers.TryParseEnumForFilterOrOrderBy("UserInfoBaseData.", o.Key, out UserInfoBaseData.UserInfoBaseDataKeys enumValue_UserInfoBaseData))
                                    {
                                        orderByFilter.Add(MariaDBHelpers.GetOrderByParam(enumValue_UserInfoBaseData.ToString(), o.Value));
                                    }
                                    if (MariaDBHelpers.TryParseEnumForFilterOrOrderBy("DomainInfoRole.", o.Key, out DomainInfoRole.DomainInfoRoleKeys enumValue_DomainInfoRole))
                                    {
                                        orderByFilter.Add(MariaDBHelpers.GetOrderByParam(enumValue_DomainInfoRole.ToString(), o.Value));
                                    }
                                }
                            }
                        }
                        if (orderByFilter.Count > 0)
                        {
                            query.Append(" order by ").Append(String.Join(",", orderByFilter));
                        }

                        // Paging is applied last, after any order by clause, and it is applied
                        // only in the multi-user branch.
                        MariaDBHelpers.AddPaging(pageFrom, pageTo, ref query);
                    }

                    // Every command in this method uses the connection and transaction registered
                    // under transactionName, so all reads, including the nested domain lookups,
                    // take part in the same transaction.
                    Tuple<MySqlConnection, MySqlTransaction> connTransaction = this.GetConn(transactionName);
                    using (MySqlCommand cmd = new MySqlCommand(query.ToString(), connTransaction.Item1, connTransaction.Item2))
                    {
                        cmd.Parameters.AddRange(queryParam.ToArray());
                        using (MySqlDataReader rdr = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                        {
                            while (await rdr.ReadAsync())
                            {
                                UserInfoBase userInfoBase = new UserInfoBase();
                                // ParseReaderRowToModel fills the UserInfoBase fields named by
                                // UserInfoBaseKeys, using the column positions in reader_ordinal.
                                await userInfoBase.ParseReaderRowToModel<UserInfoBase.UserInfoBaseKeys>(rdr, reader_ordinal);

                                userInfoBase.DomainInfoRole = new DomainInfoRole();
                                // Role is read as text and parsed into the enum. The domain column
                                // doubles as the DomainInfoRole Guid and, further down, as
                                // OwnerContext_Domain.
                                userInfoBase.DomainInfoRole.Role = MariaDBHelpers.TryParseEnum<DomainInfoRole.DomainInfoRoleKeys_Role>(nameof(DomainInfoRole.DomainInfoRoleKeys.Role), rdr.GetString(reader_ordinal[nameof(DomainInfoRole.DomainInfoRoleKeys.Role)]));
                                userInfoBase.DomainInfoRole.Guid = rdr.GetGuid(reader_ordinal[nameof(DomainInfoRole.DomainInfoRoleKeys.Domain)]);

                                if (includingUserInfoBaseData)
                                {
                                    userInfoBase.UserInfoBaseData = new UserInfoBaseData();
                                    // Because the base data and detail columns were selected only
                                    // when their flags are set, these sub-models are parsed under
                                    // the same flags. Otherwise their columns would be absent from
                                    // reader_ordinal.
                                    await userInfoBase.UserInfoBaseData.ParseReaderRowToModel<UserInfoBaseData.UserInfoBaseDataKeys>(rdr, reader_ordinal);
                                    userInfoBase.UserInfoBaseData.OwnerContext_Domain = userInfoBase.OwnerContext_Domain;
                                    userInfoBase.UserInfoBaseData.OwnerContext_User = userInfoBase.OwnerContext_User;
                                }

                                if (includingUserInfoDetail)
                                {
                                    userInfoBase.UserInfoDetail = new UserInfoDetail();
                                    await userInfoBase.UserInfoDetail.ParseReaderRowToModel<UserInfoDetail.UserInfoDetailKeys>(rdr, reader_ordinal);
                                    userInfoBase.UserInfoDetail.OwnerContext_Domain = userInfoBase.OwnerContext_Domain;
                                    userInfoBase.UserInfoDetail.OwnerContext_User = userInfoBase.OwnerContext_User;
                                }
                                // OwnerContext_User comes from the Guid filled by the row parse.
                                // Guid.Value throws InvalidOperationException if that parse left
                                // it null.
                                userInfoBase.OwnerContext_Domain = rdr.GetGuid(reader_ordinal[nameof(DomainInfoRole.DomainInfoRoleKeys.Domain)]);
                                userInfoBase.OwnerContext_User = userInfoBase.Guid.Value;
                                result.Add(userInfoBase);
                                userInfoBase = null;
                            }
                        }

                        // This step runs after the reader is disposed, because a MySql connection
                        // allows only one open data reader at a time. It makes one
                        // GetDomainInfoDetailAsync call per user within the same transaction and
                        // takes element [0], which throws if that call returns an empty list.
                        if (includingDomainInfoDetail)
                        {
                            foreach (UserInfoBase userInfoBase in result)
                            {
                                DomainInfoRole infoDomainRole = userInfoBase.DomainInfoRole;
                                infoDomainRole.DomainInfo = (await this.GetDomainInfoDetailAsync(userInfoBase.OwnerContext_Domain, null, null,
                                null, null, transactionName, auditMessageCtx))[0];
                                infoDomainRole = null;
                            }
                        }

                        if (includingPermissions)
                        {
                            // For every returned user, the per-user permission overrides are read
                            // with one query each. A user with no rows gets an empty list rather
                            // than null.
                            string qry = "select Permission, Domain, State from t_user_permissions_diff where User = @User";
                            foreach (UserInfoBase userInfoBase in result)
                            {
                                userInfoBase.PermissionInfo_Diff = new List<PermissionInfo>();
                                using (MySqlCommand cmd2 = new MySqlCommand(qry.ToString(), connTransaction.Item1, connTransaction.Item2))
                                {
                                    cmd2.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                                    using (MySqlDataReader rdr = await cmd2.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                                    {
                                        while (await rdr.ReadAsync())
                                        {
                                            PermissionInfo permissionInfo = new PermissionInfo();
                                            // Column indexes follow the select order: 0 is
                                            // Permission, 1 is Domain, and 2 is State, which is
                                            // stored as text and parsed into the enum.
                                            permissionInfo.Guid = rdr.GetGuid(0);
                                            permissionInfo.Domain = rdr.GetGuid(1);
                                            // Rows from this table are always flagged Explicit,
                                            // and their SourceId is set to the user they were read
                                            // for.
                                            permissionInfo.Flag = PermissionInfo.PermissionInfoKeys_Flag.Explicit;
                                            permissionInfo.State = MariaDBHelpers.TryParseEnum<PermissionInfo.PermissionInfoKeys_State>(nameof(PermissionInfo.PermissionInfoKeys.State), rdr.GetString(2));
                                            // Each permission inherits the owning user's domain
                                            // and user context, so it carries the same ownership
                                            // as its parent model.
                                            permissionInfo.SourceId = userInfoBase.Guid;
                                            permissionInfo.OwnerContext_Domain = userInfoBase.OwnerContext_Domain;
                                            permissionInfo.OwnerContext_User = userInfoBase.OwnerContext_User;
                                            userInfoBase.PermissionInfo_Diff.Add(permissionInfo);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Returning from inside try still runs the finally block, so a private
                    // transaction is committed before the caller receives the list.
                    return result;
                }
                catch (RALROVO.Domain2.Shared.Exception.DomainException ex)
                {
                    // DomainException passes through unchanged, MySqlException is wrapped in a
                    // DomainException, and any other exception type propagates as it is.
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.MySqlException_MySqlException, ex);
                }
                finally
                {
                    // Only a transaction that this method opened itself is committed here, on
                    // success and on failure alike. A transaction supplied by the caller is left
                    // for the caller to finish.
                    if (!isTransaction)
                    {
                        this.CommitTransaction(transactionName);
                    }
                }
            }
        }
    }
}
