/*
 * Serves two read requests of the domain API: a list of full domain records with optional related
 * data, and one domain's default settings, made of its limitations and auth type policy. Each
 * method first resolves the caller's permission type for the target domain and stores it in the
 * audit context, then reads from the store singleton, handing the same audit context to every
 * store call. The results go to response setters together with the permission type and permission
 * context, and these report through an out flag whether anything was held back, which becomes an
 * AccessNotGranted global result.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.Permissions.PermisionTree;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Engine.Helper;
using RALROVO.Domain2.Store.Input;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using RALROVO.Core.Extensions;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl:I_DS_API
    {
        public async Task<GetDomainInfoResponse> GetDomainInfoAsync(GetDomainInfoRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            // The permission type is resolved against the requested domain Guid, which may be null
            // when no single domain is asked for.
            var permissiontype = authUser.DeterminePermissionType(this.permissionCtx, null, req.Guid);

            // Set before any store read, so every store call below logs with the resolved
            // permission type.
            auditMessageCtx.PermType = permissiontype;

            if (authUserChangeAfter1stLogin)
            {
                // A caller who still has to change the login may only query with SELF permission
                // and without any of the extra include flags but the auth policy, which the login
                // change needs. Anything else is rejected before the store is read.
                if (!PermissionHelpers.IsPermissionType_SELF(permissiontype)
                    ||
                    (req.IncludingAddressInfo == true ||
                    req.IncludingContactInfo == true ||
                    req.IncludingAdminInfo == true ||
                    req.IncludingTrustServerConfig == true ||
                    req.IncludingDomainLimitations == true ))

                    throw new DomainException(DomainExceptionType.UserChangeLoginAuthType, "User must change his authentication");
            }


            // Filter and ordering are turned into dictionaries, and the paging bounds are passed
            // through unchanged; no language code is applied.
            var res = await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Guid, filter: req.Filter.ConvertToDictionary(), orderBy: req.OrderBy.ConvertToDictionary(), pageFrom: req.PageFrom, pageTo: req.PageTo, langcode: null, logCtx: auditMessageCtx);
            
            var response = new GetDomainInfoResponse();

            List<DomainInfoFull> fullDomainInfos = new List<DomainInfoFull>(res.Count);

            // Filled in only by SetDomainInfo_CheckPermission below, after all records have been
            // built.
            bool prohibitd = false;

            // The related data for each returned domain is fetched one store call after another,
            // and only for the include flags that are true, so a null flag counts as not
            // requested.
            foreach (var i in res)
            {
                var fullDomainInfo = new DomainInfoFull { DomainInfoDetail = i, OwnerContext_Domain = i.OwnerContext_Domain };

                if (req.IncludingAdminInfo == true)
                {
                    // The first Select starts one GetUserInfoFull task per admin record, and the
                    // second reads each task's Result, so the list keeps the store's order.
                    fullDomainInfo.AdminInfo = (await Store.Store.GetInstance().GetDomainAdminInfoAsync(i.Guid.Value, null, logCtx: auditMessageCtx)).Select(async x => await this.GetUserInfoFull(authUser, x, auditMessageCtx: auditMessageCtx, markToLog: req.MarkToLog)).Select(x => x.Result).ToList();
                }

                if (req.IncludingContactInfo == true)
                {
                    fullDomainInfo.ContactInfo = await Store.Store.GetInstance().GetContactInfoAsync(i.Guid.Value, null, logCtx: auditMessageCtx);
                }

                if (req.IncludingAddressInfo == true)
                {
                    fullDomainInfo.AddressInfo = await Store.Store.GetInstance().GetAddressInfoAsync(i.Guid.Value, null, logCtx: auditMessageCtx);
                }

                if (req.IncludingDomainLimitations == true)
                {
                    fullDomainInfo.DomainLimitation_Limit = await Store.Store.GetInstance().GetDomainLimitationsAsync(i.Guid.Value, null, logCtx: auditMessageCtx);
                    
                    fullDomainInfo.DomainLimitation_Used = await Store.Store.GetInstance().GetDomainLimitation_UsedAsync(i.Guid.Value, null, null, logCtx: auditMessageCtx);
                }

                //Was ist der Unterschied zwischen GetDomainLimitationsAsync und GetDomainLimitation_UsedAsync?
                //GetDomainLimitationsAsync   -> Domain-Limitations which are "defined" on the domain (Defined Limit)
                //GetDomainLimitation_UsedAsync: shows the limitations, which are "used" at the moment!     (Used limit)

                if (req.IncludingAuthInfoPolicy == true)
                {
                    fullDomainInfo.AuthTypePolicyInfo = (await Store.Store.GetInstance().GetDomainAuthTypePolicyAsync(i.Guid.Value, null, null, logCtx: auditMessageCtx));
                }


                if (req.IncludingTrustServerConfig == true)
                {
                    throw new RALROVO.Domain2.Shared.Exception.DomainException(DomainExceptionType.NotImplemented, "IncludingTrustServerConfig: Not implemented yet");
                }

                fullDomainInfos.Add(fullDomainInfo);
            }

            // Decides whether the setter below omits the owner domain context on each record.
            bool immitOwnerContext_Domain = true;
            // When a single domain Guid is requested, or the caller has no effective permissions,
            // the flag stays true.
            if (!req.Guid.HasValue && authUser.PermissionInfo_Effective != null)
            {
                // Example: effective permissions on domains A, A and B give two distinct domains,
                // so the count is 2 and the flag becomes false; permissions only on A give 1 and
                // it stays true.
                if (authUser.PermissionInfo_Effective.DistinctBy(p => p.Domain).Count() > 1)
                    immitOwnerContext_Domain = false;
            }

            response.SetDomainInfo_CheckPermission(fullDomainInfos.ToArray(), authUser, permissiontype, out prohibitd, permCtx:this.permissionCtx, immitOwnerContext_Domain: immitOwnerContext_Domain);

            // The login change result wins over a prohibited outcome, so such a caller never sees
            // AccessNotGranted here; otherwise GlobalResult keeps whatever the response
            // constructor set.
            if (authUserChangeAfter1stLogin)
            {
                response.GlobalResult = new GlobalResult { Result = (uint)ResultCode.UserChangeLoginAuthType1stLoginDone };
            }
            else if (prohibitd)
            {
                response.GlobalResult = new GlobalResult { Result = (uint)ResultCode.AccessNotGranted };
            }
            return response;
        }
       

        public async Task<GetDomainDefaultSettingResponse> GetDomainDefaultSettingAsync(GetDomainDefaultSettingRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            var permissiontype = authUser.DeterminePermissionType(this.permissionCtx, null, req.Domain);

            auditMessageCtx.PermType = permissiontype;

            // Both reads use req.Domain directly, with no paging or filter.
            var res = await Store.Store.GetInstance().GetDomainLimitationsAsync(req.Domain, null, logCtx: auditMessageCtx);
            var res2 = await Store.Store.GetInstance().GetDomainAuthTypePolicyAsync(req.Domain, null, null, logCtx: auditMessageCtx);


            bool prohibit = false;
            var response = new GetDomainDefaultSettingResponse();
            // Both setters always run, so the permitted parts are still filled even when the other
            // part is withheld.
            response.SetDomainLimitation_CheckPermission(res.ToArray(), authUser, permissiontype, out bool prohibit2, permCtx: this.permissionCtx);
            // The flags are OR-ed, so one withheld part is enough to mark the whole response as
            // AccessNotGranted.
            prohibit |= prohibit2;
            response.SetAuthTypePolicyInfo_CheckPermission(res2.ToArray(), authUser, permissiontype, out bool prohibit3, permCtx: this.permissionCtx);
            prohibit |= prohibit3;

            if (prohibit)
            {
                response.GlobalResult = new GlobalResult { Result = (uint)ResultCode.AccessNotGranted };
            }
            return response;
        }
       

    }
}
