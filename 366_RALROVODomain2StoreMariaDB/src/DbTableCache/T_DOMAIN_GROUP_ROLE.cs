/*
 * Loads every row of t_domain_group_role into TableData_TDomainGroupRole objects, one per group
 * and domain pairing with its role. The query, the connection handling and the conversion of
 * driver errors to STORE_ERROR are the same as in the other DbTableCache tables.
 */
using RALROVO.Domain2.Shared.Config;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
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
	/// Row with no Id or Guid of its own: it is the domain and group pair, each side held as a
	/// numeric id and a Guid, plus the role.
	/// </summary>
	internal class TableData_TDomainGroupRole : DbTableRowBase
	{
		public uint DomainId;
		public Guid Domain;
		public uint GroupId;
		public Guid Group;
		public DomainInfoRoleKeys_Role Role;

		public TableData_TDomainGroupRole()
		{
		}
	}

	internal class Table_TDomainGroupRole : DbTableBase<TableData_TDomainGroupRole>
	{
		public Table_TDomainGroupRole(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig)
		{
		}

		protected override async Task<List<TableData_TDomainGroupRole>> GetCurrentData()
		{
			return await GetTransactionData(null);
		}

		protected override async Task<List<TableData_TDomainGroupRole>> GetTransactionData(string transaction)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction dbTransaction = null;
			List<TableData_TDomainGroupRole> result = new List<TableData_TDomainGroupRole>();
			try
			{
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				var connResult = m_StoreData.GetConn(transaction);
				conn = connResult.Item1;
				dbTransaction = connResult.Item2;
				using (MySqlCommand cmd = new MySqlCommand("select `DomainId`, `Domain`, `GroupId`, `Group`, `Role` from t_domain_group_role", conn, dbTransaction))
				{
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							// All five columns are read by ordinal with direct getters, so none of
							// them goes through a null-detecting helper; Role is an unchecked
							// int-to-enum cast.
							result.Add(new TableData_TDomainGroupRole()
							{
								DomainId = reader.GetUInt32(0)
								, Domain = reader.GetGuid(1)
								, GroupId = reader.GetUInt32(2)
								, Group = reader.GetGuid(3)
								, Role = (DomainInfoRoleKeys_Role)reader.GetInt32(4)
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
				// The transaction's connection is left open; any other connection is closed and
				// disposed, including after an exception.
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
