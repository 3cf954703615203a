/*
 * Reads every row of the v_user view into TableData_VUser objects, either on a registered
 * transaction's connection or on one obtained for this call alone. GetCurrentData reuses the
 * transactional reader, so both paths share one query and mapping. MySQL errors become
 * DomainException with STORE_ERROR.
 */
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
	internal class Table_VUser : DbTableBase<TableData_VUser>
	{
		public Table_VUser(StoreData storeData, Microsoft.Extensions.Logging.ILogger logger, StoreModulesConfig storeConfig, IDbTableBase[] partsOfDbView) : base(storeData, logger, storeConfig, partsOfDbView)
		{
		}

		protected override async Task<List<TableData_VUser>> GetCurrentData()
		{
			// A null transaction name reuses the transactional reader below.
			return await GetTransactionData(null);
		}

		protected override async Task<List<TableData_VUser>> GetTransactionData(string transaction)
		{
			// These start unset so the finally block closes nothing if obtaining the connection
			// fails.
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction asc = null;

			List<TableData_VUser> result = new List<TableData_VUser>();
			try
			{
				// This flag decides ownership in finally: a transaction's connection stays open, a
				// connection obtained for this call is closed.
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				var connAndTransaction = m_StoreData.GetConn(transaction);
				conn = connAndTransaction.Item1;
				asc = connAndTransaction.Item2;

				// Column order here fixes the ordinals 0 to 22 read below, so reordering or
				// inserting columns breaks the mapping.
				using (MySqlCommand cmd = new MySqlCommand(
					"select " +
					"`Guid`, `Domain`, `Login`, `FullyQualifiedName`, `Name`, `Surname`, " +
					"`ValidTo`, `Creator`, `Alias`, `State`, `MaxTmpUsers`, `CreatedTmpUsers`, " +
					"`Mail`, `Phone`, `ValidFrom`, `Role`, `IsTemporary`, `Description`, `Created`, " +
					"`LastUpdater`, `LastUpdate`, `DeleteAfter`, `IsLoginUnique` from v_user",
					conn, asc))
				using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
				{
					while (await reader.ReadAsync())
					{
						// Guid, Domain, Login, FullyQualifiedName, State, Role, IsTemporary and
						// IsLoginUnique are read directly; the other columns go through the
						// IsNullDetect helpers. Role is read unsigned, then cast to int and the
						// enum.
						result.Add(new TableData_VUser()
						{
							Guid = reader.GetGuid(0),
							Domain = reader.GetGuid(1),
							Login = reader.GetString(2),
							FullyQualifiedName = reader.GetString(3),
							Name = await reader.GetStringIsNullDetect(4),
							Surname = await reader.GetStringIsNullDetect(5),
							ValidTo = await reader.GetDateTimeIsNullDetect(6),
							Creator = await reader.GetGuidIsNullDetect(7),
							Alias = await reader.GetStringIsNullDetect(8),
							State = (UserInfoBaseData.UserInfoBaseDataKeys_State)reader.GetInt32(9),
							MaxTmpUsers = await reader.GetIntIsNullDetect(10),
							CreatedTmpUsers = await reader.GetIntIsNullDetect(11),
							Mail = await reader.GetStringIsNullDetect(12),
							Phone = await reader.GetStringIsNullDetect(13),
							ValidFrom = await reader.GetDateTimeIsNullDetect(14),
							Role = (DomainInfoRole.DomainInfoRoleKeys_Role)(int)reader.GetUInt32(15),
							IsTemporary = reader.GetBoolean(16),
							Description = await reader.GetStringIsNullDetect(17),
							Created = await reader.GetDateTimeIsNullDetect(18),
							LastUpdater = await reader.GetGuidIsNullDetect(19),
							LastUpdate = await reader.GetDateTimeIsNullDetect(20),
							DeleteAfter = await reader.GetDateTimeIsNullDetect(21),
							IsLoginUnique = reader.GetBoolean(22)
						});
					}
				}

				// A view with no rows yields an empty list, not null.
				return result;
			}
			catch (DomainException)
			{
				// Domain errors pass through unchanged.
				throw;
			}
			catch (MySqlException exc)
			{
				// MySQL errors are wrapped with the original exception; other exception types
				// propagate as they are.
				throw new DomainException(DomainExceptionType.STORE_ERROR, exc);
			}
			finally
			{
				// Only a connection not bound to a registered transaction is closed here.
				if (!isTransactionSet && conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}
}
