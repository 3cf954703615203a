/*
 * Loads every row of c_contact_type into a list of id/name pairs for the generic table base class.
 * GetCurrentData passes a null transaction to GetTransactionData. That method gets a connection
 * and an optional transaction from the shared store data, runs one select, and maps each row in
 * column order. Afterwards it closes the connection only when no transaction is set, and it
 * rethrows MySQL errors as store-error DomainExceptions.
 */
using System;
using static RALROVO.Domain2.Shared.DataModel.ContactInfoData;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache {
	internal class Table_CContactType : DbTableBase<TableData_CContactType> {

		public Table_CContactType(StoreData storeData, ILogger logger, Shared.Config.StoreModulesConfig storeConfig) 
			: base(storeData, logger, storeConfig) {

		}
		protected override async Task<List<TableData_CContactType>> GetCurrentData() {
			return await this.GetTransactionData(null);
		}

		protected override async Task<List<TableData_CContactType>> GetTransactionData(string transaction) {

			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction mysqlTransaction = null;

			List<TableData_CContactType> result = new List<TableData_CContactType>();

			try {

				// This runs before GetConn so the finally block knows whether to close the
				// connection; when it reports true the connection is left open.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				(conn, mysqlTransaction) = m_StoreData.GetConn(transaction);

				// There is no WHERE clause, so the whole table is read; an empty table yields an
				// empty list, never null.
				using (MySqlCommand cmd = new MySqlCommand(@"select Id, Name from c_contact_type", conn, mysqlTransaction)) {
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader) {
						while (await reader.ReadAsync()) {
							// The stored integer is cast directly to the enum, so a number with no
							// matching member still loads without error.
							result.Add(new TableData_CContactType {
								Id = (ContactInfoDataKeys_Type)reader.GetInt32(0),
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
				// The conn null check covers a GetConn call that threw before assigning anything.
				if(isTransactionSet == false && conn != null) {
					conn.Close();
					conn.Dispose();
				}
			}
		}


	}
}
