/*
 * Validates two domain API requests and builds their responses. For a link code, it finds the
 * owning domain from a registration or reset link in the store, works out the caller's permission
 * type against that domain, and fills the response with that domain's auth type policy. For the
 * used-permission list, it applies the request's permission context change, narrows user
 * permissions to the owner users the request names, and picks the permission type from the first
 * non-empty whitelisted id set. Both record the permission type on the audit context.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Extensions;
using RALROVO.Domain2.Shared.LogManager;
using RALROVO.Domain2.Shared.Notification;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.StatServer.Shared;
using Newtonsoft.Json;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API {    
        private async Task<GetDomainDefaultSettingBasedOnLinkCodeResponse> ValidateGetDomainDefaultSettingBasedOnLinkCode__(GetDomainDefaultSettingBasedOnLinkCodeRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            // Set to Unknown first so the audit context holds a defined value if a later step
            // throws before the real type is known.
            auditMessageCtx.PermType = PermissionDataKeys.PermissionTypes.Unknown;

            // The code is checked with the not-null-or-empty predicate before any store lookup.
            EngineExtensions.CheckInputValue(req.Code, "code", EngineExtensions.CheckInputsNotNullOrEmtyPredicate<string>);

            // Both stay at their defaults unless a link is found; only reset links set authType,
            // so registration links pass null to the policy lookup.
            var domain = Guid.Empty;
            AuthInfo.AuthInfoKeys_Type? authType = null;
            if (req.Type == GetDomainDefaultSettingBasedOnLinkCodeRequest.CodeType.RegLink)
            {
                var link = await Store.Store.GetInstance().GetRegistrationLinkAsync(req.Code, string.Empty, auditMessageCtx);
                domain = link?.Domain ?? Guid.Empty;
            }
            else if (req.Type == GetDomainDefaultSettingBasedOnLinkCodeRequest.CodeType.ResetLink)
            {
                var link = await Store.Store.GetInstance().GetResetLinkAsync(req.Code, string.Empty, auditMessageCtx);
                if (link != null)
                {
                    // The link's user is loaded by guid and the first result is taken; that user's
                    // owner domain becomes the link's domain.
                    var user = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, link.User, null, null, null, null, false, false, false, false, null, auditMessageCtx))[0];
                    domain = user.OwnerContext_Domain;
                    var authList = await Store.Store.GetInstance().GetUserAuthInfoAsync(user, null, null, null, auditMessageCtx);
                    // Picks the auth entry whose guid matches the link's UserAuth; a missing entry
                    // ends in StoreDataCrossCheckFail rather than a lookup with no auth type.
                    var authObj = authList.FirstOrDefault(x => x.Guid == link.UserAuth);
                    authType = authObj?.Type;
                    if (authType == null)
                    {
                        throw new DomainException(DomainExceptionType.StoreDataCrossCheckFail,
                            $"LinkCode found, but authType not found, database is probably broken, domain={user.OwnerContext_Domain}, user={user.OwnerContext_User}");
                    }
                }
            }

            // Any path that leaves the domain empty ends here with DataNotFound: an unknown link
            // or a type other than RegLink or ResetLink.
            if (domain == Guid.Empty)
            {
                throw new DomainException(DomainExceptionType.DataNotFound, "Domain of LinkCode not found");
            }
            // The permission type is judged against the link's domain, not the caller's own.
            var permType = authUser.DeterminePermissionType(this.permissionCtx, newOwnerContext_Domain: domain);
            auditMessageCtx.PermType = permType;

            var r = await Store.Store.GetInstance().GetDomainAuthTypePolicyAsync(domain, authType, null, auditMessageCtx);

            var resp = new GetDomainDefaultSettingBasedOnLinkCodeResponse();
            // The flag is set by reference inside the policy setter; when it comes back true, the
            // response is returned with an AccessDenied result instead of an exception.
            var b = false;
            resp.SetAuthTypePolicyInfo_CheckPermission(r.ToArray(), authUser, permType, ref b, this.permissionCtx);
            if (b)
            {
                resp.GlobalResult = new GlobalResult()
                {
                    Result = (uint)DomainExceptionType.AccessDenied
                };
            }
            return resp;
        }

        private async Task<GetDomainUsedPermissionListResponse> ValidateGetDomainUsedPermissionList(GetDomainUsedPermissionListRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            PermissionDataKeys.PermissionTypes permType;
            Action<IEnumerable<PermissionInfo>> remover = null;
            string name = null;
            // Collects the guids of owner users that the store returned for ownerContext_UserArr.
            List<Guid> user_id_list = new List<Guid>();

            // The context change lasts only for this block, so the permission type is found under
            // it, but the response below is built after the context is restored.
            using (this.permissionCtx.Push(req.PermissinoCtxChange))
            {
                List<UserInfoBase> user = null;
                // The guids are joined with commas, so two guids g1 and g2 become "g1,g2".
                if (req.ownerContext_UserArr != null && req.ownerContext_UserArr.Length > 0)
                    user = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, null, null, null, null, null, null, null, null, false, null, auditMessageCtx, false, null, null, userGuidList: string.Join(",", req.ownerContext_UserArr));
                if (user != null && user.Any())
                {
                    foreach (var u in user)
                    {
                        user_id_list.Add(u.Guid);
                    }
                }
                var group_ids = req.groupPermis == null ? null : CheckGroupPermissionIDWhiteList__(req.groupPermis.Select(x => x.Group));
                var user_ids = req.userPermis == null ? null : CheckUserPermissionIDWhiteList__(req.userPermis.Select(x => x.User));
                // With owner users present, whitelisted user permissions are narrowed to them:
                // entries for users A and B with owners [A] keep only A. With none, a remover that
                // strips User-type entries is prepared instead, and "user," is added to name.
                if (user_id_list != null && user_id_list.Any())
                {
                    if (user_ids != null && user_ids.Any())
                    {
                        req.userPermis = req.userPermis.Where(r => user_id_list.Contains(r.User)).ToList();
                    }
                    else
                    {
                        remover = x => x.SafeRemove(y => y.Type == PermissionInfoKeys_Type.User);
                        name += "user,";
                    }
                }
                var tenancy_ids = req.tenancyPermis == null ? null : CheckTenancyPermissionIDWhiteList__(req.tenancyPermis.Select(x => x.Tenancy));
                var domain_ids = req.domainPermis == null ? null : CheckDomainPermissionIDWhiteList__(req.domainPermis.Select(x => x.Domain));
                // Group ids take precedence, then user, tenancy and domain ids; the first
                // non-empty set decides which owner domain is checked. If none applies, the type
                // is Self.
                if (group_ids != null && group_ids.Any())
                    permType = authUser.DeterminePermissionType(this.permissionCtx, newOwnerContext_Domain: Store.Store.GetInstance().GetUserTenancyOwnerDomain(group_ids));
                else if (user_ids != null && user_ids.Any())
                    permType = authUser.DeterminePermissionType(this.permissionCtx, newOwnerContext_Domain: Store.Store.GetInstance().GetUserTenancyOwnerDomain(user_ids));
                else if (tenancy_ids != null && tenancy_ids.Any())
                    permType = authUser.DeterminePermissionType(this.permissionCtx, newOwnerContext_Domain: Store.Store.GetInstance().GetTenancysOwnerDomain(tenancy_ids));
                else if (domain_ids != null && domain_ids.Any())
                    permType = authUser.DeterminePermissionType(this.permissionCtx, newOwnerContext_Domain: Store.Store.GetInstance().GetDomainsOwnerDomain(domain_ids));
                else
                    permType = PermissionDataKeys.PermissionTypes.Self;

                auditMessageCtx.PermType = permType;
            }
            var response = new GetDomainUsedPermissionListResponse();
            // The remover and name are passed on only when owner users were found.
            if (user_id_list!=null && user_id_list.Any())
            {
                response.SetDomainUsedPermissionList_CheckPermission(req, authUser, permType, this.permissionCtx, remover, name);                
            }
            else
            {
                response.SetDomainUsedPermissionList_CheckPermission(req, authUser, permType, this.permissionCtx);

            }
            return response;
        }
    }
}
