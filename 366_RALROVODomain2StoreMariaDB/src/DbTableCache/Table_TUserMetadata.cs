/*
 * Defines the row type for t_user_metadata and the table class that loads it. GetTransactionData
 * selects all rows using the connection and transaction that StoreData gives for the name passed
 * in, and maps columns by ordinal into TableData_TUserMetadata. It wraps MySqlException as a
 * STORE_ERROR DomainException and leaves any other exception unwrapped. The connection is closed
 * and disposed in finally only when it does not belong to a set transaction, so a transaction's
 * connection stays usable for its later commands.
 */
using System;
using RALROVO.Domain2.Shared.Config;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Exception;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
    class TableData_TUserMetadata : DbTableRowBase
    {
        public uint Id;
        public Guid Guid;
        public uint UserId;
        public Guid User;
        public uint Application;
        /// <summary>
        /// Key and Value are read with plain GetString, so the mapping expects both columns to be
        /// non-null; no null check is made.
        /// </summary>
        public string Key;
        public string Value;
    }
    
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once IdentifierTypo
    // ReSharper disable once UnusedType.Global
    class Table_TUserMetadata : DbTableBase<TableData_TUserMetadata>
    {
        public Table_TUserMetadata(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig)
        {
        }
        
        protected override async Task<List<TableData_TUserMetadata>> GetCurrentData()
        {
            // This is the cache's refresh path: it passes no transaction name, so StoreData
            // decides which connection serves the read.
            return await GetTransactionData(null);
        }

        protected override async Task<List<TableData_TUserMetadata>> GetTransactionData(string transaction)
        {
            var isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction p = null;
            var result = new List<TableData_TUserMetadata>();
            try
            {
                // Checked before GetConn so the finally block knows whether this method owns the
                // connection it is about to get.
                isTransactionSet = m_StoreData.IsTransactionSet(transaction);
                var x = m_StoreData.GetConn(transaction);
                conn = x.Item1;
                p = x.Item2;

                using (var cmd = new MySqlCommand(
                    "select Id, `Guid`, `UserId`, `User`, `Application`, `Key`, `Value` from t_user_metadata", conn, p))
                {
                    using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                    {
                        while (await reader.ReadAsync())
                        {
                            result.Add(new TableData_TUserMetadata
                            {
                                Id = reader.GetUInt32(0),
                                Guid = reader.GetGuid(1),
                                UserId = reader.GetUInt32(2),
                                User = reader.GetGuid(3),
                                Application = reader.GetUInt32(4),
                                Key = reader.GetString(5),
                                Value = reader.GetString(6),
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
                throw new DomainException(DomainExceptionType.STORE_ERROR, exception);
            }
            finally 
            {
                // https://dev.mysql.com/doc/connector-net/en/connector-net-programming-basic-connecting.html
                if(!isTransactionSet && conn != null)
                {
                    // Skipped for transaction connections, because closing here would cut off the
                    // transaction that is still using the connection.
                    conn.Close();
                    conn.Dispose();
                }
            }
        }
    }
}
