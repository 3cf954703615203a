/*
 * Serves the engine's lookup of full user records. It checks the request's shape and the caller's
 * permission, reads the matching users' base records inside one store transaction, expands each
 * into a full record, and then trims what the caller may not see. Refusals are raised as
 * DomainException with a type code, while partial or conditional success is reported through the
 * response's GlobalResult. One transaction tag is created per call and handed to every store and
 * per-user read, and that transaction is committed in a finally block. Timing spans are opened and
 * closed in pairs keyed by the diagnostic id and a span name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Http;

using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;

using RALROVO.Domain2.Store;

using RALROVO.Domain2.Engine.Extensions;

using Newtonsoft.Json;


namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : System.IDisposable
    {
        /// <summary>
        /// Returns full user records for one domain, one user guid or a filtered page, with extra
        /// segments chosen by the Including flags. Steps run in order: shape check, permission type
        /// resolution, first-login policy, domain-scoped permission probes, base read, result-size
        /// guard, app filtering, per-user expansion, final trimming, then the result code.
        /// </summary>
        public async System.Threading.Tasks.Task<GetUserFullInfoResponse> GetUserFullInfo(GetUserFullInfoRequest req, Shared.DataModel.UserInfoBase authUser, System.Boolean authUserChangeAfter1stLogin, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            Shared.Permissions.PermissionDataKeys.PermissionContext permissionCtxUser = Shared.Permissions.PermissionDataKeys.PermissionContext.GetUserFullInfo; // permission check type for target user
            // Assigned once below and reused at the end, so the final trimming judges results by
            // the same permission type as the checks up front.
            Shared.Permissions.PermissionDataKeys.PermissionTypes permissionTypeUser;


            // Converted once; the presence of the Login or FullyQualifiedName key decides whether
            // a request with no domain and no guid is narrow enough.
            Dictionary<String, String> filterDictionary = req.Filter.ConvertToDictionary();


            //check permission 1)check type 2)check permission
            {
                //(01) get permission check type for target user
                if (req.Domain == null
                        && req.Guid == null
                        && filterDictionary.ContainsKey("UserInfoBaseData.Login") == false
                        && filterDictionary.ContainsKey("UserInfoBaseData.FullyQualifiedName") == false)
                {
                    // With no domain, no guid and neither key in the filter, the query is
                    // unscoped, so any segment that costs extra reads per user is refused
                    // outright. IncludingDomainInfo and IncludingAuthInfo are not in this list, so
                    // such a request may still ask for them.
                    if (
                               req.IncludingGroupInfo == true
                               || req.IncludingGroupGuidsOnly == true
                               || req.IncludingExternalDomains == true
                               || req.IncludingExternalDomainsWithSystemAdminRoleCheck == true
                               || req.IncludingMetadataInfo == true
                               || req.IncludingPermissionInfo == true
                               || req.IncludingDeviceInfo == true
                               || req.IncludingDeviceIdentifier_AYYZF1I5 == true
                        )
                    {
                        throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.REQUEST_DENIED, "Unsupported params combination");
                    }
                }

                permissionCtxUser = Shared.Permissions.PermissionDataKeys.PermissionContext.GetUserFullInfo;
                // Derives the kind of permission that applies, such as SELF or PERMISSION_DOMAIN,
                // from the caller, the context and the target guid and domain; later branches key
                // off this value.
                permissionTypeUser = Shared.Permissions.Extension.PermissionExtension.DeterminePermissionType(authUser, permissionCtxUser, req.Guid, req.Domain /*domain*/);
                // Takes the same arguments as the user type but is kept separately, written into
                // the audit message and used to gate the domain-level check below.
                Shared.Permissions.PermissionDataKeys.PermissionTypes permissionTypeDomain = Shared.Permissions.Extension.PermissionExtension.DeterminePermissionType(authUser, Shared.Permissions.PermissionDataKeys.PermissionContext.GetUserFullInfo, req.Guid, req.Domain);

                auditMessageCtx.PermType = permissionTypeUser;
                auditMessageCtx.Message = $"DomainPermType:{permissionTypeDomain.ToString()}";

                //(03) check "USER SELF change may have to fail later" policy 
                if (authUserChangeAfter1stLogin == true)
                {
                    // When the caller must change authentication after first login, the request
                    // passes only if the permission type is SELF and none of the listed segments
                    // is asked for. Device identifier and auth info are not in this list. A
                    // request that passes still ends with CHANGE_AFTER_1ST_LOGIN as its
                    // GlobalResult.
                    if (!(
                        Shared.Permissions.PermissionHelpers.IsPermissionType_SELF(permissionTypeUser) == true
                        && !(
                        req.IncludingDomainInfo == true
                        || req.IncludingExternalDomains == true
                        || req.IncludingExternalDomainsWithSystemAdminRoleCheck == true
                        || req.IncludingGroupGuidsOnly == true
                        || req.IncludingGroupInfo == true
                        || req.IncludingMetadataInfo == true
                        || req.IncludingPermissionInfo == true
                        || req.IncludingDeviceInfo == true
                        )))
                    {
                        throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.CHANGE_AFTER_1ST_LOGIN, $"User must change his authentication");
                    }
                }

                if (permissionTypeUser == Shared.Permissions.PermissionDataKeys.PermissionTypes.PERMISSION_DOMAIN)
                {
                    //UserRole에서 domain Role검사는 도메인단위로 체크해야 한다. (txn에 도메인을 넣지 않는다)
                    Guid domain = req.Domain ?? Guid.NewGuid();
                    // A probe record with only a Guid and an owning domain, so IsPermitted decides
                    // on domain ownership rather than on any real user.
                    UserInfoBase checkUserData = new UserInfoBase { Guid = Guid.NewGuid(), OwnerContext_Domain = domain };
                    if (Shared.Permissions.PermissionManager.IsPermitted(authUser, checkUserData, Shared.DataModel.UserInfoBase.UserInfoBaseKeys.Guid, permissionTypeUser, permissionCtxUser) == false)
                    {
                        throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.USR_NO_DATA_RIGHT, $"User hasn't right for reading other users in domain");
                    }

                    if (permissionTypeDomain == Shared.Permissions.PermissionDataKeys.PermissionTypes.PERMISSION_DOMAIN)
                    {
                        UserInfoBase authUserFake = authUser;
                        // The domain probe uses the domain's guid both as its own Guid and as its
                        // owner, so the check asks whether the caller may read that domain itself.
                        DomainInfoDetail removeDetailFake = new DomainInfoDetail { Guid = domain, OwnerContext_Domain = domain };
                        if (Shared.Permissions.PermissionManager.IsPermitted(authUserFake, removeDetailFake, Shared.DataModel.DomainInfoDetail.DomainInfoDetailKeys.Guid, permissionTypeDomain, Shared.Permissions.PermissionDataKeys.PermissionContext.GetUserFullInfo) == false)
                        {
                            throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.USR_NO_DATA_RIGHT, $"User hasn't right for reading domains");
                        }
                    }
                }
            }

            //build resultItemList
            List<Shared.DataModel.UserInfoFull> resultItemList = new List<Shared.DataModel.UserInfoFull>();
            {//build resultItemList

                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Engine.GetUserInfoBaseAsync", null, false);

                //DB 접근횟수 최적화를 위해서 2번으로 만들었음
                //목적:1)UserInfoFull을 실제 요청하기 전에 GetUserInfoFull로 db부하가 많은 요청인지 파악
                //    2)실제 UserInfoFull요청을 위한 target guid list파악

                String transactionTag = "API_getUserFullInfo_" + Guid.NewGuid();
                // The tag carries a new Guid, so each call gets its own transaction name; the same
                // tag is passed to the base read and to every per-user expansion.
                try
                {
                    Store.Store.GetInstance().StartTransaction(transactionTag, true);


                    //Filter와 맞지 않으면 무조건 빈 목록을 반환하기 때문에, 데이터를 적게 읽어오게 하는 역할을 함

                    var userInfoBaseResultList = await Store.Store.GetInstance().GetUserInfoBaseAsync(req.Domain /*domain*/
                                                            , req.Guid /*user's guid*/
                                                            , filterDictionary /*user data filter*/
                                                            , req.OrderBy.ConvertToDictionary() /*user data sorting*/
                                                            , req.PageFrom
                                                            , req.PageTo
                                                            , req.IncludingDomainInfo == true /*domain info to include    | seg 1*/
                                                            , true /*user base data to (included). must be true in this GetUserFullInfo funciton. it will ger UserInfoBasemData.owner_domain */
                                                            , true /*user sub data to exclude     | seg 2*/
                                                            , req.IncludingPermissionInfo == true
                                                            , transactionTag
                                                            , auditMessageCtx
                                                            , false
                                                            );


                    // Second guard for unscoped requests. The check at the top already refused
                    // extra segments without a Login or FullyQualifiedName filter, and here such a
                    // filtered request with extra segments is capped by result count. For example,
                    // with a limit of 100, a Login filter matching 150 users plus
                    // IncludingGroupInfo is denied, while the same filter without any of these
                    // flags is allowed.
                    if (
                            ReferenceEquals(req.Domain, null)
                            && ReferenceEquals(req.Guid, null)
                            && (
                                filterDictionary.ContainsKey("UserInfoBaseData.Login")
                                || filterDictionary.ContainsKey("UserInfoBaseData.FullyQualifiedName")
                                )
                            && (
                                    req.IncludingGroupInfo == true
                                    || req.IncludingGroupGuidsOnly == true
                                    || req.IncludingExternalDomains == true
                                    || req.IncludingExternalDomainsWithSystemAdminRoleCheck == true
                                    || req.IncludingMetadataInfo == true
                                    || req.IncludingPermissionInfo == true
                                    || req.IncludingDeviceInfo == true
                                    || req.IncludingDeviceIdentifier_AYYZF1I5 == true
                                )
                        )
                    {
                        // The count is taken after the base records are loaded, and the comparison
                        // is strict, so exactly the limit is still accepted.
                        if (userInfoBaseResultList.Count > this.m_EngineConfig.EngineRequestDeniedItemsCountLimit)
                        {
                            throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.REQUEST_DENIED, $"Too many results");
                        }
                    }


                    // Applies only when permission info was requested and AppNames has entries; a
                    // null or empty AppNames keeps every app. For example, AppNames {"A"} over
                    // effective entries for apps A and B keeps only A, and the diff list is
                    // filtered the same way.
                    if (req.IncludingPermissionInfo == true && req.AppNames != null && req.AppNames.Length > 0)
                    {
                        for (int i = 0; i < userInfoBaseResultList.Count; i++)
                        {
                            //선별한 app 반환
                            if (userInfoBaseResultList[i].PermissionInfo_Effective != null)
                            {
                                userInfoBaseResultList[i].PermissionInfo_Effective = userInfoBaseResultList[i].PermissionInfo_Effective.Where(x => req.AppNames.Contains(x.AppName)).ToList();
                            }
                            if (userInfoBaseResultList[i].PermissionInfo_Diff != null)
                            {
                                userInfoBaseResultList[i].PermissionInfo_Diff = userInfoBaseResultList[i].PermissionInfo_Diff.Where(x => req.AppNames.Contains(x.AppName)).ToList();
                            }
                        }
                    }


                    {
                        // Closes the base-read span and opens the loop span, so the two phases are
                        // timed apart.
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Engine.GetUserInfoBaseAsync", null, false);
                        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Engine.GetUserInfoFullLoop", null, false);

                        foreach (var userBaseInfo in userInfoBaseResultList)
                        {
                            // Each user is expanded in turn with an await, reusing the shared
                            // transaction tag and audit context; a failure for any user aborts the
                            // whole call.
                            Shared.DataModel.UserInfoFull userInfoFull = await this.GetUserInfoFull(authUser, userBaseInfo /*tartgetguid(userInfo) */
                                , req.IncludingAuthInfo /*include user other task auth info*/
                                , req.IncludingGroupInfo /*include user group info*/
                                , req.IncludingGroupGuidsOnly /*return group info guids only*/
                                , req.IncludingGroupsResultType  //group 정렬된 방식: null 기본, 1:정적그룹우선 2:동적 우선
                                , req.IncludingExternalDomains /*include else domains info which user was invited*/
                                , req.IncludingExternalDomainsWithSystemAdminRoleCheck     //include else domains info which user was invited, but system admin role check will be performed, too
                                , req.IncludingMetadataInfo /*include metadata info*/
                                , req.IncludingDeviceInfo
                                , req.IncludingDeviceIdentifier_AYYZF1I5  // include DeviceIdentifier_AYYZF1I5
                                , false /*not more heavier with Audit*/
                                , transactionTag
                                , auditMessageCtx
                                , req.MarkToLog
                                , auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId
                                );


                            // Results keep the order of the base list, so the OrderBy passed to
                            // the store decides the response order.
                            resultItemList.Add(userInfoFull);

                        }

                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Engine.GetUserInfoFullLoop", null, false);
                    }//foreach
                }
                finally
                {
                    // Runs on both success and failure; when an exception was thrown, it continues
                    // to propagate after the commit.
                    Store.Store.GetInstance().CommitTransaction(transactionTag);
                }


                // Opens the span that the final trimming and result-code steps fall under; it is
                // closed just before returning.
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Engine.Response", null, false);
            }

            GetUserFullInfoResponse resp = new GetUserFullInfoResponse();


            //check permission final (remove permission not matched)
            Boolean anyRestrictedOrRemoved = false;
            // Receives the collected records, the caller and the permission type and context
            // resolved at the start. It sets anyRestrictedOrRemoved when it restricts or drops any
            // record.
            resp.SetUserInfoFull_CheckPermission(resultItemList.ToArray()
                                        , authUser
                                        , permissionTypeUser
                                        , out anyRestrictedOrRemoved
                                        , permissionCtxUser
                                        );


            if (authUserChangeAfter1stLogin == true)
            {
                // The first-login code takes precedence, so a partial-data result is not reported
                // for such a caller even when records were trimmed.
                resp.GlobalResult = new GlobalResult { Result = (uint)Shared.Exception.DomainExceptionType.CHANGE_AFTER_1ST_LOGIN };
            }
            else if (anyRestrictedOrRemoved == true)
            {
                // Signals that the caller sees fewer records or fields than matched the query.
                resp.GlobalResult = new GlobalResult { Result = (uint)Shared.Exception.DomainExceptionType.USR_PART_DATA_RIGHT };
            }


            TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Engine.Response", null, false);

            // When neither condition holds, GlobalResult is not assigned here and keeps whatever
            // the response object was created with.
            return resp;

        }//func

    }
}
