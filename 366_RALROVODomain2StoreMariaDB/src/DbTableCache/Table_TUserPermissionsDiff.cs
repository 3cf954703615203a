/*
 * Loads t_user_permissions_diff into TableData_TUserPermissionsDiff rows, each linking a user, a
 * permission and a domain, by numeric id and by Guid, to a state. Reads go through
 * GetTransactionData, which takes its connection and transaction from StoreData, runs one select
 * within that transaction and maps columns by position. Store failures surface as a
 * DomainException with STORE_ERROR. A connection not owned by a set transaction is closed when the
 * read ends.
 */
using System;
using RALROVO.Domain2.Shared.Config;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using static RALROVO.Domain2.Shared.DataModel.PermissionInfo;
using RALROVO.Domain2.Shared.Exception;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
    // ReSharper disable once InconsistentNaming
    class TableData_TUserPermissionsDiff : DbTableRowBase
    {
        public uint UserId;
        public Guid User;
        public uint PermissionId;
        public Guid Permission;
        public uint DomainId;
        public Guid Domain;
        /// <summary>
        /// Filled by casting the stored unsigned number straight to the enum with no range check;
        /// for example, a stored 2 becomes (PermissionInfoKeys_State)2 whether or not that value is
        /// named.
        /// </summary>
        public PermissionInfoKeys_State State;
    }

    // ReSharper disable once InconsistentNaming
    class Table_TUserPermissionsDiff : DbTableBase<TableData_TUserPermissionsDiff>
    {
        public Table_TUserPermissionsDiff(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig)
        {
        }

        protected override async Task<List<TableData_TUserPermissionsDiff>> GetCurrentData()
        {
            // Awaited pass-through that reads the whole table with a null transaction name.
            return await GetTransactionData(null);
        }

        protected override async Task<List<TableData_TUserPermissionsDiff>> GetTransactionData(string transaction)
        {
            var isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction p = null;
            // Built before the try, so an empty table returns an empty list rather than null.
            var result = new List<TableData_TUserPermissionsDiff>();
            try
            {
                isTransactionSet = m_StoreData.IsTransactionSet(transaction);
                var x = m_StoreData.GetConn(transaction);
                conn = x.Item1;
                p = x.Item2;

                using (var cmd = new MySqlCommand(
                    "select `UserId`, `User`, `PermissionId`, `Permission`, `DomainId`, `Domain`, `State` from t_user_permissions_diff", conn, p))
                {
                    using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                    {
                        while (await reader.ReadAsync())
                        {
                            result.Add(new TableData_TUserPermissionsDiff
                            {
                                UserId = reader.GetUInt32(0),
                                User = reader.GetGuid(1),
                                PermissionId = reader.GetUInt32(2),
                                Permission = reader.GetGuid(3),
                                DomainId = reader.GetUInt32(4),
                                Domain = reader.GetGuid(5),
                                State = (PermissionInfoKeys_State) reader.GetUInt32(6),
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
                // Only MySqlException is translated; cast or mapping errors from the read loop
                // pass out as they are.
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
