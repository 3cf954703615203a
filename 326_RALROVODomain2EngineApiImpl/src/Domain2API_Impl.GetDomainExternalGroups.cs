/*
 * Lists the external groups linked to a domain in two sets: groups reached through a domain role
 * and groups reached through a domain group. The caller must first be allowed to read the domain.
 * Inside one named store transaction, the group ids with their roles are read, and then each
 * group's full record is loaded. Each record goes through a local helper that trims its effective
 * permissions to the requested domain and decides, once per owning domain, whether the record is
 * returned as is or rebuilt by a separate method. The transaction is committed in a finally block.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Const;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.Permissions.Handlers;
using RALROVO.StatServer.Shared.StatData;

#endregion

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl
    {
        public async Task<GetDomainExternalGroupsResponse> GetDomainExternalGroupsAsync(GetDomainExternalGroupsRequest GetDomainExternalGroupsRequest)
        {
            PermissionContext permissionCtx = PermissionContext.GetDomainExternalGroups;

            return await this.BaseResponseCreator(GetDomainExternalGroupsRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // The predicate marks a missing or Guid.Empty domain id as invalid input, so no
                // store work starts without a usable domain.
                req.Domain.CheckInputValue("domain", x => x == null || x == Guid.Empty);
                // Read is the only permission type this call checks, and it is recorded in the
                // audit context before any check runs.
                PermissionTypes permissionType = PermissionTypes.Read; 
                auditMessageCtx.PermType = permissionType;

                // Probe record whose only purpose is to carry the requested domain in
                // OwnerContext_Domain, the key passed to IsPermitted on the next line.
                var checkUserPermissionsVal = new UserInfoFull
                {
                    OwnerContext_User = new Guid("C772E78E-F212-45EC-946C-7EEA716D70AE"),
                    OwnerContext_Domain = req.Domain.Value
                }; 
                if (!PermissionManager.IsPermitted(authUser, checkUserPermissionsVal, UserInfoFull.UserInfoFullKeys.OwnerContext_Domain, permissionType, permissionCtx)) 
                    throw new DomainException(DomainExceptionType.PermissionDenied, "User hasn't right for reading external groups in domain");

                // Keyed by the group's owning domain, so permission is checked once per owning
                // domain and not once per group; for example, four groups owned by two domains
                // lead to two checks.
                Dictionary<Guid, bool> checkPermissionCache = new Dictionary<Guid, bool>();
                // Called for every group in both result sets, with the role taken from the store's
                // id-to-role map for that set.
                Func<GroupInfo, DomainInfoRole.DomainInfoRoleKeys_Role, GroupInfo> checkPermissionHelperFunc = (groupToCheck, userRole) => 
                {
                    // Keeps only the effective permission entries for the requested domain, for
                    // every group. This mutates the group instance that is passed in.
                    if (groupToCheck.PermissionInfo_Effective != null) groupToCheck.PermissionInfo_Effective = groupToCheck.PermissionInfo_Effective.Where(x => x.Domain == req.Domain.Value).ToList();
                    if (!checkPermissionCache.ContainsKey(groupToCheck.OwnerContext_Domain))
                    {
                        try
                        {
                            // May throw a DomainException; that case is handled in the catch
                            // below.
                            groupToCheck.GetKVData_CheckPermissions(authUser, permissionType, out bool permission, permissionCtx);
                            checkPermissionCache[groupToCheck.OwnerContext_Domain] = !permission;
                        }
                        catch (DomainException ex)
                        {
                            // A PermissionDenied exception is cached as false, so this group and
                            // later groups from the same owning domain take the rebuild branch;
                            // any other DomainException is rethrown.
                            if (ex.ExceptionType == DomainExceptionType.PermissionDenied) checkPermissionCache[groupToCheck.OwnerContext_Domain] = false;
                            else throw ex;
                        }
                    }
                    // On true the group keeps its loaded data and its role is set on the passed
                    // instance; on false a record is built from the group, the role and the
                    // requested domain.
                    if (checkPermissionCache[groupToCheck.OwnerContext_Domain]) {
                        groupToCheck.DomainInfoRole.Role = userRole;
                        return groupToCheck; 
                    } else return CreateNewGroupInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(groupToCheck, userRole, (Guid)req.Domain);
                };

                // The random Guid suffix gives each call its own transaction name, so concurrent
                // requests do not share one.
                String transactionName = "GetDomainExternalGroups_" + Guid.NewGuid().ToString();
                Store.Store.GetInstance().StartTransaction(transactionName, false);
                try
                {
                    var resp = new GetDomainExternalGroupsResponse();
                    // Item1 maps group id to role for the domain-role set, and Item2 does the same
                    // for the domain-group set.
                    var externalGroups = await Store.Store.GetInstance().GetDomainExternalGroupsAsync(req.Domain.Value, transactionName, auditMessageCtx);
                    FixDictionatiesWithExternalDomainObjects(externalGroups);

                    Dictionary<Guid, GroupInfo> externalGroupsData_FromDomainRole = new Dictionary<Guid, GroupInfo>();
                    // Only element [0] of each lookup is used. The comparison with true means
                    // permission data is requested only when IncludingPermissionInfoForDomain is
                    // explicitly true.
                    foreach (Guid groupGuid in externalGroups.Item1.Keys)
                        externalGroupsData_FromDomainRole.Add(
                            groupGuid, 
                            (
                                await Store.Store.GetInstance().GetGroupInfoAsync(null, groupGuid, 
                                    null, null, 
                                    null, null, 
                                    req.IncludingPermissionInfoForDomain == true, 
                                    true, 
                                    false, 
                                    false, 
                                    transactionName, auditMessageCtx
                                ) 
                            )[0]
                        );
                    resp.SetExtGroupsFromDomainRole(externalGroupsData_FromDomainRole.Select(gi => checkPermissionHelperFunc(gi.Value, externalGroups.Item1[gi.Key])).ToArray());

                    Dictionary<Guid, GroupInfo> externalGroupsData_FromDomainGroup = new Dictionary<Guid, GroupInfo>();
                    // A group that is in both sets reuses the instance already loaded for the role
                    // set instead of a second store read, so the helper receives and changes that
                    // same object twice.
                    foreach (Guid groupGuid in externalGroups.Item2.Keys)
                    {
                        if (externalGroupsData_FromDomainRole.ContainsKey(groupGuid))
                            externalGroupsData_FromDomainGroup.Add(groupGuid, externalGroupsData_FromDomainRole[groupGuid]);
                        else externalGroupsData_FromDomainGroup.Add(
                            groupGuid, 
                            (
                                await Store.Store.GetInstance().GetGroupInfoAsync(null, groupGuid,
                                    null, null,
                                    null, null,
                                    req.IncludingPermissionInfoForDomain == true,
                                    true,
                                    false,
                                    false,
                                    transactionName, auditMessageCtx
                                )
                            )[0]
                        );
                    }
                    resp.SetExtGroupsFromDomainGroup(externalGroupsData_FromDomainGroup.Select(uib => checkPermissionHelperFunc(uib.Value, externalGroups.Item2[uib.Key])).ToArray());

                    return resp;
                }
                finally
                {
                    // Runs after the response is built and also when an exception is thrown, so
                    // the named transaction is closed in both cases.
                    Store.Store.GetInstance().CommitTransaction(transactionName);
                }
            });
       }
    }
}
