/*
 * Loads every row of the c_address_type table into TableData_CAddressType objects for the
 * DbTableBase cache. GetCurrentData delegates to GetTransactionData with a null transaction id.
 * GetTransactionData takes its connection and transaction from StoreData and reads Id and Name by
 * position. It closes the connection itself only when the id names no set transaction. MySQL
 * errors surface as a DomainException of type STORE_ERROR.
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
    internal class TableData_CAddressType: DbTableRowBase
    {
        /// <summary>
        /// The int column is cast straight to the enum, so an Id with no matching member is still
        /// stored as a bare number.
        /// </summary>
        public AddressInfo.AddressInfoKeys_Type Id;
        public string Name;
    }

    internal class Table_CAddressType : DbTableBase<TableData_CAddressType>
    {
        public Table_CAddressType(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig) { }

        protected override async Task<List<TableData_CAddressType>> GetCurrentData()
        {
            return await GetTransactionData(null).ConfigureAwait(false);
        }

        protected override async Task<List<TableData_CAddressType>> GetTransactionData(string transaction)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction t;

            var result = new List<TableData_CAddressType>();
            try
            {
                // Checked before GetConn so the finally block knows whether it owns the
                // connection; if GetConn throws, conn stays null and nothing is closed.
                isTransactionSet = m_StoreData.IsTransactionSet(transaction);

                var connTuple = m_StoreData.GetConn(transaction);
                conn = connTuple.Item1;
                t = connTuple.Item2;

                // There is no ORDER BY, so rows arrive in whatever order the server returns them.
                string querySelectStatement = "select Id, Name from c_address_type";

                using (MySqlCommand cmd = new MySqlCommand(querySelectStatement, conn, t))
                using (MySqlDataReader reader = (await cmd.ExecuteReaderAsync().ConfigureAwait(false)) as MySqlDataReader)
                {
                    while (await reader.ReadAsync().ConfigureAwait(false))
                    {
                        // Ordinals 0 and 1 follow the select list, so reordering the columns means
                        // changing them too.
                        result.Add(new TableData_CAddressType()
                        {
                            Id = (AddressInfo.AddressInfoKeys_Type)(reader.GetInt32(0)),
                            Name = reader.GetString(1)
                        });
                    }
                }

                return result;
            }
            catch (DomainException exc)
            {
                // A DomainException is rethrown as is; only MySqlException is wrapped, and any
                // other exception passes out unwrapped.
                throw exc;
            }
            catch (MySqlException exc)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, exc);
            }
            finally
            {
                // A connection that belongs to a set transaction is left open for that
                // transaction's later statements.
                if (!isTransactionSet && conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }
    }
}
