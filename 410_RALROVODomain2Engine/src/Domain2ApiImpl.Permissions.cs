/*
 * Four async operations write and read a role's default and limit permission sets, either globally
 * or for one domain. Every method follows the same shape: it resolves the audit context, rejects a
 * null caller, opens a logging activity, validates the role, finds the caller's permission type
 * and records it on the audit context, then calls the Store singleton. The setters first pass
 * incoming permissions through the caller's rights and an optional app-name filter and then update
 * the store. The getters read from the store and filter the output, flagging a partial result.
 * Each operation ends its audit context in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Engine.Extensions;

namespace RALROVO.Domain2.Engine
{
	public partial class Domain2ApiImpl
	{
		// The activity scope these operations start is off (LogActivity.ForceStart)
		private const bool LOGGING_ENABLED = false;
		#region Public
		/// <summary>
		/// Replaces the stored default permissions of one role, optionally scoped to req.Domain; a
		/// null domain means the global setting.
		/// </summary>
		public async Task<SetRoleDefaultSettingResponse> SetRoleDefaultSettingAsync(
			SetRoleDefaultSettingRequest req,
			UserInfoBase authUser,
			bool authUserChangeAfter1stLogin,
			AuditMessageCtx auditMessageCtx)
		{
			var permissionCtx = PermissionDataKeys.PermissionContext.SetRoleDefaultSetting; // The operation this method implements
			var context = string.Empty;
			// This line and the null-user check run before the try block, so a missing user throws
			// without EndOfService being called for this audit context.
			auditMessageCtx = AppControl.Instance.AuditCtx.GetOrReplaceIfExist(auditMessageCtx);
			if (authUser == null) throw new RALROVO.Domain2.Shared.Exception.DomainException(DomainExceptionType.USR_NO_RIGHT, "No user provided!");
			using (var activity = RALROVO.ASPNetCore.ActiveLogging.LogActivity.ForceStart(LOGGING_ENABLED, RALROVO.ASPNetCore.ActiveLogging.Helper.Level.DisableAll, $"{nameof(SetRoleDefaultSettingAsync)}"))
			{
				try
				{
					// CHECK INPUT
					EngineExtensions.CheckInputValue(req.GetPermissionInfoRaw(), "permissionInfo", (x) => { return x == null || x.Length == 0; });

					// CHECK INPUT ENUM
					DomainInfoRole.DomainInfoRoleKeys_Role role; 
					// Converts the request's role to the store's role enum by name; a name with no
					// matching member throws INPUT_ERROR.
					if (!Enum.TryParse(req.Role.ToString(), out role)) 
						throw new DomainException(DomainExceptionType.INPUT_ERROR, nameof(req.Role));

					// SYSTEM_ADMIN settings exist only globally, so any domain supplied with that
					// role is rejected before authorization runs.
					if(role == DomainInfoRole.DomainInfoRoleKeys_Role.SYSTEM_ADMIN) {
						if(req.Domain != null)
							throw new DomainException(DomainExceptionType.INPUT_ERROR, "System admin has only global rights");
					}


					// CHECK AUTHORIZATION (query domain info if necessary)
					var permissionType = authUser.DeterminePermissionType(permissionCtx, null, req.Domain);
					// Recorded here so the audit entry carries the permission type even if a later
					// step throws.
					auditMessageCtx.PermType = permissionType;


					// select permissions
					var permissions = req.GetPermissionInfo_CheckPermission(
						authUser, 
						permissionType,
						permissionCtx,
						req.Domain,
						null)
						.ToList();

					// A null or empty AppNames means no app filter. For example, AppNames ["A"]
					// with permissions for apps A and B keeps only the A entries.
					if ((req.AppNames?.Length ?? 0) > 0)
						permissions = permissions.Where(x => req.AppNames.Contains(x.AppName)).ToList();

					// The app list is taken from the permissions that survived filtering, made
					// distinct: entries for A, A and B give ["A","B"].
					await Store.Store.GetInstance().UpdateRoleDefaultPermissionsAsync(
						req.Domain,
						role,
						permissions,
						permissions.Select(x => x.AppName).Distinct().ToArray(),
						context,
						auditMessageCtx,
						false);

					// A successful update returns an empty response; failures surface only as
					// exceptions.
					var response = new SetRoleDefaultSettingResponse();
					return response;
				}
				catch (System.Exception ex)
				{
					// Every exception is logged. Cancellation, including TaskCanceledException,
					// which derives from OperationCanceledException, yields a null result instead
					// of a throw, so callers must handle null.
					AppControl.Instance.Logger.LogError("{0}", ex);
					if (ex is OperationCanceledException) return null; // operation was canceled
					throw;
				}
				finally
				{
					// Runs on success, cancellation and error alike. The reassignment only updates
					// the local parameter, not the caller's reference.
					auditMessageCtx = AppControl.Instance.AuditCtx.EndOfService(auditMessageCtx);
				}
			}
		}

		/// <summary>
		/// Reads the default permissions of one role, filtering them by what the caller may see.
		/// </summary>
		public async Task<GetRoleDefaultSettingResponse> GetRoleDefaultSettingAsync(
			GetRoleDefaultSettingRequest req,
			UserInfoBase authUser,
			bool authUserChangeAfter1stLogin,
			AuditMessageCtx auditMessageCtx)
		{
			var permissionCtx = PermissionDataKeys.PermissionContext.GetRoleDefaultSetting; // The operation this method implements
			var context = string.Empty;
			auditMessageCtx = AppControl.Instance.AuditCtx.GetOrReplaceIfExist(auditMessageCtx);
			if (authUser == null) throw new RALROVO.Domain2.Shared.Exception.DomainException(DomainExceptionType.USR_NO_RIGHT, "No user provided!");
			using (var activity = RALROVO.ASPNetCore.ActiveLogging.LogActivity.ForceStart(LOGGING_ENABLED, RALROVO.ASPNetCore.ActiveLogging.Helper.Level.DisableAll, $"{nameof(GetRoleDefaultSettingAsync)}"))
			{
				try
				{
					// The nullable domain feeds both the permission-type decision and the
					// domain-scoped check below.
					Guid? domain = req.Domain;

					// CHECK INPUT ENUM
					DomainInfoRole.DomainInfoRoleKeys_Role role; 
					if (!Enum.TryParse(req.Role.ToString(), out role)) 
						throw new DomainException(DomainExceptionType.INPUT_ERROR, nameof(req.Role));



					// VALIDATION
					var permissionType = authUser.DeterminePermissionType(permissionCtx, null, domain);
					auditMessageCtx.PermType = permissionType;

					// A domain-scoped caller may only read settings for a domain that passes
					// AssertDomainExistsOrIsLessPrivilegedRole. Other permission types skip this
					// check.
					if(permissionType == PermissionDataKeys.PermissionTypes.Organisationsbezogen)
					{
						// With no domain in the request, dom is Guid.Empty, and the call below
						// receives a freshly generated Guid as its domain argument.
						var dom = domain.GetValueOrDefault();
						// A false result throws UNKNOWN_ERROR rather than a rights error code.
						if (!authUser.AssertDomainExistsOrIsLessPrivilegedRole(
							req.Role,
							req.Domain ?? Guid.NewGuid(),
							(y) => { return y == dom; }))
							throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "User hasn't right for reading default permissions of other domains");
					}


					// SELECT
					var permissions = (await Store.Store.GetInstance()
						.GetRoleDefaultPermissionsAsync(
							req.Domain,
							role,
							req.AppNames,
							context,
							auditMessageCtx));

					var response = new GetRoleDefaultSettingResponse();
					bool hasPermissionResult;
					// Filters the stored permissions against the caller's rights. The helper sets
					// hasPermissionResult through the out parameter.
					response.SetPermissionInfo_CheckPermission(
						permissions.ToArray(),
						authUser,
						permissionType,
						out hasPermissionResult,

						permissionCtx);
					// When the flag is set, the response keeps the data the helper set and
					// additionally carries the USR_PART_DATA_RIGHT code in GlobalResult.
					if (hasPermissionResult) response.GlobalResult = new GlobalResult() { Result = (uint)DomainExceptionType.USR_PART_DATA_RIGHT };
					return response;
				}
				catch (System.Exception ex)
				{
					AppControl.Instance.Logger.LogError("{0}", ex);
					if (ex is OperationCanceledException) return null; // operation was canceled
					throw;
				}
				finally
				{
					auditMessageCtx = AppControl.Instance.AuditCtx.EndOfService(auditMessageCtx);
				}
			}
		}


		#region Limits

		/// <summary>
		/// Mirrors SetRoleDefaultSettingAsync step for step, but uses the SetRoleLimitSetting
		/// context and writes through the store's limit update.
		/// </summary>
		public async Task<SetRoleLimitSettingResponse> SetRoleLimitSettingAsync(
			SetRoleLimitSettingRequest req,
			UserInfoBase authUser,
			bool authUserChangeAfter1stLogin,
			AuditMessageCtx auditMessageCtx)
		{
			var permissionCtx = PermissionDataKeys.PermissionContext.SetRoleLimitSetting; // The operation this method implements
			var context = string.Empty;
			auditMessageCtx = AppControl.Instance.AuditCtx.GetOrReplaceIfExist(auditMessageCtx);
			if (authUser == null) throw new RALROVO.Domain2.Shared.Exception.DomainException(DomainExceptionType.USR_NO_RIGHT, "No user provided!");
			using (var activity = RALROVO.ASPNetCore.ActiveLogging.LogActivity.ForceStart(LOGGING_ENABLED, RALROVO.ASPNetCore.ActiveLogging.Helper.Level.DisableAll, $"{nameof(SetRoleLimitSettingAsync)}"))
			{
				try
				{
					// CHECK INPUT
					EngineExtensions.CheckInputValue(req.GetPermissionInfoRaw(), "permissionInfo", (x) => { return x == null || x.Length == 0; });

					// CHECK INPUT ENUM
					DomainInfoRole.DomainInfoRoleKeys_Role role; 
					if (!Enum.TryParse(req.Role.ToString(), out role)) 
						throw new DomainException(DomainExceptionType.INPUT_ERROR, nameof(req.Role));

					// The same global-only rule for SYSTEM_ADMIN applies to limit settings.
					if(role == DomainInfoRole.DomainInfoRoleKeys_Role.SYSTEM_ADMIN) {
						if(req.Domain != null)
							throw new DomainException(DomainExceptionType.INPUT_ERROR, "System admin has only global rights");
					}


					// CHECK AUTHORIZATION (query domain info if necessary)
					var permissionType = authUser.DeterminePermissionType(permissionCtx, null, req.Domain);
					auditMessageCtx.PermType = permissionType;


					// select permissions
					var permissions = req.GetPermissionInfo_CheckPermission(
						authUser, 
						permissionType,
						permissionCtx,
						req.Domain,
						null)
						.ToList();

					// Applies the same optional app-name filter as the default setter before the
					// store update.
					if ((req.AppNames?.Length ?? 0) > 0)
						permissions = permissions.Where(x => req.AppNames.Contains(x.AppName)).ToList();

					// Receives the distinct app names of the remaining permissions, as in the
					// default setter.
					await Store.Store.GetInstance().UpdateRoleLimitPermissionsAsync(
						req.Domain,
						role,
						permissions,
						permissions.Select(x => x.AppName).Distinct().ToArray(),
						context,
						auditMessageCtx,
						false);

					var response = new SetRoleLimitSettingResponse();
					return response;
				}
				catch (System.Exception ex)
				{
					AppControl.Instance.Logger.LogError("{0}", ex);
					// Cancellation returns null here as well, while all other exceptions are
					// rethrown after logging.
					if (ex is OperationCanceledException) return null; // operation was canceled
					throw;
				}
				finally
				{
					auditMessageCtx = AppControl.Instance.AuditCtx.EndOfService(auditMessageCtx);
				}
			}
		}

		/// <summary>
		/// Mirrors GetRoleDefaultSettingAsync, but uses the GetRoleLimitSetting context and the
		/// store's limit query.
		/// </summary>
		public async Task<GetRoleLimitSettingResponse> GetRoleLimitSettingAsync(
			GetRoleLimitSettingRequest req,
			UserInfoBase authUser,
			bool authUserChangeAfter1stLogin,
			AuditMessageCtx auditMessageCtx)
		{
			var permissionCtx = PermissionDataKeys.PermissionContext.GetRoleLimitSetting; // The operation this method implements
			var context = string.Empty;
			auditMessageCtx = AppControl.Instance.AuditCtx.GetOrReplaceIfExist(auditMessageCtx);
			if (authUser == null) throw new RALROVO.Domain2.Shared.Exception.DomainException(DomainExceptionType.USR_NO_RIGHT, "No user provided!");
			using (var activity = RALROVO.ASPNetCore.ActiveLogging.LogActivity.ForceStart(LOGGING_ENABLED, RALROVO.ASPNetCore.ActiveLogging.Helper.Level.DisableAll, $"{nameof(GetRoleLimitSettingAsync)}"))
			{
				try
				{
					Guid? domain = req.Domain;

					// CHECK INPUT ENUM
					DomainInfoRole.DomainInfoRoleKeys_Role role; 
					if (!Enum.TryParse(req.Role.ToString(), out role)) 
						throw new DomainException(DomainExceptionType.INPUT_ERROR, nameof(req.Role));



					// VALIDATION
					var permissionType = authUser.DeterminePermissionType(permissionCtx, null, domain);
					auditMessageCtx.PermType = permissionType;

					// Domain-scoped callers must pass the same domain check as the default getter;
					// with a null request domain the check receives Guid.Empty and a new random
					// Guid.
					if(permissionType == PermissionDataKeys.PermissionTypes.Organisationsbezogen)
					{
						var dom = domain.GetValueOrDefault();
						if (!authUser.AssertDomainExistsOrIsLessPrivilegedRole(
							req.Role,
							req.Domain ?? Guid.NewGuid(),
							(y) => { return y == dom; }))
							throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "User hasn't right for reading limit permissions of other domains");
					}


					// SELECT
					var permissions = (await Store.Store.GetInstance()
						.GetRoleLimitPermissionsAsync(
							req.Domain,
							role,
							req.AppNames,
							context,
							auditMessageCtx));

					var response = new GetRoleLimitSettingResponse();
					bool hasPermissionResult;
					// The response is filtered by the caller's rights exactly as in the default
					// getter.
					response.SetPermissionInfo_CheckPermission(
						permissions.ToArray(),
						authUser,
						permissionType,
						out hasPermissionResult,

						permissionCtx);
					// Flags the response with USR_PART_DATA_RIGHT when the helper set
					// hasPermissionResult.
					if (hasPermissionResult) response.GlobalResult = new GlobalResult() { Result = (uint)DomainExceptionType.USR_PART_DATA_RIGHT };
					return response;
				}
				catch (System.Exception ex)
				{
					AppControl.Instance.Logger.LogError("{0}", ex);
					if (ex is OperationCanceledException) return null; // operation was canceled
					throw;
				}
				finally
				{
					auditMessageCtx = AppControl.Instance.AuditCtx.EndOfService(auditMessageCtx);
				}
			}
		}

		#endregion
		#endregion



	}
}
