/*
 * Loads the v_domain_limit_used view into rows that pair a domain with a limitation key and a text
 * value. The constructor forwards partsOfDbView to the base. GetTransactionData follows the same
 * pattern as the other table classes: it takes the connection and transaction from StoreData, runs
 * one select and maps columns by position. It turns MySqlException into a STORE_ERROR
 * DomainException and closes the connection only when the connection is not tied to a set
 * transaction.
 */
using System;
using RALROVO.Domain2.Shared.Config;
using static RALROVO.Domain2.Shared.DataModel.DomainLimitation;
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
    class TableData_VDomainLimitUsed : DbTableRowBase
    {
        public DomainLimitationsKeys_Key Key;
        public Guid Domain;
        /// <summary>
        /// Kept as a string. Usage converts it with int.Parse on every access, so "15" gives 15,
        /// while non-numeric text throws FormatException at that point rather than at load time.
        /// </summary>
        public string Value;
        // The usage count StoreData.ApiReads's limitation readers (nothing calls them) read: Value as a number
        public int Usage => int.Parse(Value);
    }

    // ReSharper disable once InconsistentNaming
    class Table_VDomainLimitUsed : DbTableBase<TableData_VDomainLimitUsed>
    {
        public Table_VDomainLimitUsed(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig, IDbTableBase[] partsOfDbView) : base(storeData, logger, storeConfig, partsOfDbView)
        {
        }

        protected override async Task<List<TableData_VDomainLimitUsed>> GetCurrentData()
        {
            return await GetTransactionData(null);
        }

        protected override async Task<List<TableData_VDomainLimitUsed>> GetTransactionData(string transaction)
        {
            var isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction p = null;
            // Returned as is after the loop, so an empty view gives an empty list.
            var result = new List<TableData_VDomainLimitUsed>();
            try
            {
                isTransactionSet = m_StoreData.IsTransactionSet(transaction);
                var x = m_StoreData.GetConn(transaction);
                conn = x.Item1;
                p = x.Item2;

                using (var cmd = new MySqlCommand(
                    "select `Key`, `Domain`, `Value` from v_domain_limit_used", conn, p))
                {
                    using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                    {
                        while (await reader.ReadAsync())
                        {
                            // Key is converted from its stored text by Enum.Parse, which is
                            // case-sensitive here. Text that matches no enum member throws
                            // ArgumentException, which the catch blocks do not wrap, so the whole
                            // load fails.
                            result.Add(new TableData_VDomainLimitUsed
                            {
                                Key = (DomainLimitationsKeys_Key) Enum.Parse(typeof(DomainLimitationsKeys_Key), reader.GetString(0)), 
                                Domain = reader.GetGuid(1),
                                Value = reader.GetString(2),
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
                    conn.Close();
                    conn.Dispose();
                }
            }
        }
    }
}
