/*
 * Defines the row type for c_permission_state and the loader that fills it: an id stored as a
 * permission-state enum and its name. GetCurrentData calls GetTransactionData with a null
 * transaction. GetTransactionData takes a connection and an optional transaction from the shared
 * store data, selects all rows, and converts each one in column order. The finally block closes
 * the connection only when no transaction was reported set. MySQL errors are rethrown as
 * STORE_ERROR DomainExceptions.
 */
using System;
using static RALROVO.Domain2.Shared.DataModel.PermissionInfo;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache {

	internal class TableData_CPermissionState : DbTableRowBase {
		public PermissionInfoKeys_State Id = default;
		public string Name= default;
	}

	internal class Table_CPermissionState : DbTableBase<TableData_CPermissionState> {
		public Table_CPermissionState(StoreData storeData, ILogger logger, Shared.Config.StoreModulesConfig storeConfig) 
			: base(storeData, logger, storeConfig) {

		}

		protected override async Task<List<TableData_CPermissionState>> GetCurrentData() {
			return await this.GetTransactionData(null);
		}

		protected override async Task<List<TableData_CPermissionState>> GetTransactionData(string transaction) {

			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction mysqlTransaction = null;

			List<TableData_CPermissionState> result = new List<TableData_CPermissionState>();

			try {

				// Read before GetConn; the finally block relies on it to leave a transaction's
				// connection open.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				(conn, mysqlTransaction) = m_StoreData.GetConn(transaction);

				// No filter is applied, so every state row is loaded and an empty table yields an
				// empty list.
				using (MySqlCommand cmd = new MySqlCommand(@"select Id, Name from c_permission_state", conn, mysqlTransaction)) {
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader) {
						while (await reader.ReadAsync()) {
							// The int from column 0 is cast to the enum without a defined-value
							// check.
							result.Add(new TableData_CPermissionState {
								Id = (PermissionInfoKeys_State)reader.GetInt32(0),
								Name = reader.GetString(1)
							});
						}
					}
				}

				return result;

			} catch(DomainException exDomain) {
				throw exDomain;	
			}
			catch (MySqlException exMySql) {
				throw new DomainException(Shared.Exception.DomainExceptionType.STORE_ERROR, exMySql);
			} finally {
				// Connections that are not part of a transaction are closed and disposed here.
				if(isTransactionSet == false && conn != null) {
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}
}
