/*
 * Reads every row of the v_metadata view into TableData_VMetadata, each carrying a user Guid, a
 * key and value pair, a numeric Id, a name and a domain Guid. The constructor forwards
 * partsOfDbView to DbTableBase, and GetCurrentData reuses GetTransactionData with a null
 * transaction name. That method runs one select on the connection and transaction that StoreData
 * returns, maps the seven columns by position with no null checks, and converts MySqlException
 * into a STORE_ERROR DomainException.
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
    // ReSharper disable once InconsistentNaming
    class TableData_VMetadata : DbTableRowBase
    {
        public Guid Guid;
        public Guid User;
        public string Key;
        /// <summary>
        /// Key, Value and Name use plain GetString, so a NULL in any of them is not turned into a
        /// null field; the view is expected to supply text.
        /// </summary>
        public string Value;
        public uint Id;
        public string Name;
        public Guid Domain;
    }

    // ReSharper disable once InconsistentNaming
    class Table_VMetadata : DbTableBase<TableData_VMetadata>
    {
        public Table_VMetadata(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig, IDbTableBase[] partsOfDbView) : base(storeData, logger, storeConfig, partsOfDbView)
        {
        }

        protected override async Task<List<TableData_VMetadata>> GetCurrentData()
        {
            return await GetTransactionData(null);
        }

        protected override async Task<List<TableData_VMetadata>> GetTransactionData(string transaction)
        {
            var isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction p = null;
            var result = new List<TableData_VMetadata>();
            try
            {
                isTransactionSet = m_StoreData.IsTransactionSet(transaction);
                var x = m_StoreData.GetConn(transaction);
                conn = x.Item1;
                p = x.Item2;

                // Ordinals 0 to 6 below follow this column list; Id sits at position 4, after
                // Value, not first.
                using (var cmd = new MySqlCommand(
                    "select `Guid`, `User`, `Key`, `Value`, `Id`, `Name`, `Domain` from v_metadata", conn, p))
                {
                    using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                    {
                        while (await reader.ReadAsync())
                        {
                            result.Add(new TableData_VMetadata
                            {
                                Guid = reader.GetGuid(0),
                                User = reader.GetGuid(1),
                                Key = reader.GetString(2),
                                Value = reader.GetString(3),
                                Id = reader.GetUInt32(4),
                                Name = reader.GetString(5),
                                Domain = reader.GetGuid(6),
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
                    // Runs only when the connection is not part of a set transaction; a
                    // transaction's connection stays open for its other commands.
                    conn.Close();
                    conn.Dispose();
                }
            }
        }
    }
}
