/*
 * Defines the row type for c_group_state and a loader that reads the whole table. The row holds an
 * id as a group-state enum and its name. GetCurrentData simply calls GetTransactionData with a
 * null transaction. GetTransactionData obtains a connection and an optional transaction from the
 * store data, maps each selected row, and returns the list. It closes the connection only when no
 * transaction is set, and wraps MySqlException in a STORE_ERROR DomainException.
 */
using System;
using static RALROVO.Domain2.Shared.DataModel.GroupDetail;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache {

	internal class TableData_CGroupState : DbTableRowBase {
		public GroupDetailKeys_State Id = default;
		public string Name = default;
	}

	internal class Table_CGroupState : DbTableBase<TableData_CGroupState> {
		public Table_CGroupState(StoreData storeData, ILogger logger, Shared.Config.StoreModulesConfig storeConfig) 
			: base(storeData, logger, storeConfig) {

		}

		protected override async Task<List<TableData_CGroupState>> GetCurrentData() {
			return await this.GetTransactionData(null);
		}

		protected override async Task<List<TableData_CGroupState>> GetTransactionData(string transaction) {

			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction mysqlTransaction = null;

			List<TableData_CGroupState> result = new List<TableData_CGroupState>();

			try {

				// The answer is kept for the finally block: true means the connection belongs to
				// an ongoing transaction and stays open.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				(conn, mysqlTransaction) = m_StoreData.GetConn(transaction);

				// Every row is read with no filter, so an empty table gives an empty list.
				using (MySqlCommand cmd = new MySqlCommand(@"select Id, Name from c_group_state", conn, mysqlTransaction)) {
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader) {
						while (await reader.ReadAsync()) {
							// GetInt32 at ordinal 0 is cast to the enum unchecked; GetString at
							// ordinal 1 is the name.
							result.Add(new TableData_CGroupState {
								Id = (GroupDetailKeys_State)reader.GetInt32(0),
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
				// Closing only non-transaction connections lets later commands in the same
				// transaction reuse this one.
				if(isTransactionSet == false && conn != null) {
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}
}
