/*
 * Declares the row shape of t_token and reads the whole table into a list of those rows.
 * Table_TToken runs one seven-column select through the connection and transaction that StoreData
 * hands out for the given transaction id. GetCurrentData is the same read with a null id. A
 * connection belonging to a set transaction is left open for it; any other is closed and disposed
 * once reading ends, whether it succeeded or threw.
 */
using System;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Shared.Config;
using Microsoft.Extensions.Logging;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
	internal class TableData_TToken : DbTableRowBase
	{
		public string Token;
		public UInt32 UserId;
		public Guid User;
		public AuthInfo.AuthInfoKeys_Type AuthType;
		public DateTime CreatedUtc;
		public DateTime ValidToUtc;
		public string CustomData;

	}
	internal class Table_TToken: DbTableBase<TableData_TToken>
	{

		public Table_TToken(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig): base(storeData, logger, storeConfig)
		{
		}

		protected override async Task<List<TableData_TToken>> GetCurrentData()
		{
			return await this.GetTransactionData(null);
		}

		protected override async Task<List<TableData_TToken>> GetTransactionData(string transaction)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySql.Data.MySqlClient.MySqlTransaction mysqltran = null;
			List<TableData_TToken> result = new List<TableData_TToken>();

			// 1st step: open connection and get data
			try
			{
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);

				Tuple<MySqlConnection, MySql.Data.MySqlClient.MySqlTransaction> connTra = this.m_StoreData.GetConn(transaction);
				conn = connTra.Item1;
				mysqltran = connTra.Item2;

				//tablename:TToken
				//columnname:Token
				//columnname:UserId
				//columnname:User
				//columnname:AuthType
				//columnname:CreatedUtc
				//columnname:ValidToUtc
				//columnname:CustomData
				using (MySqlCommand command = new MySqlCommand("select `Token`, `UserId`, `User`, `AuthType`, `CreatedUtc`, `ValidToUtc`, `CustomData` from t_token", conn, mysqltran))
				{
					using (MySqlDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							// Named getters, which throw on NULL, read the six columns expected to
							// hold a value. CustomData goes through the ordinal-based IsNullDetect
							// helper. Its ordinal 6 is its position in the select list (Token 0
							// through CustomData 6), so reordering the columns means updating that
							// number. AuthType is cast from the unsigned value without a range
							// check.
							result.Add(
								new TableData_TToken()
								{
									Token = reader.GetString("Token"),
									UserId = reader.GetUInt32("UserId"),
									User = reader.GetGuid("User"),
									AuthType = (AuthInfo.AuthInfoKeys_Type)reader.GetUInt32("AuthType"),
									CreatedUtc = reader.GetDateTime("CreatedUtc"),
									ValidToUtc = reader.GetDateTime("ValidToUtc"),
									CustomData = await reader.GetStringIsNullDetect(6),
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
				// Closing a connection that belongs to a set transaction would break later
				// commands in that transaction, so only a connection used outside one is released
				// here.
				if (!isTransactionSet && conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}
}
