/*
 * Defines the row type for t_device and a loader that reads all device rows. Each row holds a
 * numeric id, a Guid and an identifier string. GetCurrentData forwards a null transaction to
 * GetTransactionData. That method gets a connection and an optional transaction from the store
 * data, selects every row, and maps each one by ordinal. It closes the connection only when no
 * transaction is set, and it wraps MySQL errors as STORE_ERROR DomainExceptions.
 */
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache {

	internal class TableData_TDevice : DbTableRowBase {
		public uint Id = default;
		public Guid Guid = default;
		public string DeviceIdentifier = default;
	}

	internal class Table_TDevice : DbTableBase<TableData_TDevice> {
		public Table_TDevice(StoreData storeData, ILogger logger, Shared.Config.StoreModulesConfig storeConfig) 
			: base(storeData, logger, storeConfig) {
		}

		protected override async Task<List<TableData_TDevice>> GetCurrentData() {
			return await this.GetTransactionData(null);
		}

		protected override async Task<List<TableData_TDevice>> GetTransactionData(string transaction) {

			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction mysqlTransaction = null;

			List<TableData_TDevice> result = new List<TableData_TDevice>();

			try {

				// Read first so the finally block can keep a transaction's connection open.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				(conn, mysqlTransaction) = m_StoreData.GetConn(transaction);

				// Every row is loaded with no filter; ordinals 0 to 2 follow this select list.
				using (MySqlCommand cmd = new MySqlCommand(@"select Id, Guid, DeviceIdentifier from t_device", conn, mysqlTransaction)) {
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader) {
						while (await reader.ReadAsync()) {
							// Id is read as unsigned 32-bit, Guid through GetGuid, and the
							// identifier with plain GetString.
							result.Add(new TableData_TDevice {
								Id = reader.GetUInt32(0),
								Guid = reader.GetGuid(1),
								DeviceIdentifier = reader.GetString(2)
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
				// The conn null check skips cleanup when GetConn failed before returning a
				// connection.
				if(isTransactionSet == false && conn != null) {
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}
}
