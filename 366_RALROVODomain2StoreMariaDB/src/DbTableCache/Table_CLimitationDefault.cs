/*
 * Loads every row of c_limitation_default as four string fields: key, value, description and type.
 * GetCurrentData uses GetTransactionData without a transaction. GetTransactionData gets a
 * connection, and a transaction if one is set, from the shared store data, then selects and maps
 * every row. It rethrows MySQL errors as STORE_ERROR DomainExceptions. In its finally block it
 * closes and disposes the connection only when no transaction is set.
 */
using System;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache {

	internal class TableData_CLimitationDefault : DbTableRowBase {
		public string Key = default;
		public string Value = default;
		public string Description = default;
		public string Type = default;
	}

	internal class Table_CLimitationDefault : DbTableBase<TableData_CLimitationDefault> {
		public Table_CLimitationDefault(StoreData storeData, ILogger logger, Shared.Config.StoreModulesConfig storeConfig) 
			: base(storeData, logger, storeConfig) {

		}
		protected override async Task<List<TableData_CLimitationDefault>> GetCurrentData() {
			return await this.GetTransactionData(null);
		}

		protected override async Task<List<TableData_CLimitationDefault>> GetTransactionData(string transaction) {

			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction mysqlTransaction = null;

			List<TableData_CLimitationDefault> result = new List<TableData_CLimitationDefault>();

			try {

				// Read before GetConn so the finally block can tell whether the connection must
				// stay open for the transaction.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				(conn, mysqlTransaction) = m_StoreData.GetConn(transaction);

				// Key is a reserved word in MySQL and MariaDB, so the column names are quoted with
				// backticks.
				using (MySqlCommand cmd = new MySqlCommand(@"select `Key`, Value, Description, `Type` from c_limitation_default", conn, mysqlTransaction)) {
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader) {
						while (await reader.ReadAsync()) {
							// Description, column 2, is the only column read through
							// GetStringIsNullDetect; the other three use plain GetString by
							// ordinal.
							result.Add(new TableData_CLimitationDefault {
								Key = reader.GetString(0),
								Value = reader.GetString(1),
								Description = await reader.GetStringIsNullDetect(2),
								Type = reader.GetString(3),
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
				// A connection still null because GetConn failed is skipped.
				if(isTransactionSet == false && conn != null) {
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}
}
