/*
 * Loads every row of t_domain into TableData_TDomain objects: id, Guid, state, domain name,
 * display name and a validity window. GetCurrentData and GetTransactionData share one query, and
 * the connection is closed afterwards unless it belongs to an open transaction. Driver errors
 * become DomainException STORE_ERROR.
 */
using RALROVO.Domain2.Shared.Config;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoDetail;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
	internal class Table_TDomain : DbTableBase<TableData_TDomain>
	{
		public Table_TDomain(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig)
		{
		}

		protected override async Task<List<TableData_TDomain>> GetCurrentData()
		{
			return await GetTransactionData(null);
		}

		protected override async Task<List<TableData_TDomain>> GetTransactionData(string transaction)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction dbTransaction = null;
			List<TableData_TDomain> result = new List<TableData_TDomain>();
			try
			{
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				var connResult = m_StoreData.GetConn(transaction);
				conn = connResult.Item1;
				dbTransaction = connResult.Item2;
				using (MySqlCommand cmd = new MySqlCommand("select Id, `Guid`, `State`, `DomainName`, `Name`, `ValidFrom`, `ValidTo`, `DeleteAfter` from t_domain", conn, dbTransaction))
				{
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							// Reads mix column names and ordinals. Name (4), ValidTo (6) and
							// DeleteAfter (7) are read by position through the awaited helpers, so
							// reordering the select list would break those three fields but not
							// the ones read by name.
							result.Add(new TableData_TDomain()
							{
								Id = reader.GetUInt32("Id")
								, Guid = reader.GetGuid("Guid")
								, State = (DomainInfoDetailKeys_State)reader.GetInt32("State")
								, DomainName = reader.GetString("DomainName")
								, Name = await reader.GetStringIsNullDetect(4)
								, ValidFrom = reader.GetDateTime("ValidFrom")
								, ValidTo = await reader.GetDateTimeIsNullDetect(6)
								, DeleteAfter = await reader.GetDateTimeIsNullDetect(7)
							});
						}
					}
				}

				return result;
			}
			catch (DomainException ex) { throw ex; }
			catch (MySqlException ex) { throw new DomainException(DomainExceptionType.STORE_ERROR, ex); }
			finally
			{
				if (!isTransactionSet)
				{
					if (conn != null)
					{
						conn.Close();
						conn.Dispose();
					}
				}
			}
		}
	}
}
