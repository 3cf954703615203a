/*
 * Defines the row type for c_user_state and a loader for the whole table. Each row holds an id as
 * a user-state enum and its name. GetCurrentData calls GetTransactionData with a null transaction.
 * GetTransactionData borrows a connection and an optional transaction from the shared store data,
 * selects every row, and maps each one. It closes the connection only when no transaction is set.
 * MySqlException is wrapped in a DomainException of type STORE_ERROR.
 */
using System;
using static RALROVO.Domain2.Shared.DataModel.UserInfoBaseData;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache {

	internal class TableData_CUserState : DbTableRowBase {
		public UserInfoBaseDataKeys_State Id = default;
		public string Name = default;
	}

	internal class Table_CUserState : DbTableBase<TableData_CUserState> {
		public Table_CUserState(StoreData storeData, ILogger logger, Shared.Config.StoreModulesConfig storeConfig) 
			: base(storeData, logger, storeConfig) {

		}
		protected override async Task<List<TableData_CUserState>> GetCurrentData() {
			return await this.GetTransactionData(null);
		}

		protected override async Task<List<TableData_CUserState>> GetTransactionData(string transaction) {

			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction mysqlTransaction = null;

			List<TableData_CUserState> result = new List<TableData_CUserState>();

			try {

				// Read before GetConn so the finally block knows whether the connection belongs to
				// a transaction and must stay open.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				(conn, mysqlTransaction) = m_StoreData.GetConn(transaction);

				// An empty table produces an empty list, not null.
				using (MySqlCommand cmd = new MySqlCommand(@"select Id, Name from c_user_state", conn, mysqlTransaction)) {
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader) {
						while (await reader.ReadAsync()) {
							// The numeric Id is cast to the enum with no range check; Name comes
							// from ordinal 1.
							result.Add(new TableData_CUserState {
								Id = (UserInfoBaseDataKeys_State)reader.GetInt32(0),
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
				// Checking conn for null covers failures before a connection was obtained.
				if(isTransactionSet == false && conn != null) {
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}
}
