using System;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl
    {
        /// <summary>
        /// Removes each listed group's role in a foreign domain inside one transaction; if any
        /// group fails, every removal already done in this call is rolled back.
        /// </summary>
        public async Task<RemoveGroupFromDomainResponse> RemoveGroupFromDomainAsync(RemoveGroupFromDomainRequest RemoveGroupFromDomainRequest, DebugDiagnostic debugDiagnostic)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.RemoveGroupFromDomain;
            return await EngineExtensions.BaseResponseCreator(
                RemoveGroupFromDomainRequest,
                Logger,
                permissionCtx,
                debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //Validating and checking of input values :
                    EngineExtensions.CheckInputValue(req.Groups, "Group/GroupFullyQualifiedName", x => null == x || x.Length == 0 || x.Any(y => null == y ||
                    (!y.Group.HasValue && string.IsNullOrEmpty(y.GroupFullyQualifiedName))));
                    // The domain must be a real GUID because it is both the domain being left and
                    // the key for the parent lookup below.
                    EngineExtensions.CheckInputValue(req.Domain, "Domain", x => x == Guid.Empty);

                    //From here - this method - theoritically is used in transacitonal mode.--> All Data for this method is getting from Data Store, Not Cache.--> So Transaction should be used for this method--> which start here
                    string transactionName = "RemoveGroupFromDomain_" + Guid.NewGuid().ToString();
                    Store.Store.GetInstance().StartTransaction(transactionName);

                    try
                    {
                        // The permission type is derived from the owner domain of the target
                        // domain, not the target itself, because authority over a domain comes
                        // from its owner.
                        DomainInfoDetail parentDomain = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Domain, null, null, null, null, transactionName, auditMessageCtx, true))[0];
                        PermissionDataKeys.PermissionTypes permissionType = Shared.Permissions.Extension.PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, parentDomain.OwnerContext_Domain, null);
                        auditMessageCtx.PermType = permissionType;
                        //Business Logic begins here
                        foreach (GroupsDomainRoleForRequests groupDomainRole in req.Groups)
                        {
                            GroupInfo group = null;
                            // A GUID takes precedence; the fully qualified name is used only when
                            // no GUID is given, matching the input check that one of them must be
                            // present.
                            if (groupDomainRole.Group != null) //by guid
                            {
                                group = (await Store.Store.GetInstance().GetGroupInfoAsync(null, groupDomainRole.Group, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx))[0];
                            }
                            else if (groupDomainRole.Group == null && !string.IsNullOrEmpty(groupDomainRole.GroupFullyQualifiedName))//by GroupFullyQualifiedName
                            {
                                group = await this.GetGroupByFullyQualifiedName(groupDomainRole.GroupFullyQualifiedName, transactionName, auditMessageCtx);
                            }

                            if (group == null)
                                throw new DomainException(Shared.Exception.DomainExceptionType.NO_DATA_FOUND, "Group not found in request: " + (groupDomainRole.Group != null ? groupDomainRole.Group.ToString() : groupDomainRole.GroupFullyQualifiedName));

                            // A group cannot leave its own native domain here; only roles held in
                            // other domains are removable.
                            if (group.OwnerContext_Domain == req.Domain)//Hasn't domain role and remove is only for external Domain roles
                                throw new DomainException(Shared.Exception.DomainExceptionType.NO_DATA_FOUND, "Can not remove role from groups native domain");


                            DomainInfoRole domainRole = group.DomainInfoRole;
                            // The group's own role belongs to another domain, so the role for the
                            // requested domain must be found among its external subscriptions.
                            if (domainRole.OwnerContext_Domain != req.Domain)
                            {
                                //group is subscribed for another domains with some roles 
                                domainRole = (await Store.Store.GetInstance().GetGroupExternalDomainsAsync(group.Guid.Value, transactionName, auditMessageCtx))
                                   .FirstOrDefault(x => x.OwnerContext_Domain == req.Domain);

                                // The group has external roles, but none in the requested domain.
                                if (domainRole == null)//group subscribed but not for this domain
                                    throw new DomainException(Shared.Exception.DomainExceptionType.NO_DATA_FOUND, "Group hasn't role in this domain");
                            }

                            //Check if authUser has permission for removing group from domain in this

                            //Setting new GroupInfo with same domain to check its permission from where wants to remove group, and in this domain has domain role and can delete group.
                            if (!PermissionManager.IsPermitted(authUser, new GroupInfo() { OwnerContext_Domain = parentDomain.OwnerContext_Domain, DomainInfoRole = domainRole }, GroupInfo.GroupInfoKeys.Guid, permissionType, permissionCtx))
                                throw new DomainException(Shared.Exception.DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for changing role of group in this domain");

                            // Removal and the timestamp update run per group, so later groups see
                            // earlier changes within the same transaction.
                            await Store.Store.GetInstance().RemoveGroupFromDomainAsync(group, req.Domain, transactionName, auditMessageCtx);
                            // This update is not given the transaction name, so it may not be
                            // rolled back with the removal if a later group fails.
                            await UpdateGroupLastUpdateAsync(authUser.Guid.Value, group.Guid.Value);
                            group = null;

                        }
                        //Business Logic ends here
                        Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                    catch (Exception)
                    {
                        Store.Store.GetInstance().RollbackTransaction(transactionName);
                        throw;
                    }

                    return new RemoveGroupFromDomainResponse() { };
                });
        }
    }
}
