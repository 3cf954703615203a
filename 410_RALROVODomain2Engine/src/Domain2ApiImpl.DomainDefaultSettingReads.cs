/*
 * Reads a domain's default settings, either by domain GUID or by first resolving the domain from a
 * registration or password-reset link code. Both paths record a permission type on the audit
 * context, load the domain's auth type policies from the store singleton, and copy them into the
 * response through permission-checking setters that report denial through an out flag. A denial
 * does not throw: the response is still returned, and its GlobalResult carries
 * USR_PART_DATA_RIGHT, so callers must check that field.
 */
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Engine
{
	public partial class Domain2ApiImpl : IDisposable
	{
		public async Task<GetDomainDefaultSettingResponse> GetDomainDefaultSetting(GetDomainDefaultSettingRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
		{
			var permissionCtx = PermissionDataKeys.PermissionContext.GetDomainDefaultSetting; // The operation this method implements
			// PermType is nullable. It is filled here before any data is loaded, and the setters
			// below read it with GetValueOrDefault.
			auditMessageCtx.PermType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, (System.Guid?)null, req.Domain, null);

			#region Domain limitation & AuthTypePolicy
			List<DomainLimitation> dl = await Store.Store.GetInstance().GetDomainLimitationsAsync(req.Domain, null, auditMessageCtx);
			List<AuthTypePolicyInfo> authTypePolicy = await Store.Store.GetInstance().GetDomainAuthTypePolicyAsync(req.Domain, null, null, auditMessageCtx);

			GetDomainDefaultSettingResponse res = new GetDomainDefaultSettingResponse();

			bool domainDenied = false;
			bool denied = false;

			// Each setter overwrites denied, so OR-ing it into domainDenied keeps an earlier
			// denial. For example, if the limitation check yields true and the policy check yields
			// false, domainDenied stays true.
			res.SetDomainLimitation_CheckPermission(dl.ToArray(), authUser, auditMessageCtx.PermType.GetValueOrDefault(), out denied, context: permissionCtx);
			domainDenied |= denied;

			res.SetAuthTypePolicyInfo_CheckPermission(authTypePolicy.ToArray(), authUser, auditMessageCtx.PermType.GetValueOrDefault(), out denied, context: permissionCtx);
			domainDenied |= denied;

			// A denial is reported through the result code rather than an exception, and res is
			// returned either way.
			if (domainDenied)
			{
				res.GlobalResult = new GlobalResult()
				{
					Result = (uint)DomainExceptionType.USR_PART_DATA_RIGHT
				};
			}

			return res;
			#endregion
		}

		public async Task<GetDomainDefaultSettingBasedOnLinkCodeResponse> GetDomainDefaultSettingBasedOnLinkCode(GetDomainDefaultSettingBasedOnLinkCodeRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
		{
			var permissionCtx = PermissionDataKeys.PermissionContext.GetDomainDefaultSettingBasedOnLinkCode; // The operation this method implements
			PermissionDataKeys.PermissionTypes permType = PermissionDataKeys.PermissionTypes.READ;
			// READ is stored first so the audit context already holds a type if the input check or
			// lookups below throw. It is replaced once the domain is known.
			auditMessageCtx.PermType = permType;

			EngineExtensions.CheckInputValue(req.Code, "code", EngineExtensions.CheckInputsNotNullOrEmtyPredicate<string>);

			#region Determine Domain GUID from LinkCode
			// Guid.Empty means "not found". A code type other than the two handled here leaves it
			// empty and ends in the NO_DATA_FOUND throw.
			System.Guid domain = System.Guid.Empty;
			AuthInfo.AuthInfoKeys_Type? linkCodeType = null;
			if (req.Type == GetDomainDefaultSettingBasedOnLinkCodeRequest.CodeType.RegisterDomain)
			{
				// An unknown registration link yields null, which is collapsed to Guid.Empty.
				domain = (await Store.Store.GetInstance().GetRegistrationLinkAsync(req.Code, string.Empty, auditMessageCtx))?.Domain ?? System.Guid.Empty;
			}
			else if (req.Type == GetDomainDefaultSettingBasedOnLinkCodeRequest.CodeType.ResetPassword)
			{
				ResetLink link = await Store.Store.GetInstance().GetResetLinkAsync(req.Code, string.Empty, auditMessageCtx);
				if (link != null)
				{
					List<UserInfoBase> users = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, link.User, null, null, null, null, false, false, false, false, null, auditMessageCtx);
					// The first user matching the link's user GUID supplies the owning domain.
					UserInfoBase u = users[0];
					domain = u.OwnerContext_Domain;
					// Picks the user's auth info whose Guid equals the link's UserAuth. Its Type
					// later narrows the policy lookup to that auth type.
					linkCodeType = (await Store.Store.GetInstance().GetUserAuthInfoAsync(u, null, null, null, auditMessageCtx)).FirstOrDefault(x => x.Guid != null && ((x.Guid == null) || (x.Guid == link.UserAuth)))?.Type;
					if (linkCodeType == null)
					{
						// A reset link that exists without a matching auth entry is treated as an
						// error rather than as missing data.
						throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"LinkCode found, but authType not found, database is probably broken, domain={u.OwnerContext_Domain}, user={u.OwnerContext_User}");
					}
				}
			}

			if (domain == System.Guid.Empty)
			{
				throw new DomainException(DomainExceptionType.NO_DATA_FOUND, "Domain of LinkCode not found");
			}
			#endregion

			#region Domain status & AuthTypePolicy			
			// The permission type is determined again now that the real domain is known, replacing
			// the provisional READ.
			auditMessageCtx.PermType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, domain, null);

			// For a reset link, linkCodeType limits the policies to the link's auth type. For a
			// registration link it stays null.
			List<AuthTypePolicyInfo> authTypePolicy = await Store.Store.GetInstance().GetDomainAuthTypePolicyAsync(domain, linkCodeType, null, auditMessageCtx);
			GetDomainDefaultSettingBasedOnLinkCodeResponse res = new GetDomainDefaultSettingBasedOnLinkCodeResponse();

			bool domainDenied = false;
			bool denied = false;

			// Only auth type policies are checked here. Unlike the domain-GUID path, domain
			// limitations are not loaded.
			res.SetAuthTypePolicyInfo_CheckPermission(authTypePolicy.ToArray(), authUser, auditMessageCtx.PermType.GetValueOrDefault(), out denied, context: permissionCtx);
			domainDenied |= denied;

			if (domainDenied)
			{
				res.GlobalResult = new GlobalResult()
				{
					Result = (uint)DomainExceptionType.USR_PART_DATA_RIGHT
				};
			}

			return res;
			#endregion
		}
	}
}
