/*
 * Serves read-only API calls about domains: the external groups linked to a domain, the default
 * domain name and the system limits. Each public method hands its request to
 * EngineExtensions.BaseResponseCreator together with a PermissionContext, and the lambda it passes
 * receives the authenticated user and an audit context. For external groups, the caller's READ
 * right on the requested domain is checked first. Then, inside one named store transaction, the
 * group ids and their roles are loaded, each group's details are fetched, and every group goes
 * through a helper that filters its permissions and either returns it with its role or replaces it
 * with a reduced copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Engine.Extensions;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        #region External Domains

        /// <summary>
        /// Returns two arrays of external groups for req.Domain: those linked through a domain role
        /// and those linked through a domain group, each carrying the role from the matching store
        /// dictionary.
        /// </summary>
        public async Task<GetDomainExternalGroupsResponse> GetDomainExternalGroupsAsync(GetDomainExternalGroupsRequest GetDomainExternalGroupsRequest, DebugDiagnostic debugDiagnostic)
        {
            PermissionContext permissionCtx = PermissionContext.GetDomainExternalGroups;

            return await EngineExtensions.BaseResponseCreator(GetDomainExternalGroupsRequest, this.Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // The predicate marks a missing domain and Guid.Empty as invalid; every later
                // req.Domain.Value depends on this check having stopped such input.
                EngineExtensions.CheckInputValue(req.Domain, "domain", x => x == null || x == Guid.Empty);

                // Stored in the audit context and reused both for the domain-level check and for
                // the per-group checks inside the helper.
                PermissionTypes permissionType = PermissionTypes.READ;

                auditMessageCtx.PermType = permissionType;

                // permission
                UserInfoFull wannaCheckUserPermissions = new UserInfoFull()
                {
                    OwnerContext_User = new Guid("C772E78E-F212-45EC-946C-7EEA716D70AE"),
                    OwnerContext_Domain = req.Domain.Value,
                };

                if (!PermissionManager.IsPermitted(
                   authUser,
                   wannaCheckUserPermissions,
                   UserInfoFull.UserInfoFullKeys.UserInfoBase,
                   permissionType,
                   permissionCtx))
                {
                    throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for reading external groups in domain");
                }

                // Data
                Dictionary<Guid, bool> checkPermissionCache = new Dictionary<Guid, bool>();
                // Rewrites one group for the response. When AppNames is given, both permission
                // lists are cut to those apps. The effective list is always cut to the requested
                // domain, while the diff list is not. The group's owning domain then decides,
                // through the cache, whether the group itself comes back or a replacement built
                // from it does.
                Func<GroupInfo, DomainInfoRole.DomainInfoRoleKeys_Role, GroupInfo> checkPermissionHelperFunc = (groupToCheck, userRole) =>
                {
                    // A null or empty AppNames array keeps the permissions of every app.
                    if (req.AppNames != null && req.AppNames.Length > 0)
                    {
                        if (groupToCheck.PermissionInfo_Effective != null)
                        {
                            groupToCheck.PermissionInfo_Effective = groupToCheck.PermissionInfo_Effective.Where(x => req.AppNames.Contains(x.AppName)).ToList();
                        }
                        if (groupToCheck.PermissionInfo_Diff != null)
                        {
                            groupToCheck.PermissionInfo_Diff = groupToCheck.PermissionInfo_Diff.Where(x => req.AppNames.Contains(x.AppName)).ToList();
                        }
                    }

                    // Filter EffectivePermission Only For Given Domain
                    if (groupToCheck.PermissionInfo_Effective != null)
                    {
                        groupToCheck.PermissionInfo_Effective = groupToCheck.PermissionInfo_Effective.Where(x => x.Domain == req.Domain.Value).ToList();
                    }

                    // The cache is keyed by the group's owning domain, so the first group seen
                    // from each domain decides the outcome for every later group from that domain.
                    if (!checkPermissionCache.ContainsKey(groupToCheck.OwnerContext_Domain))
                    {
                        try
                        {
                            bool isPermitted;

                            // Only the isPermitted output is used here; the returned key/value
                            // data is discarded.
                            groupToCheck.GetKVData_CheckPermissions(authUser, permissionType, out isPermitted, permissionCtx, null);

                            checkPermissionCache[groupToCheck.OwnerContext_Domain] = !isPermitted;
                        }
                        catch (DomainException ex)
                        {
                            // Missing rights on a group's domain are not an error for this call:
                            // that domain is cached as false, so its groups come back through the
                            // replacement path below. Any other DomainException ends the whole
                            // request.
                            if (ex.ExceptionType == DomainExceptionType.USR_UNAUTHORIZED_RIGHTS)
                            {
                                checkPermissionCache[groupToCheck.OwnerContext_Domain] = false;
                            }
                            else
                            {
                                throw ex;
                            }
                        }
                    }

                    if (checkPermissionCache[groupToCheck.OwnerContext_Domain])
                    {
                        // The helper sets the role on the GroupInfo it was given and returns that
                        // same object, rather than building a copy.
                        groupToCheck.DomainInfoRole.Role = userRole;
                        return groupToCheck;
                    }

                    // The replacement is built from the group, the caller-supplied role and the
                    // requested domain id.
                    return CreateNewGroupInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(groupToCheck, userRole, req.Domain.Value);
                };

                // A fresh Guid gives each call its own transaction name, so concurrent requests do
                // not share one transaction.
                string transactionName = "GetDomainExternalGroups_" + Guid.NewGuid().ToString();
                Store.Store.GetInstance().StartTransaction(transactionName);
                try
                {
                    GetDomainExternalGroupsResponse resp = new GetDomainExternalGroupsResponse();

                    // Item1 maps group ids reached through a domain role to that role, and Item2
                    // maps group ids reached through a domain group to a role. The helper is later
                    // called with the value from the same dictionary that supplied the id.
                    Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> externalGroups = await Store.Store
                                                                                                                                                                    .GetInstance()
                                                                                                                                                                    .GetDomainExternalGroupsAsync(
                                                                                                                                                                                                  domainGuid: req.Domain.Value,
                                                                                                                                                                                                  transactionName: transactionName,
                                                                                                                                                                                                  auditMessageCtx: auditMessageCtx);

                    // Runs on the tuple before any of its keys are read. Its return value, if it
                    // has one, is not used.
                    this.FixDictionatiesWithExternalDomainObjects(externalGroups);

                    // External Groups data - External Groups from domain role
                    Dictionary<Guid, GroupInfo> externalGroupsData_FromDomainRole = new Dictionary<Guid, GroupInfo>();
                    // Each id costs its own store call within the shared transaction. Indexing [0]
                    // assumes that a lookup by group guid returns at least one entry.
                    foreach (Guid extGroup in externalGroups.Item1.Keys)
                    {
                        externalGroupsData_FromDomainRole.Add(extGroup,
                                                              (await Store.Store
                                                                           .GetInstance()
                                                                           .GetGroupInfoAsync(domainGuid: null,
                                                                                              groupGuid: extGroup,
                                                                                              filter: null,
                                                                                              orderBy: null,
                                                                                              pageFrom: null,
                                                                                              pageTo: null,
                                                                                              includingPermissions: req.IncludingPermissionInfoForDomain == true ? true : false,
                                                                                              includingDomainInfoDetail: true,
                                                                                              includingParentTree: false,
                                                                                              includingChildTree: false,
                                                                                              transactionName: transactionName,
                                                                                              auditMessageCtx: auditMessageCtx))
                                                                           [0]
                                                             );
                    }

                    // ToArray forces the lazy Select at this point. That makes the helper run
                    // while the transaction is still open and before the second dictionary reuses
                    // these objects.
                    resp.SetExtGroupsFromDomainRole(externalGroupsData_FromDomainRole.Select(gi => checkPermissionHelperFunc(gi.Value, externalGroups.Item1[gi.Key])).ToArray());

                    // External Groups data - External Groups from domain group
                    Dictionary<Guid, GroupInfo> externalGroupsData_FromDomainGroup = new Dictionary<Guid, GroupInfo>();
                    foreach (Guid extGroup in externalGroups.Item2.Keys)
                    {
                        // A group found in both dictionaries reuses the instance already loaded,
                        // which saves a store call. That object has already been through the
                        // helper once and goes through it again below.
                        if (externalGroupsData_FromDomainRole.ContainsKey(extGroup))
                        {
                            externalGroupsData_FromDomainGroup.Add(extGroup,
                                                                   externalGroupsData_FromDomainRole[extGroup]);
                        }
                        else
                        {
                            externalGroupsData_FromDomainGroup.Add(extGroup,
                                                              (await Store.Store
                                                                           .GetInstance()
                                                                           .GetGroupInfoAsync(domainGuid: null,
                                                                                              groupGuid: extGroup,
                                                                                              filter: null,
                                                                                              orderBy: null,
                                                                                              pageFrom: null,
                                                                                              pageTo: null,
                                                                                              includingPermissions: req.IncludingPermissionInfoForDomain == true ? true : false,
                                                                                              includingDomainInfoDetail: true,
                                                                                              includingParentTree: false,
                                                                                              includingChildTree: false,
                                                                                              transactionName: transactionName,
                                                                                              auditMessageCtx: auditMessageCtx))
                                                                           [0]
                                                             );
                        }
                    }

                    // The role passed here comes from Item2, and the filtering steps give the same
                    // result when applied a second time.
                    resp.SetExtGroupsFromDomainGroup(externalGroupsData_FromDomainGroup.Select(gi => checkPermissionHelperFunc(gi.Value, externalGroups.Item2[gi.Key])).ToArray());

                    return resp;
                }
                finally
                {
                    // The commit sits in finally, so the transaction is closed whether the lookups
                    // succeed or throw.
                    Store.Store.GetInstance().CommitTransaction(transactionName);
                }
            });
        }
        #endregion

        /// <summary>
        /// Needs no input beyond what BaseResponseCreator checks for this permission context. The
        /// name is resolved by AuthProvider with a null first argument.
        /// </summary>
        public async Task<GetDefaultDomainNameResponse> GetDefaultDomainNameAsync(GetDefaultDomainNameRequest getDefaultDomainNameRequest, DebugDiagnostic debugDiagnostic)
        {
            PermissionContext permissionCtx = PermissionContext.GetDefaultDomainName;

            return await EngineExtensions.BaseResponseCreator(getDefaultDomainNameRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                return new GetDefaultDomainNameResponse
                {
                    DefaultDomainName = await AuthProvider.GetInstance().GetDefaultDomainNameAsync(null, auditMessageCtx),
                };
            });
        }

        /// <summary>
        /// The limits come from Domain2ApiImplStatic, and no store or auth provider call is made
        /// here.
        /// </summary>
        public async Task<GetSystemLimitsResponse> GetSystemLimitsAsync(GetSystemLimitsRequest getSystemLimitsRequest, DebugDiagnostic debugDiagnostic)
        {
            PermissionContext permissionCtx = PermissionContext.GetSystemLimits;

            return await EngineExtensions.BaseResponseCreator(getSystemLimitsRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                return Domain2ApiImplStatic.GetSystemLimits();
            });
        }
    }
}
