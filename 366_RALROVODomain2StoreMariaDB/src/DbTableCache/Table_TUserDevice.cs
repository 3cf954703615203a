/*
 * Models a t_user_device row, linking a user to a device by numeric id and Guid, and loads the
 * entire table into a list of them. The loader runs one twelve-column select through the
 * connection and transaction StoreData returns for the given id and maps each row. It releases the
 * connection only when that connection is not part of a set transaction. MySQL failures are
 * rethrown as STORE_ERROR DomainExceptions.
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
	internal class TableData_TUserDevice : DbTableRowBase
	{
		public uint Id;
		public uint UserId;
		public Guid User;
		public bool Enable;
		public string Description;
		public DateTime Registered;
		public DateTime? LastActivity;
		public string Application;
		public string Platform;
		public DateTime? ValidTill;
		public uint DeviceId;
		public Guid Device;

	}
	internal class Table_TUserDevice: DbTableBase<TableData_TUserDevice>
	{

		public Table_TUserDevice(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig): base(storeData, logger, storeConfig)
		{
		}

		protected override async Task<List<TableData_TUserDevice>> GetCurrentData()
		{
			// Null transaction id; all the reading happens in GetTransactionData.
			return await this.GetTransactionData(null);
		}

		protected override async Task<List<TableData_TUserDevice>> GetTransactionData(string transaction)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySql.Data.MySqlClient.MySqlTransaction mysqltran = null;
			List<TableData_TUserDevice> result = new List<TableData_TUserDevice>();

			// 1st step: open connection and get data
			try
			{
				// Taken before GetConn, so if GetConn throws, conn is still null and nothing is
				// closed.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);

				Tuple<MySqlConnection, MySql.Data.MySqlClient.MySqlTransaction> connTra = this.m_StoreData.GetConn(transaction);
				conn = connTra.Item1;
				mysqltran = connTra.Item2;

				//tablename:TUserDevice
				//columnname:Id
				//columnname:UserId
				//columnname:User
				//columnname:Enable
				//columnname:Description
				//columnname:Registered
				//columnname:LastActivity
				//columnname:Application
				//columnname:Platform
				//columnname:ValidTill
				//columnname:DeviceId
				//columnname:Device
				using (MySqlCommand command = new MySqlCommand("select Id, `UserId`, `User`, `Enable`, `Description`, `Registered`, `LastActivity`, `Application`, `Platform`, `ValidTill`, `DeviceId`, `Device` from t_user_device", conn, mysqltran))
				{
					using (MySqlDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							// Named reads cover the columns expected to be non-NULL, including
							// DeviceId and Device after the nullable ones. Description (4),
							// LastActivity (6), Application (7), Platform (8) and ValidTill (9)
							// use ordinal IsNullDetect helpers, counted from Id at 0, so a change
							// to the select order must update them. Enable comes from GetBoolean.
							result.Add(
								new TableData_TUserDevice()
								{
									Id = reader.GetUInt32("Id"),
									UserId = reader.GetUInt32("UserId"),
									User = reader.GetGuid("User"),
									Enable = reader.GetBoolean("Enable"),
									Description = await reader.GetStringIsNullDetect(4),
									Registered = reader.GetDateTime("Registered"),
									LastActivity = await reader.GetDateTimeIsNullDetect(6),
									Application = await reader.GetStringIsNullDetect(7),
									Platform = await reader.GetStringIsNullDetect(8),
									ValidTill = await reader.GetDateTimeIsNullDetect(9),
									DeviceId = reader.GetUInt32("DeviceId"),
									Device = reader.GetGuid("Device"),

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
				// Leaving a transaction's connection open lets later commands in that transaction
				// use it.
				if (!isTransactionSet && conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}
}
