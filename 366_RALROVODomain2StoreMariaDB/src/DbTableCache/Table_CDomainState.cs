/*
 * Defines the row type for c_domain_state and the loader that fills it. The row holds a state enum
 * id and its text. GetCurrentData forwards a null transaction to GetTransactionData, which borrows
 * a connection and possibly a transaction from the shared store data, selects every row, and
 * converts each one. MySQL failures leave as DomainExceptions of type STORE_ERROR. The connection
 * is closed and disposed afterwards only when no transaction was reported set.
 */
using System;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoDetail;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache {

	internal class TableData_CDomainState : DbTableRowBase {
		public DomainInfoDetailKeys_State Id = default;
		public string State = default;
	}

	internal class Table_CDomainState : DbTableBase<TableData_CDomainState> {
		public Table_CDomainState(StoreData storeData, ILogger logger, Shared.Config.StoreModulesConfig storeConfig) 
			: base(storeData, logger, storeConfig) {

		}

		protected override async Task<List<TableData_CDomainState>> GetCurrentData() {
			return await this.GetTransactionData(null);
		}

		protected override async Task<List<TableData_CDomainState>> GetTransactionData(string transaction) {

			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction mysqlTransaction = null;

			List<TableData_CDomainState> result = new List<TableData_CDomainState>();

			try {

				// This flag must be read before the connection is taken, because the finally block
				// uses it to leave a transaction's connection open.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				(conn, mysqlTransaction) = m_StoreData.GetConn(transaction);

				// Reader ordinals 0 and 1 follow this select list, so reordering the columns means
				// changing the reads too.
				using (MySqlCommand cmd = new MySqlCommand(@"select Id, State from c_domain_state", conn, mysqlTransaction)) {
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader) {
						while (await reader.ReadAsync()) {
							// The integer Id is cast without checking the enum, so an unknown
							// number such as 99 becomes an unnamed enum value.
							result.Add(new TableData_CDomainState {
								Id = (DomainInfoDetailKeys_State)reader.GetInt32(0),
								State = reader.GetString(1)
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
				// When conn is still null, for example because GetConn failed, there is nothing to
				// close.
				if(isTransactionSet == false && conn != null) {
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}

}
