/*
 * Inserts and removes user-related rows in MariaDB: metadata, domain roles, group membership, auth
 * records, diff permissions and the user itself. Every async method gets a connection and
 * transaction pair from GetConn by transaction name and runs parameterized commands with GUIDs
 * passed as byte arrays. MySqlException is rethrown as a DomainException of type
 * MariaDBUnknownServerError. Multi-step methods start their own uniquely named transaction when
 * the caller's is not set, and they commit or roll it back themselves. Single-step methods use
 * whatever GetConn returns, and they close the connection in finally when no transaction is set. A
 * private helper builds the column list for selects from the user auth tables.
 */
using RALROVO.Core;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Api.Internal;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Auth;
using RALROVO.Domain2.Shared.Auth.Providers;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Entity.Base;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.FileOperations;
using RALROVO.Domain2.Shared.PagingEntries;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using RALROVO.Domain2.Store.MariaDB.Model;
using RALROVO.Domain2.Store.MariaDB.Rollback;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AuthInfo = RALROVO.Domain2.Shared.DataModel.AuthInfo;
using AuthInfoKeys = RALROVO.Domain2.Shared.DataModel.AuthInfo.AuthInfoKeys;

namespace RALROVO.Domain2.Store.MariaDB
{
	internal partial class StoreData : I_DS_API_InternalStore
	{
		#region User metadata
		/// <summary>
		/// Writes one t_user_metadata row per entry in Metadata, all under the same application id
		/// and one transaction. Any insert that does not report exactly one affected row throws,
		/// which rolls back all earlier inserts when this method owns the transaction.
		/// </summary>
		public async Task InsertUserMetadataInfoAsync(Guid userGuid, UserMetadataInfo userMetadataInfo, bool replaceKeyIfExists, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			// Validation runs before a transaction is started, so a rejected input leaves nothing
			// open to roll back.
			if ((userMetadataInfo.Metadata == null)||(userMetadataInfo.ApplicationInfo==null)) throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, "On insert metadata must contains Metadata, ApplicationInfo, ApplicationInfo.Id");
			if (userMetadataInfo.ApplicationInfo.Id == null) throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, "On insert metadata must contains Metadata, ApplicationInfo, ApplicationInfo.Id");
			// When the caller's named transaction is set, the work joins it and the caller decides
			// on commit. Otherwise a fresh name such as "InsertUserMetadataInfoAsync_<new guid>"
			// is made, so this call owns start, commit and rollback.
			bool isTransactionSet = IsTransactionSet(transactionName);
			if (!isTransactionSet) 
			{
				transactionName = "InsertUserMetadataInfoAsync_" + Guid.NewGuid().ToString();
				StartTransaction(transactionName, false);
			}

			using (StoreStatisticsOperator measure = new StoreStatisticsOperator(transactionName, "InsertUserMetadataInfo"))
			{
				try
				{
					string cmdString = "insert into t_user_metadata(User, Application, `Key`, Value, Guid) values (@User, @Application, @Key, @Value, @Guid)";

					// The tuple's first item is the connection and the second is the transaction;
					// both are reused for every insert in the loop.
					var connTran = GetConn(transactionName); var conn = connTran.Item1;var tran = connTran.Item2;

					foreach (var metadata in userMetadataInfo.Metadata)
					{
						// The new Guid is written back onto the caller's entry, so after success
						// each entry carries the id of its row. If a later insert fails, entries
						// already processed keep Guids whose rows were not committed.
						metadata.Guid = Guid.NewGuid();
						using (MySqlCommand cmd = new MySqlCommand(cmdString, conn, tran))
						{
							cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());
							cmd.Parameters.AddWithValue("@Application", userMetadataInfo.ApplicationInfo.Id.Value);
							cmd.Parameters.AddWithValue("@Key", metadata.Key);
							cmd.Parameters.AddWithValue("@Value", metadata.Value);
							cmd.Parameters.AddWithValue("@Guid", metadata.Guid.Value.ToByteArray());
							// An affected count other than 1 is turned into a DomainException, so
							// the catch below performs the rollback.
							if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1) throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, "Update operation didn't affect no one row");
						}
					}

					// Commit only happens when this method started the transaction; a joined
					// transaction is left for its owner.
					if (!isTransactionSet) CommitTransaction(transactionName);
				}
				catch (DomainException dex)
				{
					if (!isTransactionSet) RollbackTransaction(transactionName);
					throw dex;
				}
				catch (MySqlException mex)
				{
					if (!isTransactionSet) RollbackTransaction(transactionName);
					// Driver errors are wrapped with the original exception as the inner cause; a
					// rollback comes first when the transaction is owned here.
					throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, mex);
				}
			}
		}
		#endregion
		#region Domain

		/// <summary>
		/// Adds one t_domain_user_role row linking the user to the domain with the given role. No
		/// transaction is started here; the row goes through whatever connection GetConn supplies
		/// for the name.
		/// </summary>
		public async Task AddUserToDomainAsync(UserInfoBase userInfoBase, DomainInfoRole domainInfoRole, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction tran = null;
			using (StoreStatisticsOperator measure = new StoreStatisticsOperator(transactionName, "AddUserToDomain"))
			{
				try
				{
					// The flag is set inside try but declared outside, so finally can read it. It
					// stays false if IsTransactionSet throws, and conn is still null in that case.
					isTransactionSet = IsTransactionSet(transactionName);
					var connTran = GetConn(transactionName);conn = connTran.Item1; tran = connTran.Item2;

					// Validation runs after GetConn, so a rejected input still reaches finally,
					// which closes a standalone connection.
					if ((domainInfoRole.DomainInfo == null) || (!domainInfoRole.DomainInfo.Guid.HasValue) || (!userInfoBase.Guid.HasValue) || (!domainInfoRole.Role.HasValue)) throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, "Input data in domainInfoRole and userInfoBase can't be null");

					using (MySqlCommand cmd = new MySqlCommand("insert into t_domain_user_role (Domain, User, Role) values (@Domain, @User, @Role)", conn, tran))
					{
						cmd.Parameters.AddWithValue("@Domain", domainInfoRole.DomainInfo.Guid.Value.ToByteArray());
						cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
						// The role enum is stored as its unsigned integer value.
						cmd.Parameters.AddWithValue("@Role", (uint)domainInfoRole.Role.Value);
						if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1) throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, "Update operation didn't affect no one row");
					}
				}
				catch (DomainException dex)
				{
					throw dex;
				}
				catch (MySqlException mex)
				{
					throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, mex);
				}
				finally
				{
					// Only a connection not tied to a set transaction is closed here; a
					// transaction's connection stays open for its owner.
					if (!isTransactionSet) if (conn != null) { conn.Close(); conn.Dispose(); }
				}
			}
		}
		#endregion
		#region User
		/// <summary>
		/// Removes a user completely in one transaction. First, Creator references in t_user and
		/// t_group are handed to another admin of the user's owner domain. Then the user's rows are
		/// deleted from each dependent table, and finally from t_user.
		/// </summary>
		public async Task DeleteUserAsync(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			bool isTransactionSet = IsTransactionSet(transactionName);
			if (!isTransactionSet) 
			{
				transactionName = "DeleteUserAsync_" + Guid.NewGuid().ToString();
				StartTransaction(transactionName, false);
			}
			using (StoreStatisticsOperator measure = new StoreStatisticsOperator(transactionName, "DeleteUser"))
			{
				try
				{
					// The check runs after the transaction is started, so a missing Guid goes
					// through the catch and rolls back the transaction this call opened.
					if (!user.Guid.HasValue) throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, "UserInfoBase.Guid can't be null");

					var connTran = GetConn(transactionName); var conn = connTran.Item1; var tran = connTran.Item2;

					// The same transaction name is passed on, so the admin lookup runs on this
					// call's connection and transaction.
					List<UserInfoBase> domainAdmins = await GetDomainAdminInfoAsync(user.OwnerContext_Domain, transactionName, auditMessageCtx);
					
					// Picks the admin with the earliest ValidFrom whose Guid differs from the
					// deleted user. For example, if the admins are the deleted user (oldest), B
					// and C, then B is chosen. An empty list, or one holding only this user, gives
					// null.
					UserInfoBase otherDomainAdmin = domainAdmins.OrderBy(x => { return x.UserInfoDetail.ValidFrom; }).FirstOrDefault(x => x.Guid != user.Guid);

					// Having no replacement is not an error; the deletion continues, and the
					// warning records the domain and the deleted creator.
					if (otherDomainAdmin == null)
					{
						Domain2TraceSource.Engine.TraceEvent(TraceEventType.Warning, Thread.CurrentThread.ManagedThreadId, "System can not find other domain admin, creator will be set tu NULL, domain={0}, deleted creator={1}", user.OwnerContext_Domain.ToString(), user.Guid.Value.ToString());
					}

					// set this user as creator of user to other domain admin
					using (MySqlCommand cmd = new MySqlCommand("update t_user set Creator = @NewCreator where Creator = @OldCreator", conn, tran))
					{
						// With no replacement admin the parameter value is null, so Creator is
						// cleared instead of reassigned.
						cmd.Parameters.AddWithValue("@NewCreator", otherDomainAdmin == null ? null : otherDomainAdmin.Guid.Value.ToByteArray());
						cmd.Parameters.AddWithValue("@OldCreator", user.Guid.Value.ToByteArray());
						// The affected count is ignored because the user may have created no users
						// or groups.
						await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
					} 
					using (MySqlCommand cmd = new MySqlCommand("update t_group set Creator = @NewCreator where Creator = @OldCreator", conn, tran))
					{
						cmd.Parameters.AddWithValue("@NewCreator", otherDomainAdmin == null ? null : otherDomainAdmin.Guid.Value.ToByteArray());
						cmd.Parameters.AddWithValue("@OldCreator", user.Guid.Value.ToByteArray());
						await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
					}

					
					
					// Each helper call yields SQL text (Item1) and a matching parameter (Item2)
					// for a delete on the named table and column. The t_user row, matched by its
					// Guid column, comes last, after every table matched by User.
					var commands = new[] {
						MariaDBHelpers.GetDeleteBaseString("t_user_permissions_diff", "User", user.Guid.Value),
						MariaDBHelpers.GetDeleteBaseString("t_token", "User", user.Guid.Value),
						MariaDBHelpers.GetDeleteBaseString("t_reset_link", "User", user.Guid.Value),
						MariaDBHelpers.GetDeleteBaseString("t_registration_link", "User", user.Guid.Value),
						MariaDBHelpers.GetDeleteBaseString("t_user_auth", "User", user.Guid.Value),
						MariaDBHelpers.GetDeleteBaseString("t_user_auth_history", "User", user.Guid.Value),
						MariaDBHelpers.GetDeleteBaseString("t_domain_user_role", "User", user.Guid.Value),
						MariaDBHelpers.GetDeleteBaseString("t_user_group", "User", user.Guid.Value),
						MariaDBHelpers.GetDeleteBaseString("t_user_metadata", "User", user.Guid.Value),
						MariaDBHelpers.GetDeleteBaseString("t_user_device", "User", user.Guid.Value),
						MariaDBHelpers.GetDeleteBaseString("t_user", "Guid", user.Guid.Value),
					};
					// Counts are not checked, so tables holding no rows for this user are simply
					// passed over.
					for (int i = 0; i < commands.Length; i++)
					{
						using (var cmd = new MySqlCommand(commands[i].Item1, conn, tran))
						{

							// Each fresh command gets the parameter prepared by the helper for its
							// table.
							cmd.Parameters.Add(commands[i].Item2);
							await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
						}
					}

					if (!isTransactionSet) CommitTransaction(transactionName);
				}
				catch (DomainException dex)
				{
					if (!isTransactionSet) RollbackTransaction(transactionName);
					throw dex;
				}
				catch (MySqlException mex)
				{
					if (!isTransactionSet) RollbackTransaction(transactionName);
					throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, mex);
				}
			}
		}
		#endregion
		#region User Auth

		/// <summary>
		/// Deletes the single t_user_auth row whose Guid is authInfo.Guid. A missing row, which
		/// gives an affected count other than 1, throws a DomainException.
		/// </summary>
		public async Task DeleteUserAuthInfoAsync(Guid userGuid, AuthInfo authInfo, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction tran = null;
			using (StoreStatisticsOperator measure = new StoreStatisticsOperator(transactionName, "DeleteUserAuthInfo"))
			{
				try
				{
					isTransactionSet = IsTransactionSet(transactionName);
					var connTran = GetConn(transactionName); conn = connTran.Item1; tran = connTran.Item2;

					// Reading Guid.Value on a null Guid throws InvalidOperationException. Neither
					// catch below handles that, but finally still closes a standalone connection.
					var command = MariaDBHelpers.GetDeleteBaseString("t_user_auth", "Guid", authInfo.Guid.Value);
					using (MySqlCommand cmd = new MySqlCommand(command.Item1, conn, tran))
					{
						cmd.Parameters.Add(command.Item2);

						if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1) throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, "Update operation didn't affect no one row");
					}
				}
				catch (DomainException dex)
				{
					throw dex;
				}
				catch (MySqlException mex)
				{
					throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, mex);
				}
				finally
				{
					if (!isTransactionSet) if (conn != null) { conn.Close(); conn.Dispose(); }
				}
			}
		}

		/// <summary>
		/// Same pattern as DeleteUserAuthInfoAsync, but against t_user_auth_history; exactly one
		/// row must be removed.
		/// </summary>
		public async Task DeleteUserAuthHistoryInfoAsync(Guid userGuid, AuthInfo authInfo, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction tran = null;
			using (StoreStatisticsOperator measure = new StoreStatisticsOperator(transactionName, "DeleteUserAuthHistoryInfo"))
			{
				try
				{
					isTransactionSet = IsTransactionSet(transactionName);
					var connTran = GetConn(transactionName);conn = connTran.Item1;tran = connTran.Item2;

					var command = MariaDBHelpers.GetDeleteBaseString("t_user_auth_history", "Guid", authInfo.Guid.Value);
					using (MySqlCommand cmd = new MySqlCommand(command.Item1, conn, tran))
					{
						cmd.Parameters.Add(command.Item2);

						if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1) throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, "Update operation didn't affect no one row");
					}
				}
				catch (DomainException dex)
				{
					throw dex;
				}
				catch (MySqlException mex)
				{
					throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, mex);
				}
				finally
				{
					if (!isTransactionSet) if (conn != null) { conn.Close(); conn.Dispose(); }
				}
			}
		}
		#endregion

		#region Group

		/// <summary>
		/// Deletes one t_user_group row matching both the user and the group. If the user is not in
		/// the group, zero rows are affected and a DomainException is thrown.
		/// </summary>
		public async Task RemoveUserFromGroupAsync(Guid userGuid, Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction tran = null;
			using (StoreStatisticsOperator measure = new StoreStatisticsOperator(transactionName, "RemoveUserFromGroup"))
			{
				try
				{
					isTransactionSet = IsTransactionSet(transactionName);
					var connTran = GetConn(transactionName);conn = connTran.Item1;tran = connTran.Item2;

					// Group is quoted with backticks because GROUP is a reserved word in SQL.
					using (MySqlCommand cmd = new MySqlCommand("delete from t_user_group where User = @User and `Group` = @Group", conn, tran))
					{
						cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());
						cmd.Parameters.AddWithValue("@Group", groupGuid.ToByteArray());
						
						if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1) throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, "Update operation didn't affect no one row");
					}
				}
				catch (DomainException dex)
				{
					throw dex;
				}
				catch (MySqlException mex)
				{
					throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, mex);
				}
				finally
				{
					if (!isTransactionSet) if (conn != null) { conn.Close(); conn.Dispose(); }
				}
			}
		}

		#endregion

		#region User metadata
		/// <summary>
		/// Deletes the t_user_metadata row selected by metadataGuid alone. Exactly one row must be
		/// removed, otherwise a DomainException follows.
		/// </summary>
		public async Task DeleteUserMetadataAsync(Guid metadataGuid, Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction tran = null;
			using (StoreStatisticsOperator measure = new StoreStatisticsOperator(transactionName, "DeleteUserMetadata"))
			{
				try
				{
					isTransactionSet = IsTransactionSet(transactionName);
					var connTran = GetConn(transactionName);conn = connTran.Item1;tran = connTran.Item2;

					using (MySqlCommand cmd = new MySqlCommand("delete from t_user_metadata where Guid = @Guid", conn, tran))
					{
						cmd.Parameters.AddWithValue("@Guid", metadataGuid.ToByteArray());
						if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1) throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, "Update operation didn't affect no one row");
					}
				}
				catch (DomainException dex)
				{
					throw dex;
				}
				catch (MySqlException mex)
				{
					throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, mex);
				}
				finally
				{
					if (!isTransactionSet) if (conn != null) { conn.Close(); conn.Dispose(); }
				}
			}
		}
		#endregion

		#region User permissions

		/// <summary>
		/// Deletes all t_user_permissions_diff rows for the user within one domain. Zero deleted
		/// rows is accepted, so clearing a user with no diff permissions succeeds.
		/// </summary>
		public async Task ClearUserDiffPermissionsAsync(Guid userGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			// IsTransactionSet is called outside the try here, so an exception from it is not
			// wrapped and never reaches finally.
			bool isTransactionSet = IsTransactionSet(transactionName);
			MySqlConnection conn = null;
			MySqlTransaction tran = null;
			using (StoreStatisticsOperator measure = new StoreStatisticsOperator(transactionName, "ClearUserDiffPermissions"))
			{
				try
				{
					var connTran = GetConn(transactionName);conn = connTran.Item1;tran = connTran.Item2;

					using (MySqlCommand cmd = new MySqlCommand("delete from t_user_permissions_diff where User = @User and Domain = @Domain", conn, tran))
					{
						cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());
						cmd.Parameters.AddWithValue("@Domain", domainGuid.ToByteArray());
						await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
					}
				}
				catch (DomainException dex)
				{
					throw dex;
				}
				catch (MySqlException mex)
				{
					throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, mex);
				}
				finally
				{
					if (!isTransactionSet) if (conn != null) { conn.Close(); conn.Dispose(); }
				}
			}
		}
		
		/// <summary>
		/// Removes a user from one domain under a single transaction, started here when the
		/// caller's is not set. The user's diff permissions in that domain are cleared first, then
		/// the role row is deleted.
		/// </summary>
		public async Task RemoveUserFromDomainAsync(UserInfoBase userInfoBase, Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			bool isTransactionSet = IsTransactionSet(transactionName);
			if (!isTransactionSet) 
			{
				transactionName = "RemoveUserFromDomainAsync_" + Guid.NewGuid().ToString();
				StartTransaction(transactionName, false);
			}
			// The connection is taken before measurement starts and is reused by both deletes.
			var connTran = GetConn(transactionName);var conn = connTran.Item1;var tran = connTran.Item2;

			using (StoreStatisticsOperator measure = new StoreStatisticsOperator(transactionName, "RemoveUserFromDomain"))
			{
				try
				{
					if (!userInfoBase.Guid.HasValue) throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, "Input data in userInfoBase can't be null");

					using (MySqlCommand cmd = new MySqlCommand("delete from t_user_permissions_diff where User = @User and Domain = @Domain", conn, tran))
					{
						cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
						cmd.Parameters.AddWithValue("@Domain", domain.ToByteArray());
						// Any number of diff rows, including zero, is acceptable here.
						await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
					}

					using (MySqlCommand cmd = new MySqlCommand("delete from t_domain_user_role where Domain = @Domain and User = @User", conn, tran))
					{
						cmd.Parameters.AddWithValue("@Domain", domain.ToByteArray());
						cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
						// Exactly one role row must go. If the user had no role in the domain, the
						// exception makes an owned transaction roll back the diff deletion too.
						if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1) throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, "Update operation didn't affect no one row");
					}

					// Both deletes become visible together only when this method owns the
					// transaction.
					if (!isTransactionSet) CommitTransaction(transactionName);
				}
				catch (DomainException dex)
				{
					if (!isTransactionSet) RollbackTransaction(transactionName);
					throw dex;
				}
				catch (MySqlException mex)
				{
					if (!isTransactionSet) RollbackTransaction(transactionName);
					throw new DomainException(DomainExceptionType.MariaDBUnknownServerError, mex);
				}
			}
		}
		#endregion
		#region Help methods

		/// <summary>
		/// Builds the SELECT base for t_user_auth or its history table and outputs the column
		/// mapping produced by the helper. The column names come from the AuthInfoKeys values,
		/// followed by fixed extra columns.
		/// </summary>
		private StringBuilder GetSelectBaseStringUserAuth(string table, bool isHistoryTable, out Dictionary<string, int> columnMapping)
		{
			List<string> needKeys = new List<string>();
			// Names are added in the order the enum values are returned, which fixes their order
			// in the list handed to the helper.
			foreach (AuthInfoKeys key in DataModelHelpers.EnumGetValues<AuthInfoKeys>())
			{
				switch (key)
				{
					case AuthInfoKeys.AccessToken:
					case AuthInfoKeys.RefreshToken:
					case AuthInfoKeys.ValidTo:
						// The history table skips AccessToken, RefreshToken and ValidTo; the live
						// table includes them.
						if (isHistoryTable) continue;
						needKeys.Add(key.ToString());
						break;
					// System, Provider, State and EsgfOIDC are never selected as columns from
					// either table.
					case AuthInfoKeys.System:
						break;
					case AuthInfoKeys.Provider:
						break;
					case AuthInfoKeys.State:
						break;
					case AuthInfoKeys.EsgfOIDC:
						break;
					default:
						// Every other key is used directly as a column name through its enum name.
						needKeys.Add(key.ToString());
						break;
				}
			}
			// The four AuthData columns and User are appended for both tables, after all
			// enum-derived names.
			needKeys.Add("AuthData1");
			needKeys.Add("AuthData2");
			needKeys.Add("AuthData3");
			needKeys.Add("AuthData4");
			needKeys.Add("User");

			// The helper takes the table and column list and fills columnMapping through its out
			// parameter.
			return MariaDBHelpers.GetSelectBaseString(table, needKeys, out columnMapping);
		}

		#endregion
	}
}
