/*
 * Loads all of t_domain_auth_type_policy into TableData_TDomainAuthTypePolicy rows. It follows the
 * same connection and error pattern as the address table: GetCurrentData reuses GetTransactionData
 * with no transaction, and a connection outside a transaction is closed once the read ends.
 */
using RALROVO.Domain2.Shared.Config;
using static RALROVO.Domain2.Shared.DataModel.AuthInfo;
using static RALROVO.Domain2.Shared.DataModel.AuthTypePolicyInfo;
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
	/// One policy value for a domain, an authentication type and a policy key.
	/// </summary>
	internal class TableData_TDomainAuthTypePolicy : DbTableRowBase
	{
		public int DomainId;
		public Guid Domain;
		public AuthInfoKeys_Type AuthType;
		public AuthTypePolicyInfoKeys_Key Key;
		public int Value;
		// Read only by StoreData.ApiReads's readers that nothing calls; no column fills it
		public AuthInfoKeys_Status AuthStatus;

		public TableData_TDomainAuthTypePolicy()
		{
		}
	}

	internal class Table_TDomainAuthTypePolicy : DbTableBase<TableData_TDomainAuthTypePolicy>
	{
		public Table_TDomainAuthTypePolicy(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig)
		{
		}

		protected override async Task<List<TableData_TDomainAuthTypePolicy>> GetCurrentData()
		{
			return await GetTransactionData(null);
		}

		protected override async Task<List<TableData_TDomainAuthTypePolicy>> GetTransactionData(string transaction)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction dbTransaction = null;
			List<TableData_TDomainAuthTypePolicy> result = new List<TableData_TDomainAuthTypePolicy>();
			try
			{
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				var connResult = m_StoreData.GetConn(transaction);
				conn = connResult.Item1;
				dbTransaction = connResult.Item2;
				using (MySqlCommand cmd = new MySqlCommand("select DomainId, Domain, AuthType, `Key`, Value from t_domain_auth_type_policy", conn, dbTransaction))
				{
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							// Columns are read by name here, so the select list can be reordered
							// without harm. Key is stored as text and parsed with Enum.Parse,
							// which accepts a member name or a numeric string such as "2". It
							// throws ArgumentException for any other text, and neither catch block
							// wraps that exception.
							result.Add(new TableData_TDomainAuthTypePolicy()
							{
								DomainId = reader.GetInt32("DomainId"),
								Domain = reader.GetGuid("Domain"),
								AuthType = (AuthInfoKeys_Type)reader.GetInt32("AuthType"),
								Key = (AuthTypePolicyInfoKeys_Key)Enum.Parse(typeof(AuthTypePolicyInfoKeys_Key), reader.GetString("Key")),
								Value = reader.GetInt32("Value")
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
				// When the connection belongs to an open transaction it is left open, because
				// later commands of that transaction still use it.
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
