using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Engine.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using DomainInfoDetail = RALROVO.Domain2.Shared.DataModel.DomainInfoDetail;
using PermissionContext = RALROVO.Domain2.Shared.Permissions.PermissionDataKeys.PermissionContext;
using RALROVO.Domain2.Shared.Permissions;

#pragma warning disable 162

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        public async Task<GetUserBaseInfoResponse> DoGetUserBaseInfo(GetUserBaseInfoRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            // Checks on users use this merged user context, while the separate domain check below
            // uses App_UserAPI alone.
            // The operation this method implements; ToUserPermissionContext has no counterpart
            // in 261, whose contexts are plain operations (Domain2Names-joins.md)
            var permissionCtxUser = PermissionContext.GetUserBaseInfo;
            var filterDict = req.Filter.ConvertToDictionary();

            // Rejects a request that asks for permission info with no domain, no guid and no login
            // or fully qualified name filter, since that would fetch permissions for every user.
            if (req.Domain == null && req.Guid == null && !(filterDict.ContainsKey("UserInfoBaseData.Login") || filterDict.ContainsKey("UserInfoBaseData.FullyQualifiedName")) && req.IncludingPermissionInfo == true)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Unsupported params combination");
            }

            var permType = authUser.DeterminePermissionType(permissionCtxUser, req.Guid, req.Domain);
            var permTypeDomain = authUser.DeterminePermissionType(PermissionContext.GetUserBaseInfo, req.Guid, req.Domain);

            auditMessageCtx.PermType = permType;
            auditMessageCtx.Message = $"DomainPermType:{permTypeDomain.ToString()}";

            // A caller who must change credentials may only act on their own record; any non-self
            // permission type is refused before any data is read.
            if (authUserChangeAfter1stLogin && !PermissionHelpers.IsPermissionType_SELF(permType))
            {
                throw new DomainException(DomainExceptionType.CHANGE_AFTER_1ST_LOGIN, "User must change his authentication");
            }

            // is permitted?
            if (permType == PermissionDataKeys.PermissionTypes.NotPermitted)
            {
                // With no domain given, a random guid stands in, so the probe below asks whether
                // the caller could read a user in an arbitrary domain.
                var domain = req.Domain ?? Guid.NewGuid();
                // can I read other users ?
                if (!PermissionManager.IsPermitted(authUser,
                    new UserInfoBase() { Guid = Guid.NewGuid(), OwnerContext_Domain = domain },
                    UserInfoBase.UserInfoBaseKeys.Guid,
                    permType,
                    permissionCtxUser
                ))
                    throw new DomainException(DomainExceptionType.USR_NO_DATA_RIGHT, "User hasn't right for reading other users in domain");

                // If reading within given domain, I have to have read access for such a domain
                if (permTypeDomain == PermissionDataKeys.PermissionTypes.NotPermitted &&
                !PermissionManager.IsPermitted(authUser,
                    new DomainInfoDetail() { Guid = domain, OwnerContext_Domain = domain },
                    DomainInfoDetail.DomainInfoDetailKeys.Guid,
                    permTypeDomain,
                    PermissionContext.GetUserBaseInfo
                ))
                    throw new DomainException(DomainExceptionType.USR_NO_DATA_RIGHT, "User hasn't right for reading domains");

            }


            // The count limit is applied only after this query returns, so the full result set is
            // loaded before it can be rejected.
            var res = await Store.Store.GetInstance().GetUserInfoBaseAsync(req.Domain, req.Guid,
                filterDict,
                req.OrderBy.ConvertToDictionary(),
                req.PageFrom, req.PageTo,
                includingDomainInfoDetail: req.IncludingDomainInfo == true ? true : false,
                includingUserInfoBaseData: true, includingUserInfoDetail: true, // The base info is these two parts
                includingPermissions: req.IncludingPermissionInfo == true ? true : false,
                transactionName: null,
                auditMessageCtx: auditMessageCtx
                );


            // Wee need to stop request processing , when user would NOT filter its search criteria byt these params and TOO MANY data would be responsed
            if (req.Domain == null && req.Guid == null &&
                (filterDict.ContainsKey("UserInfoBaseData.Login") || filterDict.ContainsKey("UserInfoBaseData.FullyQualifiedName")) &&
                req.IncludingPermissionInfo == true &&
                res.Count > m_EngineConfig.EngineRequestDeniedItemsCountLimit)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Too many results");
            }


            // clear unwanted PermissionInfo if not required
            if (req.IncludingPermissionInfo != true)
            {
                for (int i = 0; i < res.Count; i++)
                {
                    res[i].PermissionInfo_Diff = null;
                    res[i].PermissionInfo_Effective = null;
                }
            }

            // filter outputted permission info by AppName param 
            if (req.IncludingPermissionInfo == true && req.AppNames?.Length > 0)
            {
                for (int i = 0; i < res.Count; i++)
                {
                    var x = res[i];
                    if (x.PermissionInfo_Effective != null)
                        x.PermissionInfo_Effective = x.PermissionInfo_Effective.Where(pi => req.AppNames.Contains(pi.AppName)).ToList();
                    if (x.PermissionInfo_Diff != null)
                        x.PermissionInfo_Diff = x.PermissionInfo_Diff.Where(pi => req.AppNames.Contains(pi.AppName)).ToList();
                }
            }

            // Records the caller may not see are dropped here, and removed is set to true when any
            // were dropped.
            var getUserBaseInfoRes = new GetUserBaseInfoResponse();
            bool removed = false;
            getUserBaseInfoRes.SetUserInfo_CheckPermission(res.ToArray(), authUser, permType, out removed,
                permissionCtxUser);

            // important: If the user changed his auth values after he logged, then he may gets only his record (overwrite priority above all previous)
            // Furthere calls should be executed only after user will re-login (ESGSSO servers will ask him change them first)
            if (authUserChangeAfter1stLogin)
            {
                getUserBaseInfoRes.GlobalResult = new GlobalResult() { Result = 14u };
            }
            // Note: It takes lot of time , when single user does not have rights for single record
            // For this checking, DB wereout more then 10 000 queries/parallel
            else if (removed)
            {
                getUserBaseInfoRes.GlobalResult = new GlobalResult() { Result = 9u };
            }

            return getUserBaseInfoRes;
        }
    }
}
#pragma warning restore 162
