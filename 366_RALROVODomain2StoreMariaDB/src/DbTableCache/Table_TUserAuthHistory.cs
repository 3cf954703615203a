/*
 * Models a t_user_auth_history row and loads the entire table into a list of them. The row has the
 * same identity, type, validity and four binary data columns as a t_user_auth row, but no login
 * time or change flags. Copy re-derives the four byte arrays after the base copy. The loader reads
 * eleven columns through the connection StoreData returns for the given transaction id.
 */
using System;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Core.Extensions;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Shared.Config;
using Microsoft.Extensions.Logging;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
	internal class TableData_TUserAuthHistory : DbTableRowBase
	{
		public uint Id;
		public Guid Guid;
		public uint UserId;
		public Guid User;
		public AuthInfo.AuthInfoKeys_Type Type;
		public DateTime ValidTo;
		public DateTime ValidFrom;
		public byte[] AuthData1;
		public byte[] AuthData2;
		public byte[] AuthData3;
		public byte[] AuthData4;

		/// <summary>
		/// base.Copy must return a TableData_TUserAuthHistory or the cast throws. The four AuthData
		/// arrays are then set from ArrayHelpers.ShallowCopy of this row's arrays, while every
		/// other field stays as base.Copy produced it.
		/// </summary>
		public override DbTableRowBase Copy()
		{
			//shallow copy
			TableData_TUserAuthHistory result = (TableData_TUserAuthHistory)base.Copy();
			result.AuthData1 = RALROVO.Core.Extensions.ArrayHelpers.ShallowCopy(this.AuthData1);
			result.AuthData2 = RALROVO.Core.Extensions.ArrayHelpers.ShallowCopy(this.AuthData2);
			result.AuthData3 = RALROVO.Core.Extensions.ArrayHelpers.ShallowCopy(this.AuthData3);
			result.AuthData4 = RALROVO.Core.Extensions.ArrayHelpers.ShallowCopy(this.AuthData4);

			return result;
		}
	}
	internal class Table_TUserAuthHistory: DbTableBase<TableData_TUserAuthHistory>
	{

		public Table_TUserAuthHistory(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig): base(storeData, logger, storeConfig)
		{
		}

		protected override async Task<List<TableData_TUserAuthHistory>> GetCurrentData()
		{
			// Delegates with a null transaction id; the shared query, mapping and connection
			// release all live in GetTransactionData.
			return await this.GetTransactionData(null);
		}

		protected override async Task<List<TableData_TUserAuthHistory>> GetTransactionData(string transaction)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySql.Data.MySqlClient.MySqlTransaction mysqltran = null;
			List<TableData_TUserAuthHistory> result = new List<TableData_TUserAuthHistory>();

			// 1st step: open connection and get data
			try
			{
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);

				Tuple<MySqlConnection, MySql.Data.MySqlClient.MySqlTransaction> connTra = this.m_StoreData.GetConn(transaction);
				conn = connTra.Item1;
				mysqltran = connTra.Item2;

				//tablename:TUserAuthHistory
				//columnname:Id
				//columnname:Guid
				//columnname:UserId
				//columnname:User
				//columnname:Type
				//columnname:ValidTo
				//columnname:ValidFrom
				//columnname:AuthData1
				//columnname:AuthData2
				//columnname:AuthData3
				//columnname:AuthData4
				using (MySqlCommand command = new MySqlCommand("select Id, `Guid`, `UserId`, `User`, `Type`, `ValidTo`, `ValidFrom`, `AuthData1`, `AuthData2`, `AuthData3`, `AuthData4` from t_user_auth_history", conn, mysqltran))
				{
					using (MySqlDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							// AuthData1 to AuthData4 are read by ordinals 7 to 10, their positions
							// in the select list after Id at 0 and ValidFrom at 6. Adding or
							// moving a column before them means shifting these numbers.
							result.Add(
								new TableData_TUserAuthHistory()
								{
									Id = reader.GetUInt32("Id"),
									Guid = reader.GetGuid("Guid"),
									UserId = reader.GetUInt32("UserId"),
									User = reader.GetGuid("User"),
									Type = (AuthInfo.AuthInfoKeys_Type)reader.GetUInt32("Type"),
									ValidTo = reader.GetDateTime("ValidTo"),
									ValidFrom = reader.GetDateTime("ValidFrom"),
									AuthData1 = await reader.GetByteArrayIsNullDetect(7),
									AuthData2 = await reader.GetByteArrayIsNullDetect(8),
									AuthData3 = await reader.GetByteArrayIsNullDetect(9),
									AuthData4 = await reader.GetByteArrayIsNullDetect(10),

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
				// MySQL errors are wrapped as STORE_ERROR with the MySqlException passed along;
				// other exception types are not caught and propagate unchanged.
				throw new Domain2.Shared.Exception.DomainException(
					 Domain2.Shared.Exception.DomainExceptionType.STORE_ERROR, ex
				 );
			}
			finally
			{
				// The connection is closed and disposed only when it was used outside a set
				// transaction, so a transaction's connection stays usable for its later commands.
				if (!isTransactionSet && conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}
}
