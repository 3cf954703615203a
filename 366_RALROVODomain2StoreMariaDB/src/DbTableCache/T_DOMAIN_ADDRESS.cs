/*
 * Loads every row of t_domain_address into TableData_TDomainAddress objects for the DbTableBase
 * cache layer. GetCurrentData hands off to GetTransactionData with a null transaction name, so
 * both paths share one query and one mapping. GetTransactionData asks StoreData whether the named
 * transaction is open, takes a connection and transaction from it, runs an unfiltered select and
 * maps columns by position. A MySqlException becomes a DomainException of type STORE_ERROR. The
 * connection is closed afterwards only when it is not part of an open transaction.
 */
using RALROVO.Domain2.Shared.Config;
using static RALROVO.Domain2.Shared.DataModel.AddressInfo;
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
	/// One address row, with its domain given twice: as the numeric DomainId and as the Domain
	/// Guid.
	/// </summary>
	internal class TableData_TDomainAddress : Domain2.Store.MariaDB.DbTableCache.DbTableRowBase
	{
		public uint Id;
		public Guid Guid;
		public uint DomainId;
		public Guid Domain;
		public AddressInfoKeys_Type Type;
		public string Postal;
		public string Number;
		public string Street;
		public string City;
		public string Country;

		public TableData_TDomainAddress()
		{
		}
	}

	internal class Table_TDomainAddress : DbTableBase<TableData_TDomainAddress>
	{
		public Table_TDomainAddress(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig)
		{
		}

		protected override async Task<List<TableData_TDomainAddress>> GetCurrentData()
		{
			return await GetTransactionData(null);
		}

		protected override async Task<List<TableData_TDomainAddress>> GetTransactionData(string transaction)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction dbTransaction = null;
			List<TableData_TDomainAddress> result = new List<TableData_TDomainAddress>();
			try
			{
				// Read before GetConn so that the finally block knows whether the connection
				// belongs to a transaction and must stay open for that transaction's later
				// commands.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				var connResult = m_StoreData.GetConn(transaction);
				conn = connResult.Item1;
				dbTransaction = connResult.Item2;
				// The command is bound to the transaction that GetConn returned, so inside a
				// transaction the select also sees that transaction's own uncommitted writes.
				using (MySqlCommand cmd = new MySqlCommand("select Id, `Guid`, `DomainId`, `Domain`, `Type`, `Postal`, `Number`, `Street`, `City`, `Country` from t_domain_address", conn, dbTransaction))
				{
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							// Fields are read by ordinal and must follow the order of the select
							// list; Type is a plain int cast, so a stored number with no matching
							// enum member still loads as an unnamed value.
							result.Add(new TableData_TDomainAddress()
							{
								Id = reader.GetUInt32(0)
								, Guid = reader.GetGuid(1)
								, DomainId = reader.GetUInt32(2)
								, Domain = reader.GetGuid(3)
								, Type = (AddressInfoKeys_Type)reader.GetInt32(4)
								, Postal = await reader.GetStringIsNullDetect(5)
								, Number = await reader.GetStringIsNullDetect(6)
								, Street = await reader.GetStringIsNullDetect(7)
								, City = await reader.GetStringIsNullDetect(8)
								, Country = await reader.GetStringIsNullDetect(9)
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
