/*
 * Declares the client-side contract for calling the DS3 service, grouped into regions by area:
 * dump data, cache and runtime variables, authentication, domains, groups, permissions, relations,
 * users and ping. Every member except CreateSequenceCaller is asynchronous and takes a RequestV3
 * envelope around an operation-specific request type plus a CancellationToken. Each Execute method
 * yields an ApiCallerResult wrapping a ResponseV3 of the operation's result. Each Execute that
 * returns a collection has a ReadAll companion that takes DS3CollectionReaderOptions and yields a
 * bare IEnumerable. The interface declares no state, so any sharing of credentials or connections
 * between calls is up to the implementation.
 */
using RALROVO.DS3.Shared;
using RALROVO.Service.Client.ApiCaller;
using RALROVO.Service.Shared.Rest.V3;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.DS3.Client
{
    /// <summary>
    /// Any type implementing this interface must supply every member below, so adding an operation
    /// here means adding its request and response types and implementing it in each implementer.
    /// The region blocks only group members for reading; they carry no meaning for the compiler.
    /// </summary>
    public interface IDS3Client
    {
        #region DumpDataApi

        /// <summary>
        /// This is the only synchronous member and the only one without a RequestV3 parameter: it
        /// returns a DS3SequenceCaller at once instead of a Task. It receives one
        /// ServerCredentialsV3 and SequenceRequestOptions, so a caller configures those once here
        /// rather than per request.
        /// </summary>
        DS3SequenceCaller CreateSequenceCaller(ServerCredentialsV3 sharedCredentials, SequenceRequestOptions options, CancellationToken cancellationToken);

        /// <summary>
        /// The return type nests two wrappers: for this call a caller reads ApiCallerResult, then
        /// its ResponseV3&lt;DumpDataResponse&gt;, before reaching the DumpDataResponse itself.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<DumpDataResponse>>> DumpData_Execute(RequestV3<DumpDataRequest> request, CancellationToken cancellationToken);

        #endregion

        #region DS3LibApi

        /// <summary>
        /// ResetCache and ClearCache are separate operations with separate request and response
        /// types, so one cannot be passed where the other is expected.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<ResetCacheResponse>>> ResetCache_Execute(RequestV3<ResetCacheRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<ClearCacheResponse>>> ClearCache_Execute(RequestV3<ClearCacheRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// Reading and writing runtime variables use distinct request types,
        /// GetRuntimeVariablesRequest here and SetRuntimeVariablesRequest on the next member.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<GetRuntimeVariablesResponse>>> GetRuntimeVariables_Execute(RequestV3<GetRuntimeVariablesRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<SetRuntimeVariablesResponse>>> SetRuntimeVariables_Execute(RequestV3<SetRuntimeVariablesRequest> request, CancellationToken cancellationToken);

        #endregion

        #region AuthApi

        /// <summary>
        /// Login and LoginImpersonated below return different response types, so code handling a
        /// login result must know which of the two it called.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<LoginResponse>>> Login_Execute(RequestV3<LoginRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<LoginImpersonatedResponse>>> LoginImpersonated_Execute(RequestV3<LoginImpersonatedRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<LogoutResponse>>> Logout_Execute(RequestV3<LogoutRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// Impersonate has its own request and response types, distinct from those of
        /// LoginImpersonated.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<ImpersonateResponse>>> Impersonate_Execute(RequestV3<ImpersonateRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// Unlike most collection calls, the ResponseV3 payload here is the
        /// IEnumerable&lt;AmTokenInfo&gt; itself rather than a dedicated response class.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<IEnumerable<AmTokenInfo>>>> GetTokensInfo_Execute(RequestV3<GetTokensInfoRequest> request, CancellationToken cancellationToken);
        /// <summary>
        /// The ReadAll form drops both wrappers: where GetTokensInfo_Execute yields
        /// ApiCallerResult&lt;ResponseV3&lt;IEnumerable&lt;AmTokenInfo&gt;&gt;&gt;, this yields
        /// IEnumerable&lt;AmTokenInfo&gt; directly. The extra DS3CollectionReaderOptions parameter
        /// is absent from the Execute form, so those options apply only when reading through this
        /// member.
        /// </summary>
        Task<IEnumerable<AmTokenInfo>> GetTokensInfo_ReadAll(RequestV3<GetTokensInfoRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<InvalidateUserTokensResponse>>> InvalidateUserTokens_Execute(RequestV3<InvalidateUserTokensRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// ResetPasswordPhase1ByUser and ResetPasswordPhase1ByApp take different request types but
        /// share ResetPasswordPhase1Response, so one handler can process the result of either.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<ResetPasswordPhase1Response>>> ResetPasswordPhase1ByUser_Execute(RequestV3<ResetPasswordPhase1ByUserRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<ResetPasswordPhase1Response>>> ResetPasswordPhase1ByApp_Execute(RequestV3<ResetPasswordPhase1ByAppRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// The interface imposes no order between the phase 1 and phase 2 members; any required
        /// sequence is left to callers and the service.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<ResetPasswordPhase2Response>>> ResetPasswordPhase2_Execute(RequestV3<ResetPasswordPhase2Request> request, CancellationToken cancellationToken);

        /// <summary>
        /// GetAllDevices and GetUserDevices both produce AmUserDevice items and differ only in
        /// their request types.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<IEnumerable<AmUserDevice>>>> GetAllDevices_Execute(RequestV3<GetAllDevicesRequest> request, CancellationToken cancellationToken);
        Task<IEnumerable<AmUserDevice>> GetAllDevices_ReadAll(RequestV3<GetAllDevicesRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<IEnumerable<AmUserDevice>>>> GetUserDevices_Execute(RequestV3<GetUserDevicesRequest> request, CancellationToken cancellationToken);
        Task<IEnumerable<AmUserDevice>> GetUserDevices_ReadAll(RequestV3<GetUserDevicesRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        /// <summary>
        /// The create, update and delete device members each take their own request type and return
        /// their own response type, so none of their results can be passed where another is
        /// expected.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<CreateUserDeviceResponse>>> CreateUserDevice_Execute(RequestV3<CreateUserDeviceRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<UpdateUserDeviceResponse>>> UpdateUserDevice_Execute(RequestV3<UpdateUserDeviceRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<DeleteUserDeviceResponse>>> DeleteUserDevice_Execute(RequestV3<DeleteUserDeviceRequest> request, CancellationToken cancellationToken);

        #endregion

        #region DomainApi

        /// <summary>
        /// GetDomain returns a single AmDomain, while GetDefaultDomain below returns AmDomainBase,
        /// so the default-domain result is typed as the base type rather than as AmDomain.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<AmDomain>>> GetDomain_Execute(RequestV3<GetDomainRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<IEnumerable<AmDomain>>>> GetDomains_Execute(RequestV3<GetDomainsRequest> request, CancellationToken cancellationToken);
        /// <summary>
        /// The companion of GetDomains_Execute: the same RequestV3&lt;GetDomainsRequest&gt; plus
        /// DS3CollectionReaderOptions, yielding IEnumerable&lt;AmDomain&gt; without the
        /// ApiCallerResult and ResponseV3 layers.
        /// </summary>
        Task<IEnumerable<AmDomain>> GetDomains_ReadAll(RequestV3<GetDomainsRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<AmDomainBase>>> GetDefaultDomain_Execute(RequestV3<GetDefaultDomainRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<CreateDomainResponse>>> CreateDomain_Execute(RequestV3<CreateDomainRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// Domain registration is split into two members with separate request and response types;
        /// the domain policy lookup declared between them is an independent call.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<RegisterDomainPhase1Response>>> RegisterDomainPhase1_Execute(RequestV3<RegisterDomainPhase1Request> request, CancellationToken cancellationToken);

        /// <summary>
        /// The method name ends in ByCode, while its request type is GetDomainPolicyRequest; the
        /// result is an AmAuthPolicy rather than a dedicated response class.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<AmAuthPolicy>>> GetDomainPolicyByCode_Execute(RequestV3<GetDomainPolicyRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<RegisterDomainPhase2Response>>> RegisterDomainPhase2_Execute(RequestV3<RegisterDomainPhase2Request> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<UpdateDomainResponse>>> UpdateDomain_Execute(RequestV3<UpdateDomainRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<UpdateDomainAuthPolicyResponse>>> UpdateDomainAuthPolicy_Execute(RequestV3<UpdateDomainAuthPolicyRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<RenameDomainResponse>>> RenameDomain_Execute(RequestV3<RenameDomainRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<BlockDomainResponse>>> BlockDomain_Execute(RequestV3<BlockDomainRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<UnblockDomainResponse>>> UnblockDomain_Execute(RequestV3<UnblockDomainRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// Domains, groups and users each have the same trio of members: virtual delete, undelete
        /// and physical delete, each with its own request and response type.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<DeleteDomainVirtuallyResponse>>> DeleteDomainVirtually_Execute(RequestV3<DeleteDomainVirtuallyRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<UndeleteDomainResponse>>> UndeleteDomain_Execute(RequestV3<UndeleteDomainRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<DeleteDomainPhysicallyResponse>>> DeleteDomainPhysically_Execute(RequestV3<DeleteDomainPhysicallyRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// Reading and updating domain prefixes use separate request and response types.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<GetDomainPrefixesResponse>>> GetDomainPrefixes_Execute(RequestV3<GetDomainPrefixesRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<UpdateDomainPrefixesResponse>>> UpdateDomainPrefixes_Execute(RequestV3<UpdateDomainPrefixesRequest> request, CancellationToken cancellationToken);

        #endregion

        #region GroupApi

        Task<ApiCallerResult<ResponseV3<AmGroup>>> GetGroup_Execute(RequestV3<GetGroupRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// GetDomainGroups and GetAllGroups both yield AmGroup items; only their request types
        /// differ.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<IEnumerable<AmGroup>>>> GetDomainGroups_Execute(RequestV3<GetDomainGroupsRequest> request, CancellationToken cancellationToken);
        Task<IEnumerable<AmGroup>> GetDomainGroups_ReadAll(RequestV3<GetDomainGroupsRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<IEnumerable<AmGroup>>>> GetAllGroups_Execute(RequestV3<GetAllGroupsRequest> request, CancellationToken cancellationToken);
        Task<IEnumerable<AmGroup>> GetAllGroups_ReadAll(RequestV3<GetAllGroupsRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        /// <summary>
        /// Implicit groups come back as AmGroupBase rather than AmGroup, both from this Execute and
        /// from its ReadAll companion.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<IEnumerable<AmGroupBase>>>> GetAllImplicitGroups_Execute(RequestV3<GetAllImplicitGroupsRequest> request, CancellationToken cancellationToken);
        Task<IEnumerable<AmGroupBase>> GetAllImplicitGroups_ReadAll(RequestV3<GetAllImplicitGroupsRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<CreateGroupResponse>>> CreateGroup_Execute(RequestV3<CreateGroupRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<UpdateGroupResponse>>> UpdateGroup_Execute(RequestV3<UpdateGroupRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<RenameGroupResponse>>> RenameGroup_Execute(RequestV3<RenameGroupRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// As with domains and users, groups have virtual delete, undelete and physical delete as
        /// three distinct calls.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<DeleteGroupVirtuallyResponse>>> DeleteGroupVirtually_Execute(RequestV3<DeleteGroupVirtuallyRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<UndeleteGroupResponse>>> UndeleteGroup_Execute(RequestV3<UndeleteGroupRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<DeleteGroupPhysicallyResponse>>> DeleteGroupPhysically_Execute(RequestV3<DeleteGroupPhysicallyRequest> request, CancellationToken cancellationToken);

        #endregion

        #region PermissionApi

        /// <summary>
        /// GetPermissionList yields AmPermission items and GetMemberPermissions yields
        /// AmMemberPermission items; the two are separate collections with separate ReadAll
        /// companions.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<IEnumerable<AmPermission>>>> GetPermissionList_Execute(RequestV3<GetPermissionListRequest> request, CancellationToken cancellationToken);
        Task<IEnumerable<AmPermission>> GetPermissionList_ReadAll(RequestV3<GetPermissionListRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<IEnumerable<AmMemberPermission>>>> GetMemberPermissions_Execute(RequestV3<GetMemberPermissionsRequest> request, CancellationToken cancellationToken);
        Task<IEnumerable<AmMemberPermission>> GetMemberPermissions_ReadAll(RequestV3<GetMemberPermissionsRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<SetMemberPermissionsResponse>>> SetMemberPermissions_Execute(RequestV3<SetMemberPermissionsRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// The items here are AmEffectivePermissionsForDomain, a different element type from those
        /// of the permission list and member permission calls above.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<IEnumerable<AmEffectivePermissionsForDomain>>>> GetEffectivePermissions_Execute(RequestV3<GetEffectivePermissionsRequest> request, CancellationToken cancellationToken);
        Task<IEnumerable<AmEffectivePermissionsForDomain>> GetEffectivePermissions_ReadAll(RequestV3<GetEffectivePermissionsRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        #endregion

        #region AppPermissionApi

        /// <summary>
        /// The app-permission region repeats the permission region's layout: a list call, a
        /// per-member read and a per-member set, each with its own types.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<IEnumerable<AmAppPermission>>>> GetAppPermissionList_Execute(RequestV3<GetAppPermissionListRequest> request, CancellationToken cancellationToken);
        Task<IEnumerable<AmAppPermission>> GetAppPermissionList_ReadAll(RequestV3<GetAppPermissionListRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<IEnumerable<AmMemberAppPermissions>>>> GetMemberAppPermissions_Execute(RequestV3<GetMemberAppPermissionsRequest> request, CancellationToken cancellationToken);
        Task<IEnumerable<AmMemberAppPermissions>> GetMemberAppPermissions_ReadAll(RequestV3<GetMemberAppPermissionsRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<SetMemberAppPermissionsResponse>>> SetMemberAppPermissions_Execute(RequestV3<SetMemberAppPermissionsRequest> request, CancellationToken cancellationToken);

        #endregion

        #region RelationApi

        /// <summary>
        /// GetMembership yields AmMemberRelation items and, like every collection-returning Execute
        /// in this interface, has a ReadAll companion on the next line.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<IEnumerable<AmMemberRelation>>>> GetMembership_Execute(RequestV3<GetMembershipRequest> request, CancellationToken cancellationToken);
        Task<IEnumerable<AmMemberRelation>> GetMembership_ReadAll(RequestV3<GetMembershipRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        /// <summary>
        /// AddMemberToGroup and AddMemberToGroupByFullname take different request types but return
        /// the same AddMemberToGroupResponse.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<AddMemberToGroupResponse>>> AddMemberToGroup_Execute(RequestV3<AddMemberToGroupRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<AddMemberToGroupResponse>>> AddMemberToGroupByFullname_Execute(RequestV3<AddMemberToGroupByFullnameRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<RemoveMemberFromGroupResponse>>> RemoveMemberFromGroup_Execute(RequestV3<RemoveMemberFromGroupRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// Adding a member to a domain and adding one to a group use different request and response
        /// types.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<AddMemberToDomainResponse>>> AddMemberToDomain_Execute(RequestV3<AddMemberToDomainRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<RemoveMemberFromDomainResponse>>> RemoveMemberFromDomain_Execute(RequestV3<RemoveMemberFromDomainRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// Changing a member's native domain and changing a domain's parent domain are separate
        /// calls with separate types.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<ChangeMemberNativeDomainResponse>>> ChangeMemberNativeDomain_Execute(RequestV3<ChangeMemberNativeDomainRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<ChangeDomainParentDomainResponse>>> ChangeDomainParentDomain_Execute(RequestV3<ChangeDomainParentDomainRequest> request, CancellationToken cancellationToken);

        #endregion

        #region UserApi

        /// <summary>
        /// GetUser and GetUserByFullname both return a single AmUser, so their results can be
        /// handled alike once unwrapped.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<AmUser>>> GetUser_Execute(RequestV3<GetUserRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<AmUser>>> GetUserByFullname_Execute(RequestV3<GetUserByFullnameRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// GetDomainUsers and GetAllUsers both produce AmUser items, each with an Execute and a
        /// ReadAll form.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<IEnumerable<AmUser>>>> GetDomainUsers_Execute(RequestV3<GetDomainUsersRequest> request, CancellationToken cancellationToken);
        Task<IEnumerable<AmUser>> GetDomainUsers_ReadAll(RequestV3<GetDomainUsersRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<IEnumerable<AmUser>>>> GetAllUsers_Execute(RequestV3<GetAllUsersRequest> request, CancellationToken cancellationToken);
        Task<IEnumerable<AmUser>> GetAllUsers_ReadAll(RequestV3<GetAllUsersRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<CreateUserResponse>>> CreateUser_Execute(RequestV3<CreateUserRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<UpdateUserResponse>>> UpdateUser_Execute(RequestV3<UpdateUserRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// Password auth data is updated through its own request type, distinct from the general
        /// UpdateUserRequest above.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<UpdateUserPasswordAuthDataResponse>>> UpdateUserPasswordAuthData_Execute(RequestV3<UpdateUserPasswordAuthDataRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<RenameUserResponse>>> RenameUser_Execute(RequestV3<RenameUserRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// BlockUser and UnblockUser mirror BlockDomain and UnblockDomain, each with its own
        /// request and response types.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<BlockUserResponse>>> BlockUser_Execute(RequestV3<BlockUserRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<UnblockUserResponse>>> UnblockUser_Execute(RequestV3<UnblockUserRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<DeleteUserVirtuallyResponse>>> DeleteUserVirtually_Execute(RequestV3<DeleteUserVirtuallyRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<UndeleteUserResponse>>> UndeleteUser_Execute(RequestV3<UndeleteUserRequest> request, CancellationToken cancellationToken);

        Task<ApiCallerResult<ResponseV3<DeleteUserPhysicallyResponse>>> DeleteUserPhysically_Execute(RequestV3<DeleteUserPhysicallyRequest> request, CancellationToken cancellationToken);

        /// <summary>
        /// CloneUser has its own request and response types, separate from CreateUser.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<CloneUserResponse>>> CloneUser_Execute(RequestV3<CloneUserRequest> request, CancellationToken cancellationToken);

        #endregion

        #region InternalInfoApi

        /// <summary>
        /// Ping uses PingInputV3Stj and PingOutputV3Stj instead of the Request/Response naming of
        /// the other operations, but it still goes through the same RequestV3 and
        /// ApiCallerResult&lt;ResponseV3&lt;...&gt;&gt; wrappers.
        /// </summary>
        Task<ApiCallerResult<ResponseV3<PingOutputV3Stj>>> Ping_Execute(RequestV3<PingInputV3Stj> request, CancellationToken cancellationToken);

        #endregion
    }
}
