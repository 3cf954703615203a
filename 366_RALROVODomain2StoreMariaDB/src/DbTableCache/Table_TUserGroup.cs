/*
 * Loads every row of t_user_group into a list of TableData_TUserGroup for the DbTableBase cache.
 * GetCurrentData passes a null transaction name to GetTransactionData. That method asks StoreData
 * for a connection and transaction pair, runs one select and maps each row by column position. It
 * closes the connection afterwards only when the connection is not tied to a set transaction, and
 * MySqlException comes out as a DomainException with STORE_ERROR.
 */
using System;
using RALROVO.Domain2.Shared.Config;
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
    // ReSharper disable once IdentifierTypo
    // ReSharper disable once UnusedType.Global
    class Table_TUserGroup : DbTableBase<TableData_TUserGroup>
    {
        
        #region Lifecycle
        
        public Table_TUserGroup(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig)
        {
        }
        
        #endregion
        
        #region Getters
        
        protected override async Task<List<TableData_TUserGroup>> GetCurrentData()
        {
            return await GetTransactionData(null);
        }

        protected override async Task<List<TableData_TUserGroup>> GetTransactionData(string transaction)
        {
            // Starts false so that if IsTransactionSet itself throws, the finally block treats the
            // connection as not shared; conn is still null then, so nothing is closed.
            var isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction p = null;
            var result = new List<TableData_TUserGroup>();
            try
            {
                isTransactionSet = m_StoreData.IsTransactionSet(transaction);
                var x = m_StoreData.GetConn(transaction);
                conn = x.Item1;
                p = x.Item2;

                // Passing the transaction p makes the select run inside it, so rows written
                // earlier in the same transaction are seen.
                using (var cmd = new MySqlCommand(
                    "select `UserId`, `User`, `GroupId`, `Group`, `RelationCreated` from t_user_group", conn, p))
                {
                    using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                    {
                        while (await reader.ReadAsync())
                        {
                            // Ordinals follow the order of the select list. RelationCreated goes
                            // through the null-detecting helper, and the other columns are read
                            // without a null check.
                            result.Add(new TableData_TUserGroup
                            {
                                UserId = reader.GetUInt32(0),
                                User = reader.GetGuid(1),
                                GroupId = reader.GetUInt32(2),
                                Group = reader.GetGuid(3),
                                RelationCreated = await reader.GetDateTimeIsNullDetect(4),
                            });
                        }
                    }
                }

                return result;
            }
            catch (DomainException)
            {
                // An exception that is already a DomainException is rethrown as is, so it is not
                // wrapped twice.
                throw;
            }
            catch (MySqlException exception)
            {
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

        #endregion
        
    }
}
