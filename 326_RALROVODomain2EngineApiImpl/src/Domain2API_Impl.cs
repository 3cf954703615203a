/*
 * Exposes administrative endpoints that take a raw request stream and return a response stream,
 * covering domain groups, users, devices, permissions, metadata, role settings and a ping. Each
 * stream method passes the incoming stream, this instance and a route string under "/admin/json/"
 * to the JsonResponseCreator extension, along with a delegate that forwards the typed request to a
 * handler taking that request type. Besides the generic request and response types, the route
 * string is the only thing that tells the endpoints apart, so the three must agree. The GET ping
 * builds its own request instead of taking one from a caller's stream. The typed device lookup at
 * the end runs through BaseResponseCreator under the administration permission context.
 */
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using System.IO;
using System;
using System.ServiceModel;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.Permissions;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {

        /// <summary>
        /// Stream entry for moving a group to another domain; the route string and the request and
        /// response type arguments handed to JsonResponseCreator must all name this same operation.
        /// </summary>
        public async Task<Stream> MoveGroupToAnotherDomainAsync(Stream streamRequest)
        {
            // The generic arguments fix the lambda parameter's type as
            // MoveGroupToAnotherDomainRequest, so the inner call binds to the overload taking that
            // request rather than back to this Stream overload; every wrapper below relies on the
            // same overload resolution.
            return await
                streamRequest.JsonResponseCreator<MoveGroupToAnotherDomainRequest, MoveGroupToAnotherDomainResponse>(
                    this, "/admin/json/set/moveGroupToAnotherDomain",
                    async req => await MoveGroupToAnotherDomainAsync(req));
        }

        /// <summary>
        /// Adds a group to a domain, following the same wrapping pattern with its own route and
        /// request type.
        /// </summary>
        public async Task<Stream> AddGroupToDomainAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<AddGroupToDomainRequest, AddGroupToDomainResponse>(
                                this, "/admin/json/set/addGroupToDomain",
                                async req => await AddGroupToDomainAsync(req));
        }

        /// <summary>
        /// Changes a group's role within a domain; the delegate targets the typed overload of the
        /// same name.
        /// </summary>
        public async Task<Stream> ChangeGroupDomainRoleAsync(Stream streamRequest)
        {
            return await
                 streamRequest.JsonResponseCreator<ChangeGroupDomainRoleRequest, ChangeGroupDomainRoleResponse>(
                     this, "/admin/json/set/changeGroupDomainRole",
                     async req => await ChangeGroupDomainRoleAsync(req));
        }

        /// <summary>
        /// Group deletion uses a "delete" segment in its route, while removing a group from a
        /// domain below uses a "set" segment, so the segment cannot be inferred from the verb in
        /// the method name.
        /// </summary>
        public async Task<Stream> DeleteGroupAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<DeleteGroupRequest, DeleteGroupResponse>(
                    this, "/admin/json/delete/group",
                    async req => await DeleteGroupAsync(req));
        }

        /// <summary>
        /// Removes a group from a domain through the "set" branch of the routes, not the "delete"
        /// branch.
        /// </summary>
        public async Task<Stream> RemoveGroupFromDomainAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<RemoveGroupFromDomainRequest, RemoveGroupFromDomainResponse>(
                    this, "/admin/json/set/removeGroupFromDomain",
                    async req => await RemoveGroupFromDomainAsync(req));
        }

        /// <summary>
        /// Unlike PingGetAsync, no request-building delegate is passed here, so JsonResponseCreator
        /// works on the stream the caller supplied; both ping methods share one route and one
        /// PingAsync handler.
        /// </summary>
        public async Task<Stream> PingPostAsync(Stream streamRequest)
        {
            return
                await streamRequest.JsonResponseCreator<PingRequest, PingResponse>(
                    this, "/admin/json/ping", async req => await PingAsync(req));
        }

        /// <summary>
        /// A GET carries no request body, so an empty MemoryStream is passed as the stream
        /// argument.
        /// </summary>
        public async Task<Stream> PingGetAsync()
        {
            // The extra delegate ignores its stream parameter and returns a new PingRequest with
            // default values, so the GET ping always sends the handler the same request.
            return
                await new MemoryStream().JsonResponseCreator<PingRequest, PingResponse>(this, "/admin/json/ping",
                    streamRequest1 => new PingRequest(),
                    async req => await PingAsync(req));
        }

        /// <summary>
        /// Although this is a "get" route, its request still comes from the posted stream, so
        /// callers must send a GetIsChangeRequest.
        /// </summary>
        public async Task<Stream> GetIsChangeAsync(Stream streamRequest)
        {
            return
                await streamRequest.JsonResponseCreator<GetIsChangeRequest, GetIsChangeResponse>(
                    this, "/admin/json/get/isChange", async req => await GetIsChangeAsync(req));
        }

        /// <summary>
        /// Returns the permission list; the typed handler receives the request deserialized from
        /// the stream.
        /// </summary>
        public async Task<Stream> GetPermissionListAsync(Stream streamRequest)
        {
            return await
            streamRequest.JsonResponseCreator<GetPermissionListRequest, GetPermissionListResponse>(
                this, "/admin/json/get/permissionList",
                async req => await GetPermissionListAsync(req));
        }

        /// <summary>
        /// Reads the default settings for a role. The matching setter below shares the
        /// "roleDefaultSetting" noun but uses a "set" segment and a separate typed handler.
        /// </summary>
        public async Task<Stream> GetRoleDefaultSettingAsync(Stream streamRequest)
        {
            return await
            streamRequest.JsonResponseCreator<GetRoleDefaultSettingRequest, GetRoleDefaultSettingResponse>(
                this, "/admin/json/get/roleDefaultSetting",
                async req => await GetRoleDefaultSettingAsync(req));
        }

        /// <summary>
        /// Writes the default role settings; its route differs from the reader's only in the
        /// get/set segment.
        /// </summary>
        public async Task<Stream> SetRoleDefaultSettingAsync(Stream streamRequest)
        {
            return await
            streamRequest.JsonResponseCreator<SetRoleDefaultSettingRequest, SetRoleDefaultSettingResponse>(
                this, "/admin/json/set/roleDefaultSetting",
                async req => await SetRoleDefaultSettingAsync(req));
        }

        /// <summary>
        /// Reads the role limit settings, paired with the setter below in the same way as the
        /// default settings.
        /// </summary>
        public async Task<Stream> GetRoleLimitSettingAsync(Stream streamRequest)
        {
            return await
            streamRequest.JsonResponseCreator<GetRoleLimitSettingRequest, GetRoleLimitSettingResponse>(
                this, "/admin/json/get/roleLimitSetting",
                async req => await GetRoleLimitSettingAsync(req));
        }

        /// <summary>
        /// Writes the role limit settings through the "set" route.
        /// </summary>
        public async Task<Stream> SetRoleLimitSettingAsync(Stream streamRequest)
        {
            return await
            streamRequest.JsonResponseCreator<SetRoleLimitSettingRequest, SetRoleLimitSettingResponse>(
                this, "/admin/json/set/roleLimitSetting",
                async req => await SetRoleLimitSettingAsync(req));
        }

        /// <summary>
        /// The typed target of this wrapper is the overload at the end of this class. The call
        /// therefore passes through BaseResponseCreator with the administration context before it
        /// reaches the I_DS_API handler.
        /// </summary>
        public async Task<Stream> GetUserDevicesAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<GetUserDevicesRequest, GetUserDevicesResponse>(
                    this, "/admin/json/get/userDevices",
                    async req => await GetUserDevicesAsync(req));
        }

        /// <summary>
        /// Creates or updates a device through the "set/device" route.
        /// </summary>
        public async Task<Stream> SetDeviceAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<SetDeviceRequest, SetDeviceResponse>(
                    this, "/admin/json/set/device",
                    async req => await SetDeviceAsync(req));
        }

        /// <summary>
        /// Deletes a device; like the other deletions, it uses a "delete" segment in its route.
        /// </summary>
        public async Task<Stream> DeleteDeviceAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<DeleteDeviceRequest, DeleteDeviceResponse>(
                    this, "/admin/json/delete/device",
                    async req => await DeleteDeviceAsync(req));
        }

        /// <summary>
        /// Returns basic user information under "get/user"; the fuller variant below differs only
        /// by the "Full" suffix in both route and types.
        /// </summary>
        public async Task<Stream> GetUserBaseInfoAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<GetUserBaseInfoRequest, GetUserBaseInfoResponse>(
                    this, "/admin/json/get/user",
                    async req => await GetUserBaseInfoAsync(req));
        }

        /// <summary>
        /// Returns full user information under "get/userFull".
        /// </summary>
        public async Task<Stream> GetUserFullInfoAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<GetUserFullInfoRequest, GetUserFullInfoResponse>(
                    this, "/admin/json/get/userFull",
                    async req => await GetUserFullInfoAsync(req));
        }

        /// <summary>
        /// The typed handler called here is GetUserPermissionListForDomainAync, whose name differs
        /// from this wrapper's, so a search for the wrapper's name will not find it.
        /// </summary>
        public async Task<Stream> GetUserPermissionListForDomainAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<GetUserPermissionListForDomainRequest, GetUserPermissionListForDomainResponse>(
                    this, "/admin/json/get/userPermissionListForDomain",
                    async req => await GetUserPermissionListForDomainAync(req));
        }

        /// <summary>
        /// Creates or updates a user through the "set/user" route.
        /// </summary>
        public async Task<Stream> SetUserAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<SetUserRequest, SetUserResponse>(
                    this, "/admin/json/set/user",
                    async req => await SetUserAsync(req));
        }

        /// <summary>
        /// Writes metadata; deletion of metadata has its own route below.
        /// </summary>
        public async Task<Stream> SetMetadataAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<SetMetadataRequest, SetMetadataResponse>(
                    this, "/admin/json/set/metadata",
                    async req => await SetMetadataAsync(req));
        }

        /// <summary>
        /// Moves a user to another domain, mirroring the group move at the top of the class.
        /// </summary>
        public async Task<Stream> MoveUserToAnotherDomainAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<MoveUserToAnotherDomainRequest, MoveUserToAnotherDomainResponse>(
                    this, "/admin/json/set/moveUserToAnotherDomain",
                    async req => await MoveUserToAnotherDomainAsync(req));
        }

        /// <summary>
        /// Assigns a user to a group; its counterpart removal also uses a "set" route.
        /// </summary>
        public async Task<Stream> AssignUserToGroupAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<AssignUserToGroupRequest, AssignUserToGroupResponse>(
                    this, "/admin/json/set/assignUserToGroup",
                    async req => await AssignUserToGroupAsync(req));
        }

        /// <summary>
        /// Removes a user from a group under a "set" segment rather than "delete".
        /// </summary>
        public async Task<Stream> RemoveUserFromGroupAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<RemoveUserFromGroupRequest, RemoveUserFromGroupResponse>(
                    this, "/admin/json/set/removeUserFromGroup",
                    async req => await RemoveUserFromGroupAsync(req));
        }

        /// <summary>
        /// Grants a permission to a user.
        /// </summary>
        public async Task<Stream> AddUserPermissionAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<AddUserPermissionRequest, AddUserPermissionResponse>(
                    this, "/admin/json/set/addUserPermission",
                    async req => await AddUserPermissionAsync(req));
        }

        /// <summary>
        /// Revokes a user's permission, again under a "set" route.
        /// </summary>
        public async Task<Stream> RemoveUserPermissionAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<RemoveUserPermissionRequest, RemoveUserPermissionResponse>(
                    this, "/admin/json/set/removeUserPermission",
                    async req => await RemoveUserPermissionAsync(req));
        }

        /// <summary>
        /// Changes permissions in one request; the route keeps the plural "Users" spelling of the
        /// types.
        /// </summary>
        public async Task<Stream> ChangeUsersPermissionAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<ChangeUsersPermissionRequest, ChangeUsersPermissionResponse>(
                    this, "/admin/json/set/changeUsersPermission",
                    async req => await ChangeUsersPermissionAsync(req));
        }

        /// <summary>
        /// Adds a user to a domain, paired with the removal and role-change endpoints that follow.
        /// </summary>
        public async Task<Stream> AddUserToDomainAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<AddUserToDomainRequest, AddUserToDomainResponse>(
                    this, "/admin/json/set/addUserToDomain",
                    async req => await AddUserToDomainAsync(req));
        }

        /// <summary>
        /// Changes a user's role within a domain, mirroring the group role change.
        /// </summary>
        public async Task<Stream> ChangeUserDomainRoleAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<ChangeUserDomainRoleRequest, ChangeUserDomainRoleResponse>(
                    this, "/admin/json/set/changeUserDomainRole",
                    async req => await ChangeUserDomainRoleAsync(req));
        }

        /// <summary>
        /// Deletes a user under a "delete" route, unlike removing a user from a domain.
        /// </summary>
        public async Task<Stream> DeleteUserAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<DeleteUserRequest, DeleteUserResponse>(
                    this, "/admin/json/delete/user",
                    async req => await DeleteUserAsync(req));
        }

        /// <summary>
        /// Deletes metadata written by SetMetadataAsync.
        /// </summary>
        public async Task<Stream> DeleteMetadataAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<DeleteMetadataRequest, DeleteMetadataResponse>(
                    this, "/admin/json/delete/metadata",
                    async req => await DeleteMetadataAsync(req));
        }

        /// <summary>
        /// Removes a user from a domain; the route is under "set", matching the group version.
        /// </summary>
        public async Task<Stream> RemoveUserFromDomainAsync(Stream streamRequest)
        {
            return await
                streamRequest.JsonResponseCreator<RemoveUserFromDomainRequest, RemoveUserFromDomainResponse>(
                    this, "/admin/json/set/removeUserFromDomain",
                    async req => await RemoveUserFromDomainAsync(req));
        }

        /// <summary>
        /// The cast to I_DS_API makes the call bind to the interface's GetUserDevices member, which
        /// is how an explicitly implemented interface member is reached from inside the class.
        /// </summary>
        public async Task<GetUserDevicesResponse> GetUserDevicesAsync(GetUserDevicesRequest getUserDevices)
        {
            // The const local fixes the context at compile time, so every device lookup through
            // this method passes Administration to BaseResponseCreator regardless of what the
            // request contains.
            const PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.Administration;
            // BaseResponseCreator hands the delegate the request together with info,
            // allowExternalCall and messageCtx; the delegate passes all four to the I_DS_API handler. The four
            // booleans and the trailing null are passed positionally, so reordering them changes
            // how the call is treated.
            return await getUserDevices.BaseResponseCreator(permissionCtx,
                async (request1, info, allowExternalCall, messageCtx) => await ((I_DS_API)this).GetUserDevices(request1, info, allowExternalCall, messageCtx),
                true, true, false, false, null);
        }
    }
}
