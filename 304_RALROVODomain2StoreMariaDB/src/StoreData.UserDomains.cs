/*
 * Reads user and domain data from MariaDB for StoreData: one query lists the domains, other than
 * the user's own, in which a user holds a role, and another lists users whose DomainId is null.
 * Both queries get their connection and transaction from GetConn under the given transaction name
 * and are timed with StoreStatisticsOperator. A MySqlException is rewrapped as a DomainException
 * of type DbSystemUnknownError, and a DomainException is passed through.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using MySql.Data.MySqlClient;
using DomainInfoRole = RALROVO.Domain2.Shared.DataModel.DomainInfoRole;

namespace RALROVO.Domain2.Store.MariaDB 
{
    #region Store
    internal partial class StoreData : I_DS_API_InternalStore
    {

        #region GetUserExternalDomainsAsync
        public async Task<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> GetUserExternalDomainsAsync(string transactionName, Guid userGuid)
        {
            bool isTransaction = IsTransactionSet(transactionName);

            // With no caller transaction, the method starts its own under a unique name and
            // commits it in the finally block, so the commit runs after success and after failure
            // alike; a caller's transaction is left for the caller to finish.
            if (isTransaction == false)
            {
                transactionName = $"GetUserExternalDomainsAsync_" + Guid.NewGuid();
                StartTransaction(transactionName, true);
            }
            using (new StoreStatisticsOperator(transactionName, "GetUserExternalDomains"))
            {
                try
                {
                    Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> domains = new Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>();
                    var conn = GetConn(transactionName);
                    using (var readCmd = new MySqlCommand(
                        "select dur.Domain, dur.Role from t_domain_user_role dur inner join t_user u on u.Id = dur.UserId where dur.DomainId <> u.DomainId and dur.User = @User",
                        conn.Item1, conn.Item2))
                    {
                        // Guids are stored as binary, so the parameter is the Guid's byte array.
                        readCmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());

                        using (DbDataReader reader = await readCmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            while (await reader.ReadAsync())
                            {   
                                // Column 0 becomes the key, so a domain returned twice makes
                                // Dictionary.Add throw ArgumentException, which neither catch
                                // clause wraps. The role text is parsed by TryParseEnum under the
                                // label "Role".
                                domains.Add(reader.GetGuid(0), Helpers.MariaDBHelpers.TryParseEnum<DomainInfoRole.DomainInfoRoleKeys_Role>("Role", reader.GetString(1)));
                            }
                        }
                    }

                    return domains;
                }
                catch (DomainException exc)
                {
                    throw exc;
                }
                catch (MySqlException exc)
                {
                    throw new DomainException(DomainExceptionType.DbSystemUnknownError, exc);
                }
                finally
                {
                    if (isTransaction == false)
                    {
                        CommitTransaction(transactionName);
                    }
                }
            }
        }
        #endregion


        #region GetAllUsersNotInAnyDomainAsync
        /// <summary>
        /// Unlike GetUserExternalDomainsAsync, this method starts no transaction of its own and
        /// passes the name straight to GetConn.
        /// </summary>
        public async Task<List<UserInfoBase>> GetAllUsersNotInAnyDomainAsync(string transactionName)
        {
            using (new StoreStatisticsOperator(transactionName, "GetAllUsersNotInAnyDomain")) 
            {
                try
                {
                    List<UserInfoBase> result = new List<UserInfoBase>();
                    var conn = GetConn(transactionName);
                    using (var readCmd = new MySqlCommand("select u.Guid, u.Mobile, u.Email, u.Username, u.FullName, u.State from t_user u where DomainId IS NULL", conn.Item1, conn.Item2))
                    {
                        using (DbDataReader reader = await readCmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            while (await reader.ReadAsync())
                            {
                                // The State column is split on dashes into mobile, email and
                                // username states, in that order; for example "A-B-C" gives A for
                                // mobile, B for email and C for username. A value with fewer than
                                // two dashes makes the index go past the end and throws
                                // IndexOutOfRangeException, which is not turned into a
                                // DomainException. FullName is read as column 4 but is not passed
                                // on.
                                result.Add(new UserInfoBase(reader.GetGuid(0), Helpers.MariaDBHelpers.TryParseEnum<UserInfoBase.KeyType>("MobileNumberState", reader.GetString(5).Split('-')[0]),
                                         !reader.IsDBNull(1) ? reader.GetString(1) : null, Helpers.MariaDBHelpers.TryParseEnum<UserInfoBase.KeyType>("EmailState", reader.GetString(5).Split('-')[1]),
                                         !reader.IsDBNull(2) ? reader.GetString(2) : null, Helpers.MariaDBHelpers.TryParseEnum<UserInfoBase.KeyType>("UsernameState", reader.GetString(5).Split('-')[2]),
                                         !reader.IsDBNull(3) ? reader.GetString(3) : null));
                            }
                        }
                    }

                    return result;
                }
                catch (DomainException exc)
                {
                    throw exc;
                }
                catch (MySqlException exc)
                {
                    throw new DomainException(DomainExceptionType.DbSystemUnknownError, exc);
                }
            }
        }
        #endregion


    }

    #endregion
}
