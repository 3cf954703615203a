/*
 * Reads every default policy row of c_auth_type_policy_default into
 * TableData_CAuthTypePolicyDefault objects for the DbTableBase cache. GetCurrentData passes a null
 * transaction id to GetTransactionData. GetTransactionData uses StoreData's connection and
 * transaction for that id and maps four columns by position. Key is stored as text and Description
 * may be NULL. The connection is closed here only when no transaction is set for the id, and a
 * MySqlException becomes a DomainException of type STORE_ERROR.
 */
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
    internal class TableData_CAuthTypePolicyDefault : DbTableRowBase
    {
        /// <summary>
        /// Read with GetInt32 and cast, so an auth type number with no enum member is kept as a
        /// bare value.
        /// </summary>
        public AuthInfo.AuthInfoKeys_Type AuthType;
        /// <summary>
        /// Parsed from the text column by Enum.Parse rather than read as a number.
        /// </summary>
        public AuthTypePolicyInfo.AuthTypePolicyInfoKeys_Key Key;
        public int Value;
        public string Description;
        // Read only by StoreData.ApiReads's readers that nothing calls; no column fills it
        public AuthInfo.AuthInfoKeys_Status AuthStatus;
    }

    internal class Table_CAuthTypePolicyDefault : DbTableBase<TableData_CAuthTypePolicyDefault>
    {
        public Table_CAuthTypePolicyDefault(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig) { }

        protected override async Task<List<TableData_CAuthTypePolicyDefault>> GetCurrentData()
        {
            return await GetTransactionData(null).ConfigureAwait(false);
        }

        protected override async Task<List<TableData_CAuthTypePolicyDefault>> GetTransactionData(string transaction)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction t;

            var result = new List<TableData_CAuthTypePolicyDefault>();
            try
            {
                // Checked before GetConn so the finally block can tell whether it owns the
                // connection; if GetConn throws, conn stays null and nothing is closed.
                isTransactionSet = m_StoreData.IsTransactionSet(transaction);

                var connTuple = m_StoreData.GetConn(transaction);
                conn = connTuple.Item1;
                t = connTuple.Item2;

                // Key is quoted with backticks because KEY is a reserved word in MySQL and
                // MariaDB; there is no ORDER BY, so the server decides the row order.
                string querySelectStatement = "select AuthType, `Key`, Value, Description from c_auth_type_policy_default";

                using (MySqlCommand cmd = new MySqlCommand(querySelectStatement, conn, t))
                using (MySqlDataReader reader = (await cmd.ExecuteReaderAsync().ConfigureAwait(false)) as MySqlDataReader)
                {
                    while (await reader.ReadAsync().ConfigureAwait(false))
                    {
                        // Ordinals 0 to 3 follow the select list order and must be kept in step
                        // with it.
                        result.Add(new TableData_CAuthTypePolicyDefault()
                        {
                            AuthType = (AuthInfo.AuthInfoKeys_Type)(reader.GetInt32(0)),
                            Key = (AuthTypePolicyInfo.AuthTypePolicyInfoKeys_Key)Enum.Parse(typeof(AuthTypePolicyInfo.AuthTypePolicyInfoKeys_Key), reader.GetString(1)),
                            Value = reader.GetInt32(2),
                            Description = await reader.GetStringIsNullDetect(3).ConfigureAwait(false),
                        });
                    }
                }

                return result;
            }
            catch (DomainException exc)
            {
                // A DomainException is rethrown as it is; only MySqlException is wrapped below.
                throw exc;
            }
            catch (MySqlException exc)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, exc);
            }
            finally
            {
                // A connection tied to a set transaction stays open for that transaction's later
                // work; otherwise it is closed and disposed here.
                if (!isTransactionSet && conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }
    }
}
