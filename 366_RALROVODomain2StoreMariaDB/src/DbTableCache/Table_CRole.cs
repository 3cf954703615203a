/*
 * Defines the row type for c_role and the loader that reads every row of that table. A row is a
 * role enum id plus its text. GetCurrentData hands a null transaction to GetTransactionData. That
 * method takes a connection, and a transaction if one is set, from the store data, runs one
 * select, and maps each row. It closes the connection only outside a transaction. MySQL errors are
 * rethrown wrapped in STORE_ERROR DomainExceptions.
 */
using System;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using RALROVO.Domain2.Shared.Exception;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache {

	internal class TableData_CRole : DbTableRowBase {
		public DomainInfoRoleKeys_Role Id = default;
		public string Role = default;
	}

	internal class Table_CRole : DbTableBase<TableData_CRole> {
		public Table_CRole(StoreData storeData, ILogger logger, Shared.Config.StoreModulesConfig storeConfig) 
			: base(storeData, logger, storeConfig) {

		}

		protected override async Task<List<TableData_CRole>> GetCurrentData() {
			return await this.GetTransactionData(null);
		}
		protected override async Task<List<TableData_CRole>> GetTransactionData(string transaction) {

			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction mysqlTransaction = null;

			List<TableData_CRole> result = new List<TableData_CRole>();

			try {

				// Taken before the connection so the finally block can tell whether it may close
				// that connection.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				(conn, mysqlTransaction) = m_StoreData.GetConn(transaction);

				// Reader ordinals 0 and 1 depend on this Id, Role select order.
				using (MySqlCommand cmd = new MySqlCommand(@"select Id, Role from c_role", conn, mysqlTransaction)) {
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader) {
						while (await reader.ReadAsync()) {
							// The integer Id is cast to the enum as it stands, so an undefined
							// number like 42 loads silently.
							result.Add(new TableData_CRole {
								Id = (DomainInfoRoleKeys_Role)reader.GetInt32(0),
								Role = reader.GetString(1)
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
				// When conn is null because GetConn failed, the close step is skipped.
				if(isTransactionSet == false && conn != null) {
					conn.Close();
					conn.Dispose();
				}
			}
		}


	}
}
