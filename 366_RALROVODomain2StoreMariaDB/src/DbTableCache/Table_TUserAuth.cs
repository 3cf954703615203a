/*
 * Models a t_user_auth row, including four binary authentication data columns, and loads the
 * entire table into a list of them. Copy gives the four byte arrays separate handling on top of
 * DbTableRowBase.Copy. The read runs one fourteen-column select through the connection StoreData
 * returns for the transaction id, maps each row, and closes the connection afterwards only when no
 * transaction is set. MySQL errors surface as STORE_ERROR DomainExceptions.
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
	internal class TableData_TUserAuth : DbTableRowBase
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
		public DateTime? LastLogin;
		public bool? ChangeAfter1stLogin;
		public bool? ChangeDataDisabled;

		/// <summary>
		/// The cast requires base.Copy to return an object of this runtime type, or it throws
		/// InvalidCastException. Each AuthData field is then reassigned from
		/// ArrayHelpers.ShallowCopy of this row's array, so what the copy shares with the original
		/// for these four fields is decided by that helper, not by base.Copy.
		/// </summary>
		public override DbTableRowBase Copy()
		{
			//shallow copy
			TableData_TUserAuth result = (TableData_TUserAuth)base.Copy();
			result.AuthData1 = RALROVO.Core.Extensions.ArrayHelpers.ShallowCopy(this.AuthData1);
			result.AuthData2 = RALROVO.Core.Extensions.ArrayHelpers.ShallowCopy(this.AuthData2);
			result.AuthData3 = RALROVO.Core.Extensions.ArrayHelpers.ShallowCopy(this.AuthData3);
			result.AuthData4 = RALROVO.Core.Extensions.ArrayHelpers.ShallowCopy(this.AuthData4);

			return result;
		}
	}
	internal class Table_TUserAuth: DbTableBase<TableData_TUserAuth>
	{

		public Table_TUserAuth(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig): base(storeData, logger, storeConfig)
		{
		}

		protected override async Task<List<TableData_TUserAuth>> GetCurrentData()
		{
			// Passing null reuses the same query and mapping as a transactional read.
			return await this.GetTransactionData(null);
		}

		protected override async Task<List<TableData_TUserAuth>> GetTransactionData(string transaction)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySql.Data.MySqlClient.MySqlTransaction mysqltran = null;
			List<TableData_TUserAuth> result = new List<TableData_TUserAuth>();

			// 1st step: open connection and get data
			try
			{
				// Recorded before GetConn so a GetConn failure leaves conn null and the finally
				// block does nothing.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);

				Tuple<MySqlConnection, MySql.Data.MySqlClient.MySqlTransaction> connTra = this.m_StoreData.GetConn(transaction);
				conn = connTra.Item1;
				mysqltran = connTra.Item2;

				//tablename:TUserAuth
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
				//columnname:LastLogin
				//columnname:ChangeAfter1stLogin
				//columnname:ChangeDataDisabled
				using (MySqlCommand command = new MySqlCommand("select Id, `Guid`, `UserId`, `User`, `Type`, `ValidTo`, `ValidFrom`, `AuthData1`, `AuthData2`, `AuthData3`, `AuthData4`, `LastLogin`, `ChangeAfter1stLogin`, `ChangeDataDisabled` from t_user_auth", conn, mysqltran))
				{
					using (MySqlDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							// Type, ValidTo and ValidFrom are read by name with getters that throw
							// on NULL. The binary, LastLogin and two flag columns go through
							// IsNullDetect helpers by ordinal: AuthData1 sits at 7 after Id 0
							// through ValidFrom 6, and ChangeDataDisabled at 13. The ordinals must
							// therefore follow the select order.
							result.Add(
								new TableData_TUserAuth()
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
									LastLogin = await reader.GetDateTimeIsNullDetect(11),
									ChangeAfter1stLogin = await reader.GetBoolIsNullDetect(12),
									ChangeDataDisabled = await reader.GetBoolIsNullDetect(13),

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
