/*
 * Read endpoints for domain data: domain details with an optional parent and optional user roles,
 * default settings optionally selected by a link code, and the external users of a domain. Each
 * method wraps its body in EngineExtensions.BaseResponseCreator with a Domain read permission
 * context and reads through the Store singleton. The external-user method checks access once per
 * native domain of the listed users and caches the outcome. Users the caller may not see in full
 * come back as reduced objects. Users with direct roles and users with group roles are loaded into
 * separate lists inside one named transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store;

using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using System.ServiceModel;
using System.ServiceModel.Web;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Store.DbObjects;
using System.Linq.Expressions;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Threading.Tasks;
    using static RALROVO.Domain2.Shared.DataModel.DomainInfoDetail;

    public partial class Domain2API_Impl : I_DS_API
    {
        public async System.Threading.Tasks.Task<GetDomainInfoResponse> GetDomainInfoAsync(GetDomainInfoRequest getDomainInfoRequest)
        {
            var permissionCtx = PermissionDataKeys.PermissionContext.Domain | PermissionDataKeys.PermissionContext.Settings | PermissionDataKeys.PermissionContext.Read;
            return await EngineExtensions.BaseResponseCreator(getDomainInfoRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // Both filters stay empty, so the domain read is filtered only by paging; the
                    // parent read below passes null instead.
                    Dictionary<string, string> filterDomain = new Dictionary<string, string>();
                    
                    Dictionary<string, string> filterAssets = new Dictionary<string, string>();

                    Console.WriteLine("req - " + JsonConvert.SerializeObject(req));
                    // Paging is optional; a missing Paging object passes null for both index and
                    // size.
                    var domainDetails = await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Domain, filterDomain, filterAssets, req.Paging?.PageIndex, req.Paging?.PageSize, null, auditMessageCtx);
                    var resp = new GetDomainInfoResponse();
                    // Only the first returned row is used as the domain.
                    resp.Domain = domainDetails[0];


                    // A null IncludeParentDomainInfo counts as true, so the parent is loaded
                    // unless the caller explicitly sends false.
                    if (getDomainInfoRequest.IncludeParentDomainInfo ?? true)
                    {
                        // The parent is the domain named by the fetched domain's
                        // OwnerContext_Domain, read without filters or paging.
                        var parentDomainDetails = await Store.Store.GetInstance().GetDomainInfoDetailAsync(resp.Domain.OwnerContext_Domain, null, null, null, null, null, auditMessageCtx);
                        resp.ParentDomain = parentDomainDetails[0];
                    }

                    // Roles are added only when the nested option object exists and its flag is
                    // true; its RolesPaging becomes the paging of the role query.
                    if (getDomainInfoRequest.IncludeUsersWithRoleInDomain?.IncludeUsersWithRoleInDomain ?? false)
                    {
                        var usersInDomainResult = await this.GetUsersRoleInDomainAsync(new GetUsersRoleInDomainRequest() { Paging = getDomainInfoRequest.IncludeUsersWithRoleInDomain.RolesPaging });

                        resp.DomainUsersRoles = usersInDomainResult.UsersDomainRoles;
                    }

                    return resp;
                },
                    true, true, false, false, null);
        }

        public async Task<GetDomainDefaultSettingResponse> GetDomainDefaultSettingAsync(GetDomainDefaultSettingRequest getDomainDefaultSettingRequest)
        {
            var permissionCtx = PermissionDataKeys.PermissionContext.Domain | PermissionDataKeys.PermissionContext.Settings | PermissionDataKeys.PermissionContext.Read;
            return await EngineExtensions.BaseResponseCreator(getDomainDefaultSettingRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {                    
                    GetDomainDefaultSettingResponse result = new GetDomainDefaultSettingResponse();
                    // A null key reads the domain's default setting; the link-code method below
                    // reads the same store call with a built key instead.
                    result.OwnerRoleSetting = await Store.Store.GetInstance().GetDomainDefaultSettingAsync(req.Domain, null, auditMessageCtx);

                    return result;
                },
                    true, true, false, false, null);
        }

        public async Task<GetDomainDefaultSettingBasedOnLinkCodeResponse> GetDomainDefaultSettingBasedOnLinkCodeAsync(GetDomainDefaultSettingBasedOnLinkCodeRequest GetDomainDefaultSettingBasedOnLinkCodeRequest)
        {
            var permissionCtx = PermissionDataKeys.PermissionContext.Domain | PermissionDataKeys.PermissionContext.Settings | PermissionDataKeys.PermissionContext.Read;
            return await EngineExtensions.BaseResponseCreator(GetDomainDefaultSettingBasedOnLinkCodeRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    GetDomainDefaultSettingBasedOnLinkCodeResponse result = new GetDomainDefaultSettingBasedOnLinkCodeResponse();

                    string DomainSettingQrlKey = "";
                    // Any SourceID other than the three listed leaves the key empty, so the store
                    // is not called and OwnerRoleSetting stays unset.
                    switch (req.SourceID)
                    {
                        case SettingForLinkArea.AssetsArea:
                            DomainSettingQrlKey = "AssetsLink=" + req.LinkCode; // such as AssetsLink=XXXX-XXXX-XXXX
                            break;
                        case SettingForLinkArea.AssetsNewArea:
                            DomainSettingQrlKey = "AssetStatusNewLink=" + req.LinkCode; // such as AssetStatusNewLink=XXXX-XXXX-XXXX
                            break;
                        case SettingForLinkArea.AssetsInProcessArea:
                            DomainSettingQrlKey = "AssetStatusInProcessLink=" + req.LinkCode; // such as AssetStatusInProcessLink=XXXX-XXXX-XXXX
                            break;
                    }

                    if (DomainSettingQrlKey != "")
                        result.OwnerRoleSetting = await Store.Store.GetInstance().GetDomainDefaultSettingAsync(req.Domain, DomainSettingQrlKey, auditMessageCtx);

                    return result;
                },
                    true, true, false, false, null);
        }

        public async Task<GetDomainExternalUsersResponse> GetDomainExternalUsersAsync(GetDomainExternalUsersRequest getDomainExternalUsersRequest)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.Domain | PermissionDataKeys.PermissionContext.ExternalUsers | PermissionDataKeys.PermissionContext.Read;
            return await EngineExtensions.BaseResponseCreator(getDomainExternalUsersRequest, permissionCtx, 
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    #region Check input values
                    // Rejects both a missing domain and Guid.Empty, so req.Domain.Value is
                    // available to everything below.
                    EngineExtensions.CheckInputValue(req.Domain, "domain",
                        x => { return x.HasValue ? x == Guid.Empty : true; });
                    #endregion
                    
                    // Determine type
                    PermissionDataKeys.PermissionTypes permissionType = PermissionDataKeys.PermissionTypes.Read;
                    auditMessageCtx.PermType = permissionType;

                    // Check access.
                    UserInfoBase userBase = new UserInfoBase() { Guid = Guid.Parse("C772E78E-F212-45EC-946C-7EEA716D70AE"), OwnerContext_Domain = req.Domain.Value, OwnerContext_User = Guid.Parse("C772E78E-F212-45EC-946C-7EEA716D70AE") };
                    // Only the OwnerContext_Domain key is tested, on an object owned by the
                    // requested domain, so this gate asks whether the caller may read users of
                    // that domain at all.
                    if (!PermissionManager.IsPermitted(authUser, userBase, UserInfoBase.UserInfoBaseKeys.OwnerContext_Domain, permissionType, permissionCtx))
                        throw new DomainException(Shared.Exception.DomainExceptionType.AccessRightsException, "User hasn't right for reading external users in domain");
                    
                    // Keyed by each user's native domain, so users sharing a native domain cost
                    // one permission check; for example, five users from two native domains cause
                    // two checks.
                    Dictionary<Guid, bool> checkPermissionCache = new Dictionary<Guid, bool>();

                    Func<UserInfoBase, DomainInfoRole.DomainInfoRoleKeys_Role, UserInfoBase> checkPermissionHelperFunc = (userToCheck, userRole) =>
                    {
                        // Effective permissions are cut down to entries for the requested domain
                        // before the check, and the returned object keeps only those entries.
                        if (userToCheck.PermissionInfo_Effective != null)
                            userToCheck.PermissionInfo_Effective = userToCheck.PermissionInfo_Effective.Where(x => x.Domain == req.Domain.Value).ToList();

                        if (!checkPermissionCache.ContainsKey(userToCheck.OwnerContext_Domain))
                        {
                            try {

                                // The cache stores the negation of the out flag; a true entry
                                // means the full object is returned with its role set.
                                userToCheck.GetKVData_CheckPermissions(authUser, permissionType, out bool result, permissionCtx);
                                checkPermissionCache[userToCheck.OwnerContext_Domain] = !result;
                            }
                            catch (DomainException de)
                            {
                                // A denied check is cached as false so such users come back
                                // reduced; any other DomainException aborts the whole call.
                                if (de.ExceptionType == Shared.Exception.DomainExceptionType.AccessRightsException)
                                {
                                    checkPermissionCache[userToCheck.OwnerContext_Domain] = false;
                                }
                                else
                                {
                                    throw de;
                                }
                            }
                        }

                        if (checkPermissionCache[userToCheck.OwnerContext_Domain])
                        {
                            // This writes the role onto the passed object itself, which is why the
                            // group section loads its own objects.
                            userToCheck.DomainInfoRole.Role = userRole;
                            return userToCheck;
                        }
                        else
                        {// Fake userInfoBase so not everything is shown
                            // Users whose native domain failed the check are replaced by an object
                            // built from their base data, with the role and the requested domain.
                            return CreateNewUserBaseInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(userToCheck, userRole, req.Domain.Value);
                        } 
                    };

                    // Get users
                    string transactionName = "GetDomainExternalUsers_" + Guid.NewGuid().ToString();
                    Store.Store.GetInstance().StartTransaction(transactionName);
                    // The finally block commits the transaction whether the body returns or
                    // throws.
                    try
                    {
                        var resp = new GetDomainExternalUsersResponse();

                        var externalUsers = await Store.Store.GetInstance().GetDomainExternalUsersAsync(req.Domain.Value, transactionName, auditMessageCtx);
                        // The tuple is passed through this helper before either of its
                        // dictionaries is read.
                        FixDictionatiesWithExternalDomainObjects(externalUsers);

                        #region Users from DomainRole

                        var externalUsersData_FromDomainRole = new Dictionary<Guid, UserInfoBase>();
                        // Item1 maps each user guid to the role held directly in the domain; each
                        // user costs one store read.
                        foreach (var kvp in externalUsers.Item1)
                        {
                            // The detail and permission flags use == true, so a null request
                            // option counts as false.
                            var userInfos = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, kvp.Key, null, null, null, null, true, true, req.IncludingUserInfoDetail == true, req.IncludingPermissionInfoForDomain == true, transactionName, auditMessageCtx);
                            externalUsersData_FromDomainRole.Add(kvp.Key, userInfos[0]);
                        }

                        resp.SetExtUsersFromDomainRole(
                            externalUsersData_FromDomainRole.Select(uib => checkPermissionHelperFunc(uib.Value, externalUsers.Item1[uib.Key])).ToArray()
                            );

                        #endregion

                        #region Users from DomainGroup

                        var externalUsersData_FromDomainGroup = new Dictionary<Guid, UserInfoBase>();
                        // Item2 maps each user guid to the role the user holds through a domain
                        // group.
                        foreach (var userGuid in externalUsers.Item2.Keys)
                        {
                            // A user who holds both a direct role and a group role is loaded again,
                            // so each list holds its own object.
                            if (externalUsersData_FromDomainRole.ContainsKey(userGuid))
                            {
                                var separateUserInfos = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, userGuid, null, null, null, null, true, true, req.IncludingUserInfoDetail == true, req.IncludingPermissionInfoForDomain == true, transactionName, auditMessageCtx);
                                externalUsersData_FromDomainGroup.Add(userGuid, separateUserInfos[0]); // separate object from the one read in case #1
                            } else
                            {
                                var userInfos = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, userGuid, null, null, null, null, true, true, req.IncludingUserInfoDetail == true, req.IncludingPermissionInfoForDomain == true, transactionName, auditMessageCtx);
                                externalUsersData_FromDomainGroup.Add(userGuid, userInfos[0]);
                            }                            
                        }

                        // The helper sets the group role on each user. These objects are separate
                        // from those in the first array, so its entries keep their roles.
                        resp.SetExtUsersFromDomainGroup(
                            externalUsersData_FromDomainGroup.Select(uib => checkPermissionHelperFunc(uib.Value, externalUsers.Item2[uib.Key])).ToArray()
                            );

                        #endregion

                        return resp;
                    }
                    finally
                    {
                        Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                },
                true, true, false, false, null);
        }
    }
}
