/*
 * Gives t_user rows their in-memory form and loads the entire table into a list of them. The query
 * selects twenty-two columns; fields with no matching column keep their default values. Columns
 * expected to be non-NULL are read by name, and nullable ones through the ordinal-based
 * IsNullDetect helpers, so the select list order and those ordinals must stay aligned. The
 * connection is closed afterwards only when it is not part of a set transaction, and MySQL errors
 * become STORE_ERROR DomainExceptions.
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
	internal class TableData_TUser : DbTableRowBase
	{
		public uint Id;
		public Guid Guid;
		public uint DomainId;
		public Guid Domain;
		public string Login;
		public string Name;
		public string Surname;
		public DateTime? ValidTo;
		public uint? CreatorId;
		public Guid? Creator;
		public string Alias;
		public UserInfoBaseData.UserInfoBaseDataKeys_State State;
		public uint? MaxTmpUsers;
		public string Mail;
		public string Phone;
		public DateTime? ValidFrom;
		public string Description;
		public DateTime? Created;
		public Guid? LastUpdater;
		public uint? LastUpdaterId;
		public DateTime? LastUpdate;
		public DateTime? DeleteAfter;
		// Read only by StoreData.ApiReads's readers that nothing calls; no column fills it
		public bool Disabled;
		/// <summary>
		/// LastLoginGroup, HomeDomain, HomeDomainType and Flag have no column in the select below,
		/// so rows loaded by Table_TUser leave them at their defaults.
		/// </summary>
		public Guid? LastLoginGroup;
		public Guid HomeDomain;
		public string HomeDomainType;
		public uint Flag;

	}
	internal class Table_TUser: DbTableBase<TableData_TUser>
	{

		public Table_TUser(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig): base(storeData, logger, storeConfig)
		{
		}

		protected override async Task<List<TableData_TUser>> GetCurrentData()
		{
			// A null transaction id routes the read through whatever connection StoreData.GetConn
			// returns for no transaction.
			return await this.GetTransactionData(null);
		}

		protected override async Task<List<TableData_TUser>> GetTransactionData(string transaction)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySql.Data.MySqlClient.MySqlTransaction mysqltran = null;
			List<TableData_TUser> result = new List<TableData_TUser>();

			// 1st step: open connection and get data
			try
			{
				// Set first so that a GetConn failure leaves conn null and the finally block skips
				// closing.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);

				Tuple<MySqlConnection, MySql.Data.MySqlClient.MySqlTransaction> connTra = this.m_StoreData.GetConn(transaction);
				conn = connTra.Item1;
				mysqltran = connTra.Item2;

				//tablename:TUser
				//columnname:Id
				//columnname:Guid
				//columnname:DomainId
				//columnname:Domain
				//columnname:Login
				//columnname:Name
				//columnname:Surname
				//columnname:ValidTo
				//columnname:CreatorId
				//columnname:Creator
				//columnname:Alias
				//columnname:State
				//columnname:MaxTmpUsers
				//columnname:Mail
				//columnname:Phone
				//columnname:ValidFrom
				//columnname:Description
				//columnname:Created
				//columnname:LastUpdater
				//columnname:LastUpdaterId
				//columnname:LastUpdate
				//columnname:DeleteAfter
				using (MySqlCommand command = new MySqlCommand("select Id, `Guid`, `DomainId`, `Domain`, `Login`, `Name`, `Surname`, `ValidTo`, `CreatorId`, `Creator`, `Alias`, `State`, `MaxTmpUsers`, `Mail`, `Phone`, `ValidFrom`, `Description`, `Created`, `LastUpdater`, `LastUpdaterId`, `LastUpdate`, `DeleteAfter` from t_user", conn, mysqltran))
				{
					using (MySqlDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							// Ordinals count from 0 in the select list: Login is 4, so Name is 5
							// and Surname 6, up to DeleteAfter at 21. Inserting a column before
							// them shifts every later ordinal. State is read as a signed Int32,
							// unlike the unsigned reads elsewhere, and cast to the enum without a
							// range check.
							result.Add(
								new TableData_TUser()
								{
									Id = reader.GetUInt32("Id"),
									Guid = reader.GetGuid("Guid"),
									DomainId = reader.GetUInt32("DomainId"),
									Domain = reader.GetGuid("Domain"),
									Login = reader.GetString("Login"),
									Name = await reader.GetStringIsNullDetect(5),
									Surname = await reader.GetStringIsNullDetect(6),
									ValidTo = await reader.GetDateTimeIsNullDetect(7),
									CreatorId = await reader.GetUintIsNullDetect(8),
									Creator = await reader.GetGuidIsNullDetect(9),
									Alias = await reader.GetStringIsNullDetect(10),
									State = (UserInfoBaseData.UserInfoBaseDataKeys_State)reader.GetInt32("State"),
									MaxTmpUsers = await reader.GetUintIsNullDetect(12),
									Mail = await reader.GetStringIsNullDetect(13),
									Phone = await reader.GetStringIsNullDetect(14),
									ValidFrom = await reader.GetDateTimeIsNullDetect(15),
									Description = await reader.GetStringIsNullDetect(16),
									Created = await reader.GetDateTimeIsNullDetect(17),
									LastUpdater = await reader.GetGuidIsNullDetect(18),
									LastUpdaterId = await reader.GetUintIsNullDetect(19),
									LastUpdate = await reader.GetDateTimeIsNullDetect(20),
									DeleteAfter = await reader.GetDateTimeIsNullDetect(21),

								}
							);
						}
					}
				}

				return result;
			}
			catch (Domain2.Shared.Exception.DomainException ex)
			{
				// DomainException passes through without being wrapped again.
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
				// A connection tied to a set transaction stays open for the rest of that
				// transaction; any other is closed and disposed here.
				if (!isTransactionSet && conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}
}
