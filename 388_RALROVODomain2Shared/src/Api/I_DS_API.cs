/*
 * Declares the WCF REST contract for the administration service, binding each operation through
 * WebInvoke to an HTTP verb and a path under /admin/json, with paths grouped by a get, set or
 * delete segment. Every operation except the GET ping takes the request body as a raw Stream and
 * returns a Task<Stream>, so WCF does no body serialization and the implementing service reads and
 * writes the payload itself. Sessions are disallowed, so the contract keeps no state between
 * calls, and anything that links one call to another must travel in each request. The contract
 * imposes no call order on its operations.
 */
using RALROVO.Domain2.Shared.Api.Data;
using RALROVO.Domain2.Shared.DataModel;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Shared.Api
{

    /// <summary>
    /// SessionMode.NotAllowed makes WCF refuse any binding that would set up a session. The
    /// Namespace value only qualifies the contract in service metadata and plays no part in the
    /// request paths below.
    /// </summary>
    [ServiceContract(Namespace = "http://dev.example/DS_API_REST", SessionMode = SessionMode.NotAllowed)]
    public interface I_DS_API
    {
        //band devices
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/userDevices")]
        Task<Stream> GetUserDevicesAsync(Stream streamRequest);
        /// <summary>
        /// Devices have only set and delete routes beside the user-device query, with no separate
        /// create route, so how a set request is applied depends on its body as read by the
        /// implementation.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/device")]
        Task<Stream> SetDeviceAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/delete/device")]
        Task<Stream> DeleteDeviceAsync(Stream streamRequest);

        //test connection
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/ping")]
        Task<Stream> PingPostAsync(Stream streamRequest);
        /// <summary>
        /// This shares its path with the POST ping above, and WCF tells the two apart by HTTP
        /// method. The GET variant takes no Stream because a GET request carries no body to bind.
        /// Adding another operation with the same verb and path would make the service fail when it
        /// opens.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET", UriTemplate = "/admin/json/ping")]
        Task<Stream> PingGetAsync();

        //lastChange
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/isChange")]
        Task<Stream> GetIsChangeAsync(Stream streamRequest);

        //authentication
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/authenticate")]
        Task<Stream> AuthenticateAsync(Stream streamRequest);
        /// <summary>
        /// Impersonation has its own route but the same Stream-in, Stream-out shape as plain
        /// authentication, so everything about whom to impersonate has to come from the request
        /// body.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/authenticateImperson")]
        Task<Stream> AuthenticateImpersonAsync(Stream streamRequest);
        /// <summary>
        /// The UriTemplate strings are the routes clients actually call, so renaming any of them,
        /// including this logout path under the get segment, breaks existing callers even if the
        /// method name stays.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/logout")]
        Task<Stream> LogoutAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/tokenInfo")]
        Task<Stream> GetTokenInfoAsync(Stream streamRequest);
        /// <summary>
        /// The two reset phases are separate stateless calls. Because sessions are disallowed, the
        /// second phase can relate to the first only through data carried in its own request.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/resetPassword_phase1")]
        Task<Stream> ResetPassword_phase1_Async(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/resetPassword_phase2")]
        Task<Stream> ResetPassword_phase2_Async(Stream streamRequest);

        //domain
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/domain")]
        Task<Stream> GetDomainInfoAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/domain")]
        Task<Stream> SetDomainAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/delete/domain")]
        Task<Stream> DeleteDomainAsync(Stream streamRequest);

        //domain contact and address
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/contact")]
        Task<Stream> SetContactInfoAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/delete/contact")]
        Task<Stream> DeleteContactInfoAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/address")]
        Task<Stream> SetAddressInfoAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/delete/address")]
        Task<Stream> DeleteAddressInfoAsync(Stream streamRequest);

        //domain setting
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/domainDefaultSetting")]
        Task<Stream> GetDomainDefaultSettingAsync(Stream streamRequest);
        /// <summary>
        /// Read operations such as this one use POST rather than GET, so lookup values like the
        /// link code named here travel in the body and not in the URI.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/domainDefaultSettingBasedOnLinkCode")]
        Task<Stream> GetDomainDefaultSettingBasedOnLinkCodeAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/domainDefaultSetting")]
        Task<Stream> SetDomainDefaultSettingAsync(Stream streamRequest);

        //domain GroupUsers and GroupGroups
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/domainExternalUsers")]
        Task<Stream> GetDomainExternalUsersAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/domainExternalGroups")]
        Task<Stream> GetDomainExternalGroupsAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/domainUsedPermissionList")]
        Task<Stream> GetDomainUsedPermissionListAsync(Stream streamRequest);
        /// <summary>
        /// These four domain queries are separate routes with separate bodies, and the contract
        /// offers no combined call, so a client that needs all of them makes four requests.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/domainPermissionUsersAndGroups")]
        Task<Stream> GetDomainPermissionUsersAndGroupsAsync(Stream streamRequest);

        //default domain name
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/defaultDomainName")]
        Task<Stream> GetDefaultDomainNameAsync(Stream streamRequest);

        //system limits
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/systemLimits")]
        Task<Stream> GetSystemLimitsAsync(Stream streamRequest);
        /// <summary>
        /// System limits are read and written through a get/set pair on the same resource name. The
        /// role default and role limit settings further down follow the same pattern.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/systemLimits")]
        Task<Stream> SetSystemLimitsAsync(Stream streamRequest);

        //register domain
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/registerDomain_phase1")]
        Task<Stream> RegisterDomain_phase1_Async(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/registerDomain_phase2")]
        Task<Stream> RegisterDomain_phase2_Async(Stream streamRequest);

        //group
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/group")]
        Task<Stream> GetGroupInfoAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/group")]
        Task<Stream> SetGroupAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/delete/group")]
        Task<Stream> DeleteGroupAsync(Stream streamRequest);

        //group Users And Groups
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/groupUsersAndGroups")]
        Task<Stream> GetGroupUsersAndGroupsAsync(Stream streamRequest);
        /// <summary>
        /// Set on groupUsersAndGroups sits beside the single-link assign, move and remove routes
        /// that follow. All of them share one shape, so which members a call touches is decided by
        /// the body.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/groupUsersAndGroups")]
        Task<Stream> SetGroupUsersAndGroupsAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/assignGroupToGroup")]
        Task<Stream> AssignGroupToGroupAsync(Stream streamRequest);
        /// <summary>
        /// Moving a group to another domain has a dedicated route separate from set group. The user
        /// move route further down mirrors it.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/moveGroupToAnotherDomain")]
        Task<Stream> MoveGroupToAnotherDomainAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/removeGroupFromGroup")]
        Task<Stream> RemoveGroupFromGroupAsync(Stream streamRequest);

        //group permissions and role in domain
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/addGroupPermission")]
        Task<Stream> AddGroupPermissionAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/removeGroupPermission")]
        Task<Stream> RemoveGroupPermissionAsync(Stream streamRequest);
        /// <summary>
        /// The plural change route sits beside the single add and remove routes with an identical
        /// signature, so the number of groups affected by one call is fixed by the body, not by the
        /// contract.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/changeGroupsPermission")]
        Task<Stream> ChangeGroupsPermissionAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/addGroupToDomain")]
        Task<Stream> AddGroupToDomainAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/changeGroupDomainRole")]
        Task<Stream> ChangeGroupDomainRoleAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/removeGroupFromDomain")]
        Task<Stream> RemoveGroupFromDomainAsync(Stream streamRequest);

        //permission PermissionList
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/permissionList")]
        Task<Stream> GetPermissionListAsync(Stream streamRequest);

        //role DefaultSetting
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/roleDefaultSetting")]
        Task<Stream> GetRoleDefaultSettingAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/roleDefaultSetting")]
        Task<Stream> SetRoleDefaultSettingAsync(Stream streamRequest);

        //role Limits
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/roleLimitSetting")]
        Task<Stream> GetRoleLimitSettingAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/roleLimitSetting")]
        Task<Stream> SetRoleLimitSettingAsync(Stream streamRequest);

        //user
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/user")]
        Task<Stream> GetUserBaseInfoAsync(Stream streamRequest);
        /// <summary>
        /// There are two user reads, base and full, on separate routes, so clients choose how much
        /// data they get by picking the path.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/userFull")]
        Task<Stream> GetUserFullInfoAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/get/userPermissionListForDomain")]
        Task<Stream> GetUserPermissionListForDomainAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/user")]
        Task<Stream> SetUserAsync(Stream streamRequest);
        /// <summary>
        /// Deleting a user is separate from removing a user from a group or a domain further down,
        /// and each of those has its own route.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/delete/user")]
        Task<Stream> DeleteUserAsync(Stream streamRequest);

        //metadata
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/metadata")]
        Task<Stream> SetMetadataAsync(Stream streamRequest);
        /// <summary>
        /// Metadata has set and delete routes but no get route in this contract.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/delete/metadata")]
        Task<Stream> DeleteMetadataAsync(Stream streamRequest);

        //user domain
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/moveUserToAnotherDomain")]
        Task<Stream> MoveUserToAnotherDomainAsync(Stream streamRequest);

        //user Groups
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/assignUserToGroup")]
        Task<Stream> AssignUserToGroupAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/removeUserFromGroup")]
        Task<Stream> RemoveUserFromGroupAsync(Stream streamRequest);

        //user permissions and role in domain
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/addUserPermission")]
        Task<Stream> AddUserPermissionAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/removeUserPermission")]
        Task<Stream> RemoveUserPermissionAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/changeUsersPermission")]
        Task<Stream> ChangeUsersPermissionAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/addUserToDomain")]
        Task<Stream> AddUserToDomainAsync(Stream streamRequest);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/changeUserDomainRole")]
        Task<Stream> ChangeUserDomainRoleAsync(Stream streamRequest);
        /// <summary>
        /// The user routes for permissions and domain role mirror the group routes above one for
        /// one: permission add, remove and change, then domain add, role change and remove.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/set/removeUserFromDomain")]
        Task<Stream> RemoveUserFromDomainAsync(Stream streamRequest);
    }
}
