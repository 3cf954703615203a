/*
 * Assigns a role within one domain to one or more users through two service endpoints whose bodies
 * follow the same steps. Each call validates the request, opens a store transaction under its own
 * id, loads the domain and works out the caller's permission type once. It then loops over the
 * users: it finds each one by Guid or by fully qualified name, checks permission against a copy of
 * that user that carries the new role, stores the role and updates the user's last-update field.
 * Any exception rolls back the store calls made under the transaction id and is rethrown. The
 * service runs as a single instance with concurrent calls, so all per-call state lives in locals.
 */
using RALROVO.Core.Common.Json.Newtonsoft.RALROVO;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Configuration;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.Structures;
using RALROVO.Domain2.Store;
using RALROVO.StatServer.Shared;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IdentityModel.Selectors;
using RALROVO.Domain2.Engine.Extensions;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    [ServiceBehavior(
      Namespace = "http://dev.vendor.example/DS_API_REST",
      ConcurrencyMode = ConcurrencyMode.Multiple,
      InstanceContextMode = InstanceContextMode.Single,
      UseSynchronizationContext = false,
      IncludeExceptionDetailInFaults = true
      ) // Web Service
    ]
    public partial class Domain2API_Impl : I_DS_API
    {
        #region Domain
        #region Role
    
       
        /// <summary>
        /// Adds every user listed in the request to the domain with that user's requested role, all
        /// inside one store transaction.
        /// </summary>
        public async Task<AddUserToDomainResponse> AddUserToDomain(AddUserToDomainRequest req, UserInfoBase authUser, AuditMessageCtx auditMessageCtx)
        {
            // Rejects a null or empty user list, any null entry, and any entry that has neither a
            // User Guid nor a fully qualified name.
            req.Users.CheckInputValue<UsersDomainRoleForRequests[]>("User/UserFullyQualifiedName", x => x == null || x.Length == 0 || x.Any(y => y == null || (!y.User.HasValue && String.IsNullOrEmpty(y.UserFullyQualifiedName))));
            req.Domain.CheckInputValue<Guid>("Domain", x => x == Guid.Empty);
          
            // roleForCheckInput is only the out target of TryParseEnum; the check rejects the
            // request if any entry's Role text does not parse as a DomainInfoRoleKeys_Role name.
            DomainInfoRole.DomainInfoRoleKeys_Role roleForCheckInput = default;
            req.Users.CheckInputValue<UsersDomainRoleForRequests[]>("Role", x => x == null || x.Length == 0 || x.Any(y => !DataModelHelpers.TryParseEnum(y.Role.ToString(), out roleForCheckInput)));

            // The id gets a fresh Guid because the single shared service instance may run several
            // calls at once, and each call needs its own transaction.
            var trans_id = "AddUserToDomain_" + Guid.NewGuid();
            Store.Store.GetInstance().StartTransaction(trans_id);
            try
            {
                // get domain
                var domain = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Domain, trans_Id: trans_id, auditMessageCtx: auditMessageCtx))[0];

                //set permission type
                var permType = authUser.DeterminePermissionType(permissionCtx, null, domain.OwnerContext_Domain, 0);
                // The permission type goes into the audit context before the loop, so it is
                // already recorded if a later step throws.
                auditMessageCtx.PermType = permType;

                foreach (var domUser in req.Users)
                {
                    //role to be set
                    var roleType = (DomainInfoRole.DomainInfoRoleKeys_Role)Enum.Parse(typeof(DomainInfoRole.DomainInfoRoleKeys_Role), domUser.Role.ToString());

                    //get user where to be set
                    UserInfoBase userToSet = null;
                    // When an entry carries both a Guid and a name, the Guid wins and the name is
                    // ignored.
                    if (domUser.User != null)
                    {
                        // Looks the user up by Guid within the transaction and takes the first
                        // result.
                        userToSet = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, domUser.User, null, null, null, null, false, true, false, false, trans_id: trans_id, auditMessageCtx: auditMessageCtx))[0];
                    }
                    else if (domUser.User == null && string.IsNullOrEmpty(domUser.UserFullyQualifiedName) == false)
                    {
                        userToSet = await GetUserByFullyQualifiedName(domUser.UserFullyQualifiedName, trans_id: trans_id, auditMessageCtx: auditMessageCtx);
                    }

                    //return if no supervisor user was found
                    if (userToSet == null)
                    {
                        // The message shows the Guid if there is one and otherwise the fully
                        // qualified name; throwing here rolls back users already added in this
                        // call.
                        throw new DomainException(DomainExceptionType.UserNotFound, $"User not found in request: {domUser.User ?? (object)domUser.UserFullyQualifiedName}");
                    }

                    // The role record's Guid is set to the domain's OwnerContext_Domain, the same
                    // value as its owner context.
                    var roleInfo = new DomainInfoRole() { OwnerContext_Domain = domain.OwnerContext_Domain, Guid = domain.OwnerContext_Domain, Role = roleType, DomainInfo = domain };

                    #region check permission
                    // Describes the target user as they would be after the change, with the new
                    // DomainInfoRole, so the permission check below judges the resulting state.
                    var authUserInfo = new UserInfoBase()
                    {
                        OwnerContext_User = userToSet.OwnerContext_User,
                        OwnerContext_Domain = domain.OwnerContext_Domain,
                       UserInfoBaseData = userToSet.UserInfoBaseData,

                        DomainInfoRole = roleInfo
                    };


                    // The permission is checked for the DomainInfoRole key, against the permission
                    // type found once for the whole domain.
                    if (!PermissionManager.IsPermitted(authUser, authUserInfo, UserInfoBase.UserInfoBaseKeys.DomainInfoRole, permType, permissionCtx))
                    {
                        // permition denied
                        throw new DomainException(DomainExceptionType.InadequateUserPermissionType, "User hasn't right for changing role of user in this domain");
                    }
                    #endregion

                    //set user to domainRole to db
                    await Store.Store.GetInstance().AddUserToDomainAsync(userToSet, roleInfo, trans_id: trans_id, auditMessageCtx: auditMessageCtx);
                    
                    //call engineadapter which updates user's last update field
                    await UpdateUserLastUpdateAsync(authUser.Guid.Value, userToSet.Guid.Value);
                }

                // Commits only after every user in the list has been processed, so one failure
                // part way through leaves none of this call's store writes.
                Store.Store.GetInstance().CommitTransaction(trans_id);
            }
            catch
            {
                // The rollback covers every store call that was given trans_id, and the bare throw
                // keeps the original exception and stack trace.
                Store.Store.GetInstance().RollbackTransaction(trans_id);
                throw;
            }
            // The response carries no data; finishing without an exception is the success signal.
            var response = new AddUserToDomainResponse();
            return response;
        }
        /// <summary>
        /// Changes the user's role in the domain (endpoint called by user)
        /// </summary>
        /// <location> RALROVO.Domain2.Engine, Domain2API_Impl, ChangeUserDomainRole </location>
        [ExceptionHandlerAspect]
        [AuthenticationNeededAspect]
        [ParameterAuthorizationAspect]
        [DomainAuthorizationAspect(AccessTypeKey = "ChangeUserDomainRole", ObjectPermissionTypeKey = "DomainRole.Domain.Guid")]
        [LogAPICallAspect(LogKeyword = "API_CHANGE_USER_DOMAIN_ROLE", TargetKeyIdx = "DomainRole.Domain.Guid;User.Guid")
        ]

        public async Task<ChangeUserDomainRoleResponse> ChangeUserDomainRole(ChangeUserDomainRoleRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
			// Applies the same input rules as AddUserToDomain: a non-empty list, no null entries,
			// and each entry identified by Guid or fully qualified name.
			req.Users.CheckInputValue<UsersDomainRoleForRequests[]>("User/UserFullyQualifiedName", x => x == null || x.Length == 0 || x.Any(y => y == null || (!y.User.HasValue && String.IsNullOrEmpty(y.UserFullyQualifiedName))));
			req.Domain.CheckInputValue<Guid>("Domain", x => x == Guid.Empty);
           
			DomainInfoRole.DomainInfoRoleKeys_Role roleForCheckInput = default;
			// Each Role must parse as a DomainInfoRoleKeys_Role name before any store work begins.
			req.Users.CheckInputValue<UsersDomainRoleForRequests[]>("Role", x => x == null || x.Length == 0 || x.Any(y => !DataModelHelpers.TryParseEnum(y.Role.ToString(), out roleForCheckInput)));
         
            // Gets a unique transaction id per call for the same reason as AddUserToDomain.
            var trans_id = "ChangeUserDomainRole_" + Guid.NewGuid();
            Store.Store.GetInstance().StartTransaction(trans_id);
            try
            {
                // get domain
                var domain = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Domain, trans_Id: trans_id, auditMessageCtx: auditMessageCtx))[0];

                //set permission type
                var permType = authUser.DeterminePermissionType(permissionCtx, null, domain.OwnerContext_Domain, 0);
                // Records the permission type in the audit context before any user is handled.
                auditMessageCtx.PermType = permType;

                foreach (var domUser in req.Users)
                {
                    //role to be set
                    var roleType = (DomainInfoRole.DomainInfoRoleKeys_Role)Enum.Parse(typeof(DomainInfoRole.DomainInfoRoleKeys_Role), domUser.Role.ToString());

                    //get user where to be set
                    UserInfoBase userToSet = null;
                    // Looks the user up by Guid when one is given, otherwise by fully qualified
                    // name.
                    if (domUser.User != null)
                    {
                        userToSet = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, domUser.User, null, null, null, null, false, true, false, false, trans_id: trans_id, auditMessageCtx:auditMessageCtx))[0];
                    }
                    else if (domUser.User == null && string.IsNullOrEmpty(domUser.UserFullyQualifiedName) == false)
                    {
                        userToSet = await GetUserByFullyQualifiedName(domUser.UserFullyQualifiedName, trans_id: trans_id, auditMessageCtx: auditMessageCtx);
                    }

                    //return if no supervisor user was found
                    if (userToSet == null)
                    {
                        throw new DomainException(DomainExceptionType.UserNotFound, $"User not found in request: {domUser.User ?? (object)domUser.UserFullyQualifiedName}");
                    }

                    // The role change is written through the same AddUserToDomainAsync path that
                    // AddUserToDomain uses, with a role record built the same way.
                    var roleInfo = new DomainInfoRole() { OwnerContext_Domain = domain.OwnerContext_Domain, Guid = domain.OwnerContext_Domain, Role = roleType, DomainInfo = domain };

                    #region check permission
                    var authUserInfo = new UserInfoBase()
                    {
                        OwnerContext_User = userToSet.OwnerContext_User,
                        OwnerContext_Domain = domain.OwnerContext_Domain,
                        UserInfoBaseData = userToSet.UserInfoBaseData,
                        DomainInfoRole = roleInfo
                    };

                    // Denies the whole call, with rollback, if the caller may not set this role on
                    // any one listed user.
                    if (!PermissionManager.IsPermitted(authUser, authUserInfo, UserInfoBase.UserInfoBaseKeys.DomainInfoRole, permType, permissionCtx))
                    {
                        // permition denied
                        throw new DomainException(DomainExceptionType.InadequateUserPermissionType, "User hasn't right for changing role of user in this domain");
                    }
                    #endregion
					
                    //set user to domainRole to db
                    await Store.Store.GetInstance().AddUserToDomainAsync(userToSet, roleInfo, trans_id: trans_id, auditMessageCtx: auditMessageCtx);
					
                    //call engineadapter which updates user's last update field
                    await UpdateUserLastUpdateAsync(authUser.Guid.Value, userToSet.Guid.Value);
                }

                // Commits once, after all users have been written.
                Store.Store.GetInstance().CommitTransaction(trans_id);
            }
            catch
            {
                // Undoes the store calls made under trans_id and rethrows the original exception.
                Store.Store.GetInstance().RollbackTransaction(trans_id);
                throw;
            }
            // Returns an empty response; errors are reported only as exceptions.
            var response = new ChangeUserDomainRoleResponse();
            return response;          
        }
		#endregion // == Role

		#endregion // == Domain
	}
}
