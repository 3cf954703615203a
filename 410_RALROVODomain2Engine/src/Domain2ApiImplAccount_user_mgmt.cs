using System;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        /// <summary>
        /// Change user's domain role.
        /// </summary>
        /// <param name="req">Request object identify <see cref="UserInfoBase"/>, <see cref="DomainInfoDetail"/> and <see cref="DomainInfoRole"/> to have added.</param>
        /// <param name="authUser">
        ///     Auth/Current user. If not null, then permission checking would be carried. <br/>
        ///     If auth user takes no rights, then throw no right exception. <br/> 
        /// </param>
        public async Task<ChangeUserDomainRoleResponse> ChangeUserDomainRoleAsync(ChangeUserDomainRoleRequest req,
            UserInfoBase authUser, bool authUserChangeAfter1stLogin,
            AuditMessageCtx auditMessageCtx)
        {
            var ret = new ChangeUserDomainRoleResponse();

            #region check inputs

            // Domain and Role are not validated here; an unknown role name makes Enum.Parse throw
            // inside the try, which rolls the transaction back.
            EngineExtensions.CheckInputValue(req.Users, "User/UserFullyQualifiedName", x => x == null || x.Length == 0 || x.Any(y => y == null || (!y.User.HasValue && string.IsNullOrEmpty(y.UserFullyQualifiedName))));

            #endregion

            var permissionCtx = PermissionDataKeys.PermissionContext.ChangeUserDomainRole; // The operation this method implements
            var tranId = "ChangeUserDomainRole_" + Guid.NewGuid().ToString();
            var store = Store.Store.GetInstance();
            store.StartTransaction(tranId, false);
            try
            {
                var domainInfo = (await store.GetDomainInfoDetailAsync(req.Domain,
                    transactionName: tranId,
                    auditMessageCtx: auditMessageCtx))[0];
                var permType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx,
                    ctxDomainGuid: domainInfo.OwnerContext_Domain);

                auditMessageCtx.PermType = permType;

                // Users are processed in request order, and the first failure aborts the rest.
                foreach (var item in req.Users)
                {
                    var role = (DomainInfoRole.DomainInfoRoleKeys_Role)(Enum.Parse(typeof(DomainInfoRole.DomainInfoRoleKeys_Role), item.Role.ToString()));
                    UserInfoBase oneUser = null;
                    // A User id takes precedence over the fully qualified name when both are
                    // given.
                    if (item.User != null)
                    {
                        oneUser = (await store.GetUserInfoBaseAsync(
                            null,
                            item.User,
                            null, null, null, null, true, true, true, true,
                            tranId,
                            auditMessageCtx
                            ))[0];
                    }
                    else if (item.User == null && !string.IsNullOrEmpty(item.UserFullyQualifiedName))
                    {
                        oneUser = await this.GetUserByFullyQualifiedName(item.UserFullyQualifiedName,
                        tranId,
                        auditMessageCtx);
                    }
                    if (oneUser == null)
                    {
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, $"User not found in request: {(item.User != null ? item.User.ToString() : (item.UserFullyQualifiedName))}");
                    }

                    // role2.Role starts as the raw requested role; the block below may replace or
                    // extend it.
                    DomainInfoRole role2 = new DomainInfoRole()
                    {
                        OwnerContext_Domain = domainInfo.OwnerContext_Domain,
                        Guid = domainInfo.OwnerContext_Domain,
                        Role = role,
                        DomainInfo = domainInfo,
                    };

                    //  Special case!
                    //  should consider change the ownership of domain, so here, we take as follows" :
                    //      / <- UserA
                    //      /d1 <- UserA
                    //      /d1/d2  <- UserB
                    //          user<->/ ( demoted User's role in /, however it is a domain admin in it's direct parent. )
                    //          user<->/d1 ( be demoted as observer from super admin with no right from super domain's point of view. it's a cheat to prevent that domain demoted user can reactive his orignal account by US )
                    //          user <-> /d1/d2 ( it could be limited with some roles/rights)
                    //  as above example, we reach the conclusion that, for any new user who join in to a domain, his previous ownership of domains would be 
                    //  override by new joined domain. so excepted this highest domain(in which, the user is recovered), all other domains are demoted that
                    //  user's role as observer without any right operate that domain. 
                    //  
                    //  special case:
                    //  What will happen if a user was demoted from a domain, then he was kept outer of system. In this case, all roles he had should be cleared.
                    //  And when a lower owned domain's member was deleted, all other sub-domains owned by that user as super domain's ownership should be reset as self-owned.
                    if (role.HasFlag(DomainInfoRole.DomainInfoRoleKeys_Role.Observer))
                    {
                        // ignore role for a moment.
                        role2.Role = null;
                    }                   
                    else
                    {
                        // Observer wins over every other flag and clears the role. Otherwise only
                        // the highest of Owner, Admin and Member is kept, and Installer is carried
                        // over. For example, Admin|Member|Installer becomes Admin|Installer. If
                        // none of the three is set, the raw role is kept, with Installer added
                        // again when present.
                        if (role.HasFlag(DomainInfoRole.DomainInfoRoleKeys_Role.Owner))
                        {
                            role2.Role = DomainInfoRole.DomainInfoRoleKeys_Role.Owner;
                        }
                        else if (role.HasFlag(DomainInfoRole.DomainInfoRoleKeys_Role.Admin))
                        {
                            role2.Role = DomainInfoRole.DomainInfoRoleKeys_Role.Admin;
                        }
                        else if (role.HasFlag(DomainInfoRole.DomainInfoRoleKeys_Role.Member))
                        {
                            role2.Role = DomainInfoRole.DomainInfoRoleKeys_Role.Member;
                        }

                        if (role.HasFlag(DomainInfoRole.DomainInfoRoleKeys_Role.Installer))
                        {
                            role2.Role |= DomainInfoRole.DomainInfoRoleKeys_Role.Installer;
                        }
                    }

                    // Rights are checked on the normalised role2, which is the value stored next,
                    // not on the raw request.
                    if (!PermissionManager.IsPermitted(authUser,
                        new UserInfoBase()
                        {
                            OwnerContext_User = oneUser.OwnerContext_User,
                            OwnerContext_Domain = domainInfo.OwnerContext_Domain,
                            UserInfoBaseData = oneUser.UserInfoBaseData,
                            DomainInfoRole = role2
                        },
                        UserInfoBase.UserInfoBaseKeys.DomainInfoRole,
                        permType, permissionCtx))
                    {
                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for changing role of user in this domain");
                    }
                    await store.ChangeUserDomainRoleAsync(oneUser, role2,
                        tranId,
                        auditMessageCtx);

                    // This is exact equality, not HasFlag, so Guest combined with any other flag
                    // does not reset ownership.
                    if (oneUser.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.Guest)
                    {
                        // guest -> other role, default role of installer is installer, so there is possibly no "Installer" value in oneUser.DomainInfoRole.Role
                        // meanwhile guest is beside observer.
                        await store.ResetUserOwnershipAsync(
                            oneUser.Guid.Value,
                            tranId, auditMessageCtx);
                    }
                    await this.UpdateUserLastUpdateAsync(authUser.Guid.Value, oneUser.Guid.Value);
                }

                store.CommitTransaction(tranId);
            }
            catch
            {
                // Any failure, including a permission refusal for a later user, undoes the role
                // changes and ownership resets already made for earlier users.
                store.RollbackTransaction(tranId);
                throw;
            }

            return ret;
        }
    }
}
