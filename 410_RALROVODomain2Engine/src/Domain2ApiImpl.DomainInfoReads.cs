/*
 * Reads domain records for a caller and can add admins, contacts, addresses, limits and auth-type
 * policy to each one, or reads the store's default limits and policy when no domain is named. Both
 * read methods first work out the caller's permission type and write it into the audit context.
 * They then fetch from the store singleton and pass the results through the response's
 * permission-checking setters. Those setters report whether anything was withheld, and that
 * becomes a partial-rights global result. Every store call in the detail path is wrapped in a
 * Start/Stop timer keyed by the request's debug diagnostic id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Extensions;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Engine.Extensions;

namespace RALROVO.Domain2.Engine
{
    /// <summary>
    /// Remote invokable API
    /// </summary>
    public partial class Domain2ApiImpl : IDisposable
    {
        #region Domain API
        /// <summary>
        /// Get Domain info
        /// </summary>
        /// <param name="req"></param>
        /// <param name="authUser"></param>
        /// <param name="auditMessageCtx"></param>
        /// <param name="authUserChangeAfter1stLogin"></param>
        /// <returns></returns>
        /// <exception cref="DomainException"></exception>
        public async Task<GetDomainInfoResponse> GetDomainInfoDetailAsync(
            GetDomainInfoRequest req,
            UserInfoBase authUser,
            AuditMessageCtx auditMessageCtx,
            bool authUserChangeAfter1stLogin = false)
        {
            // The operation this method implements, and the diagnostic BaseResponseCreator put in the audit context
            var permissionCtx = PermissionDataKeys.PermissionContext.GetDomainInfo;
            // The diagnostic id is the key for every timer pair below; a Stop must reuse both the
            // same id and the same label as its Start.
            var debugDiagnostic = auditMessageCtx.DebugDiagnostic;
            /* Audit */
            PermissionDataKeys.PermissionTypes permissionTypeDeterminedByEngine = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, req.Guid);
            // The permission type goes into the audit context before any check can throw, so even
            // a refused request is audited with it.
            auditMessageCtx.PermType = permissionTypeDeterminedByEngine;
            // A user who must still change credentials gets through only with SELF permission and
            // no extra sections; any other case throws before the store is touched.
            if (authUserChangeAfter1stLogin)
                if (!PermissionHelpers.IsPermissionType_SELF(permissionTypeDeterminedByEngine)
                    || req.IncludingAddressInfo == true
                    || req.IncludingContactInfo == true
                    || req.IncludingAdminInfo == true
                    || req.IncludingTrustServerConfig == true
                    || req.IncludingDomainLimitations == true)
                {
                    throw new DomainException(DomainExceptionType.CHANGE_AFTER_1ST_LOGIN, "User must change his authentication");
                }

            // This timer covers only the main store query, not the per-domain extras fetched in
            // the loop.
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.GetDomainInfoDetailAsync");
            // Filter and order-by are turned into dictionaries for the store, and the page bounds
            // are passed as given; the result is a list of domain detail rows that the loop then
            // builds on.
            List<DomainInfoDetail> tmpLs = await Store.Store.GetInstance().GetDomainInfoDetailAsync(
                  req.Guid, 
                  (req.Filter).ConvertToDictionary(),
                  (req.OrderBy).ConvertToDictionary(),
                  req.PageFrom, 
                  req.PageTo,
                  null,
                  auditMessageCtx).ConfigureAwait(false);
            // Stopping here keeps the main query's timing apart from the loop's timing.
            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.GetDomainInfoDetailAsync");

            /* Gen response */
            GetDomainInfoResponse rs = new GetDomainInfoResponse();

            /* Update domain full info */
            List<DomainInfoFull> domainInfoFull = new List<DomainInfoFull>(tmpLs.Count);
            // Set only through the out argument of the permission setter near the end.
            bool permissionDeny = false;

            //detail to full
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.GetDomainInfoDetailLoop");
            // Domains are handled one after another, and each extra is awaited in turn. For three
            // domains with contacts and addresses requested, that makes six extra store reads in
            // sequence.
            for (int i=0; i<tmpLs.Count; i++)
            {
                // When a detail row has no Guid, Guid.Value throws InvalidOperationException in
                // any branch below that reads it. A row with no extras requested passes through
                // untouched.
                DomainInfoDetail itemDetail =tmpLs[i];
                // The owner context is copied up from the detail so it sits at the top of the full
                // record next to the detail itself.
                DomainInfoFull item = new DomainInfoFull() { DomainInfoDetail = itemDetail, OwnerContext_Domain = itemDetail.OwnerContext_Domain };
                
                /* Get admin info */
                if (req.IncludingAdminInfo == true)
                {
                    TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.GetDomainAdminInfoAsync");

                    // Each admin row is expanded through GetUserInfoFull, which gets the caller
                    // and the log flag so it can apply its own handling. Each task's Result is
                    // collected in the store's order.
                    item.AdminInfo = (await Store.Store.GetInstance().GetDomainAdminInfoAsync(itemDetail.Guid.Value, null,auditMessageCtx).ConfigureAwait(false))
                        .Select(async x => await this.GetUserInfoFull(authUser, x,
                            null, null, null, null, null, null,
                            null, null, null, false, null,
                            auditMessageCtx,
                            req.MarkToLog,
                            debugDiagnostic.DebugDiagnosticId))
                        .Select(x => x.Result).ToList();

                    // The admin timer label is reused on every pass of the loop, so each domain
                    // starts and stops it again.
                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.GetDomainAdminInfoAsync");
                }


                /* Get contact info */
                if (req.IncludingContactInfo == true)
                {
                    TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.GetContactInfoAsync");

                    // The contact list is stored as the store returns it, with no filtering here;
                    // any permission filtering happens later in the response setter.
                    item.ContactInfo = await Store.Store.GetInstance().GetContactInfoAsync(itemDetail.Guid.Value, null, auditMessageCtx).ConfigureAwait(false);

                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.GetContactInfoAsync");

                }

                /* Get address info */
                if (req.IncludingAddressInfo == true)
                {
                    TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.GetAddressInfoAsync");

                    // Like contacts, address data is fetched per domain and attached unchanged.
                    item.AddressInfo = await Store.Store.GetInstance().GetAddressInfoAsync(itemDetail.Guid.Value, null, auditMessageCtx).ConfigureAwait(false);

                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.GetAddressInfoAsync");
                }


                /* Get domain limitations */
                if (req.IncludingDomainLimitations == true)
                {
                    TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.GetDomainLimitationsALL");

                    // The configured limits and the current usage are both read, so the response
                    // can show, for example, a limit of 50 users next to 12 used.
                    item.DomainLimitation_Limit = await Store.Store.GetInstance().GetDomainLimitationsAsync(itemDetail.Guid.Value, null, auditMessageCtx).ConfigureAwait(false);
                    // The extra null argument compared with the limits read leaves the usage query
                    // unnarrowed at this call site.
                    item.DomainLimitation_Used = await Store.Store.GetInstance().GetDomainLimitation_UsedAsync(itemDetail.Guid.Value, null, null, auditMessageCtx).ConfigureAwait(false);

                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.GetDomainLimitationsALL");
                }

                /* Get AuthInfo Policy */
                if (req.IncludingAuthInfoPolicy == true)
                {
                    TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.GetDomainAuthTypePolicyAsync");

                    // The policy is read per domain with both optional arguments left null.
                    item.AuthTypePolicyInfo = await Store.Store.GetInstance().GetDomainAuthTypePolicyAsync(itemDetail.Guid.Value, null, null, auditMessageCtx).ConfigureAwait(false);


                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.GetDomainAuthTypePolicyAsync");
                }

                /* Get trust server */
                if (req.IncludingTrustServerConfig == true)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "IncludingTrustServerConfig: Not implemented yet");
                }


                /* Convert to result */
                domainInfoFull.Add(item);
            }
            // This closes the loop timer; it includes the time of every extra fetched above.
            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.GetDomainInfoDetailLoop");

            /* Check if Writable Permission */
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Response");

            // The setter gets the whole array together with the engine's permission type and
            // context. When its out flag comes back true, it turns into the partial-rights result
            // below.
            rs.SetDomainInfo_CheckPermission(domainInfoFull.ToArray(), authUser, permissionTypeDeterminedByEngine, out permissionDeny, permissionCtx);
            // A pending credential change outranks a partial denial. If neither applies,
            // GlobalResult keeps whatever default the response already has.
            if (authUserChangeAfter1stLogin)
                rs.GlobalResult = new GlobalResult() { Result = (uint)DomainExceptionType.CHANGE_AFTER_1ST_LOGIN };
            else if (permissionDeny)
                rs.GlobalResult = new GlobalResult() { Result = (uint)DomainExceptionType.USR_PART_DATA_RIGHT };

            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Response");

            return rs;

        }

        /// <summary>
        /// Returns the store's default domain limits and auth-type policy, filtered by the caller's
        /// permission, with no domain involved.
        /// </summary>
        public async Task<GetDomainDefaultSettingResponse> GetDomainDefaultSettingAsync(
            GetDomainDefaultSettingRequest req, 
            UserInfoBase authUser, 
            bool authUserChangeAfter1stLogin,
            AuditMessageCtx auditMessageCtx)
        {
            var permissionCtx = PermissionDataKeys.PermissionContext.GetDomainDefaultSetting; // The operation this method implements
            GetDomainDefaultSettingResponse rs = new GetDomainDefaultSettingResponse();
            // No domain Guid is given, so the permission type depends only on the user and this
            // context.
            var permissionTypeDeterminedByEngine = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, null);
            auditMessageCtx.PermType = (PermissionDataKeys.PermissionTypes)permissionTypeDeterminedByEngine;

            // No domain asked → the store's defaults (null domain); the two reads fill the
            // response, each filtered by the caller's permission as 261's setters do.
            var resultMaxUsers = await Store.Store.GetInstance().GetDomainLimitationsAsync(null, null, auditMessageCtx);
            var tmpMaxUsersOfAuthType = await Store.Store.GetInstance().GetDomainAuthTypePolicyAsync(null, null, null, auditMessageCtx);
            bool deniedPart1, deniedPart2;
            // A null store result becomes an empty array, so the setter always gets an array; each
            // setter reports its own denial flag.
            rs.SetDomainLimitation_CheckPermission((resultMaxUsers ?? new List<DomainLimitation>()).ToArray(), authUser, permissionTypeDeterminedByEngine, out deniedPart1, permissionCtx);
            rs.SetAuthTypePolicyInfo_CheckPermission((tmpMaxUsersOfAuthType ?? new List<AuthTypePolicyInfo>()).ToArray(), authUser, permissionTypeDeterminedByEngine, out deniedPart2, permissionCtx);
            // A denial in either section marks the whole response as partial data rights, while
            // the data that was allowed still goes back.
            if (deniedPart1 || deniedPart2)
                rs.GlobalResult = new GlobalResult { Result = (uint)DomainExceptionType.USR_PART_DATA_RIGHT };

            return rs;

        }
        #endregion
    }
}
