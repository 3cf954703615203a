/*
 * Exposes the DS3 operations as typed methods on a facade built over an ApiCallerV3Sequence. Every
 * method wraps a DS3 request contract in a RequestV3 and hands it, with an operation name string,
 * to one of two inherited helpers. GetObject is used when the result is a single value, and
 * GetCollection when it is a sequence of items. The class declares no fields. The caller, the
 * literal "DS3" and DS3ApiInfo.ApiMethodInfo all go to the base constructor, so any state shared
 * between calls lives in the base or the sequence caller. Nothing in this class enforces an order
 * between calls.
 */
namespace RALROVO.DS3.Client
{

  /// <summary>
  /// Adds no fields, overrides or logic of its own. Its whole contract is the list of operation
  /// names and the request and result types paired with each one. Because every method is a
  /// one-line pass-through, the types and the name string in a method are the only things that
  /// decide what is sent and what type comes back.
  /// </summary>
  public class DS3SequenceCaller : RALROVO.Service.Client.Rest.V3.ApiCallerAbstractV3SequenceFacade
  {

    #region ---------- Constructor ---------------------------------------------

    /// <summary>
    /// The caller is neither stored nor checked here. It passes unchanged to the base constructor
    /// together with the fixed "DS3" string and the static DS3ApiInfo.ApiMethodInfo, so a null
    /// caller reaches the base as null and the base's handling applies.
    /// </summary>
    public DS3SequenceCaller(RALROVO.Service.Client.Rest.V3.ApiCallerV3Sequence caller) :
      base("DS3", caller, RALROVO.DS3.Shared.DS3ApiInfo.ApiMethodInfo)
    {
    }

    #endregion ---------------------------------------------------------------
    
    #region ---------- ApiMethods ---------------------------------------------

    /// <summary>
    /// Each operation name is a plain string literal equal to the method name without its _Delayed
    /// suffix; for example, DumpData_Delayed sends "DumpData". The compiler does not tie the
    /// literal to the method name. Renaming a method leaves the sent name unchanged, and a mistyped
    /// literal still compiles, so the two must be kept in step by hand. The request is passed on as
    /// is, with no null check in this class.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.DumpDataResponse> DumpData_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.DumpDataRequest> request) { return GetObject<RALROVO.DS3.Shared.DumpDataRequest, RALROVO.DS3.Shared.DumpDataResponse>("DumpData", request); }
    /// <summary>
    /// ResetCache and ClearCache are separate operations, each with its own request and response
    /// types. This class handles them identically, and only the name string and the contract types
    /// differ between the two calls.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.ResetCacheResponse> ResetCache_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.ResetCacheRequest> request) { return GetObject<RALROVO.DS3.Shared.ResetCacheRequest, RALROVO.DS3.Shared.ResetCacheResponse>("ResetCache", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.ClearCacheResponse> ClearCache_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.ClearCacheRequest> request) { return GetObject<RALROVO.DS3.Shared.ClearCacheRequest, RALROVO.DS3.Shared.ClearCacheResponse>("ClearCache", request); }
    /// <summary>
    /// The getter and the setter for runtime variables both go through GetObject and each returns
    /// its own response type. The setter's result is a response object, not the variables
    /// themselves, so reading back the new values takes a separate GetRuntimeVariables call.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.GetRuntimeVariablesResponse> GetRuntimeVariables_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetRuntimeVariablesRequest> request) { return GetObject<RALROVO.DS3.Shared.GetRuntimeVariablesRequest, RALROVO.DS3.Shared.GetRuntimeVariablesResponse>("GetRuntimeVariables", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.SetRuntimeVariablesResponse> SetRuntimeVariables_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.SetRuntimeVariablesRequest> request) { return GetObject<RALROVO.DS3.Shared.SetRuntimeVariablesRequest, RALROVO.DS3.Shared.SetRuntimeVariablesResponse>("SetRuntimeVariables", request); }
    /// <summary>
    /// Login, LoginImpersonated, Logout and Impersonate are forwarded like any other call. No token
    /// or session data from a LoginResponse is read or kept by this class; whatever it carries is
    /// returned to the caller inside the ResponseV3, and the caller must supply it in later
    /// requests if the service needs it.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.LoginResponse> Login_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.LoginRequest> request) { return GetObject<RALROVO.DS3.Shared.LoginRequest, RALROVO.DS3.Shared.LoginResponse>("Login", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.LoginImpersonatedResponse> LoginImpersonated_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.LoginImpersonatedRequest> request) { return GetObject<RALROVO.DS3.Shared.LoginImpersonatedRequest, RALROVO.DS3.Shared.LoginImpersonatedResponse>("LoginImpersonated", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.LogoutResponse> Logout_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.LogoutRequest> request) { return GetObject<RALROVO.DS3.Shared.LogoutRequest, RALROVO.DS3.Shared.LogoutResponse>("Logout", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.ImpersonateResponse> Impersonate_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.ImpersonateRequest> request) { return GetObject<RALROVO.DS3.Shared.ImpersonateRequest, RALROVO.DS3.Shared.ImpersonateResponse>("Impersonate", request); }
    /// <summary>
    /// Trace: this calls GetCollection&lt;GetTokensInfoRequest, AmTokenInfo&gt;("GetTokensInfo",
    /// request). The second type argument of GetCollection is the item type, not a response type,
    /// so the declared result is ResponseV3&lt;IEnumerable&lt;AmTokenInfo&gt;&gt;. Switching to
    /// GetObject would change both the type arguments and the return type, so the helper and the
    /// signature must change together.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmTokenInfo>> GetTokensInfo_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetTokensInfoRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetTokensInfoRequest, RALROVO.DS3.Shared.AmTokenInfo>("GetTokensInfo", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.InvalidateUserTokensResponse> InvalidateUserTokens_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.InvalidateUserTokensRequest> request) { return GetObject<RALROVO.DS3.Shared.InvalidateUserTokensRequest, RALROVO.DS3.Shared.InvalidateUserTokensResponse>("InvalidateUserTokens", request); }
    /// <summary>
    /// ResetPasswordPhase1ByUser and ResetPasswordPhase1ByApp take different request types but
    /// return the same ResetPasswordPhase1Response type. Code that reads a phase-one result can
    /// therefore treat both paths alike.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.ResetPasswordPhase1Response> ResetPasswordPhase1ByUser_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.ResetPasswordPhase1ByUserRequest> request) { return GetObject<RALROVO.DS3.Shared.ResetPasswordPhase1ByUserRequest, RALROVO.DS3.Shared.ResetPasswordPhase1Response>("ResetPasswordPhase1ByUser", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.ResetPasswordPhase1Response> ResetPasswordPhase1ByApp_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.ResetPasswordPhase1ByAppRequest> request) { return GetObject<RALROVO.DS3.Shared.ResetPasswordPhase1ByAppRequest, RALROVO.DS3.Shared.ResetPasswordPhase1Response>("ResetPasswordPhase1ByApp", request); }
    /// <summary>
    /// Nothing here links a phase-two call to an earlier phase-one call. The class keeps no state
    /// between methods, so anything that must carry over from ResetPasswordPhase1Response has to
    /// travel in the ResetPasswordPhase2Request that the caller builds.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.ResetPasswordPhase2Response> ResetPasswordPhase2_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.ResetPasswordPhase2Request> request) { return GetObject<RALROVO.DS3.Shared.ResetPasswordPhase2Request, RALROVO.DS3.Shared.ResetPasswordPhase2Response>("ResetPasswordPhase2", request); }
    /// <summary>
    /// GetAllDevices and GetUserDevices both yield AmUserDevice items through GetCollection. Only
    /// the request type and the operation name decide which devices come back, so the two results
    /// can be handled by the same code.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmUserDevice>> GetAllDevices_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetAllDevicesRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetAllDevicesRequest, RALROVO.DS3.Shared.AmUserDevice>("GetAllDevices", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmUserDevice>> GetUserDevices_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetUserDevicesRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetUserDevicesRequest, RALROVO.DS3.Shared.AmUserDevice>("GetUserDevices", request); }
    /// <summary>
    /// Creating, updating and deleting a device each go through GetObject with a dedicated response
    /// type. None of these calls returns the AmUserDevice itself, so a fresh read needs
    /// GetUserDevices or GetAllDevices.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.CreateUserDeviceResponse> CreateUserDevice_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.CreateUserDeviceRequest> request) { return GetObject<RALROVO.DS3.Shared.CreateUserDeviceRequest, RALROVO.DS3.Shared.CreateUserDeviceResponse>("CreateUserDevice", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.UpdateUserDeviceResponse> UpdateUserDevice_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.UpdateUserDeviceRequest> request) { return GetObject<RALROVO.DS3.Shared.UpdateUserDeviceRequest, RALROVO.DS3.Shared.UpdateUserDeviceResponse>("UpdateUserDevice", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.DeleteUserDeviceResponse> DeleteUserDevice_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.DeleteUserDeviceRequest> request) { return GetObject<RALROVO.DS3.Shared.DeleteUserDeviceRequest, RALROVO.DS3.Shared.DeleteUserDeviceResponse>("DeleteUserDevice", request); }
    /// <summary>
    /// GetDomain returns the AmDomain entity directly as its payload instead of a dedicated
    /// response type. GetDomains returns items of the same type, so an AmDomain may come from
    /// either call.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.AmDomain> GetDomain_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetDomainRequest> request) { return GetObject<RALROVO.DS3.Shared.GetDomainRequest, RALROVO.DS3.Shared.AmDomain>("GetDomain", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmDomain>> GetDomains_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetDomainsRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetDomainsRequest, RALROVO.DS3.Shared.AmDomain>("GetDomains", request); }
    /// <summary>
    /// GetDefaultDomain is declared with AmDomainBase rather than AmDomain. Callers receive that
    /// type, and the members it exposes are all they can use without a cast.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.AmDomainBase> GetDefaultDomain_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetDefaultDomainRequest> request) { return GetObject<RALROVO.DS3.Shared.GetDefaultDomainRequest, RALROVO.DS3.Shared.AmDomainBase>("GetDefaultDomain", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.CreateDomainResponse> CreateDomain_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.CreateDomainRequest> request) { return GetObject<RALROVO.DS3.Shared.CreateDomainRequest, RALROVO.DS3.Shared.CreateDomainResponse>("CreateDomain", request); }
    /// <summary>
    /// RegisterDomainPhase1 and RegisterDomainPhase2 are independent calls here, like the
    /// password-reset phases. Ordering between them and carrying data across them are left to the
    /// caller and the service.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.RegisterDomainPhase1Response> RegisterDomainPhase1_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.RegisterDomainPhase1Request> request) { return GetObject<RALROVO.DS3.Shared.RegisterDomainPhase1Request, RALROVO.DS3.Shared.RegisterDomainPhase1Response>("RegisterDomainPhase1", request); }
    /// <summary>
    /// Here the request type is GetDomainPolicyRequest while the operation name is
    /// "GetDomainPolicyByCode". This is the one method where the request contract's name does not
    /// match the operation name, so searching by one name will not find the other. The result is
    /// the AmAuthPolicy entity itself.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.AmAuthPolicy> GetDomainPolicyByCode_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetDomainPolicyRequest> request) { return GetObject<RALROVO.DS3.Shared.GetDomainPolicyRequest, RALROVO.DS3.Shared.AmAuthPolicy>("GetDomainPolicyByCode", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.RegisterDomainPhase2Response> RegisterDomainPhase2_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.RegisterDomainPhase2Request> request) { return GetObject<RALROVO.DS3.Shared.RegisterDomainPhase2Request, RALROVO.DS3.Shared.RegisterDomainPhase2Response>("RegisterDomainPhase2", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.UpdateDomainResponse> UpdateDomain_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.UpdateDomainRequest> request) { return GetObject<RALROVO.DS3.Shared.UpdateDomainRequest, RALROVO.DS3.Shared.UpdateDomainResponse>("UpdateDomain", request); }
    /// <summary>
    /// UpdateDomainAuthPolicy is a separate operation from UpdateDomain, with its own request and
    /// response types. A change to both the domain and its policy therefore takes two calls from
    /// the caller.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.UpdateDomainAuthPolicyResponse> UpdateDomainAuthPolicy_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.UpdateDomainAuthPolicyRequest> request) { return GetObject<RALROVO.DS3.Shared.UpdateDomainAuthPolicyRequest, RALROVO.DS3.Shared.UpdateDomainAuthPolicyResponse>("UpdateDomainAuthPolicy", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.RenameDomainResponse> RenameDomain_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.RenameDomainRequest> request) { return GetObject<RALROVO.DS3.Shared.RenameDomainRequest, RALROVO.DS3.Shared.RenameDomainResponse>("RenameDomain", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.BlockDomainResponse> BlockDomain_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.BlockDomainRequest> request) { return GetObject<RALROVO.DS3.Shared.BlockDomainRequest, RALROVO.DS3.Shared.BlockDomainResponse>("BlockDomain", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.UnblockDomainResponse> UnblockDomain_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.UnblockDomainRequest> request) { return GetObject<RALROVO.DS3.Shared.UnblockDomainRequest, RALROVO.DS3.Shared.UnblockDomainResponse>("UnblockDomain", request); }
    /// <summary>
    /// DeleteDomainVirtually, UndeleteDomain and DeleteDomainPhysically are three unrelated methods
    /// in this class. Nothing here requires a virtual delete before a physical one or checks a
    /// domain's state before undeleting it.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.DeleteDomainVirtuallyResponse> DeleteDomainVirtually_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.DeleteDomainVirtuallyRequest> request) { return GetObject<RALROVO.DS3.Shared.DeleteDomainVirtuallyRequest, RALROVO.DS3.Shared.DeleteDomainVirtuallyResponse>("DeleteDomainVirtually", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.UndeleteDomainResponse> UndeleteDomain_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.UndeleteDomainRequest> request) { return GetObject<RALROVO.DS3.Shared.UndeleteDomainRequest, RALROVO.DS3.Shared.UndeleteDomainResponse>("UndeleteDomain", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.DeleteDomainPhysicallyResponse> DeleteDomainPhysically_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.DeleteDomainPhysicallyRequest> request) { return GetObject<RALROVO.DS3.Shared.DeleteDomainPhysicallyRequest, RALROVO.DS3.Shared.DeleteDomainPhysicallyResponse>("DeleteDomainPhysically", request); }
    /// <summary>
    /// GetDomainPrefixes uses GetObject with a dedicated GetDomainPrefixesResponse, not
    /// GetCollection. The prefixes arrive inside that object rather than as a ResponseV3 over an
    /// IEnumerable. UpdateDomainPrefixes follows the same single-object pattern.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.GetDomainPrefixesResponse> GetDomainPrefixes_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetDomainPrefixesRequest> request) { return GetObject<RALROVO.DS3.Shared.GetDomainPrefixesRequest, RALROVO.DS3.Shared.GetDomainPrefixesResponse>("GetDomainPrefixes", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.UpdateDomainPrefixesResponse> UpdateDomainPrefixes_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.UpdateDomainPrefixesRequest> request) { return GetObject<RALROVO.DS3.Shared.UpdateDomainPrefixesRequest, RALROVO.DS3.Shared.UpdateDomainPrefixesResponse>("UpdateDomainPrefixes", request); }
    /// <summary>
    /// GetGroup returns one AmGroup through GetObject. GetDomainGroups and GetAllGroups yield
    /// sequences of the same type, differing only in request type and operation name.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.AmGroup> GetGroup_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetGroupRequest> request) { return GetObject<RALROVO.DS3.Shared.GetGroupRequest, RALROVO.DS3.Shared.AmGroup>("GetGroup", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmGroup>> GetDomainGroups_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetDomainGroupsRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetDomainGroupsRequest, RALROVO.DS3.Shared.AmGroup>("GetDomainGroups", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmGroup>> GetAllGroups_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetAllGroupsRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetAllGroupsRequest, RALROVO.DS3.Shared.AmGroup>("GetAllGroups", request); }
    /// <summary>
    /// GetAllImplicitGroups yields AmGroupBase items, not AmGroup. Code written for the other group
    /// lists cannot take these items without a conversion or cast.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmGroupBase>> GetAllImplicitGroups_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetAllImplicitGroupsRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetAllImplicitGroupsRequest, RALROVO.DS3.Shared.AmGroupBase>("GetAllImplicitGroups", request); }
    /// <summary>
    /// Group create, update, rename and the three delete-related calls follow the same pattern as
    /// their domain counterparts. Each has its own request and response types and goes through
    /// GetObject.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.CreateGroupResponse> CreateGroup_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.CreateGroupRequest> request) { return GetObject<RALROVO.DS3.Shared.CreateGroupRequest, RALROVO.DS3.Shared.CreateGroupResponse>("CreateGroup", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.UpdateGroupResponse> UpdateGroup_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.UpdateGroupRequest> request) { return GetObject<RALROVO.DS3.Shared.UpdateGroupRequest, RALROVO.DS3.Shared.UpdateGroupResponse>("UpdateGroup", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.RenameGroupResponse> RenameGroup_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.RenameGroupRequest> request) { return GetObject<RALROVO.DS3.Shared.RenameGroupRequest, RALROVO.DS3.Shared.RenameGroupResponse>("RenameGroup", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.DeleteGroupVirtuallyResponse> DeleteGroupVirtually_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.DeleteGroupVirtuallyRequest> request) { return GetObject<RALROVO.DS3.Shared.DeleteGroupVirtuallyRequest, RALROVO.DS3.Shared.DeleteGroupVirtuallyResponse>("DeleteGroupVirtually", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.UndeleteGroupResponse> UndeleteGroup_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.UndeleteGroupRequest> request) { return GetObject<RALROVO.DS3.Shared.UndeleteGroupRequest, RALROVO.DS3.Shared.UndeleteGroupResponse>("UndeleteGroup", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.DeleteGroupPhysicallyResponse> DeleteGroupPhysically_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.DeleteGroupPhysicallyRequest> request) { return GetObject<RALROVO.DS3.Shared.DeleteGroupPhysicallyRequest, RALROVO.DS3.Shared.DeleteGroupPhysicallyResponse>("DeleteGroupPhysically", request); }
    /// <summary>
    /// GetPermissionList and GetAppPermissionList return catalogues of AmPermission and
    /// AmAppPermission items. The member-specific reads return AmMemberPermission and
    /// AmMemberAppPermissions items, so the general and per-member lists use different types.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmPermission>> GetPermissionList_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetPermissionListRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetPermissionListRequest, RALROVO.DS3.Shared.AmPermission>("GetPermissionList", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmMemberPermission>> GetMemberPermissions_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetMemberPermissionsRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetMemberPermissionsRequest, RALROVO.DS3.Shared.AmMemberPermission>("GetMemberPermissions", request); }
    /// <summary>
    /// The two Set calls for permissions use GetObject and return a response object, while their
    /// matching Get calls use GetCollection. Reading the result of a set therefore takes a separate
    /// Get call.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.SetMemberPermissionsResponse> SetMemberPermissions_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.SetMemberPermissionsRequest> request) { return GetObject<RALROVO.DS3.Shared.SetMemberPermissionsRequest, RALROVO.DS3.Shared.SetMemberPermissionsResponse>("SetMemberPermissions", request); }
    /// <summary>
    /// GetEffectivePermissions yields AmEffectivePermissionsForDomain items, one type per
    /// domain-level entry, rather than the flat AmMemberPermission items returned by
    /// GetMemberPermissions.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmEffectivePermissionsForDomain>> GetEffectivePermissions_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetEffectivePermissionsRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetEffectivePermissionsRequest, RALROVO.DS3.Shared.AmEffectivePermissionsForDomain>("GetEffectivePermissions", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmAppPermission>> GetAppPermissionList_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetAppPermissionListRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetAppPermissionListRequest, RALROVO.DS3.Shared.AmAppPermission>("GetAppPermissionList", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmMemberAppPermissions>> GetMemberAppPermissions_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetMemberAppPermissionsRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetMemberAppPermissionsRequest, RALROVO.DS3.Shared.AmMemberAppPermissions>("GetMemberAppPermissions", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.SetMemberAppPermissionsResponse> SetMemberAppPermissions_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.SetMemberAppPermissionsRequest> request) { return GetObject<RALROVO.DS3.Shared.SetMemberAppPermissionsRequest, RALROVO.DS3.Shared.SetMemberAppPermissionsResponse>("SetMemberAppPermissions", request); }
    /// <summary>
    /// GetMembership yields AmMemberRelation items through GetCollection. The add and remove calls
    /// for groups and domains that follow each return their own response object instead of an
    /// updated relation list.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmMemberRelation>> GetMembership_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetMembershipRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetMembershipRequest, RALROVO.DS3.Shared.AmMemberRelation>("GetMembership", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.AddMemberToGroupResponse> AddMemberToGroup_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.AddMemberToGroupRequest> request) { return GetObject<RALROVO.DS3.Shared.AddMemberToGroupRequest, RALROVO.DS3.Shared.AddMemberToGroupResponse>("AddMemberToGroup", request); }
    /// <summary>
    /// AddMemberToGroupByFullname takes its own request type but returns the same
    /// AddMemberToGroupResponse as AddMemberToGroup. Callers can process both results the same way.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.AddMemberToGroupResponse> AddMemberToGroupByFullname_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.AddMemberToGroupByFullnameRequest> request) { return GetObject<RALROVO.DS3.Shared.AddMemberToGroupByFullnameRequest, RALROVO.DS3.Shared.AddMemberToGroupResponse>("AddMemberToGroupByFullname", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.RemoveMemberFromGroupResponse> RemoveMemberFromGroup_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.RemoveMemberFromGroupRequest> request) { return GetObject<RALROVO.DS3.Shared.RemoveMemberFromGroupRequest, RALROVO.DS3.Shared.RemoveMemberFromGroupResponse>("RemoveMemberFromGroup", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.AddMemberToDomainResponse> AddMemberToDomain_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.AddMemberToDomainRequest> request) { return GetObject<RALROVO.DS3.Shared.AddMemberToDomainRequest, RALROVO.DS3.Shared.AddMemberToDomainResponse>("AddMemberToDomain", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.RemoveMemberFromDomainResponse> RemoveMemberFromDomain_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.RemoveMemberFromDomainRequest> request) { return GetObject<RALROVO.DS3.Shared.RemoveMemberFromDomainRequest, RALROVO.DS3.Shared.RemoveMemberFromDomainResponse>("RemoveMemberFromDomain", request); }
    /// <summary>
    /// ChangeMemberNativeDomain and ChangeDomainParentDomain move a member or a domain under
    /// another domain. Each is a single pass-through call with its own response type, and neither
    /// reads the current state first in this class.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.ChangeMemberNativeDomainResponse> ChangeMemberNativeDomain_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.ChangeMemberNativeDomainRequest> request) { return GetObject<RALROVO.DS3.Shared.ChangeMemberNativeDomainRequest, RALROVO.DS3.Shared.ChangeMemberNativeDomainResponse>("ChangeMemberNativeDomain", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.ChangeDomainParentDomainResponse> ChangeDomainParentDomain_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.ChangeDomainParentDomainRequest> request) { return GetObject<RALROVO.DS3.Shared.ChangeDomainParentDomainRequest, RALROVO.DS3.Shared.ChangeDomainParentDomainResponse>("ChangeDomainParentDomain", request); }
    /// <summary>
    /// GetUser and GetUserByFullname differ only in request type and operation name. Both return
    /// the AmUser entity directly, just as GetDomain returns AmDomain.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.AmUser> GetUser_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetUserRequest> request) { return GetObject<RALROVO.DS3.Shared.GetUserRequest, RALROVO.DS3.Shared.AmUser>("GetUser", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.AmUser> GetUserByFullname_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetUserByFullnameRequest> request) { return GetObject<RALROVO.DS3.Shared.GetUserByFullnameRequest, RALROVO.DS3.Shared.AmUser>("GetUserByFullname", request); }
    /// <summary>
    /// GetDomainUsers and GetAllUsers yield AmUser items through GetCollection, the same type the
    /// single-user reads return.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmUser>> GetDomainUsers_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetDomainUsersRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetDomainUsersRequest, RALROVO.DS3.Shared.AmUser>("GetDomainUsers", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<System.Collections.Generic.IEnumerable<RALROVO.DS3.Shared.AmUser>> GetAllUsers_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.GetAllUsersRequest> request) { return GetCollection<RALROVO.DS3.Shared.GetAllUsersRequest, RALROVO.DS3.Shared.AmUser>("GetAllUsers", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.CreateUserResponse> CreateUser_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.CreateUserRequest> request) { return GetObject<RALROVO.DS3.Shared.CreateUserRequest, RALROVO.DS3.Shared.CreateUserResponse>("CreateUser", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.UpdateUserResponse> UpdateUser_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.UpdateUserRequest> request) { return GetObject<RALROVO.DS3.Shared.UpdateUserRequest, RALROVO.DS3.Shared.UpdateUserResponse>("UpdateUser", request); }
    /// <summary>
    /// UpdateUserPasswordAuthData is separate from UpdateUser and has its own request and response
    /// types. A change to profile data and password data is therefore two calls.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.UpdateUserPasswordAuthDataResponse> UpdateUserPasswordAuthData_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.UpdateUserPasswordAuthDataRequest> request) { return GetObject<RALROVO.DS3.Shared.UpdateUserPasswordAuthDataRequest, RALROVO.DS3.Shared.UpdateUserPasswordAuthDataResponse>("UpdateUserPasswordAuthData", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.RenameUserResponse> RenameUser_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.RenameUserRequest> request) { return GetObject<RALROVO.DS3.Shared.RenameUserRequest, RALROVO.DS3.Shared.RenameUserResponse>("RenameUser", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.BlockUserResponse> BlockUser_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.BlockUserRequest> request) { return GetObject<RALROVO.DS3.Shared.BlockUserRequest, RALROVO.DS3.Shared.BlockUserResponse>("BlockUser", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.UnblockUserResponse> UnblockUser_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.UnblockUserRequest> request) { return GetObject<RALROVO.DS3.Shared.UnblockUserRequest, RALROVO.DS3.Shared.UnblockUserResponse>("UnblockUser", request); }
    /// <summary>
    /// DeleteUserVirtually, UndeleteUser and DeleteUserPhysically mirror the domain and group
    /// triples. No ordering or state check between them exists in this class.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.DeleteUserVirtuallyResponse> DeleteUserVirtually_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.DeleteUserVirtuallyRequest> request) { return GetObject<RALROVO.DS3.Shared.DeleteUserVirtuallyRequest, RALROVO.DS3.Shared.DeleteUserVirtuallyResponse>("DeleteUserVirtually", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.UndeleteUserResponse> UndeleteUser_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.UndeleteUserRequest> request) { return GetObject<RALROVO.DS3.Shared.UndeleteUserRequest, RALROVO.DS3.Shared.UndeleteUserResponse>("UndeleteUser", request); }
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.DeleteUserPhysicallyResponse> DeleteUserPhysically_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.DeleteUserPhysicallyRequest> request) { return GetObject<RALROVO.DS3.Shared.DeleteUserPhysicallyRequest, RALROVO.DS3.Shared.DeleteUserPhysicallyResponse>("DeleteUserPhysically", request); }
    /// <summary>
    /// CloneUser returns a CloneUserResponse through GetObject.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.DS3.Shared.CloneUserResponse> CloneUser_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.DS3.Shared.CloneUserRequest> request) { return GetObject<RALROVO.DS3.Shared.CloneUserRequest, RALROVO.DS3.Shared.CloneUserResponse>("CloneUser", request); }

    /// <summary>
    /// Ping uses the service-wide PingInputV3Stj and PingOutputV3Stj types from
    /// RALROVO.Service.Shared rather than a DS3.Shared contract. Its operation name is "Ping",
    /// like the health check of other services built on the same base.
    /// </summary>
    public RALROVO.Service.Shared.Rest.V3.ResponseV3<RALROVO.Service.Shared.Rest.V3.PingOutputV3Stj> Ping_Delayed(RALROVO.Service.Shared.Rest.V3.RequestV3<RALROVO.Service.Shared.Rest.V3.PingInputV3Stj> request) { return GetObject<RALROVO.Service.Shared.Rest.V3.PingInputV3Stj, RALROVO.Service.Shared.Rest.V3.PingOutputV3Stj>("Ping", request); }

    #endregion ---------------------------------------------------------------
  }
}
