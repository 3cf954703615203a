/*
 * Answers a request for the users from other domains who hold a role or a group membership in a
 * given domain. The caller's read right is checked once against a probe user owned by that domain.
 * The store is then read inside one named transaction: first the external-user maps, then one full
 * user record per entry of each map. Every record passes through a shared helper that trims its
 * permission lists, checks the caller's rights per owning domain through a cache, and either sets
 * its role or swaps it for a base-data copy. The commit sits in a finally block, so it runs even
 * when a step throws.
 */
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl
    {

        public async Task<GetDomainExternalUsersResponse> GetDomainExternalUsersAsync(GetDomainExternalUsersRequest getDomainExternalUsersRequest,
    DebugDiagnostic debugDiagnostic)
        {
            // The same context serves both the domain-wide check and every per-user check below.
            var permissionCtx = PermissionContext.GetDomainExternalUsers;

            return await EngineExtensions.BaseResponseCreator<GetDomainExternalUsersRequest, GetDomainExternalUsersResponse>(getDomainExternalUsersRequest,
              this.Logger, permissionCtx, debugDiagnostic,
              async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) => {

                  // Null or empty Guid values are rejected here, which is what lets the later code
                  // read req.Domain.Value without a check.
                  EngineExtensions.CheckInputValue(req.Domain, "domain", x => { return !x.HasValue || x == Guid.Empty; });

                  var permissionType = PermissionTypes.READ;

                  auditMessageCtx.PermType = permissionType;

                  // Only the owner domain ties this probe to the request, so the permission check
                  // is decided for the requested domain.
                  UserInfoBase g = new UserInfoBase()
                  {
                      Guid = new Guid("C772E78E-F212-45EC-946C-7EEA716D70AE"),
                      OwnerContext_User = new Guid("C772E78E-F212-45EC-946C-7EEA716D70AE"),
                      OwnerContext_Domain = req.Domain.Value
                  };

                  if (!PermissionManager.IsPermitted(authUser, g, UserInfoBase.UserInfoBaseKeys.Guid, permissionType, permissionCtx))
                  {
                      throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for reading external users in domain");
                  }

                  // The cache is keyed by the user's owning domain, not by the user. The first
                  // user seen from a domain decides for all later users of that domain in both
                  // lists. For example, three users from one domain cause a single rights check.
                  var checkPermissionCache = new Dictionary<Guid, bool>();

                  // Both the role list and the group list use this helper, so the cache is shared
                  // across them.
                  Func<UserInfoBase, DomainInfoRole.DomainInfoRoleKeys_Role, UserInfoBase> checkPermissionHelperFunc = (userToCheck, userRole) =>
                  {
                      // A null or empty AppNames keeps entries for all apps. Otherwise both
                      // permission lists keep only the named apps.
                      if (req.AppNames != null && req.AppNames.Length > 0)
                      {
                          if (userToCheck.PermissionInfo_Effective != null)
                          {
                              userToCheck.PermissionInfo_Effective = userToCheck.PermissionInfo_Effective.Where(x => req.AppNames.Contains(x.AppName)).ToList();
                          }

                          if (userToCheck.PermissionInfo_Diff != null)
                          {
                              userToCheck.PermissionInfo_Diff = userToCheck.PermissionInfo_Diff.Where(x => req.AppNames.Contains(x.AppName)).ToList();
                          }
                      }
                      
                      // Unlike the app filter, this narrowing to the requested domain always runs,
                      // and it touches only the effective list, not the diff.
                      if (userToCheck.PermissionInfo_Effective != null)
                      {
                          userToCheck.PermissionInfo_Effective = userToCheck.PermissionInfo_Effective.Where(x => x.Domain == req.Domain.Value).ToList();
                      }

                      if (!checkPermissionCache.ContainsKey(userToCheck.OwnerContext_Domain))
                      {
                          try
                          {
                              // If anyDenied is true, the domain is cached as not permitted.
                              userToCheck.GetKVData_CheckPermissions(authUser, permissionType, out bool anyDenied, permissionCtx);

                              checkPermissionCache[userToCheck.OwnerContext_Domain] = !anyDenied;
                          }
                          catch (DomainException ex)
                          {
                              // An unauthorized error counts as a denial and is cached. Any other
                              // domain error propagates and leaves no cache entry.
                              if (ex.ExceptionType == DomainExceptionType.USR_UNAUTHORIZED_RIGHTS)
                              {
                                  checkPermissionCache[userToCheck.OwnerContext_Domain] = false;
                              }
                              else
                              {
                                  throw ex;
                              }
                          }
                      }

                      if (checkPermissionCache[userToCheck.OwnerContext_Domain])
                      {
                          // The role is written only on the granted path. On the denied path, the
                          // role goes into the copy instead.
                          userToCheck.DomainInfoRole.Role = userRole;

                          return userToCheck;
                      }
                      else
                      {
                          var modifiedUibWithBaseData = CreateNewUserBaseInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(userToCheck, userRole, req.Domain.Value);

                          return modifiedUibWithBaseData;
                      }
                  };

                  // The random suffix gives each call its own transaction name.
                  var transactionName = "GetDomainExternalUsers_" + Guid.NewGuid().ToString();

                  Store.Store.GetInstance().StartTransaction(transactionName, false);

                  try
                  {
                      var resp = new GetDomainExternalUsersResponse();

                      var ps = Store.Store.GetInstance();

                      var externalUsers = await ps.GetDomainExternalUsersAsync(req.Domain.Value, transactionName, auditMessageCtx);

                      FixDictionatiesWithExternalDomainObjects(externalUsers);

                      var externalUsersData_FromDomainRole = new Dictionary<Guid, UserInfoBase>();

                      // Item1 maps each external user's Guid to the role they hold. Only the first
                      // record returned by the lookup is kept.
                      foreach (var externalUserGuid in externalUsers.Item1.Keys)
                      {
                          externalUsersData_FromDomainRole.Add(externalUserGuid,
                              (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, externalUserGuid, null, null, null, null,
                              true, true,
                              req.IncludingUserInfoDetail == true, req.IncludingPermissionInfoForDomain == true,
                              transactionName, auditMessageCtx))[0]);
                      }

                      // ToArray runs the helper for each user here, before the finally block
                      // commits.
                      resp.SetExtUsersFromDomainRole(externalUsersData_FromDomainRole.Select(uib => checkPermissionHelperFunc(uib.Value, externalUsers.Item1[uib.Key])).ToArray());

                      var externalUsersData_FromDomainGroup = new Dictionary<Guid, UserInfoBase>();

                      foreach (var externalUserGuid in externalUsers.Item2.Keys)
                      {
                          // A user holding both a role and a group membership is loaded again, so
                          // each list holds its own object and keeps its own role.
                          externalUsersData_FromDomainGroup.Add(externalUserGuid,
                              (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, externalUserGuid, null, null, null, null,
                              true, true,
                              req.IncludingUserInfoDetail == true, req.IncludingPermissionInfoForDomain == true,
                              transactionName, auditMessageCtx))[0]);
                      }

                      // Group users get the role stored for them in Item2, through the same helper
                      // and the same cache.
                      resp.SetExtUsersFromDomainGroup(externalUsersData_FromDomainGroup.Select(uib => checkPermissionHelperFunc(uib.Value, externalUsers.Item2[uib.Key])).ToArray());

                      return resp;
                  }
                  finally
                  {
                      // The transaction is committed whether the body returned or threw.
                      Store.Store.GetInstance().CommitTransaction(transactionName);
                  }

              }, doStartEndOperationAuditMessageLazily: true);
        }

    }
}
