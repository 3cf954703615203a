/*
 * Defines the row type for c_permission_group and the loader that reads it. Each row has a numeric
 * id, a Guid, and a name parsed into the PermissionGroupKeys enum. GetCurrentData passes a null
 * transaction on to GetTransactionData. That method borrows a connection and an optional
 * transaction from the store data, selects every row, and maps each one. It closes the connection
 * afterwards only when no transaction is set, and turns MySQL errors into STORE_ERROR
 * DomainExceptions.
 */
using RALROVO.Domain2.Shared.Exception;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache {

	internal class TableData_CPermissionGroup : DbTableRowBase {
		public uint Id = default;
		public Guid Guid = default;
		public PermissionGroupKeys Name = default;
	}

	internal class Table_CPermissionGroup : DbTableBase<TableData_CPermissionGroup> {
		public Table_CPermissionGroup(StoreData storeData, ILogger logger, Shared.Config.StoreModulesConfig storeConfig) 
			: base(storeData, logger, storeConfig) {

		}

		protected override async Task<List<TableData_CPermissionGroup>> GetCurrentData() {
			return await this.GetTransactionData(null);
		}

		protected override async Task<List<TableData_CPermissionGroup>> GetTransactionData(string transaction) {

			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction mysqlTransaction = null;

			var result = new List<TableData_CPermissionGroup>();

			try {

				// Recorded first so that the finally block keeps a transaction's connection open.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				(conn, mysqlTransaction) = m_StoreData.GetConn(transaction);

				using (MySqlCommand cmd = new MySqlCommand(@"select Id, Guid, Name from c_permission_group", conn, mysqlTransaction)) {
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader) {
						while (await reader.ReadAsync()) {
							// Enum.Parse matches the stored text against member names and is
							// case-sensitive here. An unknown name throws ArgumentException, which
							// neither catch clause handles, so it leaves the method unwrapped.
							result.Add(new TableData_CPermissionGroup {
								Id = reader.GetUInt32(0),
								Guid = reader.GetGuid(1),
								Name = (PermissionGroupKeys)Enum.Parse(typeof(PermissionGroupKeys), reader.GetString(2))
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
				// The conn null check covers a GetConn call that failed before assigning anything.
				if(isTransactionSet == false && conn != null) {
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}
}
