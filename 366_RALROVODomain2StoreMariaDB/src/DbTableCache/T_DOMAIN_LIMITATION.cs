/*
 * Loads every row of t_domain_limitation into TableData_TDomainLimitation objects, one keyed limit
 * value per domain. The limit's key is stored as text and parsed into an enum, and the value stays
 * a string until DomainLimit converts it. Connection handling and error wrapping follow the same
 * pattern as the other tables.
 */
using RALROVO.Domain2.Shared.Config;
using static RALROVO.Domain2.Shared.DataModel.DomainLimitation;
using RALROVO.Domain2.Shared.Exception;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
	/// <summary>
	/// Key names which limitation this is, and Value holds its setting as text for one domain.
	/// </summary>
	internal class TableData_TDomainLimitation : DbTableRowBase
	{
		public DomainLimitationsKeys_Key Key;
		public int DomainId;
		public Guid Domain;
		public string Value;
		// The limit as StoreData.ApiReads's limitation readers (nothing calls them) read it: Value as a number; IsModifiable has no column
		public int DomainLimit => int.Parse(Value);
		public bool IsModifiable;

		public TableData_TDomainLimitation()
		{
		}
	}

	internal class Table_TDomainLimitation : DbTableBase<TableData_TDomainLimitation>
	{
		public Table_TDomainLimitation(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig)
		{
		}

		protected override async Task<List<TableData_TDomainLimitation>> GetCurrentData()
		{
			return await GetTransactionData(null);
		}

		protected override async Task<List<TableData_TDomainLimitation>> GetTransactionData(string transaction)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction dbTransaction = null;
			List<TableData_TDomainLimitation> result = new List<TableData_TDomainLimitation>();
			try
			{
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				var connResult = m_StoreData.GetConn(transaction);
				conn = connResult.Item1;
				dbTransaction = connResult.Item2;
				using (MySqlCommand cmd = new MySqlCommand("select `Key`, DomainId, Domain, Value from t_domain_limitation", conn, dbTransaction))
				{
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							// Key is parsed from text by Enum.Parse, so a name missing from
							// DomainLimitationsKeys_Key throws ArgumentException, which leaves the
							// method unwrapped. Value uses the reader's GetString directly rather
							// than the null-detecting helper used by other tables.
							result.Add(new TableData_TDomainLimitation()
							{
								Key = (DomainLimitationsKeys_Key)Enum.Parse(typeof(DomainLimitationsKeys_Key), reader.GetString(0)),
								DomainId = reader.GetInt32(1),
								Domain = reader.GetGuid(2),
								Value = reader.GetString(3)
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
