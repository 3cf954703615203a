/*
 * Loads the v_group view into TableData_VGroup rows for the DbTableBase cache and passes
 * partsOfDbView on to the base. GetTransactionData takes the connection and transaction that
 * StoreData gives for the name passed in, selects seventeen columns and maps them by position. It
 * uses the awaited null-detecting helpers for the description, the dates and the user Guids, and
 * direct reads for the rest. MySqlException becomes a STORE_ERROR DomainException, and the
 * connection is closed and disposed in finally unless a transaction holds it.
 */
using System;
using RALROVO.Domain2.Shared.Config;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using static RALROVO.Domain2.Shared.DataModel.GroupDetail;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.Extensions;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
    // ReSharper disable once InconsistentNaming
    class TableData_VGroup : DbTableRowBase
    {
        public Guid Guid;
        public Guid Domain;
        public string Name;
        public string Description;
        public string FullyQualifiedName;
        /// <summary>
        /// Role and State are filled by casting the stored signed integer to the enum, with no
        /// check that the number is a named member.
        /// </summary>
        public DomainInfoRoleKeys_Role Role;
        public bool IsGeneric;
        public GroupDetailKeys_State State;
        public DateTime? ValidTo;
        public Guid? Creator;
        public DateTime? Created;
        public Guid? LastUpdater;
        public DateTime? LastUpdate;
        /// <summary>
        /// The counts come from the view's childUsersCount and childGroupsCount columns with no
        /// null check, so the view must return a number, such as 0, for a group with no children.
        /// </summary>
        public int ChildUsersCount;
        public int ChildGroupsCount;
        public DateTime? DeleteAfter;
        public bool IsNameUnique;
        // Read only by StoreData.ApiReads's readers that nothing calls; no column fills it
        public Guid? ParentGuid;
        /// <summary>
        /// Like ParentGuid, these five fields are not in the select, so rows built by
        /// GetTransactionData keep their defaults: null for the strings, Guid.Empty for HomeDomain,
        /// 0 for SecurityType and false for IsIncluded.
        /// </summary>
        public string ParentName;
        public Guid HomeDomain;
        public string HomeDomainType;
        public uint SecurityType;
        public bool IsIncluded;
    }

    // ReSharper disable once InconsistentNaming
    class Table_VGroup : DbTableBase<TableData_VGroup>
    {
        public Table_VGroup(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig, IDbTableBase[] partsOfDbView) : base(storeData, logger, storeConfig, partsOfDbView)
        {
        }

        protected override async Task<List<TableData_VGroup>> GetCurrentData()
        {
            return await GetTransactionData(null);
        }

        protected override async Task<List<TableData_VGroup>> GetTransactionData(string transaction)
        {
            var isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction p = null;
            var result = new List<TableData_VGroup>();
            try
            {
                // Read before GetConn; the finally block relies on it to decide whether this call
                // must release the connection.
                isTransactionSet = m_StoreData.IsTransactionSet(transaction);
                var x = m_StoreData.GetConn(transaction);
                conn = x.Item1;
                p = x.Item2;

                // The column order in this select fixes the ordinals below, so inserting a column
                // means shifting every later index in the initializer.
                using (var cmd = new MySqlCommand(
                    "select `Guid`, `Domain`, `Name`, `Description`, `FullyQualifiedName`, `Role`, `IsGeneric`, `State`, `ValidTo`, `Creator`, `Created`, `LastUpdater`, `LastUpdate`, `childUsersCount`, `childGroupsCount`, `DeleteAfter`, `IsNameUnique` from v_group", conn, p))
                {
                    using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                    {
                        while (await reader.ReadAsync())
                        {
                            result.Add(new TableData_VGroup
                            {
                                Guid = reader.GetGuid(0),
                                Domain = reader.GetGuid(1),
                                Name = reader.GetString(2),
                                Description = await reader.GetStringIsNullDetect(3),
                                FullyQualifiedName = reader.GetString(4),
                                Role = (DomainInfoRoleKeys_Role) reader.GetInt32(5),
                                IsGeneric = reader.GetBoolean(6),
                                State = (GroupDetailKeys_State) reader.GetInt32(7),
                                ValidTo = await reader.GetDateTimeIsNullDetect(8),
                                Creator = await reader.GetGuidIsNullDetect(9),
                                Created = await reader.GetDateTimeIsNullDetect(10),
                                LastUpdater = await reader.GetGuidIsNullDetect(11),
                                LastUpdate = await reader.GetDateTimeIsNullDetect(12),
                                ChildUsersCount = reader.GetInt32(13),
                                ChildGroupsCount = reader.GetInt32(14),
                                DeleteAfter = await reader.GetDateTimeIsNullDetect(15),
                                IsNameUnique = reader.GetBoolean(16),
                            });
                        }
                    }
                }

                return result;
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException exception)
            {
                // Only database driver errors are converted. A bad cast or value in the mapping
                // escapes as its own exception type, though the finally block still runs.
                throw new DomainException(DomainExceptionType.STORE_ERROR, exception);
            }
            finally 
            {
                // https://dev.mysql.com/doc/connector-net/en/connector-net-programming-basic-connecting.html
                if(!isTransactionSet && conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }
    }
}
