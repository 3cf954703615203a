/*
 * Reads the whole c_auth_type table into TableData_CAuthType rows for the DbTableBase cache.
 * GetCurrentData forwards to GetTransactionData with a null transaction id. GetTransactionData
 * gets a connection and transaction from StoreData and maps each row's Id and Name by position. It
 * closes the connection only when StoreData reports no set transaction. A MySqlException is
 * rethrown as a DomainException of type STORE_ERROR.
 */
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
    internal class TableData_CAuthType: DbTableRowBase
    {
        /// <summary>
        /// Filled by reading the column with GetUInt32 and casting to the enum, so an unmatched
        /// number is kept as a bare value.
        /// </summary>
        public AuthInfo.AuthInfoKeys_Type Id;
        public string Name;
    }

    internal class Table_CAuthType : DbTableBase<TableData_CAuthType>
    {
        public Table_CAuthType(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig) { }

        protected override async Task<List<TableData_CAuthType>> GetCurrentData()
        {
            return await GetTransactionData(null).ConfigureAwait(false);
        }

        protected override async Task<List<TableData_CAuthType>> GetTransactionData(string transaction)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction t;

            var result = new List<TableData_CAuthType>();
            try
            {
                // Determined before GetConn so the finally block knows whether this call owns the
                // connection; if GetConn throws, conn is still null and nothing is closed.
                isTransactionSet = m_StoreData.IsTransactionSet(transaction);

                var connTuple = m_StoreData.GetConn(transaction);
                conn = connTuple.Item1;
                t = connTuple.Item2;

                // With no ORDER BY, the row order is whatever the server returns.
                string querySelectStatement = "select Id, Name from c_auth_type";

                using (MySqlCommand cmd = new MySqlCommand(querySelectStatement, conn, t))
                using (MySqlDataReader reader = (await cmd.ExecuteReaderAsync().ConfigureAwait(false)) as MySqlDataReader)
                {
                    while (await reader.ReadAsync().ConfigureAwait(false))
                    {
                        // Ordinals 0 and 1 correspond to Id and Name in the select list.
                        result.Add(new TableData_CAuthType()
                        {
                            Id = (AuthInfo.AuthInfoKeys_Type)(reader.GetUInt32(0)),
                            Name = reader.GetString(1)
                        });
                    }
                }

                return result;
            }
            catch (DomainException exc)
            {
                // A DomainException is rethrown unchanged; only MySqlException is converted, and
                // any other exception leaves uncaught.
                throw exc;
            }
            catch (MySqlException exc)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, exc);
            }
            finally
            {
                // A connection that belongs to a set transaction is left open so that transaction
                // can continue using it.
                if (!isTransactionSet && conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }
    }
}
