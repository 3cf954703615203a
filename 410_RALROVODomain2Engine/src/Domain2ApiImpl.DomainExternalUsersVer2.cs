/*
 * Returns the external users of one domain in two lists: users linked through a domain role and
 * users linked through a group. Each user is trimmed to what the caller may read. The shared
 * response wrapper supplies the authenticated user and the audit context, and input and
 * domain-level checks run before any store access. All store reads then share one named
 * transaction. Each user is loaded, filtered by app name and domain, checked for permissions once
 * per owning domain through a cache, and can be expanded with group data. A user found in both
 * maps is loaded once, and the same object goes into both lists.
 */
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;

namespace RALROVO.Domain2.Engine
{
    /// <summary>
    /// Domain2APi implementation
    /// </summary>
    public partial class Domain2ApiImpl : IDisposable
    {
        /// <summary>
        /// The work runs inside the lambda passed to the response wrapper, which provides the
        /// authenticated user, the first-login flag and the audit context used below.
        /// </summary>
        public async Task<GetDomainExternalUsersVer2Response> GetDomainExternalUsersVer2Async(
            GetDomainExternalUsersVer2Request getDomainExternalUsersRequest,
            Shared.DebugDiagnostic.DebugDiagnostic debugDiagnostic = null
            )
        {
            var permissionCtx = PermissionContext.GetDomainExternalUsersVer2;
            return await EngineExtensions.BaseResponseCreator(
                getDomainExternalUsersRequest,
                this.Logger,
                permissionCtx,
                debugDiagnostic,
                async (GetDomainExternalUsersVer2Request req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx) =>
                {
                    // The predicate is true for a missing or empty domain id, so every later use
                    // of req.Domain.Value relies on this check.
                    EngineExtensions.CheckInputValue(req.Domain, "domain", x => !x.HasValue || x == Guid.Empty);

                    // The predicate returns true only when group info or group GUIDs are requested
                    // and the result type is 1. With neither flag set it returns false, whatever
                    // the value.
                    EngineExtensions.CheckInputValue(
                        req.IncludingGroupsResultType,
                        "IncludingGroupsResultType - unsupported value",
                        x =>
                        {
                            if (
                                req.IncludingGroupInfo == true
                                ||
                                req.IncludingGroupGuidsOnly == true
                                )
                            {
                                return x == 1;
                            }

                            return false;
                        }
                        );

                    // Only read rights are checked, and the audit context records that permission
                    // type for this request.
                    PermissionTypes permissionType = PermissionTypes.READ;
                    auditMessageCtx.PermType = permissionType;
                    // A placeholder user with fixed ids is built and bound to the requested domain
                    // as its owner, so the permission manager can judge the caller's rights on
                    // that domain without loading a real record.
                    UserInfoFull _thisDomain = new UserInfoFull()
                    {
                        UserInfoBase = new UserInfoBase()
                        {
                            Guid = new Guid("C772E78E-F212-45EC-946C-7EEA716D70AE")
                        },
                        GroupInfo = new List<GroupInfo>()
                        {
                            new GroupInfo()
                            {
                                Guid = new Guid("FB0BDEEE-86E5-4FB9-889B-723AE05B439A")
                            }
                        }
                    };
                    _thisDomain.OwnerContext_Domain = req.Domain.Value;
                    _thisDomain.OwnerContext_User = new Guid("C772E78E-F212-45EC-946C-7EEA716D70AE");

                    // The caller needs read rights on both the externals-domain key and the base
                    // user data key. Failing either one stops the request before the transaction
                    // starts.
                    if (
                        !PermissionManager.IsPermitted(authUser, _thisDomain, UserInfoFull.UserInfoFullKeys.ExternalsDomain, permissionType, permissionCtx)
                        ||
                        !PermissionManager.IsPermitted(authUser, _thisDomain, UserInfoFull.UserInfoFullKeys.UserInfoBase, permissionType, permissionCtx)
                        )
                    {
                        throw new DomainException(DomainExceptionType.USR_NO_DATA_RIGHT, "User hasn't right for reading external users in domain");
                    }

                    // The cache is keyed by each loaded user's owning domain, so the restriction
                    // check runs once per domain. For example, ten external users from two domains
                    // cause two checks.
                    Dictionary<Guid, bool> checkPermissionCache = new Dictionary<Guid, bool>();
                    // Changes the user passed in: it narrows the permission lists, then returns
                    // either that user with its role set or a reduced substitute.
                    Func<UserInfoBase, DomainInfoRole.DomainInfoRoleKeys_Role, UserInfoBase> checkPermissionHelperFunc = (UserInfoBase userToCheck, DomainInfoRole.DomainInfoRoleKeys_Role userRole) =>
                    {
                        // The app-name filter applies only when names are given. A null or empty
                        // array keeps all apps.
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

                        // Effective permissions are narrowed to the requested domain for every
                        // user, before the permission check reads the user's data.
                        if (userToCheck.PermissionInfo_Effective != null)
                        {
                            userToCheck.PermissionInfo_Effective = userToCheck.PermissionInfo_Effective.Where(x => x.Domain == req.Domain.Value).ToList();
                        }

                        // The first user seen from a domain decides the cached outcome for every
                        // later user from the same domain.
                        if (!checkPermissionCache.ContainsKey(userToCheck.OwnerContext_Domain))
                        {
                            try
                            {
                                // The cache stores true only when the check reports nothing
                                // restricted, so partly restricted data also leads to the reduced
                                // substitute.
                                userToCheck.GetKVData_CheckPermissions(authUser, permissionType, out bool restricted, permissionCtx);
                                checkPermissionCache[userToCheck.OwnerContext_Domain] = !restricted;
                            }
                            catch (DomainException de)
                            {
                                // A no-data-right error is recorded as a denial for that domain.
                                // Any other error leaves the helper and aborts the request, and
                                // the transaction is still committed in the finally block.
                                if (de.ExceptionType == DomainExceptionType.USR_NO_DATA_RIGHT)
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
                            // The role from the store's map is written onto the user, so the
                            // result shows how the user is linked to the requested domain.
                            userToCheck.DomainInfoRole.Role = userRole;
                            return userToCheck;
                        }
                        else
                        {
                            // For denied domains, a separate object built from base data and the
                            // role, and tied to the requested domain, is returned instead of the
                            // loaded user.
                            return CreateNewUserBaseInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(userToCheck, userRole, req.Domain.Value);
                        }

                    };

                    // A fresh GUID makes the transaction name unique per call. Every store read
                    // below passes this name so that all reads share it.
                    string transactionName = $"GetDomainExternalUsersVer2_{Guid.NewGuid().ToString()}";
                    Store.Store.GetInstance().StartTransaction(transactionName);
                    try
                    {
                        // Timing entries are keyed by the diagnostic id and a label, and each
                        // Start is paired with a Stop for the same label.
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.GetDomainExternalUsersAsync");
                        var resp = new GetDomainExternalUsersVer2Response();

                        // Item1 maps users linked by domain role to their role; Item2 maps users
                        // linked by group to their role.
                        Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> externalUsers =
                            await Store.Store.GetInstance().GetDomainExternalUsersAsync(req.Domain.Value, transactionName, auditMessageCtx);
                        TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.GetDomainExternalUsersAsync");


                        // Runs on both maps before either loop reads their keys.
                        FixDictionatiesWithExternalDomainObjects(externalUsers);


                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.BasedOnRoleLoop");
                        var externalUsersData_FromDomainRole = new Dictionary<Guid, UserInfoFull>();

                        foreach (Guid userId in externalUsers.Item1.Keys)
                        {
                            // Each user is read on its own. The store returns an array, and only
                            // its first entry is used. The detail and permission flags count as
                            // false when the request leaves them null.
                            UserInfoBase userBaseInfo = checkPermissionHelperFunc(
                                (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, userId, null, null, null, null, false, true, req.IncludingUserInfoDetail ?? false, req.IncludingPermissionInfoForDomain ?? false, transactionName, auditMessageCtx) /* The store read in full (Domain2Names-joins.md) */)[0],
                                externalUsers.Item1[userId]
                                );
                            UserInfoFull userFull = null;
                            // Group data needs the full loader. Otherwise a thin wrapper copies
                            // the owner context from the checked user and holds it as its base
                            // info.
                            if (req.IncludingGroupInfo == true || req.IncludingGroupGuidsOnly == true)
                            {
                                userFull = await GetUserInfoFull(authUser, userBaseInfo, false, req.IncludingGroupInfo, req.IncludingGroupGuidsOnly, req.IncludingGroupsResultType, false, false, false, false, false, true, transactionName, auditMessageCtx, null, debugDiagnostic.DebugDiagnosticId);
                            }
                            else
                            {
                                userFull = new UserInfoFull();
                                userFull.OwnerContext_Domain = userBaseInfo.OwnerContext_Domain;
                                userFull.OwnerContext_User = userBaseInfo.OwnerContext_User;

                                userFull.UserInfoBase = userBaseInfo;
                            }

                            // Keys come from a dictionary, so each user id is added once and Add
                            // cannot meet a duplicate here.
                            externalUsersData_FromDomainRole.Add(userId, userFull);
                        }
                        TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.BasedOnRoleLoop");


                        // The role-based list is final at this point. The group loop below only
                        // reads this map.
                        resp.SetExtUsersFromDomainRole(externalUsersData_FromDomainRole.Values.ToArray());


                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.BasedOnGroupLoop");
                        var externalUsersData_FromDomainGroup = new Dictionary<Guid, UserInfoFull>();
                        foreach (Guid userId in externalUsers.Item2.Keys)
                        {
                            // Users also linked through a role reuse the object already loaded and
                            // checked, which skips a second store read and permission pass. Both
                            // lists then hold the same instance.
                            if (externalUsersData_FromDomainRole.ContainsKey(userId))
                            {
                                externalUsersData_FromDomainGroup.Add(userId, externalUsersData_FromDomainRole[userId]);
                            }
                            else
                            {
                                // Users linked only through a group go through the same load,
                                // filter and check path, using the role from the group map.
                                UserInfoBase userBaseInfo = checkPermissionHelperFunc(
                                    (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, userId, null, null, null, null, false, true, req.IncludingUserInfoDetail ?? false, req.IncludingPermissionInfoForDomain ?? false, transactionName, auditMessageCtx) /* The store read in full (Domain2Names-joins.md) */)[0],
                                    externalUsers.Item2[userId]
                                    );
                                UserInfoFull userFull = null;
                                if (req.IncludingGroupInfo == true || req.IncludingGroupGuidsOnly == true)
                                {
                                    userFull = await GetUserInfoFull(authUser, userBaseInfo, false, req.IncludingGroupInfo, req.IncludingGroupGuidsOnly, req.IncludingGroupsResultType, false, false, false, false, false, true, transactionName, auditMessageCtx, null, debugDiagnostic.DebugDiagnosticId);
                                }
                                else
                                {
                                    userFull = new UserInfoFull();
                                    userFull.OwnerContext_Domain = userBaseInfo.OwnerContext_Domain;
                                    userFull.OwnerContext_User = userBaseInfo.OwnerContext_User;

                                    userFull.UserInfoBase = userBaseInfo;
                                }

                                externalUsersData_FromDomainGroup.Add(userId, userFull);
                            }




                        }
                        TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.BasedOnGroupLoop");
                        // The group list may contain users that are also in the role list, because
                        // of the reuse above.
                        resp.SetExtUsersFromDomainGroup(externalUsersData_FromDomainGroup.Values.ToArray());


                        return resp;
                    }
                    finally
                    {
                        // Commit runs in finally, so the transaction is closed even when a read or
                        // a permission check throws.
                        Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                }
            );
        }
    }
}
