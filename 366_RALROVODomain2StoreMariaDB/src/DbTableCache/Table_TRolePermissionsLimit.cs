/*
 * Reads the whole t_role_permissions_limit table into a list of TableData_TRolePermissionsLimit
 * objects, one per row, with no filter or ordering. GetCurrentData hands a null transaction id to
 * GetTransactionData, so both paths share one query and one mapping. StoreData supplies the
 * connection and transaction. The method closes the connection itself only when that connection is
 * not part of a set transaction. MySQL errors leave as a DomainException of type STORE_ERROR.
 */
using System;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Shared.Config;
using Microsoft.Extensions.Logging;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
	internal class Table_TRolePermissionsLimit: DbTableBase<TableData_TRolePermissionsLimit>
	{

		public Table_TRolePermissionsLimit(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig): base(storeData, logger, storeConfig)
		{
		}

		protected override async Task<List<TableData_TRolePermissionsLimit>> GetCurrentData()
		{
			return await this.GetTransactionData(null);
		}

		protected override async Task<List<TableData_TRolePermissionsLimit>> GetTransactionData(string transaction)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySql.Data.MySqlClient.MySqlTransaction mysqltran = null;
			List<TableData_TRolePermissionsLimit> result = new List<TableData_TRolePermissionsLimit>();

			// 1st step: open connection and get data
			try
			{
				// Recorded before GetConn so that, if GetConn throws, conn is still null and the
				// finally block does nothing.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);

				Tuple<MySqlConnection, MySql.Data.MySqlClient.MySqlTransaction> connTra = this.m_StoreData.GetConn(transaction);
				conn = connTra.Item1;
				mysqltran = connTra.Item2;

				//tablename:TRolePermissionsLimit
				//columnname:Role
				//columnname:PermissionId
				//columnname:Permission
				using (MySqlCommand command = new MySqlCommand("select `Role`, `PermissionId`, `Permission` from t_role_permissions_limit", conn, mysqltran))
				{
					using (MySqlDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							result.Add(
								new TableData_TRolePermissionsLimit()
								{
									Role = (DomainInfoRole.DomainInfoRoleKeys_Role)reader.GetUInt32("Role"),
									PermissionId = reader.GetUInt32("PermissionId"),
									Permission = reader.GetGuid("Permission")
								}
							);
						}
					}
				}

				return result;
			}
			catch (Domain2.Shared.Exception.DomainException ex)
			{
				throw ex;
			}
			catch (MySqlException ex)
			{
				throw new Domain2.Shared.Exception.DomainException(
					 Domain2.Shared.Exception.DomainExceptionType.STORE_ERROR, ex
				 );
			}
			finally
			{
				if (!isTransactionSet && conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}
}
