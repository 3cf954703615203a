/*
 * Loads every row of t_domain_contact into TableData_TDomainContact objects. It uses the same
 * pattern as the other tables: one unfiltered select run on the transaction's connection when one
 * is open, otherwise on a connection that is closed and disposed in the finally block. Driver
 * errors surface as DomainException STORE_ERROR.
 */
using RALROVO.Domain2.Shared.Config;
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
	/// <summary>
	/// A contact owned by a domain, referenced both by DomainId and by the Domain Guid; its detail
	/// values live in t_domain_contact_data.
	/// </summary>
	internal class TableData_TDomainContact : DbTableRowBase
	{
		public uint Id;
		public Guid Guid;
		public uint DomainId;
		public Guid Domain;
		public string Name;

		public TableData_TDomainContact()
		{
		}
	}

	internal class Table_TDomainContact : DbTableBase<TableData_TDomainContact>
	{
		public Table_TDomainContact(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig)
		{
		}

		protected override async Task<List<TableData_TDomainContact>> GetCurrentData()
		{
			return await GetTransactionData(null);
		}

		protected override async Task<List<TableData_TDomainContact>> GetTransactionData(string transaction)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction dbTransaction = null;
			List<TableData_TDomainContact> result = new List<TableData_TDomainContact>();
			try
			{
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				var connResult = m_StoreData.GetConn(transaction);
				conn = connResult.Item1;
				dbTransaction = connResult.Item2;
				using (MySqlCommand cmd = new MySqlCommand("select Id, `Guid`, `DomainId`, `Domain`, `Name` from t_domain_contact", conn, dbTransaction))
				{
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							// Ordinals 0 to 4 match the select list; only Name is read through the
							// awaited GetStringIsNullDetect helper.
							result.Add(new TableData_TDomainContact()
							{
								Id = reader.GetUInt32(0)
								, Guid = reader.GetGuid(1)
								, DomainId = reader.GetUInt32(2)
								, Domain = reader.GetGuid(3)
								, Name = await reader.GetStringIsNullDetect(4)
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
				// If IsTransactionSet threw, isTransactionSet is still false and conn is still
				// null, so nothing is closed.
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
