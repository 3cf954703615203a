using System;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Store.Changes;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Domain2.Shared.Audit;

#if NETCOREAPP
using Microsoft.Extensions.Logging.Abstractions;
#endif

namespace RALROVO.Domain2.Store
{
	public partial class Store
	{
		#region USER

		public async Task MoveUserToAnotherDomainAsync(UserInfoBase userInfoBase, Guid newDomainGuid, bool moveUserPermissions, bool removeUserFromOldDomainGroups, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			try
			{
				if (!userInfoBase.Guid.HasValue || userInfoBase.OwnerContext_Domain == Guid.Empty || newDomainGuid == Guid.Empty || userInfoBase.UserInfoBaseData == null || string.IsNullOrEmpty(userInfoBase.UserInfoBaseData.Login) || userInfoBase.DomainInfoRole == null)
					throw new DomainException(DomainExceptionType.STORE_ERROR, "User, domainGuid, UserInfoBaseData.Login or userInfoBase.DomainInfoRole can't be empty on MOVING to another domain");

				if (userInfoBase.OwnerContext_Domain == newDomainGuid)
					throw new DomainException(DomainExceptionType.STORE_ERROR, "Old and new domain are the same");

				await StoreRules.CheckDomainLimits(newDomainGuid, default(DomainLimitation.DomainLimitationsKeys_Key), transactionName, auditMessageCtx);

				bool isTransactionSet = IsTransactionSet(transactionName);
				if (!isTransactionSet)
				{
					transactionName = "MoveUserToAnotherDomainAsync_" + Guid.NewGuid().ToString();
					StartTransaction(transactionName);
				}

				using (new StoreStatisticsOperator(transactionName, nameof(MoveUserToAnotherDomainAsync), auditMessageCtx))
				{
					TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.MoveUserToAnotherDomain");

					try
					{
						await StoreRules.CheckLoginUniqueness(userInfoBase.UserInfoBaseData.Login, newDomainGuid, true, userInfoBase.OwnerContext_User, transactionName, auditMessageCtx);
						if (userInfoBase.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN)
						{
							await StoreRules.CheckIfLastDomainAdminInDomain(userInfoBase.OwnerContext_Domain, true, transactionName, auditMessageCtx);
						}

						await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"User moved to another domain: {userInfoBase.OwnerContext_Domain} => {newDomainGuid}", transactionName);

						await StoreProvider.GetProvider().GetStore().MoveUserToAnotherDomainAsync(userInfoBase, newDomainGuid, moveUserPermissions, removeUserFromOldDomainGroups, transactionName, auditMessageCtx);

						m_UserCache.ClearCachedItem(userInfoBase, transactionName);
						ChangeController.Instance.UserChanged(userInfoBase, ChangeController.ChangeRegisterType.All);
						ChangeController.Instance.DomainChanged(newDomainGuid, ChangeController.ChangeRegisterType.All);

						PermissionManager.RemoveUsersCachedData(userInfoBase);

						if (!isTransactionSet)
						{
							CommitTransaction(transactionName);
						}
					}
					catch
					{
						if (!isTransactionSet)
						{
							RollbackTransaction(transactionName);
						}
						throw;
					}
					finally
					{
						TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.MoveUserToAnotherDomain");
					}
				}
			}
			catch (DomainException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				throw new DomainException(DomainExceptionType.STORE_ERROR, e);
			}
		}

		public async Task ChangeUserDomainRoleAsync(UserInfoBase userInfoBase, DomainInfoRole domainInfoRole, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			using (new StoreStatisticsOperator(transactionName, nameof(ChangeUserDomainRoleAsync), auditMessageCtx))
			{
				TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.ChangeUserDomainRole");

				try
				{
					if (domainInfoRole.DomainInfo == null || !domainInfoRole.DomainInfo.Guid.HasValue || !domainInfoRole.Role.HasValue
						|| !userInfoBase.Guid.HasValue || userInfoBase.DomainInfoRole == null || !userInfoBase.DomainInfoRole.Role.HasValue)
						throw new DomainException(DomainExceptionType.STORE_ERROR, "domainInfoRole and userInfoBase can't be null on UPDATE");

					DomainInfoRole.DomainInfoRoleKeys_Role role = userInfoBase.DomainInfoRole.Role.Value;
					if (userInfoBase.OwnerContext_Domain != domainInfoRole.DomainInfo.Guid) //request is to another domain
					{
						DomainInfoRole userDomainRole = (await GetUserExternalDomainsAsync(userInfoBase, false, transactionName, auditMessageCtx))
							.FirstOrDefault(x => x.OwnerContext_Domain == domainInfoRole.DomainInfo.Guid);
						if (userDomainRole == null)
							throw new DomainException(DomainExceptionType.NO_DATA_FOUND, "User hasn't role in this domain yet");
						role = userDomainRole.Role.Value;
					}

					await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"User {userInfoBase.Guid.ToString()} role in domain {domainInfoRole.DomainInfo.Guid.ToString()} changed: {role} => {domainInfoRole.Role}", transactionName);

					await StoreProvider.GetProvider().GetStore().ChangeUserDomainRoleAsync(userInfoBase, domainInfoRole, transactionName, auditMessageCtx);

					m_UserCache.ClearCachedItem(userInfoBase, transactionName);
					ChangeController.Instance.UserChanged(userInfoBase, ChangeController.ChangeRegisterType.All);
					ChangeController.Instance.DomainChanged(domainInfoRole.DomainInfo.Guid.Value, ChangeController.ChangeRegisterType.All);

				}
				catch (DomainException e)
				{
					throw e;
				}
				catch (Exception e)
				{
					throw new DomainException(DomainExceptionType.STORE_ERROR, e);
				}
				finally
				{
					TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.ChangeUserDomainRole");
				}
			}
		}

		public async Task<Guid> InsertUserAsync(UserInfoBase userInfoBase, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			using (new StoreStatisticsOperator(transactionName, nameof(InsertUserAsync), auditMessageCtx))
			{
				TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.InsertUser");

				try
				{
					StoreRules.CheckLoginLetters(userInfoBase);
					await StoreRules.CheckLoginUniqueness(userInfoBase, false, transactionName, auditMessageCtx);
					StoreRules.CheckMailValidity(userInfoBase.UserInfoDetail);

					if (userInfoBase.DomainInfoRole.DomainInfo == null || !userInfoBase.DomainInfoRole.DomainInfo.Guid.HasValue)
					{
						if (userInfoBase.OwnerContext_Domain == Guid.Empty)
							throw new DomainException(DomainExceptionType.STORE_ERROR, "Store error: Domain not found");
					}

					if (!userInfoBase.DomainInfoRole.Role.HasValue)
						throw new DomainException(DomainExceptionType.STORE_ERROR, "Store error: Role in domain not found");

					if (userInfoBase.UserInfoBaseData == null)
						throw new DomainException(DomainExceptionType.STORE_ERROR, "Store error: BaseData not found");

					// The domain may be given only through DomainInfoRole, as 410's SetUser does.
					Guid userDomainGuid = userInfoBase.OwnerContext_Domain != Guid.Empty ? userInfoBase.OwnerContext_Domain : userInfoBase.DomainInfoRole.DomainInfo.Guid.Value;
					await StoreRules.CheckDomainIsReadyToCreateUser(userDomainGuid, transactionName, auditMessageCtx);
					await StoreRules.CheckDomainLimits(userDomainGuid, default(DomainLimitation.DomainLimitationsKeys_Key), transactionName, auditMessageCtx);

					bool isTransactionSet = IsTransactionSet(transactionName);
					if (!isTransactionSet)
					{
						transactionName = "InsertUserAsync_" + Guid.NewGuid().ToString();
						StartTransaction(transactionName);
					}

					try
					{
						var userGuid = await StoreProvider.GetProvider().GetStore().InsertUserAsync(userInfoBase, transactionName, auditMessageCtx);

						await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"User inserted: {userGuid.ToString()}", transactionName, null, userInfoBase);

						ChangeController.Instance.DomainChanged(userDomainGuid, ChangeController.ChangeRegisterType.All);

						if (!isTransactionSet)
						{
							CommitTransaction(transactionName);
						}

						return userGuid;
					}
					catch
					{
						if (!isTransactionSet)
						{
							RollbackTransaction(transactionName);
						}
						throw;
					}
				}
				catch (DomainException e)
				{
					throw e;
				}
				catch (Exception e)
				{
					throw new DomainException(DomainExceptionType.STORE_ERROR, e);
				}
				finally
				{
					TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.InsertUser");
				}
			}
		}

		public async Task<Guid> InsertUserAuthInfoAsync(Guid userGuid, AuthInfo authInfo, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			using (new StoreStatisticsOperator(transactionName, nameof(InsertUserAuthInfoAsync), auditMessageCtx))
			{
				TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.InsertUserAuthInfo");

				try
				{
					var domainLimitations = await GetDomainLimitationsAsync(authInfo.OwnerContext_Domain, transactionName, auditMessageCtx);
					var authLimitItem = domainLimitations.FirstOrDefault(x => x.Key == DomainLimitation.DomainLimitationsKeys_Key.AuthTypesEnable);
					if (authLimitItem != null && !string.IsNullOrEmpty(authLimitItem.Value))
					{
						bool limitIsAllowed = false;
						foreach (var allowedValue in authLimitItem.Value.Split(','))
						{
							if (!uint.TryParse(allowedValue, out var allowedValueNumber))
								throw new DomainException(DomainExceptionType.DOMAIN_LIMITS_EXCEEDED, "AuthLimit parse error");

							if ((uint)authInfo.Type.Value == allowedValueNumber)
							{
								limitIsAllowed = true;
								break;
							}
						}

						if (!limitIsAllowed)
							throw new DomainException(DomainExceptionType.INPUT_ERROR, $"This AuthType ({authInfo.Type}) not allowed in {authLimitItem.Value}");
					}

					bool isTransactionSet = IsTransactionSet(transactionName);
					if (!isTransactionSet)
					{
						transactionName = "InsertUserAuthInfoAsync_" + Guid.NewGuid().ToString();
						StartTransaction(transactionName);
					}

					try
					{
						var authInfoGuid = await StoreProvider.GetProvider().GetStore().InsertUserAuthInfoAsync(userGuid, authInfo, transactionName, auditMessageCtx);

						await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"User AuthInfo inserted: {authInfoGuid.ToString()}", transactionName, null, authInfo);

						m_UserAuthInfoCache.ClearCachedItem(userGuid, transactionName);
						await ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx, ChangeController.ChangeRegisterType.All);

						if (!isTransactionSet)
						{
							CommitTransaction(transactionName);
						}

						return authInfoGuid;
					}
					catch
					{
						if (!isTransactionSet)
						{
							RollbackTransaction(transactionName);
						}
						throw;
					}
				}
				catch (DomainException e)
				{
					throw e;
				}
				catch (Exception e)
				{
					throw new DomainException(DomainExceptionType.STORE_ERROR, e);
				}
				finally
				{
					TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.InsertUserAuthInfo");
				}
			}
		}

		public async Task CopyUserAuthInfoToHistoryAsync(Guid userGuid, AuthInfo authInfo, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			using (new StoreStatisticsOperator(transactionName, nameof(CopyUserAuthInfoToHistoryAsync), auditMessageCtx))
			{
				TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.CopyUserAuthInfoToHistory");

				try
				{
					if (!authInfo.Guid.HasValue)
						throw new DomainException(DomainExceptionType.STORE_ERROR, $"On copying authInfoHistory Guid must be set");

					await StoreProvider.GetProvider().GetStore().CopyUserAuthInfoToHistoryAsync(userGuid, authInfo, transactionName, auditMessageCtx);
				}
				catch (DomainException e)
				{
					throw e;
				}
				catch (Exception e)
				{
					throw new DomainException(DomainExceptionType.STORE_ERROR, e);
				}
				finally
				{

					TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.CopyUserAuthInfoToHistory");
				}
			}
		}
		#endregion

		#region GROUP

		public async Task AssignUserToGroupAsync(Guid userGuid, Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			using (new StoreStatisticsOperator(transactionName, nameof(AssignUserToGroupAsync), auditMessageCtx))
			{
				TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.AssignUserToGroup");

				try
				{
					if (!await StoreRules.CheckUserInGroup(userGuid, groupGuid, transactionName, auditMessageCtx))
					{
						bool isTransactionSet = IsTransactionSet(transactionName);
						if (!isTransactionSet)
						{
							transactionName = "AssignUserToGroupAsync_" + Guid.NewGuid().ToString();
							StartTransaction(transactionName);
						}

						try
						{
							await StoreProvider.GetProvider().GetStore().AssignUserToGroupAsync(userGuid, groupGuid, transactionName, auditMessageCtx);

							await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"User {userGuid} assigned to {groupGuid}", transactionName);

							m_UserCache.ClearCachedItem(userGuid, null, transactionName);
							await ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx, ChangeController.ChangeRegisterType.All);
							await ChangeController.Instance.GroupChanged(groupGuid, transactionName, auditMessageCtx, ChangeController.ChangeRegisterType.All);

							if (!isTransactionSet)
							{
								CommitTransaction(transactionName);
							}
						}
						catch
						{
							if (!isTransactionSet)
							{
								RollbackTransaction(transactionName);
							}
							throw;
						}
					}
				}
				catch (DomainException e)
				{
					throw e;
				}
				catch (Exception e)
				{
					throw new DomainException(DomainExceptionType.STORE_ERROR, e);
				}
				finally
				{
					TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.AssignUserToGroup");
				}
			}
		}

		#endregion
	}
}
