/*
 * Reads the permission catalogue, the group list and filtered or paged user lists from MariaDB for
 * the internal store. Every method follows the same pattern. It opens a StoreStatisticsOperator
 * scope, notes whether the named transaction already exists, and gets the connection and
 * transaction from GetConn. It then reads rows, and in finally closes and disposes the connection
 * only when no transaction existed beforehand. A MySqlException is wrapped as a DomainException of
 * type UnknownError. GetUsers also runs further lookups for each row, passing the same
 * transactionName while its reader is still being read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Transactions;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Store.MariaDB
{
	using RALROVO.Domain2.Store.MariaDB.Helpers;
	using MySql.Data.MySqlClient;
	using RALROVO.Domain2.Shared.Exception;

	internal partial class StoreData : I_DS_API_InternalStore
	{
		/// <summary>
		/// Joins each c_permission row to its c_permission_group row and maps the columns by
		/// position: 0 is the permission Guid, 2 is its name, 3 is the group name and 4 is the
		/// description.
		/// </summary>
		public async Task<RALROVO.Domain2.Shared.Permissions.PermissionDataModel.Permission[]> GetPermissionDatabase(string transactionName)
		{
			List<RALROVO.Domain2.Shared.Permissions.PermissionDataModel.Permission> permissionList = new List<Shared.Permissions.PermissionDataModel.Permission>();

			// Set before GetConn is called so that finally can tell a connection opened for this
			// call from one owned by an enclosing transaction.
			bool didTransactionAlreadyExist = false;
			MySqlConnection conn = null;
			MySqlTransaction trans = null;

			using (StoreStatisticsOperator sm = new StoreStatisticsOperator(transactionName, "GetPermissionDatabase"))
			{
				try
				{
					didTransactionAlreadyExist = IsTransactionSet(transactionName);
					var tuple = GetConn(transactionName);
					conn = tuple.Item1;
					trans = tuple.Item2;

					using (MySqlCommand command = new MySqlCommand(
						"select c.Guid, c.Group, c.Name, g.Name, c.Description from c_permission c inner join c_permission_group g on c.GroupId = g.Id",
						conn, trans))
					{
						using (MySqlDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
						{
							while (await reader.ReadAsync())
							{
								RALROVO.Domain2.Shared.Permissions.PermissionDataModel.Permission permission = new Shared.Permissions.PermissionDataModel.Permission(
									reader.GetGuid(0),
									MariaDBHelpers.TryParseEnum<RALROVO.Domain2.Shared.Permissions.PermissionDataKeys.PermissionKeys>(null, reader.GetString(2)),
									new Shared.Permissions.PermissionDataModel.Group(
										reader.GetGuid(1),
										MariaDBHelpers.TryParseEnum<RALROVO.Domain2.Shared.Permissions.PermissionDataKeys.PermissionGroupKeys>(null, reader.GetString(3))));
								// A NULL description becomes null instead of throwing from
								// GetString.
								permission.Description = reader.IsDBNull(4) ? null : reader.GetString(4);

								permissionList.Add(permission);
							}
						}
					}

					// An empty permission table yields an empty array, not null.
					return permissionList.ToArray();
				}
				catch (RALROVO.Domain2.Shared.Exception.DomainException e)
				{
					// A DomainException is caught first so that it passes through as it is and is
					// not wrapped again.
					throw e;
				}
				catch (MySqlException ex)
				{
					throw new DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UnknownError, ex);
				}
				finally
				{
					// Only a connection this call opened is closed; one belonging to an existing
					// transaction stays open for later calls that use it.
					if (false == didTransactionAlreadyExist && null != conn)
					{
						conn.Close();
						conn.Dispose();
					}
				}
			}
		}

		#region DomainInfo
		/// <summary>
		///		Retrieve groups
		/// </summary>
		/// <param name="transactionName">transaction name</param>
		/// <returns></returns>
		public async Task<List<GroupInfo>> GetGroupInfos(string transactionName)
		{
			// Holds one GroupInfo per c_group row, in the order the reader returns them.
			List<GroupInfo> groups = new List<GroupInfo>();

			bool didTransactionAlreadyExist = false;
			MySqlConnection conn = null;
			MySqlTransaction trans = null;

			using (StoreStatisticsOperator sm = new StoreStatisticsOperator(transactionName, System.Reflection.MethodBase.GetCurrentMethod().Name))
			{
				try
				{
					didTransactionAlreadyExist = IsTransactionSet(transactionName);
					var tuple = GetConn(transactionName);
					conn = tuple.Item1;
					trans = tuple.Item2;

					MySqlCommand command = new MySqlCommand(
						"select c.Name, c.Comment from c_group c",
						conn, trans);

					using (MySqlDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							// Comment is nullable in the table, so a NULL becomes null, while Name
							// is read directly.
							groups.Add(new GroupInfo()
							{
								Name = reader.GetString(0),
								Comment = reader.IsDBNull(1) ? null : reader.GetString(1)
							});
						}
					}

					return groups;
				}
				catch (MySqlException ex)
				{
					// Database errors reach callers only as DomainException with UnknownError,
					// with the original as the inner exception.
					throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UnknownError, ex);
				}
				finally
				{
					if (false == didTransactionAlreadyExist && null != conn)
					{
						conn.Close();
						conn.Dispose();
					}
				}
			}
		}
		#endregion

		#region UserInfo
		/// <summary>
		///		Fetch list of users regarding passed filters and returns a <c>List<{see cref="UserInfoBase"/>></c>
		/// </summary>
		/// <param name="transactionName">transaction name</param>
		/// <param name="includingUserInfoDetail">also retrieve user details from d_user_details</param>
		/// <param name="includingUserInfoBaseData">also retrieve user information from d_user and d_user_credentials</param>
		/// <param name="domainGuid">filter for domain</param>
		/// <param name="userGuid">filter for user</param>
		/// <param name="filter">filter result</param>
		/// <param name="orderBy">order result by fieldname</param>
		/// <param name="pageFrom">begin paging from page</param>
		/// <param name="pageTo">retrieve up to page</param>
		/// <param name="includingDomainInfoDetail">if included from domain table, also retrieve domain's meta information</param>
		/// <returns></returns>
		public async Task<List<UserInfoBase>> GetUsers(string transactionName, bool includingUserInfoDetail, bool includingUserInfoBaseData, Guid? domainGuid, Guid? userGuid, Dictionary<string, string> filter, Dictionary<string, string> orderBy, uint? pageFrom, uint? pageTo, bool includingDomainInfoDetail, RALROVO.Domain2.Shared.Audit.AuditMessageCtx auditMessageCtx, bool includingPermissions)
		{
			// Collects one UserInfoBase per row of the SQL that CreateGetUserTransact generates.
			List<UserInfoBase> userInfoList = new List<UserInfoBase>();

			bool didTransactionAlreadyExist = false;
			MySqlConnection conn = null;
			MySqlTransaction trans = null;

			// Passed by reference to the query builder, then handed to ParseToUserInfo for every
			// row so that columns are found by name, not by fixed index.
			Dictionary<String, Int32> columnPositionsLookup = new Dictionary<string, Int32>();


			// When domain detail is requested, result columns 11 to 31 inclusive are marked
			// IgnoreCurrentColumn. For example, i = 11 is ignored and i = 32 is allowed. When
			// domain detail is off, every column is Allowed.
			Func<int, MariaDBHelpers.ApplyingColumnFlags> handleColumn = new Func<int, MariaDBHelpers.ApplyingColumnFlags>((i) =>
			{
				// check if field is not part of this schema, then automatically ignore it since it is merged from another source (domain!)
				if (true == includingDomainInfoDetail && i >= 11 && i <= 31)
				{
					return MariaDBHelpers.ApplyingColumnFlags.IgnoreCurrentColumn;
				}

				return MariaDBHelpers.ApplyingColumnFlags.Allowed;
			});

			// Returns true only if input parses as an int that lies in the inclusive range [min,
			// max]. For example, "167" with 0..167 is true, while "168", "-1" and "abc" are false.
			Func<string, int, int, bool> parserHandler = new Func<string, int, int, bool>((input, min, max) =>
			{
				int value;

				if (int.TryParse(input, out value))
				{
					return value >= min && value <= max;
				}

				return false;
			});

			// Maps qualified column names to validators, passed by reference to the query builder.
			// Note that d_user.CountryCode accepts 0, but d_user_details.CountryCode starts at 1.
			Dictionary<string, Func<string, bool>> validDataTypes = new Dictionary<string, Func<string, bool>>() {
				{ "d_user.CountryCode",  new Func<string, bool>((input) => {

					return parserHandler(input, 0, 167);
				}) },
				{ "d_user_details.CountryCode",  new Func<string, bool>((input) => {

					return parserHandler(input, 1, 167);
				}) },
				{ "d_domain.EXCODANA_BranchCode",  new Func<string, bool>((input) => {

					return parserHandler(input, 0, 99999999);
				}) },
				{ "d_domain.EXCODANA_PartnerAssNumber",  new Func<string, bool>((input) => {

					return parserHandler(input, 0, 99999999);
				}) },
				{ "d_domain.Currency_ISOCode",  new Func<string, bool>((input) => {

					return parserHandler(input, 0, 166);
				}) },
				{ "d_domain.Branch_CountryCode",  new Func<string, bool>((input) => {

					return parserHandler(input, 0, 166);
				}) }
			};

			using (StoreStatisticsOperator sm = new StoreStatisticsOperator(transactionName, System.Reflection.MethodBase.GetCurrentMethod().Name))
			{
				try
				{
					didTransactionAlreadyExist = IsTransactionSet(transactionName);
					var tuple = GetConn(transactionName);
					conn = tuple.Item1;
					trans = tuple.Item2;

					// Builds the full SELECT text from Users, the optional domain and user Guids,
					// the filter and orderBy dictionaries and the page range, using the lookup,
					// column handler and validators above.
					var result = MariaDBHelpers.CreateGetUserTransact(Users, includingUserInfoDetail, includingUserInfoBaseData, domainGuid, userGuid,
						filter, orderBy, pageFrom, pageTo, includingDomainInfoDetail, ref columnPositionsLookup, ref handleColumn, false, ref validDataTypes);

					MySqlCommand command = new MySqlCommand(result, conn, trans);

					using (MySqlDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							RALROVO.Domain2.Shared.DataModel.UserInfoBase info = await ReaderHelpers.ParseToUserInfo(reader, columnPositionsLookup, includingDomainInfoDetail);

							#region Get Permissions
							// Each role in info.Domains gets its permissions from a separate
							// query, and a fresh list replaces whatever ParseToUserInfo left
							// there.
							if (includingPermissions)
							{
								foreach (RALROVO.Domain2.Shared.DataModel.DomainInfoRole role in info.Domains)
								{
									var permissionResult = await GetPermissionListBasedOnDomainUserRole(transactionName, role);
									role.Permissions = new List<RALROVO.Domain2.Shared.DataModel.UserPermission>();
									role.Permissions.AddRange(permissionResult);
								}
							}
							#endregion

							if (includingDomainInfoDetail == true)
							{
								// Column 36 holds the domain Guid as text. It is read only when
								// domain detail is requested, and it drives a separate attribute
								// query for that domain.
								List<DomainInfoDetail> domainDetails = await GetAttributesForDomain(transactionName, Guid.Parse(reader.GetString(36)));
								info.DomainDetails = new List<DomainInfoDetail>();
								info.DomainDetails.AddRange(domainDetails);
							}

							userInfoList.Add(info);
						}
					}

					return userInfoList;
				}
				catch (MySqlException ex)
				{
					throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UnknownError, ex);
				}
				catch (RALROVO.Domain2.Shared.Exception.DomainException ex)
				{
					// A DomainException from the builder or from the nested lookups is rethrown as
					// it is, not turned into UnknownError.
					throw ex;
				}
				finally
				{
					// As in the other readers, the connection is disposed only when this call
					// created it outside an existing transaction.
					if (false == didTransactionAlreadyExist && null != conn)
					{
						conn.Close();
						conn.Dispose();
					}
				}
			}
		}
		#endregion
	}
}
