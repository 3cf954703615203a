/*
 * Loads every row of c_application into TableData_CApplication objects for the DbTableBase cache.
 * GetCurrentData simply calls GetTransactionData with a null transaction id. GetTransactionData
 * runs one select on the connection and transaction that StoreData returns for that id. It closes
 * that connection only when StoreData reports no set transaction for the id. A MySqlException is
 * wrapped as a DomainException of type STORE_ERROR.
 */
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.Exception;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
    internal class TableData_CApplication: DbTableRowBase
    {
        /// <summary>
        /// Filled with GetUInt32 from the first column, matching this unsigned field.
        /// </summary>
        public uint Id;
        public string Name;
    }

    internal class Table_CApplication : DbTableBase<TableData_CApplication>
    {
        public Table_CApplication(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig) { }

        protected override async Task<List<TableData_CApplication>> GetCurrentData()
        {
            return await GetTransactionData(null).ConfigureAwait(false);
        }

        protected override async Task<List<TableData_CApplication>> GetTransactionData(string transaction)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction t;

            var result = new List<TableData_CApplication>();
            try
            {
                // Read before taking the connection so the finally block can decide whether this
                // method owns it; if GetConn throws, conn stays null and nothing is closed.
                isTransactionSet = m_StoreData.IsTransactionSet(transaction);

                var connTuple = m_StoreData.GetConn(transaction);
                conn = connTuple.Item1;
                t = connTuple.Item2;

                // There is no ORDER BY, so the cached list keeps the server's row order.
                string querySelectStatement = "select Id, Name from c_application";

                using (MySqlCommand cmd = new MySqlCommand(querySelectStatement, conn, t))
                using (MySqlDataReader reader = (await cmd.ExecuteReaderAsync().ConfigureAwait(false)) as MySqlDataReader)
                {
                    while (await reader.ReadAsync().ConfigureAwait(false))
                    {
                        // Column ordinals 0 and 1 must track the select list order.
                        result.Add(new TableData_CApplication()
                        {
                            Id = reader.GetUInt32(0),
                            Name = reader.GetString(1)
                        });
                    }
                }

                return result;
            }
            catch (DomainException exc)
            {
                // A DomainException passes out as it is; MySqlException is wrapped below, and any
                // other exception type is not caught.
                throw exc;
            }
            catch (MySqlException exc)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, exc);
            }
            finally
            {
                // Only a connection opened for this call is closed; one tied to a set transaction
                // stays open for that transaction.
                if (!isTransactionSet && conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }
    }
}
