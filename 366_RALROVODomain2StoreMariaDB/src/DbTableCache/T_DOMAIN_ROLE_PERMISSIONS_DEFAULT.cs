/*
 * Loads every row of t_domain_role_permissions_default into
 * TableData_TDomainRolePermissionsDefault objects. Each row is the default permission state for
 * one role within a domain. It uses the same transaction-aware connection handling, single select
 * and STORE_ERROR wrapping as the other tables.
 */
using RALROVO.Domain2.Shared.Config;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using static RALROVO.Domain2.Shared.DataModel.PermissionInfo;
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
	/// Default State of one permission for one role in one domain; domain and permission each carry
	/// a numeric id and a Guid.
	/// </summary>
	internal class TableData_TDomainRolePermissionsDefault : DbTableRowBase
	{
		public uint DomainId;
		public Guid Domain;
		public DomainInfoRoleKeys_Role Role;
		public uint PermissionId;
		public Guid Permission;
		public PermissionInfoKeys_State State;

		public TableData_TDomainRolePermissionsDefault()
		{
		}
	}

	internal class Table_TDomainRolePermissionsDefault : DbTableBase<TableData_TDomainRolePermissionsDefault>
	{
		public Table_TDomainRolePermissionsDefault(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig)
		{
		}

		protected override async Task<List<TableData_TDomainRolePermissionsDefault>> GetCurrentData()
		{
			return await GetTransactionData(null);
		}

		protected override async Task<List<TableData_TDomainRolePermissionsDefault>> GetTransactionData(string transaction)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction dbTransaction = null;
			List<TableData_TDomainRolePermissionsDefault> result = new List<TableData_TDomainRolePermissionsDefault>();
			try
			{
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				var connResult = m_StoreData.GetConn(transaction);
				conn = connResult.Item1;
				dbTransaction = connResult.Item2;
				using (MySqlCommand cmd = new MySqlCommand("select `DomainId`, `Domain`, `Role`, `PermissionId`, `Permission`, `State` from t_domain_role_permissions_default", conn, dbTransaction))
				{
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							result.Add(new TableData_TDomainRolePermissionsDefault()
							{
								DomainId = reader.GetUInt32(0)
								, Domain = reader.GetGuid(1)
								, Role = (DomainInfoRoleKeys_Role)(int)reader.GetUInt32(2)
								, PermissionId = reader.GetUInt32(3)
								, Permission = reader.GetGuid(4)
								, State = (PermissionInfoKeys_State)(int)reader.GetUInt32(5)
							});
						}
					}
				}

				// The list holds every row of the table with no filtering by domain; any lookup is
				// left to whoever uses the list.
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
