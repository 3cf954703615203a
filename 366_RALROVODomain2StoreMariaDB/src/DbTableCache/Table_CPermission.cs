/*
 * Defines the row type for c_permission and a loader that reads the whole table. Each row holds a
 * numeric id and a Guid, the group's numeric id and Guid, a name, a description and an app name.
 * GetCurrentData forwards a null transaction to GetTransactionData. That method gets a connection
 * and an optional transaction from the store data, selects every row, and fills in a default app
 * name when the stored one is blank. It closes the connection only when no transaction is set, and
 * wraps MySQL errors as STORE_ERROR DomainExceptions.
 */
using RALROVO.Domain2.Shared.Exception;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace RALROVO.Domain2.Store.MariaDB.DbTableCache {

	internal class TableData_CPermission : DbTableRowBase {
		public uint Id = default;
		public Guid Guid = default;
		public uint GroupId = default;
		public Guid Group = default;
		public string Name = default;
		public string Description = default;
		public string AppName = default;
	}

	internal class Table_CPermission : DbTableBase<TableData_CPermission> {
		public Table_CPermission(StoreData storeData, ILogger logger, Shared.Config.StoreModulesConfig storeConfig) 
			: base(storeData, logger, storeConfig) {

		}
		protected override async Task<List<TableData_CPermission>> GetCurrentData() {
			return await this.GetTransactionData(null);
		}
		protected override async Task<List<TableData_CPermission>> GetTransactionData(string transaction) {

			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction mysqlTransaction = null;

			var result = new List<TableData_CPermission>();

			try {

				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				(conn, mysqlTransaction) = m_StoreData.GetConn(transaction);

				// Group is a reserved word in MySQL, hence the backticks; ordinals 0 to 6 follow
				// this select order.
				using (MySqlCommand cmd = new MySqlCommand(@"select Id, Guid, GroupId, `Group`, Name, Description, AppName from c_permission", conn, mysqlTransaction)) {
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader) {
						while (await reader.ReadAsync()) {

							// App name is read before the row is built so the fallback below can
							// test it once.
							string appName = await reader.GetStringIsNullDetect(6);
							// A null or empty stored app name becomes
							// AppNameReserved.DS2.ToString(), the member's name "DS2"; any other
							// text, such as "X", is kept unchanged.
							result.Add(new TableData_CPermission {
								Id = reader.GetUInt32(0),
								Guid = reader.GetGuid(1),
								GroupId = reader.GetUInt32(2),
								Group = reader.GetGuid(3),
								Name = reader.GetString(4),
								Description = await reader.GetStringIsNullDetect(5),
								AppName = string.IsNullOrEmpty(appName) ? AppNameReserved.DS2.ToString() : appName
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
				// The connection is left open when a transaction is set, so later commands can
				// still use it.
				if(isTransactionSet == false && conn != null) {
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}
}
